namespace SoldaZa.Presentation.Boost;

/// <summary>A no-op <see cref="ICpuCalibrationSampler"/> -- the "no calibration data" value,
/// and a caller's way to disable sampling outright. A shared
/// `Instance` singleton, matching NoOpCpuAffinity's own convention.</summary>
public sealed class NullCpuCalibrationSampler : ICpuCalibrationSampler
{
    /// <summary>
    /// Private so Instance stays the only object of this type.
    /// </summary>
    private NullCpuCalibrationSampler() { }

    public static NullCpuCalibrationSampler Instance { get; } = new();

    /// <summary>
    /// Completes synchronously with the shared empty calibration, ignoring the layout and never
    /// observing cancellation, so an already-cancelled token still yields a result.
    /// </summary>
    public Task<CpuCalibration> CalibrateAsync(CpuLayout layout, CancellationToken cancellationToken)
        => Task.FromResult(CpuCalibration.Empty);
}
