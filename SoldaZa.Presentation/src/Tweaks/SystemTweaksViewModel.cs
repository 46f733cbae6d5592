/*
 * Drives the system tweaks screen: it builds grouped rows and category chips from a catalog, scans
 * current values, applies the selected tweaks and reverts them from saved undo records. Rows that
 * are not machine-scoped are read and written through the local store, and their undo records live
 * in the user backup store. Machine-scoped rows go through the service gateway in one request per
 * operation. A scan queues its row updates as deferred actions and runs them together once both
 * stages finish and the minimum scan duration has passed. Apply and revert share one shape: mark
 * rows busy, handle machine rows first, then user rows one at a time, then tally outcomes and
 * raise change notifications for every derived property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Localization;
using static SoldaZa.Presentation.Localization.Loc;

namespace SoldaZa.Presentation.Tweaks;

/// <summary>
/// Sistem ayarlarını tarayan, seçilenleri uygulayan ve gerektiğinde geri alan görünüm modeli.
/// Kullanıcı kapsamındaki değerler yerel kayıttan, makine kapsamındakiler servisten okunur ve yazılır.
/// </summary>
public sealed partial class SystemTweaksViewModel : ObservableObject
{
    /// <summary>
    /// Host services used for the busy scope, status text, error status, action log entries and the
    /// entitlement sent with apply and revert requests.
    /// </summary>
    private readonly ITweakHost _host;
    /// <summary>
    /// Registry-like store for user-scoped values; reads, writes and deletes happen through it,
    /// mostly inside Task.Run.
    /// </summary>
    private readonly ITweakStore _store;
    /// <summary>
    /// Service gateway for machine-scoped rows; scan, apply and revert each send one list of ids
    /// and get per-id results back.
    /// </summary>
    private readonly ITweakServiceGateway _gateway;
    /// <summary>
    /// Undo records for user-scoped tweaks; saved before any write, loaded before apply and revert,
    /// and removed after a successful revert.
    /// </summary>
    private readonly ITweakBackupStore _backups;
    /// <summary>
    /// UI akışının en az süresi; negatif değer sıfıra çekilir.
    /// </summary>
    private readonly TimeSpan _minimumScanDuration;

    /// <summary>
    /// Varsayılan en az tarama süresi (5 sn).
    /// </summary>
    public static readonly TimeSpan DefaultMinimumScanDuration = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Tarama sırasında ilerleme çubuğunun güncellenme aralığı.
    /// </summary>
    private static readonly TimeSpan ScanProgressTick = TimeSpan.FromMilliseconds(40);

    /// <summary>
    /// Rows waiting for the revert confirmation dialog; OpenRevertConfirm fills it, and
    /// ConfirmRevert or CancelRevert empties it.
    /// </summary>
    private readonly List<TweakRow> _pendingRevert = [];
    /// <summary>
    /// Ids from the last apply that ended revertible and without error; RevertLastBatch works from
    /// it, and RevertRowsAsync drops ids whose rows are no longer revertible.
    /// </summary>
    private readonly List<TweakId> _lastBatch = [];

    /// <summary>
    /// Every dependency is optional and falls back to a Null instance, so the view model can be
    /// built without a host, store, service or backup store; the catalog falls back to
    /// TweakCatalog.All.
    /// </summary>
    public SystemTweaksViewModel(
        ITweakHost? host = null,
        ITweakStore? store = null,
        ITweakServiceGateway? gateway = null,
        IReadOnlyList<TweakDefinition>? catalog = null,
        ITweakBackupStore? backups = null,
        TimeSpan minimumScanDuration = default)
    {
        _host = host ?? NullTweakHost.Instance;
        _store = store ?? NullTweakStore.Instance;
        _gateway = gateway ?? NullTweakServiceGateway.Instance;
        _backups = backups ?? NullTweakBackupStore.Instance;
        // A zero or negative duration becomes zero, which turns progress pacing off so the bar
        // follows work percent alone.
        _minimumScanDuration = minimumScanDuration > TimeSpan.Zero ? minimumScanDuration : TimeSpan.Zero;

        var definitions = catalog ?? TweakCatalog.All;
        // Groups are built in TweakCatalog.GroupOrder order; a definition whose group is not in
        // that order gets no row at all.
        foreach (var kind in TweakCatalog.GroupOrder)
        {
            // Within a group, rows sort by priority from high to low, then by risk, then by id;
            // for example two priority-3 entries with risks Safe and Sensitive keep that order if
            // Safe sorts below Sensitive in the enum.
            var rows = definitions
                .Where(definition => definition.Group == kind)
                .OrderByDescending(definition => definition.Priority)
                .ThenBy(definition => definition.Risk)
                .ThenBy(definition => definition.Id)
                .Select(definition => new TweakRow(definition, OnRowSelectionChanged))
                .ToList();
            // A group kind with no definitions gets neither a group nor a category chip.
            if (rows.Count == 0)
            {
                continue;
            }

            // _rows stays a flat list in group order, and every counter, filter and command below
            // walks it.
            _rows.AddRange(rows);
            // Only user-scoped definitions are indexed; LoadUserBackups counts a backup record
            // whose id is not in this map as an orphan.
            foreach (var row in rows.Where(row => !row.Definition.IsMachineScoped))
            {
                _userDefinitions[row.Id] = row.Definition;
            }

            var group = new TweakGroup(kind, rows);
            _groupsByKind[kind] = group;
            Groups.Add(group);
        }

        // The first chip has a null kind and covers every row; a null SelectedCategory means no
        // category filter.
        Categories.Add(new TweakCategoryChip(null, _rows, OnCategorySelected));
        foreach (var group in Groups)
        {
            Categories.Add(new TweakCategoryChip(group.Kind, group.Rows, OnCategorySelected));
        }

        // SelectedCategory starts as null, so marking the all-rows chip selected matches the
        // initial filter state.
        Categories[0].IsSelected = true;
        // Rows whose provider is missing are locked right away, before any scan has run.
        ApplyProviderLocks();
    }

    public ObservableCollection<TweakGroup> Groups { get; } = new();
    public ObservableCollection<TweakCategoryChip> Categories { get; } = new();
    /// <summary>
    /// Backing list for Rows; it is filled only in the constructor.
    /// </summary>
    private readonly List<TweakRow> _rows = [];
    /// <summary>
    /// Lets OnRowSelectionChanged refresh just the group of the changed row.
    /// </summary>
    private readonly Dictionary<TweakGroupKind, TweakGroup> _groupsByKind = new();
    /// <summary>
    /// Kullanıcı kapsamındaki tweaklerin kimliğe göre tanımları; geri alma kayıtları bunlarla eşleştirilir.
    /// </summary>
    private readonly Dictionary<TweakId, TweakDefinition> _userDefinitions = new();

    /// <summary>
    /// Exposes the flat row list read-only; its order is the same as the constructor's group and
    /// sort order.
    /// </summary>
    public IReadOnlyList<TweakRow> Rows => _rows;

    /// <summary>
    /// Reported straight from the store and gateway on each read; nothing here caches availability.
    /// </summary>
    public bool IsStoreAvailable => _store.IsAvailable;
    public bool IsServiceAvailable => _gateway.IsAvailable;

    /// <summary>
    /// Servisin bildirdiği makine kapsamlı yedek deposunun sağlığı.
    /// </summary>
    private TweakStoreHealth _storeHealth;

    /// <summary>
    /// StoreHealth is set only from service responses, during a scan reveal or after a machine
    /// apply or revert.
    /// </summary>
    public TweakStoreHealth StoreHealth
    {
        get => _storeHealth;
        private set
        {
            // The dependent properties are raised only when the value actually changes, which
            // keeps repeated identical responses from causing extra UI updates.
            if (SetProperty(ref _storeHealth, value))
            {
                OnPropertyChanged(nameof(EffectiveStoreHealth));
                OnPropertyChanged(nameof(StoreWarningText));
                OnPropertyChanged(nameof(HasStoreWarning));
            }
        }
    }

    /// <summary>
    /// Kullanıcı kapsamlı yedek deposunun sağlığı.
    /// </summary>
    public TweakStoreHealth UserStoreHealth => _backups.Health;

    /// <summary>
    /// İki deponun en temkinli sağlık durumu.
    /// </summary>
    public TweakStoreHealth EffectiveStoreHealth =>
        StoreHealth == TweakStoreHealth.Unwritable || UserStoreHealth == TweakStoreHealth.Unwritable
            ? TweakStoreHealth.Unwritable
            : StoreHealth == TweakStoreHealth.Quarantined || UserStoreHealth == TweakStoreHealth.Quarantined
                ? TweakStoreHealth.Quarantined
                : TweakStoreHealth.Ok;

    /// <summary>
    /// Servisin bildirdiği, hiçbir tanıma bağlanamayan yedek kaydı sayısı.
    /// </summary>
    private uint _serviceOrphanCount;

    /// <summary>
    /// Kullanıcı deposunda hiçbir tanıma bağlanamayan yedek kaydı sayısı.
    /// </summary>
    private uint _userOrphanCount;

    /// <summary>
    /// True when either store is Quarantined or Unwritable; for example service Ok and user
    /// Quarantined gives Quarantined and shows the warning.
    /// </summary>
    public bool HasStoreWarning => EffectiveStoreHealth is TweakStoreHealth.Quarantined or TweakStoreHealth.Unwritable;

    public string StoreWarningText => EffectiveStoreHealth switch
    {
        TweakStoreHealth.Quarantined => Loc.Instance["Tweaks.StoreQuarantined"],
        TweakStoreHealth.Unwritable => Loc.Instance["Tweaks.StoreUnwritable"],
        _ => string.Empty,
    };

    /// <summary>
    /// Sum of the two orphan counts; the service part is refreshed by scans and the user part by
    /// each LoadUserBackups call.
    /// </summary>
    public uint OrphanBackupCount => _serviceOrphanCount + _userOrphanCount;
    public bool HasOrphanBackups => OrphanBackupCount > 0;
    /// <summary>
    /// The text is built on each read, so a language change only needs a property change
    /// notification.
    /// </summary>
    public string OrphanBackupText => Loc.Instance.Format("Tweaks.OrphanBackupsFormat", OrphanBackupCount);

    /// <summary>
    /// When set, only rows with NeedsAttention stay visible; the generated change hook re-runs the
    /// filter.
    /// </summary>
    [ObservableProperty]
    private bool _showOnlyIssues;

    partial void OnShowOnlyIssuesChanged(bool value) => ApplyFilter();

    /// <summary>Seçili kategori; null tüm katmanları gösterir.</summary>
    public TweakGroupKind? SelectedCategory { get; private set; }

    /// <summary>
    /// Keeps the chips acting as a single choice: every chip other than the clicked one is cleared
    /// before the filter is checked.
    /// </summary>
    private void OnCategorySelected(TweakCategoryChip chip)
    {
        foreach (var other in Categories)
        {
            if (!ReferenceEquals(other, chip))
            {
                other.IsSelected = false;
            }
        }

        // Clicking the chip that is already active changes nothing beyond the deselection above,
        // so the filter is not re-run.
        if (SelectedCategory == chip.Kind)
        {
            return;
        }

        SelectedCategory = chip.Kind;
        OnPropertyChanged(nameof(SelectedCategory));
        ApplyFilter();
    }

    /// <summary>
    /// Each counter recounts _rows on every read; RefreshCounters raises them after scans, applies
    /// and reverts.
    /// </summary>
    public int IssueCount => _rows.Count(row => row.Status == TweakStatus.NotOptimized);
    public int OptimizedCount => _rows.Count(row => row.Status == TweakStatus.Optimized);
    public int UnknownCount => _rows.Count(row => row.Status == TweakStatus.Unspecified);
    public int NotApplicableCount => _rows.Count(row => row.Status == TweakStatus.NotApplicable);

    /// <summary>
    /// Recounted on each read; it feeds CanApply through HasSelection.
    /// </summary>
    public int SelectedCount => _rows.Count(row => row.IsSelected);
    public bool HasSelection => SelectedCount > 0;
    public bool HasVisibleRows => _rows.Any(row => row.IsVisible);

    public string SummaryText =>
        Loc.Instance.Format("Tweaks.SummaryFormat", IssueCount, OptimizedCount, UnknownCount, NotApplicableCount);

    /// <summary>
    /// With nothing selected a fixed empty-selection text is shown instead of a formatted count.
    /// </summary>
    public string SelectionText => SelectedCount == 0
        ? Loc.Instance["Tweaks.SelectionEmpty"]
        : Loc.Instance.Format("Tweaks.SelectionFormat", SelectedCount);

    /// <summary>
    /// While true, scan, apply and both revert commands re-check CanExecute, which blocks them from
    /// starting during a scan.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ScanCommand))]
    [NotifyCanExecuteChangedFor(nameof(RequestApplyCommand))]
    [NotifyCanExecuteChangedFor(nameof(ApplySelectedCommand))]
    [NotifyCanExecuteChangedFor(nameof(RevertRowCommand))]
    [NotifyCanExecuteChangedFor(nameof(RevertLastBatchCommand))]
    private bool _isScanning;

    /// <summary>
    /// Set only after a scan reveals its results; a cancelled or failing scan that throws leaves it
    /// unchanged.
    /// </summary>
    [ObservableProperty]
    private bool _hasScanned;

    /// <summary>
    /// Tamamlanan işin yüzdesi; görünen ilerleme bununla süre eşiğinin küçüğüdür.
    /// </summary>
    private double _scanWorkPercent;

    /// <summary>
    /// Kullanıcı kapsamındaki okumalar bittiğinde bildirilen iş yüzdesi.
    /// </summary>
    private const double UserStagePercent = 45;

    /// <summary>
    /// Bound progress value from 0 to 100; it is the smaller of work percent and elapsed-time
    /// percent.
    /// </summary>
    [ObservableProperty]
    private double _scanProgress;

    /// <summary>
    /// Scanning is blocked while an apply or revert is running, since both set IsApplying.
    /// </summary>
    private bool CanScan() => !IsScanning && !IsApplying;

    /// <summary>
    /// Scans user rows, then machine rows, while a side task paces the progress bar; row updates
    /// are held in reveal and run only after both stages and the pacing finish, so the user sees
    /// one switch from old to new results.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanScan))]
    private async Task ScanAsync(CancellationToken cancellationToken)
    {
        // Progress and work percent are reset so the bar starts empty on each scan.
        IsScanning = true;
        _scanWorkPercent = 0;
        ScanProgress = 0;

        var clock = Stopwatch.StartNew();
        // A linked source lets the finally block stop pacing without cancelling the caller's
        // token, and still stops pacing when the caller cancels.
        using var pacingStop = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // With no minimum duration there is nothing to pace, and a completed task stands in so the
        // later awaits return at once.
        var pacing = _minimumScanDuration > TimeSpan.Zero
            ? PaceScanProgressAsync(clock, pacingStop.Token)
            : Task.CompletedTask;

        // Host busy state covers the whole scan and ends when the method returns, including on
        // cancellation.
        using var busy = _host.BeginBusy();
        try
        {
            _host.SetStatus("Status.TweaksScanning");

            // Sonuçlar tarama bitene dek bekletilir ve sonra topluca gösterilir.
            var reveal = new List<Action>();
            // User values are read first; the progress report after it lifts work to 45 percent.
            await ScanUserRowsAsync(reveal, cancellationToken);
            ReportScanProgress(clock, UserStagePercent);

            // True only when the service call threw; an unavailable service returns false and just
            // locks the machine rows.
            var serviceFailure = await ScanMachineRowsAsync(reveal, cancellationToken);

            // Work is now complete, so the shown progress is limited only by elapsed time.
            ReportScanProgress(clock, 100);
            // Waits until pacing has seen 100 percent work and the minimum duration has passed,
            // which holds the results back for at least that long.
            await pacing;

            // User updates run before machine updates because that is the order the stages queued
            // them.
            foreach (var apply in reveal)
            {
                apply();
            }

            HasScanned = true;
            ApplyFilter();
            RefreshCounters();

            // The failure status was set by the machine stage's reveal action, so the summary
            // status below would overwrite it.
            if (serviceFailure)
            {
                return;
            }

            // Partial status is chosen when any row is still Unspecified after the reveal; the
            // arguments are total rows, issues and unknowns.
            _host.SetStatus(_rows.Any(row => row.Status == TweakStatus.Unspecified) ? "Status.TweaksScanPartial" : "Status.TweaksScanned", _rows.Count, IssueCount, UnknownCount);
        }
        catch (OperationCanceledException)
        {
            // Kullanıcı taramayı iptal ederse sonuç kullanılmaz.
        }
        finally
        {
            // Stops pacing if it is still looping, for example after cancellation; the following
            // await then returns once the loop exits, since its own cancellation is caught.
            pacingStop.Cancel();
            await pacing;
            clock.Stop();

            // The bar is cleared in every outcome so the next scan starts from zero.
            ScanProgress = 0;
            IsScanning = false;
            // The last batch and revert command states are refreshed because IsScanning has
            // changed.
            RefreshRevertViews();
        }
    }

    /// <summary>
    /// Records a stage's work percent and recomputes the shown progress at once, without waiting
    /// for the next pacing tick.
    /// </summary>
    private void ReportScanProgress(Stopwatch clock, double workPercent)
    {
        _scanWorkPercent = workPercent;
        UpdateScanProgress(clock);
    }

    /// <summary>
    /// Example with a 5 second minimum: at 1 second the time percent is 20, so work 45 shows 20; at
    /// 3 seconds the time percent is 60, so work 45 shows 45.
    /// </summary>
    private void UpdateScanProgress(Stopwatch clock)
    {
        // Dividing a TimeSpan by a TimeSpan gives a double ratio, capped here at 100 percent.
        var timePercent = _minimumScanDuration <= TimeSpan.Zero
            ? 100
            : Math.Min(100, clock.Elapsed / _minimumScanDuration * 100);
        ScanProgress = Math.Min(_scanWorkPercent, timePercent);
    }

    /// <summary>
    /// İş tamamlanana ve en az süre dolana dek ilerleme çubuğunu günceller.
    /// </summary>
    private async Task PaceScanProgressAsync(Stopwatch clock, CancellationToken cancellationToken)
    {
        try
        {
            // Keeps ticking every 40 ms until work is complete and the minimum time has passed;
            // either one alone is not enough.
            while (_scanWorkPercent < 100 || clock.Elapsed < _minimumScanDuration)
            {
                UpdateScanProgress(clock);
                await Task.Delay(ScanProgressTick, cancellationToken);
            }

            // Reached only on a normal exit, so the bar shows full just before the results are
            // revealed.
            ScanProgress = 100;
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>Kullanıcı kapsamındaki değerleri yerel kayıttan okur.</summary>
    private async Task ScanUserRowsAsync(List<Action> reveal, CancellationToken cancellationToken)
    {
        // Rows without machine scope; the reading list built below is indexed the same way.
        var userRows = _rows.Where(row => !row.Definition.IsMachineScoped).ToList();
        if (userRows.Count == 0)
        {
            return;
        }

        // Without a store the rows are locked, but only when the reveal runs, so earlier results
        // stay visible during the scan.
        if (!_store.IsAvailable)
        {
            reveal.Add(() =>
            {
                foreach (var row in userRows)
                {
                    row.MarkUnavailable("Tweaks.Lock.NoRegistry");
                }
            });
            return;
        }

        // Okumalar arayüz iş parçacığı dışında yapılır.
        var store = _store;
        // Gives one reading per value for each row; readings[i][j] is value j of userRows[i]. The
        // token only stops the work from starting.
        var readings = await Task.Run(
            () => userRows.Select(row => row.Definition.Values
                .Select(value => store.Read(value.Subkey, value.Name))
                .ToList()).ToList(),
            cancellationToken);

        // Loaded after the reads; it refreshes the user orphan count right away rather than at
        // reveal time.
        var records = LoadUserBackups();
        reveal.Add(() =>
        {
            for (var index = 0; index < userRows.Count; index++)
            {
                // Each row gets its readings and whether a matching undo record exists, which
                // decides its revert state.
                userRows[index].ApplyUserReadings(readings[index], records.ContainsKey(userRows[index].Id));
            }

            // Raised at reveal because the user store health can change while backups are loaded.
            RefreshStoreHealth();
        });
    }

    /// <summary>
    /// Reads the machine-scoped rows through the service. Returns true when the service call
    /// failed; the failure status is then set when the results are revealed.
    /// </summary>
    private async Task<bool> ScanMachineRowsAsync(List<Action> reveal, CancellationToken cancellationToken)
    {
        // Machine-scoped rows go to the service in one request.
        var machineRows = _rows.Where(row => row.Definition.IsMachineScoped).ToList();
        if (machineRows.Count == 0)
        {
            return false;
        }

        // Without a service the rows are locked at reveal and the scan is not counted as a
        // failure.
        if (!_gateway.IsAvailable)
        {
            reveal.Add(() =>
            {
                foreach (var row in machineRows)
                {
                    row.MarkUnavailable("Tweaks.Lock.NoService");
                }
            });
            return false;
        }

        ScanTweaksResult result;
        try
        {
            // Cancellation passes through the filter below to ScanAsync, which discards the whole
            // scan.
            result = await _gateway.ScanAsync(machineRows.Select(row => row.Id).ToList(), cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // A service exception brings its own error code and detail; any other exception
            // becomes Internal with its message.
            var code = ex is SoldaZaServiceException service ? service.Code : ErrorCode.Internal;
            var detail = ex is SoldaZaServiceException known ? known.Detail : ex.Message;
            reveal.Add(() =>
            {
                foreach (var row in machineRows)
                {
                    row.MarkUnavailable("Tweaks.Lock.ScanFailed");
                }

                _host.SetStatusError("Status.TweaksScanFailed", code, detail);
            });
            // Tells ScanAsync to keep the error status set by this reveal instead of a summary.
            return true;
        }

        // Results are matched to rows by id; a row the service did not report stays locked.
        var states = new Dictionary<TweakId, TweakState>();
        // Indexed by id; if the service repeats an id, the last entry wins.
        foreach (var state in result.Tweaks)
        {
            states[state.Id] = state;
        }

        // Store health, the service orphan count and row states are all applied together at
        // reveal.
        reveal.Add(() =>
        {
            StoreHealth = result.StoreHealth;
            _serviceOrphanCount = result.OrphanBackupCount;
            RefreshOrphanCount();
            foreach (var row in machineRows)
            {
                if (states.TryGetValue(row.Id, out var state))
                {
                    row.ApplyServiceState(state);
                }
                else
                {
                    // A row the service left out is locked with the scan-failed reason instead of
                    // keeping its old state.
                    row.MarkUnavailable("Tweaks.Lock.ScanFailed");
                }
            }
        });
        return false;
    }

    /// <summary>
    /// Replaces the current selection: only selectable rows with Safe risk end up selected, and
    /// every other row is cleared.
    /// </summary>
    [RelayCommand]
    private void SelectRecommended()
    {
        foreach (var row in _rows)
        {
            row.IsSelected = row.IsSelectable && row.Risk == TweakRisk.Safe;
        }

        // Groups and selection views are refreshed once after the loop instead of per row.
        RefreshAllGroups();
    }

    /// <summary>
    /// Selects every row that is selectable, whatever its risk, and clears the rest.
    /// </summary>
    [RelayCommand]
    private void SelectAllFixable()
    {
        foreach (var row in _rows)
        {
            row.IsSelected = row.IsSelectable;
        }

        RefreshAllGroups();
    }

    /// <summary>
    /// Clears every row, including rows hidden by the current filter.
    /// </summary>
    [RelayCommand]
    private void ClearSelection()
    {
        foreach (var row in _rows)
        {
            row.IsSelected = false;
        }

        RefreshAllGroups();
    }

    // ------------------------------------------------------------------------
    // Uygulama
    // ------------------------------------------------------------------------

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ScanCommand))]
    [NotifyCanExecuteChangedFor(nameof(RequestApplyCommand))]
    [NotifyCanExecuteChangedFor(nameof(ApplySelectedCommand))]
    [NotifyCanExecuteChangedFor(nameof(RevertRowCommand))]
    [NotifyCanExecuteChangedFor(nameof(RevertLastBatchCommand))]
    private bool _isApplying;

    /// <summary>
    /// Confirmation dialog for apply; RefreshSelectionViews closes it when the selection becomes
    /// empty.
    /// </summary>
    [ObservableProperty]
    private bool _isApplyConfirmOpen;

    /// <summary>Seçili öğelerden yeniden başlatma gerektirenlerin sayısı.</summary>
    public int RebootRequiringSelectedCount => _rows.Count(row => row.IsSelected && row.RequiresReboot);

    /// <summary>
    /// Switches to the reboot wording when any selected row needs a reboot; for example 4 selected
    /// with 1 needing a reboot uses the reboot format with 4 and 1.
    /// </summary>
    public string ApplyConfirmText => RebootRequiringSelectedCount == 0
        ? Loc.Instance.Format("Tweaks.ApplyConfirmFormat", SelectedCount)
        : Loc.Instance.Format("Tweaks.ApplyConfirmRebootFormat", SelectedCount, RebootRequiringSelectedCount);

    /// <summary>
    /// Drives the extra warning in the confirmation dialog; its text lists the titles of the
    /// selected Sensitive rows.
    /// </summary>
    public bool HasSensitiveSelection => _rows.Any(row => row.IsSelected && row.Risk == TweakRisk.Sensitive);

    public string SensitiveSelectionText => Loc.Instance.Format(
        "Tweaks.ApplyConfirmSensitiveFormat",
        string.Join(", ", _rows.Where(row => row.IsSelected && row.Risk == TweakRisk.Sensitive).Select(row => row.Title)));

    /// <summary>
    /// Needs at least one selected row and no scan, apply or revert in progress.
    /// </summary>
    private bool CanApply() => HasSelection && !IsApplying && !IsScanning;

    /// <summary>
    /// Only opens the dialog; ApplySelectedCommand does the work after confirmation.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanApply))]
    private void RequestApply() => IsApplyConfirmOpen = true;

    [RelayCommand]
    private void CancelApply() => IsApplyConfirmOpen = false;

    /// <summary>
    /// Rows finished so far in the current apply or revert; user rows step it by one each.
    /// </summary>
    private int _applyDone;

    /// <summary>
    /// Zero means no operation is running and hides the progress text.
    /// </summary>
    private int _applyTotal;

    public bool HasApplyProgress => _applyTotal > 0;
    public string ApplyProgressText => Loc.Instance.Format("Tweaks.ApplyProgressFormat", _applyDone, _applyTotal);

    /// <summary>
    /// Recounted from rows with IsPendingReboot after each apply and revert.
    /// </summary>
    private int _pendingRebootCount;

    public bool HasPendingReboot => _pendingRebootCount > 0;
    public string PendingRebootText => Loc.Instance.Format("Tweaks.RebootPendingFormat", _pendingRebootCount);

    /// <summary>
    /// Seçili öğeleri uygular: önce makine kapsamındakiler servis üzerinden, sonra kullanıcı kapsamındakiler tek tek.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanApply))]
    private async Task ApplySelectedAsync(CancellationToken cancellationToken)
    {
        // The selection is captured once, so changes made during the apply do not alter this
        // batch.
        var batch = _rows.Where(row => row.IsSelected).ToList();
        if (batch.Count == 0)
        {
            return;
        }

        // Closes the dialog, blocks other commands through IsApplying and clears the old reboot
        // notice.
        IsApplyConfirmOpen = false;
        IsApplying = true;
        _pendingRebootCount = 0;
        OnPropertyChanged(nameof(HasPendingReboot));

        using var busy = _host.BeginBusy();
        // Counts applied, failed and ineffective rows for the final message.
        var tally = new ApplyTally();
        var cancelled = false;

        try
        {
            // Every row in the batch is marked busy before any work starts; the finally block
            // calls AbandonApply on all of them.
            foreach (var row in batch)
            {
                row.BeginApply();
            }

            RefreshAllGroups();
            SetApplyProgress(0, batch.Count);
            _host.SetStatus("Status.TweaksApplying", batch.Count);

            // Machine rows go in one service request before any user row is touched.
            var machineRows = batch.Where(row => row.Definition.IsMachineScoped).ToList();
            if (machineRows.Count > 0)
            {
                await ApplyMachineRowsAsync(machineRows, cancellationToken);
                foreach (var row in machineRows)
                {
                    tally.Record(row);
                }

                // All machine rows count as done together, since they were handled in a single
                // request.
                SetApplyProgress(machineRows.Count, batch.Count);
            }

            var userRows = batch.Where(row => !row.Definition.IsMachineScoped).ToList();
            if (userRows.Count > 0)
            {
                // Undo records are loaded once for the batch; this also refreshes the user orphan
                // count.
                var records = LoadUserBackups();
                foreach (var row in userRows)
                {
                    // Cancellation is checked between rows; rows after the break are never
                    // attempted and show up in the not-attempted count.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancelled = true;
                        break;
                    }

                    await ApplyUserRowAsync(row, records, cancellationToken);
                    tally.Record(row);
                    // For a batch of 5 with 2 machine rows, progress goes 2/5, then 3/5, 4/5 and
                    // 5/5 as the user rows finish.
                    SetApplyProgress(_applyDone + 1, batch.Count);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation thrown from a machine request or a user row lands here; the rows
            // counted so far keep their tally.
            cancelled = true;
        }
        finally
        {
            // Called for every row, including ones never attempted.
            foreach (var row in batch)
            {
                row.AbandonApply();
            }

            // Son toplu işlem, geri alınabilir ve hatasız kalan öğelerden oluşur.
            _lastBatch.Clear();
            // Only revertible rows without error are kept, so RevertLastBatch never targets a row
            // that failed in this batch.
            _lastBatch.AddRange(batch.Where(row => row.IsRevertible && !row.HasError).Select(row => row.Id));

            // Zero total hides the apply progress.
            SetApplyProgress(0, 0);
            IsApplying = false;

            // Counted over all rows, not only this batch, so reboots left from other changes still
            // show.
            _pendingRebootCount = _rows.Count(row => row.IsPendingReboot);
            OnPropertyChanged(nameof(HasPendingReboot));
            OnPropertyChanged(nameof(PendingRebootText));

            RefreshCounters();
            RefreshStoreHealth();
            RefreshRevertViews();
        }

        // Runs outside the finally, so it is skipped when an exception other than cancellation
        // escapes. Example: a batch of 5 cancelled after 3 recorded rows reports 2 not attempted.
        ReportApplyOutcome(tally, cancelled, batch.Count - tally.Total);
    }

    /// <summary>
    /// Makine kapsamındaki öğeler için servise tek bir istek gönderir ve sonuçları satırlara işler.
    /// </summary>
    private async Task RunMachineOperationAsync(
        IReadOnlyList<TweakRow> rows,
        Func<IReadOnlyList<TweakId>, CancellationToken, Task<MachineOperationResponse>> operation,
        string failureKey,
        CancellationToken cancellationToken)
    {
        // Sends one machine operation, updates store health, re-reads the rows that succeeded and
        // writes each row's result; apply and revert both use it with their own gateway call and
        // failure key.
        var ids = rows.Select(row => row.Id).ToList();
        try
        {
            // The operation delegate adapts the apply or revert result to one response shape.
            var response = await operation(ids, cancellationToken);

            // Health is taken from every successful response, before the per-row results are
            // looked at.
            StoreHealth = response.StoreHealth;
            var results = new Dictionary<TweakId, TweakOperationResult>();
            // Indexed by id; if the service repeats an id, the last entry wins.
            foreach (var entry in response.Results)
            {
                results[entry.Id] = entry;
            }

            // Yalnızca başarılı olan öğelerin güncel değerleri servisten yeniden okunur.
            var applied = ids
                .Where(id => results.TryGetValue(id, out var result) && result.Error == ErrorCode.Unspecified)
                .ToList();
            // A row counts as applied when its result has no error code; only those are scanned
            // again.
            if (applied.Count > 0)
            {
                await RefreshMachineValuesAsync(rows, applied, cancellationToken);
            }

            // Rows get their fresh state first and then their operation result, so the operation
            // result is what the row ends up showing.
            foreach (var row in rows)
            {
                if (results.TryGetValue(row.Id, out var result))
                {
                    row.ApplyOperationResult(result);
                }
                else
                {
                    // A row with no result entry is marked unanswered instead of being treated as
                    // success or failure.
                    row.MarkApplyUnanswered("servis bu madde için sonuç döndürmedi");
                }
            }
        }
        catch (SoldaZaServiceException ex)
        {
            // A rejected request fails every row with the service's code and detail, and also sets
            // an error status.
            foreach (var row in rows)
            {
                row.MarkApplyRejected(ex.Code, ex.Detail);
            }

            _host.SetStatusError(failureKey, ex.Code, ex.Detail);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Other failures mark each row unanswered with the exception message and set no
            // status; cancellation still goes to the caller.
            foreach (var row in rows)
            {
                row.MarkApplyUnanswered(ex.Message);
            }
        }
    }

    /// <summary>
    /// Apply variant: sends the host entitlement with the ids and reports failures under the
    /// apply-failed status key.
    /// </summary>
    private Task ApplyMachineRowsAsync(IReadOnlyList<TweakRow> rows, CancellationToken cancellationToken) =>
        RunMachineOperationAsync(
            rows,
            async (ids, token) =>
            {
                // The entitlement is read from the host each time a request is sent.
                var result = await _gateway.ApplyAsync(_host.Entitlement, ids, token);
                return new MachineOperationResponse(result.Results, result.StoreHealth);
            },
            "Status.TweaksApplyFailed",
            cancellationToken);

    /// <summary>
    /// Verilen makine öğelerinin güncel durumunu servisten yeniden okur; hata olursa satırlar olduğu gibi kalır.
    /// </summary>
    private async Task RefreshMachineValuesAsync(IReadOnlyList<TweakRow> rows, IReadOnlyList<TweakId> ids, CancellationToken cancellationToken)
    {
        // Best effort: a failed re-read is swallowed and the rows keep their current state, which
        // RunMachineOperationAsync then overrides with the operation results. Cancellation is not
        // swallowed.
        try
        {
            var result = await _gateway.ScanAsync(ids, cancellationToken);
            var states = new Dictionary<TweakId, TweakState>();
            foreach (var state in result.Tweaks)
            {
                states[state.Id] = state;
            }

            // Rows missing from the scan result are left as they were.
            foreach (var row in rows)
            {
                if (states.TryGetValue(row.Id, out var state))
                {
                    row.ApplyServiceState(state);
                }
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Kullanıcı kapsamındaki bir öğeyi arayüz iş parçacığı dışında uygular.
    /// </summary>
    private async Task ApplyUserRowAsync(TweakRow row, IReadOnlyDictionary<TweakId, TweakBackup> records, CancellationToken cancellationToken)
    {
        // Definition, store and backups are copied to locals so the background work uses no view
        // model members.
        var definition = row.Definition;
        var store = _store;
        var backups = _backups;
        // Null when the row has no matching undo record; ApplyUserValues then reports the row as
        // not revertible unless it saves a new record.
        var existing = records.GetValueOrDefault(row.Id);

        // The token only stops the work from starting; once running, ApplyUserValues finishes the
        // row.
        var outcome = await Task.Run(
            () => ApplyUserValues(definition, store, backups, existing),
            cancellationToken);

        // The row takes the post-write readings and outcome, and updates its status, error and
        // revert state from them.
        row.ApplyUserWriteResult(outcome.Readings, outcome.Error, outcome.Reason, outcome.Win32Code, outcome.Detail, outcome.Revertible);
    }

    /// <summary>
    /// Reads each value, stops if any read blocks a write, skips values already at their desired
    /// state, saves an undo record, then writes the rest in order and reads everything again.
    /// Nothing is written unless the undo record was saved.
    /// </summary>
    private static UserApplyOutcome ApplyUserValues(TweakDefinition definition, ITweakStore store, ITweakBackupStore backups, TweakBackup? existing)
    {
        var values = definition.Values;
        // Pre-apply readings in catalog value order; they feed the blocker check, the skip check
        // and the undo record.
        var previous = values.Select(value => store.Read(value.Subkey, value.Name)).ToList();
        // Whether an earlier record exists decides revertibility on paths that return before
        // writing.
        var hadBackup = existing is not null;

        // Herhangi bir değer yazmayı engelliyorsa hiçbir şey yazılmaz.
        for (var index = 0; index < values.Count; index++)
        {
            // The first blocking value stops the whole tweak, so no value of it is written.
            var blocker = BlockerFor(values[index], previous[index]);
            if (blocker is { } reason)
            {
                // A read failure maps to Internal and every other blocker to FailedPrecondition;
                // the pre-apply readings are returned unchanged.
                return new UserApplyOutcome(
                    previous,
                    Error: reason == TweakReason.ReadFailed ? ErrorCode.Internal : ErrorCode.FailedPrecondition,
                    Reason: reason,
                    Win32Code: 0u,
                    Detail: BlockerDetail(reason),
                    Revertible: hadBackup);
            }
        }

        // Indexes of values still different from their target; for 3 values where only the second
        // already matches, writes is [0, 2].
        var writes = Enumerable.Range(0, values.Count)
            .Where(index => !MatchesDesired(values[index], previous[index]))
            .ToList();

        // Tüm değerler zaten istenen durumdaysa yazma yapılmaz.
        if (writes.Count == 0)
        {
            // Success with AlreadyInDesiredState; no backup is saved and nothing is written.
            return new UserApplyOutcome(
                previous,
                ErrorCode.Unspecified,
                Reason: TweakReason.AlreadyInDesiredState,
                Win32Code: 0u,
                Detail: string.Empty,
                Revertible: hadBackup);
        }

        // Önceki değerler kaydedilemezse yazma yapılmaz.
        if (!backups.TrySave(BuildBackup(definition, previous, existing)))
        {
            // A failed save stops the apply before any write.
            return new UserApplyOutcome(
                previous,
                ErrorCode.Internal,
                Reason: TweakReason.BackupWriteFailed,
                Win32Code: 0u,
                Detail: "geri alma kaydı yazılamadı; geri alınamayacak bir yazma yapılmaz",
                Revertible: hadBackup);
        }

        // İlk başarısız yazmada durulur.
        TweakWriteResult? failure = null;
        // Name of the value whose write failed, used as the prefix of the error detail.
        var failingValueName = string.Empty;
        // Writes follow catalog order and stop at the first failure, so later values keep their
        // old state.
        foreach (var index in writes)
        {
            // Each value is written with its catalog desired setting.
            var write = store.Write(values[index].Subkey, values[index].Name, values[index].Desired);
            // The write result carries the outcome, Win32 code and detail used below.
            if (!write.IsWritten)
            {
                failure = write;
                failingValueName = values[index].Name;
                break;
            }
        }

        // Yazmanın ardından değerler yeniden okunur.
        var current = values.Select(value => store.Read(value.Subkey, value.Name)).ToList();

        // A failed write still re-reads all values, so the row shows what actually changed.
        if (failure is not null)
        {
            // Revertible is true because the undo record was saved before the partial write.
            return new UserApplyOutcome(
                current,
                failure.Outcome == TweakWriteOutcome.AccessDenied ? ErrorCode.PermissionDenied : ErrorCode.Internal,
                Reason: TweakReason.WriteFailed,
                Win32Code: failure.Win32Code,
                Detail: $"{failingValueName}: {failure.Detail}",
                Revertible: true);
        }

        // Full success: post-write readings, no error and revertible.
        return new UserApplyOutcome(
            current,
            Error: ErrorCode.Unspecified,
            Reason: TweakReason.Unspecified,
            Win32Code: 0u,
            Detail: string.Empty,
            Revertible: true);
    }

    /// <summary>
    /// Mevcut okuma, istenen değerin yazılmasını engelliyorsa nedenini döndürür.
    /// </summary>
    private static TweakReason? BlockerFor(TweakUserValue op, TweakValueReading reading) => reading.Outcome switch
    {
        // Değer var ama türü katalogdakinden farklı
        TweakReadOutcome.Present when reading.Value is { } present && !present.SameKind(op.Desired) =>
            TweakReason.ValueTypeMismatch,

        TweakReadOutcome.Present => null,

        TweakReadOutcome.TypeMismatch => TweakReason.ValueTypeMismatch,

        // Katalog yokluğun anlamını tanımlıyorsa eksik değer engel değildir.
        TweakReadOutcome.Absent when op.Absence != TweakAbsence.Unknown =>
            null,

        TweakReadOutcome.Absent =>
            TweakReason.ValueAbsent,

        TweakReadOutcome.KeyMissing when op.Absence != TweakAbsence.Unknown =>
            null,

        TweakReadOutcome.KeyMissing =>
            TweakReason.KeyAbsent,

        _ => TweakReason.ReadFailed,
    };

    /// <summary>
    /// Fixed detail text for each blocker; anything not listed, ReadFailed included, falls to the
    /// read-failed text.
    /// </summary>
    private static string BlockerDetail(TweakReason blocker) => blocker switch
    {
        TweakReason.ValueTypeMismatch => "değerin registry tipi katalogun beklediğinden farklı",
        TweakReason.KeyAbsent => "registry anahtarı bu makinede yok",
        TweakReason.ValueAbsent => "değer yok ve katalog yokluk için bir karşılık beyan etmiyor",
        _ => "önceki değer okunamadı; yazma yapılmadı",
    };

    /// <summary>
    /// Okunan değerin istenen değerle aynı olup olmadığını söyler; eksik değer yalnızca katalog yokluğu istenen değere eşitlediğinde eşleşir.
    /// </summary>
    private static bool MatchesDesired(TweakUserValue op, TweakValueReading reading) => reading.Outcome switch
    {
        TweakReadOutcome.Present when reading.Value is { } value && value.SameKind(op.Desired) => value == op.Desired,
        TweakReadOutcome.Absent or TweakReadOutcome.KeyMissing =>
            op.Absence == TweakAbsence.Equals && op.AbsentValue is { } absent && absent == op.Desired,
        _ => false,
    };

    /// <summary>
    /// Uygulama öncesi değerlerden geri alma kaydı oluşturur.
    /// Zaten istenen durumdaki bir değer için eski kayıttaki önceki değer korunur.
    /// </summary>
    private static TweakBackup BuildBackup(TweakDefinition definition, IReadOnlyList<TweakValueReading> previous, TweakBackup? existing)
    {
        // New undo record timestamped in Unix milliseconds; BootTime is written as 0.
        var entry = new TweakBackup
        {
            Id = definition.Id,
            RecordedAtMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            BootTime = 0,
        };

        // One backup entry per catalog value, in the same order, which is what Matches checks
        // later.
        for (var index = 0; index < definition.Values.Count; index++)
        {
            var operation = definition.Values[index];
            var reading = previous[index];

            // A value already at its target would otherwise record the tweak's own value as the
            // previous one; if the old record has an entry at this index with the same target,
            // that earlier previous value is kept.
            if (MatchesDesired(operation, reading)
                && existing is not null
                && index < existing.Values.Count
                && existing.Values[index].Target == operation.Target)
            {
                // Cloned so the new record does not share the entry object with the old one.
                entry.Values.Add(existing.Values[index].Clone());
                continue;
            }

            // A present value stores its previous setting; any other read outcome is recorded as
            // absent, which revert undoes by deleting.
            entry.Values.Add(reading.Outcome == TweakReadOutcome.Present && reading.Value is { } value
                ? new TweakBackupValue { Target = operation.Target, Presence = TweakValuePresence.Present, Previous = ToWire(value) }
                : new TweakBackupValue { Target = operation.Target, Presence = TweakValuePresence.Absent });
        }

        // The record is returned unsaved; ApplyUserValues saves it with TrySave before writing.
        return entry;
    }

    /// <summary>
    /// Any kind other than Dword is stored as text.
    /// </summary>
    private static TweakValue ToWire(TweakSetting setting) => setting.Kind == TweakValueKind.Dword
        ? new TweakValue { Dword = setting.Dword }
        : new TweakValue { Text = setting.Text };

    /// <summary>
    /// Kullanıcı deposundaki geri alma kayıtlarını yükler; bilinen bir tanımla eşleşmeyenler sahipsiz sayılır.
    /// </summary>
    private IReadOnlyDictionary<TweakId, TweakBackup> LoadUserBackups()
    {
        // Keeps records that map to a known user definition and whose shape matches it; everything
        // else is counted as an orphan.
        var accepted = new Dictionary<TweakId, TweakBackup>();
        uint orphans = 0;
        // Reads every record the backup store returns.
        foreach (var record in _backups.Load())
        {
            // Both checks must pass: the id must be a user-scoped definition and the record must
            // match its values one for one.
            if (_userDefinitions.TryGetValue(record.Id, out var definition) && Matches(definition, record))
            {
                // If two accepted records share an id, the later one wins.
                accepted[record.Id] = record;
            }
            else
            {
                // Orphans are counted but never deleted here.
                orphans++;
            }
        }

        // Replaces, not adds to, the user orphan count on each load.
        _userOrphanCount = orphans;
        RefreshOrphanCount();
        return accepted;
    }

    /// <summary>
    /// Kaydın değerleri tanımın değerleriyle aynı hedefleri sırayla taşıyor ve geri yüklenebiliyorsa eşleşir.
    /// </summary>
    private static bool Matches(TweakDefinition definition, TweakBackup record) =>
        record.Values.Count == definition.Values.Count
            && definition.Values.Select((op, index) => op.Target == record.Values[index].Target && IsRestorable(record.Values[index])).All(match => match);

    /// <summary>
    /// A recorded absence can always be restored (by deleting); a recorded value only when it
    /// converts to a setting.
    /// </summary>
    private static bool IsRestorable(TweakBackupValue recorded) =>
        recorded.Presence == TweakValuePresence.Absent
            || (recorded.Presence == TweakValuePresence.Present && FromWire(recorded.Previous) is not null);

    /// <summary>
    /// Message priority: cancelled, then any failure, then ineffective rows, then plain success.
    /// </summary>
    private void ReportApplyOutcome(ApplyTally tally, bool cancelled, int notAttempted)
    {
        string message;
        if (cancelled)
        {
            // The cancelled message reports the rows applied and the rows never attempted.
            message = Loc.Instance.Format("Status.TweaksApplyCancelled", tally.Applied, notAttempted);
        }
        else if (tally.Failed > 0)
        {
            // The partial message includes the error text of the first failed row.
            message = Loc.Instance.Format("Status.TweaksAppliedPartial", tally.Applied, tally.Failed, tally.FirstError);
        }
        else if (tally.Ineffective > 0)
        {
            // Ineffective rows finished without error but did not reach Optimized.
            message = Loc.Instance.Format("Status.TweaksAppliedIneffective", tally.Applied, tally.Ineffective);
        }
        else
        {
            message = Loc.Instance.Format("Status.TweaksApplied", tally.Applied);
        }

        // The message is already formatted, so it is set verbatim instead of by key.
        _host.SetStatusVerbatim(message);
        // One log line for the whole batch.
        _host.AppendActionLog(Loc.Instance["Tweaks.ModuleTitle"], "Tweaks.Log.Batch", message);
        // Also logs rows still in error outside this batch, since it walks every row.
        foreach (var row in _rows.Where(row => row.HasError))
        {
            // Detail is appended after a dash only when the row has one.
            _host.AppendActionLog(row.Title, "Tweaks.Log.Failed", row.HasDetail ? $"{row.ErrorText} — {row.Detail}" : row.ErrorText);
        }
    }

    // ------------------------------------------------------------------------
    // Geri alma
    // ------------------------------------------------------------------------

    public string RevertConfirmText => Loc.Instance.Format(
        "Tweaks.RevertConfirmFormat",
        string.Join(", ", _pendingRevert.Select(row => row.Title)));

    /// <summary>
    /// Revert confirmation dialog; opened for sensitive rows, closed by confirm or cancel.
    /// </summary>
    [ObservableProperty]
    private bool _isRevertConfirmOpen;

    /// <summary>
    /// True while the last apply left at least one revertible row.
    /// </summary>
    public bool HasLastBatch => _lastBatch.Count > 0;
    public string LastBatchText => Loc.Instance.Format("Tweaks.LastBatchFormat", _lastBatch.Count);

    /// <summary>
    /// Needs a revertible row and no apply, revert or scan in progress.
    /// </summary>
    private bool CanRevertRow(TweakRow? row) =>
        row is not null && row.IsRevertible && !IsApplying && !IsScanning;

    /// <summary>Tek bir öğeyi geri alır; hassas öğeler önce onay ister.</summary>
    [RelayCommand(CanExecute = nameof(CanRevertRow))]
    private async Task RevertRowAsync(TweakRow? row, CancellationToken cancellationToken)
    {
        // The command parameter may be null from the binding; nothing happens then.
        if (row is null)
        {
            return;
        }

        // Sensitive rows go through the confirmation dialog instead of being reverted at once.
        if (row.Risk == TweakRisk.Sensitive)
        {
            OpenRevertConfirm([row]);
            return;
        }

        // A single row goes through the same pipeline as a batch.
        await RevertRowsAsync([row], cancellationToken);
    }

    /// <summary>
    /// Enabled while the last batch holds any id and no apply, revert or scan is running.
    /// </summary>
    private bool CanRevertLastBatch() => HasLastBatch && !IsApplying && !IsScanning;

    [RelayCommand(CanExecute = nameof(CanRevertLastBatch))]
    private async Task RevertLastBatchAsync(CancellationToken cancellationToken)
    {
        // Rows come out in _rows order, not the order they were applied, and only those still
        // revertible are included.
        var rows = _rows.Where(row => _lastBatch.Contains(row.Id) && row.IsRevertible).ToList();
        if (rows.Count == 0)
        {
            return;
        }

        // One sensitive row in the batch sends the whole batch through confirmation.
        if (rows.Any(row => row.Risk == TweakRisk.Sensitive))
        {
            OpenRevertConfirm(rows);
            return;
        }

        await RevertRowsAsync(rows, cancellationToken);
    }

    [RelayCommand]
    private void CancelRevert()
    {
        // Discards the pending rows and closes the dialog without reverting anything.
        _pendingRevert.Clear();
        IsRevertConfirmOpen = false;
        OnPropertyChanged(nameof(RevertConfirmText));
    }

    [RelayCommand]
    private async Task ConfirmRevertAsync(CancellationToken cancellationToken)
    {
        // Copied before clearing, since the revert itself runs from this copy.
        var rows = _pendingRevert.ToList();
        _pendingRevert.Clear();
        IsRevertConfirmOpen = false;
        OnPropertyChanged(nameof(RevertConfirmText));

        // An empty list closes the dialog without running a revert.
        if (rows.Count > 0)
        {
            await RevertRowsAsync(rows, cancellationToken);
        }
    }

    private void OpenRevertConfirm(IReadOnlyList<TweakRow> rows)
    {
        // Replaces any earlier pending rows rather than adding to them.
        _pendingRevert.Clear();
        _pendingRevert.AddRange(rows);
        IsRevertConfirmOpen = true;
        OnPropertyChanged(nameof(RevertConfirmText));
    }

    /// <summary>Verilen öğeleri geri alır: önce makine kapsamındakiler, sonra kullanıcı kapsamındakiler.</summary>
    private async Task RevertRowsAsync(IReadOnlyList<TweakRow> rows, CancellationToken cancellationToken)
    {
        // Reuses IsApplying, so scan, apply and revert commands stay disabled during a revert.
        IsApplying = true;
        using var busy = _host.BeginBusy();
        var tally = new ApplyTally();
        var cancelled = false;

        try
        {
            foreach (var row in rows)
            {
                row.BeginApply();
            }

            // Groups and selection views are refreshed after the rows are marked busy.
            RefreshAllGroups();
            SetApplyProgress(0, rows.Count);
            _host.SetStatus("Status.TweaksReverting", rows.Count);

            // Machine rows are reverted in one service request before the user rows.
            var machineRows = rows.Where(row => row.Definition.IsMachineScoped).ToList();
            if (machineRows.Count > 0)
            {
                await RevertMachineRowsAsync(machineRows, cancellationToken);
                foreach (var row in machineRows)
                {
                    // Revert tallies have no ineffective bucket: any row without error counts as
                    // reverted.
                    tally.RecordRevert(row);
                }

                SetApplyProgress(machineRows.Count, rows.Count);
            }

            var userRows = rows.Where(row => !row.Definition.IsMachineScoped).ToList();
            if (userRows.Count > 0)
            {
                // Records are loaded again because an apply may have saved new ones since the last
                // load.
                var records = LoadUserBackups();
                foreach (var row in userRows)
                {
                    // Checked between rows; rows after the break are never attempted.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancelled = true;
                        break;
                    }

                    // A user row with no matching record fails with NoBackup inside
                    // RevertUserValues.
                    await RevertUserRowAsync(row, records, cancellationToken);
                    tally.RecordRevert(row);
                    SetApplyProgress(_applyDone + 1, rows.Count);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation from any step stops the revert; rows already recorded keep their tally.
            cancelled = true;
        }
        finally
        {
            foreach (var row in rows)
            {
                // Releases the busy state of every row, attempted or not.
                row.AbandonApply();
            }

            // Artık geri alınamayan öğeler son toplu işlemden çıkarılır.
            _lastBatch.RemoveAll(id => rows.Any(row => row.Id == id && !row.IsRevertible));

            // Progress is hidden and other commands are enabled again.
            SetApplyProgress(0, 0);
            IsApplying = false;
            // Reboot notice and counters are recomputed over all rows, as after an apply.
            _pendingRebootCount = _rows.Count(row => row.IsPendingReboot);
            OnPropertyChanged(nameof(HasPendingReboot));
            OnPropertyChanged(nameof(PendingRebootText));
            RefreshCounters();
            RefreshStoreHealth();
            RefreshRevertViews();
        }

        // Like apply, this runs only when no exception other than cancellation escaped.
        ReportRevertOutcome(tally, cancelled, rows.Count - tally.Total);
    }

    /// <summary>
    /// Revert variant: sends the host entitlement with the ids and reports failures under the
    /// revert-failed status key.
    /// </summary>
    private Task RevertMachineRowsAsync(IReadOnlyList<TweakRow> rows, CancellationToken cancellationToken) =>
        RunMachineOperationAsync(
            rows,
            async (ids, token) =>
            {
                var result = await _gateway.RevertAsync(_host.Entitlement, ids, token);
                return new MachineOperationResponse(result.Results, result.StoreHealth);
            },
            "Status.TweaksRevertFailed",
            cancellationToken);

    /// <summary>
    /// Mirror of ApplyUserRowAsync for revert, with the row's record looked up by id.
    /// </summary>
    private async Task RevertUserRowAsync(TweakRow row, IReadOnlyDictionary<TweakId, TweakBackup> records, CancellationToken cancellationToken)
    {
        var definition = row.Definition;
        var store = _store;
        var backups = _backups;
        // The record is left null when the row has no accepted undo record.
        records.TryGetValue(row.Id, out var record);

        var outcome = await Task.Run(
            () => RevertUserValues(definition, store, backups, record),
            cancellationToken);

        row.ApplyUserWriteResult(outcome.Readings, outcome.Error, outcome.Reason, outcome.Win32Code, outcome.Detail, outcome.Revertible);
    }

    /// <summary>
    /// Kayıtlı önceki değerleri geri yazar.
    /// Mevcut değer ne bizim yazdığımız ne de kayıttaki değerse hiçbir şey yazılmaz.
    /// </summary>
    private static UserApplyOutcome RevertUserValues(TweakDefinition definition, ITweakStore store, ITweakBackupStore backups, TweakBackup? record)
    {
        // Current readings are taken first, so they come back to the row on every early exit.
        var values = definition.Values;
        var current = values.Select(value => store.Read(value.Subkey, value.Name)).ToList();

        // Without a record of the same length nothing is written and the row is marked not
        // revertible.
        if (record is null || record.Values.Count != values.Count)
        {
            return new UserApplyOutcome(
                current,
                ErrorCode.FailedPrecondition,
                Reason: TweakReason.NoBackup,
                Win32Code: 0u,
                Detail: "bu tweak'i biz uygulamamışız; okumadığımız bir değeri yazmayız",
                Revertible: false);
        }

        // Any failed read stops the revert, since drift cannot be judged without a value.
        if (current.Any(reading => reading.Outcome == TweakReadOutcome.Failed))
        {
            return new UserApplyOutcome(
                current,
                ErrorCode.Internal,
                Reason: TweakReason.ReadFailed,
                Win32Code: 0u,
                Detail: "mevcut değer okunamadı; yazma yapılmadı",
                Revertible: true);
        }

        // Every value must be either still at its target or back at its recorded previous value;
        // for example if the user changed a value to something else, the revert stops with
        // ValueDrifted and nothing is written.
        for (var index = 0; index < values.Count; index++)
        {
            if (!MatchesDesired(values[index], current[index]) && !MatchesRecorded(record.Values[index], current[index]))
            {
                return new UserApplyOutcome(
                    current,
                    ErrorCode.FailedPrecondition,
                    Reason: TweakReason.ValueDrifted,
                    Win32Code: 0u,
                    Detail: $"{values[index].Name}: mevcut değeri biz yazmadık, geri almıyoruz",
                    Revertible: true);
            }
        }

        // Name of the value whose restore failed, used as the detail prefix.
        TweakWriteResult? failure = null;
        var failingValueName = string.Empty;
        for (var index = 0; index < values.Count; index++)
        {
            // An absent entry deletes the value, a present one writes the stored setting, and an
            // entry that cannot be converted fails without touching the store.
            var result = record.Values[index].Presence == TweakValuePresence.Absent
                ? store.Delete(values[index].Subkey, values[index].Name)
                : FromWire(record.Values[index].Previous) is { } previous
                    ? store.Write(values[index].Subkey, values[index].Name, previous)
                    : TweakWriteResult.Failed(0u, "kayıtta yazılabilir bir önceki değer yok");
            // The first failure stops the loop, so later values keep their current state.
            if (!result.IsWritten)
            {
                failure = result;
                failingValueName = values[index].Name;
                break;
            }
        }

        // Yazmanın ardından değerler yeniden okunur.
        var after = values.Select(value => store.Read(value.Subkey, value.Name)).ToList();

        // A partial restore keeps the row revertible so it can be tried again.
        if (failure is not null)
        {
            // AccessDenied maps to PermissionDenied and any other write failure to Internal.
            return new UserApplyOutcome(
                after,
                failure.Outcome == TweakWriteOutcome.AccessDenied ? ErrorCode.PermissionDenied : ErrorCode.Internal,
                Reason: TweakReason.WriteFailed,
                Win32Code: failure.Win32Code,
                Detail: $"{failingValueName}: {failure.Detail}",
                Revertible: true);
        }

        // The undo record is removed only after every value is restored.
        var backupClosed = backups.TryRemove(definition.Id);

        // If the record could not be removed it stays on disk, so the row is still reported
        // revertible.
        return new UserApplyOutcome(
            after,
            ErrorCode.Unspecified,
            Reason: TweakReason.Unspecified,
            Win32Code: 0u,
            Detail: string.Empty,
            Revertible: !backupClosed);
    }

    /// <summary>
    /// Mevcut okumanın kayıttaki önceki değerle aynı olup olmadığını söyler.
    /// </summary>
    private static bool MatchesRecorded(TweakBackupValue recorded, TweakValueReading current)
    {
        // A recorded absence matches both a missing value and a missing key.
        if (recorded.Presence == TweakValuePresence.Absent)
        {
            return current.Outcome is TweakReadOutcome.Absent or TweakReadOutcome.KeyMissing;
        }

        // A recorded value matches only a present reading with an equal setting; an entry that
        // cannot be converted never matches.
        return current.Outcome == TweakReadOutcome.Present
            && current.Value is { } value
            && FromWire(recorded.Previous) is { } previous
            && previous == value;
    }

    /// <summary>
    /// Kayıttaki değeri ayar değerine çevirir; boş ya da tanınmayan değerde null döner.
    /// </summary>
    private static TweakSetting? FromWire(TweakValue? value) => value?.ValueCase switch
    {
        TweakValue.ValueOneofCase.Dword => TweakSetting.OfDword(value.Dword),
        TweakValue.ValueOneofCase.Text => TweakSetting.OfText(value.Text),
        _ => null,
    };

    /// <summary>
    /// Priority: cancelled, then partial failure, then full success, with the first error text in
    /// the partial message.
    /// </summary>
    private void ReportRevertOutcome(ApplyTally tally, bool cancelled, int notAttempted)
    {
        var message = cancelled
            ? Loc.Instance.Format("Status.TweaksRevertCancelled", tally.Applied, notAttempted)
            : tally.Failed > 0
                ? Loc.Instance.Format("Status.TweaksRevertedPartial", tally.Applied, tally.Failed, tally.FirstError)
                : Loc.Instance.Format("Status.TweaksReverted", tally.Applied);

        // Status and log entries follow the same pattern as ReportApplyOutcome, under the reverted
        // log key.
        _host.SetStatusVerbatim(message);
        _host.AppendActionLog(Loc.Instance["Tweaks.ModuleTitle"], "Tweaks.Log.Reverted", message);
        // Walks all rows, so errors from earlier operations are logged again.
        foreach (var row in _rows.Where(row => row.HasError))
        {
            _host.AppendActionLog(row.Title, "Tweaks.Log.Failed", row.HasDetail ? $"{row.ErrorText} — {row.Detail}" : row.ErrorText);
        }
    }

    /// <summary>
    /// Called after scans, applies and reverts, since those change _lastBatch and the revert
    /// CanExecute inputs.
    /// </summary>
    private void RefreshRevertViews()
    {
        OnPropertyChanged(nameof(HasLastBatch));
        OnPropertyChanged(nameof(LastBatchText));
        RevertRowCommand.NotifyCanExecuteChanged();
        RevertLastBatchCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Sets both counters and raises the visibility and text properties; total zero hides progress.
    /// </summary>
    private void SetApplyProgress(int done, int total)
    {
        _applyDone = done;
        _applyTotal = total;
        OnPropertyChanged(nameof(HasApplyProgress));
        OnPropertyChanged(nameof(ApplyProgressText));
    }

    /// <summary>
    /// User store health is read live from the backup store, so it is raised after anything that
    /// may have touched backups.
    /// </summary>
    private void RefreshStoreHealth()
    {
        OnPropertyChanged(nameof(UserStoreHealth));
        OnPropertyChanged(nameof(EffectiveStoreHealth));
        OnPropertyChanged(nameof(HasStoreWarning));
        OnPropertyChanged(nameof(StoreWarningText));
    }

    /// <summary>
    /// Raises the three orphan properties after either orphan count changes.
    /// </summary>
    private void RefreshOrphanCount()
    {
        OnPropertyChanged(nameof(OrphanBackupCount));
        OnPropertyChanged(nameof(OrphanBackupText));
        OnPropertyChanged(nameof(HasOrphanBackups));
    }

    /// <summary>Sağlayıcısı kullanılamayan öğeleri kilitler.</summary>
    private void ApplyProviderLocks()
    {
        // Each row depends on the gateway when machine-scoped and on the store otherwise; rows
        // whose provider is available are left as they are.
        foreach (var row in _rows)
        {
            if (row.Definition.IsMachineScoped
                ? !_gateway.IsAvailable
                : !_store.IsAvailable)
            {
                row.MarkUnavailable(row.Definition.IsMachineScoped ? "Tweaks.Lock.NoService" : "Tweaks.Lock.NoRegistry");
            }
        }
    }

    /// <summary>Seçili kategoriye ve "yalnızca sorunlar" süzgecine göre görünürlüğü günceller.</summary>
    private void ApplyFilter()
    {
        // Visibility needs both checks; for example with a category chosen and ShowOnlyIssues on,
        // a row in that category that does not need attention is hidden.
        foreach (var row in _rows)
        {
            row.IsVisible = (SelectedCategory is null || row.Group == SelectedCategory)
                && (!ShowOnlyIssues || row.NeedsAttention);
        }

        // Groups recompute their selection state, which may depend on visibility.
        foreach (var group in Groups)
        {
            group.RefreshSelection();
        }

        // Raised so the empty-list state can follow the filter.
        OnPropertyChanged(nameof(HasVisibleRows));
    }

    /// <summary>
    /// Chips refresh their own state from their rows after counters change.
    /// </summary>
    private void RefreshCategories()
    {
        foreach (var chip in Categories)
        {
            chip.Refresh();
        }
    }

    /// <summary>Seçimi değişen öğenin grubunu ve seçim göstergelerini yeniler.</summary>
    private void OnRowSelectionChanged(TweakRow row)
    {
        // Only the changed row's group is refreshed; a group kind missing from the map is skipped.
        if (_groupsByKind.TryGetValue(row.Group, out var group))
        {
            group.RefreshSelection();
        }

        // Selection counts and the apply commands are updated after every single row change.
        RefreshSelectionViews();
    }

    /// <summary>Tüm grupların seçim durumunu ve seçim göstergelerini yeniler.</summary>
    private void RefreshAllGroups()
    {
        // Used after bulk selection changes and busy state changes, where many groups may be
        // affected at once.
        foreach (var group in Groups)
        {
            group.RefreshSelection();
        }

        RefreshSelectionViews();
    }

    /// <summary>
    /// Raises every selection-derived property and re-checks both apply commands.
    /// </summary>
    private void RefreshSelectionViews()
    {
        OnPropertyChanged(nameof(SelectedCount));
        OnPropertyChanged(nameof(SelectionText));
        OnPropertyChanged(nameof(HasSelection));
        OnPropertyChanged(nameof(RebootRequiringSelectedCount));
        OnPropertyChanged(nameof(ApplyConfirmText));
        OnPropertyChanged(nameof(HasSensitiveSelection));
        OnPropertyChanged(nameof(SensitiveSelectionText));
        RequestApplyCommand.NotifyCanExecuteChanged();
        ApplySelectedCommand.NotifyCanExecuteChanged();

        // Seçim boşalırsa onay penceresi kapanır.
        if (IsApplyConfirmOpen && !HasSelection)
        {
            // The dialog closes when the last selected row is cleared while it is open.
            IsApplyConfirmOpen = false;
        }
    }

    /// <summary>
    /// Raises the status counters, then refreshes groups, selection views and chips.
    /// </summary>
    private void RefreshCounters()
    {
        OnPropertyChanged(nameof(IssueCount));
        OnPropertyChanged(nameof(OptimizedCount));
        OnPropertyChanged(nameof(UnknownCount));
        OnPropertyChanged(nameof(NotApplicableCount));
        OnPropertyChanged(nameof(SummaryText));
        OnPropertyChanged(nameof(HasVisibleRows));
        RefreshAllGroups();
        RefreshCategories();
    }

    /// <summary>Dil değiştiğinde yerelleştirilmiş metinleri yeniler.</summary>
    public void RefreshLocalization()
    {
        // Groups and chips refresh their own texts before the view model raises its formatted
        // strings.
        foreach (var group in Groups)
        {
            group.RefreshLocalization();
        }

        foreach (var chip in Categories)
        {
            chip.RefreshLocalization();
        }

        OnPropertyChanged(nameof(SummaryText));
        OnPropertyChanged(nameof(SelectionText));
        OnPropertyChanged(nameof(StoreWarningText));
        OnPropertyChanged(nameof(OrphanBackupText));
        OnPropertyChanged(nameof(ApplyConfirmText));
        OnPropertyChanged(nameof(SensitiveSelectionText));
        OnPropertyChanged(nameof(ApplyProgressText));
        OnPropertyChanged(nameof(PendingRebootText));
        OnPropertyChanged(nameof(LastBatchText));
        OnPropertyChanged(nameof(RevertConfirmText));
    }

    /// <summary>
    /// Per-operation counters for the final status message; apply uses Record and revert uses
    /// RecordRevert.
    /// </summary>
    private sealed class ApplyTally
    {
        public int Applied { get; private set; }
        public int Failed { get; private set; }
        public int Ineffective { get; private set; }
        public string FirstError { get; private set; } = string.Empty;

        /// <summary>
        /// Rows actually recorded; the caller subtracts it from the row count to get the number not
        /// attempted.
        /// </summary>
        public int Total => Applied + Failed + Ineffective;

        /// <summary>
        /// An error counts as failed; otherwise Optimized counts as applied and any other status as
        /// ineffective.
        /// </summary>
        public void Record(TweakRow row)
        {
            if (row.HasError)
            {
                Failed++;
                // Only the first failing row's text is kept for the partial-failure message.
                if (FirstError.Length == 0)
                {
                    FirstError = row.ErrorText;
                }
            }
            else if (row.Status == TweakStatus.Optimized)
            {
                Applied++;
            }
            else
            {
                Ineffective++;
            }
        }

        /// <summary>
        /// Revert counts every row without error as applied, whatever its status.
        /// </summary>
        public void RecordRevert(TweakRow row)
        {
            if (row.HasError)
            {
                Failed++;
                if (FirstError.Length == 0)
                {
                    FirstError = row.ErrorText;
                }
            }
            else
            {
                Applied++;
            }
        }
    }

    /// <summary>
    /// Servisin bir uygulama ya da geri alma isteğine verdiği yanıt.
    /// </summary>
    private sealed record MachineOperationResponse(IReadOnlyList<TweakOperationResult> Results, TweakStoreHealth StoreHealth);

    /// <summary>
    /// Kullanıcı kapsamındaki bir öğenin uygulama ya da geri alma sonucu.
    /// </summary>
    private sealed record UserApplyOutcome(
        IReadOnlyList<TweakValueReading> Readings,
        ErrorCode Error,
        TweakReason Reason,
        uint Win32Code,
        string Detail,
        bool Revertible);
}
