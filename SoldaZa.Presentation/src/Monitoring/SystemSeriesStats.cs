namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Summary statistics of one in-memory system metric series: median, 95th
/// percentile, maximum, sample count and mean.
/// </summary>
public sealed record SystemSeriesStats(
    double Median,
    double P95,
    double Max,
    int SampleCount,
    double Mean);
