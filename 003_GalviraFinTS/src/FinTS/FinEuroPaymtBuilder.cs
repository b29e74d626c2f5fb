namespace Galvira.FinTS
{
	using System;
	using System.Xml.Serialization;

    using Galvira.FinTS;
    using Galvira.Swift;

	/// <summary>
    /// Erzeugt ein EU-Ueberweisungsauftrags-Segment aus dem <see cref="FinIntRemitt"/>-Objekt.
	/// <para>
    /// Je nach Unterstuetzung durch das Kreditinstitut wird einer der Geschaeftsvorfaelle
    /// HKSTP, HKAOM, HKAUB oder HKESU verwendet.
	/// </para>
	/// <para>
	/// Nur für EU-Ueberweisungen,
	/// d.h. wenn die Eigenschaft <b>IsValidEuStdRemitt</b> gleich <b>true</b> ist,
	/// ist dieser Builder sinnvoll. Andernfalls wird die Exception <b>ArgumentException</b> ausgeloest.
	/// </para>
    /// Ausnahmen: sieh <see cref="Build"/>.
    /// </summary>
    public class FinEuroPaymtBuilder : FinOrderBuilder
    {

        // Weitere Eigenschaften

        /// <summary>
        /// Liefert die Liste der fuer Ueberweisungen zulaessigen Laendercodes zurueck.
        /// </summary>
        /// <param name="fAlphaCountryCodes">Legt fest, ob alphanumerisch (<b>true</b>) oder numerisch (<b>false</b>) kodierte Laendercodes zurueckgegeben werden.</param>
        /// <returns>Ein Feld mit zulaessigen Laendercodes.</returns>
        /// <exception cref="InvalidOperationException">Das Kreditinstitut unterstuetzt keine EU-Ueberweisungen.</exception>
        public string[] GetAllowedCountryCodes(bool fAlphaCountryCodes)
        {
            // None throws. HKAUB and HKESU share the static lists of FinIntRemitt.
            switch (m_nSegmentType)
            {
                case FinEuroPaymtSegmentType.None:
                    throw new InvalidOperationException();

                case FinEuroPaymtSegmentType.HKSTP:
                    return m_aHKSTPBuilder.GetAllowedCountryCodes(fAlphaCountryCodes);
                    
                case FinEuroPaymtSegmentType.HKAOM:
                    return m_aHKAOMBuilder.GetAllowedCountryCodes(fAlphaCountryCodes);

                case FinEuroPaymtSegmentType.HKAUB:
                case FinEuroPaymtSegmentType.HKESU:
                    return fAlphaCountryCodes ? FinIntRemitt.AlphaCountryCodes : FinIntRemitt.NumericCountryCodes;
            }

            // Reached only for a segment type not listed above.
            return null;
        }


        /// <summary>
        /// Erzeugt ein EU-Ueberweisungsauftrags-Segment aus dem <see cref="FinIntRemitt"/>-Objekt.
		/// <para>
		/// Nur für EU-Standardueberweisungen, 
		/// d.h. wenn die Eigenschaft <b>IsValidEuStdRemitt</b> gleich <b>true</b> ist.
		/// </para>
		/// </summary>
        /// <exception cref="ArgumentException">Das Auftragsobjekt ist keine gueltige EU-Ueberweisung.</exception>
        /// <exception cref="InvalidOperationException">Das Kreditinstitut unterstuetzt keine EU-Ueberweisungen.</exception>
        public FinOrder Build(FinIntRemitt aIntRemitt)
        {
            if (aIntRemitt == null)
            {
                throw new ArgumentNullException();
            }
            // Validation comes before dispatch, so an invalid remittance throws ArgumentException
            // even when no segment type is supported.
            if (!aIntRemitt.IsValidEuStdRemitt)
            {
                throw new ArgumentException();
            }

            switch (m_nSegmentType)
            {
                case FinEuroPaymtSegmentType.None:
                    throw new InvalidOperationException();

                case FinEuroPaymtSegmentType.HKSTP:
                    return m_aHKSTPBuilder.Build(aIntRemitt);

                case FinEuroPaymtSegmentType.HKAOM:
                    return m_aHKAOMBuilder.Build(aIntRemitt);

                case FinEuroPaymtSegmentType.HKAUB:
                    return m_aHKAUBBuilder.Build(aIntRemitt);

                case FinEuroPaymtSegmentType.HKESU:
                    return m_aHKESUBuilder.Build(aIntRemitt);
            }
            return null;
        }


        /// <summary>
        /// Segmenttyp der Euroueberweisung (aus Auswahl: None, HKSTP, HKAOM, HKAUB or HKESU).
        /// </summary>
        private enum FinEuroPaymtSegmentType
        {
            /// <summary>
            /// Kein Segmenttyp.
            /// </summary>
            None,

            /// <summary>
            /// Typ<see cref="FinEuroSTPPaymtBuilder"/>.
            /// </summary>
            HKSTP,

            /// <summary>
            /// Typ <see cref="FinInternationalRemittNonNotifyBuilder"/>.
            /// </summary>
            HKAOM,

            /// <summary>
            /// Typ <see cref="FinInternationalRemittBuilder"/>.
            /// </summary>
            HKAUB,

            /// <summary>
            /// Typ <see cref="FinEUStandRemittBuilder"/>.
            /// </summary>
            HKESU,
        }



        // Immutables.

        private FinEuroSTPPaymtBuilder m_aHKSTPBuilder;
        private FinInternationalRemittNonNotifyBuilder m_aHKAOMBuilder;
        private FinInternationalRemittBuilder m_aHKAUBBuilder;
        private FinEUStandRemittBuilder m_aHKESUBuilder;
        /// <summary>
        /// Stays None unless the constructor finds a supported sub-builder. None is the enum's
        /// first member and so the field's default value.
        /// </summary>
        private FinEuroPaymtBuilder.FinEuroPaymtSegmentType m_nSegmentType;



        /// <summary>
        /// Erzeugt ein <b>FinEuroPaymtBuilder</b> sowie Unterbuilder abhaengig von der Partnerunterstuetzung; 
        /// die Priorisierung ist: HKSTP &gt; HKAOM &gt; HKAUB &gt; HKESU.
        /// </summary>
        public FinEuroPaymtBuilder(FinContact aContact) : base(aContact, FinAcctTypeClass.Giro)
        {
            // All four sub-builders are always created so each one's IsSupported can be queried.
            // Only the chosen one is used afterwards.
            m_aHKSTPBuilder = new FinEuroSTPPaymtBuilder(aContact);
            m_aHKAOMBuilder = new FinInternationalRemittNonNotifyBuilder(aContact);
            m_aHKAUBBuilder = new FinInternationalRemittBuilder(aContact);
            m_aHKESUBuilder = new FinEUStandRemittBuilder(aContact);

            // The first supported type wins. This order is the priority, and reordering it changes
            // which business transaction is sent.
            if (m_aHKSTPBuilder.IsSupported)
            { // Has priority.
                m_nSegmentType = FinEuroPaymtSegmentType.HKSTP;
                // Initialises this builder with the chosen sub-builder's segment info and bank
                // parameter segment.
                Init(m_aHKSTPBuilder.OrderSegmentInfo, m_aHKSTPBuilder.BankParamSegment);
                return;
            }

            if (m_aHKAOMBuilder.IsSupported)
            { // Has priority.
                m_nSegmentType = FinEuroPaymtSegmentType.HKAOM;
                Init(m_aHKAOMBuilder.OrderSegmentInfo, m_aHKAOMBuilder.BankParamSegment);
                return;
            }

            if (m_aHKAUBBuilder.IsSupported)
            { // Has priority.
                m_nSegmentType = FinEuroPaymtSegmentType.HKAUB;
                Init(m_aHKAUBBuilder.OrderSegmentInfo, m_aHKAUBBuilder.BankParamSegment);
                return;
            }

            // If none is supported, Init is never called and the type stays None. Build and
            // GetAllowedCountryCodes then throw InvalidOperationException.
            if (m_aHKESUBuilder.IsSupported)
            {
                m_nSegmentType = FinEuroPaymtSegmentType.HKESU;
                Init(m_aHKESUBuilder.OrderSegmentInfo, m_aHKESUBuilder.BankParamSegment);
            }

            return;
        }


    }
}
