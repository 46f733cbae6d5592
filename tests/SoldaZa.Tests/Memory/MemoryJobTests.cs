using System.Diagnostics;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Memory;

namespace SoldaZa.Tests.Memory;

/// <summary>
/// Memory through MemoryPanelViewModel (its Windows side is the pipe client to the service
/// stand-in) and BrowserSetupViewModel, joined the way the main window joins them.
/// </summary>
public sealed class MemoryJobTests : IAsyncLifetime, Presentation.Monitoring.IForegroundWindowProbe
{
    /// <summary>This test process stands in the foreground, as the window does when its user clicks.</summary>
    public Presentation.Monitoring.ForegroundWindowSnapshot Read() => new((uint)_self.Id, null, null);

    /// <summary>
    /// A fresh folder per test instance; DisposeAsync deletes it with everything inside.
    /// </summary>
    readonly string _folder = Directory.CreateTempSubdirectory("memory-").FullName;
    /// <summary>
    /// The test's own process supplies the foreground pid that Read reports and the panel receives.
    /// </summary>
    readonly Process _self = Process.GetCurrentProcess();
    /// <summary>
    /// Set in InitializeAsync, which xUnit runs before each test, hence the null-forgiving
    /// initializers.
    /// </summary>
    Process _sideApp = null!;
    StandInConnection _standIn = null!;
    UiSettingsStore _settings = null!;

    public async Task InitializeAsync()
    {
        // Every test starts with Windows memory optimization switched on.
        _settings = new UiSettingsStore(Path.Combine(_folder, "settings.json"));
        _settings.Save(new UiSettings { WindowsMemoryEnabled = true });
        // A launcher the optimizer may trim: this machine's sleep under a launcher's image name.
        var launcher = Path.Combine(_folder, "lghub.exe");
        // The link points at /bin/sleep, and the meminfo reads below use /proc, so this test needs
        // a Linux host.
        File.CreateSymbolicLink(launcher, "/bin/sleep");
        // Sleeps for 60 seconds, which is long enough to outlive a test; DisposeAsync kills it
        // anyway.
        _sideApp = Process.Start(launcher, "60");
        _standIn = await StandInConnection.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await _standIn.DisposeAsync();
        _sideApp.Kill();
        _sideApp.Dispose();
        _self.Dispose();
        Directory.Delete(_folder, recursive: true);
    }

    /// <summary>
    /// Only pid, UTC start time and name are filled; every other column is zero, empty or null.
    /// </summary>
    static ProcessRow Row(Process process, string name) => new(
        new ProcessInfo { Pid = (uint)process.Id, StartTime = process.StartTime.ToUniversalTime().ToFileTimeUtc(), Name = name },
        0, null, "", 0, false, null, null, null, []);

    /// <summary>The panel sees this test process in the foreground and a running launcher beside it.</summary>
    MemoryPanelViewModel Panel()
    {
        // The last argument gives the test process's pid, and the browser side is the unavailable
        // optimizer.
        var panel = new MemoryPanelViewModel(_standIn.Client, () => ReadOnlyMemory<byte>.Empty,
            new UnavailableBrowserMemoryOptimizer(), _settings, () => (uint)_self.Id);
        // Both rows are observed with no game, so the launcher is the only other listed
        // application.
        panel.Observe([Row(_self, "SoldaZa.exe"), Row(_sideApp, "lghub.exe")], game: null);
        return panel;
    }

    [Fact]
    public async Task Optimize_now_trims_the_running_side_app_that_the_refresh_tick_lists()
    {
        // Fresh stores in the temporary folder keep this main view model apart from the shared
        // _settings.
        var main = new MainViewModel(_standIn.Client, NullSystemTelemetrySampler.Instance,
            uiSettingsStore: new UiSettingsStore(Path.Combine(_folder, "fresh.json")), cpuProfileStore: new(Path.Combine(_folder, "cpu.json")),
            boostProfileStore: new(Path.Combine(_folder, "boost.json")), boostLog: new(_folder, false), foregroundWindowProbe: this);
        await main.AutoRefreshTickAsync();
        await main.AutoRefreshTickAsync();
        var panel = main.Memory;
        panel.SetCardVisible(true);
        await panel.RefreshCardAsync(foreground: true, CancellationToken.None);
        // Reads /proc/meminfo values in kB. For example, 4 GB available of 16 GB total gives 100 ×
        // (1 − 0.25) = 75 percent, compared to three decimal places.
        var kb = File.ReadLines("/proc/meminfo").Select(line => line.Split(':')).ToDictionary(f => f[0], f => double.Parse(f[1].Trim().Split(' ')[0]));
        Assert.False(panel.Telemetry.IsStale);
        Assert.Equal(100 * (1 - kb["MemAvailable"] / kb["MemTotal"]), panel.Telemetry.Percent, 3d);
        await panel.OptimizeCommand.ExecuteAsync(null);

        var record = panel.LastManual!;
        // One application trimmed and no failures.
        Assert.Equal(("ok", 1, 0), (record.Result, record.AppsOptimized, record.Failed));
        Assert.Equal(["lghub.exe"], record.AppNames);
    }

    [Fact]
    public async Task Protecting_an_application_saves_it_and_the_next_run_leaves_it_alone()
    {
        var panel = Panel();
        panel.IsSettingsOpen = true;
        // Exactly one protectable choice appears, the launcher; the test process's own row is not
        // offered.
        var choice = Assert.Single(panel.ProtectedApplications);
        choice.IsProtected = true;
        await panel.ChangeProtectionCommand.ExecuteAsync(choice);
        Assert.Equal("lghub.exe", _settings.Load().MemoryExcludedApplications);

        await panel.OptimizeCommand.ExecuteAsync(null);
        // With the only candidate protected, the next run has nothing to trim.
        Assert.Equal(("nothing_to_do", 0), (panel.LastManual!.Result, panel.LastManual.AppsOptimized));
    }

    [Fact]
    public async Task Saved_options_are_what_the_next_panel_starts_with()
    {
        var panel = Panel();
        (panel.WindowsEnabled, panel.BrowserEnabled, panel.ExcludedApplications) = (false, true, "icue.exe");
        await panel.SaveOptionsCommand.ExecuteAsync(null);

        // The new panel reads the same settings file, so it starts with the saved values.
        var reopened = Panel();
        Assert.Equal((false, true, "icue.exe"), (reopened.WindowsEnabled, reopened.BrowserEnabled, reopened.ExcludedApplications));
    }

    [Fact]
    public async Task Configuring_the_browser_without_its_link_reports_a_setup_issue()
    {
        var panel = Panel();
        // This panel's browser optimizer is the unavailable one, and configuring it yields the
        // setup-issue summary.
        await panel.ConfigureBrowserCommand.ExecuteAsync(null);
        Assert.Equal(Loc.Instance["Memory.Card.SetupIssue"], panel.ActionSummary);
    }

    /// <summary>
    /// Scripted browser setup: it returns the given preparation, records each store it is asked to
    /// open, and reports connection from a settable flag.
    /// </summary>
    sealed class BrowserSetup : IBrowserSetupService
    {
        public BrowserSetupPreparation Preparation = new(true);
        public readonly List<BrowserKind> StoresOpened = [];
        public bool IsConnected { get; set; }
        public Task<BrowserSetupPreparation> PrepareAsync(CancellationToken token) => Task.FromResult(Preparation);
        public Task OpenStoreAsync(BrowserKind browser, CancellationToken token)
        {
            StoresOpened.Add(browser);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task Browser_setup_opens_the_store_and_completing_it_turns_browser_memory_on()
    {
        var panel = Panel();
        var service = new BrowserSetup();
        // The completion callback turns browser memory on in the panel, joining the two view
        // models.
        var setup = new BrowserSetupViewModel(service, _settings, () => panel.BrowserEnabled = true);

        await setup.OpenCommand.ExecuteAsync(null);
        await setup.OpenStoreCommand.ExecuteAsync(BrowserKind.Edge);
        Assert.Equal([BrowserKind.Edge], service.StoresOpened);
        // Opening a store is not enough; completion stays off until the browser reports a
        // connection.
        Assert.False(setup.CanComplete);

        service.IsConnected = true;
        // Completing closes the setup and saves both the enabled and the acknowledged flags.
        setup.CompleteCommand.Execute(null);
        Assert.False(setup.IsOpen);
        Assert.True(panel.BrowserEnabled);
        Assert.True(_settings.Load() is { BrowserMemoryEnabled: true, BrowserSetupAcknowledged: true });
    }

    [Fact]
    public async Task A_dismissed_browser_setup_is_not_offered_again()
    {
        var setup = new BrowserSetupViewModel(new BrowserSetup(), _settings, () => { });
        await setup.InitializeAsync(default);
        setup.OfferIfNeeded(visible: true);
        Assert.True(setup.IsOpen);
        // The dismissal is saved, so a new view model over the same settings does not open again.
        setup.DismissCommand.Execute(null);
        Assert.False(setup.IsOpen);

        var next = new BrowserSetupViewModel(new BrowserSetup(), _settings, () => { });
        await next.InitializeAsync(default);
        next.OfferIfNeeded(visible: true);
        Assert.False(next.IsOpen);
    }

    [Fact]
    public async Task A_failed_registration_opens_no_store_and_cannot_complete()
    {
        // The preparation carries a registration error code, so no store opens even though
        // IsConnected is true.
        var service = new BrowserSetup { Preparation = new(true, "BROWSER_REGISTRATION_FAILED"), IsConnected = true };
        var setup = new BrowserSetupViewModel(service, _settings, () => { });

        await setup.OpenStoreCommand.ExecuteAsync(BrowserKind.Chrome);
        Assert.Empty(service.StoresOpened);
        Assert.False(setup.CanComplete);
        Assert.Equal(Loc.Instance["BrowserSetup.RegistrationFailed"], setup.ErrorText);
    }
}
