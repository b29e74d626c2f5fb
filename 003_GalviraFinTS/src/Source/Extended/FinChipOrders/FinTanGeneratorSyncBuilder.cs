using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// Builds the order for synchronising a TAN generator (HKTSY):
	/// the ATC and TAN shown by the generator, and the card data the bank asks for.
	/// </summary>
	public class FinTanGeneratorSyncBuilder : FinOrderBuilder
	{
		/// <summary>
		/// Creates a builder for synchronising a TAN generator.
		/// </summary>
		/// <param name="aContact">The contact to use.</param>
		public FinTanGeneratorSyncBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			FinOrderSegmentInfo[] vaOrder =
			{
				new FinOrderSegmentInfo(
					"HKTSY", "HITSYS", 1, 300)
			};
			Init(vaOrder);
		}

		/// <summary>
		/// True if the bank requires the card number of the TAN generator card.
		/// </summary>
		public bool CardNumberReqd
		{
			get { return GetBoolParameter(1); }
		}

		/// <summary>
		/// True if the bank requires the card sequence number of the TAN generator card.
		/// </summary>
		public bool CardSequenceNumberReqd
		{
			get { return GetBoolParameter(2); }
		}

		/// <summary>
		/// Builds the order.
		/// </summary>
		/// <param name="nAtc">Application transaction counter shown by the TAN generator.</param>
		/// <param name="sTan">The TAN belonging to the ATC.</param>
		/// <param name="sCardNumber">Card number, or null.</param>
		/// <param name="sCardSequenceNumber">Card sequence number, or null.</param>
		/// <returns>Order</returns>
		public FinOrder Build(int nAtc, string sTan, string sCardNumber, string sCardSequenceNumber)
		{
			if (sTan == null)
				throw new ArgumentNullException();

			FinSegment aOrderSeg = BuildOrderSegment();
			aOrderSeg.SetIntegerElement(2, 1, nAtc);
			aOrderSeg.SetStringElement(3, 1, sTan);
			if (sCardNumber != null)
				aOrderSeg.SetStringElement(4, 1, sCardNumber);
			if (sCardSequenceNumber != null)
				aOrderSeg.SetStringElement(5, 1, sCardSequenceNumber);
			return new FinOrder(aOrderSeg);
		}
	}
}
