/*
 * Runs RDH-2 online jobs against a bank that is started afresh for each test instance and disposed
 * with it. Key files go into the bank's data folder. _Initialise fetches the bank keys, checks
 * them against the fingerprint of the bank's signature modulus and submits the user keys; most
 * tests build on it. Credentials answers passphrase prompts from a queue, falling back to the
 * right passphrase, and records each message shown, while Docket drops all output. _Balance and
 * _Key wrap whole dialogs and media sessions, closing them afterwards, so the next step starts
 * from a closed state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Galvira.FinTS.Online;
using Galvira.Swift;
using Xunit;

namespace Galvira.FinTS.Tests.Rdh
{
	/// <summary>
	///     RDH jobs through FinOnlineBanking against the stand-in bank, on RDH-2 key files made here.
	/// </summary>
	public class RdhJobTests : IDisposable
	{
		/// <summary>
		/// Built per test instance, so every test meets accounts at their opening balances.
		/// </summary>
		private readonly RdhBank m_aBank = new RdhBank();
		private readonly Credentials m_aCredentials = new Credentials();
		private readonly FinOnlineBanking m_aBanking;

		public RdhJobTests()
		{
			m_aBanking = new FinOnlineBanking(new Docket(), m_aCredentials, null, null);
		}

		public void Dispose()
		{
			m_aBank.Dispose();
		}

		/// <summary>
		///     Answers each passphrase prompt with the next of the given passphrases (then with the right one),
		///     and keeps the messages shown.
		/// </summary>
		private sealed class Credentials : IFinCredentialForm
		{
			public readonly Queue<string> Passphrases = new Queue<string>();
			public readonly List<string> Messages = new List<string>();

			public DialogResult GetCredential(Form aOwner, FinContact aContact, FinCredential aCredential)
			{
				// An empty queue yields "geheim12", the passphrase every key file here is created
				// with; one queued wrong value gives exactly one failed attempt.
				aCredential.SecretValue = Passphrases.Count > 0 ? Passphrases.Dequeue() : "geheim12";
				return DialogResult.OK;
			}

			public FinAuthenticateResult AuthenticateSecure(Form aOwner, FinContact aContact, string sHeading, string sPrompt)
			{
				return FinAuthenticateResult.AuthenticateSecureNotSupported;
			}

			public DialogResult ShowMessageBox(Form aOwner, MessageBoxIcon nIcon, string sMessage)
			{
				// Messages are kept so a test can count them.
				Messages.Add(sMessage);
				return DialogResult.OK;
			}
		}

		private sealed class Docket : IFinDocket
		{
			/// <summary>
			/// Docket and trace output are discarded.
			/// </summary>
			public void Append(FinDocketIcon nIcon, string sText) { }
			public void TraceAppend(string sText) { }
			public void TraceAppendLine(string sText) { }
		}

		/// <summary>
		///     A contact of the key file for the bank's RDH user, as the new-contact wizard stores it in slot 0.
		/// </summary>
		private FinContact _NewContact(IFinSecurityMedia aMedia, int nProfile)
		{
			FinContact aContact = aMedia.CreateContact();
			aContact.CountryCode = "280";
			aContact.BankCode = RdhBank.BankCode;
			aContact.UserID = RdhBank.UserID;
			// FinTS 300 with the given profile: 2 for the key files made here, 10 for the profile
			// change.
			aContact.FinTSVersion = 300;
			aContact.SecurityProcVersion = nProfile;
			// The bank's port is read once it has started, so the address is built from it.
			aContact.SetCommService(FinCommService.TcpIp, "127.0.0.1:" + m_aBank.Port, null);
			return aContact;
		}

		private FinContact _NewKeyFile(string sName)
		{
			FinSecurityMediaRDH2 aMedia = new FinSecurityMediaRDH2();
			// Created with the same passphrase that the credentials fall back to.
			aMedia.Create(Path.Combine(m_aBank.Folder, sName), null, "geheim12");
			FinContact aContact = _NewContact(aMedia, 2);
			aMedia.StoreContact(0, aContact);
			// The returned contact stays in use after Release; callers authenticate again when
			// they need its media.
			aMedia.Release();
			return aContact;
		}

		/// <summary>
		///     Key file, the bank's keys (checked against the fingerprint from the bank's letter) and the user's keys.
		/// </summary>
		private FinContact _Initialise()
		{
			FinContact aContact = _NewKeyFile("keys.rdh2");
			// The expected fingerprint is RIPEMD-160 over the bank's signature modulus; bank keys
			// are fetched before user keys are submitted.
			aContact.BankKeyFingerprint = new FinSecureKey(m_aBank.BankSignatureModulus, null).ComputeFingerprint(FinHash.RipeMD160);
			Assert.Equal(FinOnlineBankingResult.Success, m_aBanking.InitBankKeys(aContact));
			Assert.Equal(FinOnlineBankingResult.Success, m_aBanking.InitUserKeys(aContact));
			return aContact;
		}

		private static FinAcct _Acct(string sAcctNo)
		{
			FinAcct aAcct = new FinAcct(sAcctNo, "280", RdhBank.BankCode);
			aAcct.Currency = "EUR";
			return aAcct;
		}

		private decimal _Balance(FinContact aContact)
		{
			Assert.Equal(FinOnlineBankingResult.Success, m_aBanking.BeginDialog(aContact, null));
			FinAcctBal aOrder = new FinAcctBalBuilder(aContact).Build(_Acct(RdhBank.AcctNo), false);
			Assert.Equal(FinOnlineBankingResult.Success, m_aBanking.SendOrder(aOrder, false));
			m_aBanking.TermDialog();
			// Reads the current balance of the first balance record after the dialog is closed.
			return aOrder.Balances[0].CurrentBal.Value;
		}

		private FinSecureKey _Key(FinContact aContact, FinSecureKeyType nType)
		{
			Assert.Equal(FinAuthenticateResult.Success, aContact.Authenticate("geheim12"));
			FinSecureKey aKey = aContact.SecurityMedia.ObtainKey(aContact, nType, 999, 999);
			// Released after reading, so the next authentication starts on a closed media.
			aContact.Release();
			return aKey;
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void BankKeysAreActiveOnlyWhenTheLettersFingerprintMatches(bool fMatching)
		{
			FinContact aContact = _NewKeyFile("keys.rdh2");
			// A copy, so that flipping a bit leaves the bank's modulus intact for the later
			// comparison.
			byte[] vbModulus = (byte[])m_aBank.BankSignatureModulus.Clone();
			if (!fMatching)
				vbModulus[5] ^= 1;
			aContact.BankKeyFingerprint = new FinSecureKey(vbModulus, null).ComputeFingerprint(FinHash.RipeMD160);

			// InitBankKeys succeeds either way; a mismatch shows only in the key's state, Passive
			// instead of Active.
			Assert.Equal(FinOnlineBankingResult.Success, m_aBanking.InitBankKeys(aContact));

			FinSecureKey aBankKey = aContact.GetBankKey(FinSecureKeyType.BankAuthenticationKey);
			Assert.Equal(m_aBank.BankSignatureModulus, aBankKey.GetPublicModulus());
			Assert.Equal(fMatching ? FinSecureKeyState.Active : FinSecureKeyState.Passive, aBankKey.KeyState);
		}

		[Fact]
		public void WrongPassphraseIsRefusedAndAskedAgain()
		{
			FinContact aContact = _NewKeyFile("keys.rdh2");
			// One wrong passphrase, then the fallback right one: the fetch still succeeds and
			// exactly one message is shown.
			m_aCredentials.Passphrases.Enqueue("geheim13");

			Assert.Equal(FinOnlineBankingResult.Success, m_aBanking.InitBankKeys(aContact));
			Assert.Single(m_aCredentials.Messages);
		}

		[Fact]
		public void SubmittedUserKeysAreTheBanksAndCarrySyncBalanceAndTransfer()
		{
			FinContact aContact = _Initialise();

			// the INI letter's hash of the user's key is that of the key the bank holds
			FinSecureKey aUserKey = _Key(aContact, FinSecureKeyType.UserAuthenticationKey);
			Assert.Equal(FinSecureKeyState.Active, aUserKey.KeyState);
			Assert.Equal(aUserKey.ComputeFingerprint(FinHash.RipeMD160),
				new FinSecureKey(m_aBank.UserKeyModulus("S"), null).ComputeFingerprint(FinHash.RipeMD160));

			Assert.Equal(FinOnlineBankingResult.Success, m_aBanking.SyncContact(aContact));
			Assert.NotNull(aContact.CustSysID);
			// Before any order, the balance is the opening 1000.
			Assert.Equal(1000m, _Balance(aContact));

			Assert.Equal(FinOnlineBankingResult.Success, m_aBanking.BeginDialog(aContact, null));
			FinRemitt aRemitt = new FinRemitt(_Acct(RdhBank.AcctNo), _Acct("7654321"), "A. Other", new SwiftAmt(12.5m, "EUR"), "51");
			aRemitt.PaymtPurpose = new[] { "Miete" };
			FinOrder aOrder = new FinSingRemittBuilder(aContact).Build(aRemitt);
			Assert.Equal(FinOnlineBankingResult.Success, m_aBanking.SendOrder(aOrder, false));
			m_aBanking.TermDialog();
			// 12.50 has left the account: 1000 - 12.5 = 987.5.
			Assert.Equal(987.5m, _Balance(aContact));
		}

		[Fact]
		public void KeyChangeGivesTheBankNewKeysThatSignFromThen()
		{
			FinContact aContact = _Initialise();
			byte[] vbOldModulus = m_aBank.UserKeyModulus("S");

			Assert.Equal(FinOnlineBankingResult.Success, m_aBanking.KeyChange(aContact));

			FinSecureKey aNewKey = _Key(aContact, FinSecureKeyType.UserAuthenticationKey);
			// After KeyChange the key is version 2, and the bank now holds its modulus in place of
			// the old one.
			Assert.Equal(2, aNewKey.KeyVersion);
			Assert.Equal(aNewKey.GetPublicModulus(), m_aBank.UserKeyModulus("S"));
			Assert.NotEqual(vbOldModulus, m_aBank.UserKeyModulus("S"));
			// A balance fetch after the change succeeds, so the bank takes signatures by the new
			// key.
			Assert.Equal(1000m, _Balance(aContact));
		}

		[Fact]
		public void ProfileChangeFromRdh2ToRdh10()
		{
			FinContact aContact = _Initialise();
			// Authenticating opens the key file so that a profile-10 contact can be made on the
			// same media; that contact gets its own bank keys before ProfileChange.
			Assert.Equal(FinAuthenticateResult.Success, aContact.Authenticate("geheim12"));
			FinContact aNewContact = _NewContact(aContact.SecurityMedia, 10);
			aContact.Release();
			Assert.Equal(FinOnlineBankingResult.Success, m_aBanking.InitBankKeys(aNewContact));

			Assert.Equal(FinOnlineBankingResult.Success, m_aBanking.ProfileChange(aContact, aNewContact));

			// The bank's stored signature key now carries profile 10, and the new contact can
			// fetch a balance.
			Assert.Equal("10", (string)m_aBank.Data().SelectSingleNode("customer/userKey[@type='S']/@profile").Value);
			Assert.Equal(1000m, _Balance(aNewContact));
		}

		[Fact]
		public void SignatureWithKeysTheBankDoesNotHoldIsRejected()
		{
			_Initialise();

			// another key file for the same user, whose keys never reached the bank
			FinContact aOther = _NewKeyFile("other.rdh2");
			Assert.Equal(FinOnlineBankingResult.Success, m_aBanking.InitBankKeys(aOther));
			Assert.Equal(FinAuthenticateResult.Success, aOther.Authenticate("geheim12"));
			// Keys are generated at the length of the bank's ciphering key, so they match the
			// submitted keys in length but not in value.
			int nLength = aOther.GetBankKey(FinSecureKeyType.BankCipheringKey).KeyLength;
			aOther.SecurityMedia.GenerateKey(aOther, FinSecureKeyType.UserAuthenticationKey, nLength, 2, 1);
			aOther.SecurityMedia.GenerateKey(aOther, FinSecureKeyType.UserCipheringKey, nLength, 2, 1);
			aOther.Release();

			// A raw dialog lets the test read the status in the bank's reply to the dialog init.
			FinDialog aDialog = new FinDialog(aOther);
			Assert.Equal(FinAuthenticateResult.Success, aOther.Authenticate("geheim12"));
			FinMessage aMessage = aDialog.InitDialog(FinDialogType.Standard, null, null, null);
			// The reply carries status 9340 and the dialog does not reach Online; BeginDialog
			// through FinOnlineBanking fails the same way.
			Assert.NotNull(aMessage.FindStatusCode(9340, true, true));
			Assert.NotEqual(FinDialogState.Online, aDialog.State);
			Assert.Equal(FinOnlineBankingResult.Failed, m_aBanking.BeginDialog(aOther, null));
		}
	}
}
