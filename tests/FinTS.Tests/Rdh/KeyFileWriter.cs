/*
 * Builds ALF and FST key files byte for byte from RSA parameters, using the SDK's Triple-DES and
 * RIPEMD-160 classes through private helpers. WriteAlf fills a fixed 870-byte image at fixed
 * offsets: a random file key is enciphered under a key derived from the passphrase, and the
 * private exponents under that file key. WriteFst writes a stream of length-prefixed entries:
 * three passphrase entries that wrap a random server key, then one enciphered XIRSAK segment per
 * key. A RIPEMD-160 hash of that stream goes in front of it. The random values come from
 * CryRandom, so two files made from the same keys differ.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Galvira.Crypto;

namespace Galvira.FinTS.Tests.Rdh
{
	/// <summary>
	///     Writes ALF and FST (SFM) key files, which the SDK only reads, in the layout its readers expect:
	///     a customer's key pairs and the bank's public keys, protected by a passphrase.
	/// </summary>
	internal static class KeyFileWriter
	{
		/// <summary>
		/// Code page 1252 turns every text field of the files into bytes.
		/// </summary>
		private static readonly Encoding g_aLatin1 = Encoding.GetEncoding(1252);

		/// <summary>
		///     An RSA key pair (e = 65537) as the key files hold it: modulus and private exponent.
		/// </summary>
		internal static RSAParameters NewKey(int nBits)
		{
			// ExportParameters(true) includes the private exponent D, which the writers store
			// besides the modulus.
			using (RSACryptoServiceProvider aRsa = new RSACryptoServiceProvider(nBits))
				return aRsa.ExportParameters(true);
		}

		/// <summary>
		///     An ALF file of version 1 (96-byte keys) in state 9: user keys personalised, bank keys present.
		/// </summary>
		internal static void WriteAlf(string sFile, string sPassphrase, string sUserID, string sBankCode,
			RSAParameters aUserCipher, RSAParameters aUserSig, RSAParameters aBankCipher, RSAParameters aBankSig)
		{
			// Bytes that no field covers stay zero.
			byte[] vb = new byte[870];
			g_aLatin1.GetBytes("ALFHBCI019").CopyTo(vb, 0);
			// The 16-byte passphrase key takes hash bytes 2..9 and 11..18, the same split
			// _EncryptWithT uses.
			byte[] vbHash = _RipeMD160(g_aLatin1.GetBytes("ALF-AG_RALFN" + sPassphrase));
			byte[] vbIntKey = new byte[16];
			Buffer.BlockCopy(vbHash, 2, vbIntKey, 0, 8);
			Buffer.BlockCopy(vbHash, 11, vbIntKey, 8, 8);
			// The random file key is stored enciphered at 42..57, with its RIPEMD-160 hash
			// following at 58..77.
			byte[] vbFileKey = CryRandom.GetRandomBytes(16);
			_Encrypt(vbIntKey, vbFileKey, 0, 16, vb, 42);
			_RipeMD160(vbFileKey).CopyTo(vb, 58);

			byte[] vbZero = new byte[16];
			_EncryptField(vbZero, sUserID, vb, 78, 32);
			_EncryptField(vbZero, sBankCode, vb, 758, 16);
			_EncryptField(vbZero, "127.0.0.1", vb, 774, 96);
			// The bank code is stored a second time, in plain text, at 524.
			g_aLatin1.GetBytes(sBankCode).CopyTo(vb, 524);

			// Each key record is a 6-byte tag and a 96-byte modulus, and user records add a
			// 96-byte enciphered private exponent: 128 + 6 + 96 + 96 = 326, the next offset. Bank
			// records take 102 bytes, so 554 + 102 = 656 and 656 + 102 = 758, where the bank code
			// field starts.
			int[] vnOffsets = { 128, 326, 554, 656 };
			RSAParameters[] vKeys = { aUserCipher, aUserSig, aBankCipher, aBankSig };
			for (int i = 0; i < 4; i++)
			{
				g_aLatin1.GetBytes("001001").CopyTo(vb, vnOffsets[i]);
				vKeys[i].Modulus.CopyTo(vb, vnOffsets[i] + 6);
				if (i < 2)
					_Encrypt(vbFileKey, _Pad(vKeys[i].D, 96), 0, 96, vb, vnOffsets[i] + 102);
			}
			File.WriteAllBytes(sFile, vb);
		}

		/// <summary>
		///     An FST (SFM) file for a user name: the passphrase entries B~1..B~3 and one RSAKEY entry per key,
		///     all active.
		/// </summary>
		internal static void WriteFst(string sFile, string sPassphrase, string sUserName, string sUserID, string sBankCode,
			RSAParameters aUserSig, RSAParameters aUserCipher, RSAParameters aBankSig, RSAParameters aBankCipher)
		{
			// B~1 is a random 20-byte value that is hashed with the user name into both passphrase
			// entries.
			byte[] vbB1 = CryRandom.GetRandomBytes(20);
			byte[] vbServerKey = CryRandom.GetRandomBytes(20);
			byte[] vbUser = g_aLatin1.GetBytes(sUserName);
			MemoryStream aBody = new MemoryStream();
			_Entry(aBody, "PSID~SSBD|B~1", vbB1);
			// B~2 enciphers the hash of B~1 and the user name under the server key; B~3 enciphers
			// the server key under the hash of passphrase, B~1 and user name.
			_Entry(aBody, "PSID~SSBD|B~2", _EncryptEntry(_RipeMD160(vbB1, vbUser), vbServerKey));
			_Entry(aBody, "PSID~SSBD|B~3", _EncryptEntry(vbServerKey, _RipeMD160(g_aLatin1.GetBytes(sPassphrase), vbB1, vbUser)));

			string[] vsNames = { "U:S", "U:V", "S:S", "S:V" };
			RSAParameters[] vKeys = { aUserSig, aUserCipher, aBankSig, aBankCipher };
			for (int i = 0; i < 4; i++)
			{
				FinSegment aXirsak = new FinSegment("XIRSAK", 1);
				aXirsak.SetStringElement(2, 1, "280");
				aXirsak.SetStringElement(2, 2, sBankCode);
				aXirsak.SetStringElement(2, 3, sUserID);
				// Substring(2) yields the key type S or V, and Substring(0, 1) below yields the
				// owner letter U or S.
				aXirsak.SetStringElement(2, 4, vsNames[i].Substring(2));
				aXirsak.SetIntegerElement(2, 5, 1);
				aXirsak.SetIntegerElement(2, 6, 1);
				aXirsak.SetStringElement(3, 1, vsNames[i].Substring(0, 1));
				byte[] vbT1 = CryRandom.GetRandomBytes(20);
				// Each key gets its own random T1, stored in plain; its elements are enciphered
				// under the hash of server key and T1.
				byte[] vbT1Key = _RipeMD160(vbServerKey, vbT1);
				aXirsak.SetBinaryElement(4, 1, vbT1);
				// Eight zero bytes enciphered; the padding adds a full block, giving 16 bytes.
				aXirsak.SetBinaryElement(4, 2, _EncryptWithT(new byte[8], vbT1Key));
				aXirsak.SetBinaryElement(4, 3, _EncryptWithT(vKeys[i].Modulus, vbT1Key));
				// Private exponents are written for the two user keys, under a key derived from a
				// second random T2.
				if (i < 2)
				{
					byte[] vbT2 = CryRandom.GetRandomBytes(20);
					aXirsak.SetBinaryElement(5, 1, vbT2);
					aXirsak.SetBinaryElement(5, 2, _EncryptWithT(vKeys[i].D, _RipeMD160(vbServerKey, vbT2)));
				}
				// The serialised segment is enciphered as a whole under the server key and filed
				// under a selector ending in ~A.
				_Entry(aBody, "PSID~RSAKEY|" + vsNames[i] + "~A", _EncryptEntry(aXirsak.GenerateBytes().ToArray(), vbServerKey));
			}

			byte[] vbBody = aBody.ToArray();
			using (FileStream aFile = File.Create(sFile))
			{
				// The file starts with the 20-byte RIPEMD-160 hash of everything after it.
				aFile.Write(_RipeMD160(vbBody), 0, 20);
				aFile.Write(vbBody, 0, vbBody.Length);
			}
		}

		private static void _Entry(Stream aStream, string sSelector, byte[] vbData)
		{
			byte[] vbSelector = Encoding.ASCII.GetBytes(sSelector);
			// Selector and data each follow a 12-byte header of @, ten zero-padded digits and @;
			// "PSID~SSBD|B~1" gives @0000000013@. A + separates the two parts.
			byte[] vbHead = Encoding.ASCII.GetBytes("@" + vbSelector.Length.ToString("0000000000") + "@");
			aStream.Write(vbHead, 0, 12);
			aStream.Write(vbSelector, 0, vbSelector.Length);
			aStream.WriteByte((byte)'+');
			vbHead = Encoding.ASCII.GetBytes("@" + vbData.Length.ToString("0000000000") + "@");
			aStream.Write(vbHead, 0, 12);
			aStream.Write(vbData, 0, vbData.Length);
		}

		private static byte[] _EncryptEntry(byte[] vbPlain, byte[] vbKey)
		{
			// 20 random bytes go in front of the plain text, and the cipher key is the hash of
			// vbKey, not vbKey itself.
			byte[] vbData = new byte[20 + vbPlain.Length];
			CryRandom.FillRandomBytes(vbData, 0, 20);
			Buffer.BlockCopy(vbPlain, 0, vbData, 20, vbPlain.Length);
			return _EncryptWithT(vbData, _RipeMD160(vbKey));
		}

		private static byte[] _EncryptWithT(byte[] vbPlain, byte[] vbT)
		{
			byte[] vbKey = new byte[16];
			// The 3DES key takes T bytes 2..9 and 11..18 and the IV mixes bytes 0, 1, 10 and 19,
			// so vbT must hold at least 20 bytes.
			Buffer.BlockCopy(vbT, 2, vbKey, 0, 8);
			Buffer.BlockCopy(vbT, 11, vbKey, 8, 8);
			byte[] vbIV = { (byte)(vbT[1] ^ vbT[19]), vbT[1], (byte)(vbT[10] ^ vbT[1]), vbT[10],
				(byte)(vbT[0] ^ vbT[10]), vbT[0], (byte)(vbT[19] ^ vbT[0]), vbT[19] };
			// 1 to 8 pad bytes, each holding the pad count; a length already a multiple of 8 gains
			// a full block, e.g. 20 bytes grow to 24 and 8 bytes to 16.
			int nPad = 8 - vbPlain.Length % 8;
			byte[] vbData = new byte[vbPlain.Length + nPad];
			Buffer.BlockCopy(vbPlain, 0, vbData, 0, vbPlain.Length);
			for (int i = vbPlain.Length; i < vbData.Length; i++)
				vbData[i] = (byte)nPad;
			CryTrippleDES aDes = new CryTrippleDES(16, vbIV);
			aDes.Initialize(vbKey, true);
			for (int i = 0; i < vbData.Length; i += 8)
				aDes.CryptBlock(vbData, i, vbData, i);
			return vbData;
		}

		private static void _EncryptField(byte[] vbKey, string sValue, byte[] vb, int nOffset, int nLength)
		{
			byte[] vbValue = g_aLatin1.GetBytes(sValue);
			_Encrypt(vbKey, _Pad(vbValue, nLength), 0, nLength, vb, nOffset);
		}

		private static byte[] _Pad(byte[] vbValue, int nLength)
		{
			byte[] vb = new byte[nLength];
			// Right-aligns the value and zero-fills to its left; a value longer than nLength makes
			// the offset negative, and BlockCopy throws.
			Buffer.BlockCopy(vbValue, 0, vb, nLength - vbValue.Length, vbValue.Length);
			return vb;
		}

		private static void _Encrypt(byte[] vbKey, byte[] vbIn, int nInOffset, int nLength, byte[] vbOut, int nOutOffset)
		{
			// The loop enciphers whole 8-byte blocks, and every caller passes a multiple of 8: 16,
			// 32 or 96.
			CryTrippleDES aDes = new CryTrippleDES(vbKey.Length);
			aDes.Initialize(vbKey, true);
			for (int i = 0; i < nLength; i += 8)
				aDes.CryptBlock(vbIn, nInOffset + i, vbOut, nOutOffset + i);
		}

		private static byte[] _RipeMD160(params byte[][] vvbParts)
		{
			CryRipeMD160 aHash = new CryRipeMD160();
			aHash.Initialize();
			// The hash covers the parts in order, as if they were concatenated.
			foreach (byte[] vb in vvbParts)
				aHash.HashCore(vb, 0, vb.Length);
			return aHash.HashFinal();
		}
	}
}
