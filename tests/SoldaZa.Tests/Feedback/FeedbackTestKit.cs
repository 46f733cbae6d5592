/*
 * Helpers shared by the feedback tests: an HTTP handler that answers with a function and records
 * every request along with its body, a clock with a settable time, an outbox that lives in memory,
 * and a polling wait for conditions set by background work.
 */
using System.Net;
using System.Text;
using SoldaZa.Presentation.Feedback;

namespace SoldaZa.Tests.Feedback;

/// <summary>An HTTP service played by a function; every request is kept with its body.</summary>
internal sealed class ScriptedHandler(Func<HttpRequestMessage, string, HttpResponseMessage> answer) : HttpMessageHandler
{
    public List<(HttpRequestMessage Request, string Body)> Requests { get; } = [];

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
    {
        // The body is read before the answer function runs, so that function can branch on it; a
        // request without content records an empty string.
        var body = request.Content is null ? "" : await request.Content.ReadAsStringAsync(token);
        // The lock guards the list, because requests can arrive from background work while a test
        // is reading it.
        lock (Requests) Requests.Add((request, body));
        return answer(request, body);
    }

    public static HttpResponseMessage Json(HttpStatusCode status, string json) =>
        new(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
}

/// <summary>
/// Time is whatever Now is set to; the clock never advances on its own.
/// </summary>
internal sealed class ManualTime(DateTimeOffset now) : TimeProvider
{
    public DateTimeOffset Now { get; set; } = now;
    public override DateTimeOffset GetUtcNow() => Now;
}

internal sealed class MemoryOutbox : IFeedbackOutboxStore
{
    /// <summary>
    /// Save replaces the list with a copy, and the sample methods keep nothing.
    /// </summary>
    public List<FeedbackQueueEntry> Entries { get; private set; } = [];
    public IReadOnlyList<FeedbackQueueEntry> Load() => Entries;
    public void Save(IReadOnlyList<FeedbackQueueEntry> entries) => Entries = entries.ToList();
    public IReadOnlyList<FeedbackSample> LoadSamples() => [];
    public void SaveSamples(IReadOnlyList<FeedbackSample> samples) { }
    public void Dispose() { }
}

internal static class Until
{
    /// <summary>
    /// The condition is checked before each 20 ms delay against the wall clock, and a
    /// TimeoutException is thrown once seconds have passed without it holding.
    /// </summary>
    public static async Task TrueAsync(Func<bool> condition, int seconds = 15)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("condition not reached");
            await Task.Delay(20);
        }
    }
}
