using System;
using System.Collections;

namespace Galvira.FinTS
{
	/// <summary>
	/// The account balance query (HKSAL); its result is one
	/// <see cref="FinAcctBalResp"/> for each HISAL segment of the bank.
	/// </summary>
	public class FinAcctBal : FinOrder
	{
		internal FinAcctBal(FinSegment aHKSAL)
			: base(aHKSAL)
		{
		}

		/// <summary>
		/// The balances returned by the bank after execution (one for each account).
		/// </summary>
		public FinAcctBalResp[] Balances
		{
			get { return m_vBalances; }
		}

		/// <summary>
		/// Collects the HISAL segments of the response.
		/// </summary>
		protected override void OnExecuteComplete()
		{
			ArrayList vBalances = new ArrayList();
			foreach (FinSegment aSegment in ResponseSegments)
			{
				if (aSegment.Type == "HISAL")
					vBalances.Add(new FinAcctBalResp(aSegment));
			}
			m_vBalances = (FinAcctBalResp[]) vBalances.ToArray(typeof(FinAcctBalResp));
		}

		private FinAcctBalResp[] m_vBalances;
	}
}
