/*
 * Runs a cancellable speed test with optional progress; the result may be null.
 */
namespace SoldaZa.Presentation.Monitoring;

public enum SpeedTestPhase
{
    Idle,
    Download,
    Upload
}

public interface ISpeedTestClient
{
    Task<SpeedTestResult?> RunAsync(IProgress<SpeedTestProgress>? progress, CancellationToken cancellationToken);
}
