/*
 * Round-trip tests for RDH, RDH2, ALF and FST key files. Each test makes a key file in its own
 * temporary directory, then reopens it through the format-detecting selector and authenticates
 * with the passphrase. The tests then check the stored contact and key lengths, and sign and
 * decrypt with the stored keys. xUnit creates a new instance for each test, so the constructor and
 * Dispose give every test a fresh directory and delete it afterwards.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Galvira.FinTS;
using Xunit;

namespace Galvira.FinTS.Tests.Rdh
{
	public class KeyFileTests : IDisposable
	{
		/// <summary>
		/// The GUID in "N" form makes the directory name unique, so tests running in parallel never
		/// share files.
		/// </summary>
		private readonly string m_sDir = Path.Combine(Path.GetTempPath(), "rdhtest-" + Guid.NewGuid().ToString("N"));

		public KeyFileTests() { Directory.CreateDirectory(m_sDir); }
		public void Dispose() { Directory.Delete(m_sDir, true); }

		/// <summary>
		/// Any format name other than "RDH2" gives the RDH media; the tests compare this unopened
		/// instance's type with the type the selector returns.
		/// </summary>
		private static IFinSecurityMedia _New(string sFormat)
		{
			return sFormat == "RDH2" ? (IFinSecurityMedia)new FinSecurityMediaRDH2() : new FinSecurityMediaRDH();
		}

		/// <summary>
		///     A key file of each format with user keys of nKeyLength bytes for user "rdhuser"; the formats
		///     the SDK can create are made through it, the others written as their readers expect them.
		/// </summary>
		private string _MakeKeyFile(string sFormat, int nKeyLength)
		{
			string sFile = Path.Combine(m_sDir, "HBCIrdhuser." + sFormat);
			if (sFormat == "ALF" || sFormat == "FST")
			{
				// ALF and FST files are written directly rather than through the media API, with
				// four RSA keys of 8 * nKeyLength bits, e.g. 768 bits for 96 bytes.
				RSAParameters[] vKeys = new RSAParameters[4];
				for (int i = 0; i < 4; i++)
					vKeys[i] = KeyFileWriter.NewKey(8 * nKeyLength);
				if (sFormat == "ALF")
					KeyFileWriter.WriteAlf(sFile, "geheim12", "rdhuser", "12345678", vKeys[0], vKeys[1], vKeys[2], vKeys[3]);
				else
					KeyFileWriter.WriteFst(sFile, "geheim12", "rdhuser", "rdhuser", "12345678", vKeys[1], vKeys[0], vKeys[3], vKeys[2]);
				return sFile;
			}
			IFinSecurityMedia aMedia = _New(sFormat);
			aMedia.Create(sFile, null, "geheim12");
			FinContact aContact = aMedia.CreateContact();
			aContact.CountryCode = "280";
			aContact.BankCode = "12345678";
			aContact.UserID = "rdhuser";
			aContact.SetCommService(FinCommService.TcpIp, "127.0.0.1:3000", null);
			// The contact is stored at index 0, the index every test reads back with
			// ObtainContact.
			aMedia.StoreContact(0, aContact);
			aMedia.GenerateKey(aContact, FinSecureKeyType.UserAuthenticationKey, nKeyLength, 1, 1);
			aMedia.GenerateKey(aContact, FinSecureKeyType.UserCipheringKey, nKeyLength, 1, 1);
			// The tests reopen the file after Release and expect the contact and both generated
			// user keys to be in it.
			aMedia.Release();
			return sFile;
		}

		[Theory]
		[InlineData("RDH2", 128)]
		[InlineData("RDH", 96)]
		public void CreatedKeyFileKeepsItsContactAndUserKeys(string sFormat, int nKeyLength)
		{
			string sFile = _MakeKeyFile(sFormat, nKeyLength);

			IFinSecurityMedia aOpened = FinSecurityMediaKeyFile.SelectKeyFile(sFile);
			Assert.Equal(_New(sFormat).GetType(), aOpened.GetType());
			Assert.Equal(FinAuthenticateResult.Success, aOpened.Authenticate(null, "geheim12"));
			FinContact aStored = aOpened.ObtainContact(0);
			Assert.Equal("12345678", aStored.BankCode);
			Assert.Equal("rdhuser", aStored.UserID);
			Assert.Equal("127.0.0.1:3000", aStored.CommAddress);
			Assert.Equal(nKeyLength, aOpened.ObtainKey(aStored, FinSecureKeyType.UserAuthenticationKey, 999, 999).KeyLength);
		}

		[Fact]
		public void KeyFileKeepsItsUserKeysWhenItsContactMovesToRdh10()
		{
			string sFile = _MakeKeyFile("RDH2", 128);
			IFinSecurityMedia aMedia = FinSecurityMediaKeyFile.SelectKeyFile(sFile);
			Assert.Equal(FinAuthenticateResult.Success, aMedia.Authenticate(null, "geheim12"));
			FinContact aContact = aMedia.ObtainContact(0);
			// Moving the contact to procedure version 10 and regenerating only the authentication
			// key must leave the ciphering key from creation usable after reopening.
			aContact.SecurityProcVersion = 10;
			aMedia.GenerateKey(aContact, FinSecureKeyType.UserAuthenticationKey, 128, 10, 1);
			aMedia.Release();

			aMedia = FinSecurityMediaKeyFile.SelectKeyFile(sFile);
			Assert.Equal(FinAuthenticateResult.Success, aMedia.Authenticate(null, "geheim12"));
			aContact = aMedia.ObtainContact(0);
			FinSecureKey aCipherKey = aMedia.ObtainKey(aContact, FinSecureKeyType.UserCipheringKey, 999, 999);
			byte[] vbMessageKey = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
			// Encrypts with a key built from the public modulus alone, so only the stored private
			// ciphering key can give back the 16 bytes.
			Assert.Equal(vbMessageKey, aMedia.Decrypt(aContact, aCipherKey, FinOperationMode.ZeroPad,
				new FinSecureKey(aCipherKey.GetPublicModulus(), null).Encrypt(FinOperationMode.ZeroPad, vbMessageKey)));
		}

		[Fact]
		public void Rdh2KeyFileStretchesItsPassphraseWhenCreatedAndWhenChanged()
		{
			string sFile = _MakeKeyFile("RDH2", 96);
			// The stored iteration count is checked after creation and again after
			// ChangePassphrase, so the new passphrase is stretched at least as strongly.
			Assert.True(_IterationCount(sFile) >= 100000);

			IFinSecurityMedia aMedia = FinSecurityMediaKeyFile.SelectKeyFile(sFile);
			Assert.Equal(FinAuthenticateResult.Success, aMedia.ChangePassphrase(null, "geheim12", "geheim34"));
			aMedia.Release();
			Assert.True(_IterationCount(sFile) >= 100000);
		}

		/// <summary>The iteration count at the end of the file's first record, VN.</summary>
		private static int _IterationCount(string sFile)
		{
			using (FileStream aStream = File.OpenRead(sFile))
			{
				FinSecurityMediaTLV aVN = FinSecurityMediaTLV.Read(aStream);
				// Takes the whole value of the first TLV record; its last four bytes are read as
				// an Int32 in machine byte order.
				byte[] vbValue = aVN.ExtractBlock(aVN.Length);
				return BitConverter.ToInt32(vbValue, vbValue.Length - 4);
			}
		}

		[Theory]
		[InlineData("RDH2", typeof(FinSecurityMediaRDH2))]
		[InlineData("RDH", typeof(FinSecurityMediaRDH))]
		[InlineData("ALF", typeof(FinSecurityMediaALF))]
		[InlineData("FST", typeof(FinSecurityMediaFST))]
		public void KeyFileOpensOnlyWithItsPassphraseThenSignsAndDecrypts(string sFormat, Type aMediaType)
		{
			string sFile = _MakeKeyFile(sFormat, 96);

			IFinSecurityMedia aMedia = FinSecurityMediaKeyFile.SelectKeyFile(sFile);
			Assert.IsType(aMediaType, aMedia);
			// After a wrong passphrase, Select reopens the same file before the right passphrase
			// is tried.
			Assert.Equal(FinAuthenticateResult.WrongPassphrase, aMedia.Authenticate(null, "geheim13"));
			Assert.Equal(FinAuthenticateResult.Success, aMedia.Select(sFile));
			Assert.Equal(FinAuthenticateResult.Success, aMedia.Authenticate(null, "geheim12"));
			FinContact aContact = aMedia.ObtainContact(0);
			Assert.Equal("rdhuser", aContact.UserID);

			FinSecureKey aSigKey = aMedia.ObtainKey(aContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
			byte[] vbHash = new byte[20];
			// Fixed seeds make the hash and key repeatable, so a failure can be reproduced.
			new Random(1).NextBytes(vbHash);
			byte[] vbSignature = aMedia.SignHash(aContact, aSigKey, FinOperationMode.ISO9796_1, FinHash.RipeMD160, vbHash);
			Assert.True(new FinSecureKey(aSigKey.GetPublicModulus(), null).Verify(FinOperationMode.ISO9796_1, FinHash.RipeMD160, vbHash, vbSignature));

			FinSecureKey aCipherKey = aMedia.ObtainKey(aContact, FinSecureKeyType.UserCipheringKey, 999, 999);
			byte[] vbKey = new byte[16];
			new Random(2).NextBytes(vbKey);
			// Forces the first byte to be nonzero, so the key does not begin with a zero byte
			// before zero-padded encryption.
			vbKey[0] |= 1;
			byte[] vbCrypt = new FinSecureKey(aCipherKey.GetPublicModulus(), null).Encrypt(FinOperationMode.ZeroPad, vbKey);
			Assert.Equal(vbKey, aMedia.Decrypt(aContact, aCipherKey, FinOperationMode.ZeroPad, vbCrypt));
		}
	}
}
