/*
 * Captures the terms of a fixed-term deposit from one data element group of a received segment.
 * The internal constructor reads each value once by its position within group nDEG. The public
 * properties only return those stored values, so the object does not change after construction.
 */
using System;
using Galvira.Swift;

namespace  Galvira.FinTS
{
    public class FinFixedtermDepositTerms
    {
        internal FinFixedtermDepositTerms(FinSegment aSegment, int nDEG)
        {
            // Every read uses the same group index nDEG with a fixed element position, so any
            // change to the segment layout must be mirrored here.
            m_tDepositDate = aSegment.GetDateElement(nDEG, 1);
            m_tExpireDate  = aSegment.GetDateElement(nDEG, 2);
            m_dIntRate     = aSegment.GetDecimalElement(nDEG, 3);
            m_sIntMethod   = aSegment.GetStringElement(nDEG, 4);

            // Amounts are read at positions 5 and 7 through GetAmount rather than the
            // single-element getters, and the terms strings are then read at 9 and 10.
            m_tMinDeposit = aSegment.GetAmount(nDEG, 5);
            m_tMaxDeposit = aSegment.GetAmount(nDEG, 7);

            m_sTermsID = aSegment.GetStringElement(nDEG, 9);
            m_sTermsName = aSegment.GetStringElement(nDEG, 10);
        }

        public SwiftDate DepositDate
        {
            get { return m_tDepositDate; }
        }
        public SwiftDate ExpireDate
        {
            get { return m_tExpireDate; }
        }
        public decimal IntRate
        {
            get { return m_dIntRate; }
        }
        public string IntMethod
        {
            get { return m_sIntMethod; }
        }
        public SwiftAmt MinDeposit
        {
            get { return m_tMinDeposit; }
        }
        public SwiftAmt MaxDeposit
        {
            get { return m_tMaxDeposit; }
        }
        public string TermsID
        {
            get { return m_sTermsID; }
        }
        public string TermsName
        {
            get { return m_sTermsName; }
        }

        private SwiftDate m_tDepositDate;
        private SwiftDate m_tExpireDate;
        private decimal m_dIntRate;
        private String m_sIntMethod;
        private SwiftAmt m_tMinDeposit;
        private SwiftAmt m_tMaxDeposit;
        private string m_sTermsID;
        private string m_sTermsName;

    } // class FinFixedtermDepositTerms
}
