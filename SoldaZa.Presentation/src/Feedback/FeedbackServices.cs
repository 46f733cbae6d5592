/*
 * Feedback code reaches the network, the native diagnostics store and local disk only through
 * these three abstractions: an API that sends one report under an access token, a diagnostics
 * gateway that sets consent and reads rows, and an outbox store that loads and saves queue entries
 * and samples as whole lists.
 */
namespace SoldaZa.Presentation.Feedback;

public interface IFeedbackApi : IDisposable
{
    Task<FeedbackReceipt> SendAsync(string accessToken, FeedbackReport report, CancellationToken token);
}

public interface IFeedbackDiagnosticsGateway
{
    bool IsConnected { get; }

    long ConnectionGeneration { get; }

    Task<SoldaZa.Contracts.V1.FeedbackConsentResult> SetConsentAsync(bool enabled, CancellationToken token);

    Task<SoldaZa.Contracts.V1.FeedbackDiagnosticsResult> ReadAsync(
        string instance, ulong sequence, uint limit, CancellationToken token);
}

public interface IFeedbackOutboxStore : IDisposable
{
    IReadOnlyList<FeedbackQueueEntry> Load();

    void Save(IReadOnlyList<FeedbackQueueEntry> entries);

    IReadOnlyList<FeedbackSample> LoadSamples();

    void SaveSamples(IReadOnlyList<FeedbackSample> samples);
}
