using System;
using System.IO;
using Galvira.Swift;
using Xunit;

namespace Galvira.FinTS.Tests.Rdh
{
	/// <summary>
	///     RDH jobs through FinDialog against the stand-in bank, in the steps FinOnlineBanking takes them.
	/// </summary>
	public class RdhJobTests : IDisposable
	{
		private readonly RdhBank m_aBank = new RdhBank();

		public void Dispose()
		{
			m_aBank.Dispose();
		}

		private FinContact _NewContact(IFinSecurityMedia aMedia, int nProfile)
		{
			FinContact aContact = aMedia.CreateContact();
			aContact.CountryCode = "280";
			aContact.BankCode = RdhBank.BankCode;
			aContact.UserID = RdhBank.UserID;
			aContact.FinTSVersion = 300;
			aContact.SecurityProcVersion = nProfile;
			aContact.SetCommService(FinCommService.TcpIp, "127.0.0.1:" + m_aBank.Port, null);
			return aContact;
		}

		private FinSecurityMediaRDH2 _NewKeyFile(string sName)
		{
			FinSecurityMediaRDH2 aMedia = new FinSecurityMediaRDH2();
			aMedia.Create(Path.Combine(m_aBank.Folder, sName), null, "geheim12");
			return aMedia;
		}

		private static FinMessage _Run(FinContact aContact, FinDialogType nType)
		{
			FinDialog aDialog = new FinDialog(aContact);
			FinMessage aMessage = aDialog.InitDialog(nType, null, null, null);
			if (aDialog.State == FinDialogState.Online)
				aDialog.TermDialog();
			return aMessage;
		}

		private static void _GenerateUserKeys(IFinSecurityMedia aMedia, FinContact aContact, int nVersion)
		{
			int nLength = aContact.GetBankKey(FinSecureKeyType.BankCipheringKey).KeyLength;
			aMedia.GenerateKey(aContact, FinSecureKeyType.UserAuthenticationKey, nLength, aContact.SecurityProcVersion, nVersion);
			aMedia.GenerateKey(aContact, FinSecureKeyType.UserCipheringKey, nLength, aContact.SecurityProcVersion, nVersion);
		}

		/// <summary>
		///     Key file, bank keys (checked against the letter's fingerprint) and submitted user keys.
		/// </summary>
		private FinContact _Initialise(IFinSecurityMedia aMedia, int nProfile)
		{
			FinContact aContact = _NewContact(aMedia, nProfile);
			aMedia.StoreContact(0, aContact);
			aContact.BankKeyFingerprint = new FinSecureKey(m_aBank.BankSignatureModulus, null).ComputeFingerprint(FinHash.RipeMD160);
			Assert.True(_Run(aContact, FinDialogType.InitBankKey).Success);
			_GenerateUserKeys(aMedia, aContact, 1);
			Assert.True(_Run(aContact, FinDialogType.InitUserKey).Success);
			return aContact;
		}

		private static FinAcctBalResp _Balance(FinContact aContact)
		{
			FinDialog aDialog = new FinDialog(aContact);
			Assert.True(aDialog.InitDialog(FinDialogType.Standard, null, null, null).Success);
			FinAcct aAcct = new FinAcct(RdhBank.AcctNo, "280", RdhBank.BankCode);
			aAcct.Currency = "EUR";
			FinAcctBal aOrder = new FinAcctBalBuilder(aContact).Build(aAcct, false);
			aDialog.ExecuteOrder(aOrder, null);
			aDialog.TermDialog();
			Assert.True(aOrder.Success);
			return aOrder.Balances[0];
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void BankKeysAreActiveOnlyWhenTheLettersFingerprintMatches(bool fMatching)
		{
			FinSecurityMediaRDH2 aMedia = _NewKeyFile("keys.rdh2");
			FinContact aContact = _NewContact(aMedia, 2);
			aMedia.StoreContact(0, aContact);
			byte[] vbModulus = (byte[])m_aBank.BankSignatureModulus.Clone();
			if (!fMatching)
				vbModulus[5] ^= 1;
			aContact.BankKeyFingerprint = new FinSecureKey(vbModulus, null).ComputeFingerprint(FinHash.RipeMD160);

			Assert.True(_Run(aContact, FinDialogType.InitBankKey).Success);

			FinSecureKey aBankKey = aMedia.ObtainKey(aContact, FinSecureKeyType.BankAuthenticationKey, 999, 999);
			Assert.Equal(m_aBank.BankSignatureModulus, aBankKey.GetPublicModulus());
			Assert.Equal(fMatching ? FinSecureKeyState.Active : FinSecureKeyState.Passive, aBankKey.KeyState);
			Assert.NotNull(aMedia.ObtainKey(aContact, FinSecureKeyType.BankCipheringKey, 999, 999));
		}

		[Fact]
		public void SubmittedUserKeysAreTheBanksAndCarrySyncBalanceAndTransfer()
		{
			FinSecurityMediaRDH2 aMedia = _NewKeyFile("keys.rdh2");
			FinContact aContact = _Initialise(aMedia, 2);

			// the INI letter's fingerprint of the user's key is that of the key the bank holds
			FinSecureKey aUserKey = aMedia.ObtainKey(aContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
			Assert.Equal(FinSecureKeyState.Active, aUserKey.KeyState);
			Assert.Equal(aUserKey.ComputeFingerprint(FinHash.RipeMD160),
				new FinSecureKey(m_aBank.UserKeyModulus("S"), null).ComputeFingerprint(FinHash.RipeMD160));

			Assert.True(_Run(aContact, FinDialogType.SyncCustSysID).Success);
			Assert.NotNull(aContact.CustSysID);
			Assert.True(aContact.BPD.SecurityMethodParam.IsSupported("RDH", 2));

			Assert.Equal(1000m, _Balance(aContact).CurrentBal.Value);

			FinDialog aDialog = new FinDialog(aContact);
			Assert.True(aDialog.InitDialog(FinDialogType.Standard, null, null, null).Success);
			FinAcct aFrom = new FinAcct(RdhBank.AcctNo, "280", RdhBank.BankCode);
			aFrom.Currency = "EUR";
			FinRemitt aRemitt = new FinRemitt(aFrom, new FinAcct("7654321", "280", RdhBank.BankCode), "A. Other",
				new SwiftAmt(12.5m, "EUR"), "51");
			aRemitt.PaymtPurpose = new[] { "Miete" };
			FinOrder aOrder = new FinSingRemittBuilder(aContact).Build(aRemitt);
			aDialog.ExecuteOrder(aOrder, null);
			aDialog.TermDialog();
			Assert.True(aOrder.Success);
			Assert.Equal(987.5m, _Balance(aContact).CurrentBal.Value);
		}

		[Theory]
		[InlineData(2)]
		[InlineData(10)]
		public void KeyChangeOrProfileChangeGivesTheBankNewKeysThatSignFromThen(int nNewProfile)
		{
			FinSecurityMediaRDH2 aMedia = _NewKeyFile("keys.rdh2");
			FinContact aContact = _Initialise(aMedia, 2);
			FinSecureKey aOldKey = aMedia.ObtainKey(aContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);

			// the new profile's bank keys come first (a profile change needs a synchronised new contact)
			FinContact aNewContact = aContact;
			if (nNewProfile != 2)
			{
				aNewContact = _NewContact(aMedia, nNewProfile);
				Assert.True(_Run(aNewContact, FinDialogType.InitBankKey).Success);
			}
			int nVersion = nNewProfile == 2 ? aOldKey.KeyVersion + 1 : 1;
			int nLength = aNewContact.GetBankKey(FinSecureKeyType.BankCipheringKey).KeyLength;
			FinSecureKey aNewKey = aMedia.GenerateKey(aNewContact, FinSecureKeyType.UserAuthenticationKey, nLength, nNewProfile, nVersion);
			FinSecureKey aNewKey2 = aMedia.GenerateKey(aNewContact, FinSecureKeyType.UserCipheringKey, nLength, nNewProfile, nVersion);

			FinDialog aDialog = new FinDialog(aContact);
			Assert.True(aDialog.InitDialog(FinDialogType.KeyChange, null, null, null).Success);
			FinMessage aMessage = aDialog.KeyChange(aNewKey, aNewKey2, aNewContact.SecurityProfile);
			if (aDialog.State == FinDialogState.Online)
				aDialog.TermDialog();
			Assert.True(aMessage.Success);
			aMedia.ElevateKey(aNewContact, aNewKey, FinSecureKeyState.Active);
			aMedia.ElevateKey(aNewContact, aNewKey2, FinSecureKeyState.Active);

			Assert.Equal(aNewKey.GetPublicModulus(), m_aBank.UserKeyModulus("S"));
			Assert.Equal(1000m, _Balance(aNewContact).CurrentBal.Value);
		}

		[Fact]
		public void SignatureWithKeysTheBankDoesNotHoldIsRejected()
		{
			_Initialise(_NewKeyFile("keys.rdh2"), 2);

			// another key file for the same user, whose keys never reached the bank
			FinSecurityMediaRDH2 aOther = _NewKeyFile("other.rdh2");
			FinContact aContact = _NewContact(aOther, 2);
			aOther.StoreContact(0, aContact);
			Assert.True(_Run(aContact, FinDialogType.InitBankKey).Success);
			_GenerateUserKeys(aOther, aContact, 1);

			FinDialog aDialog = new FinDialog(aContact);
			FinMessage aMessage = aDialog.InitDialog(FinDialogType.Standard, null, null, null);
			Assert.False(aMessage.Success);
			Assert.NotNull(aMessage.FindStatusCode(9340, true, true));
			Assert.NotEqual(FinDialogState.Online, aDialog.State);
		}
	}
}
