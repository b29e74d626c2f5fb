using System;

using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// An order (Auftrag) of a FinTS message: the order segment sent to the bank,
	/// the response segments the bank refers to it, and its status (HIRMS).
	/// </summary>
	/// <remarks>
	/// The response segments are gathered over all messages in which the order
	/// is sent; when the bank answers with 3040 and a scroll reference, the
	/// dialog sends the order again (see <see cref="ExecuteAgain"/>).
	/// Derived orders evaluate the response segments in
	/// <see cref="OnExecuteComplete"/>.
	/// </remarks>
	public class FinOrder
	{
		/// <summary>
		/// Constructs an order from its order segment.
		/// </summary>
		/// <param name="aOrderSegment">The order segment (e.g. HKSAL).</param>
		public FinOrder(FinSegment aOrderSegment)
		{
			if (aOrderSegment == null)
				throw new ArgumentNullException();

			m_aOrderSegment = aOrderSegment;
		}

		/// <summary>
		/// Constructs an order whose order segment is set later by
		/// <see cref="SetOrderSegment"/>.
		/// </summary>
		protected FinOrder()
		{
		}

		/// <summary>
		/// The order segment sent to the bank.
		/// </summary>
		public FinSegment OrderSegment
		{
			get { return m_aOrderSegment; }
		}

		/// <summary>
		/// The segment type of the order segment, e.g. "HKSAL".
		/// </summary>
		public string OrderType
		{
			get { return m_aOrderSegment.Type; }
		}

		/// <summary>
		/// The segment number of the order segment in its message.
		/// </summary>
		public int OrderSegNo
		{
			get { return m_aOrderSegment.SegNo; }
		}

		/// <summary>
		/// All response segments of the order, over all messages in which it was sent.
		/// </summary>
		public FinSegments ResponseSegments
		{
			get { return m_vResponseSegments; }
		}

		/// <summary>
		/// The first response segment of the order, or null.
		/// </summary>
		public FinSegment ResponseSegment
		{
			get { return (m_vResponseSegments.Count > 0) ? m_vResponseSegments[0] : null; }
		}

		/// <summary>
		/// The status segment (HIRMS) of the last message in which the order was sent, or null.
		/// </summary>
		public FinStatusSegment StatusSegment
		{
			get { return m_aStatusSegment; }
		}

		/// <summary>
		/// True if the bank returned a status for the order without an error code.
		/// </summary>
		public bool Success
		{
			get { return m_aStatusSegment != null && m_aStatusSegment.Success; }
		}

		/// <summary>
		/// True once the execution of the order has completed.
		/// </summary>
		public bool Executed
		{
			get { return m_fExecuted; }
		}

		/// <summary>
		/// The lowest status code of this order that is shown to the user.
		/// </summary>
		public int StatusThreshold
		{
			get { return 0; }
		}

		/// <summary>
		/// The dialog ID of the message that carried the response.
		/// </summary>
		public string DialogID
		{
			get { return m_sDialogID; }
		}

		/// <summary>
		/// The message number of the message that carried the response.
		/// </summary>
		public int MsgNo
		{
			get { return m_nMsgNo; }
		}

		/// <summary>
		/// The order ID the bank assigned to the order, or null.
		/// </summary>
		public string OrderID
		{
			get { return m_sOrderID; }
		}

		/// <summary>
		/// The amount of the order, used in the challenge of a two-step TAN (HKTAN).
		/// </summary>
		public SwiftAmt OrderAmount
		{
			get { return m_tOrderAmount; }
			set { m_tOrderAmount = value; }
		}

		/// <summary>
		/// The challenge class of the order for a two-step TAN (HKTAN).
		/// </summary>
		public int OrderChallengeClass
		{
			get { return m_nOrderChallengeClass; }
			set { m_nOrderChallengeClass = value; }
		}

		/// <summary>
		/// The challenge parameter of the order for a two-step TAN (HKTAN).
		/// </summary>
		public string OrderChallengeParameter
		{
			get { return m_sOrderChallengeParameter; }
			set { m_sOrderChallengeParameter = value; }
		}

		/// <summary>
		/// Adds a segment that the bank returned for this order.
		/// </summary>
		internal void AddResponseSegment(FinSegment aSegment)
		{
			m_vResponseSegments.Add(aSegment);
		}

		/// <summary>
		/// Sets the status segment (HIRMS) of this order.
		/// </summary>
		internal void SetStatusSegment(FinStatusSegment aStatusSegment)
		{
			m_aStatusSegment = aStatusSegment;
		}

		/// <summary>
		/// Remembers the dialog ID and message number of the response.
		/// </summary>
		internal void SetMessageRef(string sDialogID, int nMsgNo)
		{
			m_sDialogID = sDialogID;
			m_nMsgNo = nMsgNo;
		}

		/// <summary>
		/// Marks the order as executed and lets it evaluate its response segments.
		/// </summary>
		internal void SetExecuted()
		{
			m_fExecuted = true;
			OnExecuteComplete();
		}

		/// <summary>
		/// Prepares the order to be sent again when the bank announced further
		/// data (status 3040 with a scroll reference).
		/// </summary>
		/// <returns>True if the order must be sent again.</returns>
		internal bool ExecuteAgain()
		{
			if (m_aStatusSegment == null)
				return false;

			FinStatus aStatus = m_aStatusSegment.FindStatus(3040);
			if (aStatus == null || aStatus.Parameters == null)
				return false;

			return InsertScrollRef(aStatus.Parameters[0]);
		}

		/// <summary>
		/// Sets the order segment of an order constructed without one.
		/// </summary>
		protected void SetOrderSegment(FinSegment aOrderSegment)
		{
			if (aOrderSegment == null)
				throw new ArgumentNullException();

			m_aOrderSegment = aOrderSegment;
		}

		/// <summary>
		/// Sets the order ID the bank assigned to the order.
		/// </summary>
		protected void SetOrderID(string sOrderID)
		{
			m_sOrderID = sOrderID;
		}

		/// <summary>
		/// Called once the execution of the order has completed;
		/// derived orders evaluate their response segments here.
		/// </summary>
		protected virtual void OnExecuteComplete()
		{
		}

		/// <summary>
		/// Puts the scroll reference (Aufsetzpunkt) into the order segment.
		/// </summary>
		/// <param name="sScrollRef">The scroll reference of status 3040.</param>
		/// <returns>True if the order supports scrolling and must be sent again.</returns>
		protected virtual bool InsertScrollRef(string sScrollRef)
		{
			return false;
		}

		private FinSegment m_aOrderSegment;
		private FinSegments m_vResponseSegments = new FinSegments();
		private FinStatusSegment m_aStatusSegment;
		private bool m_fExecuted;
		private string m_sDialogID;
		private int m_nMsgNo;
		private string m_sOrderID;
		private SwiftAmt m_tOrderAmount;
		private int m_nOrderChallengeClass;
		private string m_sOrderChallengeParameter;
	}
}
