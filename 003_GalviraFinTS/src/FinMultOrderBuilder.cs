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
      if (aDataBuffer.Length < 128 /*0x80*/)
        throw new ArgumentException();
      if (!IsSupported)
        throw new InvalidOperationException();
      int num1 = aDataBuffer.Offset + aDataBuffer.Length - 128 /*0x80*/;
      byte[] bytes = aDataBuffer.Bytes;
      string str1 = Encoding.ASCII.GetString(bytes, num1 + 30, 17);
      string str2 = Encoding.ASCII.GetString(bytes, num1 + 64 /*0x40*/, 13);
      Decimal num2 = SwiftAmt.Parse(str2);
      Decimal num3 = num2 / 100M;
      string str3 = str1.TrimStart('0');
      if (str3.Length > 10)
        str3 = str3.Substring(0, 10);
      FinSegment segment = BuildSegment(aOrderingCustAcct, aDataBuffer);
      return new FinMultOrder(segment)
      {
        OrderAmount = new SwiftAmt(num3, "EUR"),
        OrderChallengeClass = 50,
        OrderChallengeParameter = str3
      };
    }

    protected FinSegment BuildSegment(FinAcct aOrderingCustAcct, FinByteBuffer aDataBuffer)
    {
      FinSegment segment;
      int num;
      if (FinTSVersion >= 220)
      {
        segment = BuildOrderSegment(aOrderingCustAcct);
        num = 3;
      }
      else
      {
        segment = BuildOrderSegment();
        num = 2;
      }
      segment.SetBinaryElement(num, 1, aDataBuffer);
      return segment;
    }
  }
}
