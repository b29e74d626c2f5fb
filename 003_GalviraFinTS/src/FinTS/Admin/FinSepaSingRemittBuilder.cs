namespace Galvira.FinTS
{
/// <summary>
/// Order builder class for SEPA credit transfer orders.
/// </summary>

public class FinSepaSingRemittBuilder : FinSepaSingOrderBuilder
{
    /// <summary>
    /// Fixes the pain tag for every instance and registers HKCCS as the only order segment.
    /// </summary>
    public FinSepaSingRemittBuilder(FinContact aContact)
        : base(aContact, "pain.001.001.02")
    {
        FinOrderSegmentInfo[] arOrderSegInfos = {
            new FinOrderSegmentInfo("HKCCS", "HICCSS", 1, 300),
        };
        Init(arOrderSegInfos);
    }
}

} // namespace
