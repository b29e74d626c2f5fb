using System;
using System.IO;
using Galvira.FinTS;
using Xunit;

namespace Galvira.FinTS.Tests.Rdh
{
	public class KeyFileTests : IDisposable
	{
		private readonly string m_sDir = Path.Combine(Path.GetTempPath(), "rdhtest-" + Guid.NewGuid().ToString("N"));

		public KeyFileTests() { Directory.CreateDirectory(m_sDir); }
		public void Dispose() { Directory.Delete(m_sDir, true); }

		private static IFinSecurityMedia _New(string sFormat)
		{
			return sFormat == "RDH2" ? (IFinSecurityMedia)new FinSecurityMediaRDH2() : new FinSecurityMediaRDH();
		}

		[Theory]
		[InlineData("RDH2", 128)]
		[InlineData("RDH", 96)]
		public void CreatedKeyFileOpensWithItsPassphraseAndSignsAndDecrypts(string sFormat, int nKeyLength)
		{
			string sFile = Path.Combine(m_sDir, "user.key");
			IFinSecurityMedia aMedia = _New(sFormat);
			aMedia.Create(sFile, null, "geheim12");
			FinContact aContact = aMedia.CreateContact();
			aContact.CountryCode = "280";
			aContact.BankCode = "12345678";
			aContact.UserID = "rdhuser";
			aContact.SetCommService(FinCommService.TcpIp, "127.0.0.1:3000", null);
			aMedia.StoreContact(0, aContact);
			FinSecureKey aSig = aMedia.GenerateKey(aContact, FinSecureKeyType.UserAuthenticationKey, nKeyLength, 1, 1);
			aMedia.GenerateKey(aContact, FinSecureKeyType.UserCipheringKey, nKeyLength, 1, 1);
			aMedia.Release();

			IFinSecurityMedia aOpened = FinSecurityMediaKeyFile.SelectKeyFile(sFile);
			Assert.Equal(_New(sFormat).GetType(), aOpened.GetType());
			Assert.Equal(FinAuthenticateResult.WrongPassphrase, aOpened.Authenticate(null, "falsch"));
			Assert.Equal(FinAuthenticateResult.Success, aOpened.Select(sFile));
			Assert.Equal(FinAuthenticateResult.Success, aOpened.Authenticate(null, "geheim12"));
			FinContact aStored = aOpened.ObtainContact(0);
			Assert.Equal("12345678", aStored.BankCode);
			Assert.Equal("rdhuser", aStored.UserID);
			Assert.Equal("127.0.0.1:3000", aStored.CommAddress);

			FinSecureKey aOpenedSig = aOpened.ObtainKey(aStored, FinSecureKeyType.UserAuthenticationKey, 999, 999);
			FinSecureKey aOpenedCiph = aOpened.ObtainKey(aStored, FinSecureKeyType.UserCipheringKey, 999, 999);
			byte[] vbHash = new byte[20];
			new Random(1).NextBytes(vbHash);
			byte[] vbSignature = aOpened.SignHash(aStored, aOpenedSig, FinOperationMode.ISO9796_2, FinHash.RipeMD160, vbHash);
			Assert.True(aSig.Verify(FinOperationMode.ISO9796_2, FinHash.RipeMD160, vbHash, vbSignature));
			byte[] vbKey = new byte[16];
			new Random(2).NextBytes(vbKey);
			byte[] vbCrypt = new FinSecureKey(aOpenedCiph.GetPublicModulus(), null).Encrypt(FinOperationMode.ZeroPad, vbKey);
			Assert.Equal(vbKey, aOpened.Decrypt(aStored, aOpenedCiph, FinOperationMode.ZeroPad, vbCrypt));
		}
	}
}
