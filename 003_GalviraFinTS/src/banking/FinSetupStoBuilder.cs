using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// Builds standing order setup orders from standing order objects using knowledge about
	/// the segment layouts supported by this software.
	/// </summary>
	public class FinSetupStoBuilder : FinStoBuilder
	{
		//
		// Construction and initialization...
		//

		public FinSetupStoBuilder(FinContact aContact) 
			: base(aContact)
		{
			// HKDAE segment versions, listed from newest to oldest.
			FinOrderSegmentInfo[] vSupportedOrderSegments = new FinOrderSegmentInfo[] 
			{
				new FinOrderSegmentInfo("HKDAE", "HIDAES", 5, 300),
				new FinOrderSegmentInfo("HKDAE", "HIDAES", 4, 220),
				new FinOrderSegmentInfo("HKDAE", "HIDAES", 3, 210),
				new FinOrderSegmentInfo("HKDAE", "HIDAES", 2, 201),
			};

			Init(vSupportedOrderSegments);
			SetParamsGD(1, 8);
		}

		public int MinLeadTime 
		{
			get 
			{
				return GetIntegerParameter(2);
			}
		}

		public int MaxLeadTime 
		{
			get 
			{
				return GetIntegerParameter(3);
			}
		}

		public string PeriodLenInMonths 
		{
			get 
			{
				return GetStringParameter(4);
			}
		}

		public string MonthDaysAvailable 
		{
			get 
			{
				return GetStringParameter(5);
			}
		}

		public string PeriodLenInWeeks 
		{
			get 
			{
				return GetStringParameter(6);
			}
		}

		public string WeekDaysAvailable 
		{
			get 
			{
				return GetStringParameter(7);
			}
		}

		//
		// Overrides...
		//

		public override FinOrder Build(FinRemitt aRemitt)
		{
			// Same as the base Build except that the segment is wrapped in FinSetupSto. The amount
			// and challenge fields are set identically.
			if (aRemitt == null)
				throw new ArgumentNullException();
			// Only standing orders are accepted; any other remittance throws ArgumentException.
			if (!(aRemitt is FinSto))
				throw new ArgumentException();

			// Build standing order segment...
			FinSegment aBuilderSegment = BuildStoSegment((FinSto)aRemitt);

			// Build setup order with its challenge parameters...
			FinSetupSto aOrder = new FinSetupSto(aBuilderSegment);
			aOrder.OrderAmount = aRemitt.Amount;
			aOrder.OrderChallengeClass = 10;
			// The payee or payer account number serves as the challenge parameter.
			aOrder.OrderChallengeParameter = aRemitt.PayeePayerAcct.AcctNo;

			return aOrder;
		}
	}
}
