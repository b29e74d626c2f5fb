/*
 * Builds the HKAOM order segment for an international remittance and reads the bank's parameters
 * for it. GetAllowedCountryCodes walks the numbered string parameters and returns them as numeric
 * or alphabetic country codes. Build validates a FinIntRemitt and writes the payer name, payee
 * account, IBAN, institution, payee name, amount, cost bearer and purpose into numbered groups.
 * Missing values get defaults and long text is cut. It then wraps the segment in a FinOrder with
 * TAN challenge data.
 */
using System;
using System.Collections;

namespace Galvira.FinTS
{
    public class FinInternationalRemittNonNotifyBuilder : FinOrderBuilder
    {
        public bool IBANPossible
        {
            get { return GetBoolParameter(1); }
        }


        /// <summary>
        /// Ermittelt die Kennzeichen für die Zielländer, die von der Bank unterstützt
        /// werden. fAlphaCountryCodes gibt an, ob die Kennzeichen als alphabetische
        /// Codes ("DE") oder numerische Codes ("280"). 
        /// </summary>
        public string[] GetAllowedCountryCodes(bool fAlphaCountryCodes)
        {
            // Parameters 2 to 100 are scanned. The first null ends the list and entries shorter
            // than 3 characters are skipped.
            ArrayList aCountryList = new ArrayList(40);
            for (int i = 2; i <= 100; i++) {
                string sCountryEntry = GetStringParameter(i);
                if (sCountryEntry == null)
                    break;
                else if (sCountryEntry.Length < 3)
                    continue;
                else {
                    // An entry such as "12;..." holds an old two-digit code. It is padded with a
                    // leading zero, giving "012", so every code passed on has three digits.
                    string sNumericCountryCode = sCountryEntry.Substring(0, 3);

                    // Wenn das 3. Zeichen ein Strichpunkt ist, hat die Bank tatsächlich
                    // das 'alte' zweistellige Kennzeichen angegeben!
                    if (sNumericCountryCode[2] == ';')
                        sNumericCountryCode = "0"+sCountryEntry.Substring(0, 2);

                    string sCountryCode = (fAlphaCountryCodes)
                                          ? FinIntRemitt.GetAlphaCountryCode(sNumericCountryCode)
                                          : sNumericCountryCode;
                    // A code that GetAlphaCountryCode cannot map (null) is dropped rather than
                    // returned.
                    if (sCountryCode != null)
                        aCountryList.Add(sCountryCode);
                }
            }
            return (string[])aCountryList.ToArray(typeof(string));
        }

        

        public FinOrder Build(FinIntRemitt aIntRemitt)
        {
            if (aIntRemitt == null)
                throw new ArgumentNullException();
            if (!aIntRemitt.IsValid)
                throw new ArgumentException();
            FinSegment aSegment = BuildOrderSegment(aIntRemitt.OrderingCustAcct);
            string sIBAN = aIntRemitt.PayeeAcct.IBAN;
            string sBIC = aIntRemitt.PayeeAcct.BIC;
            // The payer name falls back from the packed name, to the account holder name, to
            // "Unbekannt". It is then cut to 35 characters.
            string sOrderingCustName = aIntRemitt.OrderingCustName.Pack(35);
            if (sOrderingCustName == null || sOrderingCustName == "")
                sOrderingCustName = aIntRemitt.OrderingCustAcct.HolderName;
            if (sOrderingCustName == null || sOrderingCustName == "")
                sOrderingCustName = "Unbekannt";
            if (sOrderingCustName.Length > 35)
                sOrderingCustName = sOrderingCustName.Substring(0, 35);
            aSegment.SetStringElement(3, 1, sOrderingCustName);
            // Gaps are filled on the clone, not on aIntRemitt.PayeeAcct itself.
            FinAcct aPayeeAcct = (FinAcct)aIntRemitt.PayeeAcct.Clone();
            if (aPayeeAcct.AcctNo == null || aPayeeAcct.AcctNo == "") {
                // Without an account number the IBAN is used. One longer than 30 characters loses
                // its first 4, for example a 34-character IBAN becomes 30.
                if (sIBAN.Length > 30)
                    aPayeeAcct.AcctNo = sIBAN.Substring(4);
                else
                    aPayeeAcct.AcctNo = sIBAN;
            }
            if (aPayeeAcct.BankCode == null || aPayeeAcct.BankCode == "") {
                aPayeeAcct.BankCode = sBIC;
            }
            if (aPayeeAcct.CountryCode == null || aPayeeAcct.CountryCode == "") {
                // The numeric country code is derived from the IBAN's two leading letters.
                aPayeeAcct.CountryCode = FinIntRemitt.GetNumericCountryCode(sIBAN.Substring(0, 2));
            }
            aSegment.SetAccount(4, true, aPayeeAcct);
            aSegment.SetStringElement(5, 1, sIBAN);
            // The institution name defaults to "Bank" and is capped at 140 characters. Group 7
            // (payee name) is written only when non-empty.
            string sPayeeInstName = aIntRemitt.PayeeInstName.Pack(35);
            if (sPayeeInstName == null || sPayeeInstName == "")
                sPayeeInstName = "Bank";
            if (sPayeeInstName.Length > 140)
                sPayeeInstName = sPayeeInstName.Substring(0, 140);
            aSegment.SetStringElement(6, 1, sPayeeInstName);
            string sPayeeName = aIntRemitt.PayeeName.Pack(35);
            if (sPayeeName != null && sPayeeName != "") {
                if (sPayeeName.Length > 140)
                    sPayeeName = sPayeeName.Substring(0, 140);
                aSegment.SetStringElement(7, 1, sPayeeName);
            }
            aSegment.SetAmount(8, 1, aIntRemitt.Amount);
            // S.62 4.6
            FinIntRemittCostBearer aCostBearer = aIntRemitt.CostBearer;
            // An unset cost bearer is sent as SHA.
            if (aCostBearer == FinIntRemittCostBearer.Null)
                aCostBearer = FinIntRemittCostBearer.SHA;
            aSegment.SetIntegerElement(9, 1, (int)aCostBearer);
            string sPaymtPurpose = aIntRemitt.PaymtPurpose.Pack(35);
            if (sPaymtPurpose != null && sPaymtPurpose != "")
            {
                if (sPaymtPurpose.Length > 140)
                    sPaymtPurpose = sPaymtPurpose.Substring(0, 140);
                aSegment.SetStringElement(10, 1, sPaymtPurpose);
            }
            FinOrder aOrder = new FinOrder(aSegment);
            aOrder.OrderAmount = aIntRemitt.Amount;
            // Challenge class 21 is used when the IBAN has fewer than 2 digits, otherwise 20. For
            // example "DE89..." gives 20. The IBAN itself is the challenge parameter.
            aOrder.OrderChallengeClass = (FinUtil.DigitCount(sIBAN) < 2) ? 21 : 20;
            aOrder.OrderChallengeParameter = sIBAN;
            return aOrder;
        }



        /// <summary>
        /// <param name="aContact">Der FinContact dieser FinOrder.</param>
        /// </summary>
        public FinInternationalRemittNonNotifyBuilder(FinContact aContact)
         : base(aContact, FinAcctTypeClass.Giro)
        {
            // Two supported HKAOM segment versions, version 2 listed before version 1, are handed
            // to Init.
            FinOrderSegmentInfo[] vOrderSegInfos = { new FinOrderSegmentInfo("HKAOM", "HIAOMS", 2, 300),
                                                     new FinOrderSegmentInfo("HKAOM", "HIAOMS", 1, 220) };

            Init(vOrderSegInfos);
        }


    }       // class FinInternationalRemittNonNotifyBuilder
}
