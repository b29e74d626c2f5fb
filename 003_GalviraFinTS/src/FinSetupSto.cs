namespace Galvira.FinTS
{
	/// <summary>
	/// An instance of this class contains all defined elements for a HKSTO segement <p/>
	/// sent in a standing order setup order. <p/>
	/// </summary>

	public class FinSetupSto : FinOrder
	{
		/// <summary>
		/// Construct a FinSetupSto with the supplied HKSTO order segment
		/// </summary>
		/// <param name="aOrderSegment">A FinSegment with the HKSTO order segment given which the user wants to setup the standing order.</param>
		internal FinSetupSto(
			FinSegment aOrderSegment) : base(aOrderSegment)
		{
		}

		// Private internal methods

		/// <summary>
		/// When the executation of this FinOrder has completed,
		/// implementors may fetch data from the response segments.
		/// </summary>

		protected override void OnExecuteComplete()
		{
			// With no response segment, SetOrderID is not called at all. An ID is only taken from
			// DEG 2 of the response.
			FinSegment aResponseSegment = this.ResponseSegment;
			// an order ID should be given
			if (aResponseSegment != null)
			{
				// seg HISTO, element 2 - order ID
				this.SetOrderID(aResponseSegment.GetStringElement(2, 1));
			}
			/*
			 * Nothing but the order ID (which may be null) is returned.
			 */
		}
		// .OnExecuteComplete-
	}
	// .FinSetupSto-
}
// .Galvira.FinTS-
