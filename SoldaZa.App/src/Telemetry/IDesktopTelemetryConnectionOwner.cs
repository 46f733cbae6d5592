/*
 * An owner exposes a connection generation counter and a cancellable async call that ensures a
 * connection.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SoldaZa.App.Telemetry;

public interface IDesktopTelemetryConnectionOwner
{
    long ConnectionGeneration { get; }
    Task EnsureConnectedAsync(CancellationToken cancellationToken);
}
