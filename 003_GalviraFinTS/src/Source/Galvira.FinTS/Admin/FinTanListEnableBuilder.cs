/*
 * Builds the order that enables a user's TAN list. The constructor picks the version of the DKTLF
 * segment from the contact's security function. The two properties read the bank parameter segment
 * to tell whether a list number and a TAN must be supplied. Both properties throw
 * InvalidOperationException until a bank parameter segment is available.
 */
using System;

namespace Galvira.FinTS
{
/// <summary>
/// The FinTanListEnableBuilder class builds a FinOrder object for enabling a
/// TAN list of the user.
/// </summary>

public class FinTanListEnableBuilder : FinOrderBuilder
{
    public bool TanListNoReqd {
        get {
            if (BankParamSegment == null) {
                throw new InvalidOperationException();
            }
            // For a DITLFS parameter segment the first parameter is a boolean. Otherwise it is an
            // integer code, where 2 or 3 means the list number is required.
            if (BankParamSegment.Type == "DITLFS") {
                return GetBoolParameter(1);
            }
            int n = GetIntegerParameter(1);
            return (n == 2 || n == 3);
        }
    }

    public bool TanListTanReqd {
        get {
            if (BankParamSegment == null) {
                throw new InvalidOperationException();
            }
            if (BankParamSegment.Type == "DITLFS") {
                return true;
            }
            // With the integer code, 1 requires only a TAN, 2 only the list number, and 3 both; a
            // DITLFS segment always requires a TAN.
            int n = GetIntegerParameter(1);
            return (n == 1 || n == 3);
        }
    }

    public FinTanListEnableBuilder(FinContact aContact)
        : base(aContact, FinAcctTypeClass.Giro)
    {
        int nSecFunc = aContact.SecurityFunction;
        // Security functions 900 through 997 select version 2 of DKTLF, and all others select
        // version 1; HKTLF stays at version 1 in both cases.
        if (nSecFunc >= 900 && nSecFunc <= 997) {
            FinOrderSegmentInfo[] aSegInfoList = {
                new FinOrderSegmentInfo("HKTLF", "HITLFS", 1, 300),
                new FinOrderSegmentInfo("DKTLF", "DITLFS", 2, 220),
            };
            Init(aSegInfoList);
        } else {
            FinOrderSegmentInfo[] aSegInfoList = {
                new FinOrderSegmentInfo("HKTLF", "HITLFS", 1, 300),
                new FinOrderSegmentInfo("DKTLF", "DITLFS", 1, 220),
            };
            Init(aSegInfoList);
        }
    }

    public FinOrder Build(string sTanListNo, string sTanListTan) {
        FinSegment aOrderSeg = BuildOrderSegment();
        // A null argument leaves its element unset. The TAN goes into element 2 and the list
        // number into element 3.
        if (sTanListTan != null) {
            aOrderSeg.SetStringElement(2, 1, sTanListTan);
        }
        if (sTanListNo != null) {
            aOrderSeg.SetStringElement(3, 1, sTanListNo);
        }
        return new FinOrder(aOrderSeg);
    }
}

} // namespace
