/*
 * Samplers for system telemetry and network counters, plus an asynchronous scan of interrupt load.
 */
namespace SoldaZa.Presentation;

public interface ISystemTelemetrySampler
{
    SystemTelemetrySnapshot Sample();
}

public interface INetworkCountersSampler
{
    NetworkCountersSnapshot Sample();
}

public interface IInterruptLoadSampler
{
    Task<IReadOnlyList<InterruptLoadSample>> ScanAsync(CancellationToken cancellationToken);
}
