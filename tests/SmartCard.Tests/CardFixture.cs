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
	/// "Virtual PCD 00 01"; each test gets the card it needs with fresh state.
	/// </summary>
	public class CardFixture : IDisposable
	{
		public const string READER = "Virtual PCD 00 01";
		private const int PORT = 35964;

		private Process m_aPcscd;
		private Process m_aCard;
		private string m_sDir;
		private string m_sCardsExe;
		private string m_sKind;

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
		/// Puts the stand-in card of the kind ("zka", "ddv") with fresh state into the reader (ZKA: PIN 123456,
		/// CSA password 12345678; DDV: PIN 12345, a bank record): the card reads its state file at power-up.
		/// </summary>
		public string FreshCard(string sKind)
		{
			if (sKind != m_sKind)
			{
				_StopCard();
				m_sKind = sKind;
				string sState = _StatePath(sKind);
				m_aCard = Process.Start(new ProcessStartInfo("mono", "\"" + m_sCardsExe + "\" " + sKind + " \"" + sState + "\" " + PORT) { UseShellExecute = false });
				if (!_Wait(_PowerOff, 60))
					throw new InvalidOperationException("stand-in card did not come up in " + READER);
				// the card wrote its keys and PINs at its first start, before any command: keep that for the next tests
				if (!File.Exists(sState + ".pristine"))
					File.Copy(sState, sState + ".pristine");
			}
			File.Copy(_StatePath(sKind) + ".pristine", _StatePath(sKind), true);
			if (!_Wait(_PowerOff, 10))
				throw new InvalidOperationException("no card in " + READER);
			return _StatePath(sKind);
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
			_StopCard();
			if (m_aPcscd != null)
			{
				m_aPcscd.Kill();
				m_aPcscd.WaitForExit();
			}
			Directory.Delete(m_sDir, true);
		}

		private string _StatePath(string sKind)
		{
			return Path.Combine(m_sDir, sKind + ".state");
		}

		private void _StopCard()
		{
			if (m_aCard == null)
				return;
			m_aCard.Kill();
			m_aCard.WaitForExit();
			m_aCard = null;
			if (!_Wait(() => !_PowerOff(), 10))
				throw new InvalidOperationException("card still in " + READER);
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
