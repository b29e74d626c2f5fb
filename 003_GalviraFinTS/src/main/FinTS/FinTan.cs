using System;

namespace Galvira.FinTS
{
  /// <summary>
  /// Represents a user's TAN order.
  /// </summary>
  public class FinTan : FinOrder
  {
    /// <summary>
    /// Non-null only for process 2, where this order's response segments are passed on to it.
    /// </summary>
    FinOrder m_aAssocOrder;
    int m_nTanProcess;
    FinTanInfo m_aTanInfo;
    FinChallengeInfo m_aChallengeInfo;

    /// <summary>
    /// Constructor to be called from FinOrder class only.
    /// </summary>
    /// <param name="aAssocOrder">Order that needs to be TANed.
    /// Set to null for authorization of TAN orders.</param>
    /// <param name="nTanProcess">TAN process.</param>
    /// <param name="aTanOrderSegment">TAN order segment (HKTAN).</param>
    /// <param name="aTanBuilder">Helper object for composing the TAN order segment.</param>
    internal FinTan(FinOrder aAssocOrder, int nTanProcess, FinSegment aTanOrderSegment, FinTanBuilder aTanBuilder)
      : base(aTanOrderSegment)
    {
      m_aAssocOrder = aAssocOrder;
      m_nTanProcess = nTanProcess;
    }


    /// <summary>
    /// Associated order for a process 2 TAN.
    /// </summary>
    public FinOrder AssociatedOrder
    {
      get { return m_aAssocOrder; }
    }


    public int TanProcess
    {
      get { return m_nTanProcess; }
    }


    public FinTanInfo TanInfo
    {
      get { return m_aTanInfo; }
    }


    public FinChallengeInfo ChallengeInfo
    {
      get { return m_aChallengeInfo; }
    }


    /// <summary>
    /// Called when execution completed; evaluates the HITAN response segments.
    /// </summary>
    protected override void OnExecuteComplete() 
    {
      // Each HITAN segment replaces the TanInfo and ChallengeInfo built so far, so the last HITAN
      // wins.
      foreach (FinSegment aSegment in this.ResponseSegments) {
        if (aSegment.Type == "HITAN") {
          int nTanProcess = aSegment.GetIntegerElement(2, 1);
          m_aTanInfo = new FinTanInfo();
          m_aChallengeInfo = new FinChallengeInfo();
          FinByteBuffer aOrderSegHash = aSegment.GetBinaryElement(3, 1);
          if (aOrderSegHash != null) {
            m_aTanInfo.OrderSegmentHash = aOrderSegHash.ToArray();
          }
          m_aTanInfo.OrderRef = aSegment.GetStringElement(4, 1);
          // Element positions from 5 on depend on the segment version, so nNextEle tracks the next
          // position.
          int nNextEle = 5;
          string sChallenge = aSegment.GetStringElement(nNextEle, 1); // CHLGUC + CHLGTEXT compat.
          ++nNextEle;
          // The challenge text may embed HHDUC as "CHLGUC  ", a 4-digit length, the data, then
          // optionally "CHLGTEXT" and 4 more characters. For example, "CHLGUC
          // 0003abcCHLGTEXT0005hello" gives HHDUC "abc" and challenge "hello". A non-numeric
          // length parses as 0 and leaves the text whole.
          if (sChallenge != null && sChallenge.StartsWith("CHLGUC  ") && sChallenge.Length > 12) 
          {
            int nLengthHHDUC = FinUtil.TryParseInt32(sChallenge.Substring(8, 4), 0);
            if (nLengthHHDUC > 0 && sChallenge.Length > 12+nLengthHHDUC) 
            {
              m_aChallengeInfo.ChallengeHHDUC = sChallenge.Substring(12, nLengthHHDUC);
              sChallenge = sChallenge.Substring(12+nLengthHHDUC);
              if (sChallenge.StartsWith("CHLGTEXT") && sChallenge.Length > 12) 
              {
                sChallenge = sChallenge.Substring(12);
              }
            }
          }
          m_aChallengeInfo.Challenge = sChallenge;
          // From version 4 on, HHDUC is a separate binary element and overrides any value taken
          // from the text.
          if (aSegment.Version >= 4) { // CHLGUC
            FinByteBuffer aChallengeHHDUC = aSegment.GetBinaryElement(nNextEle, 1);
            ++nNextEle;
            if (aChallengeHHDUC != null) {
              m_aChallengeInfo.ChallengeHHDUC = aChallengeHHDUC.ToString();
            }
          }
          m_aChallengeInfo.ChallengeExpiryDate = aSegment.GetDateElement(nNextEle, 1);
          m_aChallengeInfo.ChallengeExpiryTime = aSegment.GetTimeElement(nNextEle, 2);
          ++nNextEle;
          m_aTanInfo.TanListNumber = aSegment.GetStringElement(nNextEle, 1);
          ++nNextEle;
          // Version 1 carries TAN extra info at this position. Later versions carry BEN instead,
          // and version 3 and above add the media name after it.
          if (aSegment.Version == 1) { // TANGNR
            m_aTanInfo.TanExtraInfo = aSegment.GetStringElement(nNextEle, 1);
            ++nNextEle;
          }
          else { // BEN+TNAME
            m_aTanInfo.BEN = aSegment.GetStringElement(nNextEle, 1);
            ++nNextEle;
            if (aSegment.Version >= 3) { // TNAME
              m_aTanInfo.TanMediaName = aSegment.GetStringElement(nNextEle, 1);
              ++nNextEle;
            }
          }
        }
        else if (m_aAssocOrder != null && m_nTanProcess == 2) // customer response to a process 2 TAN HICAZ/.../HITAN !
        {
          // In process 2 every non-HITAN segment is the associated order's own response.
          m_aAssocOrder.AddResponseSegment(aSegment);
        }
      }
      // This runs after all segments have been forwarded, so the associated order has its full
      // response before it is marked executed.
      if (m_aAssocOrder != null && m_nTanProcess == 2) // customer response to a process 2 TAN HICAZ/.../HITAN !
      {
        m_aAssocOrder.SetStatusSegment(this.StatusSegment);
        m_aAssocOrder.SetExecuted();
      }
    }

  } // FinTan
}
