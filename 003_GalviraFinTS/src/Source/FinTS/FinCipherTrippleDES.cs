using System;

using Galvira.Crypto;

namespace Galvira.FinTS
{
	/// <summary>
	/// Stellt die Triple-DES-Verschlüsselung zur verfügung.
	/// </summary>
	public class FinCipherTrippleDES: IFinCipherAlgorithm
	{
		/// <summary>
		/// One cipher instance is reused for every call, and each Encrypt or Decrypt re-initializes
		/// it with the key and direction it needs.
		/// </summary>
		private CryBlockCipher m_aTrippleDES;


		/// <summary>
		/// Konstruktor: Erzeugt einen neuen FinCipherTrippleDES.
		/// </summary>
		public FinCipherTrippleDES()
		{
			m_aTrippleDES = new CryTrippleDES(16);
		}


		/// <summary>
		/// Erzeugt einen neuen zufälligen 128-Bit-Sitzungschlüssel.
		/// </summary>
		public byte[] GenerateSessionKey()
		{
			byte[] vbSessionKey = m_aTrippleDES.GenerateKey();
			return vbSessionKey;
		}

		/// <summary>
		/// Gibt die durch die Verschlüsselung dieser Länge belegte Datenlänge zurück.
		/// </summary>
		public int PaddedLength(int nLength)
		{
			if (nLength < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			// Always adds 1 to 8 bytes so at least one byte is left for the pad count: 13 gives
			// 16, 16 gives 24, 0 gives 8.
			return (nLength + 8) & ~7;
		}

		/// <summary>
		/// Entschlüsselt vbData[nOffset..nOffset+nLength-1].
		/// </summary>
		public int Decrypt(byte[] vbSessionKey, byte[] vbData, int nOffset, int nLength)
		{
			if (vbSessionKey == null || vbData == null)
			{
				throw new ArgumentNullException();
			}
			if (nOffset < 0 || nLength < 0 || nOffset + nLength > vbData.Length)
			{
				throw new ArgumentOutOfRangeException();
			}
			// Decryption works on whole 8-byte blocks in place, so any other length is rejected
			// before the key is touched.
			if ((nLength & 7) != 0)
			{
				throw new FinSecurityException(FinSecurityExceptionCode.DecryptFailure,
						"Length of encrypted data is not a multiple of eight!");
			}
			byte[] vbSessionKeys = _GetSessionKeys(vbSessionKey);
			m_aTrippleDES.Initialize(vbSessionKeys, false);
			// Alle Blöcke entschlüsseln
			int nOffs = 0;
			while (nOffs < nLength)
			{
				m_aTrippleDES.CryptBlock(vbData, nOffset + nOffs, vbData, nOffset + nOffs);
				nOffs += m_aTrippleDES.BlockSize;
			}

			// Anzahl der angehängten Pseudodaten ermitteln
			byte nPadding = vbData[nOffset + nLength - 1];
			// A last byte from 1 to the block size is taken as the pad count; otherwise the count
			// is the number of bytes after the last 0x27 within the final block.
			if (nPadding == 0 || nPadding > m_aTrippleDES.BlockSize)
			{
				nPadding = 0;
				while (nPadding < m_aTrippleDES.BlockSize)
				{
					if (vbData[nOffset + nLength - nPadding - 1] == 0x27)
					{
						break;
					}
					++nPadding;
				}
			}

			return nLength - nPadding;
		}

		/// <summary>
		/// Verschlüsselt vbData[nOffset..nOffset+nLength-1].
		/// </summary>
		public int Encrypt(byte[] vbSessionKey, byte[] vbData, int nOffset, int nLength)
		{
			if (vbSessionKey == null || vbData == null)
			{
				throw new ArgumentNullException();
			}
			if (nOffset < 0 || nLength < 0)
			{
				throw new ArgumentOutOfRangeException();
			}

			// Die verschlüsselten Daten samt Auffüllung müssen in den Puffer passen
			int nEncLength = PaddedLength(nLength);
			// Padding is written into vbData itself, so the buffer must hold the padded length
			// from nOffset on, not just nLength bytes.
			if (nOffset + nEncLength > vbData.Length)
			{
				throw new ArgumentOutOfRangeException();
			}

			// Padding: Die Daten werden mit Nullbytes aufgefüllt.
			// Im letzten Byte wird die Anzahl der angefügten Bytes gespeichert.
			int i;
			for (i = nLength; i < nEncLength; ++i)
			{
				vbData[nOffset + i] = 0x00;
			}
			// The last padding byte holds the number of added bytes (1 to 8), which Decrypt reads
			// back.
			vbData[nOffset + nEncLength - 1] = (byte)(nEncLength - nLength);

			byte[] vbSessionKeys = _GetSessionKeys(vbSessionKey);
			m_aTrippleDES.Initialize(vbSessionKeys, true);
			// Alle Blöcke verschlüsseln
			int nOffs = 0;
			while (nOffs < nEncLength)
			{
				m_aTrippleDES.CryptBlock(vbData, nOffset + nOffs, vbData, nOffset + nOffs);
				nOffs += m_aTrippleDES.BlockSize;
			}

			return nEncLength;
		}

		private byte[] _GetSessionKeys(byte[] vbSessionKey)
		{
			// A key longer than 16 bytes is accepted only if every extra leading byte is zero.
			for (int i = 0; i < vbSessionKey.Length - 16; ++i)
			{
				if (vbSessionKey[i] != 0)
				{
					throw new FinSecurityException(FinSecurityExceptionCode.BadSessionKey,
							"Session key is longer than 16 bytes!");
				}
			}
			byte[] vbSessionKeys = new byte[16];
			Int32 nLength = (Int32)Math.Min(vbSessionKey.Length, 16);
			// Right-aligns the key in 16 bytes: an 8-byte key lands in bytes 8 to 15 after eight
			// zero bytes, and a 20-byte key keeps its last 16 bytes.
			Buffer.BlockCopy(vbSessionKey, vbSessionKey.Length - nLength, vbSessionKeys, 16 - nLength, nLength);
			if (!CryTrippleDES.IsOddParity(vbSessionKeys))
			{
				CryTrippleDES.MakeOddParity(vbSessionKeys);
			}
			return vbSessionKeys;
		}
	}
}
