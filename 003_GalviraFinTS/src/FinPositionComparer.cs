using System.Collections;

namespace Galvira.FinTS
{
	/// <summary>
	/// Internal FinPositionComparer class. Used when sorting data elements in a FinSegment.
	/// </summary>

	sealed class FinPositionComparer : IComparer
	{
		public static FinPositionComparer Singleton
		{
			get
			{
				return g_aPositionComparer;
			}
		}

		// IComparer interface

		public int Compare(
			object lhs,
			object rhs)
		{
			FinDataElement lhsde = (FinDataElement) lhs;
			FinDataElement rhsde = (FinDataElement) rhs;

			// Orders by DEG first and GD second. For example, (2,5) sorts before (3,1).
			// FinSegment's binary search depends on this order and finds nothing if the list is
			// not sorted this way.
			if (lhsde.DEG < rhsde.DEG || (lhsde.DEG == rhsde.DEG && lhsde.GD < rhsde.GD))
			{
				return -1;
			}
			else if (lhsde.DEG == rhsde.DEG && lhsde.GD == rhsde.GD)
			{
				return 0;
			}
			else
			{
				return 1;
			}
		}
		// .Compare-

		static FinPositionComparer g_aPositionComparer = new FinPositionComparer();
	}
}
