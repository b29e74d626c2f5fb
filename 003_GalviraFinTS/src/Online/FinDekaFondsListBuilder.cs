using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Class that constructs the DKFDA Deka fonds list order in compliance with the FinTS standard.
	/// </summary>
	public class FinDekaFondsListBuilder : FinOrderBuilder
	{

	#region Public methods
		
	/// <summary>
	/// Use this method to construct a list-of-funds order segment (DKFDA) with the specified customer account and options.
	/// </summary>
	/// <param name="aOrderAcct">The customer account (Depotnummer) for which to retrieve the list of fonds. Cannot be null.</param>
	/// <param name="nMaxNoEntries">The maximum number of list entries to be returned (or 0 to get all).</param>
	/// <param name="sScrollRef">A cursor reference string to resume reading a previously established inquiry list.</param>
	/// <returns>An object representing the DKFDA order segment.</returns>
	public FinDekaFondsList Build(FinAcct aOrderAcct, int nMaxNoEntries, string sScrollRef)
	{
		FinSegment aOrderSegment = BuildOrderSegment(aOrderAcct);

		// Optional elements start at 3. The index advances even when an element is left out, so
		// later elements keep their fixed positions.
		int nElemIdx = 3;

		// Zero or a negative count leaves the element empty, which requests all entries.
		if (nMaxNoEntries > 0)
		{
			aOrderSegment.SetIntegerElement(nElemIdx, 1, nMaxNoEntries);
		}															
		nElemIdx++;

		// A null scroll reference starts a new list; a non-null one resumes a previous one.
		if (sScrollRef != null)
		{
			aOrderSegment.SetStringElement(nElemIdx, 1, sScrollRef);      // Aufsetzpunkt
		}															
		nElemIdx++;

		return new FinDekaFondsList(aOrderSegment);
	}

	#endregion

	#region Public constructors

	/// <summary>
	/// Constructs an order builder for the DKFDA order.
	/// </summary>
	/// <param name="aContact">The FinContact to which this order builder applies.</param>
	public FinDekaFondsListBuilder(FinContact aContact)
		: base(aContact, FinAcctTypeClass.FondsPortfolio)
	{
		FinOrderSegmentInfo[] aOrderSegmentInfo = new FinOrderSegmentInfo[2];
		// Segment version 2 is listed ahead of version 1. Both entries use DIFDAS and 220.
		aOrderSegmentInfo[0] = new FinOrderSegmentInfo("DKFDA", "DIFDAS", 2, 220);
		aOrderSegmentInfo[1] = new FinOrderSegmentInfo("DKFDA", "DIFDAS", 1, 220);

		Init(aOrderSegmentInfo);
	}

	#endregion
		
	#region Public properties

	/// <summary>
	/// Evaluates to true if the server allows limiting the maximum number of returned entries.
	/// </summary>
	public bool MaxEntriesAllowed
	{
		// Reads parameter 1 of the bank parameter segment for this order.
		get {return GetBoolParameter(1);}
	}
	#endregion
	}
}
