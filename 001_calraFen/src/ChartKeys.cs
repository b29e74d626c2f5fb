/// <summary>
/// Period of a chart's steps, in months
/// </summary>
public enum ChartSeriesKey
{
    VMonth = 1,
    VQuarter = 3,
    VHalfYear = 6,
    VYear = 12
}

/// <summary>
/// Kind of a breakdown chart
/// </summary>
public enum ChartFilterOptions
{
    Bar,
    Pie,
    PiePercent,
    Thumbnail
}
