/*
 * Builds an HKKAZ order segment that asks for account movements of one account over a date range.
 * The constructor passes Init a table of HKKAZ/HIKAZS entries for segment versions 6, 5 and 4, and
 * the properties read HIKAZS parameters through the base class. Build fills element 3 with the
 * all-accounts flag for version 5 and later, or with the account currency for older versions, and
 * then adds the optional values.
 */
using Galvira.Swift;

namespace Galvira.FinTS {
//
// FinAcctMvmtsSpecifiedPeriod
//
//  HKKAZ Kontoumsätze (S.1616) 
//  HIKAZS Kontoumsätze Parameter (S.740)
//

public class FinAcctMvmtsSpecifiedPeriodBuilder : FinOrderBuilder {

    public int AcctMvmtDataCutoff { get { return GetIntegerParameter(1); } }  // in days
    public bool MaxEntriesAllowed { get { return GetBoolParameter(2); } }

    /// <summary>
    /// Parameter 3 is read only from version 5 on, so below that this is always false; Build
    /// likewise writes the all-accounts flag only for version 5 and later.
    /// </summary>
    public bool AllAcctAllowed { get { 
        return (SegmentVersion>=5 && GetBoolParameter(3)); 
    } }


    public FinAcctMvmtsSpecifiedPeriod Build(FinAcct aOrderAcct, bool fAllAcct, SwiftDate aStartDate, SwiftDate aEndDate, 
        int nMaxNoEntries, string sScrollRef) {

        FinSegment aOrder = BuildOrderSegment(aOrderAcct);

        if (SegmentVersion>=5) {
            aOrder.SetBoolElement(3, 1, fAllAcct);
        } else {
            aOrder.SetStringElement(3, 1, aOrderAcct.Currency);
        }

        // Optional values are left out of the segment: a null date, an entry limit of zero or less
        // and a null scroll reference each leave their element unset.
        if (!aStartDate.IsNull)  aOrder.SetDateElement(4, 1, aStartDate);
        if (!aEndDate.IsNull)  aOrder.SetDateElement(5, 1, aEndDate);

        if (nMaxNoEntries>0)  aOrder.SetIntegerElement(6, 1, nMaxNoEntries);
        if (sScrollRef!=null)  aOrder.SetStringElement(7, 1, sScrollRef);

        return new FinAcctMvmtsSpecifiedPeriod(aOrder);
    }


    public FinAcctMvmtsSpecifiedPeriodBuilder(FinContact aContact) : 
        base(aContact, FinAcctTypeClass.Giro)   // applied only to Giro accounts
    {
        FinOrderSegmentInfo[] vOrderInfo = new FinOrderSegmentInfo[] {
                new FinOrderSegmentInfo("HKKAZ", "HIKAZS", 6, 300),
                new FinOrderSegmentInfo("HKKAZ", "HIKAZS", 5, 220),
                new FinOrderSegmentInfo("HKKAZ", "HIKAZS", 4, 210),
                new FinOrderSegmentInfo("HKKAZ", "HIKAZS", 4, 201)
        };
        Init(vOrderInfo);
    }

}  // class

}  // namespace
