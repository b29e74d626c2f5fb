namespace Galvira.FinTS
{
    /// <summary>
    /// Herstellung neuer Saldenabfragen.
    /// </summary>
    public class FinAcctBalBuilder : FinOrderBuilder
    {
        /// <summary>
        /// Get a auto-completed instance of a "accouunt balance query".
        /// </summary>
        /// <param name="aOrderAcct">The account for which to query balance.</param>
        /// <param name="fAllAcct">Specifies whether to ask for balance for all accounts.</param>
        /// <returns>The requested <see cref="FinAcctBal"/>.</returns>
        public FinAcctBal Build(FinAcct aOrderAcct, bool fAllAcct)
        {
            FinSegment aHKSAL = BuildOrderSegment(aOrderAcct);
            // Element 3 asks for the balances of all accounts rather than just aOrderAcct.
            aHKSAL.SetBoolElement(3, 1, fAllAcct);
            // An account without a currency leaves element 4 empty.
            if (SegmentVersion <= 4 && aOrderAcct.Currency != null)
            {
                // until v4 still specific currency in SALParams
                aHKSAL.SetStringElement(4, 1, aOrderAcct.Currency);
            }
            return new FinAcctBal(aHKSAL);
        }

        #region Construction

        /// <summary>
        /// Balance queries are built for giro accounts only.
        /// </summary>
        public FinAcctBalBuilder(FinContact aContact)
            : base(aContact, FinAcctTypeClass.Giro)
        {
            // HKSAL versions 6 down to 3, each answered by an HISALS parameter segment.
            FinOrderSegmentInfo[] aFinSegSpecs = {  new FinOrderSegmentInfo("HKSAL", "HISALS", 6, 300),
                                                    new FinOrderSegmentInfo("HKSAL", "HISALS", 5, 220),
                                                    new FinOrderSegmentInfo("HKSAL", "HISALS", 4, 210),
                                                    new FinOrderSegmentInfo("HKSAL", "HISALS", 3, 201)};
            Init(aFinSegSpecs);

        }
        #endregion
    }
}
