/*
 * Decodes Base64 text from a base stream into bytes as it is read. Read hands out bytes from a
 * decoded buffer, and when that buffer is used up it calls _Fill, which reads a raw chunk, skips
 * CR, LF, space and tab, and collects the other characters into groups of four for _DecodeQuad. A
 * group can span two chunks, because the group buffer and its count are fields that outlive each
 * _Fill call. Once a group holding '=' is decoded, any further non-blank character is an error,
 * and so is an end of the base stream in the middle of a group.
 */
using System;
using System.IO;

namespace Galvira.FinTS
{
	/*========================================================================
	 * FinFilterBase64InputStream
	 *========================================================================
	 * This special input stream decodes MIME BASE64 data read from a base
	 * stream. Line separators and other white space between the BASE64
	 * characters are skipped, so the output of FinFilterBase64OutputStream
	 * and of other encoders is read alike.
	 *========================================================================
	 */
	internal class FinFilterBase64InputStream: Stream
	{
		/*-----------------------------------------------------------------------
		 * Stream class properties
		 *-----------------------------------------------------------------------
		 */
		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position
			{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
			}


		/*-----------------------------------------------------------------------
		 * FinFilterBase64InputStream
		 *-----------------------------------------------------------------------
		 * Constructor.
		 *-----------------------------------------------------------------------
		 */
		private byte[] m_vbInput = new byte[4096];
		/// <summary>
		/// The decoded buffer cannot overflow: 4096 input characters make at most 1024 groups, and
		/// 1024 groups give at most 3 × 1024 = 3072 bytes.
		/// </summary>
		private byte[] m_vbDecoded = new byte[3072];
		private byte[] m_vbQuad = new byte[4];

		public FinFilterBase64InputStream(Stream aBaseStream)
		{
			if (aBaseStream == null)
				throw new ArgumentNullException();

			if (!aBaseStream.CanRead)
				throw new InvalidOperationException("Base stream cannot be used for reading.");

			m_aBaseStream = aBaseStream;
		}


		#region Stream I/O
		/*-----------------------------------------------------------------------
		 * Close
		 *-----------------------------------------------------------------------
		 * Closes this stream and the base stream.
		 *-----------------------------------------------------------------------
		 */
		public override void Close()
		{
			if (!m_fClosed)
				{
				// The flag makes Close idempotent, so the base stream is closed only once even if
				// Close is called again.
				m_aBaseStream.Close();
				m_fClosed = true;
				}
			base.Close();
		}


		public override void Flush()
		{
		}


		/*-----------------------------------------------------------------------
		 * Read
		 *-----------------------------------------------------------------------
		 * Reads decoded data; returns 0 at the end of the base stream.
		 *-----------------------------------------------------------------------
		 */
		public override int Read(byte[] vbBuffer, int nOffset, int nCount)
		{
			if (vbBuffer == null)
				throw new ArgumentNullException();

			if (nOffset < 0 || nCount < 0 || nOffset + nCount > vbBuffer.Length)
				throw new ArgumentOutOfRangeException();

			if (m_fClosed)
				throw new InvalidOperationException("Stream is already closed.");

			// This is a loop because a chunk of only blanks, or of fewer than four characters,
			// decodes to nothing, so _Fill must run again until bytes appear or the end is
			// reached.
			while (m_nDecodedPos == m_nDecodedGauge)
				{
				if (m_fEnd)
					return 0;
				_Fill();
				}

			// A call returns at most what is left in the decoded buffer, so it can return fewer
			// bytes than asked for while more data still follows.
			int nBytes = Math.Min(nCount, m_nDecodedGauge - m_nDecodedPos);
			Buffer.BlockCopy(m_vbDecoded, m_nDecodedPos, vbBuffer, nOffset, nBytes);
			m_nDecodedPos += nBytes;
			return nBytes;
		}


		public override long Seek(long nOffset, SeekOrigin nOrigin)
		{
			throw new NotSupportedException();
		}


		public override void SetLength(long nValue)
		{
			throw new NotSupportedException();
		}


		public override void Write(byte[] vbBuffer, int nOffset, int nCount)
		{
			throw new NotSupportedException();
		}
		#endregion


		#region Base 64 decoding
		/*-----------------------------------------------------------------------
		 * _Fill
		 *-----------------------------------------------------------------------
		 * Reads one chunk from the base stream and decodes all complete
		 * groups of 4 characters.
		 *-----------------------------------------------------------------------
		 */
		private void _Fill()
		{
			// Resetting here is safe because Read calls _Fill only after every decoded byte has
			// been handed out.
			m_nDecodedPos = 0;
			m_nDecodedGauge = 0;

			int nRead = m_aBaseStream.Read(m_vbInput, 0, m_vbInput.Length);
			if (nRead <= 0)
				{
				// Characters still held in the group at the end of the data mean the input length
				// was not a multiple of four.
				if (m_nQuadGauge != 0)
					throw new FinParseException(FinParseExceptionCode.IncompleteSegment,
						"Base 64 data ends inside of a group.");
				m_fEnd = true;
				return;
				}

			for (int i = 0; i < nRead; i++)
				{
				byte c = m_vbInput[i];
				if (c == 0x0D || c == 0x0A || c == 0x20 || c == 0x09)
					continue;

				if (m_fPadded)
					throw new FinParseException(FinParseExceptionCode.ScannerException,
						"Base 64 data continues after padding.");

				// '=' passes this check so that it can enter the group, and _DecodeQuad then
				// checks where it stands.
				if (c != 0x3D && _Value(c) < 0)
					throw new FinParseException(FinParseExceptionCode.ScannerException,
						"Invalid Base 64 character.");

				m_vbQuad[m_nQuadGauge++] = c;
				if (m_nQuadGauge == 4)
					{
					_DecodeQuad();
					m_nQuadGauge = 0;
					}
				}
		}


		/*-----------------------------------------------------------------------
		 * _DecodeQuad
		 *-----------------------------------------------------------------------
		 * Decodes 4 characters into up to 3 bytes; '=' ends the data.
		 *-----------------------------------------------------------------------
		 */
		private void _DecodeQuad()
		{
			int n1 = _Value(m_vbQuad[0]);
			int n2 = _Value(m_vbQuad[1]);
			// An '=' in the first or second place gives -1 here and is rejected.
			if (n1 < 0 || n2 < 0)
				throw new FinParseException(FinParseExceptionCode.ScannerException,
					"Invalid Base 64 padding.");

			// For the group "TWFu", the values 19, 22, 5 and 46 give 19<<2 | 22>>4 = 77, then
			// (22<<4 | 5>>2) = 353, cast to the byte 97, then (5<<6 | 46) = 366, cast to the byte
			// 110; each cast drops the bits already used by the earlier byte.
			m_vbDecoded[m_nDecodedGauge++] = (byte)((n1 << 2) | (n2 >> 4));

			if (m_vbQuad[2] == 0x3D)
				{
				if (m_vbQuad[3] != 0x3D)
					throw new FinParseException(FinParseExceptionCode.ScannerException,
						"Invalid Base 64 padding.");
				// This flag makes _Fill reject any further non-blank character.
				m_fPadded = true;
				return;
				}
			// This value is not negative, because the character is not '=' and has already passed
			// the check in _Fill.
			int n3 = _Value(m_vbQuad[2]);
			m_vbDecoded[m_nDecodedGauge++] = (byte)((n2 << 4) | (n3 >> 2));

			if (m_vbQuad[3] == 0x3D)
				{
				m_fPadded = true;
				return;
				}
			int n4 = _Value(m_vbQuad[3]);
			m_vbDecoded[m_nDecodedGauge++] = (byte)((n3 << 6) | n4);
		}


		/*-----------------------------------------------------------------------
		 * _Value
		 *-----------------------------------------------------------------------
		 * Returns the 6-bit value of a Base 64 character, or -1.
		 *-----------------------------------------------------------------------
		 */
		private static int _Value(byte c)
		{
			// These are the ASCII ranges: A-Z map to 0-25, a-z to 26-51, 0-9 to 52-61, '+' to 62
			// and '/' to 63.
			if (c >= 65 && c <= 90)
				return c - 65;
			if (c >= 97 && c <= 122)
				return c - 97 + 26;
			if (c >= 48 && c <= 57)
				return c - 48 + 52;
			if (c == 43)
				return 62;
			if (c == 47)
				return 63;
			return -1;
		}
		#endregion


		private Stream m_aBaseStream;

		private bool m_fClosed;
		private bool m_fEnd;
		private bool m_fPadded;

		/// <summary>
		/// This counts the characters of the group still open between _Fill calls, from 0 to 3.
		/// </summary>
		private int m_nQuadGauge;
		/// <summary>
		/// These are the read position and the fill level of m_vbDecoded; they are equal when the
		/// buffer is used up.
		/// </summary>
		private int m_nDecodedPos;
		private int m_nDecodedGauge;
	}
}
