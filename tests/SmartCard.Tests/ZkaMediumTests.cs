/*
 * Tests FinSecurityMediaZKA as the SDK sees it. DetectSmartCard on a fresh ZKA card yields the
 * medium and its ID, and Select then Authenticate open it. After that, contacts can be stored and
 * the signature key used. The medium is released in Dispose; ChangesThePin also releases it midway
 * and selects again, to show the new PIN stays on the card.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Galvira.FinTS;
using Xunit;

namespace SmartCard.Tests
{
	/// <summary>
	/// The SDK over the ZKA signature card medium (FinSecurityMediaZKA), against the stand-in card.
	/// </summary>
	[Collection("cards")]
	public class ZkaMediumTests : IDisposable
	{
		private IFinSecurityMedia m_aMedia;
		private string m_sMediaID;

		public ZkaMediumTests(CardFixture aFixture)
		{
			aFixture.FreshCard("zka");
			m_aMedia = FinSecurityMediaSmartCard.DetectSmartCard(out m_sMediaID);
		}

		public void Dispose()
		{
			if (m_aMedia != null)
				m_aMedia.Release();
		}

		[Fact]
		public void DetectsTheCardStoresAContactAndSigns()
		{
			Assert.IsType<FinSecurityMediaZKA>(m_aMedia);
			// Only the ID's first characters are fixed; the rest is not checked.
			Assert.StartsWith("6728", m_sMediaID);
			Assert.Equal(FinAuthenticateResult.Success, m_aMedia.Select(m_sMediaID));
			Assert.Equal(FinAuthenticateResult.Success, m_aMedia.Authenticate(null, "123456"));

			// The card starts without a bank record. The test writes one into slot 0 and reads it
			// back, checking that the HTTPS service and URL survive.
			FinContact aContact = m_aMedia.CreateContact();
			aContact.CountryCode = "280";
			aContact.BankCode = "12345678";
			aContact.UserID = "kunde1";
			aContact.SetCommService(FinCommService.Https, "https://127.0.0.1:3000/fints", null);
			m_aMedia.StoreContact(0, aContact);
			FinContact aRead = m_aMedia.ObtainContact(0);
			Assert.Equal("12345678", aRead.BankCode);
			Assert.Equal("kunde1", aRead.UserID);
			Assert.Equal(FinCommService.Https, aRead.CommService);
			Assert.Equal("https://127.0.0.1:3000/fints", aRead.CommAddress);

			FinSecureKey aKey = m_aMedia.ObtainKey(aRead, FinSecureKeyType.UserSignatureKey, 999, 999);
			byte[] vbHash = new SHA1Managed().ComputeHash(Encoding.ASCII.GetBytes("HKSAK"));
			byte[] vbSignature = m_aMedia.SignHash(aRead, aKey, FinOperationMode.PKCS1, FinHash.Sha1, vbHash);
			Assert.True(aKey.Verify(FinOperationMode.PKCS1, FinHash.Sha1, vbHash, vbSignature));
			// On a fresh card the key's signature ID reads 1 after this one signature.
			Assert.Equal(1, aKey.SignatureID);
		}

		[Fact]
		public void WrongPinReportsTriesLeftThenBlocks()
		{
			Assert.Equal(FinAuthenticateResult.Success, m_aMedia.Select(m_sMediaID));
			// Each wrong PIN lowers the tries left, from two to none. After that even the right
			// PIN gives MediaBlocked.
			Assert.Equal(FinAuthenticateResult.WrongPassphraseTwoTriesLeft, m_aMedia.Authenticate(null, "111111"));
			Assert.Equal(FinAuthenticateResult.WrongPassphraseOneTryLeft, m_aMedia.Authenticate(null, "111111"));
			Assert.Equal(FinAuthenticateResult.WrongPassphraseNoTriesLeft, m_aMedia.Authenticate(null, "111111"));
			Assert.Equal(FinAuthenticateResult.MediaBlocked, m_aMedia.Authenticate(null, "123456"));
		}

		[Fact]
		public void ChangesThePin()
		{
			Assert.Equal(FinAuthenticateResult.Success, m_aMedia.Select(m_sMediaID));
			Assert.Equal(FinAuthenticateResult.Success, m_aMedia.ChangePassphrase(null, "123456", "24680135"));
			// Release and Select again, so the new PIN is checked in a new session. The old PIN
			// now fails and costs a try.
			m_aMedia.Release();
			Assert.Equal(FinAuthenticateResult.Success, m_aMedia.Select(m_sMediaID));
			Assert.Equal(FinAuthenticateResult.WrongPassphraseTwoTriesLeft, m_aMedia.Authenticate(null, "123456"));
			Assert.Equal(FinAuthenticateResult.Success, m_aMedia.Authenticate(null, "24680135"));
		}
	}
}
