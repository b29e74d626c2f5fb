using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace FinTS.Tests.Online
{
	/// <summary>
	/// Starts the stand-in bank (stubs/FinTSBank, its build output) on a free port over a data file
	/// written into a temporary folder; Dispose kills the bank and removes the folder.
	/// </summary>
	public sealed class BankFixture : IDisposable
	{
		private Process m_aProcess;
		private string m_sFolder;

		/// <summary>
		/// Writes the data file and starts the bank on it.
		/// </summary>
		public BankFixture(string sDataXml)
		{
			// A fresh GUID per fixture keeps concurrent banks from sharing a data file.
			m_sFolder = Path.Combine(Path.GetTempPath(), "fintsbank-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_sFolder);
			DataFile = Path.Combine(m_sFolder, "bank.xml");
			File.WriteAllText(DataFile, sDataXml);

			// The port is not chosen here; it is read back from the bank's first output line.
			ProcessStartInfo aStart = new ProcessStartInfo("mono", "\"" + _BankExe() + "\" 0 \"" + DataFile + "\"");
			aStart.UseShellExecute = false;
			aStart.RedirectStandardOutput = true;
			aStart.RedirectStandardError = true;
			m_aProcess = Process.Start(aStart);
			// Standard error is drained and discarded so a full pipe cannot block the bank.
			m_aProcess.ErrorDataReceived += (o, e) => { };
			m_aProcess.BeginErrorReadLine();

			// first line: "FinTSBank <blz> listening on 127.0.0.1:<port> (HTTP and TCP)"
			string sLine = m_aProcess.StandardOutput.ReadLine();
			if (sLine == null || sLine.IndexOf("127.0.0.1:") < 0)
				throw new InvalidOperationException("FinTSBank did not start: " + sLine);
			string sPort = sLine.Substring(sLine.IndexOf("127.0.0.1:") + 10).Split(' ')[0];
			Address = "http://127.0.0.1:" + sPort + "/";
		}

		/// <summary>The bank's URL (HTTP).</summary>
		public string Address { get; private set; }

		/// <summary>The data file the bank keeps its state in.</summary>
		public string DataFile { get; private set; }

		/// <summary>
		/// Reads the bank's current state (the data file as the bank last wrote it).
		/// </summary>
		public XmlDocument Load()
		{
			XmlDocument aDoc = new XmlDocument();
			aDoc.Load(DataFile);
			return aDoc;
		}

		/// <summary>
		/// Kills the bank and removes its folder.
		/// </summary>
		public void Dispose()
		{
			if (m_aProcess != null)
			{
				try
				{
					// The bank is killed and waited for, up to 5 s, before its folder is deleted.
					// InvalidOperationException comes when the process is already gone.
					if (!m_aProcess.HasExited)
						m_aProcess.Kill();
					m_aProcess.WaitForExit(5000);
				}
				catch (InvalidOperationException)
				{
				}
				m_aProcess.Dispose();
				m_aProcess = null;
			}
			try
			{
				// A file still held open only leaves the temporary folder behind; disposal never
				// fails on it.
				Directory.Delete(m_sFolder, true);
			}
			catch (IOException)
			{
			}
		}

		private static string _BankExe()
		{
			// the repository root is above the test assembly's folder
			for (DirectoryInfo aDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); aDir != null; aDir = aDir.Parent)
			{
				// The search walks up from the test output folder until the bank's Debug build is
				// found.
				string sExe = Path.Combine(aDir.FullName, "stubs", "FinTSBank", "bin", "Debug", "FinTSBank.exe");
				if (File.Exists(sExe))
					return sExe;
			}
			throw new FileNotFoundException("FinTSBank.exe not built (dotnet build stubs/FinTSBank)");
		}
	}
}
