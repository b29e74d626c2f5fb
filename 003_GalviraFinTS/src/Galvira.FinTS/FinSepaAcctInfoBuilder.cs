using System;
using System.Collections;
using Galvira.FinTS;


namespace Galvira.FinTS
{
    /** The FinSepaAcctInfoBuilder class is used to send FinTS order messages that request 
     * SEPA account information.
     * @since Version 4.3
     * @ingroup FinOrders
     */
    public class FinSepaAcctInfoBuilder : FinOrderBuilder
    {
        /** Indicates whether the financial institution supports SEPA account information requests 
         * for single accounts.
         * @return <i>true</i> if the institution supports requests for single accounts, otherwise <i>false</i>
         */
        public bool SingleAcctInfoAllowed
        {
            get
            {
                return GetBoolParameter(1);
            }
        }   

        /** Indicates whether the financial institution supports SEPA account information requests 
         * for all domestic accounts.
         * @return <i>true</i> if the institution supports requests for all domestic accounts otherwise <i>false</i>
         */
        public bool DomesticAcctAllowed
        {
            get
            {
                return GetBoolParameter(2);
            }
        }   
 
        /** Indicates if structured remittance information is supported.
         * @return <i>true</i> if support available otherwise <i>false</i>
         */
        public bool StructRemittInfoAllowed
        {
            get
            {
                return GetBoolParameter(3);
            }
        }   

        /** Indicates whether the financial institution supports the setting of the maximum
         * number of transactions to be included in the response 
         * @return <i>true</i> if the institution supports the setting of the maximum number, otherwise <i>false</i>
         */
        public bool MaxEntriesAllowed
        {
            get
            {
                // Version 1 has no max-entries flag and its parameter 4 is the first SEPA format,
                // so the version check keeps a format string from being read as a flag.
                return (SegmentVersion > 1 && GetBoolParameter(4));
            }
        }   

        /** Obtains the SEPA pain Format(s) that the financial institution supports for the SEPA account 
         * information request.
         * @return array of zero or more Strings with official Payment Initialization tags (pain). 
         */
        public string[] SupportedSepaFormats
        {
            get
            {
                ArrayList vSepaFormats = new ArrayList();
                // Formats start after the flags: at parameter 4 in version 1 and at 5 in later
                // versions, where the max-entries flag takes parameter 4.
                int i = SegmentVersion == 1 ? 4 : 5;
                while (true)
				{
                    string sSepaFormat = GetStringParameter(i);
                    // The list ends at the first missing parameter, so the result is an empty
                    // array when none is present.
                    if (sSepaFormat == null)
                        break;

                    vSepaFormats.Add(sSepaFormat);
                    ++i;
                }

                return ((string[])vSepaFormats.ToArray(typeof(string)));
            }
        }

        /** Finds the SEPA pain Format that the financial institution supports for the SEPA account 
         * information request that contains the specified official Payment Initialization tag (pain). 
         * @param sPainTag string with the official Payment Initialization Format tag (pain). 
         * It must not be empty string or <i>null</i>.
         * @return String with supported format with the Payment Initialization Format tag as a substring.
         * Otherwise <i>null</i> if none match.
         */
        public string FindSupportedSepaFormat(string sPainTag)
        {
            if (sPainTag == null)
                throw new ArgumentNullException();
            // An empty tag would match the first format, because IndexOf of an empty string
            // returns 0.
            if (sPainTag == "")
                throw new ArgumentException();

            string sSepaFormat = null;
            int i = SegmentVersion == 1 ? 4 : 5;
            do
            {
                sSepaFormat = GetStringParameter(i);
                ++i;
            }
            while (sSepaFormat != null && sSepaFormat.IndexOf(sPainTag) < 0);
            return (sSepaFormat);
        }

        /** Builds the FinSepaAcctInfo order. 
         * @param aOrderAcct  FinAcct object in the FinSepaAcctInfo request 
         * that identifies the account. May be <i>null</i> if the institution supports requests for all domestic accounts.
         * @param nMaxNoEntries integer that specifies the maximum number of entries per response
         * or set to zero to use the financial institution's default amount.
         * @param sScrollRef string with the SEPA scroll reference (continuation key) returned from a previous FinSepaAcctInfo 
         * response. Set to <i>null</i> if this is the first message of the inquiry.
         * @return object containing the request string and information about the builder's parameters.
         * @see FinSepaAcctInfo
         * @since Version 4.3
         */
        public FinSepaAcctInfo Build(FinAcct aOrderAcct, int nMaxNoEntries, string sScrollRef)
        {
            FinSegment aOrderSegment = BuildOrderSegment(aOrderAcct);

            // A version 1 segment has no elements for these values, so they are ignored there.
            if (aOrderSegment.Version > 1)
            {
                // Zero or a negative count leaves the element unset and the institution's default
                // applies.
                if (nMaxNoEntries > 0)
                    aOrderSegment.SetIntegerElement(3, 1, nMaxNoEntries);
                if (sScrollRef != null)
                    aOrderSegment.SetStringElement(4, 1, sScrollRef);
            }

            // A null account marks the request as covering all domestic accounts.
            return (new FinSepaAcctInfo(m_aContact, aOrderSegment, aOrderAcct == null));
        }

        /** @name Constructor */
        //@{
        /**  Constructs a FinSepaAcctInfoBuilder object that initializes its parameters from the 
         * financial institution's Bank Parameter Data (BPD). 
         * @param aContact FinContact object that identifies the financial institution.
         * @since Version 4.3
         */
        public FinSepaAcctInfoBuilder(FinContact aContact)
            : base(aContact, FinAcctTypeClass.Giro)
        {
            m_aContact = aContact;

            // Both segment versions are accepted; the getters and Build check SegmentVersion or
            // Version where the layouts differ.
            FinOrderSegmentInfo[] aOrderSegmentInfoArray = 
            {
                new FinOrderSegmentInfo("HKSPA", "HISPAS", 2, 300),
                new FinOrderSegmentInfo("HKSPA", "HISPAS", 1, 300),
            };
            Init(aOrderSegmentInfoArray);   
        }
        //@}
        //@cond PRIVATE, INTERNAL


        //
        //  Member variables
        //
        FinContact m_aContact;
    }
}
