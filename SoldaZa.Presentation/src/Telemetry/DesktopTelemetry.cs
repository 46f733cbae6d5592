/*
 * Desktop telemetry contracts. A backend reads one source at a time for a mask of wanted fields. A
 * control interface sets the responsiveness period and releases the backend. A sampler reads
 * responsiveness in milliseconds and takes its own probe period.
 */
namespace SoldaZa.Presentation.Telemetry;

public enum MetricState
{
    Fresh,
    Paused,
    Unavailable,
    Unsupported,
    Error
}

public enum TelemetryConsumer
{
    MainWindow,
    Widget
}

/// <summary>
/// Fields combine as bits, so one read can ask for several: Cpu | Gpu | Frames is 19.
/// </summary>
[Flags]
public enum TelemetryFields
{
    None = 0,
    Cpu = 1,
    Gpu = 2,
    Network = 4,
    CpuThermal = 8,
    Frames = 16,
    Memory = 32,
    Responsiveness = 64
}

public enum TelemetrySource
{
    Cpu,
    Gpu,
    Network,
    Service,
    Responsiveness
}

public interface IDesktopTelemetryBackend
{
    Task<SourceReading> ReadAsync(TelemetrySource source, TelemetryFields fields, CancellationToken cancellationToken);
}

public interface IDesktopTelemetryBackendControl
{
    void SetResponsivenessPeriod(TimeSpan? period);

    Task ReleaseAsync(CancellationToken cancellationToken);
}

public interface IResponsivenessSampler
{
    double? ReadResponsivenessMilliseconds();

    void SetResponsivenessProbePeriod(TimeSpan? period);
}
