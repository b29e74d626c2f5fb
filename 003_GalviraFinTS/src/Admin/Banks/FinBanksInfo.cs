using System;
using System.Text;

namespace Galvira.FinTS.Banks
{
	//
	// Simple class to hold bank info
	//
	/// <summary>
	/// Class exposing the FinTS banks file BLZ entry record.
	/// </summary>
	public class FinBanksInfo : IComparable
	{
	#region Private fields

		private FinBanksFile m_aBanksFile;

		private bool m_fWasAdded;

		private string m_sBankCode;		 
		private string m_sBIC;
		private ushort m_nBankNameID;
		private ushort m_nServerID;
	#endregion

	#region Public constructors
		public FinBanksInfo(FinBanksFile aBanksFile)
		{
			if (aBanksFile == null)
			{
				throw new ArgumentNullException();
			}
			m_aBanksFile = aBanksFile;
		}
	#endregion

	#region Public properties

		/// <summary>
		/// The FinBanksFile associated with this bank code entry.
		/// </summary>
		public FinBanksFile BanksFile {get {return m_aBanksFile;}}

		/// <summary>
		/// The eight digit bank code (Bankleitzahl).
		/// </summary>
		public string BankCode
		{
			get {return m_sBankCode;}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				if (value.Length != 8 || !FinUtil.IsDigits(value))
				{
					throw new ArgumentException();
				}
				// The code is frozen once the entry is marked as added, because CompareTo orders
				// entries by it.
				if (m_fWasAdded)
				{
					throw new InvalidOperationException();
				}
				m_sBankCode = value;
			}
		}

		/// <summary>
		/// The SWIFT BIC code of the institution, alpha-8 or alpha-11.
		/// </summary>
		public string BIC
		{
			get {return m_sBIC;}
			set
			{
				if (value != null && value != "" && value.Length != 8 && value.Length != 11)
				{
					throw new ArgumentException();
				}
				m_sBIC = value;
			}
		}
		
		/// <summary>
		/// The bank name.
		/// </summary>
		public string BankName
		{
			// Only a ushort ID from the banks file is kept here. The name text itself is held and
			// looked up by the banks file.
			get {return m_aBanksFile.FindString(m_nBankNameID);}
			set {m_nBankNameID = m_aBanksFile.AddString(value);}
		}

		/// <summary>
		/// The FinBanksServer record of the institution.
		/// </summary>
		public FinBanksServer Server
		{
			get {return m_aBanksFile.FindServer(m_nServerID);}
			set {m_nServerID = m_aBanksFile.AddServer(value);}
		}

	#endregion
	
	#region Public methods

		/// <summary>
		/// Outputs this FinBanksInfo entry as a string.
		/// </summary>
		public override string ToString()
		{
			string sBankName = BankName;
			if (sBankName == null)
			{
				return "("+m_sBankCode+")";
			}
			return sBankName+" ("+m_sBankCode+")";
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		public int CompareTo(object aObject)
		{
			FinBanksInfo aBankInfo = aObject as FinBanksInfo;
			if (aBankInfo != null)
			{
				// Entries order by bank code alone. Any other argument is compared against its
				// ToString, so a plain code string can be compared directly.
				return m_sBankCode.CompareTo(aBankInfo.m_sBankCode);
			}
			return m_sBankCode.CompareTo(aObject.ToString());
		}
	#endregion

	#region Internal properties
		internal bool WasAdded
		{
			get {return m_fWasAdded;}
			set {m_fWasAdded = value;}
		}
	#endregion

	#region Internal methods
		/// <summary>
		/// Record layout: a 2-byte bit field word, the 4-byte big-endian bank code, a 2-byte name
		/// ID, a 2-byte server ID, then the BIC as 8 or 11 ASCII bytes if set. The return value is
		/// 10, 18 or 21.
		/// </summary>
		internal int Encode(byte[] vbBuffer, int nOffset)
		{
			int nStart = nOffset;

			// BLZ bit fields word
			FinBanksFile.EncodeWord(0x8000, vbBuffer, nOffset); // BLZ bit field
			nOffset += 2;

			// BLZ record data

			uint nValue = UInt32.Parse(m_sBankCode);
			vbBuffer[nOffset++] = (byte)(nValue >> 24);
			vbBuffer[nOffset++] = (byte)((nValue >> 16) & 0xff);
			vbBuffer[nOffset++] = (byte)((nValue >> 8) & 0xff);
			vbBuffer[nOffset++] = (byte)( nValue & 0xff);

			FinBanksFile.EncodeWord(m_nBankNameID, vbBuffer, nOffset); // BankNameID
			nOffset += 2;

			FinBanksFile.EncodeWord(m_nServerID, vbBuffer, nOffset); // ServerID
			nOffset += 2;

			if (m_sBIC != null && m_sBIC != "")
			{
				nOffset += Encoding.ASCII.GetBytes(m_sBIC, 0, m_sBIC.Length, vbBuffer, nOffset);
			}

			int nLength = nOffset - nStart;
			// Puts the record length into the second byte of the bit field word. At most 21 is
			// written, so one byte holds it.
			vbBuffer[nStart+1] = (byte)nLength; // number of bytes in content

			return nLength;
		}


		internal void Decode(byte[] vbBuffer, int nStartOffset, int nEndOffset)
		{
			nStartOffset += 2; // skip bit field word

			// BLZ record data
			uint nValue = (((uint)vbBuffer[nStartOffset+0]) << 24) +
						  (((uint)vbBuffer[nStartOffset+1]) << 16) +
						  (((uint)vbBuffer[nStartOffset+2]) << 8) +
						  ((uint)vbBuffer[nStartOffset+3]);
			nStartOffset += 4;

			// D8 restores leading zeros lost in the numeric form, so 1234567 decodes as
			// "01234567".
			m_sBankCode = nValue.ToString("D8");
			m_nBankNameID = FinBanksFile.DecodeWord(vbBuffer, nStartOffset);
			nStartOffset += 2;

			m_nServerID = FinBanksFile.DecodeWord(vbBuffer, nStartOffset);
			nStartOffset += 2;

			// Whatever lies between the server ID and nEndOffset is the BIC. If nothing lies
			// there, m_sBIC keeps its previous value.
			if (nStartOffset < nEndOffset)
			{
				m_sBIC = Encoding.ASCII.GetString(vbBuffer, nStartOffset, nEndOffset - nStartOffset);
			}
		}
		#endregion

	}
}
