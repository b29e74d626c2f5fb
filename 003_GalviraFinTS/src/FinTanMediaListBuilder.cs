using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// An instance of this class is used to build a FinTanMediaList order object.
	/// </summary>

	public class FinTanMediaListBuilder : FinOrderBuilder
	{
		/// <summary>
		/// Construct a FinTanMediaListBuilder associated with a given FinContact
		/// </summary>
		/// <param name="aContact">The FinContact to associate this FinTanMediaListBuilder with.</param>
		public FinTanMediaListBuilder(
			FinContact aContact) : base(aContact, FinAcctTypeClass.Giro)
		{
			// HKTAB versions 3 down to 1, listed highest first. All three share the same last
			// value.
			FinOrderSegmentInfo[] vBPDInfos = new FinOrderSegmentInfo[]
			{
				new FinOrderSegmentInfo("HKTAB", "HITABS", 3, 300), 
				new FinOrderSegmentInfo("HKTAB", "HITABS", 2, 300), 
				new FinOrderSegmentInfo("HKTAB", "HITABS", 1, 300)
			};

			Init(vBPDInfos);
		}

		/// <summary>
		/// Build the FinTanMediaList object used for ordering a list of available TAN media
		/// </summary>
		/// <param name="nTanMediaType">Type of TAN Media to retrieve describes the scope of the list of TAN Media</param>
		/// <returns>FinTanMediaList; the order to get a list of available TAN Media from this credit institution.</returns>
		public FinTanMediaList Build(
			FinTanMediaType nTanMediaType)
		{
			// This call will both consume the next HKTAB segment number and setup the bank
			// account identification parameters for this order.
			FinSegment aSegmentHKTAB = BuildOrderSegment();

			// The enum's numeric value is sent as is, so its members must keep the codes the bank
			// expects.
			aSegmentHKTAB.SetIntegerElement(2, 1, (int) nTanMediaType);

			return new FinTanMediaList(aSegmentHKTAB);
		}
	}
}
