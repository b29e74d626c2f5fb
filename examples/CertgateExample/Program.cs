/*
 * Runs one pass over a Certgate card from the command line. It checks the arguments and the
 * library, opens the first card found and verifies both PINs. It then creates a key pair in the
 * chosen slot and rebuilds the public key for RSACryptoServiceProvider, so that a card signature
 * and a card decryption can be checked locally against it. Exit code 2 means bad usage; 1 means no
 * library, no card, a refused PIN or a CertgateException; 0 means success. Close runs in the
 * finally block on every path that reaches Open.
 */
using System;
using System.Security.Cryptography;
using TALVORIX.Certgate;

namespace CertgateExample
{
	/// <summary>
	/// Uses a Certgate card through TALVORIX.Certgate: enumerates the cards, opens the first, verifies the user and
	/// admin PIN, creates a key pair, reads its public key, signs and decrypts with it, closes the card.
	/// Usage: CertgateExample userPIN adminPIN [keySlot]
	/// </summary>
	class Program
	{
		static int Main(string[] vsArgs)
		{
			if (vsArgs.Length < 2)
			{
				Console.Error.WriteLine("usage: CertgateExample userPIN adminPIN [keySlot]");
				return 2;
			}
			if (!Certgate.Available)
			{
				Console.Error.WriteLine("certgate.dll not found");
				return 1;
			}
			// The optional third argument is the key slot, 1 when it is absent; it is ORed into
			// both key tags below.
			int nSlot = vsArgs.Length > 2 ? Int32.Parse(vsArgs[2]) : 1;
			using (Certgate aCard = new Certgate())
			{
				Console.WriteLine("library {0} ({1})", aCard.LibraryVersion, aCard.LibraryRelease);
				int[] vnCards = aCard.EnumerateCards();
				Console.WriteLine("cards: {0}", vnCards.Length);
				if (vnCards.Length == 0)
					return 1;
				try
				{
					aCard.Open(vnCards[0]);
					Console.WriteLine("card serial: {0}", BitConverter.ToString(aCard.Read(CertgateTag.CGT_CARDSERIAL)));
					// Short-circuit order: the admin PIN is tried only once the user PIN was
					// accepted, and _Verify prints each result.
					if (!_Verify(aCard, CertgateTag.CGT_CHV_USER, vsArgs[0]) || !_Verify(aCard, CertgateTag.CGT_CHV_ADMIN, vsArgs[1]))
						return 1;

					// A key tag is a class flag ORed with the slot number, so one slot number
					// addresses both halves of the pair.
					CertgateTag nPrivate = CertgateTag.CGT_CLASS_PRIVATE_KEY | (CertgateTag)nSlot;
					CertgateTag nPublic = CertgateTag.CGT_CLASS_PUBLIC_KEY | (CertgateTag)nSlot;
					aCard.Create(nPrivate, 128);
					byte[] vbPublic = aCard.Read(nPublic);
					RSAParameters aParams = new RSAParameters();
					aParams.Modulus = new byte[128];
					// The layout taken here is 128 modulus bytes followed by the exponent in
					// whatever remains; for example, a 131-byte answer gives a 3-byte exponent.
					aParams.Exponent = new byte[vbPublic.Length - 128];
					Buffer.BlockCopy(vbPublic, 0, aParams.Modulus, 0, 128);
					Buffer.BlockCopy(vbPublic, 128, aParams.Exponent, 0, aParams.Exponent.Length);
					Console.WriteLine("public key: {0} bits, exponent {1}", aParams.Modulus.Length * 8, BitConverter.ToString(aParams.Exponent));

					using (RSACryptoServiceProvider aRsa = new RSACryptoServiceProvider())
					using (SHA1 aSha1 = SHA1.Create())
					{
						aRsa.ImportParameters(aParams);
						// sign: the card pads the DigestInfo of a SHA-1 hash (PKCS#1 v1.5)
						byte[] vbHash = aSha1.ComputeHash(System.Text.Encoding.ASCII.GetBytes("Certgate example"));
						// This is the fixed 15-byte DER prefix of a SHA-1 DigestInfo; with the
						// 20-byte hash it makes the 35 bytes handed to the card.
						byte[] vbDigestInfo = new byte[] { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2B, 0x0E, 0x03, 0x02, 0x1A, 0x05, 0x00, 0x04, 0x14 };
						byte[] vbToSign = new byte[vbDigestInfo.Length + vbHash.Length];
						Buffer.BlockCopy(vbDigestInfo, 0, vbToSign, 0, vbDigestInfo.Length);
						Buffer.BlockCopy(vbHash, 0, vbToSign, vbDigestInfo.Length, vbHash.Length);
						byte[] vbSignature = aCard.Sign(nPrivate, vbToSign);
						// VerifyHash uses only the imported public key, so true shows that the
						// card's signature and the key read back belong together.
						Console.WriteLine("signature verifies: {0}", aRsa.VerifyHash(vbHash, CryptoConfig.MapNameToOID("SHA1"), vbSignature));

						// decrypt: the card does the raw RSA operation, the caller removes the PKCS#1 padding
						byte[] vbSecret = System.Text.Encoding.ASCII.GetBytes("session key 0123");
						byte[] vbBlock = aCard.Decrypt(nPrivate, aRsa.Encrypt(vbSecret, false));
						// The block is PKCS#1 v1.5 type 2 padding: nonzero padding bytes end at
						// the first zero found from index 2, and the message starts one byte
						// later; with a 128-byte block and this 16-byte secret, the zero sits at
						// 111, so nStart is 112.
						int nStart = Array.IndexOf(vbBlock, (byte)0, 2) + 1;
						Console.WriteLine("decrypted: {0}", System.Text.Encoding.ASCII.GetString(vbBlock, nStart, vbBlock.Length - nStart));
					}
				}
				catch (CertgateException eCert)
				{
					Console.Error.WriteLine("card error {0}: {1}", eCert.Result, eCert.Message);
					return 1;
				}
				finally
				{
					aCard.Close();
				}
			}
			return 0;
		}

		/// <summary>
		/// Prints the tag and the card's result, and reports success only for CERTGATE_OK.
		/// </summary>
		static bool _Verify(Certgate aCard, CertgateTag nPin, string sPin)
		{
			CertgateResult nRes = aCard.Verify(nPin, sPin);
			Console.WriteLine("{0}: {1}", nPin, nRes);
			return nRes == CertgateResult.CERTGATE_OK;
		}
	}
}
