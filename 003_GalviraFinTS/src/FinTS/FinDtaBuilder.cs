/*
 * Builds DTAUS and DTAZV data in one fixed-width character buffer, appending whole records in the
 * order the formats need. DTAUS takes A, then one C per payment, then E. DTAZV takes Q, then T,
 * then Z. A and Q reset the inherited totals, each C or T adds to them, and E or Z writes them
 * out, so calling out of order yields wrong totals. The private helpers pad or cut every field to
 * its width. The static Generate methods run these sequences, and ToBytes turns the buffer into
 * ASCII bytes.
 */
namespace Galvira.FinTS
{
	using System;
    using System.IO;



	using System.Text;

	using Galvira.Swift;

	/// <summary>
	/// Erzeugt DTAUS- und DTAZV-Datensaetze.
	/// </summary>
	public class FinDtaBuilder : FinDtaBase
	{
		private const string        UNKNOWN = "UNBEKANNT";
        /// <summary>
        /// Holds every record appended so far; it only grows, and Size, ToString and ToBytes read
        /// it.
        /// </summary>
        private StringBuilder m_sbDta;
		/// <summary>
		/// Passed to FinConvert.ToDta for every alphanumeric field; the DTAUS generators set it to
		/// true and GenerateDTAZV sets it to false.
		/// </summary>
		private bool m_fWithUmlaut;


		public FinDtaBuilder(int nCapacity, int nHandbookVersion, bool fWithUmlaut) : base(nHandbookVersion)
		{
			if (nCapacity < 0)
				throw new ArgumentOutOfRangeException();

			m_sbDta = new StringBuilder(nCapacity);
			m_fWithUmlaut = fWithUmlaut;
		}

		public void AppendRecordA(FinAcct aOrderingCustAcct, DtausType nDtausType, DateTime tBuildDate, string sReferenceNo, DateTime tScheduleDate)
			{
			if (aOrderingCustAcct == null)
				throw new ArgumentNullException();
			// A null reference number is allowed and becomes ten zeros through _AppendNum.
			if (sReferenceNo != null && sReferenceNo.Length > 10)
				throw new ArgumentException("ReferenceNo");


			string sOrderingName = aOrderingCustAcct.HolderName;
			if (sOrderingName == null || sOrderingName == "")
				sOrderingName = UNKNOWN;

            string transactionMode = null;
			switch (nDtausType)
				{
				case DtausType.CustomerCredit:
					transactionMode = "GK"; 
                    break;

				case DtausType.CustomerDebit:
					transactionMode = "LK"; 
                    break;

				case DtausType.BankCredit:
					transactionMode = "GB"; 
                    break;

				case DtausType.BankDebit:
					transactionMode = "LB"; 
                    break;

				default:
					throw new ArgumentException("DtausType");
				}

			// The fields below add up to 5+2+8+8+27+6+4+10+10+15+8+24+1 = 128 characters, matching
			// the length in the leading literal.
			_AppendAlpha("0128A");
			_AppendAlpha(transactionMode);
			_AppendNum(aOrderingCustAcct.BankCode, 8);
			_AppendNum(null, 8);
			_AppendAlpha(sOrderingName, 27);
			_AppendDate(tBuildDate, DateFormat.DDMMYY);
			_AppendAlpha(null, 4);
			_AppendNum(aOrderingCustAcct.AcctNo, 10);
			_AppendNum(sReferenceNo, 10);
			_AppendAlpha(null, 15);

			// The execution date is written only when it lies after the build date. An equal or
			// earlier date leaves eight blanks.
			if (tScheduleDate > tBuildDate)
				{
				_AppendDate(tScheduleDate, DateFormat.DDMMYYYY);
				}
			else
				{
                _AppendAlpha(null, 8);
				}

			_AppendAlpha(null, 24);
			_AppendChar('1');

			// Starts fresh totals, so the following C records are counted for this file alone.
			ResetCount();
			}

		public void AppendRecordC(FinRemitt aRemitt, string sCustNumber)
			{
				if (aRemitt == null)
					throw new ArgumentNullException();
				if (sCustNumber != null && sCustNumber.Length > 13)
					throw new ArgumentException("CustNumber");

				// Parsing both numbers before anything is appended means a non-numeric value
				// throws while the buffer is still unchanged.
				long nPayeeAcctNo = Int64.Parse(aRemitt.PayeePayerAcct.AcctNo);
				long nPayeeBankCode = Int64.Parse(aRemitt.PayeePayerAcct.BankCode);
				decimal dVal = aRemitt.Amount.Value;
				// Amounts are in cents. The (int) cast below drops fractions, so 12.345 becomes
				// 1234.5 and then 1234. AddCount still receives the unrounded value.
				decimal dCents = dVal * 100;
				string sCurrency = aRemitt.Amount.Currency;

				string sOrderingName = aRemitt.OrderingCustAcct.HolderName;
				if (sOrderingName == null || sOrderingName == "")
					sOrderingName = UNKNOWN;

				string[] vPurpose = aRemitt.PaymtPurpose;
				int i = 0;
				// A null purpose array counts as zero lines.
				int c = vPurpose == null ? 0 : vPurpose.Length;
				int nPurposeLines = 0;
				// Each extension (second payee name or purpose line after the first) takes 29
				// characters: a two-character type code plus 27 text characters.
				if (aRemitt.PayeePayerName2 != null && aRemitt.PayeePayerName2 != "")
					{
					nPurposeLines++;
					}
				if (c > 1)
					{
					nPurposeLines += c - 1;
					}

				// The length field is 128 for the first part plus the 59 characters written
				// through the extension count, giving 187. A second payee name and three purpose
				// lines make 1 + 2 = 3 extensions, so 187 + 87 = 274.
				_AppendNum(187 + 29 * nPurposeLines, 4);
				_AppendChar('C');
				_AppendNum(aRemitt.OrderingCustAcct.BankCode, 8);
				_AppendNum(aRemitt.PayeePayerAcct.BankCode, 8);
				_AppendNum(aRemitt.PayeePayerAcct.AcctNo, 10);
				// The customer-number field is 13 digits either way. Without an explicit number it
				// is 0, then DtausCustNumber in 11 digits, then 0.
				if (sCustNumber != null)
					{
					_AppendNum(sCustNumber, 13);
					}
				else
					{
					_AppendChar('0');
					_AppendNum(aRemitt.DtausCustNumber, 11);
					_AppendChar('0');
					}
				_AppendNum(aRemitt.TextKey, 2);
				_AppendNum(aRemitt.TextKeyExt, 3);
				_AppendAlpha(null, 1);
				_AppendNum(null, 11);
				_AppendNum(aRemitt.OrderingCustAcct.BankCode, 8);
				_AppendNum(aRemitt.OrderingCustAcct.AcctNo, 10);
				_AppendNum((int)dCents, 11);
				_AppendAlpha(null, 3);
				_AppendAlpha(aRemitt.PayeePayerName1, 27);
				_AppendAlpha(null, 8);

				_AppendAlpha(sOrderingName, 27);

				// Only the first purpose line fits in the fixed part. Any further lines go into
				// "02" extensions below.
				if (i < c)
					{
					_AppendAlpha(vPurpose[i++], 27);
					}
				else
					{
					_AppendAlpha(null, 27);
					}

				_AppendChar('1');
				_AppendAlpha(null, 2);
				_AppendNum(nPurposeLines, 2);

				if (aRemitt.PayeePayerName2 != null && aRemitt.PayeePayerName2 != "")
					{
					_AppendAlpha("01");
					_AppendAlpha(aRemitt.PayeePayerName2, 27);
					}

				// An extension is never split across a 128-character block. When fewer than 29
				// characters remain in the current block, they are filled with blanks first. If
				// the block position is 117, for example, 11 blanks are added and the extension
				// starts the next block.
				while (i < c)
					{
					int nPad = 128 - (m_sbDta.Length & 127);
					if (nPad < 29)
						{
						_AppendAlpha(null, nPad);
						}
					_AppendAlpha("02");
					_AppendAlpha(vPurpose[i++], 27);
					}

				// Pads the record with blanks up to the next multiple of 128.
				_AppendAlpha(null, 128 - (m_sbDta.Length & 127));

				AddCount(dVal, nPayeeAcctNo, nPayeeBankCode);
				}

		/// <summary>
		/// Writes the closing DTAUS record from the totals gathered since the last record A, in 128
		/// characters.
		/// </summary>
		public void AppendRecordE()
			{
			_AppendAlpha("0128E");
			_AppendAlpha(null, 5);
			_AppendNum(TotalCount, 7);
			_AppendNum(null, 13);
			_AppendNum(AcctNoSum, 17);
			_AppendNum(BankCodeSum, 17);
			// The total becomes cents, so totals of 12.34 and 5.00 give 1734.
			_AppendNum((long)(TotalValue * 100), 13);
			_AppendAlpha(null, 51);
			}

		/// <summary>
		/// Builds the 256-character DTAZV header. The daily sequence number must be 0 to 99, and
		/// the name needs at least one line.
		/// </summary>
		public void AppendRecordQ(FinAcct aOrderingCustAcct, SwiftTextLines aOrderingCustName, DateTime tBuildDate, int nDailySeqNo, DateTime tScheduleDate)
			{
				if (aOrderingCustAcct == null || aOrderingCustName == null)
					throw new ArgumentNullException();
				if (nDailySeqNo < 0 || nDailySeqNo > 99)
					throw new ArgumentOutOfRangeException();
				if (aOrderingCustName.Count == 0 || aOrderingCustAcct.BankCode == null 
					|| aOrderingCustAcct.BankCode == ""
					|| aOrderingCustAcct.AcctNo == null
					|| aOrderingCustAcct.AcctNo == "")
					{
					throw new ArgumentException();
					}

				_AppendAlpha("0256Q");
				_AppendNum(aOrderingCustAcct.BankCode, 8);
				_AppendNum(aOrderingCustAcct.AcctNo, 10);
				_AppendAlpha(aOrderingCustName[0], 35);
				_AppendAlpha(aOrderingCustName[1], 35);
				_AppendAlpha(aOrderingCustName[2], 35);
				_AppendAlpha(aOrderingCustName[3], 35);
				_AppendDate(tBuildDate, DateFormat.YYMMDD);
				_AppendNum(nDailySeqNo, 2);
				_AppendDate(tScheduleDate, DateFormat.YYMMDD);
				_AppendAlpha("N");
				_AppendNum(null, 2);
				_AppendNum(null, 8);
				_AppendAlpha(null, 68);

				// Starts new totals for the T records that follow.
				ResetCount();
			}

		/// <summary>
		/// Builds one foreign-payment record, whose leading literal states 768 characters. The
		/// remittance must report IsValid.
		/// </summary>
		public void AppendRecordT(FinIntRemitt aRemitt, DateTime tScheduleDate)
			{
				if (aRemitt == null)
					throw new ArgumentNullException();
				if (!aRemitt.IsValid)
					throw new ArgumentException();

				bool fIsEUStdRemitt = aRemitt.IsValidEuStdRemitt;
				decimal dVal = aRemitt.Amount.Value;
				// DTAZV writes amounts in thousandths: 12.34 becomes 12340 and is written as 17
				// digits.
				long nSiEINheiten = (long)(dVal * 1000);

                _AppendAlpha("0768T");
                _AppendNum(aRemitt.OrderingCustAcct.BankCode, 8);

                // A missing account currency is written as EUR without width padding.
                if (aRemitt.OrderingCustAcct.Currency == null)
					{
					_AppendAlpha("EUR");
					}
				else
					{
					_AppendAlpha(aRemitt.OrderingCustAcct.Currency, 3);
					}

				_AppendNum(aRemitt.OrderingCustAcct.AcctNo, 10);
				_AppendDate(tScheduleDate, DateFormat.YYMMDD);

				if (aRemitt.CostBearerAcct != null)
					{
					_AppendNum(aRemitt.CostBearerAcct.BankCode, 8);
					_AppendAlpha(aRemitt.CostBearerAcct.Currency, 3);
					_AppendNum(aRemitt.CostBearerAcct.AcctNo, 10);
					}
				else
					{
					_AppendNum(null, 8);
					_AppendAlpha(null, 3);
					_AppendNum(null, 10);
					}

				// A BIC takes precedence. Without one, the bank code is written instead, in the
				// form shown below for an eight-digit German code.
				if (aRemitt.PayeeAcct.BIC != null)
					{
					_AppendAlpha(aRemitt.PayeeAcct.BIC, 11);
					}
				else
					{
					string sDeBankId = aRemitt.PayeeAcct.BankCode;
					// Deutsche BLZ wird als "///BLZ" erwartet.
					if (aRemitt.PayeeInstCountry == "DE" && sDeBankId != null && FinUtil.IsDigits(sDeBankId) && sDeBankId.Length == 8)
						sDeBankId = "///" + sDeBankId;

					_AppendAlpha(sDeBankId, 11);
					}

				// For an EU standard payment, the institute country and the 140-character
				// institute name block are left blank.
				if (fIsEUStdRemitt)
					{
					_AppendAlpha(null, 3);
					}
				else
					{
					_AppendAlpha(aRemitt.PayeeInstCountry, 3);
					}

				if (fIsEUStdRemitt)
					{
					_AppendAlpha(null, 140);
					}
				else
					{
					if (aRemitt.PayeeInstName.Count > 0)
						{
						_AppendAlpha(aRemitt.PayeeInstName[0], 35);
						_AppendAlpha(aRemitt.PayeeInstName[1], 35);
						_AppendAlpha(aRemitt.PayeeInstName[2], 35);
						_AppendAlpha(aRemitt.PayeeInstName[3], 35);
						}
					else
						{
						// With no institute name lines, UNBEKANNT fills the first line and the
						// remaining 105 characters stay blank.
						_AppendAlpha(UNKNOWN, 35);
						_AppendAlpha(null, 105);
						}
					}

				_AppendAlpha(aRemitt.PayeeCountry, 3);
				_AppendAlpha(aRemitt.PayeeName[0], 35);
				_AppendAlpha(aRemitt.PayeeName[1], 35);
				_AppendAlpha(aRemitt.PayeeName[2], 35);
				_AppendAlpha(aRemitt.PayeeName[3], 35);
				_AppendAlpha(null, 70);

				// The account field starts with a slash followed by the IBAN, or by the account
				// number when there is no IBAN.
				if (aRemitt.PayeeAcct.IBAN != null)
					{
					_AppendAlpha("/" + aRemitt.PayeeAcct.IBAN, 35);
					}
				else
					{
					_AppendAlpha("/" + aRemitt.PayeeAcct.AcctNo, 35);
					}

				_AppendAlpha(aRemitt.Amount.Currency);
				_AppendNum(nSiEINheiten, 17);
				_AppendAlpha(aRemitt.PaymtPurpose[0], 35);
				_AppendAlpha(aRemitt.PaymtPurpose[1], 35);
				_AppendAlpha(aRemitt.PaymtPurpose[2], 35);
				_AppendAlpha(aRemitt.PaymtPurpose[3], 35);

                string instrCodes = aRemitt.InstructionCodes;
                string instrCodesContLine = null;
                // A trailing "91" is moved into its own two-digit field. For "0491", the six-digit
                // field gets 000004 and the next field gets 91; otherwise that field is 00.
                if (instrCodes != null && instrCodes.EndsWith("91"))
                {
                    instrCodes = instrCodes.Substring(0, instrCodes.Length - 2);
                    instrCodesContLine = "91";
                }
				_AppendNum(instrCodes, 6);
                _AppendNum(instrCodesContLine, 2);
				_AppendAlpha(aRemitt.InstructionAdditionalInfo, 25);

				// OUR maps to 01 and BEN to 02. SHA and any other value map to 00.
				switch (aRemitt.CostBearer)
					{
					case FinIntRemittCostBearer.OUR: _AppendAlpha("01"); break;
					case FinIntRemittCostBearer.BEN: _AppendAlpha("02"); break;
					case FinIntRemittCostBearer.SHA: 
					default: _AppendAlpha("00"); break;
					}

				// Without an explicit payment type, an EU standard payment writes 13 and any other
				// payment writes 00.
				if (aRemitt.PaymtType == null)
					{
					_AppendAlpha(fIsEUStdRemitt ? "13" : "00");
					}
				else
					{
					_AppendNum(aRemitt.PaymtType, 2);
					}

				_AppendAlpha(null, 27);
				_AppendAlpha(aRemitt.NameAndPhoneForInquiries, 35);
				_AppendNum(null, 1);
				_AppendAlpha(null, 51);
				_AppendAlpha("00");

				// Only whole currency units are added to the total; the account and bank-code sums
				// stay zero for DTAZV.
				AddCount(Decimal.Floor(dVal), 0, 0);
			}

		/// <summary>
		/// Writes the 256-character closing DTAZV record from the totals since the last record Q,
		/// with the whole-unit amount first.
		/// </summary>
		public void AppendRecordZ()
			{
			_AppendAlpha("0256Z");
			_AppendNum((long)TotalValue, 15);
			_AppendNum(TotalCount, 15);
			_AppendAlpha(null, 221);
			}

		/// <summary>
		/// Wraps one remittance in a complete DTAUS file (A, C, E) dated today, sized for six
		/// 128-character blocks, with handbook version 2002.
		/// </summary>
		public static FinDtaBuilder GenerateDTAUS(FinRemitt aRemitt, DtausType nDtausType)
			{
			if (aRemitt == null)
				throw new ArgumentNullException();

			FinDtaBuilder oBuilder = new FinDtaBuilder(6 * 128, 2002, true);
			DateTime tToday = DateTime.Today;

			// A null scheduled date becomes today, which is not later than the build date, so
			// record A leaves the execution date blank.
			oBuilder.AppendRecordA(aRemitt.OrderingCustAcct, nDtausType, tToday, aRemitt.DtausReferenceNumber, 
				aRemitt.ScheduledDate.IsNull ? tToday : aRemitt.ScheduledDate.ToDateTime());

			oBuilder.AppendRecordC(aRemitt, null);

			oBuilder.AppendRecordE();

			return (oBuilder);
			}

		public static FinDtaBuilder GenerateDTAUS(FinRemitt[] vRemitts, DtausType nDtausType, DateTime tScheduleDate)
			{
				if (vRemitts == null)
					throw new ArgumentNullException();
				if (vRemitts.Length == 0)
					throw new ArgumentException();

				FinDtaBuilder oBuilder = new FinDtaBuilder(6 * 128, 2002, true);
				DateTime tToday = DateTime.Today;

				// Record A takes the ordering account and reference number of the first
				// remittance, and they apply to the whole file.
				FinRemitt aOneRemitt = vRemitts[0];

				oBuilder.AppendRecordA(aOneRemitt.OrderingCustAcct, nDtausType, tToday, 
					aOneRemitt.DtausReferenceNumber, tScheduleDate);

				foreach (FinRemitt aRemitt in vRemitts)
					{
					oBuilder.AppendRecordC(aRemitt, null);
					}

				oBuilder.AppendRecordE();

				return (oBuilder);
			}

		/// <summary>
		/// Builds the file through GenerateDTAUS and writes the ASCII bytes with File.Create, which
		/// replaces any existing file of that name.
		/// </summary>
		public static void WriteDTAUS(string sFileName, FinRemitt[] vRemitts, DtausType nDtausType, DateTime tScheduleDate)
		{
			if (sFileName == null)
				throw new ArgumentNullException();
			if (sFileName == "")
				throw new ArgumentException();

			FinDtaBuilder oBuilder = GenerateDTAUS(vRemitts, nDtausType, tScheduleDate);
			byte[] vDta = oBuilder.ToBytes();

			using (FileStream oStream = File.Create(sFileName))
				{
				oStream.Write(vDta, 0, vDta.Length);
				}
		
		}



		/// <summary>
		/// Wraps one foreign remittance in Q, T and Z records with daily sequence number 1 and
		/// today as both build and execution date.
		/// </summary>
		public static FinDtaBuilder GenerateDTAZV(FinIntRemitt aRemitt, int nHandbookVersion)
			{
			if (aRemitt == null)
				throw new ArgumentNullException();

			FinDtaBuilder oBuilder = new FinDtaBuilder(128 * 10, nHandbookVersion, false);
			DateTime tToday = DateTime.Today;

			oBuilder.AppendRecordQ(aRemitt.OrderingCustAcct, aRemitt.OrderingCustName, 
				tToday, 1, tToday);

			oBuilder.AppendRecordT(aRemitt, tToday);

			oBuilder.AppendRecordZ();

			return (oBuilder);
			}



		/// <summary>
		/// 
		/// Returns the length of the built data.
		/// 
		/// </summary>
		public int Size
		{
			get { return (m_sbDta.Length); }
		}

		/// <summary>
		/// 
		/// Returns the built data serialized to array of bytes
		/// using US-ASCII character encoding.
		/// 
		/// </summary>
		public byte[] ToBytes()
		{
			// Encoding.ASCII turns any character above 127 into a question mark.
			return (System.Text.Encoding.ASCII.GetBytes(m_sbDta.ToString()));
		}

		/// <summary>
		/// 
		/// Returns the built data as string.
		/// 
		/// </summary>
		public override string ToString()
		{
			return (m_sbDta.ToString());
		}

		
		private void _AppendChar(char ch)
		{
			m_sbDta.Append(ch);
		}

		/// <summary>
		/// Appends the converted text at its own length, without padding; null is refused here,
		/// unlike the fixed-width overload.
		/// </summary>
		private void _AppendAlpha(string sAlpha)
		{
			if (sAlpha == null)
				throw new ArgumentNullException();

			m_sbDta.Append(FinConvert.ToDta(sAlpha, m_fWithUmlaut));
		}

		/// <summary>
		/// Converts the text, then cuts it on the right or pads it with trailing blanks to exactly
		/// nWidth characters; null becomes all blanks.
		/// </summary>
		private void _AppendAlpha(string sAlpha, int nWidth)
		{
			if (nWidth <= 0)
				throw new ArgumentOutOfRangeException();

			if (sAlpha == null)
				sAlpha = "";

			sAlpha = FinConvert.ToDta(sAlpha, m_fWithUmlaut);

			if (sAlpha.Length >= nWidth)
				{
				m_sbDta.Append(sAlpha.Substring(0, nWidth));
				}
			else
				{
				m_sbDta.Append(sAlpha);
				m_sbDta.Append(' ', nWidth - sAlpha.Length);
				}
		}

		/// <summary>
		/// Keeps the rightmost nWidth characters of a longer string, so "12345678901" at width 10
		/// becomes "2345678901". Shorter strings get leading zeros, and null becomes all zeros.
		/// </summary>
		private void _AppendNum(string sNum, int nWidth)
		{
			if (nWidth <= 0)
				throw new ArgumentOutOfRangeException();

			if (sNum == null)
				sNum = "";

			if (sNum.Length >= nWidth)
				{
				m_sbDta.Append(sNum.Substring(sNum.Length - nWidth, nWidth));
				}
			else
				{
				m_sbDta.Append('0', nWidth - sNum.Length);
				m_sbDta.Append(sNum);
				}
		}

		/// <summary>
		/// Negative numbers are refused, so the text passed on holds digits only.
		/// </summary>
		private void _AppendNum(int nNum, int nWidth)
		{
			if (nNum < 0 || nWidth <= 0)
				throw new ArgumentOutOfRangeException();

			_AppendNum(nNum.ToString(), nWidth);
		}

		private void _AppendNum(long nNum, int nWidth)
		{
			if (nNum < 0 || nWidth <= 0)
				throw new ArgumentOutOfRangeException();

			_AppendNum(nNum.ToString(), nWidth);
		}

		/// <summary>
		/// Each digit is written as '0' plus its value. A year of 1987 splits into century 19 and
		/// year part 87, and day 5 of month 11 gives 0511 in the day-first forms.
		/// </summary>
		private void _AppendDate(DateTime tDate, DateFormat nFormat)
		{
			int nCenturyPart = tDate.Year / 100;
			int nYearPart = tDate.Year % 100;
			int nMonthPart = tDate.Month;
			int nDayPart = tDate.Day;


			switch (nFormat)
				{
				case DateFormat.YYMMDD:
				{
				m_sbDta.Append((char)((nYearPart / 10) + '0'));
				m_sbDta.Append((char)((nYearPart % 10) + '0'));
				m_sbDta.Append((char)((nMonthPart / 10) + '0'));
				m_sbDta.Append((char)((nMonthPart % 10) + '0'));
				m_sbDta.Append((char)((nDayPart / 10) + '0'));
				m_sbDta.Append((char)((nDayPart % 10) + '0'));
				return;
				}

				case DateFormat.DDMMYY:
				case DateFormat.DDMMYYYY:
				{
				m_sbDta.Append((char)((nDayPart / 10) + '0'));
				m_sbDta.Append((char)((nDayPart % 10) + '0'));
				m_sbDta.Append((char)((nMonthPart / 10) + '0'));
				m_sbDta.Append((char)((nMonthPart % 10) + '0'));

				if (nFormat == DateFormat.DDMMYYYY)
					{
					m_sbDta.Append((char)((nCenturyPart / 10) + '0'));
					m_sbDta.Append((char)((nCenturyPart % 10) + '0'));
					}

				m_sbDta.Append((char)((nYearPart / 10) + '0'));
				m_sbDta.Append((char)((nYearPart % 10) + '0'));
				return;
				}

				default: throw new ArgumentException();
				}
			}

	}
}
