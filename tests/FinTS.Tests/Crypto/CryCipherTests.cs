using System;
using System.Security.Cryptography;
using Xunit;

using static Galvira.Crypto.Tests.CryTestUtil;

namespace Galvira.Crypto.Tests
{
	/// <summary>
	///     Triple DES (over the hand-written DES), parity and the simple text encryption.
	/// </summary>
	public class CryCipherTests
	{
		/// <summary>
		/// 48 hex digits are 24 bytes, three 8-byte DES blocks, so the CBC rows chain across more
		/// than one block.
		/// </summary>
		private const string PLAIN = "54686520717566636B2062726F776E20666F78206A756D70";	// "The qufck brown fox jump"

		/// <summary>
		///     Row 1: a 2-key key with equal halves is single DES (the framework refuses it as
		///     weak): the classic DES vector "Now is t". Row 2: the NIST SP 800-67 3-key vector,
		///     whose first block is the published ECB value, chained by CBC with zero IV. Row 3:
		///     2-key with a given IV (as FinSecurityMediaFST decrypts). CBC values cross-checked with OpenSSL.
		///     Each row encrypts block by block, then decrypts in place.
		/// </summary>
		[Theory]
		[InlineData("0123456789ABCDEF0123456789ABCDEF", null, "4E6F772069732074", "3FA40E8A984D4815")]
		[InlineData("0123456789ABCDEF23456789ABCDEF01456789ABCDEF0123", null, PLAIN, "A826FD8CE53B855F854B649A0A3903C970D563820AFE8B35")]
		[InlineData("0123456789ABCDEF23456789ABCDEF01", "1234567890ABCDEF", PLAIN, "B0ED7D5E6849DC73CFB0C1915E64897F8182F143185F6CF1")]
		public void TrippleDesMatchesVector(string sKey, string sIV, string sPlain, string sCipher)
		{
			byte[] vbKey = Hex(sKey);
			// Without an IV the chain starts from zero, as the summary's NIST row needs.
			CryBlockCipher aCipher = sIV == null ? new CryTrippleDES(vbKey.Length) : new CryTrippleDES(vbKey.Length, Hex(sIV));
			byte[] vbPlain = Hex(sPlain);
			byte[] vbCrypt = new byte[vbPlain.Length];

			aCipher.Initialize(vbKey, true);
			// The step is the block size, so every input in the rows must be a whole number of
			// blocks.
			for (int i = 0; i < vbPlain.Length; i += aCipher.BlockSize)
				aCipher.CryptBlock(vbPlain, i, vbCrypt, i);
			Assert.Equal(sCipher, ToHex(vbCrypt));

			// Initialize again so decryption starts the chain from the same IV as encryption did.
			aCipher.Initialize(vbKey, false);
			for (int i = 0; i < vbCrypt.Length; i += aCipher.BlockSize)
				aCipher.CryptBlock(vbCrypt, i, vbCrypt, i);
			Assert.Equal(sPlain, ToHex(vbCrypt));
		}


		[Fact]
		public void TrippleDesRefusesKeyOfOtherLength()
		{
			CryTrippleDES aCipher = new CryTrippleDES(24);
			// The key length set at construction is binding: a 24-byte cipher refuses a 16-byte
			// key.
			Assert.Throws<ArgumentException>(() => aCipher.Initialize(new byte[16], true));
		}


		[Fact]
		public void MakeOddParityFixesOnlyEvenBytes()
		{
			// 0x00 and 0xFF have 0 and 8 set bits (even); 0x0E and 0x52 have 3 each (odd).
			byte[] vbKey = { 0x00, 0xFF, 0x0E, 0x52 };
			Assert.False(CryTrippleDES.IsOddParity(vbKey));
			CryTrippleDES.MakeOddParity(vbKey);
			// Only the low bit of the even bytes changes: 00 becomes 01 and FF becomes FE.
			Assert.Equal("01FE0E52", ToHex(vbKey));
			Assert.True(CryTrippleDES.IsOddParity(vbKey));
		}


		[Fact]
		public void GeneratedKeyHasOddParity()
		{
			byte[] vbKey = new CryTrippleDES(16).GenerateKey();
			Assert.Equal(16, vbKey.Length);
			Assert.True(CryTrippleDES.IsOddParity(vbKey));
		}


		/// <summary>
		///     The PIN in a dialog's XML: the encrypted form is Base64 (XML-safe), differs per
		///     call (random vector), and comes back with the password; a non-Base64 text fails.
		/// </summary>
		[Fact]
		public void SimpleCryptRoundTrip()
		{
			CrySimpleCrypt aCrypt = new CrySimpleCrypt();
			aCrypt.SetPassword("scheiß drauf");
			string sCrypt1 = aCrypt.Encrypt("PIN 12345 äöü <&>");
			string sCrypt2 = aCrypt.Encrypt("PIN 12345 äöü <&>");
			Assert.Matches("^[A-Za-z0-9+/=]+$", sCrypt1);
			// The same text and password give different outputs, so Decrypt cannot depend on a
			// fixed output.
			Assert.NotEqual(sCrypt1, sCrypt2);

			// A separate instance with only the password set must decrypt.
			CrySimpleCrypt aOther = new CrySimpleCrypt();
			aOther.SetPassword("scheiß drauf");
			Assert.Equal("PIN 12345 äöü <&>", aOther.Decrypt(sCrypt1));
			Assert.Equal("", aOther.Decrypt(aCrypt.Encrypt("")));
			// Space and '!' are outside the Base64 alphabet.
			Assert.Throws<CryptographicException>(() => aOther.Decrypt("not base64!"));
		}
	}
}
