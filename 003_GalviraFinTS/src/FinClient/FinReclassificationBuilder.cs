namespace Galvira.FinTS
{
	/// <summary>
	/// The class <c>FinReclassificationBuilder</c>
	/// builds the HKUMB reclassification order.
	/// </summary>
	public class FinReclassificationBuilder : FinSingOrderBuilder
	{
		/// <summary>
		/// Constructs an order parameter builder for reclassification orders.
		/// </summary>
		/// <param name="aContact">the FinTS object that connects with the bank</param>
		public FinReclassificationBuilder(FinContact aContact)
			: base(aContact)
		{
			// configure order and response segments
			// in reverse proper version order

			FinOrderSegmentInfo[] FIN_RequestParam =
			{
				new FinOrderSegmentInfo("HKUMB", "HIUMBS", 2, 300),
				new FinOrderSegmentInfo("HKUMB", "HIUMBS", 1, 220)
			};

			// Each entry pairs the HKUMB order with its HIUMBS parameter segment and a segment
			// version; newer versions go at the top of the array.
			Init(FIN_RequestParam);
		}

	}	// FinReclassificationBuilder
}	// namespace Galvira.FinTS
