/*
 * Parses and builds HHDUC challenge data made of a start code and two optional data elements, BDE1
 * and BDE2. FromString reads the text form: a two-digit decimal total length, then length-prefixed
 * fields. It fills the three properties, whose setters limit the start code to 8 characters and
 * each BDE to 12. CreateTransmissionBlock turns the properties into bytes. Each field is encoded
 * with EncodeZKA, packed to BCD when it is all digits, and written after a length byte. The block
 * ends with one byte that combines a decimal check digit and a nibble XOR.
 */
using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// Aufnahme von BDE zu Kontrollcode und Inhalt der SICHBAR-Darstellung.
	/// </summary>
	public class FinChallengeHHDUC
	{
        #region StartCode
        public static FinChallengeHHDUC FromString(string sChallengeHHDUC)
        {
            if (sChallengeHHDUC == null)
            {
                throw new ArgumentNullException();
            }
            if (sChallengeHHDUC.Length < 4)
            {
                throw new ArgumentException();
            }
            FinChallengeHHDUC challenge = new FinChallengeHHDUC();
            int offset = 0;
            // The first two characters give, in decimal, the length of the rest. For
            // "1304123405ABCDE" the prefix 13 matches the 13 characters that follow; StartCode
            // becomes "1234", BDE1 becomes "ABCDE" and BDE2 stays null because no length prefix
            // remains.
            byte challengelen = Byte.Parse(sChallengeHHDUC.Substring(offset, 2));
            if (challengelen + 2 != sChallengeHHDUC.Length)
            {
                throw new ArgumentException("LC");
            }
            offset += 2;
            // Each call moves the shared offset past its length prefix and content. The property
            // setters then apply their limits, so a start code over 8 or a BDE over 12 characters
            // throws ArgumentException.
            challenge.StartCode = _ParseBDE(sChallengeHHDUC, ref offset);
            challenge.BDE1      = _ParseBDE(sChallengeHHDUC, ref offset);
            challenge.BDE2      = _ParseBDE(sChallengeHHDUC, ref offset);
            return challenge;
        }

        private string m_sStartCode;

		/// <summary>
        /// Der Startcode stellt einen Code-BDE dar (1–8 Byte).
		/// </summary>
		public string StartCode
        {
            get
            {
                return m_sStartCode;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                if (value.Length > 8)
                {
                    throw new ArgumentException("StartCode");
                }
                m_sStartCode = value;
            }
		}
        #endregion

        #region BDE1
        private string m_sBDE1;

		/// <summary>
		/// String-Inhalt für BDE 1.
		/// </summary>
		public string BDE1 
		{
			get
			{
				return m_sBDE1;
			}
			set 
			{
                // Null means the field is absent; _Append skips it when the block is built.
                if (value != null && value.Length > 12)
                {
                    throw new ArgumentException("BDE1");
                }
				m_sBDE1 = value;
			}
		}
        #endregion

        #region BDE2
        private string m_sBDE2;

		/// <summary>
		/// String-Inhalt für BDE 2.
		/// </summary>
		public string BDE2
		{
			get
			{
				return m_sBDE2;
			}
			set
			{
                if (value != null && value.Length > 12)
                {
                    throw new ArgumentException("BDE2");
                }
				m_sBDE2 = value;
			}
		}
        #endregion

        #region CreateTransmissionBlock

        public byte[] CreateTransmissionBlock()
        {
            if (m_sStartCode == null)
            {
                throw new InvalidOperationException();
            }

            // Forty bytes covers the largest possible block. The setter limits give at most 1 +
            // (1+8) + (1+12) + (1+12) bytes plus the final check byte, 37 in all, since ZKA
            // encoding gives one byte per character and BCD packing only shrinks.
            byte[] vbBlock = new byte[40];

            // Position 0 is kept for the length byte, so appending starts at 1.
            int nChallengeLen = 1;

            byte[] vbStartCode = EncodeZKA(m_sStartCode);
            byte[] vbBDE1      = EncodeZKA(m_sBDE1);
            byte[] vbBDE2      = EncodeZKA(m_sBDE2);

            int nDigitSum = 0;
            byte b = 0;

            // Only data bytes add to the digit sum; the length bytes that _Append writes do not.
            nDigitSum += _Append(vbStartCode, vbBlock, ref nChallengeLen);
            nDigitSum += _Append(vbBDE1,      vbBlock, ref nChallengeLen);
            nDigitSum += _Append(vbBDE2,      vbBlock, ref nChallengeLen);

            // The stored length is the number of bytes written so far, position 0 included.
            byte challengelen = (byte)nChallengeLen;
            vbBlock[0] = challengelen;

            // Turns the sum into a check digit from 0 to 9: a sum of 16 gives 10 - 6 = 4, and a
            // sum ending in 0 gives 0 instead of 10.
            nDigitSum = 10 - (nDigitSum % 10);
            if (nDigitSum == 10)
            {
                nDigitSum = 0;
            }

            byte bXOR = 0;
            // Folds the low and high nibbles of every byte, from the length byte through the last
            // data byte, into one 4-bit XOR value.
            for (int i = 0; i < nChallengeLen; i++)
            {
                b = vbBlock[i];
                bXOR ^= (byte)((b & 0x0F) ^ ((b >> 4) & 0x0F));
            }

            // Worked example: StartCode "1234" with no BDEs gives bytes 04 02 12 34. The digit sum
            // of 16 yields check digit 4, and the nibble XOR is 4^2^3^7 = 2, so 0x42 is appended
            // and the result is 04 02 12 34 42.
            vbBlock[nChallengeLen++] = (byte)((nDigitSum << 4) + bXOR);

            // Copies only the used bytes, so the returned array is exactly as long as the block.
            byte[] vbTransmissionBlock = new byte[nChallengeLen];
            Buffer.BlockCopy(vbBlock, 0, vbTransmissionBlock, 0, nChallengeLen);
            return vbTransmissionBlock;
        }
        #endregion

        #region EncodeZKA
        public static byte[] EncodeZKA(string sText)
        {
            // Null input returns null, which _Append treats as an absent field. The listed
            // characters map to fixed single-byte codes; every other character keeps only the low
            // byte of its UTF-16 code.
            if (sText == null)
            {
                return null;
            }

            byte[] vbZKAText = new byte[sText.Length];
            for (int i = 0; i < sText.Length; i++)
            {
                char c = sText[i];
                byte b;
                switch (c)
                {
                    case '#':
                        b = 35;
                        break;
                    case '€':
                        b = 36;
                        break;
                    case '@':
                        b = 64;
                        break;
                    case 'Ä':
                        b = 0x5B;
                        break;
                    case 'Ö':
                        b = 0x5C;
                        break;
                    case 'Ü':
                        b = 0x5D;
                        break;
                    case '£':
                        b = 0x5E;
                        break;
                    case '`':
                        b = 0x60;
                        break;
                    case 'ä':
                        b = 0x7B;
                        break;
                    case 'ö':
                        b = 0x7C;
                        break;
                    case 'ü':
                        b = 0x7D;
                        break;
                    case 'ß':
                        b = 0x7E;
                        break;
                    default:
                        b = (byte) c;
                        break;
                }
                vbZKAText[i] = b;
            }
            return vbZKAText;
        }
        #endregion

        #region Helper Functions
        private static string _ParseBDE(string sChallengeHHDUC, ref int nOffset)
        {
            string sBDE = null;

            // Returns null without moving the offset when fewer than two characters remain; this
            // is how trailing BDEs end up null. The two-digit length is decimal, and a length that
            // reaches past the end of the string throws.
            if (nOffset + 2 <= sChallengeHHDUC.Length)
            {
                byte bde_len = Byte.Parse(sChallengeHHDUC.Substring(nOffset, 2));
                nOffset += 2;
                if (nOffset + bde_len > sChallengeHHDUC.Length)
                {
                    throw new ArgumentException("FinChallengeHHDUC: Wrong length byte!");
                }
                sBDE = sChallengeHHDUC.Substring(nOffset, bde_len);
                nOffset += bde_len;
            }
            return sBDE;
        }

        private static int _Append(byte[] vbBDE, byte[] vbBlock, ref int nOffset)
        {
            int nDigitSum = 0;

            if (vbBDE != null)
            {
                bool bPackBCD = _MayPackBCD(vbBDE);
                if (bPackBCD)
                {
                    vbBDE = _PackBCD(vbBDE);
                }

                int nLen = vbBDE.Length;
                // The length byte tells the two forms apart. Packed BCD writes its byte count as
                // is, while ZKA text adds 0x10, so a 5-character text field gets the prefix 0x15.
                vbBlock[nOffset++] = bPackBCD ? (byte)nLen : (byte)(0x10 + nLen);
                for (int i = 0; i < vbBDE.Length; i++)
                {
                    byte b = vbBDE[i];
                    vbBlock[nOffset++] = b;
                    // For each byte, the high nibble is added as is, and the low nibble is doubled
                    // with its decimal digits summed: a low nibble of 7 gives 14, which adds 1 + 4
                    // = 5.
                    int c = (b & 0x0F)*2;  // Prüfsumme
                    nDigitSum += ((b & 0xF0) >> 4) + (c / 10) + (c % 10);
                }
            }

            return nDigitSum;
        }

        private static byte[] _PackBCD(byte[] vbText)
        {
            int textLen = vbText.Length;
            if (textLen == 0)
            {
                return vbText;
            }
            // Packs two digits per byte, with the first digit in the high nibble. An odd count
            // fills the last low nibble with 0x0F, so "123" becomes 0x12 0x3F; empty input is
            // returned unchanged.
            byte[] vbBCD = new byte[(textLen + 1) / 2];
            for (int i = 0; i < textLen; i++)
            {
                byte b = (byte)(vbText[i] & 0x0F);
                if ((i & 1) == 0)
                {
                    b <<= 4;
                }
                vbBCD[i >> 1] |= b;
            }
            if ((textLen & 1) == 1)
            {   // ungerade Anzahl von Stellen
                vbBCD[vbBCD.Length - 1] |= 0x0F;
            }
            return vbBCD;
        }

        private static bool _MayPackBCD(byte[] vbText)
        {
            // Only non-empty inputs made entirely of ASCII digits qualify. An empty field is
            // therefore written as text, with length byte 0x10 and no data.
            int nLen = vbText.Length;
            if (nLen == 0)
            {
                return false;
            }
            for (int i = 0; i < nLen; i++)
            {
                byte b = vbText[i];
                if ((b < (byte)'0') || (b > (byte)'9'))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
