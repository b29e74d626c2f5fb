namespace Galvira.FinTS
{
	using System;
	using System.Xml.Serialization;


    using Galvira.Swift;
    using Galvira.FinTS;


	/// <summary>
	/// Erzeugt Auftraege fuer EU-Standardueberweisungen (HKESU).
	/// </summary>
	public class FinEUStandRemittBuilder : FinOrderBuilder
	{

        /// <summary>
        /// Erzeugt ein EU-Standardueberweisungs-Segment aus dem <see cref="FinIntRemitt"/>-Objekt.
		/// <para>
        /// Fehlt der Auftraggebername, wird "UNBEKANNT" eingesetzt. Fehlt die IBAN des Auftraggebers,
        /// wird sie aus Bankleitzahl und Kontonummer gebildet.
        /// Auftraggeber- und Beguenstigtenname werden auf 27 bzw. 35 Zeichen gekuerzt,
		/// der Verwendungszweck wird auf hoechstens zwei Zeilen zu je 35 Zeichen umgebrochen.
        /// </para>
        /// Nur fuer EU-Standardueberweisungen,
		/// d.h. wenn die Eigenschaft <b>IsValidEuStdRemitt</b> gleich <b>true</b> ist.
        /// </summary>
        /// <exception cref="ArgumentException">Das Auftragsobjekt ist keine gueltige EU-Standardueberweisung
        /// oder der Verwendungszweck ist zu lang.</exception>
        /// <exception cref="InvalidOperationException">Der Auftrag wird nicht unterstuetzt.</exception>
        public FinOrder Build(FinIntRemitt aIntRemitt)
		{
			// Checks run in this order, so a null or non-EU remittance gives an argument exception
			// even when the bank lacks support.
			if (aIntRemitt == null)
			{
				throw new ArgumentNullException();
			}
			if (!aIntRemitt.IsValidEuStdRemitt)
			{
				throw new ArgumentException();
			}
            if (!IsSupported)
            {
                throw new InvalidOperationException();
            }
            const string UNKNOWN = "UNBEKANNT";

            string sOrderingName = UNKNOWN;
            if (aIntRemitt.OrderingCustName != null)
            {
                // The cut guarantees at most 27 chars, whatever Pack returns.
                sOrderingName = aIntRemitt.OrderingCustName.Pack(27);
                if (sOrderingName.Length > 27)
                {
                    sOrderingName = sOrderingName.Substring(0, 27);
                }
            }

            string sPayeeName = aIntRemitt.PayeeName.Pack(35);
            if (sPayeeName.Length > 35)
            {
                sPayeeName = sPayeeName.Substring(0, 35);
            }

            SwiftTextLines aPaymtPurp = aIntRemitt.PaymtPurpose;
            // False means the purpose does not fit into two lines of 35 chars.
            if (aPaymtPurp != null && !aPaymtPurp.PackLines(35, 2))
            {
                throw new ArgumentException();
            }

            // IBAN ggf. synthetisieren.
            string sOrderingIban = aIntRemitt.OrderingCustAcct.IBAN;
            // Only a German IBAN is built. The account is left-padded to 10 digits, e.g. "12345"
            // becomes "0000012345".
            if (sOrderingIban == null)
            {
                SwiftIBAN es = new SwiftIBAN("DE", aIntRemitt.OrderingCustAcct.BankCode, aIntRemitt.OrderingCustAcct.AcctNo.PadLeft(10, '0'));
                sOrderingIban = es.IBAN;
            }

            FinSegment seg = this.BuildOrderSegment(null);

            seg.SetStringElement(2, 1, sOrderingIban);
            seg.SetStringElement(3, 1, sOrderingName);
            seg.SetStringElement(4, 1, aIntRemitt.PayeeAcct.IBAN);
            seg.SetStringElement(5, 1, aIntRemitt.PayeeAcct.BIC);
            seg.SetStringElement(6, 1, sPayeeName);
            seg.SetAmount(7, 1, aIntRemitt.Amount);
            if (aPaymtPurp != null)
            {
                // Purpose lines go into elements 8 and up.
                for (int l = 0; l < aPaymtPurp.Count; l++)
                {
                    seg.SetStringElement(8 + l, 1, aPaymtPurp[l]);
                }
            }

            string sBen = aIntRemitt.PayeeAcct.IBAN;
            FinOrder order = new FinOrder(seg);
            order.OrderAmount = aIntRemitt.Amount;
            // Class 21 applies when the payee IBAN has fewer than two digits, otherwise class 20.
            // The same IBAN is also the challenge parameter.
            order.OrderChallengeClass = FinUtil.DigitCount(sBen) < 2 ? 21 : 20;
            order.OrderChallengeParameter = sBen;
            return order;
        }


		/// <summary>
		/// Erzeugt einen neuen Builder fuer EU-Standardueberweisungen.
		/// </summary>
        public FinEUStandRemittBuilder(FinContact aContact)
            : base(aContact, FinAcctTypeClass.Giro) // Always and only for Giro.
		{
            // Registers HKESU with its parameter segment HIESUS.
            FinOrderSegmentInfo[] inf = {
                    new FinOrderSegmentInfo("HKESU", "HIESUS", 1, 300)
                                        };
            Init(inf);
        }



    }
}
