/*
 * Builds a request to top up a prepaid account linked to a phone number, charged to a giro
 * account. The constructor registers the HKPPD/HIPPDS segment pair. PrepaidProviders reads the
 * bank's parameter list as groups of seven values, one group per provider. Build checks the
 * arguments, fills the HKPPD segment and wraps it in a FinOrder whose challenge parameter is taken
 * from the phone number's digits.
 */
using System;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// FinTS personalized prepaid load.
    /// 
    /// Aufladung von Prepaidkonten
	/// </summary>
	public class FinPrepaidLoadBuilder : FinOrderBuilder
	{
        #region Synchronous API

        public FinPrepaidLoadBuilder(FinContact aContact)
            : base(aContact, FinAcctTypeClass.Giro)
        {
            // A single segment pair is registered, pairing the HKPPD request with the HIPPDS
            // parameters; 1 and 300 are passed to Init as they stand.
            FinOrderSegmentInfo[] vSegInfo =
            {
                new FinOrderSegmentInfo("HKPPD", "HIPPDS", 1, 300)
            };
            Init(vSegInfo);
        }

        public FinPrepaidProvider[] PrepaidProviders
        {
            get
            {
                // Each provider takes seven parameters, starting at index 1. The count rounds up,
                // so a partial trailing group still yields a provider. For example, 15 parameters
                // give (15 + 6) / 7 = 3 providers, and the third reads indices 15 to 21.
                int nProviders = (this.ParameterCount + 6) / 7;
                FinPrepaidProvider[] vPrepaidProviders = new FinPrepaidProvider[nProviders];
		        for (int nProvIdx = 0; nProvIdx < nProviders; nProvIdx++)
				{
                    FinPrepaidProvider aPrepaidProvider = new FinPrepaidProvider();
                    int nParm = 1 + nProvIdx * 7;
			        aPrepaidProvider.ProviderNum = this.GetIntegerParameter(nParm + 0);
        	        aPrepaidProvider.ProviderName = this.GetStringParameter(nParm + 1);
        	        aPrepaidProvider.ProductName = this.GetStringParameter(nParm + 2);
        	        aPrepaidProvider.ArbitraryAmountAllowed = this.GetBoolParameter(nParm + 3);
        	        aPrepaidProvider.MinLoadAmount = this.GetIntegerParameter(nParm + 4);
        	        aPrepaidProvider.MaxLoadAmount = this.GetIntegerParameter(nParm + 5);
                    // The seventh field lists fixed amounts separated by semicolons, so "10;15;25"
                    // becomes {10, 15, 25}. When it is null or empty, FixedLoadAmounts keeps its
                    // default. Int32.Parse throws on an entry that is not numeric.
                    string sSupportedAmounts = this.GetStringParameter(nParm + 6);
                    if (sSupportedAmounts != null && sSupportedAmounts != "")
                    {
                        string[] vSupportedAmounts = sSupportedAmounts.Split(';');
                        int[] vFixedLoadAmounts = new int[vSupportedAmounts.Length];
                        for (int i = 0; i < vFixedLoadAmounts.Length; i++)
                            vFixedLoadAmounts[i] = Int32.Parse(vSupportedAmounts[i]);
                        aPrepaidProvider.FixedLoadAmounts = vFixedLoadAmounts;
                    }
                    vPrepaidProviders[nProvIdx] = aPrepaidProvider;
                }
                return vPrepaidProviders;
            }
        }
        
        public FinOrder Build(FinAcct aOrderAcct, int nProviderNum, string sPhoneNumber, SwiftAmt tLoadAmount)
		{
            if (sPhoneNumber == null)
                throw new ArgumentNullException();
            // The phone number must be 1 to 35 characters long, and FinUtil.IsDigits must accept
            // every character.
            if (sPhoneNumber == "" || !FinUtil.IsDigits(sPhoneNumber) || sPhoneNumber.Length > 35)
                throw new ArgumentException();
            // The amount must be greater than 0 and at most 999. The currency is not checked.
            if (tLoadAmount.Value <= 0 || tLoadAmount.Value > 999m)
                throw new ArgumentOutOfRangeException();

            FinSegment aSegHKPPD = this.BuildOrderSegment(aOrderAcct);

            // Element 3 holds the provider number and element 4 the phone number. Element 5 holds
            // the amount, with the currency as its second component.
            aSegHKPPD.SetIntegerElement(3, 1, nProviderNum);
            aSegHKPPD.SetStringElement(4, 1, sPhoneNumber);
            aSegHKPPD.SetDecimalElement(5, 1, tLoadAmount.Value);
            aSegHKPPD.SetStringElement(5, 2, tLoadAmount.Currency);

            FinOrder aOrder = new FinOrder(aSegHKPPD);
			aOrder.OrderAmount = tLoadAmount;
            aOrder.OrderChallengeClass = 41;
            System.Text.StringBuilder aParm = new System.Text.StringBuilder(12);
            // The challenge parameter is the first 12 digits of the phone number. For example,
            // "01701234567890" gives "017012345678".
            for (int i = 0; i < sPhoneNumber.Length && aParm.Length < 12; i++)
            {
                char c = sPhoneNumber[i];
                if (c >= '0' && c <= '9')
                    aParm.Append(c);
            }
            aOrder.OrderChallengeParameter = aParm.ToString();

            return aOrder;
        }

        #endregion
    }
}
