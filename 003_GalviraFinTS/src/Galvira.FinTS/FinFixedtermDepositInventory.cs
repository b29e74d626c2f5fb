using System;


namespace Galvira.FinTS
{
	/// <summary>
	/// Order that queries the inventory of fixed-term deposits and gives access to
	/// the returned response segments.
	/// </summary>
	public class FinFixedtermDepositInventory : FinOrder
	{
		/// <summary>
		/// Null until OnExecuteComplete has run, so FixedtermDeposits returns null before the order
		/// completes.
		/// </summary>
		private FinFixedtermDepositInventoryResp[] m_vFixedtermDeposits;

		internal FinFixedtermDepositInventory(FinSegment aOrderSegment) : base(aOrderSegment)
		{
		}

		/// <summary>
		/// Fixed-term deposits returned by the bank.
		/// </summary>
		public FinFixedtermDepositInventoryResp[] FixedtermDeposits
		{
			// Returns the array itself, so callers can replace its elements.
			get { return m_vFixedtermDeposits; }
		}

		/// <summary>
		/// Inserts the scroll reference into the order segment.
		/// </summary>
		/// <param name="sScrollRef">String containing scroll ref to insert.</param>
		/// <returns>Whether the scroll reference could be inserted.</returns>
		protected override bool InsertScrollRef(string sScrollRef)
		{
			// element 6: scroll reference
			this.OrderSegment.SetStringElement(6, 1, sScrollRef);
			return true;
		}

		/// <summary>
		/// Override that sorts the response segments into the array.
		/// </summary>
		protected override void OnExecuteComplete()
		{
			// sort the response segments into the array
			int iCount = ResponseSegments.Count;
			// One entry per response segment, in received order; with no response segments the
			// array is empty rather than null.
			m_vFixedtermDeposits = new FinFixedtermDepositInventoryResp[iCount];
			for (int i = 0; i < iCount; i++)
			{
				m_vFixedtermDeposits[i] = new FinFixedtermDepositInventoryResp(ResponseSegments[i]);
			}
		}
	}
}
