namespace Galvira.FinTS
{
	/// <summary>
	/// Builds a single direct debit order (HKLAS).
	/// </summary>
	public class FinSingDirDebBuilder : FinSingOrderBuilder
	{
		/// <summary>
		/// Create a FinSingDirDebBuilder object from FinContact information.
		/// </summary>
		public FinSingDirDebBuilder(
			FinContact aContact) : base(aContact)
		{
			FinOrderSegmentInfo[] vBPDInfos = new FinOrderSegmentInfo[]
			{
				new FinOrderSegmentInfo("HKLAS", "HILASS", 4, 300),
				new FinOrderSegmentInfo("HKLAS", "HILASS", 3, 220),
				new FinOrderSegmentInfo("HKLAS", "HILASS", 2, 210),
				new FinOrderSegmentInfo("HKLAS", "HILASS", 1, 201)
			};

			Init(vBPDInfos);
		}
	}
}
