/*
 * Handles the reply to a standing-orders listing order. It turns every response segment into a
 * FinSto, filling schedule details from data element group 12 and, when present, interruption data
 * from group 13. The scroll reference for continued listing is written into group 5 of the order
 * segment.
 */
using System;

namespace Galvira.FinTS
{
    public class FinAllSto : FinOrder
    {
        //
        // FinOrder implementation
        //

        protected override void OnExecuteComplete()
        {
            int nResps = ResponseSegments.Count;
            // Replaces the array on each completion, one entry per response segment in response
            // order.
            m_vaAllStos = new FinSto[nResps];
            for (int i = 0; i < nResps; i++) {
                FinSegment aHISPA = ResponseSegments[i];
                // Segment version 3 and later carry the sub-account characteristic in the account
                // data.
                bool fWithSubAcctCharacteristic = aHISPA.Version >= 3;
                FinSto aSto = new FinSto();
                aSto.FromSegment(aHISPA, fWithSubAcctCharacteristic);
                FinStoDetails aDetails = new FinStoDetails();
                aSto.Details = aDetails;
                aDetails.ExecuteFirstTimeOn = aHISPA.GetDateElement(12, 1);
                string sTimeUnit = aHISPA.GetStringElement(12, 2);
                // A one-character code is cast straight to FinStoTimeUnit. Any other value leaves
                // TimeUnit at its default.
                if (sTimeUnit != null && sTimeUnit.Length == 1)
                    aDetails.TimeUnit = (FinStoTimeUnit)sTimeUnit[0];
                aDetails.PeriodLen = aHISPA.GetIntegerElement(12, 3);
                aDetails.ExecDay = aHISPA.GetIntegerElement(12, 4);
                aDetails.LastScheduledDate = aHISPA.GetDateElement(12, 5);
                // Interruption data is read only when the segment has at least 13 groups.
                // Otherwise Interruption stays unset for that standing order.
                if (aHISPA.MaxDEG >= 13)
                {
                    // S. 96
                    FinStoInterruption aInterr = new FinStoInterruption();
                    aSto.Interruption = aInterr;
                    aInterr.AnnualInterruption = aHISPA.GetBoolElement(13, 1);
                    aInterr.InterruptionFrom = aHISPA.GetDateElement(13, 2);
                    aInterr.InterruptionTo = aHISPA.GetDateElement(13, 3);
                    aInterr.PaymtSkippedNo = aHISPA.GetIntegerElement(13, 4);
                    aInterr.DifferingAmt = aHISPA.GetAmount(13, 5);
                }
                m_vaAllStos[i] = aSto;
            }
        }



        protected override bool InsertScrollRef(string sScrollRef)
        {
            if (sScrollRef == null)
                throw new ArgumentNullException();
            // Accepts 1 to 35 characters, for example a 36-character reference throws
            // ArgumentOutOfRangeException.
            if (sScrollRef.Length == 0 || sScrollRef.Length > 35)
                throw new ArgumentOutOfRangeException();
            OrderSegment.SetStringElement(5, 1, sScrollRef);
            return true;
        }



        FinSto[] m_vaAllStos;



        internal FinAllSto(FinSegment aOrderSegment)
         : base(aOrderSegment)
        { }



        public FinSto[] AllStos
        {
            // Null until OnExecuteComplete has run.
            get { return m_vaAllStos; }
        }



    }       // class FinAllSto
}
