/*
 * Encodes bytes written to it as Base64 text in lines of 76 characters, each ended by a CR LF
 * pair, and passes the text on to a wrapped writable stream. Write and WriteByte feed bytes either
 * into a three-byte backlog or straight into _AddGroup. _AddGroup appends four characters per
 * three bytes to a 7800-byte buffer and writes the buffer out whenever it fills. Flush encodes any
 * one or two leftover bytes with padding, terminates the last line and flushes the base stream,
 * after which no more data is accepted. Close and Dispose flush and then close the base stream as
 * well, while reading, seeking and length queries throw.
 */
using System;
using System.IO;

namespace Galvira.FinTS
{
	/*========================================================================
	 * FinFilterBase64OutputStream
	 *========================================================================
	 * This special output stream filters data through the MIME BASE64
	 * algorithm. Contrary to the BASE64 encoding performed by the .NET
	 * CryptoStream class, this implementation adds a final line separator.
	 *========================================================================
	 */
	internal class FinFilterBase64OutputStream: Stream, IDisposable
	{
		/// <summary>
		/// A 76-character line holds 19 four-character groups, which encode 19 * 3 = 57 input
		/// bytes, so each full line consumes exactly Base64LineBytes of input.
		/// </summary>
		private const int Base64LineChars = 76;
		private const int Base64LineBytes = 57;


		/*-----------------------------------------------------------------------
		 * Base64OutputSize()
		 *-----------------------------------------------------------------------
		 * Returns buffer size required for converting a given number of bytes
		 * to their BASE64 equivalent data.
		 *-----------------------------------------------------------------------
		 */
		internal static int Base64OutputSize(int nSize)
		{
			// Counts lines by rounding up per 57 bytes, then adds two separator bytes per line and
			// four characters per started three-byte group. For example 100 bytes give 2 lines and
			// 34 groups, 2 * 2 + 34 * 4 = 140, and 0 bytes give 0. This matches the stream's
			// output, where every line, including a last partial one, ends with CR LF.
			int nLines = (nSize + Base64LineBytes - 1) / Base64LineBytes;
			int nConvertedSize = 2 * nLines + (nSize + 2) / 3 * 4;
			return nConvertedSize;
		}


		/*-----------------------------------------------------------------------
		 * Stream class properties
		 *-----------------------------------------------------------------------
		 */
		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position
			{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
			}


		/*-----------------------------------------------------------------------
		 * FinFilterBase64OutputStream
		 *-----------------------------------------------------------------------
		 * Constructor.
		 *-----------------------------------------------------------------------
		 */
		private byte[] m_vbBuffer = new byte[7800];
		private byte[] m_vbBacklog = new byte[3];

		public FinFilterBase64OutputStream(Stream aBaseStream)
		{
			if (aBaseStream == null)
				throw new ArgumentNullException();

			if (!aBaseStream.CanWrite)
				throw new InvalidOperationException("Base stream cannot be used for writing.");

			m_aBaseStream = aBaseStream;
		}

		/// <summary>
		/// With fDisposing false the finalizer only marks the stream closed, without touching the
		/// base stream or the buffer, so data not yet flushed is not written.
		/// </summary>
		~FinFilterBase64OutputStream()
		{
			_Dispose(false);
		}


		#region Stream I/O
		/*-----------------------------------------------------------------------
		 * Stream class methods
		 *-----------------------------------------------------------------------
		 */
		public override void Close()
		{
			if (m_fClosed)
				throw new InvalidOperationException("Stream is already closed.");

			Flush();
			m_aBaseStream.Close();

			// m_fClosed is set only after the base stream is closed; if Flush or the base Close
			// throws, the stream still counts as open.
			base.Close();
			m_fClosed = true;
		}


		/*-----------------------------------------------------------------------
		 * IDisposable.Dispose
		 *-----------------------------------------------------------------------
		 * Disposes managed and unmanaged resources, releases unmanaged
		 * resources when fDisposing is true; if false, only releases unmanaged
		 * resources.
		 *-----------------------------------------------------------------------
		 */
		void IDisposable.Dispose()
		{
			// Does nothing after Close, since _Dispose checks m_fClosed; Close after Dispose, by
			// contrast, throws.
			_Dispose(true);
			GC.SuppressFinalize(this);
		}


		/*-----------------------------------------------------------------------
		 * _Dispose
		 *-----------------------------------------------------------------------
		 * Disposes managed and unmanaged resources, releases unmanaged
		 * resources when fDisposing is true; if false, only releases unmanaged
		 * resources.
		 *-----------------------------------------------------------------------
		 */
		private void _Dispose(bool fDisposing)
		{
			if (!m_fClosed)
				{
				if (fDisposing)
					{
					Flush();
					m_aBaseStream.Close();
					base.Close();
					}

				m_fClosed = true;
				}
		}


		/*-----------------------------------------------------------------------
		 * Flush
		 *-----------------------------------------------------------------------
		 * Flushes the BASE 64 data to the base stream.
		 *-----------------------------------------------------------------------
		 */
		public override void Flush()
		{
			if (m_fClosed)
				throw new InvalidOperationException("Stream is already closed.");

			// Flush works only once: the first call finishes the Base64 text, later calls return
			// without flushing the base stream, and any Write afterwards throws.
			if (m_fFlushed)
				return;

			// One leftover byte becomes two characters plus two pad bytes, and two leftover bytes
			// become three characters plus one pad byte. _AddFinal also writes the buffer out, so
			// m_nGauge is 0 below.
			if (m_nBacklogGauge == 1)
				{
				_AddFinal(m_vbBacklog[0]);
				m_nBacklogGauge = 0;
				}
			else if (m_nBacklogGauge == 2)
				{
				_AddFinal(m_vbBacklog[0], m_vbBacklog[1]);
				m_nBacklogGauge = 0;
				}

			if (m_nGauge > 0)
				{
				// A gauge that is a multiple of 78 means the last line already ended with CR LF in
				// _AddGroup; otherwise the partial last line gets its separator here.
				if (m_nGauge % 78 != 0)
					{
					m_vbBuffer[m_nGauge++] = (byte)0x0D;
					m_vbBuffer[m_nGauge++] = (byte)0x0A;
					}

				m_nActualSize += m_nGauge;
				m_aBaseStream.Write(m_vbBuffer, 0, m_nGauge);
				m_nGauge = 0;
				}

			m_aBaseStream.Flush();
			m_fFlushed = true;
		}


		/*-----------------------------------------------------------------------
		 * Read
		 *-----------------------------------------------------------------------
		 * Reads data from the stream.
		 *-----------------------------------------------------------------------
		 */
		public override int Read(byte[] vbBuffer, int nOffset, int nCount)
		{
			throw new NotSupportedException();
		}


		/*-----------------------------------------------------------------------
		 * ReadByte
		 *-----------------------------------------------------------------------
		 * Reads data from the stream.
		 *-----------------------------------------------------------------------
		 */
		public override int ReadByte()
		{
			throw new NotSupportedException();
		}


		/*-----------------------------------------------------------------------
		 * Seek
		 *-----------------------------------------------------------------------
		 * Sets the current position of this stream to a given value.
		 *-----------------------------------------------------------------------
		 */
		public override long Seek(long nOffset, SeekOrigin nOrigin)
		{
			throw new NotSupportedException();
		}


		/*-----------------------------------------------------------------------
		 * SetLength
		 *-----------------------------------------------------------------------
		 * Sets the length of the current stream.
		 *-----------------------------------------------------------------------
		 */
		public override void SetLength(long nValue)
		{
			throw new NotSupportedException();
		}


		/*-----------------------------------------------------------------------
		 * Write
		 *-----------------------------------------------------------------------
		 * Writes data to the stream.
		 *-----------------------------------------------------------------------
		 */
		public override void Write(byte[] vbBuffer, int nOffset, int nCount)
		{
			if (vbBuffer == null)
				throw new ArgumentNullException();

			if (nOffset < 0 || nCount < 0 || nOffset + nCount > vbBuffer.Length)
				throw new ArgumentOutOfRangeException();

			if (m_fClosed)
				throw new InvalidOperationException("Stream is already closed.");

			if (m_fFlushed)
				throw new InvalidOperationException(
					"The Base 64 stream was already flushed, thus no more data can be added.");

			// Bytes already in the backlog must be completed first to keep input order; the loop
			// stops as soon as _LogByte completes a group and resets the backlog count to 0.
			while (m_nBacklogGauge > 0 && nCount > 0)
				{
				_LogByte(vbBuffer[nOffset++]);
				--nCount;
				}

			// With the backlog empty, whole groups are encoded straight from the caller's buffer,
			// and at most two trailing bytes go to the backlog. For example, with one byte waiting
			// and 8 new bytes, 2 complete the group, 6 form two groups and none are left.
			while (nCount >= 3)
				{
				byte b1 = vbBuffer[nOffset + 0];
				byte b2 = vbBuffer[nOffset + 1];
				byte b3 = vbBuffer[nOffset + 2];
				_AddGroup(b1, b2, b3);
				nOffset += 3;
				nCount -= 3;
				}

			while (nCount > 0)
				{
				_LogByte(vbBuffer[nOffset++]);
				--nCount;
				}
		}


		/*-----------------------------------------------------------------------
		 * WriteByte
		 *-----------------------------------------------------------------------
		 * Writes a byte to the stream.
		 *-----------------------------------------------------------------------
		 */
		public override void WriteByte(byte nValue)
		{
			if (m_fClosed)
				throw new InvalidOperationException("Stream is already closed.");

			if (m_fFlushed)
				throw new InvalidOperationException(
					"The Base 64 stream was already flushed, thus no more data can be added.");

			_LogByte(nValue);
		}
		#endregion


		#region Base 64 encoding
		/*-----------------------------------------------------------------------
		 * _LogByte
		 *-----------------------------------------------------------------------
		 * Adds one more input byte, which may cause us to do some processing.
		 *-----------------------------------------------------------------------
		 */
		private void _LogByte(byte b)
		{
			m_vbBacklog[m_nBacklogGauge++] = b;
			if (m_nBacklogGauge == 3)
				{
				_AddGroup(m_vbBacklog[0], m_vbBacklog[1], m_vbBacklog[2]);
				m_nBacklogGauge = 0;
				}
		}


		/*-----------------------------------------------------------------------
		 * _AddGroup
		 *-----------------------------------------------------------------------
		 * Adds a group of 3 binary bytes to our Base 64 buffer.
		 *-----------------------------------------------------------------------
		 */
		private void _AddGroup(byte b1, byte b2, byte b3)
		{
			// Splits 24 bits into four 6-bit alphabet indices, where the & 0x3F keeps each shifted
			// value within 0 to 63. For example bytes 0xFF, 0x00, 0x00 give indices 63, 48, 0, 0.
			m_vbBuffer[m_nGauge++] = Base64Alphabet[b1 >> 2];
			m_vbBuffer[m_nGauge++] = Base64Alphabet[((b1 << 4) & 0x3F) | (b2 >> 4)];
			m_vbBuffer[m_nGauge++] = Base64Alphabet[((b2 << 2) & 0x3F) | (b3 >> 6)];
			m_vbBuffer[m_nGauge++] = Base64Alphabet[b3 & 0x3F];

			// Holds at gauge 76, 154, 232 and so on, that is after the 19th group of each 78-byte
			// line, which puts CR LF after every 76 characters.
			if ((m_nGauge+2) % 78 == 0)
				{
				m_vbBuffer[m_nGauge++] = (byte)0x0D;
				m_vbBuffer[m_nGauge++] = (byte)0x0A;
				}

			// Because lines are 78 bytes and the buffer holds 100 of them, the gauge reaches
			// exactly 7800 right after a separator, and the whole buffer goes to the base stream.
			if (m_nGauge == m_vbBuffer.Length)
				{
				m_nActualSize += m_nGauge;
				m_aBaseStream.Write(m_vbBuffer, 0, m_nGauge);
				m_nGauge = 0;
				}
		}


		/*-----------------------------------------------------------------------
		 * _AddFinal
		 *-----------------------------------------------------------------------
		 * Adds the final pair of Base64 characters.
		 *-----------------------------------------------------------------------
		 */
		private void _AddFinal(byte b1, byte b2)
		{
			// Reached only from Flush, where the gauge is at most 7794 (18 groups into the
			// hundredth line), so the six bytes added here end within the buffer.
			m_vbBuffer[m_nGauge++] = Base64Alphabet[b1 >> 2];
			m_vbBuffer[m_nGauge++] = Base64Alphabet[((b1 << 4) & 0x3F) | (b2 >> 4)];
			// The low four bits of b2 become the third character's top bits with its bottom two
			// bits zero, and a pad byte replaces the missing fourth character.
			m_vbBuffer[m_nGauge++] = Base64Alphabet[(b2 << 2) & 0x3F];
			m_vbBuffer[m_nGauge++] = 0x3D;
			m_vbBuffer[m_nGauge++] = (byte)0x0D;
			m_vbBuffer[m_nGauge++] = (byte)0x0A;

			m_nActualSize += m_nGauge;
			m_aBaseStream.Write(m_vbBuffer, 0, m_nGauge);
			m_nGauge = 0;
		}


		/*-----------------------------------------------------------------------
		 * _AddFinal
		 *-----------------------------------------------------------------------
		 * Adds the final Base64 character.
		 *-----------------------------------------------------------------------
		 */
		private void _AddFinal(byte b1)
		{
			m_vbBuffer[m_nGauge++] = Base64Alphabet[b1 >> 2];
			// For example b1 = 0xFF gives indices 63 and 48, followed by two pad bytes.
			m_vbBuffer[m_nGauge++] = Base64Alphabet[(b1 << 4) & 0x3F];
			m_vbBuffer[m_nGauge++] = 0x3D;
			m_vbBuffer[m_nGauge++] = 0x3D;
			m_vbBuffer[m_nGauge++] = (byte)0x0D;
			m_vbBuffer[m_nGauge++] = (byte)0x0A;

			m_nActualSize += m_nGauge;
			m_aBaseStream.Write(m_vbBuffer, 0, m_nGauge);
			m_nGauge = 0;
		}
		#endregion


		/// <summary>
		/// Closed by this class on Close or Dispose, not only written to.
		/// </summary>
		private Stream m_aBaseStream;

		private bool m_fFlushed;
		private bool m_fClosed;

		private int m_nGauge;
		private int m_nBacklogGauge;
		private int m_nActualSize;

		/// <summary>
		/// Indexed by 6-bit values from 0 to 63, one entry per value.
		/// </summary>
		private static readonly byte[] Base64Alphabet =
			{
			 65,  66,  67,  68,  69,  70,  71,  72,
			 73,  74,  75,  76,  77,  78,  79,  80,
		     81,  82,  83,  84,  85,  86,  87,  88,
		     89,  90,  97,  98,  99, 100, 101, 102,
			103, 104, 105, 106, 107, 108, 109, 110,
			111, 112, 113, 114, 115, 116, 117, 118,
			119, 120, 121, 122,  48,  49,  50,  51,
			 52,  53,  54,  55,  56,  57,  43,  47
			};
    }
}
