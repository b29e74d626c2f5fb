using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// Builds the order for revoking the accounts PIN block. 
	/// </summary>
	public class FinRevokePinBlockBuilder : FinOrderBuilder
	{
		/// <summary>
		/// Creates a builder for revoking the accounts PIN block.
		/// </summary>
		/// <param name="aContact">The contact to use.</param>
		public FinRevokePinBlockBuilder(FinContact aContact) 
			: base(aContact, FinAcctTypeClass.Giro)
		{
			// Check PIN/TAN capability
			if (!aContact.IsPinTan)
			{
				// Only PIN/TAN contacts qualify. Any other contact throws before Init runs.
				throw new InvalidOperationException();
			}

			// HKPSA is given minimum FinTS 300 and DKPSA minimum 220, both with segment version 1.
			FinOrderSegmentInfo[] vaOrder =
			{
				new FinOrderSegmentInfo(
					"HKPSA", "HIPSAS", 1, 300),
					new FinOrderSegmentInfo(
					"DKPSA", "DIPSAS", 1, 220)
			};
			Init(vaOrder);
		}

		/// <summary>
		/// Builds the order.
		/// </summary>
		/// <returns>Order</returns>
		public FinOrder Build()
		{
			FinSegment aOrderSeg = BuildOrderSegment();
			return new FinOrder(aOrderSeg);
		}
	}
}
