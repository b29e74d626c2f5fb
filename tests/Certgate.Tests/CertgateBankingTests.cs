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
	/// The SDK over a Certgate card against the stand-in bank (RDH-2): wrong and blocked user PINs as the online
	/// jobs meet them (the wizard path itself: tests/FinTS.Tests/Certgate).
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
		/// A contact on the card as the new-contact wizard leaves it (slot 3, RDH-2, bank keys activated, user keys
		/// submitted), saved in a contact folder and loaded again.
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
			aContact.ActivateBankKeys();
			Assert.Equal(FinOnlineBankingResult.Success, aBanking.InitUserKeys(aContact));

			aContact.ContactName = "Certgate";
			new FinContactFolder(m_sFolder, null).Add(aContact);
			aMedia.Release();
			return new FinContactFolder(m_sFolder, null).FindContact("Certgate");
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
