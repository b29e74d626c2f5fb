using System;
using System.IO;
using System.Collections;

namespace Galvira.FinTS
{
	/// <summary>
	/// Contains an entire financial message.
	/// </summary>
	/// <remarks>Enables message workflow to be implemented at higher levels.</remarks>
	public sealed class FinMessageBuffer
	{
		private int m_nFinTSVersion;
		private string m_sDialogID;
		private int m_nMsgNo;
		private int m_nRefMsgNo;
		private int m_nFinalSegNo;

		/// <summary>
		/// Version of financial transaction service.
		/// </summary>
		public int	FinTSVersion {get {return m_nFinTSVersion;}}

		/// <summary>
		/// Get/set dialog id.
		/// </summary>
		public string DialogID
		{
			get {return m_sDialogID;}
			set
			{
				// Null is allowed and is written to the header as "unbekannt"; any other value
				// must have 1 to 30 characters.
				if(value != null)
				{
					if(value.Length == 0 || value.Length > 30)
						throw new ArgumentOutOfRangeException();
				}
				m_sDialogID = value;

				// The dialog ID lives in the header, so the header is rebuilt. Its length may
				// change, so the size is patched afterwards.
				this._CreateHNHBK();
				this._PatchMsgSize();
			}
		}

		/// <summary>
		/// Get/set message no.
		/// </summary>
		public int MsgNo
		{
			get {return m_nMsgNo;}
			set
			{
				if(value < 0 || value > 9999)
					throw new ArgumentOutOfRangeException();
				m_nMsgNo = value;

				// The message number appears in both header and trailer, so both are rebuilt
				// before the size is patched.
				this._CreateHNHBK();
				this._CreateHNHBS();
				this._PatchMsgSize();
			}
		}

		/// <summary>
		/// Referred message number.
		/// </summary>
		public int RefMsgNo {get {return m_nRefMsgNo;}}

		/// <summary>
		/// Final segment number.
		/// </summary>
		public int FinalSegNo {get {return m_nFinalSegNo;}}

		/// <summary>
		/// Size of message in bytes.
		/// </summary>
		public int MsgSize
		{
			get
			{
				// Unlike Buffers, the size counts header and trailer as well as every segment
				// between them.
				int nSize = m_aHeaderBuffer.Length + m_aTrailerBuffer.Length;
				foreach(FinSegmentBuffer aSegmentBuffer in m_vaSegmentBuffers)
					nSize += aSegmentBuffer.Length;
				return nSize;
			}
		}

		/// <summary>
		/// HNHBK segment.
		/// </summary>
		public FinSegmentBuffer HeaderBuffer {get {return m_aHeaderBuffer;}}

		/// <summary>
		/// HNHBS segment.
		/// </summary>
		public FinSegmentBuffer TrailerBuffer {get {return m_aTrailerBuffer;}}

		/// <summary>
		/// First segment in the list.
		/// </summary>
		public FinSegmentBuffer FirstBuffer
		{
			get
			{
				if(m_vaSegmentBuffers.Count > 0)
					return (FinSegmentBuffer)m_vaSegmentBuffers[0];
				else
					return null;
			}
		}

		/// <summary>
		/// Last segment in the list.
		/// </summary>
		public FinSegmentBuffer LastBuffer
		{
			get
			{
				int nCount = m_vaSegmentBuffers.Count;
				if(nCount > 0)
					return (FinSegmentBuffer)m_vaSegmentBuffers[nCount - 1];
				else
					return null;
			}
		}

		/// <summary>
		/// Number of segment buffers including header and trailer.
		/// </summary>
		public int Count {get {return m_vaSegmentBuffers.Count + 2;}}

		/// <summary>
		/// List of FinSegmentBuffer.
		/// </summary>
		/// <remarks>Useful for enumerating the message. Does not include HNHBK and HNHBS.</remarks>
		public IList Buffers {get {return m_vaSegmentBuffers;}}

		/// <summary>
		/// Return true if message is encrypted.
		/// </summary>
		public bool Encrypted
		{
			get
			{
				// Exactly two segments, HNVSK then HNVSD. Decrypt relies on this when it takes
				// index 1 as the HNVSD segment.
				return m_vaSegmentBuffers.Count == 2 && 
					FirstBuffer.SegmentType == "HNVSK" && LastBuffer.SegmentType == "HNVSD";
			}
		}

		/// <summary>
		/// Return true if message is signed.
		/// </summary>
		public bool Signed 
		{
			get
			{
				// Signed allows any number of segments between HNSHK and HNSHA, so an encrypted
				// message is never also seen as signed.
				return m_vaSegmentBuffers.Count >= 2 && 
					FirstBuffer.SegmentType == "HNSHK" && LastBuffer.SegmentType == "HNSHA";
			}
		}

		// HNHBK : Nachrichtenkopf
		private FinSegmentBuffer m_aHeaderBuffer = new FinSegmentBuffer();
		// FinSegmentBuffer : Nutzdatensegmente
		private ArrayList m_vaSegmentBuffers = new ArrayList();
		// HNHBS : Nachrichtenabschluss
		private FinSegmentBuffer	m_aTrailerBuffer = new FinSegmentBuffer();
		
		//--------------------------------------------------------------------------
		// Constructor
		//--------------------------------------------------------------------------

		/// <summary>
		/// Construct an empty message.
		/// </summary>
		/// <remarks>Used by Read before the message is filled from a stream.</remarks>
		FinMessageBuffer() {}

		/// <summary>
		/// Construct an empty message having a standard header and trailer.
		/// </summary>
		/// <param name="nFinTSVersion">Version of the financial transaction service.</param>
		/// <param name="sDialogID">Like "unbekannt" or a unique number.</param>
		/// <param name="nMsgNo">Incrementing message number from set-up/signoff to set-up/signoff.</param>
		/// <param name="nRefMsgNo">Message number of rejected request.</param>
		/// <param name="nFinalSegNo">Number of last segment in message.</param>
		public FinMessageBuffer(int nFinTSVersion, string sDialogID, int nMsgNo, int nRefMsgNo, int nFinalSegNo)
		{
			// Allowed ranges are version 0 to 999, message numbers 0 to 9999 and final segment
			// number 2 to 997; the header itself is segment 1. A null dialog ID passes, a
			// zero-length one does not.
			if(nFinTSVersion < 0 || nFinTSVersion > 999 || 
				(sDialogID != null && (sDialogID.Length == 0 || sDialogID.Length > 30)) ||
				nMsgNo < 0 || nMsgNo > 9999 ||
				nRefMsgNo < 0 || nRefMsgNo > 9999 ||
				nFinalSegNo < 2 || nFinalSegNo > 997)
				throw new ArgumentOutOfRangeException();

			m_nFinTSVersion	 = nFinTSVersion;
			m_sDialogID = sDialogID;
			m_nMsgNo = nMsgNo;
			m_nRefMsgNo = nRefMsgNo;
			m_nFinalSegNo = nFinalSegNo;

			// Order matters: MsgSize reads both header and trailer, so the size can only be
			// patched once both exist.
			this._CreateHNHBK();
			this._CreateHNHBS();
			this._PatchMsgSize();
		}

		//--------------------------------------------------------------------------
		// Methods
		//--------------------------------------------------------------------------

		/// <summary>
		/// Write the FinMessageBuffer to the stream.
		/// </summary>
		/// <param name="aStream">The stream to write the message to.</param>
		/// <exception cref="ArgumentNullException">aStream is null.</exception>
		public void Write(System.IO.Stream aStream)
		{
			// Validate parameters
			if(aStream == null)
				throw new ArgumentNullException();

			// HNHBK
			aStream.Write(m_aHeaderBuffer.Bytes, m_aHeaderBuffer.Offset, m_aHeaderBuffer.Length);

			// buffers
			foreach(FinSegmentBuffer aSegmentBuffer in m_vaSegmentBuffers)
			{
				aStream.Write(aSegmentBuffer.Bytes, aSegmentBuffer.Offset, aSegmentBuffer.Length);
			}

			// HNHBS
			aStream.Write(m_aTrailerBuffer.Bytes, m_aTrailerBuffer.Offset, m_aTrailerBuffer.Length);
		}

		/// <summary>
		/// Read a FinMessageBuffer from a stream.
		/// </summary>
		/// <param name="aStream">Stream to read FinMessageBuffer from.</param>
		/// <exception cref="ArgumentNullException">aStream is null.</exception>
		/// <exception cref="FinParseException">Stream did not contain valid FinMessageBuffer.</exception>
		public static FinMessageBuffer Read(Stream aStream)
		{
			// Validate parameters
			if(aStream == null)
				throw new ArgumentNullException();
			
			// The private constructor skips the range checks, because every field is filled from
			// the stream by _Read.
			FinMessageBuffer aFinMessageBuffer = new FinMessageBuffer();

			aFinMessageBuffer._Read(aStream);

			return aFinMessageBuffer;
		}

		/// <summary>
		/// Reads HNHBK, then every segment up to and including HNHBS. It checks that the trailer
		/// repeats the message number and that the bytes read equal the size declared in the
		/// header.
		/// </summary>
		private void _Read(Stream aStream)
		{
			// read segment 1, HNHBK : Nachrichtenkopf
			m_aHeaderBuffer = FinSegmentBuffer.Read(aStream, 1000, false);
			if(m_aHeaderBuffer == null)
				throw new FinParseException(FinParseExceptionCode.NoData, "No data input stream.");

			// Counts every byte taken from the stream, header included, so the total can be
			// compared with the declared size.
			int nBytesRead = m_aHeaderBuffer.Length;

			// parse it
			FinSegment aSegment = new FinSegment();
			aSegment.ParseBytes(m_aHeaderBuffer);

			// validity check
			if(aSegment.Type != "HNHBK" || aSegment.SegNo != 1)
				throw new FinParseException(FinParseExceptionCode.NoHNHBK, "FinMessage does not start with \"HNHBK:1:\".");

			// extract some message attributes
			m_nFinTSVersion = aSegment.GetIntegerElement(3, 1);
			m_sDialogID = aSegment.GetStringElement(4, 1);
			m_nMsgNo = aSegment.GetIntegerElement(5, 1);
			// Group 2 of element 6 holds the reference message number; _CreateHNHBK puts the
			// dialog ID into group 1.
			m_nRefMsgNo = aSegment.GetIntegerElement(6, 2);

			// total message size from header
			int nMessageSize = aSegment.GetIntegerElement(2, 1);

			// remaining segments up to HNHBS
			while(true)
			{
				// the rest of the message
				FinSegmentBuffer aSegmentBuffer = FinSegmentBuffer.Read(aStream, nMessageSize - nBytesRead, false);
				// Each read is bounded by the bytes the header still allows (nMessageSize -
				// nBytesRead). A null result is reported as a missing HNHBS.
				if(aSegmentBuffer == null)
					throw new FinParseException(FinParseExceptionCode.NoHNHBS, "FinMessage does not end with HNHBS segment.");

				nBytesRead += aSegmentBuffer.Length;
				// Segments other than HNHBS are kept in stream order. Header and trailer are never
				// placed in the segment list.
				if(aSegmentBuffer.SegmentType == "HNHBS")
				{
					// extract message number from HNHBS
					m_aTrailerBuffer = aSegmentBuffer;

					FinSegment aTrailerSegment = new FinSegment();
					aTrailerSegment.ParseBytes(aSegmentBuffer);
					// The trailer must carry the same message number as the header.
					if(aTrailerSegment.GetIntegerElement(2, 1) != m_nMsgNo)
						throw new FinParseException(FinParseExceptionCode.WrongHNHBS, "FinMessage number in HNHBS does not match HNHBK");

					m_nFinalSegNo = aTrailerSegment.SegNo;
				
					// is message length same as from header segment?
					if(nBytesRead != nMessageSize)
						throw new FinParseException(FinParseExceptionCode.WrongMsgLen, "Nominal message length from HNHBS does not match the actual message length.");

					break;
				}
				else
					m_vaSegmentBuffers.Add(aSegmentBuffer);
			}
		}

		/// <summary>
		/// Add a FinSegmentBuffer to the message.
		/// </summary>
		/// <param name="aSegmentBuffer">The FinSegmentBuffer to add.</param>
		/// <exception cref="ArgumentNullException">aSegmentBuffer is null.</exception>
		public void Add(FinSegmentBuffer aSegmentBuffer)
		{
			// Validate parameters
			if(aSegmentBuffer == null)
				throw new ArgumentNullException();
			
			m_vaSegmentBuffers.Add(aSegmentBuffer);

			// The header is not rebuilt here, because a message that grows never needs fewer size
			// digits than are already written.
			this._PatchMsgSize();
		}

		/// <summary>
		/// Insert a FinSegmentBuffer at a specific point in the list.
		/// </summary>
		/// <param name="i">Index of position to insert FinSegmentBuffer.</param>
		/// <param name="aSegmentBuffer">The FinSegmentBuffer.</param>
		/// <remarks>Used by signature and encryption.</remarks>
		/// <exception cref="ArgumentNullException">aSegmentBuffer is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">i is less than zero or greater than Count.</exception>
		public void Insert(int i, FinSegmentBuffer aSegmentBuffer)
		{
			// Validate parameters
			if(aSegmentBuffer == null)
				throw new ArgumentNullException();
			// i == Count is allowed and appends at the end.
			if(i < 0 || i > this.m_vaSegmentBuffers.Count)
				throw new ArgumentOutOfRangeException();

			m_vaSegmentBuffers.Insert(i, aSegmentBuffer);

			this._PatchMsgSize();
		}

		/// <summary>
		/// Remove FinSegmentBuffer from message.
		/// </summary>
		/// <param name="i">The index of the FinSegmentBuffer to remove.</param>
		/// <exception cref="ArgumentOutOfRangeException">i is less than zero or not less than the number of segment buffers.</exception>
		public void RemoveAt(int i)
		{
			// Validate parameters
			if(i < 0 || i >= this.m_vaSegmentBuffers.Count)
				throw new ArgumentOutOfRangeException();

			m_vaSegmentBuffers.RemoveAt(i);

			// Rebuilding the header resets the size field to twelve zeros. _PatchMsgSize writes
			// only as many digits as the new size has, so a shorter size would otherwise keep
			// stale leading digits, e.g. 1000 shrinking to 999 would read 1999.
			this._CreateHNHBK();
			this._PatchMsgSize();
		}

		/// <summary>
		/// Encrypt contents of FinMessageBuffer.
		/// </summary>
		/// <remarks>
		/// All segments between header and trailer are replaced by a single HNVSD segment
		/// holding the encrypted data.
		/// </remarks>
		public void Encrypt(byte[] vbSessionKey, IFinCipherAlgorithm aCipherAlgorithm)
		{
			// Message bytes to be encrypted
			int nMessageBytes = 0;
			// All segments between header and trailer are encrypted together; an empty list gives
			// zero bytes.
			foreach(FinSegmentBuffer aSegmentBuffer in m_vaSegmentBuffers)
				nMessageBytes += aSegmentBuffer.Length;

			// Message length roundup to block size of algorithm (may be zero length)
			int nPaddedMessageBytes = (aCipherAlgorithm != null ? aCipherAlgorithm.PaddedLength(nMessageBytes) : nMessageBytes);
			
			// Calculate the length of the binary data segment buffer.
			string sLengthInBytes = (nPaddedMessageBytes).ToString();
			// Layout is HNVSDHEADER, the length digits, '@', the padded data and a closing quote.
			// For example, with 100 plain bytes padded to 104, this is HNVSDHEADER.Length + 3 + 1
			// + 104 + 1.
			int nBinSegBufferLength = FinMessageBuffer.HNVSDHEADER.Length + sLengthInBytes.Length + 1 + nPaddedMessageBytes + 1;
			byte[] byCipherText = new byte[nBinSegBufferLength];

			// Header
			Buffer.BlockCopy(FinMessageBuffer.HNVSDHEADER, 0, byCipherText, 0, FinMessageBuffer.HNVSDHEADER.Length);

			// Insert length in bytes
			int nCount = FinMessageBuffer.HNVSDHEADER.Length;
			// The length digits are ASCII, so one byte is written per character.
			for(int i = 0; i < sLengthInBytes.Length; i++)
				byCipherText[nCount++] = (byte)sLengthInBytes[i];

			// Binary data is preceded by '@'
			byCipherText[nCount++] = (byte)'@';
		
			// Record start of message to encrypt
			int nStartEncrypt = nCount;

			// Combine all segments in a byte array
			foreach(FinSegmentBuffer aSegmentBuffer in m_vaSegmentBuffers)
			{
				// The plain segments are copied right after the '@'. Bytes between nMessageBytes
				// and the padded length stay zero, as the array was allocated.
				Buffer.BlockCopy(aSegmentBuffer.Bytes, aSegmentBuffer.Offset, byCipherText, nCount, aSegmentBuffer.Length);
				nCount += aSegmentBuffer.Length;
			}

			// Encrypt the combined segments
			if(aCipherAlgorithm != null)
				aCipherAlgorithm.Encrypt(vbSessionKey, byCipherText, nStartEncrypt, nMessageBytes);
		
			// Trailer is quote character
			byCipherText[nStartEncrypt + nPaddedMessageBytes] = (byte)'\'';
		
			// Create a single new FinSegmentBuffer for encrypted message.
			FinSegmentBuffer aCipherSegmentBuffer = new FinSegmentBuffer(byCipherText, 0, nBinSegBufferLength);

			// remove all existing FinSegmentBuffers
			m_vaSegmentBuffers.Clear();

			// add the new FinSegmentBuffer
			m_vaSegmentBuffers.Add(aCipherSegmentBuffer);
			
			// adjust messge size
			_PatchMsgSize();
		}

		/// <summary>
		/// Decrypt HNVSD segment and create new FinSegmentBuffers from it.
		/// </summary>
		/// <exception cref="InvalidOperationException">The FinMessageBuffer is not encrypted.</exception>
		/// <exception cref="FinParseException">FinMessageBuffer or content was invalid.</exception>
		public void Decrypt(byte[] vbSessionKey, IFinCipherAlgorithm aCipherAlgorithm)
		{
			// Only the exact HNVSK/HNVSD form is accepted, so index 1 below is always HNVSD.
			if(!this.Encrypted)
				throw new InvalidOperationException("Cannot decrypt because the FinMessageBuffer is not encrypted.");

			// Get the HNVSD buffer
			FinSegmentBuffer aSegmentBuffer = (FinSegmentBuffer)m_vaSegmentBuffers[1];

			// Parse the buffer and extract the binary data
			FinSegment aSegment = new FinSegment();
			aSegment.ParseBytes(aSegmentBuffer);
			// Element 2, group 1 must hold binary data; anything else is a parse error.
			FinDataElement aDataElement = aSegment[2, 1];
			if(aDataElement == null || !aDataElement.IsBinaryData)
				throw new FinParseException(FinParseExceptionCode.BadHNVSD, "HNVSD segment does not contain encrypted binary data.");

			// get binary data from segment
			byte[] byCipherText = aDataElement.BinaryDataArray;
			// The binary data is read in place inside the segment's own array, so decryption works
			// on that array and the segments are scanned from it.
			int nOffset = aDataElement.BinaryDataOffset;
			int nLength = aDataElement.BinaryDataLength;

			// Remove old FinSegmentbuffers
			m_vaSegmentBuffers.Clear();

			// Decrypt
			if(aCipherAlgorithm != null)
				nLength = aCipherAlgorithm.Decrypt(vbSessionKey, byCipherText, nOffset, nLength);

			// Build FinSegmentBuffers from decrypted data
			while(nLength > 0)
			{
				// Create a buffer from the first segment
				FinSegmentBuffer aBuffer = FinSegmentBuffer.Scan(byCipherText, nOffset, nLength);

				// Add to list
				m_vaSegmentBuffers.Add(aBuffer);

				// Skip over the segment just taken
				nOffset += aBuffer.Length;
				// Each scanned segment is taken off the front of the remaining data until no bytes
				// are left. A null cipher leaves the data as it was, so it must already be plain
				// segments.
				nLength -= aBuffer.Length;
			}
		}

		/// <summary>
		/// Calculate the message hash.
		/// </summary>
		/// <remarks>IMPORTANT The FinMessageBuffer must be complete at this stage, because it is 
		/// the calculation of this value that goes into the HNSHA (message signature) segment.</remarks>
		/// <param name="aHashAlgorithm">The hash algorithm to use.</param>
		/// <returns>The calculated hash.</returns>
		/// <exception cref="ArgumentNullException">aHashAlgorithm is null.</exception>
		public byte[] Hash(IFinHashAlgorithm aHashAlgorithm)
		{
			if(aHashAlgorithm == null)
				throw new ArgumentNullException();

			// Only the segments between header and trailer are hashed. Patching the size or
			// rebuilding header and trailer later does not change the hash.
			aHashAlgorithm.Initialise();

			foreach(FinSegmentBuffer aSegmentBuffer in m_vaSegmentBuffers)
			{
				aHashAlgorithm.Hash(aSegmentBuffer);
			}

			return aHashAlgorithm.Finalise();
		}

		private void _CreateHNHBK()
		{
			// Segment version 3 is used from FinTS version 220 on, and version 2 below that.
			FinSegment aSegment = new FinSegment("HNHBK", m_nFinTSVersion >= 220 ? 3 : 2);

			aSegment.SegNo = 1;
			// The actual size of the message replaces "000000000000" in _PatchMsgSize.
			aSegment.SetStringElement(2, 1, "000000000000");
			aSegment.SetIntegerElement(3, 1, m_nFinTSVersion);
			// A null dialog ID is written as "unbekannt".
			aSegment.SetStringElement(4, 1, (m_sDialogID != null ? m_sDialogID : "unbekannt"));
			aSegment.SetIntegerElement(5, 1, m_nMsgNo);

			// Add optinal message number reference if greater than zero
			if(m_nRefMsgNo > 0)
			{
				// The reference element is written only for a reference message number above zero.
				// Group 1 repeats this message's own dialog ID.
				aSegment.SetStringElement(6, 1, m_sDialogID);
				aSegment.SetIntegerElement(6, 2, m_nRefMsgNo);
			}

			// Replacing the header buffer puts the placeholder back into the size field until
			// _PatchMsgSize runs.
			m_aHeaderBuffer = aSegment.GenerateBytes();
		}

		private void _CreateHNHBS()
		{
			// The trailer carries FinalSegNo as its segment number and repeats the message number.
			FinSegment aSegment = new FinSegment("HNHBS", 1);
			aSegment.SegNo = m_nFinalSegNo;

			aSegment.SetIntegerElement(2, 1, m_nMsgNo);

			m_aTrailerBuffer = aSegment.GenerateBytes();
		}

		private void _PatchMsgSize()
		{
			// Get the size of the message
			int nMsgSize = this.MsgSize;

			// Get header bytes array
			byte[] vbHeaderBytes = m_aHeaderBuffer.Bytes;

			// Write the size digits right to left into the size field of the header
			int nHeaderOffset = m_aHeaderBuffer.Offset;
			// Positions 10 to 21 of the header are expected to hold the twelve-digit placeholder.
			// Digits go in right to left and stop at the last one, so 1234 becomes 000000001234.
			// Patching never changes the header length, so MsgSize is the same before and after.
			for(int nIndex = 21; nIndex >= 10; nIndex--)
			{
				// Calculate the digit
				vbHeaderBytes[nHeaderOffset + nIndex] = (byte)((nMsgSize % 10) + '0');

				// Move up to next digit
				nMsgSize /= 10;

				// Keep going until all digits done.
				if(nMsgSize == 0)
					break;
			}

		}

		//--------------------------------------------------------------------------
		// Static constant data
		//--------------------------------------------------------------------------
		private static byte[] HNVSDHEADER = 
	{
		(byte)'H', (byte)'N', (byte)'V', (byte)'S', (byte)'D', 
		(byte)':', (byte)'9', (byte)'9', (byte)'9', (byte)':',
		(byte)'1', (byte)'+', (byte)'@'
	};
	}
}
