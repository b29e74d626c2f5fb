/*
 * Builds multi-debit orders: a remittance is serialised as DTAUS customer-debit data and handed
 * with its ordering account to the shared multi-order Build.
 */
namespace Galvira.FinTS
{
  public class FinMultDirDebBuilder : FinMultOrderBuilder
  {
    public FinMultOrder Build(FinRemitt aDebit)
    {
      byte[] bytes = FinDtaBuilder.GenerateDTAUS(aDebit, FinDtaBase.DtausType.CustomerDebit).ToBytes();
      FinByteBuffer aDataBuffer = new FinByteBuffer(bytes);
      return Build(aDebit.OrderingCustAcct, aDataBuffer);
    }

    public FinMultDirDebBuilder(FinContact aContact) : base(aContact)
    {
      // Registers four variants of the same HKSLA/HISLAS segment pair, each with its own pair of
      // numbers, for the base class to choose from.
      Init(new FinOrderSegmentInfo[4]
      {
        new FinOrderSegmentInfo("HKSLA", "HISLAS", 6, 300),
        new FinOrderSegmentInfo("HKSLA", "HISLAS", 5, 220),
        new FinOrderSegmentInfo("HKSLA", "HISLAS", 4, 210),
        new FinOrderSegmentInfo("HKSLA", "HISLAS", 3, 201)
      });
    }
  }
}
