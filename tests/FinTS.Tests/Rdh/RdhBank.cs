using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

namespace Galvira.FinTS.Tests.Rdh
{
	/// <summary>
	///     The stand-in bank (stubs/FinTSBank) started on a free port (it picks it) over a data file in a temporary folder,
	///     with one RDH customer and its account; the bank's RDH-2 keys are given in the data file, so that
	///     their fingerprints are known beforehand (as from the bank's letter). Replies to signed requests come
	///     back enciphered for the user's key, unsigned.
	/// </summary>
	internal sealed class RdhBank : IDisposable
	{
		public const string BankCode = "12345678";
		public const string UserID = "rdhuser";
		public const string AcctNo = "1234567";

		public RdhBank()
		{
			Folder = Path.Combine(Path.GetTempPath(), "rdhbank-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			DataFile = Path.Combine(Folder, "bank.xml");
			XmlDocument aDoc = new XmlDocument();
			aDoc.LoadXml("<bank code='" + BankCode + "' name='RDH Testbank'><customer id='" + UserID + "' name='R. Hacker'/>"
				+ "<account number='" + AcctNo + "' customer='" + UserID + "' iban='DE02123456780001234567' currency='EUR' opening='1000.00'/>"
				+ "<account number='7654321' customer='other' currency='EUR' opening='0.00'/></bank>");
			foreach (string sType in new[] { "S", "V" })
			{
				using (RSACryptoServiceProvider aRsa = new RSACryptoServiceProvider(1024))
				{
					RSAParameters aKey = aRsa.ExportParameters(true);
					XmlElement aElem = aDoc.CreateElement("bankKey");
					aElem.SetAttribute("profile", "2");
					aElem.SetAttribute("type", sType);
					aElem.SetAttribute("number", "2");
					aElem.SetAttribute("version", "1");
					aElem.SetAttribute("modulus", Convert.ToBase64String(aKey.Modulus));
					aElem.SetAttribute("exponent", Convert.ToBase64String(aKey.Exponent));
					aElem.SetAttribute("d", Convert.ToBase64String(aKey.D));
					aDoc.DocumentElement.AppendChild(aElem);
					if (sType == "S")
						BankSignatureModulus = aKey.Modulus;
				}
			}
			aDoc.Save(DataFile);

			string sDir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(sDir, "Enterprise.slnx")))
				sDir = Path.GetDirectoryName(sDir.TrimEnd(Path.DirectorySeparatorChar));
			ProcessStartInfo aStart = new ProcessStartInfo("mono",
				"\"" + Path.Combine(sDir, "stubs/FinTSBank/bin/Debug/FinTSBank.exe") + "\" 0 \"" + DataFile + "\"");
			aStart.UseShellExecute = false;
			aStart.RedirectStandardOutput = true;
			m_aProcess = Process.Start(aStart);
			// "FinTSBank <code> listening on 127.0.0.1:<port> ..."
			string sFirst = m_aProcess.StandardOutput.ReadLine() ?? "";
			int nAt = sFirst.IndexOf("127.0.0.1:");
			if (nAt < 0)
				throw new InvalidOperationException("FinTSBank did not start.");
			Port = Int32.Parse(sFirst.Substring(nAt + 10).Split(' ')[0]);
			System.Threading.Thread aDrain = new System.Threading.Thread(() =>
			{
				while (m_aProcess.StandardOutput.ReadLine() != null)
				{
				}
			});
			aDrain.IsBackground = true;
			aDrain.Start();
		}

		public string Folder { get; private set; }
		public string DataFile { get; private set; }
		public int Port { get; private set; }
		public byte[] BankSignatureModulus { get; private set; }

		/// <summary>
		///     The bank's data file as it is now.
		/// </summary>
		public XmlElement Data()
		{
			XmlDocument aDoc = new XmlDocument();
			aDoc.Load(DataFile);
			return aDoc.DocumentElement;
		}

		/// <summary>
		///     The modulus of the customer's key of a type (S or V) the bank has stored, or null.
		/// </summary>
		public byte[] UserKeyModulus(string sType)
		{
			XmlElement aKey = (XmlElement)Data().SelectSingleNode("customer/userKey[@type='" + sType + "']");
			return aKey == null ? null : Convert.FromBase64String(aKey.GetAttribute("modulus"));
		}

		public void Dispose()
		{
			if (!m_aProcess.HasExited)
				m_aProcess.Kill();
			m_aProcess.WaitForExit();
			Directory.Delete(Folder, true);
		}

		private readonly Process m_aProcess;
	}
}
