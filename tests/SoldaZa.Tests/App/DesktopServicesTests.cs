/*
 * Tests the Windows desktop services using real files, local samplers and a service connection
 * started per test. It covers telemetry read through the backend and coordinator, the backend
 * backing off from a failing service, and the protected remembered-session file with its single
 * owner. It also covers the feedback outbox surviving a restart and per-process GPU aggregation.
 * File tests each use a fresh temporary directory, and byte protection is passed in as functions
 * so tests can use reversible transforms.
 */
using System.IO;
using System.Net;
using SoldaZa.App;
using SoldaZa.App.Telemetry;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Accounts;
using SoldaZa.Presentation.Feedback;
using SoldaZa.Presentation.Telemetry;
using SoldaZa.Presentation.Widget;
using SoldaZa.Tests.Feedback;

namespace SoldaZa.Tests.App;

public class DesktopServicesTests
{
    /// <summary>
    /// Counts connection attempts and fails each one with the given exception, if any. Its
    /// connection generation follows the real client.
    /// </summary>
    private sealed class Owner(SoldaZa.IpcClient.SoldaZaPipeClient client, Exception? failure = null) : IDesktopTelemetryConnectionOwner
    {
        public int Calls;
        public long ConnectionGeneration => client.ConnectionGeneration;
        public Task EnsureConnectedAsync(CancellationToken token)
        {
            Calls++;
            return failure is null ? Task.CompletedTask : Task.FromException(failure);
        }
    }

    /// <summary>
    /// One object fills all four sampler roles: it gives two CPU readings, no GPU clock
    /// information, unavailable network counters and no responsiveness value.
    /// </summary>
    private sealed class Samplers : ISystemTelemetrySampler, IGpuClockSampler, INetworkCountersSampler, IResponsivenessSampler
    {
        /// <summary>
        /// The first array's 50 and 70 average to the 60 that the overview test expects.
        /// </summary>
        public SystemTelemetrySnapshot Sample() => new([50d, 70d], [100d, 100d], null);
        GpuClockInfo? IGpuClockSampler.Sample() => null;
        NetworkCountersSnapshot INetworkCountersSampler.Sample() => NetworkCountersSnapshot.Unavailable;
        public double? ReadResponsivenessMilliseconds() => null;
        public void SetResponsivenessProbePeriod(TimeSpan? period) { }
    }

    /// <summary>
    /// A GUID suffix gives each call its own directory under the temp path, so tests do not share
    /// files.
    /// </summary>
    private static string TempDirectory() => Path.Combine(Path.GetTempPath(), "soldaza-app-" + Guid.NewGuid().ToString("N"));

    [Fact]
    public async Task Overview_telemetry_reads_the_local_samplers_and_the_service_memory_through_the_backend()
    {
        await using var service = await StandInConnection.StartAsync();
        var samplers = new Samplers();
        var backend = new WindowsDesktopTelemetryBackend(samplers, samplers, samplers, samplers, service.Client, new Owner(service.Client), null);
        var coordinator = new DesktopTelemetryCoordinator(backend);
        var state = new DesktopTelemetryState();
        // Readings reach the state only through this handler, stamped with the current tick.
        coordinator.SourceUpdated += reading => state.Accept(reading, Environment.TickCount64);
        // The main window asks for CPU, GPU and memory with a one-second interval.
        coordinator.UpdateDemand(TelemetryConsumer.MainWindow,
            new(TelemetryFields.Cpu | TelemetryFields.Gpu | TelemetryFields.Memory, TimeSpan.FromSeconds(1)));

        // One tick starts the reads. Awaiting the service and CPU reads, then polling, waits until
        // the CPU reading has been accepted as fresh.
        await coordinator.TickAsync(Environment.TickCount64, CancellationToken.None);
        await coordinator.PendingRead(TelemetrySource.Service);
        await coordinator.PendingRead(TelemetrySource.Cpu);
        await Until.TrueAsync(() => state.Capture(Environment.TickCount64)[WidgetMetric.CpuUsage].State == MetricState.Fresh);

        var snapshot = state.Capture(Environment.TickCount64);
        // 60 is the mean of the sampler's 50 and 70. Memory must arrive fresh through the service,
        // and GPU usage is expected to be Unavailable.
        Assert.Equal(60d, snapshot[WidgetMetric.CpuUsage].Value);
        Assert.NotNull(snapshot.Service?.Memory);
        Assert.Equal(MetricState.Fresh, snapshot[WidgetMetric.MemoryUsage].State);
        Assert.Equal(MetricState.Unavailable, snapshot[WidgetMetric.GpuUsage].State);
        await coordinator.StopAsync(CancellationToken.None);
    }

    [Fact]
    public async Task The_service_is_left_alone_after_repeated_failures_until_reset_or_unsupported_for_good()
    {
        await using var service = await StandInConnection.StartAsync();
        var samplers = new Samplers();
        // Every connection attempt fails with an IOException.
        var owner = new Owner(service.Client, new IOException("pipe broken"));
        var backend = new WindowsDesktopTelemetryBackend(samplers, samplers, samplers, samplers, service.Client, owner, null);

        // All limit-plus-two reads report Error, yet the owner is called only limit times, so the
        // last two reads skip the connection attempt.
        for (var i = 0; i < WindowsDesktopTelemetryBackend.ServiceFailureLimit + 2; i++)
            Assert.Equal(MetricState.Error, (await backend.ReadAsync(TelemetrySource.Service, TelemetryFields.Memory, CancellationToken.None)).State);
        Assert.Equal(WindowsDesktopTelemetryBackend.ServiceFailureLimit, owner.Calls);

        // A reset allows one more attempt, raising the count to limit plus one.
        backend.ResetServiceFailures();
        await backend.ReadAsync(TelemetrySource.Service, TelemetryFields.Memory, CancellationToken.None);
        Assert.Equal(WindowsDesktopTelemetryBackend.ServiceFailureLimit + 1, owner.Calls);

        // Once the service reports Unsupported, both reads return Unsupported; the second does not
        // turn into Error.
        var old = new WindowsDesktopTelemetryBackend(samplers, samplers, samplers, samplers, service.Client,
            new Owner(service.Client, new SoldaZa.IpcClient.SoldaZaServiceException(new SoldaZa.Contracts.V1.ErrorResult { Code = SoldaZa.Contracts.V1.ErrorCode.Unsupported })), null);
        Assert.Equal(MetricState.Unsupported, (await old.ReadAsync(TelemetrySource.Service, TelemetryFields.Frames, CancellationToken.None)).State);
        Assert.Equal(MetricState.Unsupported, (await old.ReadAsync(TelemetrySource.Service, TelemetryFields.Frames, CancellationToken.None)).State);
    }

    [Fact]
    public async Task A_remembered_session_survives_a_restart_and_is_owned_by_one_program_at_a_time()
    {
        var directory = TempDirectory();
        // The protection stands in for DPAPI: what is on disk is not the plain session.
        Func<byte[], byte[]> flip = bytes => bytes.Select(b => (byte)~b).ToArray();
        // flip inverts every byte and is its own inverse, so the same function serves as both
        // protect and unprotect.
        var store = new CurrentUserAccountSessionStore(directory, flip, flip);
        var session = new RememberedSession("refresh-1", "desk-1", DateTimeOffset.UtcNow.AddDays(30), "https://account.example.test")
            { RefreshRecoverySupported = true };

        // While this ownership is held, a second store on the same directory is refused with
        // SessionInUse. The save happens under ownership.
        using (await store.AcquireOwnershipAsync(CancellationToken.None))
        {
            var second = await Assert.ThrowsAsync<AccountException>(() =>
                new CurrentUserAccountSessionStore(directory, flip, flip).AcquireOwnershipAsync(CancellationToken.None));
            Assert.Equal(AccountFailure.SessionInUse, second.Failure);
            await store.SaveAsync(session, CancellationToken.None);
        }

        // session.bin holds the protected bytes, so the plain refresh text cannot be found in it.
        Assert.DoesNotContain("refresh-1", File.ReadAllText(Path.Combine(directory, "session.bin")));
        // A new store instance on the same directory acts as the next program run and must load a
        // session equal to the saved one, including RefreshRecoverySupported.
        var restarted = new CurrentUserAccountSessionStore(directory, flip, flip);
        using (await restarted.AcquireOwnershipAsync(CancellationToken.None))
            Assert.Equal(session, await restarted.LoadAsync(CancellationToken.None));
        // Unreadable (another user's, damaged) reads as no session; cleared reads as none too.
        Assert.Null(await new CurrentUserAccountSessionStore(directory, flip, _ => [1, 2]).LoadAsync(CancellationToken.None));
        // Clearing the store makes the next load return null.
        await restarted.ClearAsync(CancellationToken.None);
        Assert.Null(await restarted.LoadAsync(CancellationToken.None));
    }

    [Fact]
    public void A_fatal_report_stored_by_one_run_is_loaded_by_the_next()
    {
        var directory = TempDirectory();
        var now = DateTimeOffset.UtcNow;
        // The stored entry must carry this session's OwnerKey.
        var session = new FeedbackSession("account-1", "session-1", 1, "token", now.AddHours(1), new Uri("https://feedback.example.test/"));
        var system = new FeedbackSystemInfo("1.4.2", "windows", "10.0.22631", "x64");
        // Every upload gets a 503, so the report cannot leave the outbox during this run.
        var offline = new ScriptedHandler((_, _) => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable));
        // The identity transforms store the bytes as they are. Disposing the coordinator ends the
        // first run after it records the unhandled error.
        using (var crashed = new FeedbackCoordinator(() => session, new CurrentUserFeedbackOutboxStore(directory, b => b, b => b),
                   system, true, origin => new FeedbackApi(origin, offline)))
            crashed.RecordAutomatic(FeedbackEventCode.UiUnhandledError, FeedbackComponent.Desktop, now);

        // A new store on the same directory acts as the next run and must find exactly one entry.
        using var next = new CurrentUserFeedbackOutboxStore(directory, b => b, b => b);
        var entry = Assert.Single(next.Load());
        Assert.Equal(FeedbackEventCode.UiUnhandledError, entry.Report.EventCode);
        Assert.Equal(session.OwnerKey, entry.OwnerKey);
        // A fresh directory loads an empty outbox.
        Assert.Empty(new CurrentUserFeedbackOutboxStore(TempDirectory(), b => b, b => b).Load());
    }

    [Fact]
    public void Gpu_use_per_process_is_its_busiest_engine_type_summed_over_engines()
    {
        // For pid 42, the 3D engines sum to 30 plus 25, which is 55 and beats VideoDecode's 40, so
        // the result is 55. For pid 7, 80 plus 70 is 150 but is reported as 100, so the result is
        // capped. _Total and the NaN reading for pid 9 are both left out, leaving two entries.
        var usage = WindowsGpuProcessUsageSampler.Aggregate([
            ("pid_42_luid_0x0_0x1_phys_0_eng_0_engtype_3D", 30),
            ("pid_42_luid_0x0_0x1_phys_0_eng_1_engtype_3D", 25),
            ("pid_42_luid_0x0_0x1_phys_0_eng_4_engtype_VideoDecode", 40),
            ("pid_7_luid_0x0_0x1_phys_0_eng_0_engtype_3D", 80),
            ("pid_7_luid_0x0_0x1_phys_0_eng_1_engtype_3D", 70),
            ("_Total", 99),
            ("pid_9_luid_0x0_0x1_phys_0_eng_0_engtype_3D", double.NaN),
        ]);
        Assert.Equal(55d, usage[42]);
        Assert.Equal(100d, usage[7]);
        Assert.Equal(2, usage.Count);
    }
}
