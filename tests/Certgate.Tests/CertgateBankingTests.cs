using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FinTS.Tests.Online;
using Galvira.FinTS;
using Galvira.FinTS.Online;
using Xunit;

namespace Certgate.Tests
{
	/// <summary>
	/// The SDK over a Certgate card against the stand-in bank (RDH-2): a contact set up along the new-contact
	/// wizard's Certgate path, then sync and balance with the keys on the card; wrong and blocked PINs.
	/// </summary>
	public class CertgateBankingTests : CardFileTest, IDisposable
	{
		const string Data = "<bank code='12345678' name='Testbank'><customer id='cguser' name='C. Gate'/>"
			+ "<account number='1234567' customer='cguser' iban='DE02123456780001234567' currency='EUR' opening='250.00'/></bank>";

		readonly BankFixture m_aBank = new BankFixture(Data);
		readonly string m_sFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cgcontacts-" + Guid.NewGuid().ToString("N"))).FullName;
		readonly Credentials m_aCredentials = new Credentials();

		public new void Dispose()
		{
			m_aBank.Dispose();
			Directory.Delete(m_sFolder, true);
			base.Dispose();
		}

		/// <summary>
		/// Answers each PIN prompt with the next of the given PINs, and keeps the messages shown.
		/// </summary>
		sealed class Credentials : IFinCredentialForm, IFinDocket
		{
			public readonly Queue<string> Pins = new Queue<string>();
			public readonly List<string> Messages = new List<string>();

			public DialogResult GetCredential(Form aOwner, FinContact aContact, FinCredential aCredential)
			{
				if (Pins.Count == 0)
					return DialogResult.Cancel;
				aCredential.SecretValue = Pins.Dequeue();
				return DialogResult.OK;
			}

			public FinAuthenticateResult AuthenticateSecure(Form aOwner, FinContact aContact, string sHeading, string sPrompt)
			{
				return FinAuthenticateResult.AuthenticateSecureNotSupported;
			}

			public DialogResult ShowMessageBox(Form aOwner, MessageBoxIcon nIcon, string sMessage)
			{
				Messages.Add(sMessage);
				return DialogResult.OK;
			}

			public void Append(FinDocketIcon nIcon, string sText) { }
			public void TraceAppend(string sText) { }
			public void TraceAppendLine(string sText) { }
		}

		/// <summary>
		/// The wizard's Certgate path: user and admin PIN, contact slot 3, bank code, user, address, FinTS 3.0 with
		/// RDH-2, bank keys (their hash checked against the bank's key, then activated), user keys (active, as the bank
		/// confirmed them: the INI letter needs no activation); the finished contact goes into a contact folder, from which it is loaded again.
		/// </summary>
		FinContact _NewContact()
		{
			FinSecurityMediaCertgate aMedia = new FinSecurityMediaCertgate();
			Assert.Equal(FinAuthenticateResult.Success, aMedia.Select(aMedia.Detect()[0]));
			Assert.Equal(FinAuthenticateResult.Success, aMedia.Authenticate(null, "123456"));
			Assert.Equal(FinAuthenticateResult.Success, aMedia.AuthenticateAdmin(null, "12345678"));
			FinContact aContact = aMedia.ObtainContact(2);
			aContact.BankCode = "12345678";
			aContact.UserID = "cguser";
			aContact.SetCommService(FinCommService.TcpIp, m_aBank.Address.Substring(7).TrimEnd('/'), null);
			aContact.FinTSVersion = 300;
			aContact.SecurityProcVersion = 2;
			aMedia.StoreContact(2, aContact);

			Credentials aCredentials = new Credentials();
			FinOnlineBanking aBanking = new FinOnlineBanking(aCredentials, aCredentials, null, null);
			Assert.Equal(FinOnlineBankingResult.Success, aBanking.InitBankKeys(aContact));
			FinSecureKey aBankKey = aContact.GetBankKey(FinSecureKeyType.BankAuthenticationKey);
			string sBankModulus = m_aBank.Load().SelectSingleNode("/bank/bankKey[@profile='2' and @type='S']/@modulus").Value;
			Assert.Equal(Convert.FromBase64String(sBankModulus), aBankKey.GetPublicModulus());
			aContact.ActivateBankKeys();

			Assert.Equal(FinOnlineBankingResult.Success, aBanking.InitUserKeys(aContact));
			FinSecureKey aUserKey = aMedia.ObtainKey(aContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
			string sUserModulus = m_aBank.Load().SelectSingleNode("/bank/customer/userKey[@type='S']/@modulus").Value;
			Assert.Equal(Convert.FromBase64String(sUserModulus), aUserKey.GetPublicModulus());
			Assert.Equal(FinSecureKeyState.Active, aUserKey.KeyState);
			Assert.Equal(FinSecureKeyState.Active, aMedia.ObtainKey(aContact, FinSecureKeyType.UserCipheringKey, 999, 999).KeyState);
			Assert.Empty(aCredentials.Messages);

			aContact.ContactName = "Certgate";
			new FinContactFolder(m_sFolder, null).Add(aContact);
			aMedia.Release();
			return new FinContactFolder(m_sFolder, null).FindContact("Certgate");
		}

		static decimal _Balance(FinOnlineBanking aBanking, FinContact aContact)
		{
			Assert.Equal(FinOnlineBankingResult.Success, aBanking.BeginDialog(aContact, null));
			FinAcct aAcct = new FinAcct("1234567", "280", "12345678");
			aAcct.Currency = "EUR";
			FinAcctBal aOrder = new FinAcctBalBuilder(aContact).Build(aAcct, false);
			Assert.Equal(FinOnlineBankingResult.Success, aBanking.SendOrder(aOrder, false));
			aBanking.TermDialog();
			return aOrder.Balances[0].CurrentBal.Value;
		}

		[Fact]
		public void NewContactOnTheCardSyncsAndFetchesTheBalanceOverRdh()
		{
			FinContact aContact = _NewContact();
			FinOnlineBanking aBanking = new FinOnlineBanking(m_aCredentials, m_aCredentials, null, null);
			m_aCredentials.Pins.Enqueue("123456");
			Assert.Equal(FinOnlineBankingResult.Success, aBanking.SyncContact(aContact));
			Assert.NotNull(aContact.CustSysID);
			m_aCredentials.Pins.Enqueue("123456");
			Assert.Equal(250m, _Balance(aBanking, aContact));
		}

		[Theory]
		[InlineData(1, FinOnlineBankingResult.Success)]
		[InlineData(3, FinOnlineBankingResult.Failed)]
		public void WrongPinsAreAskedAgainWithTheTriesLeftUntilTheCardIsBlocked(int nWrong, FinOnlineBankingResult nResult)
		{
			FinContact aContact = _NewContact();
			FinAuthenticateResult[] vnShown = { FinAuthenticateResult.WrongPassphraseTwoTriesLeft,
				FinAuthenticateResult.WrongPassphraseOneTryLeft, FinAuthenticateResult.MediaBlocked };
			for (int i = 0; i < nWrong; i++)
				m_aCredentials.Pins.Enqueue("654321");
			m_aCredentials.Pins.Enqueue("123456");

			Assert.Equal(nResult, new FinOnlineBanking(m_aCredentials, m_aCredentials, null, null).SyncContact(aContact));

			Assert.Equal(Array.ConvertAll(vnShown, n => FinOnlineBanking.GetAuthenticateResultMessage(n, FinSecurityMediaType.Certgate)).Take(nWrong),
				m_aCredentials.Messages);
			if (nWrong == 3)
				Assert.Equal(FinAuthenticateResult.MediaBlocked, aContact.Authenticate("123456"));
		}
	}
}
