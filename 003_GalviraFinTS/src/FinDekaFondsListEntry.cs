/*
 * Holds one fund position read from a DIFDA segment; all values are read once in the constructor,
 * and the properties only expose them.
 */
namespace Galvira.FinTS
{
	using Galvira.Swift;
	using Galvira.Sepa;

	/// <summary>
	/// Einzelner eintrag in einer DEKA Fondsliste
	/// </summary>
	public class FinDekaFondsListEntry
	{
		private string m_sFondSecurityID;
		private string m_sFondSecurityName;
		private string m_sPortfolioKey;
		private decimal m_dShares;
		private SwiftAmt m_tTotalValue;
		private SwiftAmt m_tRedemptionPrice;
		
		/// <summary>
		/// Reads elements 1, 2, 4, 5, 8 and 9 of data element group nDEG; elements 3, 6 and 7 are
		/// skipped.
		/// </summary>
		internal FinDekaFondsListEntry(FinSegment aDIFDA, int nDEG)
		{
			m_sPortfolioKey = aDIFDA.GetStringElement(nDEG, 1);
			m_sFondSecurityID = aDIFDA.GetStringElement(nDEG, 2);
			m_dShares = aDIFDA.GetDecimalElement(nDEG, 4);
			m_tTotalValue = aDIFDA.GetAmount(nDEG, 5);
			m_sFondSecurityName = aDIFDA.GetStringElement(nDEG, 8);
			m_tRedemptionPrice = aDIFDA.GetAmount(nDEG, 9);
		}

		public string FondSecurityID { get { return m_sFondSecurityID; } }
		public string FondSecurityName { get { return m_sFondSecurityName; } }
		public string PortfolioKey { get { return m_sPortfolioKey; } }
		public decimal Shares { get { return m_dShares;	} }
		public SwiftAmt TotalValue { get { return m_tTotalValue; } }
		public SwiftAmt RedemptionPrice { get { return m_tRedemptionPrice; } }
	}
}
