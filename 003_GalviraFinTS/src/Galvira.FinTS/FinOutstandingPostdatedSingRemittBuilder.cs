using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Message builder and parameter set. FinOutstandingPostdatedSingRemitt.
	/// </summary>
	public class FinOutstandingPostdatedSingRemittBuilder : FinOrderBuilder
	{
		/// <summary>
		/// Whether FinOutstandingPostdatedSingRemitt allows request for entire time period.
		/// </summary>
		public bool TimePeriodPossible {get {return GetBoolParameter(1);}}

		/// <summary>
		/// Build a FinOutstandingPostdatedSingRemitt.
		/// </summary>
		/// <param name="aOrderAcct">Debit account.</param>
		/// <param name="aStartDate">Start date of time period.</param>
		/// <param name="aEndDate">End date of time period.</param>
		/// <param name="nMaxNoEntries">Maximum number of entries returned.</param>
		/// <param name="sScrollRef">Scrolling reference (cursor).</param>
		/// <returns>The built FinOutstandingPostdatedSingRemitt.</returns>
		public FinOutstandingPostdatedSingRemitt Build(FinAcct aOrderAcct,
			SwiftDate aStartDate, SwiftDate aEndDate, int nMaxNoEntries, string sScrollRef)
		{
			// Elements 3 to 6 are filled below only when a value is given; otherwise the segment
			// leaves them out.
			FinSegment segment = this.BuildOrderSegment(aOrderAcct);

			if(!aStartDate.IsNull)
				segment.SetDateElement(3, 1, aStartDate);
			if(!aEndDate.IsNull)
				segment.SetDateElement(4, 1, aEndDate);
			// Zero or a negative count leaves element 5 unset rather than sending it.
			if(nMaxNoEntries > 0)
				segment.SetIntegerElement(5, 1, nMaxNoEntries);
			// An empty string is still set; only null leaves element 6 out.
			if(sScrollRef != null)
				segment.SetStringElement(6, 1, sScrollRef);
                
			return new FinOutstandingPostdatedSingRemitt(segment);
		}

		/// <summary>
		/// Construct the builder.
		/// </summary>
		/// <param name="aContact">The bank.</param>
		public FinOutstandingPostdatedSingRemittBuilder(FinContact aContact) : base(aContact, FinAcctTypeClass.Giro) 
		{
			// Entries run from segment version 3 down to 1, in descending order of the last
			// number; version 1 appears twice.
			FinOrderSegmentInfo[] HKTUB_info =
			{
				new FinOrderSegmentInfo("HKTUB", "HITUBS", 3, 300),
				new FinOrderSegmentInfo("HKTUB", "HITUBS", 2, 220),
				new FinOrderSegmentInfo("HKTUB", "HITUBS", 1, 210),
				new FinOrderSegmentInfo("HKTUB", "HITUBS", 1, 201)
			};

			Init(HKTUB_info);
		}
	}
}
