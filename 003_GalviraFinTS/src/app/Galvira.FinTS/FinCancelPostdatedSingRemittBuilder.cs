namespace Galvira.FinTS
{
	#region FinCancelPostdatedSingRemittBuilder

	/// <summary>
	/// Builder for the <c>HKTUL</c> order, which is used to cancel
	/// a postdated single remittance.
	/// </summary>
	
	public class FinCancelPostdatedSingRemittBuilder : FinSingOrderBuilder
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aContact">Contact to use in sending and receiving</param>

		public FinCancelPostdatedSingRemittBuilder(FinContact aContact) : base(aContact)
		{
			// Rows run from the highest FinTS version down. Segment version 1 of HKTUL/HITULS
			// serves the two oldest.
			FinOrderSegmentInfo[] vHKTUL = new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo("HKTUL", "HITULS", 3, 300),
				new FinOrderSegmentInfo("HKTUL", "HITULS", 2, 220),
				new FinOrderSegmentInfo("HKTUL", "HITULS", 1, 210),
				new FinOrderSegmentInfo("HKTUL", "HITULS", 1, 201) };
			Init(vHKTUL);
		}
	}

	#endregion
}
