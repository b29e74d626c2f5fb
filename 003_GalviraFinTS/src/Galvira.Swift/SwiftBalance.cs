namespace Galvira.Swift
{
	/// <summary>
	/// An account balance: signed value (negative for debit), currency, date and optional time.
	/// </summary>
	public class SwiftBalance
	{
		private readonly decimal m_dValue;
		private readonly string m_sCurrency;
		private readonly SwiftDate m_tDate;
		private SwiftTime m_tTime;

		/// <summary>
		/// Constructs a balance.
		/// </summary>
		/// <param name="dValue">The value, negative for a debit balance.</param>
		/// <param name="sCurrency">The currency code.</param>
		/// <param name="tDate">The date of the balance.</param>
		public SwiftBalance(decimal dValue, string sCurrency, SwiftDate tDate)
		{
			m_dValue = dValue;
			m_sCurrency = sCurrency;
			m_tDate = tDate;
		}

		/// <summary>
		/// The value, negative for a debit balance.
		/// </summary>
		public decimal Value
		{
			get { return m_dValue; }
		}

		/// <summary>
		/// The currency code.
		/// </summary>
		public string Currency
		{
			get { return m_sCurrency; }
		}

		/// <summary>
		/// The date of the balance.
		/// </summary>
		public SwiftDate Date
		{
			get { return m_tDate; }
		}

		/// <summary>
		/// The time of the balance; null when unknown.
		/// </summary>
		public SwiftTime Time
		{
			get { return m_tTime; }
			set { m_tTime = value; }
		}
	}
}
