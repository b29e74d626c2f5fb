namespace Galvira.FinTS
{
	/// <summary>
	/// Builds a remittance order object for the Orders module. <p/>
	/// </summary>

	public class FinSingRemittBuilder : FinSingOrderBuilder
	{
		/// <summary>
		/// Create a FinSingRemittBuilder object from FinContact information.
		/// </summary>

		public FinSingRemittBuilder(
			FinContact aContact) : base(aContact)
		{
			// HKUEB versions 5 down to 2, listed highest first. Init receives them in this order.
			FinOrderSegmentInfo[] vBPDInfos = new FinOrderSegmentInfo[]
			{
				new FinOrderSegmentInfo("HKUEB", "HIUEBS", 5, 300),
				new FinOrderSegmentInfo("HKUEB", "HIUEBS", 4, 220),
				new FinOrderSegmentInfo("HKUEB", "HIUEBS", 3, 210),
				new FinOrderSegmentInfo("HKUEB", "HIUEBS", 2, 201)
			};

			Init(vBPDInfos);
		}
	}
}
