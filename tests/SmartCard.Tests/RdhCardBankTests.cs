using System;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;
using FinTS.Tests.Online;
using Galvira.FinTS;
using Galvira.FinTS.Online;
using Xunit;

namespace SmartCard.Tests
{
	/// <summary>
	/// The RDH card (FinSecurityMediaVRN, RDH-1) against the stand-in bank through FinOnlineBanking: the bank's keys
	/// onto the card, the card's keys to the bank, synchronisation and a balance.
	/// </summary>
	[Collection("cards")]
	public class RdhCardBankTests : IDisposable
	{
		private const string PIN = "123456";

		private CardFixture m_aFixture;
		private BankFixture m_aBank;
		private byte[] m_vbBankModulus;

		public RdhCardBankTests(CardFixture aFixture)
		{
			m_aFixture = aFixture;
			// the card's customer with an account; the bank's RDH-1 keys given, so that their fingerprint is known (the bank's letter)
			XmlDocument aDoc = new XmlDocument();
			aDoc.LoadXml("<bank code='12345678' name='RDH Testbank'><customer id='1234567890' name='K. Arte'/>"
				+ "<account number='1234567' customer='1234567890' currency='EUR' opening='1000.00'/></bank>");
			foreach (string sType in new[] { "S", "V" })
			{
				using (RSACryptoServiceProvider aRsa = new RSACryptoServiceProvider(768))
				{
					RSAParameters aKey = aRsa.ExportParameters(true);
					XmlElement aElem = aDoc.CreateElement("bankKey");
					foreach (string[] vsAttr in new[] { new[] { "profile", "1" }, new[] { "type", sType }, new[] { "number", "1" }, new[] { "version", "1" },
						new[] { "modulus", Convert.ToBase64String(aKey.Modulus) }, new[] { "exponent", Convert.ToBase64String(aKey.Exponent) },
						new[] { "d", Convert.ToBase64String(aKey.D) } })
						aElem.SetAttribute(vsAttr[0], vsAttr[1]);
					aDoc.DocumentElement.AppendChild(aElem);
					if (sType == "S")
						m_vbBankModulus = aKey.Modulus;
				}
			}
			m_aBank = new BankFixture(aDoc.OuterXml);
		}

		public void Dispose()
		{
			m_aBank.Dispose();
		}

		/// <summary>
		/// Answers each PIN prompt with the card's PIN.
		/// </summary>
		private sealed class Credentials : IFinCredentialForm
		{
			public DialogResult GetCredential(Form aOwner, FinContact aContact, FinCredential aCredential)
			{
				aCredential.SecretValue = PIN;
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

		private sealed class Docket : IFinDocket
		{
			public void Append(FinDocketIcon nIcon, string sText) { }
			public void TraceAppend(string sText) { }
			public void TraceAppendLine(string sText) { }
		}

		[Fact]
		public void CardKeysSyncAndBalance()
		{
			m_aFixture.FreshCard("vrn");
			string sMediaID;
			IFinSecurityMedia aMedia = FinSecurityMediaSmartCard.DetectSmartCard(out sMediaID);
			Assert.Equal(FinAuthenticateResult.Success, aMedia.Select(sMediaID));
			Assert.Equal(FinAuthenticateResult.Success, aMedia.Authenticate(null, PIN));
			// the card's contact, pointed at the bank's port
			FinContact aContact = aMedia.ObtainContact(0);
			aContact.FinTSVersion = 300;
			aContact.SecurityProcVersion = 1;
			aContact.SetCommService(FinCommService.TcpIp, m_aBank.Address.Substring(7).TrimEnd('/'), null);
			aMedia.StoreContact(0, aContact);
			aMedia.Release();

			FinOnlineBanking aBanking = new FinOnlineBanking(new Docket(), new Credentials(), null, null);
			aContact.BankKeyFingerprint = new FinSecureKey(m_vbBankModulus, null).ComputeFingerprint(FinHash.RipeMD160);
			Assert.Equal(FinOnlineBankingResult.Success, aBanking.InitBankKeys(aContact));
			Assert.Equal(FinOnlineBankingResult.Success, aBanking.InitUserKeys(aContact));
			Assert.Equal(FinOnlineBankingResult.Success, aBanking.SyncContact(aContact));
			Assert.NotNull(aContact.CustSysID);

			Assert.Equal(FinOnlineBankingResult.Success, aBanking.BeginDialog(aContact, null));
			FinAcct aAcct = new FinAcct("1234567", "280", "12345678");
			aAcct.Currency = "EUR";
			FinAcctBal aOrder = new FinAcctBalBuilder(aContact).Build(aAcct, false);
			Assert.Equal(FinOnlineBankingResult.Success, aBanking.SendOrder(aOrder, false));
			aBanking.TermDialog();
			Assert.Equal(1000m, aOrder.Balances[0].CurrentBal.Value);
		}
	}
}
