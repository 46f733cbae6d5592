namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Result of a completed speed test.
/// Values are in Mbit/s.
/// </summary>
public sealed record SpeedTestResult(double DownloadMbps, double UploadMbps, long MeasuredAtUnixMs)
{
    /// <summary>
    /// Converts the result to a line capacity.
    /// </summary>
    public LineCapacity ToCapacity() => new(DownloadMbps, UploadMbps, MeasuredAtUnixMs);
}

/// <summary>
/// Progress of the test: the current phase and, when known, the measured rate in Mbit/s.
/// </summary>
public sealed record SpeedTestProgress(SpeedTestPhase Phase, double? Rate);
