using System;
using System.Collections;
using System.Globalization;

namespace Galvira.Swift
{
	/// <summary>
	/// Reads account statements, SWIFT MT940 (booked transactions) or MT942 (interim, non-booked
	/// transactions), one after the other.
	/// </summary>
	public class SwiftStatementReader
	{
		private readonly SwiftReader m_aReader;
		private readonly int m_nMsgType;

		/// <summary>
		/// Constructs a reader of the statements a <see cref="SwiftReader"/> reads.
		/// </summary>
		/// <param name="aReader">The reader of the messages.</param>
		/// <param name="nMsgType">942 for MT942; 0 or 940 for MT940.</param>
		/// <exception cref="ArgumentOutOfRangeException">The message type is none of these.</exception>
		public SwiftStatementReader(SwiftReader aReader, int nMsgType)
		{
			if (aReader == null)
				throw new ArgumentNullException();
			if (nMsgType != 0 && nMsgType != 940 && nMsgType != 942)
				throw new ArgumentOutOfRangeException();
			m_aReader = aReader;
			m_nMsgType = (nMsgType == 942) ? 942 : 940;
		}

		/// <summary>
		/// Reads the next statement.
		/// </summary>
		/// <returns>The statement, or null after the last one.</returns>
		/// <exception cref="FormatException">A field is malformed, or the statement lacks its account
		/// (:25:), an MT940 its opening or closing balance (:60F:/:60M:, :62F:/:62M:), an MT942 its floor
		/// limit (:34F:).</exception>
		public SwiftStatement Read()
		{
			SwiftStatement aStmt = null;
			ArrayList vLines = new ArrayList();
			SwiftStatementLine aLine = null;
			string sCurrency = null;
			string sTag, sValue;
			while ((sTag = m_aReader.ReadField(out sValue)) != null && sTag != SwiftReader.EndOfMessage)
			{
				if (aStmt == null)
					aStmt = new SwiftStatement();
				switch (sTag)
				{
					case "25":
						string[] vsAcct = _SplitAcct(sValue);
						aStmt.m_sBankCode = vsAcct[0];
						aStmt.m_sAcctNo = vsAcct[1];
						break;
					case "60F":
					case "60M":
						aStmt.m_aOpeningBalance = _ParseBalance(sValue);
						sCurrency = aStmt.OpeningBalance.Currency;
						break;
					case "62F":
					case "62M":
						aStmt.m_aClosingBalance = _ParseBalance(sValue);
						break;
					case "34F":
						if (sValue.Length < 3)
							throw new FormatException();
						sCurrency = sValue.Substring(0, 3);
						break;
					case "61":
						aLine = new SwiftStatementLine(sValue, sCurrency);
						vLines.Add(aLine);
						break;
					case "86":
						if (aLine != null)
							aLine.SetDetails(sValue);
						break;
				}
				if (sTag != "61")
					aLine = null; // a later :86: informs about the statement, not a line
			}
			if (aStmt == null)
				return null;
			bool fComplete = (m_nMsgType == 940)
				? aStmt.OpeningBalance != null && aStmt.ClosingBalance != null
				: sCurrency != null;
			if (aStmt.m_sAcctNo == null || !fComplete)
				throw new FormatException();
			aStmt.m_vLines = (SwiftStatementLine[]) vLines.ToArray(typeof(SwiftStatementLine));
			return aStmt;
		}

		/// <summary>
		/// Splits an account "bank code/account number" (:25:, :97A::SAFE//); an account without
		/// bank code (an IBAN) gives a null bank code.
		/// </summary>
		internal static string[] _SplitAcct(string sAcct)
		{
			int nSlash = sAcct.IndexOf('/');
			if (nSlash < 0)
				return new string[] { null, sAcct.Trim() };
			return new string[] { sAcct.Substring(0, nSlash).Trim(), sAcct.Substring(nSlash + 1).Trim() };
		}

		/// <summary>
		/// Parses a balance "C|D yymmdd currency amount", e.g. "C261209EUR1234,56".
		/// </summary>
		private static SwiftBalance _ParseBalance(string sValue)
		{
			if (sValue.Length < 11 || (sValue[0] != 'C' && sValue[0] != 'D'))
				throw new FormatException();
			decimal dValue = SwiftAmt.Parse(sValue.Substring(10));
			return new SwiftBalance(sValue[0] == 'D' ? -dValue : dValue, sValue.Substring(7, 3),
				SwiftDate.Parse(sValue.Substring(1, 6), SwiftDateFormat.VD));
		}
	}

	/// <summary>
	/// One account statement (MT940) or interim report (MT942).
	/// </summary>
	public class SwiftStatement
	{
		internal string m_sBankCode;
		internal string m_sAcctNo;
		internal SwiftBalance m_aOpeningBalance;
		internal SwiftBalance m_aClosingBalance;
		internal SwiftStatementLine[] m_vLines;

		/// <summary>The bank code of the account (:25:), null when the account is given as an IBAN.</summary>
		public string BankCode { get { return m_sBankCode; } }
		/// <summary>The account number or IBAN (:25:).</summary>
		public string AcctNo { get { return m_sAcctNo; } }
		/// <summary>The opening balance (:60F:/:60M:); null in an MT942.</summary>
		public SwiftBalance OpeningBalance { get { return m_aOpeningBalance; } }
		/// <summary>The closing balance (:62F:/:62M:); null in an MT942.</summary>
		public SwiftBalance ClosingBalance { get { return m_aClosingBalance; } }
		/// <summary>The transactions (:61: with :86:) in their order.</summary>
		public SwiftStatementLine[] Lines { get { return m_vLines; } }
	}

	/// <summary>
	/// One transaction of a statement: its :61: field and :86: details.
	/// </summary>
	public class SwiftStatementLine
	{
		private SwiftDate m_tValueDate;
		private SwiftDate m_tEntryDate;
		private string m_sDebitCredit;
		private SwiftAmt m_tAmount;
		private string m_sPostingText;
		private string m_sPrimaNotaNo;
		private string[] m_vsPaymtPurpose;
		private string m_sPayeePayerBankCode;
		private string m_sPayeePayerAcctNo;
		private string m_sPayeePayerName1;
		private string m_sPayeePayerName2;

		/// <summary>
		/// Parses a :61: field: value date yymmdd, optional entry date mmdd, mark C, D, RC or RD,
		/// optional funds code, amount, then transaction type and references (not kept).
		/// </summary>
		internal SwiftStatementLine(string sValue, string sCurrency)
		{
			if (sValue.Length < 10)
				throw new FormatException();
			m_tValueDate = SwiftDate.Parse(sValue.Substring(0, 6), SwiftDateFormat.VD);
			int nPos = 6;
			m_tEntryDate = m_tValueDate;
			if (SwiftCharset.IsNumeric(sValue.Substring(6, 2)))
			{
				int nYear = m_tValueDate.ToDateTime().Year;
				int nMonth = int.Parse(sValue.Substring(6, 2), CultureInfo.InvariantCulture);
				int nDay = int.Parse(sValue.Substring(8, 2), CultureInfo.InvariantCulture);
				int nValueMonth = m_tValueDate.ToDateTime().Month;
				if (nMonth - nValueMonth > 6)
					nYear--; // booked in December for a value date in January
				else if (nValueMonth - nMonth > 6)
					nYear++;
				m_tEntryDate = SwiftDate._Make(nYear, nMonth, nDay);
				nPos = 10;
			}
			if (sValue.Length < nPos + 3)
				throw new FormatException();
			int nMark = sValue[nPos] == 'R' ? 2 : 1;
			m_sDebitCredit = sValue.Substring(nPos, nMark);
			if (m_sDebitCredit != "C" && m_sDebitCredit != "D" && m_sDebitCredit != "RC" && m_sDebitCredit != "RD")
				throw new FormatException();
			nPos += nMark;
			if (char.IsLetter(sValue[nPos]))
				nPos++; // funds code
			int nEnd = nPos;
			while (nEnd < sValue.Length && (char.IsDigit(sValue[nEnd]) || sValue[nEnd] == ','))
				nEnd++;
			m_tAmount = new SwiftAmt(sValue.Substring(nPos, nEnd - nPos), sCurrency);
		}

		/// <summary>
		/// Takes the :86: details: a 3-digit business transaction code, then subfields each led by
		/// a separator (usually "?") and 2 digits: 00 posting text, 10 prima nota, 20-29 and 60-63
		/// purpose, 30 bank code, 31 account, 32 and 33 name. Unstructured details become the purpose.
		/// </summary>
		internal void SetDetails(string sValue)
		{
			string s = sValue.Replace("\r\n", "");
			bool fCode = s.Length >= 3 && SwiftCharset.IsNumeric(s.Substring(0, 3));
			if (!fCode || s.Length < 4 || char.IsLetterOrDigit(s[3]))
			{
				m_vsPaymtPurpose = (fCode ? sValue.Substring(3) : sValue).Split(new string[] { "\r\n" }, StringSplitOptions.None);
				return;
			}
			ArrayList vsPurpose = new ArrayList();
			foreach (string sField in s.Substring(4).Split(s[3]))
			{
				if (sField.Length < 2 || !SwiftCharset.IsNumeric(sField.Substring(0, 2)))
					continue;
				int nCode = int.Parse(sField.Substring(0, 2), CultureInfo.InvariantCulture);
				string sText = sField.Substring(2);
				if ((nCode >= 20 && nCode <= 29) || (nCode >= 60 && nCode <= 63))
					vsPurpose.Add(sText);
				else if (nCode == 0)
					m_sPostingText = sText;
				else if (nCode == 10)
					m_sPrimaNotaNo = sText;
				else if (nCode == 30)
					m_sPayeePayerBankCode = sText;
				else if (nCode == 31)
					m_sPayeePayerAcctNo = sText;
				else if (nCode == 32)
					m_sPayeePayerName1 = sText;
				else if (nCode == 33)
					m_sPayeePayerName2 = sText;
			}
			if (vsPurpose.Count > 0)
				m_vsPaymtPurpose = (string[]) vsPurpose.ToArray(typeof(string));
		}

		/// <summary>The value date.</summary>
		public SwiftDate ValueDate { get { return m_tValueDate; } }
		/// <summary>The entry (booking) date; the value date when the statement gives none.</summary>
		public SwiftDate EntryDate { get { return m_tEntryDate; } }
		/// <summary>"C" credit, "D" debit, "RC" reversal of a credit, "RD" reversal of a debit.</summary>
		public string DebitCredit { get { return m_sDebitCredit; } }
		/// <summary>The amount, never negative (see <see cref="DebitCredit"/>), in the statement's currency.</summary>
		public SwiftAmt Amount { get { return m_tAmount; } }
		/// <summary>The posting text (?00); null when absent.</summary>
		public string PostingText { get { return m_sPostingText; } }
		/// <summary>The prima nota number (?10); null when absent.</summary>
		public string PrimaNotaNo { get { return m_sPrimaNotaNo; } }
		/// <summary>The purpose lines (?20-?29, ?60-?63); null when absent.</summary>
		public string[] PaymtPurpose { get { return m_vsPaymtPurpose; } }
		/// <summary>The payee's or payer's bank code or BIC (?30); null when absent.</summary>
		public string PayeePayerBankCode { get { return m_sPayeePayerBankCode; } }
		/// <summary>The payee's or payer's account number or IBAN (?31); null when absent.</summary>
		public string PayeePayerAcctNo { get { return m_sPayeePayerAcctNo; } }
		/// <summary>The payee's or payer's name (?32); null when absent.</summary>
		public string PayeePayerName1 { get { return m_sPayeePayerName1; } }
		/// <summary>The payee's or payer's name continued (?33); null when absent.</summary>
		public string PayeePayerName2 { get { return m_sPayeePayerName2; } }
	}
}
