using System;
using System.Collections;

namespace Galvira.FinTS
{
	/// <summary>
	/// This class provides access to bad transaction information found within multi-transfer order return data. <p/>
	/// </summary>

	public class FinMultOrder : FinOrder
	{
		/// <summary>
		/// Generates a list of indices of bad transfer records in the SEPA multi transfer message sent with the order. <p/>
		///
		/// The indices are 0 based so an index of 0 means the 1st record send with the order is flagged as bad.
		/// Bad records are identified with the return codes 3210 and 3220.
		/// </summary>

		public int[] BadRecordIndices
		{
			get
			{
				FinStatusSegment aStatusSegment = this.StatusSegment;
				// A missing status segment yields null. A present one with no 3210 or 3220 status
				// yields an empty array.
				if (aStatusSegment != null)
				{
					ArrayList aBadIndices = new ArrayList();

					foreach (FinStatus aStatus in aStatusSegment)
					{
						if (aStatus.Code == 3210 || aStatus.Code == 3220)
						{
							String[] vParameters = aStatus.Parameters;
							if (vParameters != null)
							{
								for (int i = 0; i < vParameters.Length; i++)
								{
									try
									{
										// Every parameter of a 3210/3220 status counts as one
										// index. A parameter that is not an integer is dropped, so
										// the result can be shorter than the parameter list.
										aBadIndices.Add(Int32.Parse(vParameters[i]));
									}
									catch
									{
										// This really should not happen, we have a buggy bank
										// if it does.
									}
								}
							}
						}
					}

					return (int[]) aBadIndices.ToArray(typeof(int));
				}
				else
				{
					return null;
				}
			}
		}

		internal FinMultOrder(
			FinSegment aOrderSegment) : base(aOrderSegment)
		{
		}
	}
}
