using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// The SEPA account information of a HISPA segment: one account
	/// (SEPA flag, IBAN, BIC, account number, sub-account, country, bank code)
	/// in each data element group after the header.
	/// </summary>
	public class FinSepaAcctInfoResp
	{
		/// <summary>
		/// Wraps a HISPA segment.
		/// </summary>
		public FinSepaAcctInfoResp(FinSegment aHISPA)
		{
			if (aHISPA == null)
				throw new ArgumentNullException();

			m_aHISPA = aHISPA;
		}

		/// <summary>
		/// The HISPA segment.
		/// </summary>
		public FinSegment HISPA
		{
			get { return m_aHISPA; }
		}

		/// <summary>
		/// Finds the SEPA data of a national account.
		/// </summary>
		/// <returns>The account with its SEPA flag, IBAN and BIC, or null if not listed.</returns>
		public FinAcct FindSepaAcctInfo(string sAcctNo, string sSubAcctCharacteristic, string sCountryCode, string sBankCode)
		{
			int nMaxDEG = m_aHISPA.MaxDEG;
			for (int nDEG = 2; nDEG <= nMaxDEG; nDEG++)
			{
				string sSepaAcctNo = m_aHISPA.GetStringElement(nDEG, 4);
				if (sSepaAcctNo == null || FinUtil.CompareAcctNo(sAcctNo, sSepaAcctNo) != 0)
					continue;
				if (sSubAcctCharacteristic != null && m_aHISPA.GetStringElement(nDEG, 5) != null
					&& sSubAcctCharacteristic != m_aHISPA.GetStringElement(nDEG, 5))
					continue;
				if (sCountryCode != m_aHISPA.GetStringElement(nDEG, 6)
					|| sBankCode != m_aHISPA.GetStringElement(nDEG, 7))
					continue;

				FinAcct aAcct = new FinAcct(sSepaAcctNo, sCountryCode, sBankCode);
				aAcct.SubAcctCharacteristic = m_aHISPA.GetStringElement(nDEG, 5);
				aAcct.SepaAcct = m_aHISPA.GetBoolElement(nDEG, 1);
				aAcct.IBAN = m_aHISPA.GetStringElement(nDEG, 2);
				aAcct.BIC = m_aHISPA.GetStringElement(nDEG, 3);
				return aAcct;
			}
			return null;
		}

		private FinSegment m_aHISPA;
	}
}
