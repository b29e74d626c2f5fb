/*
 * Works a smart-card security medium through the SDK. Each test selects the first detected medium,
 * logs in with the user PIN (and the admin PIN when one is given), acts on it and releases it. One
 * test stores a contact and a user key, then reopens the card with the user PIN alone and signs
 * with the stored key. The other changes the user PIN and reopens the card with the new one.
 */
using System;
using Galvira.FinTS;
using Xunit;

namespace Certgate.Tests
{
	/// <summary>
	/// The SDK's Certgate security medium (FinSecurityMediaCertgate) over the certgate.dll stand-in.
	/// </summary>
	public class CertgateMediumTests : CardFileTest
	{
		static FinSecurityMediaCertgate _Select(string sUserPin, string sAdminPin)
		{
			FinSecurityMediaCertgate aMedia = new FinSecurityMediaCertgate();
			// Takes the first detected medium, so at least one must be present.
			string sMediaID = aMedia.Detect()[0];
			Assert.Equal(FinAuthenticateResult.Success, aMedia.Select(sMediaID));
			Assert.Equal(FinAuthenticateResult.Success, aMedia.Authenticate(null, sUserPin));
			// The admin login is attempted only when an admin PIN is passed; reading back from the
			// card needs only the user PIN.
			if (sAdminPin != null)
				Assert.Equal(FinAuthenticateResult.Success, aMedia.AuthenticateAdmin(null, sAdminPin));
			return aMedia;
		}

		[Fact]
		public void ContactAndItsUserKeyStayOnTheCardAndSign()
		{
			// Twenty bytes is the RIPEMD-160 digest length the signature below is made for.
			byte[] vbHash = new byte[20];
			FinSecurityMediaCertgate aMedia = _Select("123456", "12345678");
			FinContact aContact = aMedia.CreateContact();
			aContact.BankCode = "12030000";
			aContact.UserID = "user1";
			aContact.SetCommService(FinCommService.Https, "https://127.0.0.1:3000/fints", null);
			aContact.FinTSVersion = 300;
			aContact.SecurityProcVersion = 2;
			aMedia.StoreContact(0, aContact);
			// The key is generated after the contact is stored in slot 0. The returned object is
			// kept so its modulus and verification can be compared after the card is reopened.
			FinSecureKey aKey = aMedia.GenerateKey(aContact, FinSecureKeyType.UserAuthenticationKey, 128, 1, 1);
			aMedia.Release();

			// Reopening after Release shows that the contact and the key were kept on the card.
			aMedia = _Select("123456", null);
			FinContact aStored = aMedia.ObtainContact(0);
			Assert.Equal("user1", aStored.UserID);
			FinSecureKey aStoredKey = aMedia.ObtainKey(aStored, FinSecureKeyType.UserAuthenticationKey, 1, 1);
			Assert.Equal(aKey.GetPublicModulus(), aStoredKey.GetPublicModulus());
			byte[] vbSignature = aMedia.SignHash(aStored, aStoredKey, FinOperationMode.ISO9796_1, FinHash.RipeMD160, vbHash);
			// Verifying with the key object from GenerateKey proves the stored key is the same key
			// pair.
			Assert.True(aKey.Verify(FinOperationMode.ISO9796_1, FinHash.RipeMD160, vbHash, vbSignature));
			aMedia.Release();
		}

		[Fact]
		public void ChangePinChecksTheOldPinFirst()
		{
			FinSecurityMediaCertgate aMedia = _Select("123456", null);
			// A wrong old PIN must be refused, with the remaining tries reported, before the
			// successful change on the next line.
			Assert.Equal(FinAuthenticateResult.WrongPassphraseTwoTriesLeft, aMedia.ChangePassphrase(null, "999999", "4321"));
			Assert.Equal(FinAuthenticateResult.Success, aMedia.ChangePassphrase(null, "123456", "4321"));
			aMedia.Release();
			// _Select asserts success itself, so this line fails if the new PIN did not take
			// effect across the release.
			_Select("4321", null).Release();
		}
	}
}
