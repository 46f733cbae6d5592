/*
 * Declares the asynchronous, cancellable step that turns a CPU layout into a calibration.
 */
namespace SoldaZa.Presentation.Boost;

public interface ICpuCalibrationSampler
{
    Task<CpuCalibration> CalibrateAsync(CpuLayout layout, CancellationToken cancellationToken);
}
