using System;
using System.Collections;
using System.Text;

namespace Galvira.FinTS
{
	/// <summary>
	/// The status of a message (HIRMG) or of an order (HIRMS): a list of
	/// <see cref="FinStatus"/> entries, one for each data element group after the header.
	/// </summary>
	public class FinStatusSegment : IEnumerable
	{
		/// <summary>
		/// Parses a HIRMG or HIRMS segment.
		/// </summary>
		/// <param name="aSegment">The status segment.</param>
		public FinStatusSegment(FinSegment aSegment)
		{
			if (aSegment == null)
				throw new ArgumentNullException();

			m_aSegment = aSegment;

			// DEG 1 is the segment header, so status entries start at DEG 2. MaxDEG 4 gives 3
			// entries, at indexes 0..2, taken from DEGs 2..4. MaxDEG 1 or less gives an empty
			// array.
			int nMaxDEG = aSegment.MaxDEG;
			m_vStatus = new FinStatus[nMaxDEG > 1 ? nMaxDEG - 1 : 0];
			for (int nDEG = 2; nDEG <= nMaxDEG; nDEG++)
				m_vStatus[nDEG - 2] = FinStatus.GetStatusDEG(aSegment, nDEG);
		}

		/// <summary>
		/// The status segment as received.
		/// </summary>
		public FinSegment Segment
		{
			get { return m_aSegment; }
		}

		/// <summary>
		/// True if no status code of the segment is an error (9000 and above).
		/// </summary>
		public bool Success
		{
			get
			{
				// Codes from 9000 upward count as errors. A segment with no entries counts as a
				// success.
				foreach (FinStatus aStatus in m_vStatus)
					if (aStatus.Code >= 9000)
						return false;
				return true;
			}
		}

		/// <summary>
		/// Returns true if the segment holds the given status code.
		/// </summary>
		public bool ContainsCode(int nCode)
		{
			return FindCode(nCode) >= 0;
		}

		/// <summary>
		/// Returns the index of the first status with the given code, or -1.
		/// </summary>
		public int FindCode(int nCode)
		{
			for (int i = 0; i < m_vStatus.Length; i++)
				if (m_vStatus[i].Code == nCode)
					return i;
			return -1;
		}

		/// <summary>
		/// Returns the status at the given index.
		/// </summary>
		public FinStatus GetStatus(int nIndex)
		{
			// An index outside 0..count-1 throws IndexOutOfRangeException from the array.
			return m_vStatus[nIndex];
		}

		/// <summary>
		/// Returns the first status with the given code, or null.
		/// </summary>
		public FinStatus FindStatus(int nCode)
		{
			int nIndex = FindCode(nCode);
			return (nIndex >= 0) ? m_vStatus[nIndex] : null;
		}

		/// <summary>
		/// Enumerates the <see cref="FinStatus"/> entries.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_vStatus.GetEnumerator();
		}

		/// <summary>
		/// All status entries, separated by "; ".
		/// </summary>
		public override string ToString()
		{
			StringBuilder aBuf = new StringBuilder(200);
			foreach (FinStatus aStatus in m_vStatus)
			{
				// The separator goes only between entries, so an empty segment gives an empty
				// string.
				if (aBuf.Length > 0)
					aBuf.Append("; ");
				aBuf.Append(aStatus.ToString());
			}
			return aBuf.ToString();
		}

		private FinSegment m_aSegment;
		private FinStatus[] m_vStatus;
	}
}
