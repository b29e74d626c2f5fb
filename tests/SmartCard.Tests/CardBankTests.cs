using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;
using FinTS.Tests.Admin;
using FinTS.Tests.Online;
using Galvira.FinTS;
using Galvira.FinTS.Online;
using Galvira.SmartCard.PcSc;
using Xunit;

namespace SmartCard.Tests
{
	/// <summary>
	/// The card media against the stand-in bank through FinOnlineBanking: the RDH card (FinSecurityMediaVRN, RDH-1) with
	/// the bank's keys onto the card and the card's keys to the bank, the DDV card with the card keys the bank issued;
	/// then synchronisation and a balance.
	/// </summary>
	[Collection("cards")]
	public class CardBankTests : IDisposable
	{
		private CardFixture m_aFixture;
		private BankFixture m_aBank;

		public CardBankTests(CardFixture aFixture)
		{
			m_aFixture = aFixture;
		}

		public void Dispose()
		{
			if (m_aBank != null)
				m_aBank.Dispose();
		}

		/// <summary>
		/// Starts the bank with the card's customer (given attributes) and an account, and more of the bank's data.
		/// </summary>
		private void _StartBank(string sCustomer, string sMore)
		{
			// sMore goes inside the bank element, after the account whose opening balance of
			// 1000.00 the balance tests expect.
			m_aBank = new BankFixture("<bank code='12345678' name='Testbank'><customer id='1234567890' name='K. Arte' " + sCustomer + "/>"
				+ "<account number='1234567' customer='1234567890' currency='EUR' opening='1000.00'/>" + sMore + "</bank>");
		}

		/// <summary>
		/// The card's contact (slot 0) after the PIN, pointed at the bank's port and stored back on the card.
		/// </summary>
		private FinContact _CardContact(string sPin, int nProfile)
		{
			string sMediaID;
			IFinSecurityMedia aMedia = FinSecurityMediaSmartCard.DetectSmartCard(out sMediaID);
			Assert.Equal(FinAuthenticateResult.Success, aMedia.Select(sMediaID));
			Assert.Equal(FinAuthenticateResult.Success, aMedia.Authenticate(null, sPin));
			// The contact is stored back to slot 0 and the card released, so FinOnlineBanking
			// finds the card free and the contact pointing at this bank.
			FinContact aContact = aMedia.ObtainContact(0);
			aContact.FinTSVersion = 300;
			aContact.SecurityProcVersion = nProfile;
			aContact.SetCommService(FinCommService.TcpIp, m_aBank.Address.Substring(7).TrimEnd('/'), null);
			aMedia.StoreContact(0, aContact);
			aMedia.Release();
			return aContact;
		}

		/// <summary>
		/// Synchronisation comes before the dialog, and the dialog is ended before the balance is
		/// read from the order.
		/// </summary>
		internal static decimal _SyncAndBalance(FinOnlineBanking aBanking, FinContact aContact)
		{
			Assert.Equal(FinOnlineBankingResult.Success, aBanking.SyncContact(aContact));
			Assert.Equal(FinOnlineBankingResult.Success, aBanking.BeginDialog(aContact, null));
			FinAcct aAcct = new FinAcct("1234567", "280", "12345678");
			aAcct.Currency = "EUR";
			FinAcctBal aOrder = new FinAcctBalBuilder(aContact).Build(aAcct, false);
			Assert.Equal(FinOnlineBankingResult.Success, aBanking.SendOrder(aOrder, false));
			aBanking.TermDialog();
			return aOrder.Balances[0].CurrentBal.Value;
		}

		/// <summary>
		/// Answers each PIN prompt with the card's PIN.
		/// </summary>
		internal sealed class Credentials : IFinCredentialForm
		{
			public string Pin;

			public DialogResult GetCredential(Form aOwner, FinContact aContact, FinCredential aCredential)
			{
				aCredential.SecretValue = Pin;
				return DialogResult.OK;
			}

			public FinAuthenticateResult AuthenticateSecure(Form aOwner, FinContact aContact, string sHeading, string sPrompt)
			{
				return FinAuthenticateResult.AuthenticateSecureNotSupported;
			}

			public DialogResult ShowMessageBox(Form aOwner, MessageBoxIcon nIcon, string sMessage)
			{
				return DialogResult.OK;
			}
		}

		internal sealed class Docket : IFinDocket
		{
			public void Append(FinDocketIcon nIcon, string sText) { }
			public void TraceAppend(string sText) { }
			public void TraceAppendLine(string sText) { }
		}

		[Fact]
		public void RdhCardKeysSyncAndBalance()
		{
			m_aFixture.FreshCard("vrn");
			// the bank's RDH-1 keys given, so that their fingerprint is known (the bank's letter)
			string sKeys = "";
			byte[] vbBankModulus = null;
			// Two 768-bit bank keys, S and V, go to the bank with their private part. Only the
			// first modulus is kept for the fingerprint.
			foreach (string sType in new[] { "S", "V" })
			{
				using (RSACryptoServiceProvider aRsa = new RSACryptoServiceProvider(768))
				{
					RSAParameters aKey = aRsa.ExportParameters(true);
					sKeys += "<bankKey profile='1' type='" + sType + "' number='1' version='1' modulus='" + Convert.ToBase64String(aKey.Modulus)
						+ "' exponent='" + Convert.ToBase64String(aKey.Exponent) + "' d='" + Convert.ToBase64String(aKey.D) + "'/>";
					vbBankModulus = vbBankModulus ?? aKey.Modulus;
				}
			}
			_StartBank("", sKeys);
			FinContact aContact = _CardContact("123456", 1);

			FinOnlineBanking aBanking = new FinOnlineBanking(new Docket(), new Credentials { Pin = "123456" }, null, null);
			// The fingerprint must be set before InitBankKeys, which receives the bank's keys.
			aContact.BankKeyFingerprint = new FinSecureKey(vbBankModulus, null).ComputeFingerprint(FinHash.RipeMD160);
			Assert.Equal(FinOnlineBankingResult.Success, aBanking.InitBankKeys(aContact));
			Assert.Equal(FinOnlineBankingResult.Success, aBanking.InitUserKeys(aContact));
			Assert.Equal(1000m, _SyncAndBalance(aBanking, aContact));
		}

		[Fact]
		public void CancelledPinPromptReleasesTheCard()
		{
			m_aFixture.FreshCard("ddv");
			_StartBank("", "");
			FinContact aContact = _CardContact("12345", 1);
			using (FormDriver aDriver = new FormDriver().Then<FinCredentialForm>(f => f.CancelButton.PerformClick()))
			{
				FinOnlineBanking aBanking = new FinOnlineBanking(new Docket(), new FinCredentialForm(), null, null);
				Assert.Equal(FinOnlineBankingResult.Cancelled, aBanking.SyncContact(aContact));
				// Left is null once the form step queued on the driver has run.
				Assert.True(aDriver.Left == null, aDriver.Left);
			}
			// another program gets the card in exclusive mode
			SCardResourceManager aResMgr;
			// This only succeeds if the card was released after the cancelled PIN prompt.
			m_aFixture.Connect(out aResMgr).Dispose();
			aResMgr.Dispose();
		}

		[Fact]
		public void DdvCardSyncAndBalance()
		{
			// the card's keys, as the bank issued them
			string sState = File.ReadAllText(m_aFixture.FreshCard("ddv"));
			// The 16 key bytes are read as hex from the card's state file and given to the bank in
			// Base64.
			Func<string, string> fKey = s => Convert.ToBase64String(Enumerable.Range(0, 16)
				.Select(n => Convert.ToByte(Regex.Match(sState, s + "=([0-9A-Fa-f]+)").Groups[1].Value.Substring(2 * n, 2), 16)).ToArray());
			_StartBank("ddvSig='" + fKey("KEY_SIG") + "' ddvEnc='" + fKey("KEY_ENC") + "'", "");
			FinContact aContact = _CardContact("12345", 1);

			FinOnlineBanking aBanking = new FinOnlineBanking(new Docket(), new Credentials { Pin = "12345" }, null, null);
			Assert.Equal(1000m, _SyncAndBalance(aBanking, aContact));
		}
	}
}
