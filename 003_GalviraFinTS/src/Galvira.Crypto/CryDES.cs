/*
 * Single DES on 64-bit blocks held as ulong values. The constructor turns 8 key bytes into 16
 * round subkeys. Crypt runs the initial permutation, 16 Feistel rounds and the final permutation,
 * taking the subkeys in reverse order to decrypt. Load and Store convert between bytes and
 * big-endian values, so callers can feed byte arrays. The static constructor folds every S-box
 * together with P into lookup tables before any instance runs. An instance never changes after
 * construction, so one key schedule can serve any number of blocks.
 */
using System;

namespace Galvira.Crypto
{
	/// <summary>
	///     Single DES (FIPS 46-3) on one key, the primitive under <see cref="CryTrippleDES"/> and
	///     <see cref="CryMDC2"/>. Written out because the framework refuses weak keys, which
	///     both uses must accept. A block is handled as a big-endian 64-bit number.
	/// </summary>
	internal sealed class CryDES
	{
		/// <summary>
		///     Create the key schedule for the 8 key bytes at the given offset (parity bits ignored).
		/// </summary>
		internal CryDES(byte[] vbKey, int nOffset)
		{
			// Load needs 8 bytes from nOffset, or the array index throws. PC1 has 56 entries, so
			// nCD is a 56-bit value.
			ulong nKey = Load(vbKey, nOffset);
			ulong nCD = _Permute(nKey, 64, g_vbPC1);
			// C is the upper 28 bits and D the lower 28 bits.
			uint nC = (uint) (nCD >> 28) & 0x0FFFFFFF, nD = (uint) nCD & 0x0FFFFFFF;
			m_vnSubKeys = new ulong[16];
			for (int i = 0; i < 16; i++)
			{
				// The rotations accumulate, because nC and nD carry over from round to round.
				for (int s = 0; s < g_vbShifts[i]; s++)
				{
					// This is a 28-bit left rotation. For example, 0x8000001 becomes 0x10000003,
					// which the mask reduces to 0x0000003.
					nC = ((nC << 1) | (nC >> 27)) & 0x0FFFFFFF;
					nD = ((nD << 1) | (nD >> 27)) & 0x0FFFFFFF;
				}
				// PC2 picks 48 of the 56 bits, so each subkey sits in the low 48 bits.
				m_vnSubKeys[i] = _Permute(((ulong) nC << 28) | nD, 56, g_vbPC2);
			}
		}


		/// <summary>
		///     Encrypt (<paramref name="fEncrypt"/> true) or decrypt one block.
		/// </summary>
		internal ulong Crypt(ulong nBlock, bool fEncrypt)
		{
			ulong nIP = _Permute(nBlock, 64, g_vbIP);
			uint nL = (uint) (nIP >> 32), nR = (uint) nIP;
			for (int i = 0; i < 16; i++)
			{
				// Decryption runs the same rounds with the subkeys reversed, which inverts the
				// Feistel network.
				ulong nK = m_vnSubKeys[fEncrypt ? i : 15 - i];
				// This builds a 34-bit value: R bit 0 on top, then R, then R bit 31 at the bottom.
				// The 6-bit windows stepping by 4 then give each S-box its 4 bits plus both
				// neighbours, wrapping at the ends.
				ulong nE = ((ulong) (nR & 1) << 33) | ((ulong) nR << 1) | (nR >> 31);
				uint nF = 0;
				for (int s = 0; s < 8; s++)
					nF |= g_vvnSP[s][((nE >> (28 - 4 * s)) ^ (nK >> (42 - 6 * s))) & 0x3F];
				uint nT = nL ^ nF;
				nL = nR;
				nR = nT;
			}
			// Putting R on the left undoes the last round's swap before FP.
			return _Permute(((ulong) nR << 32) | nL, 64, g_vbFP);
		}


		/// <summary>
		/// For example, the bytes 01 02 … 08 load as 0x0102030405060708.
		/// </summary>
		internal static ulong Load(byte[] vbData, int nOffset)
		{
			ulong nValue = 0;
			for (int i = 0; i < 8; i++)
				nValue = (nValue << 8) | vbData[nOffset + i];
			return nValue;
		}


		/// <summary>
		/// Writes from the last byte backwards, so Store inverts Load.
		/// </summary>
		internal static void Store(ulong nValue, byte[] vbData, int nOffset)
		{
			for (int i = 7; i >= 0; i--)
			{
				vbData[nOffset + i] = (byte) nValue;
				nValue >>= 8;
			}
		}


		/// <summary>
		///     Permute by a FIPS 46 table: output bit k (from the left) is input bit vbTable[k]
		///     (1-based, from the left, of an nInBits wide input).
		/// </summary>
		private static ulong _Permute(ulong nInput, int nInBits, byte[] vbTable)
		{
			ulong nOutput = 0;
			foreach (byte bPos in vbTable)
				nOutput = (nOutput << 1) | ((nInput >> (nInBits - bPos)) & 1);
			return nOutput;
		}


		static CryDES()
		{
			// S-box output placed in its nibble and passed through P, per box and 6-bit input
			g_vvnSP = new uint[8][];
			for (int s = 0; s < 8; s++)
			{
				g_vvnSP[s] = new uint[64];
				for (int v = 0; v < 64; v++)
				{
					// The outer bits give the row and the middle four give the column. For
					// example, v = 0x21 gives row 3, column 0.
					int nRow = ((v >> 4) & 2) | (v & 1), nCol = (v >> 1) & 0xF;
					// Each box holds 4 rows of 16 values, 64 in all. Its 4-bit output goes into
					// nibble s, counted from the left of 32 bits.
					ulong nOut = (ulong) g_vbS[s * 64 + nRow * 16 + nCol] << (28 - 4 * s);
					g_vvnSP[s][v] = (uint) _Permute(nOut, 32, g_vbP);
				}
			}
		}


		private readonly ulong[] m_vnSubKeys;

		private static readonly uint[][] g_vvnSP;

		private static readonly byte[] g_vbIP = {
			58, 50, 42, 34, 26, 18, 10, 2, 60, 52, 44, 36, 28, 20, 12, 4,
			62, 54, 46, 38, 30, 22, 14, 6, 64, 56, 48, 40, 32, 24, 16, 8,
			57, 49, 41, 33, 25, 17, 9, 1, 59, 51, 43, 35, 27, 19, 11, 3,
			61, 53, 45, 37, 29, 21, 13, 5, 63, 55, 47, 39, 31, 23, 15, 7 };
		private static readonly byte[] g_vbFP = {
			40, 8, 48, 16, 56, 24, 64, 32, 39, 7, 47, 15, 55, 23, 63, 31,
			38, 6, 46, 14, 54, 22, 62, 30, 37, 5, 45, 13, 53, 21, 61, 29,
			36, 4, 44, 12, 52, 20, 60, 28, 35, 3, 43, 11, 51, 19, 59, 27,
			34, 2, 42, 10, 50, 18, 58, 26, 33, 1, 41, 9, 49, 17, 57, 25 };
		private static readonly byte[] g_vbP = {
			16, 7, 20, 21, 29, 12, 28, 17, 1, 15, 23, 26, 5, 18, 31, 10,
			2, 8, 24, 14, 32, 27, 3, 9, 19, 13, 30, 6, 22, 11, 4, 25 };
		private static readonly byte[] g_vbPC1 = {
			57, 49, 41, 33, 25, 17, 9, 1, 58, 50, 42, 34, 26, 18,
			10, 2, 59, 51, 43, 35, 27, 19, 11, 3, 60, 52, 44, 36,
			63, 55, 47, 39, 31, 23, 15, 7, 62, 54, 46, 38, 30, 22,
			14, 6, 61, 53, 45, 37, 29, 21, 13, 5, 28, 20, 12, 4 };
		private static readonly byte[] g_vbPC2 = {
			14, 17, 11, 24, 1, 5, 3, 28, 15, 6, 21, 10,
			23, 19, 12, 4, 26, 8, 16, 7, 27, 20, 13, 2,
			41, 52, 31, 37, 47, 55, 30, 40, 51, 45, 33, 48,
			44, 49, 39, 56, 34, 53, 46, 42, 50, 36, 29, 32 };
		private static readonly byte[] g_vbShifts = { 1, 1, 2, 2, 2, 2, 2, 2, 1, 2, 2, 2, 2, 2, 2, 1 };
		private static readonly byte[] g_vbS = {
			14, 4, 13, 1, 2, 15, 11, 8, 3, 10, 6, 12, 5, 9, 0, 7,
			0, 15, 7, 4, 14, 2, 13, 1, 10, 6, 12, 11, 9, 5, 3, 8,
			4, 1, 14, 8, 13, 6, 2, 11, 15, 12, 9, 7, 3, 10, 5, 0,
			15, 12, 8, 2, 4, 9, 1, 7, 5, 11, 3, 14, 10, 0, 6, 13,

			15, 1, 8, 14, 6, 11, 3, 4, 9, 7, 2, 13, 12, 0, 5, 10,
			3, 13, 4, 7, 15, 2, 8, 14, 12, 0, 1, 10, 6, 9, 11, 5,
			0, 14, 7, 11, 10, 4, 13, 1, 5, 8, 12, 6, 9, 3, 2, 15,
			13, 8, 10, 1, 3, 15, 4, 2, 11, 6, 7, 12, 0, 5, 14, 9,

			10, 0, 9, 14, 6, 3, 15, 5, 1, 13, 12, 7, 11, 4, 2, 8,
			13, 7, 0, 9, 3, 4, 6, 10, 2, 8, 5, 14, 12, 11, 15, 1,
			13, 6, 4, 9, 8, 15, 3, 0, 11, 1, 2, 12, 5, 10, 14, 7,
			1, 10, 13, 0, 6, 9, 8, 7, 4, 15, 14, 3, 11, 5, 2, 12,

			7, 13, 14, 3, 0, 6, 9, 10, 1, 2, 8, 5, 11, 12, 4, 15,
			13, 8, 11, 5, 6, 15, 0, 3, 4, 7, 2, 12, 1, 10, 14, 9,
			10, 6, 9, 0, 12, 11, 7, 13, 15, 1, 3, 14, 5, 2, 8, 4,
			3, 15, 0, 6, 10, 1, 13, 8, 9, 4, 5, 11, 12, 7, 2, 14,

			2, 12, 4, 1, 7, 10, 11, 6, 8, 5, 3, 15, 13, 0, 14, 9,
			14, 11, 2, 12, 4, 7, 13, 1, 5, 0, 15, 10, 3, 9, 8, 6,
			4, 2, 1, 11, 10, 13, 7, 8, 15, 9, 12, 5, 6, 3, 0, 14,
			11, 8, 12, 7, 1, 14, 2, 13, 6, 15, 0, 9, 10, 4, 5, 3,

			12, 1, 10, 15, 9, 2, 6, 8, 0, 13, 3, 4, 14, 7, 5, 11,
			10, 15, 4, 2, 7, 12, 9, 5, 6, 1, 13, 14, 0, 11, 3, 8,
			9, 14, 15, 5, 2, 8, 12, 3, 7, 0, 4, 10, 1, 13, 11, 6,
			4, 3, 2, 12, 9, 5, 15, 10, 11, 14, 1, 7, 6, 0, 8, 13,

			4, 11, 2, 14, 15, 0, 8, 13, 3, 12, 9, 7, 5, 10, 6, 1,
			13, 0, 11, 7, 4, 9, 1, 10, 14, 3, 5, 12, 2, 15, 8, 6,
			1, 4, 11, 13, 12, 3, 7, 14, 10, 15, 6, 8, 0, 5, 9, 2,
			6, 11, 13, 8, 1, 4, 10, 7, 9, 5, 0, 15, 14, 2, 3, 12,

			13, 2, 8, 4, 6, 15, 11, 1, 10, 9, 3, 14, 5, 0, 12, 7,
			1, 15, 13, 8, 10, 3, 7, 4, 12, 5, 6, 11, 0, 14, 9, 2,
			7, 11, 4, 1, 9, 12, 14, 2, 0, 6, 10, 13, 15, 3, 5, 8,
			2, 1, 14, 7, 4, 10, 8, 13, 15, 12, 9, 0, 3, 5, 6, 11 };
	}
}
