using System;
using System.Collections;
using System.IO;
using System.Text;
using Galvira.Crypto;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// An instance of this class contains all defined elements for a segment. <p/> 
	///
	/// All defined elements for a segment are identified by their DEG (Data element group) <p/>
	/// and GD (group data element). Additional undefined elements are identified <p/>
	/// by their DEG and a series number within the element group.<p/>
	///
	/// Segment parameter hungarians:  <p/>
	/// N - Numeric <p/>
	/// D - Date <p/>
	/// T - Timestamp <p/>
	/// A - Alphanumeric <p/>
	/// I - IBAN <p/>
	/// C - Codes <p/>
	/// F - Floats <p/>
	///
	/// Minimum and maximum field lengths: <p/>
	/// Minimum field length = 1 <p/>
	/// </summary>

	public class FinSegment
	{
		/// <summary>
		/// Kept sorted by (DEG, GD) with at most one element per position, so _Locate can binary
		/// search it.
		/// </summary>
		private ArrayList m_vaDataElement = new ArrayList(100);

		/// <summary>
		/// Gets or sets the segment type
		/// </summary>
		public String Type
		{
			get
			{
				return GetStringElement(1, 1);
			}

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				if (value.Length == 0 || value.Length > 6)
				{
					throw new ArgumentOutOfRangeException();
				}

				SetStringElement(1, 1, value);
			}
		}

		/// <summary>
		/// Gets or sets the segment number
		/// </summary>
		public int SegNo
		{
			get
			{
				// A missing element reads as 0, which the setter itself would reject.
				return GetIntegerElement(1, 2);
			}

			set
			{
				if (value < 1 || value > 999)
				{
					throw new ArgumentOutOfRangeException();
				}

				SetIntegerElement(1, 2, value);
			}
		}

		/// <summary>
		/// Gets or sets the segment version
		/// </summary>
		public int Version
		{
			get
			{
				return GetIntegerElement(1, 3);
			}

			set
			{
				// Unlike SegNo and RefSegNo, 0 is a valid version.
				if (value < 0 || value > 999)
				{
					throw new ArgumentOutOfRangeException();
				}

				SetIntegerElement(1, 3, value);
			}
		}

		/// <summary>
		/// Gets or sets the reference segment number
		/// </summary>
		/// <remarks>
		///  A reference to another segment, normally to the order / message
		///  header (HKAUF/HIAUFS)is refered which in detail the segment is belonging to
		/// </remarks>
		/// <example> If the reference segment number = 1, the belonging segment is the
		/// header (HKAUF/HIAUFS) </example>
		public int RefSegNo
		{
			get
			{
				return GetIntegerElement(1, 4);
			}

			set
			{
				if (value < 1 || value > 999)
				{
					throw new ArgumentOutOfRangeException();
				}

				SetIntegerElement(1, 4, value);
			}
		}

		/// <summary>
		/// Returns a list of FinDataElements that make up the segment.
		/// </summary>
		public IList Elements
		{
			get
			{
				return m_vaDataElement;
			}
		}

		/// <summary>
		/// Highest DEG in the segment.
		/// </summary>
		public int MaxDEG
		{
			get
			{
				// The last element has the highest DEG because the list is sorted. An empty
				// segment throws here.
				FinDataElement de = (FinDataElement) m_vaDataElement[m_vaDataElement.Count - 1];
				return de.DEG;
			}
		}

		/// <summary>
		/// Highest GD in a given DEG, or 0.
		/// </summary>
		/// <param name="nDEG">The data element group.</param>
		public int MaxGD(
			int nDEG)
		{
			if (nDEG < 1)
			{
				throw new ArgumentOutOfRangeException();
			}

			// The insertion point for (nDEG+1, 1) lies just past the last element of nDEG.
			// Example: with (1,1),(2,1),(2,3),(4,1), MaxGD(2) finds index 3, whose predecessor
			// (2,3) gives 3. MaxGD(3) finds the same index, but the DEG there is 2, so it returns
			// 0.
			int n = _Locate(nDEG + 1, 1); // Find the first spot after the DEG group
			if (n == 0)
			{
				return 0;
			}
			FinDataElement de = (FinDataElement) m_vaDataElement[n - 1];
			if (de.DEG != nDEG)
			{
				return 0;
			}
			return de.GD;
		}
		// MaxGD-

		/// <summary>
		/// Construct a FinSegment.
		/// </summary>
		public FinSegment()
		{
		}
		// .FinSegment-

		/// <summary>
		/// Construct a FinSegment with the specified Segment Type and Segment Version.
		/// </summary>
		/// <param name="sSegmentType">Segment type.</param>
		/// <param name="nSegmentVersion">Segment version.</param>
		/// <remarks>
		/// This constructor sets the specified Segment Type in DEG 1 GD 1, Segment Number
		/// to 0, and the Segment Version in DEG 1 GD 3
		/// </remarks>
		public FinSegment(
			String sSegmentType,
			int nSegmentVersion)
		{
			if (sSegmentType == null)
			{
				throw new ArgumentNullException();
			}
			if (sSegmentType.Length == 0 || sSegmentType.Length > 6)
			{
				throw new ArgumentOutOfRangeException();
			}
			if (nSegmentVersion < 0 || nSegmentVersion > 999)
			{
				throw new ArgumentOutOfRangeException();
			}

			this.SetStringElement(1, 1, sSegmentType);
			// Written as a string so the placeholder 0 is stored; the SegNo setter would reject
			// it.
			this.SetStringElement(1, 2, "0");
			this.SetIntegerElement(1, 3, nSegmentVersion);
		}
		// .FinSegment-

		/// <summary>
		/// Element operator.
		/// </summary>
		/// <remarks>
		/// This is a convenience method that simply calls GetDataElement() and SetDataElement().
		/// There is intentionally no leading ascii counting integer; to do so here would be inconsistent.
		/// You shouldn't forget about it though.
		/// </remarks>
		/// <example>
		/// FinDataElement de = segment[3, 2];
		///
		/// segment[5, 3] = new FinDataElement(123);
		/// </example>
		public FinDataElement this[
			int nDEG,
		int nGD]
		{
			get
			{
				return GetDataElement(nDEG, nGD);
			}

			set
			{
				this.SetDataElement(nDEG, nGD, value);
			}
		}

		/// <summary>
		/// Parse segment bytes.
		/// </summary>
		/// <remarks>
		/// This method will clear existing elements from the object.
		/// </remarks>
		public int ParseBytes(
			FinByteBuffer aBuffer)
		{
			return ParseBytes(aBuffer.Bytes, aBuffer.Offset, aBuffer.Length);
		}
		// ParseBytes-

		/// <summary>
		/// Parse segment bytes.
		/// </summary>
		/// <remarks>
		/// This method will clear existing elements from the object.
		/// </remarks>
		public int ParseBytes(
			byte[] vbSegmentBytes,
			int nOffset,
			int nLength)
		{
			if (vbSegmentBytes == null)
			{
				throw new ArgumentNullException();
			}
			if (nOffset < 0 || nLength < 0 || nOffset + nLength > vbSegmentBytes.Length)
			{
				throw new ArgumentOutOfRangeException();
			}

			// The old content is dropped before parsing. If parsing throws, the segment keeps only
			// the elements read up to that point.
			m_vaDataElement.Clear();

			FinSegmentScanner aSegmentScanner = new FinSegmentScanner();
			StringBuilder aStringBuilder = new StringBuilder(1024);

			while (aSegmentScanner.State != FinSegmentScannerState.EndOfSegment)
			{
				// Input that ends before the scanner reports end of segment throws
				// IncompleteSegment.
				if (nLength == 0)
				{
					throw new FinParseException(FinParseExceptionCode.IncompleteSegment,
						"End of data inside of segment.");
				}

				byte c = vbSegmentBytes[nOffset++];
				nLength--;

				FinSegmentScannerState nState = aSegmentScanner.Scan(c);

				switch (nState)
				{
					case FinSegmentScannerState.StartElement:
						/*
						 * Synchronize data element DEG with the scanner.
						 */
						if (aStringBuilder.Length > 0)
						{
							// Text is flushed when the next element starts, so it belongs to the
							// scanner's previous position. An empty field adds no element, and
							// GenerateBytes later fills the gap with separators again.
							this._AddStringElement(aStringBuilder.ToString(),
								aSegmentScanner.PrevDEG,
								aSegmentScanner.PrevGD);
							aStringBuilder.Length = 0;
						}
						break;

					// Each byte becomes the char with the same code, 0 to 255. GenerateBytes casts
					// back with (byte), so the bytes round-trip unchanged.
					case FinSegmentScannerState.Vanilla:
						/*
						 * Add this byte to the FinDataElement StringData.
						 */
						aStringBuilder.Append((char) c);
						break;

					case FinSegmentScannerState.EndOfSegment:
						/*
						 * Clean up.
						 */
						if (aStringBuilder.Length > 0)
						{
							// At the terminator, pending text belongs to the current position, not
							// the previous one.
							this._AddStringElement(aStringBuilder.ToString(),
								aSegmentScanner.DEG,
								aSegmentScanner.GD);
							aStringBuilder.Length = 0;
						}
						break;

					case FinSegmentScannerState.AfterBinLength:
						/*
						 * Add a BinaryData FinDataElement to the segment.
						 */
						if (aSegmentScanner.BinLength < 0 || aSegmentScanner.BinLength > nLength)
						{
							throw new FinParseException(FinParseExceptionCode.IncompleteSegment,
								"End of data inside of segment.");
						}
						// Binary payload is taken raw from the buffer. The check above makes
						// negative lengths, or lengths past the remaining input, throw.
						this._AddBinaryElement(vbSegmentBytes,
							nOffset,
							aSegmentScanner.BinLength,
							aSegmentScanner.DEG,
							aSegmentScanner.GD);
						// Skipping the payload keeps the scanner from seeing its bytes, which may
						// contain separators or quote characters.
						nOffset += aSegmentScanner.BinLength;
						nLength -= aSegmentScanner.BinLength;
						break;

					case FinSegmentScannerState.Quote:
						/*
						 * Ignore this, it is handled by the scanner-- and not
						 * added to the StringData.
						 */
						break;

					case FinSegmentScannerState.BinLength:
						/*
						 * Ignore this, it is used by the scanner-- and not
						 * added to the StringData
						 */
						break;

					case FinSegmentScannerState.ParseError:
						throw new FinParseException(FinParseExceptionCode.ScannerException,
							"FinSegment data is completely malformed.");
				}
				// .switch-
			}
			// .while-

			return aSegmentScanner.Length;
		}
		// .ParseBytes-

		/// <summary>
		/// Generate segment bytes.
		/// </summary>
		public FinSegmentBuffer GenerateBytes()
		{
			FinSegmentBuffer aSegmentBuffer = new FinSegmentBuffer();

			int nCurDEG = 1;
			int nCurGD = 1;

			foreach (FinDataElement aDataElement in m_vaDataElement)
			{
				// Absent positions come out as empty fields. Example: (1,1)="A" and (3,2)="B"
				// generate "A++:B'".
				while (aDataElement.DEG > nCurDEG)
				{
					aSegmentBuffer.AppendByte((byte) '+');
					nCurDEG++;
					nCurGD = 1;
				}
				while (aDataElement.GD > nCurGD)
				{
					aSegmentBuffer.AppendByte((byte) ':');
					nCurGD++;
				}

				if (aDataElement.IsStringData)
				{
					String sStringData = aDataElement.StringData;
					for (int i = 0; i < sStringData.Length; i++)
					{
						// The cast keeps only the low 8 bits, so chars above 255 change value.
						byte c = (byte) sStringData[i];

						// Separator, terminator, binary and release characters are each preceded
						// by '?' so the reader treats them as data.
						if (c == '?' || c == '+' || c == ':' || c == '\'' || c == '@')
						{
							aSegmentBuffer.AppendByte((byte) '?');
						}

						aSegmentBuffer.AppendByte(c);
					}
				}
				else if (aDataElement.IsBinaryData)
				{
					// Binary data is written as @length@ followed by raw bytes, with no escaping,
					// because the length tells the reader where the data ends.
					aSegmentBuffer.AppendByte((byte) '@');
					aSegmentBuffer.AppendString(aDataElement.BinaryDataLength.ToString());
					aSegmentBuffer.AppendByte((byte) '@');
					aSegmentBuffer.AppendByteBuffer(aDataElement.BinaryData);
				}
				else
				{
					// An element holding neither string nor binary data cannot be written.
					throw new InvalidOperationException("Cannot generate segment bytes from null data element!");
				}
			}

			aSegmentBuffer.AppendByte((byte) '\'');

			return aSegmentBuffer;
		}
		// .GenerateBytes-

		/// <summary>
		/// Read a segment from a stream.
		/// </summary>
		/// <remarks>
		/// The stream can be binary or text, as long as I can feed it bytes.
		/// </remarks>
		
		public static FinSegment Read(System.IO.Stream aStream, int nMaxSize, bool fSkipWhitespace)
		{
			if (aStream == null)
			{
				throw new System.ArgumentNullException();
			}
			if (nMaxSize <= 0)
			{
				throw new System.ArgumentOutOfRangeException();
			}

			FinSegment aSegment = null;

			// Returns null when the buffer reader yields no segment.
			FinSegmentBuffer aFinSegmentBuffer = FinSegmentBuffer.Read(aStream, nMaxSize, fSkipWhitespace);
			if (aFinSegmentBuffer != null)
			{
				aSegment = new FinSegment();
				aSegment.ParseBytes(aFinSegmentBuffer.Bytes, aFinSegmentBuffer.Offset, aFinSegmentBuffer.Length);
			}

			return aSegment;
		}
		// Read-

		/// <summary>
		/// Write the FinSegment bytes to a stream.
		/// </summary>
		public void Write(
			Stream aStream)
		{
			if (aStream == null)
			{
				throw new ArgumentNullException();
			}

			FinSegmentBuffer aSegmentBuffer = GenerateBytes();

			aStream.Write(aSegmentBuffer.Bytes, aSegmentBuffer.Offset, aSegmentBuffer.Length);
		}
		// .Write-

		/// <summary>
		/// FinSegment debugging aid.
		/// </summary>
		/// <returns>All string data elements in a string so you can have an idea of what they are.</returns>
		public override string ToString()
		{
			FinSegmentBuffer aSegmentBuffer = GenerateBytes();

			return aSegmentBuffer.ToString();
		}
		// .ToString-

		/// <summary>
		///  These methods provides convenient operations on the atomic FinDataElements that <p/>
		///  actually holds the segment data.
		///  This method returns a String
		/// </summary>
		public String GetStringElement(
			int nDEG,
			int nGD)
		{
			FinDataElement de = GetDataElement(nDEG, nGD);

			if (de == null)
			{
				return null;
			}
			else
			{
				return de.StringData;
			}
		}

		/// <summary>
		///  This method sets a String
		/// </summary>
		public void SetStringElement(
			int nDEG,
			int nGD,
			String sStringData)
		{
			SetDataElement(nDEG, nGD, new FinDataElement(sStringData));
		}

		/// <summary>
		///  This method returns a binary value
		/// </summary>
		public FinByteBuffer GetBinaryElement(
			int nDEG,
			int nGD)
		{
			FinDataElement de = GetDataElement(nDEG, nGD);

			if (de == null)
			{
				return null;
			}
			else
			{
				return de.BinaryData;
			}
		}

		/// <summary>
		///  This method sets a binary value
		/// </summary>
		public void SetBinaryElement(
			int nDEG,
			int nGD,
			FinByteBuffer aByteBuffer)
		{
			SetDataElement(nDEG, nGD, new FinDataElement(aByteBuffer));
		}

		public void SetBinaryElement(
			int nDEG,
			int nGD,
			byte[] vbBytes,
			int nOffset,
			Int32 nLength)
		{
			SetDataElement(nDEG, nGD, new FinDataElement(vbBytes, nOffset, nLength));
		}

		public void SetBinaryElement(
			int nDEG,
			int nGD,
			byte[] vbBytes)
		{
			SetDataElement(nDEG, nGD, new FinDataElement(vbBytes));
		}

		/// <summary>
		///  This method returns an integer
		/// </summary>
		public int GetIntegerElement(
			int nDEG,
			int nGD)
		{
			FinDataElement de = GetDataElement(nDEG, nGD);

			if (de == null)
			{
				// A missing element and a stored 0 look the same here; ElementExists tells them
				// apart.
				return 0;
			}
			else
			{
				return de.IntegerData;
			}
		}

		/// <summary>
		///  This method sets an Integer
		/// </summary>
		public void SetIntegerElement(
			int nDEG,
			int nGD,
			int nIntegerData)
		{
			SetDataElement(nDEG, nGD, new FinDataElement(nIntegerData));
		}

		/// <summary>
		///  This method returns a Decimal
		/// </summary>
		public decimal GetDecimalElement(
			int nDEG,
			int nGD)
		{
			FinDataElement de = GetDataElement(nDEG, nGD);

			if (de == null)
			{
				return 0.0m;
			}
			else
			{
				return de.DecimalData;
			}
		}

		/// <summary>
		///  This method sets a Decimal
		/// </summary>
		public void SetDecimalElement(
			int nDEG,
			int nGD,
			decimal nDecimalData)
		{
			SetDataElement(nDEG, nGD, new FinDataElement(nDecimalData));
		}

		/// <summary>
		///  This method returns a Boolean
		/// </summary>
		public bool GetBoolElement(
			int nDEG,
			int nGD)
		{
			FinDataElement de = GetDataElement(nDEG, nGD);

			if (de == null)
			{
				return false;
			}
			else
			{
				return de.BoolData;
			}
		}

		/// <summary>
		///  This method sets a Boolean
		/// </summary>
		public void SetBoolElement(
			int nDEG,
			int nGD,
			bool fBoolData)
		{
			SetDataElement(nDEG, nGD, new FinDataElement(fBoolData));
		}

		/// <summary>
		///  This method returns a SwiftDate
		/// </summary>
		public SwiftDate GetDateElement(
			int nDEG,
			int nGD)
		{
			FinDataElement de = GetDataElement(nDEG, nGD);

			if (de == null)
			{
				return new SwiftDate();
			}
			else
			{
				return de.DateData;
			}
		}

		/// <summary>
		///  This method sets a SwiftDate
		/// </summary>
		public void SetDateElement(
			int nDEG,
			int nGD,
			SwiftDate aDate)
		{
			SetDataElement(nDEG, nGD, new FinDataElement(aDate));
		}

		/// <summary>
		///  This method returns a SwiftTime
		/// </summary>
		public SwiftTime GetTimeElement(
			int nDEG,
			int nGD)
		{
			FinDataElement de = GetDataElement(nDEG, nGD);

			if (de == null)
			{
				return new SwiftTime();
			}
			else
			{
				return de.TimeData;
			}
		}

		/// <summary>
		///  This method sets a SwiftTime
		/// </summary>
		public void SetTimeElement(
			int nDEG,
			int nGD,
			SwiftTime aTime)
		{
			SetDataElement(nDEG, nGD, new FinDataElement(aTime));
		}

		/// <summary>
		///  This method returns a FinDataElement
		/// </summary>
		public FinDataElement GetDataElement(
			int nDEG,
			int nGD)
		{
			if (nDEG <= 0 || nGD <= 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			return _Find(nDEG, nGD);
		}
		// .GetDataElement-

		/// <summary>
		///  This method sets a FinDataElement
		/// </summary>
		public void SetDataElement(
			int nDEG,
			int nGD,
			FinDataElement de)
		{
			if (nDEG <= 0 || nGD <= 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			if (de == null)
			{
				throw new ArgumentNullException();
			}

			de.SetPos(nDEG, nGD);

			_Insert(de);
		}
		// .SetDataElement-

		/// <summary>
		///  This method returns a SwiftAmt
		/// </summary>
		public SwiftAmt GetAmount(
			int nDEG,
			int nGD)
		{
			FinDataElement de = GetDataElement(nDEG, nGD);

			if (de == null)
			{
				return new SwiftAmt(); // a null
			}
			else
			{
				// The currency comes from the GD right after the amount, mirroring SetAmount.
				return new SwiftAmt(de.DecimalData, this.GetStringElement(nDEG, nGD + 1));
			}
		}

		/// <summary>
		///  This method sets a SwiftAmt
		/// </summary>
		public void SetAmount(
			int nDEG,
			int nGD,
			SwiftAmt aAmt)
		{
			// Amount field
			this.SetDecimalElement(nDEG, nGD, aAmt.Value);
			// followed by Currency field
			this.SetStringElement(nDEG, nGD + 1, aAmt.Currency);
		}

		/// <summary>
		///  This method returns an FinAcct
		/// </summary>
		public FinAcct GetAccount(
			int nDEG,
			bool fWithSubAcctCharacteristic)
		{
			String sAcctNo = this.GetStringElement(nDEG, 1);

			if (sAcctNo == null)
			{
				return null; // a null
			}

			String sSubAcctCharacteristic;
			String sCountryCode;
			String sBankCode;

			// With the sub-account characteristic the group is account, sub-account, country, bank
			// at GD 1 to 4. Without it, the group is account, country, bank at GD 1 to 3.
			if (fWithSubAcctCharacteristic)
			{
				sSubAcctCharacteristic = this.GetStringElement(nDEG, 2);
				sCountryCode = this.GetStringElement(nDEG, 3);
				sBankCode = this.GetStringElement(nDEG, 4);
			}
			else
			{
				sSubAcctCharacteristic = null;
				sCountryCode = this.GetStringElement(nDEG, 2);
				sBankCode = this.GetStringElement(nDEG, 3);
			}

			FinAcct aAcct = new FinAcct(sAcctNo, sCountryCode, sBankCode);
			aAcct.SubAcctCharacteristic = sSubAcctCharacteristic;

			return aAcct;
		}

		/// <summary>
		///  This method sets a FinAcct
		/// </summary>
		public void SetAccount(
			int nDEG,
			bool fWithSubAcctCharacteristic,
			FinAcct aAcct)
		{
			if (aAcct == null)
			{
				throw new ArgumentNullException();
			}

			this.SetStringElement(nDEG, 1, aAcct.AcctNo);

			if (fWithSubAcctCharacteristic)
			{
				// A null sub-account characteristic leaves GD 2 unwritten.
				if (aAcct.SubAcctCharacteristic != null)
				{
					this.SetStringElement(nDEG, 2, aAcct.SubAcctCharacteristic);
				}
				this.SetStringElement(nDEG, 3, aAcct.CountryCode);
				this.SetStringElement(nDEG, 4, aAcct.BankCode);
			}
			else
			{
				this.SetStringElement(nDEG, 2, aAcct.CountryCode);
				this.SetStringElement(nDEG, 3, aAcct.BankCode);
			}
		}

		/// <summary>
		///  This method returns an international FinAcct
		/// </summary>

		public FinAcct GetIntlAccount(
			int nDEG,
			int nGD)
		{
			FinAcct aIntlAcct = new FinAcct();

			// Reads six consecutive GDs starting at nGD. For example, nGD = 3 covers GD 3 to 8.
			aIntlAcct.IBAN = this.GetStringElement(nDEG, nGD++);
			aIntlAcct.BIC = this.GetStringElement(nDEG, nGD++);
			aIntlAcct.AcctNo = this.GetStringElement(nDEG, nGD++);
			aIntlAcct.SubAcctCharacteristic = this.GetStringElement(nDEG, nGD++);
			aIntlAcct.CountryCode = this.GetStringElement(nDEG, nGD++);
			aIntlAcct.BankCode = this.GetStringElement(nDEG, nGD++);

			// either the IBAN or the account number must be present
			if (aIntlAcct.IBAN != null || aIntlAcct.AcctNo != null)
			{
				// The result is returned only when the IBAN or the account number is present.
				return aIntlAcct;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		///  This method sets a FinAcct
		/// </summary>
		public void SetIntlAccount(
			int nDEG,
			int nGD,
			FinAcct aAcct)
		{
			string[] vsParts = { aAcct.IBAN, aAcct.BIC, aAcct.AcctNo, aAcct.SubAcctCharacteristic, aAcct.CountryCode, aAcct.BankCode };
			// Null parts still advance nGD, so every part keeps the position GetIntlAccount reads
			// it from.
			foreach (string sPart in vsParts)
				if (sPart != null) this.SetStringElement(nDEG, nGD++, sPart); else nGD++;
		}

		/// <summary>
		///  This method returns an boolean to query the segment whether the element exists or not
		/// </summary>
		public bool ElementExists(
			int nDEG,
			int nGD)
		{
			if (nDEG <= 0 || nGD <= 0)
			{
				throw new ArgumentOutOfRangeException();
			}

			return (_Find(nDEG, nGD) != null);
		}
		// .ElementExists-

		//
		// private methods.
		//
		private bool m_fExists;

		/// <summary>
		/// Sets m_fExists as a side effect. _Find and _Insert read it right after the call, and any
		/// other _Locate in between would overwrite it.
		/// </summary>
		private int _Locate(
			FinDataElement aSoughtDE)
		{
			int nIndex =
				m_vaDataElement.BinarySearch(0, m_vaDataElement.Count, aSoughtDE, FinPositionComparer.Singleton);
			if (nIndex < 0)
			{
				m_fExists = false;
				// A negative BinarySearch result is the complement of the insertion point that
				// keeps the list sorted.
				nIndex = ~nIndex;
			}
			else
			{
				m_fExists = true;
			}
			return nIndex;
		}
		// .Locate-

		private int _Locate(
			int nDEG,
			int nGD)
		{
			FinDataElement de = new FinDataElement();
			de.SetPos(nDEG, nGD);
			return _Locate(de);
		}
		// .Locate-

		private FinDataElement _Find(
			int nDEG,
			int nGD)
		{
			FinDataElement de = null;
			int n = _Locate(nDEG, nGD);
			if (m_fExists)
			{
				de = (FinDataElement) m_vaDataElement[n];
			}
			return de;
		}
		// .Find-

		private void _Insert(
			FinDataElement aDE)
		{
			int n = _Locate(aDE);
			if (m_fExists)
			{
				// Setting an occupied position replaces that element, so positions never repeat.
				m_vaDataElement[n] = aDE;
			}
			else
			{
				m_vaDataElement.Insert(n, aDE);
			}
		}
		// .Insert-

		private void _AddStringElement(
			String sElementData,
			int nDEG,
			int nGD)
		{
			FinDataElement de = new FinDataElement(sElementData);
			de.SetPos(nDEG, nGD);

			// Appends without sorting. ParseBytes relies on the scanner producing positions in
			// ascending order for later lookups to work.
			m_vaDataElement.Add(de);
		}
		// .AddStringElement-

		private void _AddBinaryElement(
			byte[] aSegmentBytes,
			int nOffset,
			int nLength,
			int nDEG,
			int nGD)
		{
			FinDataElement de = new FinDataElement(aSegmentBytes, nOffset, nLength);
			de.SetPos(nDEG, nGD);

			m_vaDataElement.Add(de);
		}
		// .AddBinaryElement-
	}
	// .FinSegment-
}
// .Galvira.FinTS-
