/*
 * A read-only view of one HIFGB segment (versions 2 to 4) describing a fixed-term deposit. Each
 * property reads its data element from the stored segment on access. Only the terms, starting at
 * group 5, are parsed once in the constructor.
 */
using System;
using Galvira.Swift;

namespace Galvira.FinTS
{
    public class FinFixedtermDepositInventoryResp
    {
        public FinFixedtermDepositInventoryResp(FinSegment aHIFGB)
        {
            if (aHIFGB == null)
                throw new ArgumentNullException();
            // Rejects other segment types and versions outside 2..4, such as HIFGB version 5.
            if (aHIFGB.Type     != "HIFGB"  ||
                aHIFGB.Version  <  2        ||  aHIFGB.Version  >  4)
                throw new ArgumentOutOfRangeException();
            m_aHIFGB = aHIFGB;
            m_aTerms = new FinFixedtermDepositTerms(m_aHIFGB, 5);
        }



        public FinAcct DepositAcct
        {
            get { return m_aHIFGB.GetAccount(2, _WithSubAcctCharacteristic()); }
        }



        public string ContractRef
        {
            get { return m_aHIFGB.GetStringElement(3, 1); }
        }



        public SwiftAmt DepositAmt
        {
            get { return m_aHIFGB.GetAmount(4, 1); }
        }



        public FinFixedtermDepositTerms Terms
        {
            get { return m_aTerms; }
        }



        public FinAcct ToBeDebitedAcct
        {
            get { return m_aHIFGB.GetAccount(6, _WithSubAcctCharacteristic()); }
        }



        public bool OwnAcct
        {
            get { return m_aHIFGB.GetBoolElement(7, 1); }
        }



        private readonly FinSegment m_aHIFGB;
        private readonly FinFixedtermDepositTerms m_aTerms;


        /// <summary>
        /// Versions 3 and 4 include the sub-account characteristic in account groups 2 and 6,
        /// version 2 does not.
        /// </summary>
        private bool _WithSubAcctCharacteristic()
        {
            return m_aHIFGB.Version >= 3;
        }

    }       // class FinFixedtermDepositInventoryResp
}
