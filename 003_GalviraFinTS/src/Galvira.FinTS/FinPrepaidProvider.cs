using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// A provider of prepaid cards that can be loaded with HKPPD, as listed in HIPPDS.
	/// </summary>
	public class FinPrepaidProvider
	{
		/// <summary>Number of the provider, sent in the load order.</summary>
		public int ProviderNum
		{
			get { return m_nProviderNum; }
			set { m_nProviderNum = value; }
		}

		/// <summary>Name of the provider.</summary>
		public string ProviderName
		{
			get { return m_sProviderName; }
			set { m_sProviderName = value; }
		}

		/// <summary>Name of the prepaid product.</summary>
		public string ProductName
		{
			get { return m_sProductName; }
			set { m_sProductName = value; }
		}

		/// <summary>True if any amount between the minimum and the maximum can be loaded.</summary>
		public bool ArbitraryAmountAllowed
		{
			get { return m_fArbitraryAmountAllowed; }
			set { m_fArbitraryAmountAllowed = value; }
		}

		/// <summary>Minimum amount to load.</summary>
		public int MinLoadAmount
		{
			get { return m_nMinLoadAmount; }
			set { m_nMinLoadAmount = value; }
		}

		/// <summary>Maximum amount to load.</summary>
		public int MaxLoadAmount
		{
			get { return m_nMaxLoadAmount; }
			set { m_nMaxLoadAmount = value; }
		}

		/// <summary>The fixed amounts that can be loaded, or null.</summary>
		public int[] FixedLoadAmounts
		{
			// The array itself is returned and stored, so callers share it with this object. Null
			// means no fixed amounts.
			get { return m_vnFixedLoadAmounts; }
			set { m_vnFixedLoadAmounts = value; }
		}

		/// <summary>
		/// Plain value holder: no setter checks its value, and MinLoadAmount is never compared with
		/// MaxLoadAmount.
		/// </summary>
		private int m_nProviderNum;
		private string m_sProviderName;
		private string m_sProductName;
		private bool m_fArbitraryAmountAllowed;
		private int m_nMinLoadAmount;
		private int m_nMaxLoadAmount;
		private int[] m_vnFixedLoadAmounts;
	}
}
