using System;
using System.Security.Cryptography;
using Xunit;

using static Galvira.Crypto.Tests.CryTestUtil;

namespace Galvira.Crypto.Tests
{
	/// <summary>
	///     RSA signature and key transport schemes with a fixed 768-bit key (made by OpenSSL).
	///     The private key is given by its CRT values alone, as the RDH-2 file delivers it; the
	///     public key by modulus and exponent, as a bank key arrives.
	/// </summary>
	public class CryRSATests
	{
		/// <summary>
		/// N is 192 hex digits, 96 bytes, which is the length every signature and cryptogram below
		/// must have.
		/// </summary>
		private const string N = "CAB39C8C9A90486C026D0B8229E5A5FF1A2FC39C48341EA9ACA745199C497EDAD295B7911F6D0969621440B4B75213D7669C537673955AFAF376A84EDAE1906DCDBB064C8EAE92ECBACC491B593C02AC3A5393FB81159B7A43449FD11CB68909";
		/// <summary>
		/// P and Q are 48 bytes each, half the modulus.
		/// </summary>
		private const string P = "F34216408D5E8C94B745F50DC834DA8C073889533776656C050F9E7568D0887F7352557538927B11B08667C5F7743CEB";
		private const string Q = "D551B0EE4753A70CC45A9CDE15883CE7EC1AC1BB4FECF5DE708C70B323AF21099C244A801D709C14C478AC7CBE4844DB";
		private const string DP = "46BD271F6A7CDE40B8F31D09FEF86FBD5CB4322B02EBE91E7A724A503644BE0CE20A4553AB39DD940D5368860729C435";
		private const string DQ = "C4090DC2FC137929F76C9A4A519960F77577E55FC104AFB2DAD585606B43AEE5C8F364EFB59E5E218BA8A643010F230F";
		private const string AP = "645E917297E74D095C4A0CEC942FC89F1B6B1617D7EDC8E49641F37E30B4F5C2745A73ACA351047BD51EAC9968F50A6FDB92E226498EA7FD77619310517D53C3A8D58C5E6D33E3CC753D834A3BAF805DB2CF539B16DDAD29C985A5964812514D";
		private const string AQ = "66550B1A02A8FB62A622FE9595B5DD5FFEC4AD84704655C51665519B6B9489185E3B43E47C1C04ED8CF5941B4E5D09678B0971502A06B2FD7C15153E89643CAA24E579EE217AAF20458EC5D11D8C824E878440606A37EE5079BEFA3AD4A437BD";

		private static CryRSA _PrivateKey()
		{
			// The framework tests below import exponent 010001 with this modulus, so NNFERMAT4
			// must agree with it for their checks to pass.
			return new CryRSA(CryNN.Decode(Hex(P)), CryNN.Decode(Hex(Q)), CryNN.Decode(Hex(N)), CryNN.NNFERMAT4, null,
				CryNN.Decode(Hex(DP)), CryNN.Decode(Hex(DQ)), CryNN.Decode(Hex(AP)), CryNN.Decode(Hex(AQ)));
		}

		private static CryRSA _PublicKey()
		{
			// The cast picks the constructor overload whose third parameter is a CryNN.
			return new CryRSA(CryNN.Decode(Hex(N)), CryNN.NNFERMAT4, (CryNN) null);
		}

		private static CrySignature _Scheme(string sScheme, CryRSA aRSA)
		{
			switch (sScheme)
			{
				case "ISO9796":	return new CrySignatureISO9796(aRSA);
				case "DINSIG":	return new CrySignatureDINSIG(aRSA);
				case "PKCS":	return new CrySignaturePKCS(aRSA);
				default:		return new CrySignaturePSS(aRSA);
			}
		}

		private static byte[] _Hash(CryDigestAlgorithm nAlgorithm, string sText)
		{
			byte[] vbText = System.Text.Encoding.ASCII.GetBytes(sText);
			// Only SHA-256 and RIPEMD-160 are used here; any other value falls through to
			// RIPEMD-160.
			if (nAlgorithm == CryDigestAlgorithm.SHA256)
				return new SHA256Managed().ComputeHash(vbText);
			return new RIPEMD160Managed().ComputeHash(vbText);
		}


		/// <summary>
		///     Each signature scheme: a signature made with the CRT-only private key verifies with
		///     the public key, and fails for another hash value and for a changed signature.
		/// </summary>
		[Theory]
		[InlineData("ISO9796", CryDigestAlgorithm.RIPEMD160)]
		[InlineData("DINSIG", CryDigestAlgorithm.RIPEMD160)]
		[InlineData("PKCS", CryDigestAlgorithm.RIPEMD160)]
		[InlineData("PSS", CryDigestAlgorithm.SHA256)]
		public void SignatureRoundTrip(string sScheme, CryDigestAlgorithm nAlgorithm)
		{
			byte[] vbHash = _Hash(nAlgorithm, "HNSHK message");
			byte[] vbSignature = _Scheme(sScheme, _PrivateKey()).SignHash(vbHash, nAlgorithm);
			// 96 bytes is the modulus length: the signature is always full width, leading zeros
			// included.
			Assert.Equal(96, vbSignature.Length);

			CrySignature aVerifier = _Scheme(sScheme, _PublicKey());
			Assert.True(aVerifier.VerifyHash(vbHash, nAlgorithm, vbSignature));
			// One changed letter in the text gives a different hash, which must fail.
			Assert.False(aVerifier.VerifyHash(_Hash(nAlgorithm, "HNSHK messagf"), nAlgorithm, vbSignature));
			// Flipping the lowest bit of one byte inside the signature must also fail.
			vbSignature[50] ^= 0x01;
			Assert.False(aVerifier.VerifyHash(vbHash, nAlgorithm, vbSignature));
		}


		/// <summary>
		///     The path of an external signer (Certgate): EncodeHash, a raw private operation
		///     elsewhere, then EncodeSignature. For this hash the raw value s lies above n/2, so the
		///     ISO 9796 signature must be n - s, which is smaller.
		/// </summary>
		[Fact]
		public void ExternallySignedRepresentativeVerifies()
		{
			byte[] vbHash = _Hash(CryDigestAlgorithm.RIPEMD160, "INI letter");
			CrySignature aScheme = new CrySignatureISO9796(_PublicKey());
			byte[] vbEncoded = aScheme.EncodeHash(vbHash, CryDigestAlgorithm.RIPEMD160);
			// The zero-pad Decrypt with the private key serves here as the raw private operation
			// on the encoded hash.
			byte[] vbRaw = new CryKeyExchangeZeroPad(_PrivateKey()).Decrypt(vbEncoded);
			byte[] vbSignature = aScheme.EncodeSignature(CryNN.Decode(vbRaw));

			// Uppercase hex strings of equal length order as the numbers do, so this checks that
			// the returned value is below the raw one.
			Assert.True(string.CompareOrdinal(ToHex(vbSignature), ToHex(vbRaw)) < 0);
			Assert.True(aScheme.VerifyHash(vbHash, CryDigestAlgorithm.RIPEMD160, vbSignature));
		}


		/// <summary>
		///     PKCS #1 v1.5 signatures agree with the framework's implementation.
		/// </summary>
		[Fact]
		public void PkcsSignatureVerifiesWithFramework()
		{
			byte[] vbHash = _Hash(CryDigestAlgorithm.SHA256, "HNSHK message");
			byte[] vbSignature = new CrySignaturePKCS(_PrivateKey()).SignHash(vbHash, CryDigestAlgorithm.SHA256);

			using (RSACryptoServiceProvider aFramework = new RSACryptoServiceProvider())
			{
				aFramework.ImportParameters(new RSAParameters { Modulus = Hex(N), Exponent = Hex("010001") });
				// RSACryptoServiceProvider.VerifyHash checks PKCS #1 v1.5 with the given hash OID.
				Assert.True(aFramework.VerifyHash(vbHash, CryptoConfig.MapNameToOID("SHA256"), vbSignature));
			}
		}


		[Fact]
		public void HashOfWrongLengthIsRefused()
		{
			// A 20-byte value declared as SHA-256, whose hash is 32 bytes, must be refused before
			// signing.
			Assert.Throws<FormatException>(() =>
				new CrySignaturePKCS(_PrivateKey()).SignHash(new byte[20], CryDigestAlgorithm.SHA256));
		}


		/// <summary>
		///     A 3DES session key travels RSA-encrypted by each key transport scheme and comes
		///     back from the CRT-only private key.
		/// </summary>
		[Theory]
		[InlineData("ZeroPad")]
		[InlineData("PKCS")]
		public void KeyExchangeRoundTrip(string sScheme)
		{
			// 16 bytes is a 2-key Triple DES key.
			byte[] vbSessionKey = Hex("7A3B5C7D9E1F2A3B4C5D6E7F8091A2B3");
			CryKeyExchange aSender = sScheme == "ZeroPad" ? (CryKeyExchange) new CryKeyExchangeZeroPad(_PublicKey()) : new CryKeyExchangePKCS(_PublicKey());
			CryKeyExchange aReceiver = sScheme == "ZeroPad" ? (CryKeyExchange) new CryKeyExchangeZeroPad(_PrivateKey()) : new CryKeyExchangePKCS(_PrivateKey());

			byte[] vbCrypt = aSender.Encrypt(aSender.EncodeKey(vbSessionKey));
			Assert.Equal(96, vbCrypt.Length);
			Assert.Equal(ToHex(vbSessionKey), ToHex(aReceiver.DecodeKey(aReceiver.Decrypt(vbCrypt))));
		}


		/// <summary>
		///     A PKCS #1 v1.5 cryptogram of the framework decrypts; a zero-padded block is
		///     refused by the PKCS decoding.
		/// </summary>
		[Fact]
		public void PkcsKeyExchangeReadsFrameworkCryptogram()
		{
			byte[] vbSessionKey = Hex("0123456789ABCDEFFEDCBA9876543210");
			byte[] vbCrypt;
			using (RSACryptoServiceProvider aFramework = new RSACryptoServiceProvider())
			{
				aFramework.ImportParameters(new RSAParameters { Modulus = Hex(N), Exponent = Hex("010001") });
				// false selects PKCS #1 v1.5 padding, not OAEP.
				vbCrypt = aFramework.Encrypt(vbSessionKey, false);
			}
			CryKeyExchange aReceiver = new CryKeyExchangePKCS(_PrivateKey());
			Assert.Equal(ToHex(vbSessionKey), ToHex(aReceiver.DecodeKey(aReceiver.Decrypt(vbCrypt))));
			// A zero-padded block, never encrypted, lacks the PKCS #1 structure and must throw on
			// decoding.
			Assert.Throws<CryptographicException>(() => aReceiver.DecodeKey(new CryKeyExchangeZeroPad(_PublicKey()).EncodeKey(vbSessionKey)));
		}


		/// <summary>
		///     A generated key has the requested length and full CRT values, and signs; the same
		///     key given as private exponent and modulus (the SIZ file form) verifies the signature.
		/// </summary>
		[Fact]
		public void GeneratedKeySigns()
		{
			CryRSA aRSA = CryRSA.Generate(768, CryNN.NNFERMAT4);
			// 768 bits / 8 = 96 bytes.
			Assert.Equal(96, aRSA.ModulusBytes);
			Assert.True(aRSA.HavePrivateKey);
			Assert.NotNull(aRSA.AQ);

			byte[] vbHash = _Hash(CryDigestAlgorithm.RIPEMD160, "INI letter");
			byte[] vbSignature = new CrySignatureISO9796(aRSA).SignHash(vbHash, CryDigestAlgorithm.RIPEMD160);
			// Signing with this second key form must give byte-identical output, which holds only
			// because this scheme signs deterministically.
			CryRSA aSizKey = new CryRSA(aRSA.PrivateExponent, aRSA.Modulus, aRSA.PublicExponent, aRSA.Modulus, null);
			byte[] vbSignature2 = new CrySignatureISO9796(aSizKey).SignHash(vbHash, CryDigestAlgorithm.RIPEMD160);
			Assert.Equal(ToHex(vbSignature), ToHex(vbSignature2));
			// The clone must keep the public values the verifier needs.
			Assert.True(new CrySignatureISO9796(aRSA.Clone()).VerifyHash(vbHash, CryDigestAlgorithm.RIPEMD160, vbSignature));
		}


		/// <summary>
		///     Big-endian coding as the key blob uses it: right-aligned and zero-padded, minimal
		///     on output, refused when too long for the field.
		/// </summary>
		[Fact]
		public void NumberCoding()
		{
			// Six bytes from offset 1 give 000102030405; the leading zero byte is dropped on
			// output, leaving 5 bytes.
			CryNN aNN = CryNN.Decode(Hex("00000102030405"), 1, 6);
			Assert.Equal("0102030405", ToHex(aNN.ToBytes()));
			byte[] vbField = Hex("FFFFFFFFFFFFFFFF");
			// The value is right-aligned in the 6-byte field and zero-filled at the front, and the
			// FF bytes outside the field stay untouched.
			aNN.Encode(vbField, 1, 6);
			Assert.Equal("FF000102030405FF", ToHex(vbField));
			// The 5-byte value does not fit a 4-byte field.
			Assert.Throws<ArgumentOutOfRangeException>(() => aNN.Encode(vbField, 0, 4));
			// All-zero input decodes to zero, not to an error.
			Assert.True(CryNN.Decode(new byte[4]).IsZero());
		}
	}
}
