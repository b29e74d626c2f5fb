/// <summary>
/// Holds a chart title and a lower and upper decimal limit, defaulting to 15 and 30, plus a Scale
/// that nothing in this class sets.
/// </summary>
public sealed class ChartLimits
{
    public string Title;
    public float Scale;
    public decimal LowerLimit = new decimal(15);
    public decimal UpperLimit = new decimal(30);

    public ChartLimits(string title, decimal lowerLimit, decimal upperLimit)
    {
        UpperLimit = upperLimit;
        LowerLimit = lowerLimit;
        Title = title;
    }
}
