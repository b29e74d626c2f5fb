using System;
using System.Text;

using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// A message data element, which is the smallest logical block of data that is exchanged 
	/// onto the wire in a paymount message.
	/// </summary>
	public class FinDataElement
	{
	#region Private fields

		/// <summary>
		/// 1-based positions set by SetPos. They stay 0 until the element is placed.
		/// </summary>
		private int m_nDEG;
		private int m_nGD;

		// Only one of the following member variables can be non-null:
		private string m_sStringData;
		private FinByteBuffer m_aByteBuffer;

	#endregion

	#region Public properties

		/// <summary>
		/// The length of the string or binary data in this data element. 
		/// </summary>
		public int Length
		{
			get
			{
				// Counts characters for string data and bytes for binary data. Returns 0 when the
				// element is null.
				if (m_sStringData != null)
				{
					return m_sStringData.Length;
				}
				if (m_aByteBuffer != null)
				{
                    return m_aByteBuffer.Length;
				}
				return 0;
			}
		}

		/// <summary>
		/// This property gets and sets the data element as a String type.
		/// </summary>
		public string StringData
		{
			get
			{
				if (m_sStringData == null)
				{
					throw new InvalidOperationException();
				}
				return m_sStringData;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				_SetStringData(value);
			}
		}

		/// <summary>
		/// This property gets and sets the data element as a general binary type.
		/// </summary>
		public FinByteBuffer BinaryData
		{
			get
			{
                if (m_aByteBuffer == null)
				{
					throw new InvalidOperationException();
				}
				return m_aByteBuffer;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				_SetBinaryData(value);
			}
		}

		/// <summary>
		/// This property gets and sets the data element as a German national Ascii (DTA) type.
		/// </summary>
		public string DtaData
		{
			get
			{
				if (m_sStringData == null)
				{
					throw new InvalidOperationException();
				}
				// The value is stored in DTA form. The getter converts back and the setter
				// converts via ToDta, so StringData shows the converted text.
				return FinConvert.FromDta(m_sStringData);
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				_SetDtaData(value);
			}
		}

		/// <summary>
		/// This property gets and sets the data element as a numeric Integer type.
		/// </summary>
		public int IntegerData
		{
			get
			{
				if (m_sStringData == null)
				{
					throw new InvalidOperationException();
				}

				// Only digits are accepted, so a sign or space throws FormatException and an empty
				// string yields 0. checked makes a value such as "2147483648" throw
				// OverflowException instead of wrapping.
				int i = 0;
				foreach (char c in m_sStringData)
				{
					if (c >= '0' && c <= '9')
					{
						checked
						{
							i *= 10;
							i += ((int)c) - ((int)'0');
						}
					}
					else
					{
						throw new FormatException();
					}
				}

				return i;
			}
			set
			{
				// Negatives are rejected because the getter accepts digits only, so a "-" would
				// never read back.
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException();
				}
				_SetIntegerData(value);
			}
		}

		/// <summary>
		/// This property gets and sets the data element as a numeric LongInteger type.
		/// </summary>
		public long LongIntegerData
		{
			get
			{
				if (m_sStringData == null)
				{
					throw new InvalidOperationException();
				}

				// Same digit rules as IntegerData. "9223372036854775808" throws OverflowException.
				long i = 0;
				foreach (char c in m_sStringData)
				{
					if (c >= '0' && c <= '9')
					{
						checked
						{
							i *= 10;
							i += ((int)c) - ((int)'0');
						}
					}
					else
					{
						throw new FormatException();
					}
				}

				return i;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException();
				}
				_SetLongIntegerData(value);
			}
		}

		/// <summary>
		/// This property gets and sets the data element as a numeric Decimal type.
		/// </summary>
		public decimal DecimalData
		{
			get
			{
				if (m_sStringData == null)
				{
					throw new InvalidOperationException();
				}
				return SwiftAmt.Parse(m_sStringData);
			}
			set
			{
				// This range must match the check in the decimal constructor.
				if (value < 0M || value > 99999999999999M)
				{
					throw new ArgumentOutOfRangeException();
				}
				_SetDecimalData(value);
			}
		}

		/// <summary>
		/// This property gets and sets the data element as a German Bool type.
		/// </summary>
		public bool BoolData
		{
			get
			{
				if (m_sStringData == null)
				{
					throw new InvalidOperationException();
				}
				// Only a single uppercase "J" or "N" is accepted. Lowercase or longer text throws
				// FormatException.
				if (m_sStringData.Length != 1 || 
					(m_sStringData[0] != 'J' && m_sStringData[0] != 'N'))
				{
					throw new FormatException();
				}
				return (m_sStringData[0] == 'J');
			}
			set
			{
				_SetBoolData(value);
			}
		}

		/// <summary>
		/// This property gets and sets the data element as a FinTS Date type.
		/// </summary>
		public SwiftDate DateData
		{
			get
			{
				if (m_sStringData == null)
				{
					throw new InvalidOperationException();
				}
				// Parsed in the same yyyymmdd format that _SetDateData writes.
				return SwiftDate.Parse(m_sStringData, SwiftDateFormat.Yyyymmdd);
			}
			set
			{
				_SetDateData(value);
			}
		}

		/// <summary>
		/// This property gets and sets the data element as a FinTS Time type.
		/// </summary>
		public SwiftTime TimeData
		{
			get
			{
				if (m_sStringData == null)
				{
					throw new InvalidOperationException();
				}
				return SwiftTime.Parse(m_sStringData);
			}
			set
			{
				_SetTimeData(value);
			}
		}

		/// <summary>
		/// This property returns the data element as an array of byte, for efficient use by Galvira.Crypto. 
		/// </summary>
		public byte[] BinaryDataArray
		{
			get
			{
				if (m_aByteBuffer == null)
				{
					throw new InvalidOperationException();
                }
                // This is the whole underlying array. Callers must apply BinaryDataOffset and
                // BinaryDataLength to find the element's bytes.
                return m_aByteBuffer.Bytes;
			}
		}

		/// <summary>
		/// This property returns the starting offset in the underlying array for the data element. 
		/// </summary>
		public int BinaryDataOffset
		{
			get
			{
				if (m_aByteBuffer == null)
				{
					throw new InvalidOperationException();
                }
                return m_aByteBuffer.Offset;
			}
		}

		/// <summary>
		/// This property returns the length of the underlying array for the data element.
		/// </summary>
		public int BinaryDataLength
		{
			get
			{
				if (m_aByteBuffer == null)
				{
					throw new InvalidOperationException();
                }
                return m_aByteBuffer.Length;
			}
		}



		/// <summary>
		/// This method sets the data element as a byte array value.
		/// </summary>
		public void SetBinaryData(byte[] vbBinaryData)
		{
			if (vbBinaryData == null)
			{
				throw new ArgumentNullException();
			}
			_SetBinaryData(new FinByteBuffer(vbBinaryData));
		}

		/// <summary>
		/// This method sets the data element as a byte array range value.
		/// </summary>
		public void SetBinaryData(byte[] vbBinaryData, int nOffset, int nLength)
		{
			if (vbBinaryData == null)
			{
				throw new ArgumentNullException();
			}
			// The range must fit inside the array. A zero length, or an offset equal to the array
			// length, is allowed.
			if (nOffset < 0 || nLength < 0 || nOffset + nLength > vbBinaryData.Length)
			{
				throw new ArgumentOutOfRangeException();
			}
			_SetBinaryData(new FinByteBuffer(vbBinaryData, nOffset, nLength));
		}

		/// <summary>
		/// Evaluates to true if this data element is empty.
		/// </summary>
		public bool IsNull
		{
			// Only the parameterless constructor leaves an element null. Every setter rejects null
			// or fills one of the two fields.
			get {return (m_sStringData == null && m_aByteBuffer == null);}
		}

		/// <summary>
		/// Evaluates to true if this data element is of String data type.
		/// </summary>
		public bool IsStringData
		{
			get {return (m_sStringData != null);}
		}

		/// <summary>
		/// Evaluates to true if this data element is of binary data type.
		/// </summary>
		public bool IsBinaryData
		{
			get {return (m_aByteBuffer != null);}
		}

		/// <summary>
		/// This property gets the internal DEG position of this data element object.
		/// </summary>
		public int DEG
		{
			get {return m_nDEG;}
		}

		/// <summary>
		/// This property gets the internal GD position of this data element object.
		/// </summary>
		public int GD
		{
			get {return m_nGD;}
		}

	#endregion

	#region Public methods
		/// <summary>
		/// Assigns an internal DEG and GD position on this data element object.
		/// </summary>
		/// <param name="nDEG">The line position in the Datenelementgruppe.</param>
		/// <param name="nGD">The line position in the Gruppendatenelement.</param>
		internal void SetPos(int nDEG, int nGD)
		{
			// Both positions are 1-based, so zero or negative values are rejected.
			if (nDEG <= 0 || nGD <= 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			m_nDEG = nDEG;
			m_nGD = nGD;
		}

	#endregion

	#region Public constructors

		/// <summary>
		/// This constructor constructs an empty data element.
		/// </summary>
		public FinDataElement()
		{
		}

		/// <summary>
		/// This constructor constructs a new String data element object.
		/// </summary>
		/// <param name="sStringData">The string data for this data element. Cannot be null.</param>
		public FinDataElement(string sStringData)
		{
			if (sStringData == null)
			{
				throw new ArgumentNullException();
			}
			_SetStringData(sStringData);
		}

		/// <summary>
		/// This constructor constructs a new numeric Integer data element object.
		/// </summary>
		/// <param name="nIntegerData">The integer value for this data element. Cannot be negative.</param>
		public FinDataElement(int nIntegerData)
		{
			if (nIntegerData < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			_SetIntegerData(nIntegerData);
		}

		/// <summary>
		/// This constructor constructs a new numeric LongInteger data element object.
		/// </summary>
		/// <param name="nLongIntegerData">The long integer value for this data element. Cannot be negative.</param>
		public FinDataElement(long nLongIntegerData)
		{
			if (nLongIntegerData < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			_SetLongIntegerData(nLongIntegerData);
		}

		/// <summary>
		/// This constructor constructs a new numeric Decimal data element object.
		/// </summary>
		/// <param name="nDecimalData">The decimal value for this data element. Cannot be negative.</param>
		public FinDataElement(decimal nDecimalData)
		{
			if (nDecimalData < 0M || nDecimalData > 99999999999999M)
			{
				throw new ArgumentOutOfRangeException();
			}
			_SetDecimalData(nDecimalData);
		}

		/// <summary>
		/// This constructor constructs a new Bool data element object.
		/// </summary>
		/// <param name="fBoolData">The bool value for this data element.</param>
		public FinDataElement(bool fBoolData)
		{
			_SetBoolData(fBoolData);
		}

		/// <summary>
		/// This constructor constructs a new Date data element object.
		/// </summary>
		/// <param name="aDate">The date value for this data element.</param>
		public FinDataElement(SwiftDate aDate)
		{
			_SetDateData(aDate);
		}

		/// <summary>
		/// This constructor constructs a new Time data element object.
		/// </summary>
		/// <param name="aTime">The time value for this data element.</param>
		public FinDataElement(SwiftTime aTime)
		{
			_SetTimeData(aTime);
		}

		/// <summary>
		/// This constructor constructs a new general Binary data element object.
		/// </summary>
		/// <param name="aByteBuffer">The byte array buffer (and its offset and length within the buffer) holding the binary value for this data element.</param>
		public FinDataElement(FinByteBuffer aByteBuffer)
		{
			if (aByteBuffer == null)
			{
				throw new ArgumentNullException();
			}
			_SetBinaryData(aByteBuffer);
		}

		/// <summary>
		/// This constructor constructs a new general Binary data element object.
		/// </summary>
		/// <param name="vbBinaryData">The byte array buffer holding the binary value for this data element.</param>
		public FinDataElement(byte[] vbBinaryData)
		{
			SetBinaryData(vbBinaryData);
		}

		/// <summary>
		/// This constructor constructs a new general Binary data element object.
		/// </summary>
		/// <param name="vbBinaryData">The byte array buffer holding the binary value for this data element.</param>
		/// <param name="nOffset">The offset of the data in the byte array.</param>
		/// <param name="nLength">The length of the data in the byte array.</param>
		public FinDataElement(byte[] vbBinaryData, int nOffset, int nLength)
		{
			SetBinaryData(vbBinaryData, nOffset, nLength);
		}
	#endregion

	#region Private methods
	
		/// <summary>
		/// Every setter ends here or in _SetBinaryData. Each one clears the other field, keeping at
		/// most one of them non-null.
		/// </summary>
		private void _SetStringData(string sStringData)
		{
			m_sStringData = sStringData;
			m_aByteBuffer = null;
		}

		private void _SetDtaData(string sStringData)
		{
			_SetStringData(FinConvert.ToDta(sStringData, true));
		}

		private void _SetIntegerData(int nIntegerData)
		{
			_SetStringData(nIntegerData.ToString());
		}

		private void _SetLongIntegerData(long nLongIntegerData)
		{
			_SetStringData(nLongIntegerData.ToString());
		}

		private void _SetDecimalData(decimal nDecimalData)
		{
			_SetStringData(SwiftAmt.Format(nDecimalData));
		}

		private void _SetBoolData(bool fBoolData)
		{
			if (fBoolData)
			{
				_SetStringData("J");
			}
			else
			{
				_SetStringData("N");
			}
		}
		
		private void _SetDateData(SwiftDate aDate)
		{
			_SetStringData(aDate.ToString(SwiftDateFormat.Yyyymmdd));
		}

		private void _SetTimeData(SwiftTime aTime)
		{
			_SetStringData(aTime.ToString());
		}

		private void _SetBinaryData(FinByteBuffer aByteBuffer)
		{
			m_sStringData = null;
			m_aByteBuffer = aByteBuffer;
		}
	#endregion
	}
}
