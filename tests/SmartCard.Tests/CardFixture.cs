using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Galvira.SmartCard;
using Galvira.SmartCard.PcSc;
using Xunit;

namespace SmartCard.Tests
{
	/// <summary>
	/// Starts pcscd (if it is not running) and the stand-in cards of stubs/cards in the vpcd reader
	/// "Virtual PCD 00 01" (a card changer); each test gets the card it needs with fresh state.
	/// </summary>
	public class CardFixture : IDisposable
	{
		/// <summary>
		/// Every connection in these tests goes to this reader, with the card program acting as the
		/// card changer.
		/// </summary>
		public const string READER = "Virtual PCD 00 01";
		private const int PORT = 35964;

		private Process m_aPcscd;
		private Process m_aCard;
		private string m_sDir;
		private string m_sCardsExe;
		private string m_sSlot;

		public CardFixture()
		{
			string sRoot = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the test binaries until the folder holding the solution file. TrimEnd
			// is needed because a trailing separator would make GetDirectoryName return the same
			// folder. Past the file-system root this gives null.
			while (sRoot != null && !File.Exists(Path.Combine(sRoot, "Enterprise.slnx")))
				sRoot = Path.GetDirectoryName(sRoot.TrimEnd(Path.DirectorySeparatorChar));
			if (sRoot == null)
				throw new InvalidOperationException("repository root not found");
			m_sCardsExe = Path.Combine(sRoot, "stubs", "cards", "bin", "Debug", "cards.exe");
			if (!File.Exists(m_sCardsExe))
				throw new InvalidOperationException("stand-in cards not built: " + m_sCardsExe);
			// The process ID in the name keeps state and slot files of concurrent test runs apart.
			m_sDir = Path.Combine(Path.GetTempPath(), "SmartCardTests-" + Process.GetCurrentProcess().Id);
			Directory.CreateDirectory(m_sDir);
			m_sSlot = Path.Combine(m_sDir, "slot");

			// A pcscd that is already running is used as it is. Only one started here is killed in
			// Dispose.
			if (!_ReaderListed())
			{
				m_aPcscd = Process.Start(new ProcessStartInfo("pcscd", "-f") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
				// Polls every 200 ms for up to 20 s until the reader shows up.
				if (!_Wait(_ReaderListed, 20))
					throw new InvalidOperationException("pcscd did not start or shows no reader " + READER);
			}
		}

		/// <summary>
		/// Puts the stand-in card of the kind ("zka", "ddv", "vrn") with fresh state into the reader (ZKA: PIN 123456,
		/// CSA password 12345678; DDV: PIN 12345; VRN: PIN 123456; DDV and VRN with a bank record). The card program
		/// is a card changer: at power-up it inserts the card its slot file names, reading the card's state file.
		/// </summary>
		public string FreshCard(string sKind)
		{
			string sState = Path.Combine(m_sDir, sKind + ".state");
			// The .pristine file marks a kind already personalised. Each test gets a copy of it,
			// so PIN counters and keys changed by one test never reach the next.
			if (!File.Exists(sState + ".pristine"))
			{
				// personalise a new card once, keep its state for every test
				Process aInit = Process.Start(new ProcessStartInfo("mono", "\"" + m_sCardsExe + "\" " + sKind + " \"" + sState + "\" init") { UseShellExecute = false });
				aInit.WaitForExit();
				// Moved aside so the live state file, which the card rewrites, is never the
				// pristine copy.
				File.Move(sState, sState + ".pristine");
			}
			// the card reads these files at power-up: replace them whole
			File.Copy(sState + ".pristine", sState + ".new", true);
			// The state file is replaced before the slot file, so the changer never names a state
			// file that is still the old one.
			_Replace(sState);
			File.WriteAllText(m_sSlot + ".new", sKind + " " + sState);
			_Replace(m_sSlot);
			// Started once and kept for every later call, which then only swap files. The 60 s
			// wait below also covers the changer first connecting to vpcd.
			if (m_aCard == null)
				m_aCard = Process.Start(new ProcessStartInfo("mono", "\"" + m_sCardsExe + "\" changer \"" + m_sSlot + "\" " + PORT) { UseShellExecute = false });
			// power cycle: the next connection powers the card up
			if (!_Wait(_PowerOff, 60))
				throw new InvalidOperationException("no stand-in card came up in " + READER);
			return sState;
		}

		/// <summary>
		/// A resource manager context and a connection to the card.
		/// </summary>
		public CardExpress Connect(out SCardResourceManager aResMgr)
		{
			aResMgr = new SCardResourceManager();
			// Failing here reports the missing context rather than a failed connect.
			Assert.True(aResMgr.EstablishContext(SCardContextScope.User));
			CardExpress aCard = new CardExpress(aResMgr);
			Assert.True(aCard.Connect(READER, SCardAccessMode.Exclusive, SCardProtocolIdentifiers.T0orT1));
			return aCard;
		}

		public void Dispose()
		{
			// Null entries are processes this fixture never started, such as a pcscd that was
			// already running.
			foreach (Process aProcess in new[] { m_aCard, m_aPcscd })
			{
				if (aProcess != null)
				{
					aProcess.Kill();
					aProcess.WaitForExit();
				}
			}
			Directory.Delete(m_sDir, true);
		}

		private static void _Replace(string sFile)
		{
			// File.Replace needs an existing target, so the first write of a file is a move.
			if (File.Exists(sFile))
				File.Replace(sFile + ".new", sFile, null);
			else
				File.Move(sFile + ".new", sFile);
		}

		private static bool _ReaderListed()
		{
			using (SCardResourceManager aResMgr = new SCardResourceManager())
			{
				if (!aResMgr.EstablishContext(SCardContextScope.User))
					return false;
				ArrayList vReaders = new ArrayList();
				aResMgr.ListReaders(vReaders);
				return vReaders.Contains(READER);
			}
		}

		// connects and powers the card off, so that the next connection powers it up
		private static bool _PowerOff()
		{
			using (SCardResourceManager aResMgr = new SCardResourceManager())
			{
				if (!aResMgr.EstablishContext(SCardContextScope.User))
					return false;
				using (CardExpress aCard = new CardExpress(aResMgr))
				{
					if (!aCard.Connect(READER, SCardAccessMode.Exclusive, SCardProtocolIdentifiers.T0orT1))
						return false;
					// Unpower, so that the next connection powers the card up and it reads the
					// swapped files.
					aCard.Disconnect(SCardDisposition.Unpower);
					return true;
				}
			}
		}

		/// <summary>
		/// The condition is checked before any sleep, so a condition that already holds returns at
		/// once. Otherwise false after nSeconds, give or take one 200 ms step.
		/// </summary>
		private static bool _Wait(Func<bool> fnCondition, int nSeconds)
		{
			DateTime dtEnd = DateTime.Now.AddSeconds(nSeconds);
			while (!fnCondition())
			{
				if (DateTime.Now > dtEnd)
					return false;
				Thread.Sleep(200);
			}
			return true;
		}
	}

	/// <summary>
	/// All classes in the "cards" collection share one fixture, and xUnit runs them one after
	/// another, which the single reader requires.
	/// </summary>
	[CollectionDefinition("cards")]
	public class CardCollection : ICollectionFixture<CardFixture>
	{
	}
}
