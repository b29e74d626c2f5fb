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
	/// Starts pcscd (if it is not running) and the stand-in ZKA card of stubs/cards in the vpcd reader
	/// "Virtual PCD 00 01"; each test gets the card with fresh state.
	/// </summary>
	public class CardFixture : IDisposable
	{
		public const string READER = "Virtual PCD 00 01";
		private const int PORT = 35964;

		private Process m_aPcscd;
		private Process m_aCard;
		private string m_sDir;
		private string m_sPristine;
		private string m_sCardsExe;
		private string m_sState;

		public CardFixture()
		{
			string sRoot = AppDomain.CurrentDomain.BaseDirectory;
			while (sRoot != null && !File.Exists(Path.Combine(sRoot, "Enterprise.slnx")))
				sRoot = Path.GetDirectoryName(sRoot.TrimEnd(Path.DirectorySeparatorChar));
			if (sRoot == null)
				throw new InvalidOperationException("repository root not found");
			m_sCardsExe = Path.Combine(sRoot, "stubs", "cards", "bin", "Debug", "cards.exe");
			if (!File.Exists(m_sCardsExe))
				throw new InvalidOperationException("stand-in cards not built: " + m_sCardsExe);
			m_sDir = Path.Combine(Path.GetTempPath(), "SmartCardTests-" + Process.GetCurrentProcess().Id);
			Directory.CreateDirectory(m_sDir);

			if (!_ReaderListed())
			{
				m_aPcscd = Process.Start(new ProcessStartInfo("pcscd", "-f") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
				if (!_Wait(_ReaderListed, 20))
					throw new InvalidOperationException("pcscd did not start or shows no reader " + READER);
			}
		}

		/// <summary>
		/// Gives the ZKA signature card fresh state (PIN 123456, CSA password 12345678, counters 0):
		/// the card reads its state file at power-up.
		/// </summary>
		public void FreshZkaCard()
		{
			if (m_aCard == null)
			{
				m_sState = Path.Combine(m_sDir, "zka.state");
				m_aCard = Process.Start(new ProcessStartInfo("mono", "\"" + m_sCardsExe + "\" zka \"" + m_sState + "\" " + PORT) { UseShellExecute = false });
				if (!_Wait(_PowerOff, 60))
					throw new InvalidOperationException("stand-in card did not come up in " + READER);
				// the card wrote its keys and PINs at start, before any command: keep that for the next tests
				m_sPristine = Path.Combine(m_sDir, "zka.pristine");
				File.Copy(m_sState, m_sPristine);
			}
			File.Copy(m_sPristine, m_sState, true);
			if (!_Wait(_PowerOff, 10))
				throw new InvalidOperationException("no card in " + READER);
		}

		/// <summary>
		/// A resource manager context and a connection to the card.
		/// </summary>
		public CardExpress Connect(out SCardResourceManager aResMgr)
		{
			aResMgr = new SCardResourceManager();
			Assert.True(aResMgr.EstablishContext(SCardContextScope.User));
			CardExpress aCard = new CardExpress(aResMgr);
			Assert.True(aCard.Connect(READER, SCardAccessMode.Exclusive, SCardProtocolIdentifiers.T0orT1));
			return aCard;
		}

		public void Dispose()
		{
			if (m_aCard != null)
			{
				m_aCard.Kill();
				m_aCard.WaitForExit();
			}
			if (m_aPcscd != null)
			{
				m_aPcscd.Kill();
				m_aPcscd.WaitForExit();
			}
			Directory.Delete(m_sDir, true);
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
					aCard.Disconnect(SCardDisposition.Unpower);
					return true;
				}
			}
		}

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

	[CollectionDefinition("cards")]
	public class CardCollection : ICollectionFixture<CardFixture>
	{
	}
}
