using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// This class manages HKWDU orders and inspects their results. <p/>
	/// </summary>

	public class FinOutstandingPostdatedSingRemitt : FinOrder
	{
		private FinRemitt[] m_vaRemitts;

		/// <summary>
		/// Construct a FinOutstandingPostdatedSingRemitt with the supplied HKWDU order segment
		/// </summary>
		/// <param name="aOrderSegment">A FinSegment with the HKWDU order segment given which the user wants to view a list of postdated single remittance orders.</param>
		internal FinOutstandingPostdatedSingRemitt(
			FinSegment aOrderSegment) : base(aOrderSegment)
		{
		}
		// .FinOutstandingPostdatedSingRemitt-

		// public properties

		/// <summary>
		/// Return a FinRemitt object for each outstanding postdated single remittance
		/// </summary>
		public FinRemitt[] Remitts
		{
			get
			{
				return m_vaRemitts;
			}
		}
		// .Remitts-

		// Private internal methods

		/// <summary>
		/// When the executation of this FinOrder has completed,
		/// implementors may fetch data from the response segments.
		/// </summary>

		protected override void OnExecuteComplete()
		{
			int nCount = this.ResponseSegments.Count;

			// One FinRemitt per response segment, in response order. Each completion replaces the
			// array, and Remitts stays null until the first completion.
			m_vaRemitts = new FinRemitt[nCount];

			for (int i = 0; i < nCount; i++)
			{
				FinSegment aResponseSegment = this.ResponseSegments[i];

				// Each response is judged by its own version: versions 2 and up pass true,
				// versions 0 and 1 pass false. Segments of mixed versions are therefore each read
				// with their own flag.
				bool fWithSegVersion = (aResponseSegment.Version >= 2);

				FinRemitt aOrder = new FinRemitt();

				aOrder.FromSegment(aResponseSegment, fWithSegVersion);

				m_vaRemitts[i] = aOrder;
			}
		}
		// .OnExecuteComplete-

		/// <summary>
		/// This order overrides InsertScrollRef() to place the Scroll Ref into the
		/// order segment.
		/// </summary>
		/// <param name="sScrollRef"></param>
		/// <returns></returns>
		protected override bool InsertScrollRef(
			String sScrollRef)
		{
			if (sScrollRef == null)
			{
				throw new ArgumentNullException();
			}
			// The scroll ref must be 1 to 35 characters. Longer values throw rather than being
			// cut.
			if (sScrollRef.Length == 0 || sScrollRef.Length > 35)
			{
				throw new ArgumentOutOfRangeException();
			}

			// seg HKWDU, element 6 - ScrollRef
			this.OrderSegment.SetStringElement(6, 1, sScrollRef);
			return true;
		}
		// .InsertScrollRef-
	}
	// .FinOutstandingPostdatedSingRemitt-
}
// .Galvira.FinTS-
