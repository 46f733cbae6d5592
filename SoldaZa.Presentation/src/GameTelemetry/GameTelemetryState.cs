/*
 * Contracts for game telemetry collection and delivery. The gateway configures collection for an
 * owner, observes a game process and reads state by revision with a bounded wait in milliseconds.
 * The API sends a batch either under an account access token or as a guest. The delivery result
 * that either send returns is the type CompleteAsync takes back, together with the batch, so the
 * gateway learns how that batch ended.
 */
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.GameTelemetry;

public enum GameTelemetryOwnerKind
{
    Restoring,
    Guest,
    Account
}

public interface IGameTelemetryApi : IDisposable
{
    Task<GameTelemetryDeliveryResult> SendAsync(string accessToken, GameTelemetryBatch batch, CancellationToken token);

    /// <summary>
    /// A guest send is keyed by an install identifier instead of an access token.
    /// </summary>
    Task<GameTelemetryDeliveryResult> SendGuestAsync(string installId, GameTelemetryBatch batch, CancellationToken token);
}

public interface IGameTelemetryGateway : IAsyncDisposable
{
    Task<GameTelemetryState> ConfigureAsync(bool? enabled, string owner, bool guest, string version, CancellationToken token);

    Task<GameTelemetryState> ObserveAsync(string context, ProcessRef process, CancellationToken token);

    Task<GameTelemetryState> ReadAsync(string context, ulong revision, uint waitMs, CancellationToken token);

    Task<GameTelemetryState> CompleteAsync(string context, GameTelemetryBatch batch,
        GameTelemetryDeliveryResult result, CancellationToken token);
}
