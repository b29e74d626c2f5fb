using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// This base class enables the concrete builders for standing order orders to share
	/// basic code.
	/// </summary>
	public abstract class FinStoBuilder : FinSingOrderBuilder
	{
		//
		// Construction and initialization...
		//

		protected FinStoBuilder(FinContact aContact) 
			: base(aContact)
		{
		}

		//
		// Overrides...
		//

		public override FinOrder Build(FinRemitt aRemitt)
		{
			if (aRemitt == null)
				throw new ArgumentNullException();
			if (!(aRemitt is FinSto))
				throw new ArgumentException();

			// Build standing order segment...
			FinSegment aBuilderSegment = BuildStoSegment((FinSto)aRemitt);

			// Build order with its challenge parameters...
			FinOrder aOrder = new FinOrder(aBuilderSegment);
			aOrder.OrderAmount = aRemitt.Amount;
			aOrder.OrderChallengeClass = 10;
			aOrder.OrderChallengeParameter = aRemitt.PayeePayerAcct.AcctNo;

			return aOrder;
		}

		//
		// Methods...
		//

		protected FinSegment BuildStoSegment(FinSto aSto)
		{
			// Build base remittance segment...
			FinSegment aStoSegment = base.BuildRemittSegment(aSto);

			// Fill in standing order details...
			FinStoDetails aDetails = aSto.Details;
			// Details are mandatory, and the check runs only after the base remittance segment was
			// built.
			if (aDetails == null)
				throw new ArgumentException();

			// Element of the standing order details...
			int nDetailsDEG = 12;

			// Element of the standing order interruption...
			int nInterruptionDEG = 13;

			// Setup segments carry no interruption, and from version 5 on the details move up...
			if (aStoSegment.Type == "HKDAE")
			{
				// Example: HKDAE version 4 puts details in element 12 with no interruption, HKDAE
				// version 5 puts details in 10, and any other segment type uses 12 and 13.
				if (aStoSegment.Version >= 5)
				{
					nDetailsDEG = 10;
				}

				// 0 marks "no interruption element" and is checked before writing one.
				nInterruptionDEG = 0;
			}

			aStoSegment.SetDateElement(nDetailsDEG, 1, aDetails.ExecuteFirstTimeOn);
			// TimeUnit values are character codes, written as a one-character string.
			aStoSegment.SetStringElement(nDetailsDEG, 2, ((char)aDetails.TimeUnit).ToString());
			aStoSegment.SetIntegerElement(nDetailsDEG, 3, aDetails.PeriodLen);
			aStoSegment.SetIntegerElement(nDetailsDEG, 4, aDetails.ExecDay);
			// Optional elements are left unset when the date is null.
			if (!aDetails.LastScheduledDate.IsNull)
			{
				aStoSegment.SetDateElement(nDetailsDEG, 5, aDetails.LastScheduledDate);
			}

			// Fill in standing order interruption...
			FinStoInterruption aInterruption = aSto.Interruption;
			// The interruption is skipped entirely when absent or for setup segments.
			if ((aSto.Interruption != null) && (nInterruptionDEG != 0))
			{
				aStoSegment.SetBoolElement(nInterruptionDEG, 1, aInterruption.AnnualInterruption);
				if (!aInterruption.InterruptionFrom.IsNull)
				{
					aStoSegment.SetDateElement(nInterruptionDEG, 2, aInterruption.InterruptionFrom);
				}
				if (!aInterruption.InterruptionTo.IsNull)
				{
					aStoSegment.SetDateElement(nInterruptionDEG, 3, aInterruption.InterruptionTo);
				}
				// A skipped-payment count of zero or less is omitted.
				if (aInterruption.PaymtSkippedNo > 0)
				{
					aStoSegment.SetIntegerElement(nInterruptionDEG, 4, aInterruption.PaymtSkippedNo);
				}
				if (!aInterruption.DifferingAmt.IsNull)
				{
					aStoSegment.SetAmount(nInterruptionDEG, 5, aInterruption.DifferingAmt);
				}
			}

			return aStoSegment;
		}
	}
}
