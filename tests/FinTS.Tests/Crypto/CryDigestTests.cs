using System.Text;
using Xunit;

using static Galvira.Crypto.Tests.CryTestUtil;

namespace Galvira.Crypto.Tests
{
	/// <summary>
	///     Known-answer tests of the digests, the HMAC and PBKDF2 with the published vectors.
	/// </summary>
	public class CryDigestTests
	{
		/// <summary>
		///     FIPS 180 examples, the RIPEMD-160 authors' vectors, and the MDC-2 vectors of
		///     OpenSSL (full blocks) and of the MDC-2 literature (zero-padded last block). The input
		///     is fed in two parts to exercise the incremental interface.
		/// </summary>
		[Theory]
		[InlineData("SHA1", "abc", "A9993E364706816ABA3E25717850C26C9CD0D89D")]
		[InlineData("SHA256", "abcdbcdecdefdefgefghfghighijhijkijkljklmklmnlmnomnopnopq", "248D6A61D20638B8E5C026930C3E6039A33CE45964FF2167F6ECEDD419DB06C1")]
		[InlineData("RIPEMD160", "message digest", "5D0689EF49D2FAE572B881B123A85FFA21595F36")]
		[InlineData("MDC2", "Now is the time for all ", "42E50CD224BACEBA760BDD2BD409281A")]
		[InlineData("MDC2", "The quick brown fox jumps over the lazy dog", "000ED54E093D61679AEFBEAE05BFE33A")]
		public void DigestMatchesPublishedVector(string sAlgorithm, string sInput, string sExpected)
		{
			byte[] vbInput = Encoding.ASCII.GetBytes(sInput);
			// The split point is a third of the input: "abc" gives 1 + 2 bytes, the 24-byte MDC-2
			// input gives 8 + 16, and the 43-byte one gives 14 + 29.
			int nSplit = vbInput.Length / 3;
			byte[] vbFirst = new byte[nSplit], vbSecond = new byte[vbInput.Length - nSplit];
			System.Array.Copy(vbInput, vbFirst, nSplit);
			System.Array.Copy(vbInput, nSplit, vbSecond, 0, vbSecond.Length);

			byte[] vbHash;
			switch (sAlgorithm)
			{
				case "SHA1":
					CrySHA1 aSha1 = new CrySHA1();
					aSha1.Initialize();
					// SHA-1 is fed through the offset overload twice; the other digests also use
					// the whole-array overload, so both overloads are covered.
					aSha1.HashCore(vbInput, 0, nSplit);
					aSha1.HashCore(vbInput, nSplit, vbInput.Length - nSplit);
					vbHash = aSha1.HashFinal();
					break;
				case "SHA256":
					CrySHA256 aSha256 = new CrySHA256();
					aSha256.Initialize();
					aSha256.HashCore(vbFirst);
					aSha256.HashCore(vbInput, nSplit, vbInput.Length - nSplit);
					vbHash = aSha256.HashFinal();
					break;
				case "RIPEMD160":
					CryRipeMD160 aRipe = new CryRipeMD160();
					aRipe.Initialize();
					aRipe.HashCore(vbFirst);
					aRipe.HashCore(vbInput, nSplit, vbInput.Length - nSplit);
					vbHash = aRipe.HashFinal();
					break;
				default:
					// Both MDC-2 rows use the same pad type. The 24-byte input is three full
					// blocks, while the 43-byte input ends in a partial block of 3 bytes.
					CryMDC2 aMdc2 = new CryMDC2(CryHashPadType.MDC2);
					aMdc2.Initialize();
					aMdc2.HashCore(vbFirst);
					aMdc2.HashCore(vbSecond);
					vbHash = aMdc2.HashFinal();
					break;
			}
			Assert.Equal(sExpected, ToHex(vbHash));
		}


		/// <summary>
		///     RFC 2202 (SHA-1), RFC 2286 (RIPEMD-160) and RFC 4231 (SHA-256, SHA-512) test cases;
		///     the second computation with the same key checks that HashFinal restarts cleanly.
		/// </summary>
		[Theory]
		[InlineData(CryDigestAlgorithm.SHA1, "0B0B0B0B0B0B0B0B0B0B0B0B0B0B0B0B0B0B0B0B", "Hi There", "B617318655057264E28BC0B6FB378C8EF146BE00")]
		[InlineData(CryDigestAlgorithm.RIPEMD160, "0B0B0B0B0B0B0B0B0B0B0B0B0B0B0B0B0B0B0B0B", "Hi There", "24CB4BD67D20FC1A5D2ED7732DCC39377F0A5668")]
		[InlineData(CryDigestAlgorithm.SHA256, "4A656665", "what do ya want for nothing?", "5BDCC146BF60754E6A042426089575C75A003F089D2739839DEC58B964EC3843")]
		[InlineData(CryDigestAlgorithm.SHA512, "4A656665", "what do ya want for nothing?", "164B7A7BFCF819E2E395FBE73B56E0A387BD64222E831FD610270CD7EA2505549758BF75C05A994A6D034F65F8F0E6FDCAEAB1A34D4A6B4B636E070A38BCE737")]
		public void HmacMatchesRfcVector(CryDigestAlgorithm nAlgorithm, string sKey, string sData, string sExpected)
		{
			byte[] vbData = Encoding.ASCII.GetBytes(sData);
			CryHMAC aHMAC = new CryHMAC(nAlgorithm);
			aHMAC.Initialize(Hex(sKey));
			// There is no Initialize between rounds, so HashFinal must keep the key and reset only
			// the running state.
			for (int nRound = 0; nRound < 2; nRound++)
			{
				// "Hi There" is 8 bytes, so it is split 5 + 3; the longer text gets 5 + 23.
				aHMAC.HashCore(vbData, 0, 5);
				aHMAC.HashCore(vbData, 5, vbData.Length - 5);
				Assert.Equal(sExpected, ToHex(aHMAC.HashFinal()));
			}
		}


		/// <summary>
		///     PBKDF2: RFC 6070 case 5 (HMAC-SHA-1) and the same input with HMAC-SHA-256, as the
		///     RDH-2 file keys use them.
		/// </summary>
		[Theory]
		[InlineData(CryDigestAlgorithm.SHA1, 25, "3D2EEC4FE41C849B80C8D83662C0E44A8B291A964CF2F07038")]
		[InlineData(CryDigestAlgorithm.SHA256, 40, "348C89DBCBD32B2F32D814B8116E84CF2B17347EBC1800181C4E2A1FB8DD53E1C635518C7DAC47E9")]
		public void Pbkdf2MatchesPublishedVector(CryDigestAlgorithm nAlgorithm, int nLength, string sExpected)
		{
			byte[] vbSalt = Encoding.ASCII.GetBytes("saltSALTsaltSALTsaltSALTsaltSALTsalt");
			// With 4096 iterations, 25 bytes is longer than one 20-byte SHA-1 output and 40 bytes
			// longer than one 32-byte SHA-256 output, so both rows need two PRF blocks.
			byte[] vbKey = new CryPasswordPKCS().DeriveKey("passwordPASSWORDpassword", vbSalt, 4096, nAlgorithm, nLength);
			Assert.Equal(sExpected, ToHex(vbKey));
		}


		[Fact]
		public void Pbkdf2RefusesRipeMD160()
		{
			// RIPEMD-160 is refused as the PRF even with otherwise valid arguments.
			Assert.Throws<System.ArgumentException>(() =>
				new CryPasswordPKCS().DeriveKey("pw", new byte[20], 10, CryDigestAlgorithm.RIPEMD160, 32));
		}
	}
}
