/*
 * Runs a download-then-upload throughput test, returning both rates or null. RunAsync runs
 * MeasureAsync once per phase. Each MeasureAsync starts Connections transfer tasks that share one
 * ByteCounter, one SpeedTestSizeLadder and one linked token. While those tasks run, RunWindowAsync
 * samples the counter and reports live rates. The window's totals then go to
 * SpeedTestMath.RateFromWindow. A disposed client, a null phase or a caught network or
 * cancellation exception yields null, and Idle is reported at the end in every case.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.App;

// User-initiated speedtest against Cloudflare's edge speedtest endpoints.
// Download uses GET https://speed.cloudflare.com/__down?bytes=N and upload
// uses POST https://speed.cloudflare.com/__up. The test runs a download
// phase and then an upload phase with four parallel transfer tasks; each
// phase measures aggregate throughput over a two-second warmup plus a
// six-second measurement window. A transfer whose request fails advances
// the size ladder to its next size. Task wait time is capped by the
// windowToken's eight-second cancel-after.
public sealed class CloudflareSpeedTestClient : ISpeedTestClient
{
    private const string DownloadUrl = "https://speed.cloudflare.com/__down?bytes=";
    private const string UploadUrl = "https://speed.cloudflare.com/__up";

    // Four parallel transfer tasks per phase; phase serialisation means only
    // one phase runs at a time, so concurrency stays bounded at four for the
    // whole test.
    private const int Connections = 4;

    private static readonly TimeSpan ProgressInterval = TimeSpan.FromMilliseconds(400);
    private const double WarmupSeconds = 2.0;
    private const double MeasureSeconds = 6.0;
    private const int ChunkBytes = 128 * 1024;
    private readonly HttpClient _client;
    private bool _disposed;

    public CloudflareSpeedTestClient()
    {
        // Each request may run up to 60 seconds, but the eight-second window token normally
        // cancels transfers well before that.
        _client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
    }

    public async Task<SpeedTestResult?> RunAsync(
        IProgress<SpeedTestProgress>? progress,
        CancellationToken cancellationToken)
    {
        // After Dispose the HttpClient is already disposed, so the run returns null instead of
        // sending requests.
        if (_disposed)
        {
            return null;
        }

        try
        {
            double? download = await MeasureAsync(
                SpeedTestPhase.Download,
                SpeedTestSizeLadder.DownloadSizes,
                DownloadOneAsync,
                progress,
                cancellationToken).ConfigureAwait(false);
            // A failed download skips the upload phase entirely, so a result always carries both
            // rates or there is none.
            if (download is null)
            {
                return null;
            }

            double? upload = await MeasureAsync(
                SpeedTestPhase.Upload,
                SpeedTestSizeLadder.UploadSizes,
                UploadOneAsync,
                progress,
                cancellationToken).ConfigureAwait(false);
            if (upload is null)
            {
                return null;
            }

            return new SpeedTestResult(
                download.Value,
                upload.Value,
                DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        }
        catch (Exception exception) when (
            exception is HttpRequestException
            or IOException
            or OperationCanceledException)
        {
            // Only network, I/O and cancellation errors become null; any other exception type
            // propagates to the caller.
            return null;
        }
        finally
        {
            // This runs in finally, so listeners go back to Idle after success, after a null
            // result and even when an exception escapes.
            progress?.Report(new SpeedTestProgress(SpeedTestPhase.Idle, Rate: null));
        }
    }

    private async Task<double?> MeasureAsync(
        SpeedTestPhase phase,
        IReadOnlyList<long> sizes,
        Func<ByteCounter, SpeedTestSizeLadder, CancellationToken, Task> transfer,
        IProgress<SpeedTestProgress>? progress,
        CancellationToken cancellationToken)
    {
        // A null rate announces the phase before any sample exists.
        progress?.Report(new SpeedTestProgress(phase, Rate: null));
        ByteCounter counter = new();
        SpeedTestSizeLadder ladder = new(sizes);
        // The link lets caller cancellation stop the phase, and eight seconds covers the 2 s
        // warmup plus the 6 s measurement, so transfers stop about when sampling ends.
        CancellationTokenSource window = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        window.CancelAfter(TimeSpan.FromSeconds(8));

        Task[] transfers = new Task[Connections];
        for (int i = 0; i < Connections; i++)
        {
            // The transfers start before sampling, so connections ramp up during warmup, whose
            // bytes are excluded later.
            transfers[i] = transfer(counter, ladder, window.Token);
        }

        try
        {
            WindowResult? measurement = await RunWindowAsync(phase, counter, progress, window.Token).ConfigureAwait(false);
            foreach (Task task in transfers)
            {
                try
                {
                    // Each task is awaited so its fault is observed. Network, I/O and cancellation
                    // errors are dropped because the window token cancels every transfer at the
                    // end anyway.
                    await task.ConfigureAwait(false);
                }
                catch (Exception exception) when (
                    exception is HttpRequestException or IOException or OperationCanceledException)
                {
                }
            }

            // This checks the caller's token, not the window's: window expiry is the normal end,
            // so only outside cancellation discards the measurement.
            if (cancellationToken.IsCancellationRequested || measurement is null)
            {
                return null;
            }

            WindowResult result = measurement.Value;
            return SpeedTestMath.RateFromWindow(
                result.TotalBytes,
                result.TotalSeconds,
                result.TailBytes,
                result.TailSeconds);
        }
        finally
        {
            // Disposal waits until every transfer has finished, since they all held this token.
            window.Dispose();
        }
    }

    /// <summary>
    /// Total fields cover the whole measurement window; Tail fields cover the stretch from the
    /// anchor taken near its midpoint to the end.
    /// </summary>
    private readonly record struct WindowResult(ulong TotalBytes, double TotalSeconds, ulong TailBytes, double TailSeconds);

    private static async Task<WindowResult?> RunWindowAsync(
        SpeedTestPhase phase,
        ByteCounter counter,
        IProgress<SpeedTestProgress>? progress,
        CancellationToken windowToken)
    {
        try
        {
            // Bytes moved during this delay are ignored because windowStart is read only
            // afterwards.
            await Task.Delay(TimeSpan.FromSeconds(WarmupSeconds), windowToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            return null;
        }

        ulong windowStart = counter.Total;
        Stopwatch measureClock = Stopwatch.StartNew();
        // With a 6 s window, the tail anchor is taken at the first tick at or after 3.0 s.
        const double tailSeconds = MeasureSeconds / 2.0;
        ulong? tailAnchorBytes = null;
        double tailAnchorSeconds = 0.0;

        // Ticks about every 400 ms give roughly 15 samples, and the last tick can overshoot 6 s
        // slightly.
        while (measureClock.Elapsed.TotalSeconds < MeasureSeconds)
        {
            try
            {
                await Task.Delay(ProgressInterval, windowToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // On cancellation the loop ends but keeps the bytes counted so far, which still
                // form a result below.
                break;
            }

            double elapsed = measureClock.Elapsed.TotalSeconds;
            ulong liveBytes = Delta(windowStart, counter.Total);
            // For example, ticks at 2.8 s and 3.2 s put the anchor at 3.2 s, with the bytes
            // counted by then.
            if (tailAnchorBytes is null && elapsed >= tailSeconds)
            {
                tailAnchorBytes = liveBytes;
                tailAnchorSeconds = elapsed;
            }

            // Before the anchor exists, tail bytes are 0 and the tail span equals elapsed, since
            // tailAnchorSeconds is still 0.
            ulong liveTailBytes = tailAnchorBytes is ulong anchor ? Delta(anchor, liveBytes) : 0;
            double? rate = SpeedTestMath.RateFromWindow(
                liveBytes,
                elapsed,
                liveTailBytes,
                elapsed - tailAnchorSeconds);
            progress?.Report(new SpeedTestProgress(phase, rate));
        }

        measureClock.Stop();
        ulong resultBytes = Delta(windowStart, counter.Total);
        // A window that moved no bytes gives null, which makes the whole run return null.
        if (resultBytes == 0)
        {
            return null;
        }

        double totalSeconds = measureClock.Elapsed.TotalSeconds;
        // If no tick reached the anchor, tail bytes are 0 and the tail span equals totalSeconds.
        ulong tailResultBytes = tailAnchorBytes is ulong tailAnchor ? Delta(tailAnchor, resultBytes) : 0;
        return new WindowResult(
            resultBytes,
            totalSeconds,
            tailResultBytes,
            totalSeconds - tailAnchorSeconds);
    }

    private async Task DownloadOneAsync(
        ByteCounter counter,
        SpeedTestSizeLadder ladder,
        CancellationToken cancellationToken)
    {
        // One buffer per task is reused for every read; its contents are discarded and only the
        // byte count matters.
        byte[] buffer = new byte[ChunkBytes];
        while (!cancellationToken.IsCancellationRequested)
        {
            // All tasks share the ladder, and null means its sizes are used up, which ends this
            // task.
            long? current = ladder.Current;
            if (current is null)
            {
                break;
            }

            long size = current.Value;
            using HttpRequestMessage request = new(HttpMethod.Get, DownloadUrl + size.ToString(CultureInfo.InvariantCulture));
            using HttpResponseMessage response = await _client.SendAsync(
                    request,
                    HttpCompletionOption.ResponseHeadersRead,
                    cancellationToken)
                .ConfigureAwait(false);
            // A non-success status moves the shared ladder past the size that failed before the
            // next request.
            if (!response.IsSuccessStatusCode)
            {
                ladder.Advance(size);
                continue;
            }

            // Counting each read as it arrives lets the live rate move during one long response,
            // not only after it completes.
            await using Stream stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
            while (true)
            {
                int read = await stream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
                if (read <= 0)
                {
                    break;
                }

                counter.Add((ulong)read);
            }
        }
    }

    private async Task UploadOneAsync(
        ByteCounter counter,
        SpeedTestSizeLadder ladder,
        CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            long? current = ladder.Current;
            if (current is null)
            {
                break;
            }

            // Bytes are counted by CountingContent while the body is written, so the response body
            // is never read here.
            long size = current.Value;
            using CountingContent content = new(counter, size, cancellationToken);
            using HttpRequestMessage request = new(HttpMethod.Post, UploadUrl) { Content = content };
            using HttpResponseMessage response = await _client.SendAsync(
                    request,
                    HttpCompletionOption.ResponseHeadersRead,
                    cancellationToken)
                .ConfigureAwait(false);
            // On success the loop repeats with whatever size the ladder currently holds.
            if (!response.IsSuccessStatusCode)
            {
                ladder.Advance(size);
            }
        }
    }

    /// <summary>
    /// Returns 0 instead of wrapping the unsigned subtraction when current is below start.
    /// </summary>
    private static ulong Delta(ulong start, ulong current) => current < start ? 0 : current - start;

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        // Later RunAsync calls see _disposed and return null.
        _client.Dispose();
    }

    // Counts transferred bytes without a lock; the parallel transfer tasks
    // add to the shared total through Interlocked operations.
    private sealed class ByteCounter
    {
        private long _total;

        /// <summary>
        /// Interlocked.Read keeps the 64-bit read whole even on 32-bit processes.
        /// </summary>
        public ulong Total => (ulong)Interlocked.Read(ref _total);

        public void Add(ulong bytes) => Interlocked.Add(ref _total, (long)bytes);
    }

    // Streams a zero-filled payload to the upload sink in ChunkBytes writes,
    // counting each chunk once it has been written and checking cancellation
    // between writes.
    private sealed class CountingContent : HttpContent
    {
        private readonly ByteCounter _counter;
        private readonly long _totalBytes;
        private readonly CancellationToken _cancellationToken;

        public CountingContent(ByteCounter counter, long totalBytes, CancellationToken cancellationToken)
        {
            _counter = counter;
            _totalBytes = totalBytes;
            _cancellationToken = cancellationToken;
            // The body is raw bytes, labelled as octet-stream.
            Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
        }

        protected override async Task SerializeToStreamAsync(Stream stream, System.Net.TransportContext? context)
        {
            // A new array is all zeros and is never written, so the payload is zero-filled.
            byte[] chunk = new byte[ChunkBytes];
            long remaining = _totalBytes;
            while (remaining > 0)
            {
                _cancellationToken.ThrowIfCancellationRequested();
                // The last write is shorter: for example, 300 KiB is written as 128, 128 and 44
                // KiB.
                int size = (int)Math.Min(chunk.Length, remaining);
                await stream.WriteAsync(chunk.AsMemory(0, size), _cancellationToken).ConfigureAwait(false);
                remaining -= size;
                // Each chunk is counted only after its write completes, so cancelled or failed
                // writes add nothing.
                _counter.Add((ulong)size);
            }
        }

        protected override bool TryComputeLength(out long length)
        {
            // Reporting the length lets HttpClient send a Content-Length header instead of a
            // chunked body.
            length = _totalBytes;
            return true;
        }
    }
}
