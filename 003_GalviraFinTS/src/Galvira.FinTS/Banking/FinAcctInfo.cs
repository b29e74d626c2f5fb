/*
 * Wraps one HIUPD segment of version 3 to 6 and exposes the account it describes. Each value is
 * read from an element position that shifts with the segment version. The constructor extracts the
 * account and fills in its currency, holder name and IBAN from the segment, then marks it as
 * coming from UPD. Most properties then read from that account object. The remaining properties
 * and the permission checks read the segment directly, and AcctType falls back to a heuristic
 * guess when the segment gives no type.
 */
using System;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/*========================================================================
	 * PUBLIC CLASS FinAcctInfo
	 *========================================================================
	 * Represents the information returned about a single account by the
	 * HKUPD business transaction.
	 *========================================================================
	 */
	public class FinAcctInfo
	{
		public FinAcctInfo(FinSegment aHIUPD)
		{
			if (aHIUPD == null)
				throw new ArgumentNullException();

			// Positions used below depend on this range: version 5 adds a type element at 4 and
			// version 6 adds one more at 3. For example the currency sits at 6, 5 or 4 for
			// versions 6, 5 and 3-4.
			if (aHIUPD.Type != "HIUPD" ||
				aHIUPD.Version < 3 || aHIUPD.Version > 6)
				throw new ArgumentOutOfRangeException();

			m_aHIUPD = aHIUPD;
			m_nVersion = aHIUPD.Version;
			// Must be assigned before the helper calls below, because _GetAcctIBAN reads bank
			// code, account number and country code from it. When no account is found the helpers
			// are skipped, and every account-based property returns null.
			m_aAcct = m_aHIUPD.GetAccount(2, (m_nVersion >= 4));

			if (m_aAcct != null)
				{
				m_aAcct.Currency = _GetAcctCcy();
				m_aAcct.HolderName = _GetAcctHolderName();
				m_aAcct.IBAN = _GetAcctIBAN();
				m_aAcct.SetFromUPD(true);
				}
		}


		/*-----------------------------------------------------------------------
		 * HIUPD
		 * Acct
		 * AcctNo
		 * SubAcctCharacteristic
		 * BankCode
		 * CountryCode
		 * IBAN
		 * BIC
		 *-----------------------------------------------------------------------
		 * Account information properties
		 *-----------------------------------------------------------------------
		 */
		public FinSegment HIUPD { get { return m_aHIUPD; } }
		public FinAcct Acct { get { return m_aAcct; } }
		public string AcctNo { get { return (m_aAcct != null) ? m_aAcct.AcctNo : null; } }
		public string SubAcctCharacteristic { get { return (m_aAcct != null) ? m_aAcct.SubAcctCharacteristic : null; } }
		public string BankCode { get { return (m_aAcct != null) ? m_aAcct.BankCode : null; } }
		public string CountryCode { get { return (m_aAcct != null) ? m_aAcct.CountryCode : null; } }
		public string IBAN { get { return (m_aAcct != null) ? m_aAcct.IBAN : null; } }
		public string BIC { get { return (m_aAcct != null) ? m_aAcct.BIC : null; } }

		public string CustID
			{
			get 
				{
				if (m_nVersion >= 6)
					return m_aHIUPD.GetStringElement(4, 1);
				return  m_aHIUPD.GetStringElement(3, 1);
				}
			}

		public int AcctType
			{
			get
				{
				int nType = 0;

				// Versions 3 and 4 carry no type element, so for them the value always comes from
				// _GuessAcctType; for 5 and 6 the guess is used whenever the element yields 0.
				if (m_nVersion >= 6)
					nType = m_aHIUPD.GetIntegerElement(5, 1);
				else if (m_nVersion == 5)
					nType = m_aHIUPD.GetIntegerElement(4, 1);

				if (nType == 0)
				    nType = _GuessAcctType();

				return nType;
				}
			}

		public string AcctCcy { get { return (m_aAcct != null) ? m_aAcct.Currency : null; } }
		public string AcctHolderName { get { return (m_aAcct != null) ? m_aAcct.HolderName : null; } }

		public string AcctName
			{
			get 
				{
				if (m_nVersion >= 6)
					return m_aHIUPD.GetStringElement(9, 1);
				else if (m_nVersion == 5)
					return m_aHIUPD.GetStringElement(8, 1);
				else
					return m_aHIUPD.GetStringElement(7, 1);
				}
			}


		/*-----------------------------------------------------------------------
		 * IsAllowed
		 *-----------------------------------------------------------------------
		 * Tests whether this account allows the methods coded for the given
		 * Segment type.
		 *-----------------------------------------------------------------------
		 */
		public bool IsAllowed(string sSegmentType)
		{
			// Scans consecutive elements from the first allowed-transaction position until a
			// missing one ends the list. For a version 5 segment listing HKKAZ and HKSAK at 10 and
			// 11, asking for HKSAK matches on the second pass, while an unlisted type stops at 12
			// with false.
			int nPos = _GetFirstBusinessTransAllowedDEG();
			for (;;)
				{
				string sType = m_aHIUPD.GetStringElement(nPos, 1);
				if (sType == null)
					return false;

				if (sType == sSegmentType)
					return true;

				++nPos;
				}
		}


		/*-----------------------------------------------------------------------
		 * IsAnyAllowed
		 *-----------------------------------------------------------------------
		 * Tests whether this account allows any online banking method at all.
		 *-----------------------------------------------------------------------
		 */
		internal bool IsAnyAllowed()
		{
			int nPos = _GetFirstBusinessTransAllowedDEG();
			// Only the first list position is checked; an entry there means the list is non-empty.
			string sType = m_aHIUPD.GetStringElement(nPos, 1);

			return (sType != null);
		}


		private int _GetFirstBusinessTransAllowedDEG()
		{
			int nFirst;

			if (m_nVersion >= 6)
				nFirst = 11;
			else if (m_nVersion == 5)
				nFirst = 10;
			else
				nFirst = 9;

			return nFirst;
		}


		private string _GetAcctCcy()
		{
			if (m_nVersion >= 6)
				return m_aHIUPD.GetStringElement(6, 1);
			else if (m_nVersion == 5)
				return m_aHIUPD.GetStringElement(5, 1);
			else
				return m_aHIUPD.GetStringElement(4, 1);
		}


		private string _GetAcctIBAN()
		{
			string sIBAN = null;

			// Only version 6 carries an explicit IBAN; older versions, or a version 6 segment
			// without one, fall back to deriving it.
			if (m_nVersion >= 6)
				sIBAN = m_aHIUPD.GetStringElement(3, 1);

			if (sIBAN == null)
				{
				string sBankCode = m_aAcct.BankCode;
				string sAcctNo = m_aAcct.AcctNo;

				// Derivation needs country code 280, an 8-character bank code and an account
				// number of at most 10 characters. The number is left-padded with zeros to 10, so
				// 1234567 becomes 0001234567; otherwise the IBAN stays null.
				if (sAcctNo != null && sAcctNo.Length <= 10 &&
					sBankCode != null && sBankCode.Length == 8 && 
					m_aAcct.CountryCode == "280")
					{
					// German account can be converted to IBAN.
					SwiftIBAN aIBAN = new SwiftIBAN("DE", sBankCode, sAcctNo.PadLeft(10, '0'));
					sIBAN = aIBAN.IBAN;
					}
				}

			return sIBAN;
		}


		private string _GetAcctHolderName()
		{
			string sLine1, sLine2;

			if (m_nVersion >= 6)
				{
				sLine1 = m_aHIUPD.GetStringElement(7, 1);
				sLine2 = m_aHIUPD.GetStringElement(8, 1);
				}
			else if (m_nVersion == 5)
				{
				sLine1 = m_aHIUPD.GetStringElement(6, 1);
				sLine2 = m_aHIUPD.GetStringElement(7, 1);
				}
			else
				{
				sLine1 = m_aHIUPD.GetStringElement(5, 1);
				sLine2 = m_aHIUPD.GetStringElement(6, 1);
				}

			// The two lines are joined without a separator. If only the second line is present,
			// concatenating with null yields just that line, and if both are missing the result is
			// null.
			return (sLine2 == null) ? sLine1 : sLine1 + sLine2;
		}


		private int _GuessAcctType()
		{
			if (m_aAcct == null)
				return 0;

			string sType = m_aAcct.SubAcctCharacteristic;

			if (AcctCcy == null)
                return 30; // Assume cash account

            // Checks run from most to least specific: known sub-account codes, then sub-account
            // names, then an account named depot in any letter case, then the allowed
            // transactions, then the account number length, defaulting to 1.
            switch (sType)
                {
                case "EUR100":
                    return 1;
                case "EUR200":
                    return 10;
                case "EUR310":
                    return 20;
                case "EUR400":
                    return 30;
                case "EUR7XX":
                    return 50;
                }

            switch (sType)
                {
                case "Tagesgeldkonto":
                    return 1;
                case "Depot":
                    return 30;
                case "Anlagekonten":
                    return 20;
                }

            if (string.Compare(AcctName, "depot", true) == 0)
                return 30;

			// When HKKAZ is allowed, the three transaction-based checks below are all skipped. An
			// account allowing both HKWPD and HKKAZ therefore falls through to the length test,
			// and to 1 if its number has at most 10 characters.
			bool fCover = IsAllowed("HKKAZ");

			if (IsAllowed("HKWPD") && !fCover)
				return 30;  // Depot / Wertpapiere
			
			if (IsAllowed("DKFDA") && !fCover)
				return 60;  // Direktbanking-Finanzierungen

			if (IsAllowed("HKFGB") && !fCover)
				return 20;  // Termineinlagen
			
			if (m_aAcct.AcctNo != null && m_aAcct.AcctNo.Length > 10)
				return 50;  // Gold, Edelmetalle

			return 1; // Giro
		}


		/// <summary>
		/// Set once in the constructor; m_aAcct is null when the segment yielded no account.
		/// </summary>
		private readonly FinSegment m_aHIUPD;
		private readonly int m_nVersion;
		private readonly FinAcct m_aAcct;
	}
}
