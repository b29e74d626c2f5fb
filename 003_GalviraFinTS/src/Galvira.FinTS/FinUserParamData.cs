using System;
using System.Collections;
using System.IO;

namespace Galvira.FinTS
{
	// ======================================================================
	/// <summary>
	/// FinUserParamData (UPD) holds the user parameter data.
	/// </summary>
	public sealed class FinUserParamData : IEnumerable
	{
		// ------------------------------------------------------------------
		/// <summary>
		/// Constructor.
		/// </summary>
		public FinUserParamData()
		{
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Constructor using an explicit HIUPA segment.
		/// </summary>
		/// <param name="aHIUPA">The userparameterdata (UPD) part of the server response.</param>
		public FinUserParamData(FinSegment aHIUPA)
		{
			// Null gives an empty UPD; any other segment type is rejected.
			if (aHIUPA != null && aHIUPA.Type != "HIUPA")
				throw new ArgumentException();

			m_aHIUPA = aHIUPA;
		}
		FinSegment        m_aHIUPA;
		ArrayList         m_vAcctInfos = new ArrayList();
		ArrayList         m_vSepaInfos = new ArrayList();

		// ------------------------------------------------------------------
		public bool IsEmpty
		{
			get
			{
				// SEPA infos are not considered.
				return (m_aHIUPA == null && m_vAcctInfos.Count == 0);
			}
		}

		// ------------------------------------------------------------------
		public void Clear()
		{
			m_aHIUPA = null;
			m_vAcctInfos.Clear();
			m_vSepaInfos.Clear(); // SEPA
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The header (HIUPA) of the user parameter data.
		/// </summary>
		public FinSegment HIUPA
		{
			get
			{
				return m_aHIUPA;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The user ID of the bank's user parameter data. Each user of the bank may see other accounts.
		/// </summary>
		public string UserID
		{
			get
			{
				if (m_aHIUPA != null)
					return m_aHIUPA.GetStringElement(2, 1);

				return null;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The version of the user parameter data. The version changes when the parameter data changes.
		/// </summary>
		public int Version
		{
			get
			{
				if (m_aHIUPA != null)
					return m_aHIUPA.GetIntegerElement(3, 1);

				return 0;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The FinTS UPD usage:<br/>
		///  1 = MULTIPLE_USE<br/>
		///  2 = ONE_USE<br/>
		/// If unspecified by the bank, the usage can be calculated from several values of the account info structure=
		/// </summary>
		public int Usage
		{
			get
			{
				// Without HIUPA the usage is 1. A stored 0 is replaced by a derived value: 0 if
				// any account reports IsAnyAllowed, otherwise 1.
				int    nUsage = 1;
				if (m_aHIUPA != null)
					nUsage = m_aHIUPA.GetIntegerElement(4, 1);

				if (nUsage == 0)
				{
					nUsage = 1;
					foreach (FinAcctInfo aInfo in m_vAcctInfos)
					{
						if (aInfo.IsAnyAllowed())
						{
							nUsage = 0;
							break;
						}
					}
				}

				return nUsage;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The user name of the userparameterdata.
		/// </summary>
		public string UserName
		{
			get
			{
				// The user name exists only from HIUPA version 3, and the extension below only
				// from version 4.
				if (m_aHIUPA != null && m_aHIUPA.Version >= 3)
					return m_aHIUPA.GetStringElement(5, 1);

				return null;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Returns the extension of the HIUPA segment.
		/// </summary>
		public string Extension
		{
			get
			{
				if (m_aHIUPA != null && m_aHIUPA.Version >= 4)
					return m_aHIUPA.GetStringElement(6, 1);

				return null;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Searches the bank's accounts for a given number.
		/// </summary>
		/// <returns>The FinAcctInfo of the first matching acocunt, or null is no match was found.</returns>
		public FinAcctInfo FindAccount(string sAcctNo)
		{
			if (sAcctNo == null)
				throw new ArgumentNullException();

			foreach (FinAcctInfo aInfo in m_vAcctInfos)
			{
				// Account numbers are compared with FinUtil.CompareAcctNo, not plain string
				// equality. The first match wins regardless of bank code or currency.
				if (aInfo.AcctNo != null && (FinUtil.CompareAcctNo(sAcctNo, aInfo.AcctNo) == 0))
					return aInfo;
			}
			return null;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Searches the bank's user parameter data for the best matching account.
		/// </summary>
		/// <param name="sBankCode">The bank code to search for, or null for any.</param>
		/// <param name="sAcctNo">The account number to search for.</param>
		/// <param name="sCurrency">The account currency to search for, or null for any.</param>
		/// <param name="fPortfolio">True to search for a portfolio account.</param>
		/// <returns>The matching FinAcctInfo, or null if no match was found.</returns>
		public FinAcctInfo FindAccount(string sBankCode, string sAcctNo, string sCurrency, bool fPortfolio)
		{
			FinAcctInfo aInfo = null;

			if (fPortfolio)
			{
				aInfo = FindAccount(sBankCode, sAcctNo, null, FinAcctTypeClass.Portfolio);
			}
			else
			{
				aInfo = FindAccount(sBankCode, sAcctNo, sCurrency, FinAcctTypeClass.Giro);
			}
			
			return aInfo;
		}

		public FinAcctInfo FindAccount(string sBankCode, string sAcctNo, string sCurrency, FinAcctTypeClass nAcctTypeClass)
		{
			if (sAcctNo == null)
				throw new ArgumentNullException();

			// Entries without a bank code never match. A null bank code or currency matches any,
			// and portfolio classes ignore currency. The first match is kept unless a later
			// entry's type fits better.
			FinAcctInfo aLastMatch = null;
			foreach (FinAcctInfo aInfo in m_vAcctInfos)
			{
				if (aInfo.AcctNo != null && aInfo.BankCode != null
					&& 0 == FinUtil.CompareAcctNo(sAcctNo, aInfo.AcctNo))
				{
					if (sBankCode == null || (aInfo.BankCode == sBankCode))
					{
						switch (nAcctTypeClass)
						{
							case FinAcctTypeClass.Portfolio:
							case FinAcctTypeClass.FondsPortfolio: // special handling
								// no check of acct ccy in case of portfolio account
								break;

							default: // check currency of account
								if (sCurrency != null && aInfo.AcctCcy != sCurrency)
									continue;
								break;
						}

						if (aLastMatch == null)
							aLastMatch = aInfo; // first match with correct account type found
						// AcctType / 10 gives the type class, so AcctType 17 matches class value
						// 1. The last entry matching the class exactly wins over earlier ones.
						if ((int)nAcctTypeClass == aInfo.AcctType/10)
							
							aLastMatch = aInfo; // better type matching overrides previous match
					}
				}
			}
			return aLastMatch;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The number of bank accounts the user has access to.
		/// </summary>
		public int Count
		{
			get
			{
				return m_vAcctInfos.Count;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Returns the FinAcctInfo at the given index of the UPD.
		/// </summary>
		public FinAcctInfo this[int i]
		{
			get
			{
				if (i < 0 || i >= m_vAcctInfos.Count)
					throw new ArgumentOutOfRangeException();

				return (FinAcctInfo)m_vAcctInfos[i];
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Returns the enumerator for the account infos.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_vAcctInfos.GetEnumerator();
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The list of account infos.
		/// </summary>
		public IList AcctInfos
		{
			get
			{
				// This returns the live list. Changes affect this UPD and are not matched against
				// SEPA infos.
				return m_vAcctInfos;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The list of SEPA account infos.
		/// </summary>
		public IList SepaInfos
		{
			get
			{
				return m_vSepaInfos;
			}
		}

		// ------------------------------------------------------------------
		internal void Add(FinSegment aSegment)
		{
			switch (aSegment.Type)
			{
				// A later HIUPA replaces the earlier header.
				case "HIUPA":  m_aHIUPA = aSegment;  break;
				case "HIUPD":  {
								   FinAcctInfo   aAcctInfo = new FinAcctInfo(aSegment);
								   m_vAcctInfos.Add(aAcctInfo);
								   // The new account is matched against the SEPA infos read so
								   // far. A later HISPA re-matches all accounts, so the order of
								   // segments does not matter.
								   _AugmentSepaInfo(aAcctInfo);
							   }
							   break;
				case "HISPA": // SEPA
							   FinSepaAcctInfoResp aSepaInfo = new FinSepaAcctInfoResp(aSegment);
							   m_vSepaInfos.Add(aSepaInfo);
							   _AugmentSepaInfo();
							   break;
				// Any other segment type stops Read with an ArgumentException.
				default:       throw new ArgumentException();
			}
		}

		// internal use by FinBankingFunction. Stores SEPA info in account infos.
		internal void SetSepaAcctInfos(FinSepaAcctInfoResp[] vSepaInfos) // SEPA
		{
			// This replaces all SEPA infos. Accounts with no new match keep the SEPA values set
			// earlier, and a null array throws from AddRange.
			m_vSepaInfos.Clear();
			m_vSepaInfos.AddRange(vSepaInfos);
			_AugmentSepaInfo();
		}

		// ------------------------------------------------------------------
		private void _AugmentSepaInfo() // SEPA
		{
			foreach (FinAcctInfo aAcctInfo in m_vAcctInfos)
				_AugmentSepaInfo(aAcctInfo);
		}

		// ------------------------------------------------------------------
		private void _AugmentSepaInfo(FinAcctInfo aAcctInfo) // SEPA
		{
			// Accounts without a number or country code receive no SEPA data.
			if (aAcctInfo.Acct == null || aAcctInfo.AcctNo == null || aAcctInfo.CountryCode == null)
				return;

			foreach (FinSepaAcctInfoResp aSepaInfo in m_vSepaInfos)
			{
				FinAcct 	aSepaAcct = aSepaInfo.FindSepaAcctInfo(aAcctInfo.AcctNo, 
					aAcctInfo.SubAcctCharacteristic, aAcctInfo.CountryCode, aAcctInfo.BankCode);
				if (aSepaAcct != null)
				{
					// The FromUPD flag is lifted while the SEPA fields are set, then restored to
					// its previous value.
					bool  fPrevFromUPD = aAcctInfo.Acct.SetFromUPD(false);
					aAcctInfo.Acct.SepaAcct = aSepaAcct.SepaAcct;
					aAcctInfo.Acct.IBAN = aSepaAcct.IBAN;
					aAcctInfo.Acct.BIC = aSepaAcct.BIC;
					aAcctInfo.Acct.SetFromUPD(fPrevFromUPD);
					// The first SEPA info with a matching account wins.
					break;
				}
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Writes the UPD data to a stream.
		/// </summary>
		/// <param name="aStream">The stream to write to.</param>
		public void Write(Stream aStream)
		{
			if (aStream == null)
				throw new ArgumentNullException();

			// This writes the header, then accounts, then SEPA infos. Read accepts this order
			// because Add re-matches on every HISPA.
			if (m_aHIUPA != null)
				m_aHIUPA.Write(aStream);

			foreach (FinAcctInfo aAcctInfo in m_vAcctInfos)
				aAcctInfo.HIUPD.Write(aStream);

			foreach (FinSepaAcctInfoResp aSepaInfo in m_vSepaInfos) // SEPA
				aSepaInfo.HISPA.Write(aStream);
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Reads the UPD data from a stream.
		/// </summary>
		public static FinUserParamData Read(Stream aStream)
		{
			if (aStream == null)
				throw new ArgumentNullException();

			FinUserParamData    aUPD = new FinUserParamData();

			for (;;)
			{
				FinSegment aSegment = FinSegment.Read(aStream, int.MaxValue, true);
				// A null segment marks the end of the stream.
				if (aSegment == null)	// eof?
					break;				// loop done

				aUPD.Add(aSegment);
			}
			return aUPD;
		}
	}
}
