/*
 * GPU preference modes, outcomes of writing a calibration report, and a per-executable store that
 * reads and writes GPU preferences.
 */
namespace SoldaZa.Presentation;

public enum GpuPreferenceMode
{
    SystemDecides,
    PowerSaving,
    HighPerformance
}

public enum GpuCalibrationReportWriteResult
{
    Unchanged,
    Written,
    AccessDenied,
    IoError
}

public interface IGpuPreferenceStore
{
    bool IsAvailable { get; }

    GpuPreferenceMode? Read(string imagePath);

    ShellActionResult Write(string imagePath, GpuPreferenceMode mode);
}
