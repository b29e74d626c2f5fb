/*
 * Wraps one HISAL balance segment of version 3 to 6 and reads its fields on demand. Each property
 * maps to a fixed data element group and element of the segment, and the booked and pending
 * balances share one sign-aware reader. Booking date and time pick their position by segment
 * version and fall back to the date and time inside the booked balance group.
 */
using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// Represents the account balance information of a HISAL segment.
	/// </summary>
	public class FinAcctBalResp
	{
    
		public FinAcct Account {
			get
			{
				// The second argument is true for segment versions 5 and 6 and false for 3 and 4.
				return m_aHISAL.GetAccount(2, m_aHISAL.Version >= 5);
			}
		}

		public string AcctName
		{
			get
			{
				return m_aHISAL.GetStringElement(3, 1);
			}
		}

		public string AcctCcy 
		{
			get
			{
				return m_aHISAL.GetStringElement(4, 1);
			}
		}



		public Galvira.Swift.SwiftBalance CurrentBal       
		{
			get
			{
				return _GetBalance(5);
			}
		}

		public Galvira.Swift.SwiftBalance IncludingPendingTransBal 
		{
			get
			{
				return _GetBalance(6);
			}
		}

		public Galvira.Swift.SwiftAmt OverdraftLim          
		{
			get
			{
				return m_aHISAL.GetAmount(7, 1);
			}
		}

		public Galvira.Swift.SwiftAmt AvailableFunds         
		{
			get
			{
				return m_aHISAL.GetAmount(8, 1);
			}
		}

		public Galvira.Swift.SwiftAmt AlreadyDrawnOnAmt        
		{
			get
			{
				return m_aHISAL.GetAmount(9, 1);
			}
		}

		public Galvira.Swift.SwiftDate BalBookingDate   
		{
      
			get
			{
        
				Galvira.Swift.SwiftDate aDate;
				switch(m_aHISAL.Version)
				{
					case 6: //HISAL segment version 6

						aDate = m_aHISAL.GetDateElement(11, 1);
						break;
					case 4: //HISAL segment version 4
					case 5: //HISAL segment version 5
						aDate = m_aHISAL.GetDateElement(10, 1);
						break;

					default:
						aDate = new Galvira.Swift.SwiftDate();
						break;
				}
        
				// Version 3 lands in the default case with a null date, so it always takes the
				// date from group 5, element 4, the booked balance date.
				if (aDate.IsNull)
				{
					aDate = m_aHISAL.GetDateElement(5, 4);
				}
				
				return aDate;

			}
		}

		public Galvira.Swift.SwiftTime BalBookingTime 
		{
			get
			{
				Galvira.Swift.SwiftTime aTime;
				switch (m_aHISAL.Version)
				{
					case 6: //HISAL segment version 6
						aTime = m_aHISAL.GetTimeElement(11, 2);
						break;
					case 4: //HISAL segment version 4
					case 5: //HISAL segment version 5
						aTime = m_aHISAL.GetTimeElement(11, 1);
						break;

					default:
						aTime = new Galvira.Swift.SwiftTime();
						break;
				}

				if (aTime.IsNull)
				{
					aTime = m_aHISAL.GetTimeElement(5, 5);
				}

				return aTime;
			}
		}
		public Galvira.Swift.SwiftDate MaturityDate  
		{
			get
			{
				return m_aHISAL.GetDateElement(12, 1);
			}
		}
    


		public FinAcctBalResp(FinSegment aHISAL)
		{
			if (aHISAL == null)
				throw new ArgumentNullException();
			if (aHISAL.Type != "HISAL" || aHISAL.Version < 3 || aHISAL.Version > 6)
				throw new ArgumentOutOfRangeException();
			m_aHISAL = aHISAL;
		}


		private Galvira.Swift.SwiftBalance _GetBalance(int nDEG)
		{
			// Element 1 holds the credit or debit mark; when it is absent the whole balance counts
			// as missing and null is returned.
			string sPosNeg = m_aHISAL.GetStringElement(nDEG, 1);
			if (sPosNeg == null)
				return null;
			decimal nVal = m_aHISAL.GetDecimalElement(nDEG, 2);
			// Amounts are stored unsigned, so a debit mark "D" negates the value: "D" with 250.00
			// yields -250.00, any other mark keeps it positive.
			if (sPosNeg == "D")
				nVal = -nVal;
			Galvira.Swift.SwiftBalance aBal = new Galvira.Swift.SwiftBalance(nVal, m_aHISAL.GetStringElement(nDEG, 3),
				m_aHISAL.GetDateElement(nDEG, 4));

			// The time is optional and is set only when element 5 is present.
			if (m_aHISAL.ElementExists(nDEG, 5))
				aBal.Time = m_aHISAL.GetTimeElement(nDEG, 5);
			return aBal;
		}

		private readonly FinSegment m_aHISAL;
	}
}
