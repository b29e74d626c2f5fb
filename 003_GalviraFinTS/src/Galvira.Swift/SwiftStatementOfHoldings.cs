using System;
using System.Collections;

namespace Galvira.Swift
{
	/// <summary>
	/// A statement of holdings of a securities account (SWIFT MT535, or MT571 of older FinTS versions).
	/// </summary>
	public class SwiftStatementOfHoldings
	{
		private string m_sBankCode;
		private string m_sAcctNo;
		private SwiftDate m_tStatementDate;
		private SwiftAmt m_tTotalValue;
		private SwiftHolding[] m_vPositions;

		/// <summary>The bank code of the securities account (:97A::SAFE//); null when not given.</summary>
		public string BankCode { get { return m_sBankCode; } }
		/// <summary>The number of the securities account (:97A::SAFE//); null when not given.</summary>
		public string AcctNo { get { return m_sAcctNo; } }
		/// <summary>The date of the statement (:98A::STAT// or :98C::STAT//); null when not given.</summary>
		public SwiftDate StatementDate { get { return m_tStatementDate; } }
		/// <summary>The total value of the holdings (:19A::HOLP//); null when not given.</summary>
		public SwiftAmt TotalValue { get { return m_tTotalValue; } }
		/// <summary>The positions, one per security, in their order.</summary>
		public SwiftHolding[] Positions { get { return m_vPositions; } }

		/// <summary>
		/// Reads all messages the reader holds into one statement; their positions follow one another.
		/// </summary>
		/// <param name="nMsgType">535 or 571.</param>
		/// <param name="aReader">The reader of the messages.</param>
		/// <returns>The statement, or null when the reader holds no message.</returns>
		/// <exception cref="ArgumentOutOfRangeException">The message type is neither 535 nor 571.</exception>
		/// <exception cref="FormatException">A field is malformed.</exception>
		public static SwiftStatementOfHoldings Read(int nMsgType, SwiftReader aReader)
		{
			if (aReader == null)
				throw new ArgumentNullException();
			if (nMsgType != 535 && nMsgType != 571)
				throw new ArgumentOutOfRangeException();
			SwiftStatementOfHoldings aStmt = null;
			ArrayList vPositions = new ArrayList();
			SwiftHolding aPos = null;
			string sTag, sValue;
			while ((sTag = aReader.ReadField(out sValue)) != null)
			{
				if (sTag == SwiftReader.EndOfMessage)
				{
					aPos = null;
					continue;
				}
				if (aStmt == null)
					aStmt = new SwiftStatementOfHoldings();
				string sQualifier = _Qualifier(sValue);
				string sData = (sQualifier == null) ? sValue : sValue.Substring(sQualifier.Length + 3);
				switch (sTag)
				{
					case "97A":
						if (sQualifier == "SAFE" && aStmt.m_sAcctNo == null)
						{
							string[] vsAcct = SwiftStatementReader._SplitAcct(sData);
							aStmt.m_sBankCode = vsAcct[0];
							aStmt.m_sAcctNo = vsAcct[1];
						}
						break;
					case "98A":
					case "98C":
						if (sQualifier == "STAT" && aStmt.m_tStatementDate.IsNull)
						{
							if (sData.Length < 8)
								throw new FormatException();
							aStmt.m_tStatementDate = SwiftDate.Parse(sData.Substring(0, 8), SwiftDateFormat.Yyyymmdd);
						}
						break;
					case "16S":
						if (sValue == "FIN")
							aPos = null;
						break;
					case "35B":
						aPos = new SwiftHolding(sValue);
						vPositions.Add(aPos);
						break;
					case "93B":
						if (aPos != null && sQualifier == "AGGR")
						{
							// UNIT/100, or FAMT/5000, (face amount); N before the number for a short position
							string sQty = sData.Substring(sData.IndexOf('/') + 1);
							bool fShort = sQty.StartsWith("N");
							decimal dQty = SwiftAmt.Parse(fShort ? sQty.Substring(1) : sQty);
							aPos.m_dQuantity = fShort ? -dQty : dQty;
						}
						break;
					case "90A":
					case "90B":
						if (aPos != null)
						{
							// 90B: MRKT//ACTU/EUR15,23; 90A: MRKT//PRCT/101,5 (percent)
							string sPrice = sData.Substring(sData.IndexOf('/') + 1);
							aPos.m_tPrice = (sTag == "90B")
								? new SwiftAmt(sPrice.Substring(3), sPrice.Substring(0, 3))
								: new SwiftAmt(sPrice, "PCT");
						}
						break;
					case "19A":
						if (sQualifier == "HOLD" && aPos != null)
							aPos.m_tValue = _ParseValue(sData);
						else if (sQualifier == "HOLP")
							aStmt.m_tTotalValue = _ParseValue(sData);
						break;
				}
			}
			if (aStmt != null)
				aStmt.m_vPositions = (SwiftHolding[]) vPositions.ToArray(typeof(SwiftHolding));
			return aStmt;
		}

		/// <summary>
		/// Returns the qualifier of a generic field ":QUAL//data", or null.
		/// </summary>
		private static string _Qualifier(string sValue)
		{
			int nEnd = sValue.IndexOf("//");
			return (sValue.StartsWith(":") && nEnd > 1) ? sValue.Substring(1, nEnd - 1) : null;
		}

		/// <summary>
		/// Parses an amount "[N]EUR1234,56"; N marks a negative amount.
		/// </summary>
		private static SwiftAmt _ParseValue(string sData)
		{
			bool fNegative = sData.StartsWith("N");
			string s = fNegative ? sData.Substring(1) : sData;
			if (s.Length < 4)
				throw new FormatException();
			decimal dValue = SwiftAmt.Parse(s.Substring(3));
			return new SwiftAmt(fNegative ? -dValue : dValue, s.Substring(0, 3));
		}
	}

	/// <summary>
	/// One position of a statement of holdings: a security with its quantity, price and value.
	/// </summary>
	public class SwiftHolding
	{
		/// <summary>
		/// Takes the identification of a security (:35B:): "ISIN " and the ISIN on the first line,
		/// further lines (a national code after "/DE/", then the name).
		/// </summary>
		internal SwiftHolding(string sValue)
		{
			string[] vsLines = sValue.Split(new string[] { "\r\n" }, StringSplitOptions.None);
			int nLine = 0;
			if (vsLines[0].StartsWith("ISIN "))
			{
				m_sISIN = vsLines[0].Substring(5).Trim();
				nLine = 1;
			}
			if (nLine < vsLines.Length && vsLines[nLine].StartsWith("/"))
				nLine++;
			string sName = "";
			for (; nLine < vsLines.Length; nLine++)
				sName += (sName.Length > 0 ? " " : "") + vsLines[nLine].Trim();
			m_sName = sName;
		}

		private string m_sISIN;
		private string m_sName;
		internal decimal m_dQuantity;
		internal SwiftAmt m_tPrice;
		internal SwiftAmt m_tValue;

		/// <summary>The ISIN; null when the security is identified otherwise.</summary>
		public string ISIN { get { return m_sISIN; } }
		/// <summary>The name of the security.</summary>
		public string Name { get { return m_sName; } }
		/// <summary>The quantity held (:93B::AGGR//), units or face amount; negative for a short position.</summary>
		public decimal Quantity { get { return m_dQuantity; } }
		/// <summary>The price (:90B: with its currency, :90A: in percent with the currency "PCT"); null when not given.</summary>
		public SwiftAmt Price { get { return m_tPrice; } }
		/// <summary>The value of the position (:19A::HOLD//); null when not given.</summary>
		public SwiftAmt Value { get { return m_tValue; } }
	}
}
