/*
 * Turns a block of DTAUS-style file data into a FinTS multi-order segment for a giro account.
 * Build reads the totals from the final 128-byte record to derive the order amount in euros and a
 * challenge parameter, then BuildSegment embeds the whole data block in the order segment. The
 * parameter properties read the bank's limits and text keys by position from the segment
 * parameters.
 */
using System;
using System.Text;

using Galvira.Swift;

namespace Galvira.FinTS
{
  /// <summary>
  /// Auftragserstellung inklusive Header.
  /// </summary>
  public abstract class FinMultOrderBuilder : FinOrderBuilder
  {
    protected FinMultOrderBuilder(FinContact aContact) : base(aContact, FinAcctTypeClass.Giro)
    {
    }

    public int MaxNoCrecs
    {
      get => GetIntegerParameter(1);
    }

    public int MaxNoPaymtPurposeLines
    {
      get => GetIntegerParameter(2);
    }

    /// <summary>
    /// Parameters from position 3 up to ParameterCount are text keys; with ParameterCount 5 the
    /// result holds parameters 3, 4 and 5.
    /// </summary>
    public string[] SupportedTextKeys
    {
      get
      {
        int num = ParameterCount - 2;
        string[] supportedTextKeys = new string[num];
        for (int index = 0; index < num; ++index)
          supportedTextKeys[index] = GetStringParameter(index + 3);
        return supportedTextKeys;
      }
    }

    public virtual FinMultOrder Build(FinAcct aOrderingCustAcct, FinByteBuffer aDataBuffer)
    {
      if (aOrderingCustAcct == null || aDataBuffer == null)
        throw new ArgumentNullException();
      // The data must contain at least one full 128-byte record, since the totals are read from
      // the last one.
      if (aDataBuffer.Length < 128 /*0x80*/)
        throw new ArgumentException();
      if (!IsSupported)
        throw new InvalidOperationException();
      // Offset of the last 128 bytes of the buffer; the account-number sum sits 30 bytes in (17
      // characters) and the amount sum 64 bytes in (13 characters).
      int nERecordOffset = aDataBuffer.Offset + aDataBuffer.Length - 128 /*0x80*/;
      byte[] bytes = aDataBuffer.Bytes;
      string sAcctNoSum = Encoding.ASCII.GetString(bytes, nERecordOffset + 30, 17);
      string sAmtSum = Encoding.ASCII.GetString(bytes, nERecordOffset + 64 /*0x40*/, 13);
      Decimal dCents = SwiftAmt.Parse(sAmtSum);
      // The amount sum is in cents, so a parsed 12345 becomes 123.45 EUR.
      Decimal dAmt = dCents / 100M;
      // Leading zeros are dropped and at most ten characters kept, e.g. "00000001234567890" gives
      // "1234567890".
      string sChallengeParam = sAcctNoSum.TrimStart('0');
      if (sChallengeParam.Length > 10)
        sChallengeParam = sChallengeParam.Substring(0, 10);
      FinSegment segment = BuildSegment(aOrderingCustAcct, aDataBuffer);
      return new FinMultOrder(segment)
      {
        OrderAmount = new SwiftAmt(dAmt, "EUR"),
        OrderChallengeClass = 50,
        OrderChallengeParameter = sChallengeParam
      };
    }

    protected FinSegment BuildSegment(FinAcct aOrderingCustAcct, FinByteBuffer aDataBuffer)
    {
      FinSegment segment;
      int nDEG;
      // From version 220 the ordering account goes into the segment and the data moves from
      // element group 2 to group 3.
      if (FinTSVersion >= 220)
      {
        segment = BuildOrderSegment(aOrderingCustAcct);
        nDEG = 3;
      }
      else
      {
        segment = BuildOrderSegment();
        nDEG = 2;
      }
      segment.SetBinaryElement(nDEG, 1, aDataBuffer);
      return segment;
    }
  }
}
