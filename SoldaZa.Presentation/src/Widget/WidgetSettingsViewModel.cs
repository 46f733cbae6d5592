/*
 * Backs the widget settings screen. It loads the widget section of the UI settings store and
 * exposes the toggles, font, layout and per-metric selection, writing each change back through
 * PersistChange. PersistChange normalizes, saves the whole settings object and raises
 * SettingsChanged. There is one option view model per single-bit metric, and the groups reuse
 * those same instances. Order options in three scopes (list, shared, table) are rebuilt from the
 * stored metric and table-row orders, filtered by the current selection. Child view models call
 * back into this owner to change selection or move entries.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Widget;

public sealed class WidgetSettingsViewModel : ObservableObject
{
    /// <summary>
    /// Only flags with exactly one bit set count as individual metrics, so None and any multi-bit
    /// value get no option.
    /// </summary>
    private static readonly WidgetMetric[] IndividualMetrics = Enum.GetValues<WidgetMetric>()
        .Where(IsIndividualMetric)
        .ToArray();

    private readonly UiSettingsStore _store;
    private readonly ObservableCollection<WidgetMetricOptionViewModel> _options = new();
    private readonly ObservableCollection<WidgetOrderOptionViewModel> _orderOptions = new();
    private readonly ObservableCollection<WidgetOrderOptionViewModel> _tableOrderOptions = new();
    private readonly ObservableCollection<WidgetOrderOptionViewModel> _sharedOrderOptions = new();
    private string _saveErrorText = string.Empty;
    private string _runtimeErrorText = string.Empty;
    /// <summary>
    /// Remembers a failed save so that RefreshLocalization can re-translate the error text.
    /// </summary>
    private bool _hasSaveError;

    public string RuntimeErrorText { get => _runtimeErrorText; set => SetProperty(ref _runtimeErrorText, value); }

    public WidgetSettingsViewModel(UiSettingsStore store)
    {
        ArgumentNullException.ThrowIfNull(store);

        _store = store;
        // Normalized on load, so editing starts from the same shape that PersistChange stores.
        Settings = store.Load().Widget.Normalize();
        foreach (var metric in IndividualMetrics)
            _options.Add(new WidgetMetricOptionViewModel(this, metric, Settings.Metrics.HasFlag(metric)));
        Options = new ReadOnlyObservableCollection<WidgetMetricOptionViewModel>(_options);
        // Each group holds the option instances already in _options, found with Single, so a
        // metric listed here that has no option throws.
        OptionGroups =
        [
            CreateGroup("Game",
                WidgetMetric.BoostStatus,
                WidgetMetric.Fps,
                WidgetMetric.OnePercentLowFps),
            CreateGroup("System",
                WidgetMetric.Responsiveness,
                WidgetMetric.NetworkUsage,
                WidgetMetric.MemoryUsage),
            CreateGroup("Cpu",
                WidgetMetric.CpuUsage,
                WidgetMetric.CpuClock,
                WidgetMetric.CpuPeakClock,
                WidgetMetric.CpuTemperature,
                WidgetMetric.CpuTemperature1m,
                WidgetMetric.CpuTemperature10m),
            CreateGroup("Gpu",
                WidgetMetric.GpuUsage,
                WidgetMetric.GpuCoreClock,
                WidgetMetric.GpuMemoryClock,
                WidgetMetric.GpuTemperature,
                WidgetMetric.GpuTemperature1m,
                WidgetMetric.GpuTemperature10m),
        ];
        ResetPlacementCommand = new RelayCommand(ResetPlacement);
        // Must run after Settings is assigned, because it builds the order lists from it; the
        // order collections and ResetOrderCommand stay null until then.
        InitializeLayoutOptions();
    }

    public event EventHandler? SettingsChanged;
    public event EventHandler? ResetPlacementRequested;

    /// <summary>
    /// Setters change this instance in place, then PersistChange replaces it with its normalized
    /// form.
    /// </summary>
    public WidgetSettings Settings { get; private set; }

    public bool Enabled
    {
        get => Settings.Enabled;
        set => SetEnabled(value);
    }

    public bool AlwaysOnTop
    {
        get => Settings.AlwaysOnTop;
        set => SetAlwaysOnTop(value);
    }

    public bool PositionLocked
    {
        get => Settings.PositionLocked;
        set
        {
            // Returning early when the value is unchanged avoids a redundant notification and
            // save, as in the other setters.
            if (Settings.PositionLocked == value) return;
            Settings.PositionLocked = value;
            OnPropertyChanged();
            PersistChange();
        }
    }

    public ReadOnlyObservableCollection<WidgetMetricOptionViewModel> Options { get; }
    public IReadOnlyList<WidgetMetricGroupViewModel> OptionGroups { get; }
    public IReadOnlyList<WidgetFontOption> FontOptions => WidgetFontPolicy.Options;

    public WidgetFont SelectedFont
    {
        get => Settings.Font;
        set
        {
            // Comparing the normalized value means a value that normalizes to the current font
            // causes no save; SelectedFontFamily depends on the font, so it is notified too.
            var normalized = WidgetFontPolicy.Normalize(value);
            if (Settings.Font == normalized) return;
            Settings.Font = normalized;
            OnPropertyChanged();
            OnPropertyChanged(nameof(SelectedFontFamily));
            PersistChange();
        }
    }

    public string SelectedFontFamily => WidgetFontPolicy.Resolve(SelectedFont).FamilyName;

    public bool IsSelectionEmpty => Settings.Metrics == WidgetMetric.None;

    public string SaveErrorText { get => _saveErrorText; private set => SetProperty(ref _saveErrorText, value); }

    public IRelayCommand ResetPlacementCommand { get; }
    public ReadOnlyObservableCollection<WidgetOrderOptionViewModel> OrderOptions { get; private set; } = null!;
    public ReadOnlyObservableCollection<WidgetOrderOptionViewModel> TableOrderOptions { get; private set; } = null!;
    public ReadOnlyObservableCollection<WidgetOrderOptionViewModel> SharedOrderOptions { get; private set; } = null!;
    public IRelayCommand ResetOrderCommand { get; private set; } = null!;

    public bool IsTableLayout
    {
        get => Settings.Layout == WidgetLayout.Table;
        set
        {
            if (value == IsTableLayout) return;
            // IsListLayout is derived from this value, so it is notified as well.
            Settings.Layout = value ? WidgetLayout.Table : WidgetLayout.List;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsListLayout));
            PersistChange();
        }
    }

    public bool IsListLayout
    {
        get => !IsTableLayout;
        set
        {
            // Setting false is ignored; switching to table goes through IsTableLayout.
            if (value) IsTableLayout = false;
        }
    }

    public bool GpuFirst
    {
        get => Settings.GpuFirst;
        set
        {
            if (value == Settings.GpuFirst)
                return;
            Settings.GpuFirst = value;
            OnPropertyChanged();
            PersistChange();
        }
    }

    private void InitializeLayoutOptions()
    {
        OrderOptions = new(_orderOptions);
        TableOrderOptions = new(_tableOrderOptions);
        SharedOrderOptions = new(_sharedOrderOptions);
        // Restores both default orders and rebuilds the visible lists before persisting, so they
        // show the defaults.
        ResetOrderCommand = new RelayCommand(() =>
        {
            Settings.MetricOrder = WidgetLayoutPolicy.DefaultMetricOrder();
            Settings.TableRowOrder = WidgetLayoutPolicy.DefaultTableOrder();
            RebuildOrderOptions();
            PersistChange();
        });
        RebuildOrderOptions();
    }

    private void RebuildOrderOptions()
    {
        // Only selected metrics appear. Both metric scopes pair every metric with
        // WidgetTableRow.Usage, so their entries differ only by metric, and the shared scope keeps
        // just the IsShared subset.
        var order = WidgetLayoutPolicy.NormalizeMetrics(Settings.MetricOrder).Where(m => Settings.Metrics.HasFlag(m)).ToArray();
        SyncOrder(_orderOptions, WidgetOrderScope.List, order.Select(metric => (metric, WidgetTableRow.Usage)).ToArray());
        SyncOrder(_sharedOrderOptions, WidgetOrderScope.Shared, order.Where(WidgetLayoutPolicy.IsShared).Select(metric => (metric, WidgetTableRow.Usage)).ToArray());
        // A table row is shown when either its CPU or its GPU metric is selected; table entries
        // use WidgetMetric.None, so they differ only by row.
        var table = WidgetLayoutPolicy.NormalizeTable(Settings.TableRowOrder)
            .Where(row =>
            {
                var (cpu, gpu) = WidgetLayoutPolicy.Metrics(row);
                return (Settings.Metrics & (cpu | gpu)) != 0;
            })
            .Select(row => (WidgetMetric.None, row)).ToArray();
        SyncOrder(_tableOrderOptions, WidgetOrderScope.Table, table);
    }

    /// <summary>
    /// Reorders the collection in place to match desired, reusing existing option instances instead
    /// of recreating them. Example: current [A,B,C] and desired [C,A]. At target 0, C moves from 2
    /// to 0, giving [C,A,B]; A is already at 1; then trailing B is removed. Each position below
    /// desired.Count receives its desired entry, so entries no longer wanted end up past the end
    /// and are trimmed.
    /// </summary>
    private void SyncOrder(ObservableCollection<WidgetOrderOptionViewModel> options, WidgetOrderScope scope,
        IReadOnlyList<(WidgetMetric Metric, WidgetTableRow Row)> desired)
    {
        // Reuse matching option models.
        for (var target = 0; target < desired.Count; target++)
        {
            var (metric, row) = desired[target];
            var option = options.FirstOrDefault(option => option.Metric == metric && option.TableRow == row);
            if (option == null) options.Insert(target, new(this, scope, metric, row));
            else if (options.IndexOf(option) != target) options.Move(options.IndexOf(option), target);
        }
        while (options.Count > desired.Count) options.RemoveAt(options.Count - 1);
        // Neighbours and ends may have changed, so each option's up and down availability is
        // re-evaluated.
        foreach (var option in options) option.RefreshPosition();
    }

    /// <summary>
    /// Returns false across scopes, for the same entry, or for entries not in the current list. The
    /// move is applied to the full normalized stored order, including unselected metrics, and the
    /// visible lists are then rebuilt from it.
    /// </summary>
    public bool MoveTo(WidgetOrderOptionViewModel source, WidgetOrderOptionViewModel target)
    {
        if (source.Scope != target.Scope || source == target) return false;
        var options = OptionsFor(source.Scope);
        if (!options.Contains(source) || !options.Contains(target)) return false;
        if (source.Scope == WidgetOrderScope.Table)
            Settings.TableRowOrder = Move(WidgetLayoutPolicy.NormalizeTable(Settings.TableRowOrder), source.TableRow, target.TableRow);
        else
            Settings.MetricOrder = Move(WidgetLayoutPolicy.NormalizeMetrics(Settings.MetricOrder), source.Metric, target.Metric);
        RebuildOrderOptions();
        PersistChange();
        return true;
    }

    /// <summary>
    /// Both values must be present in order. Source is removed and reinserted at target's original
    /// index. In [A,B,C,D], moving A onto C gives [B,C,D] and then [B,C,A,D], so a downward move
    /// lands after the target. Moving C onto A gives [A,B,D] and then [C,A,B,D], so an upward move
    /// lands before it.
    /// </summary>
    private static T[] Move<T>(T[] order, T source, T target)
    {
        var sourceIndex = Array.IndexOf(order, source);
        var targetIndex = Array.IndexOf(order, target);
        var values = order.ToList();
        values.RemoveAt(sourceIndex);
        values.Insert(targetIndex, source);
        return values.ToArray();
    }

    /// <summary>
    /// True only when the option is in its scope's list and index + delta stays inside it.
    /// </summary>
    internal bool CanMove(WidgetOrderOptionViewModel option, int delta)
    {
        var options = OptionsFor(option.Scope);
        var index = options.IndexOf(option);
        return index >= 0 && index + delta >= 0 && index + delta < options.Count;
    }

    /// <summary>
    /// Moves onto the visible neighbour delta places away, for example -1 for up, which swaps the
    /// two in the visible list.
    /// </summary>
    internal void MoveBy(WidgetOrderOptionViewModel option, int delta)
    {
        if (!CanMove(option, delta)) return;
        var options = OptionsFor(option.Scope);
        MoveTo(option, options[options.IndexOf(option) + delta]);
    }

    /// <summary>
    /// Any scope other than Table and Shared maps to the list collection.
    /// </summary>
    private ObservableCollection<WidgetOrderOptionViewModel> OptionsFor(WidgetOrderScope scope) => scope switch
    {
        WidgetOrderScope.Table => _tableOrderOptions,
        WidgetOrderScope.Shared => _sharedOrderOptions,
        _ => _orderOptions,
    };

    private void RefreshOrderLocalization()
    {
        foreach (var option in _orderOptions.Concat(_tableOrderOptions).Concat(_sharedOrderOptions))
            option.RefreshLocalization();
    }

    /// <summary>
    /// Masking with All changes only individual metric bits. For example, enabling Fps while only
    /// CpuUsage is selected gives CpuUsage | Fps. SyncSelection writes each option's field
    /// directly, so updating the options here does not re-enter this method.
    /// </summary>
    public void SetMetric(WidgetMetric metric, bool enabled)
    {
        var individual = metric & WidgetMetric.All;
        var metrics = enabled ? Settings.Metrics | individual : Settings.Metrics & ~individual;
        if (metrics == Settings.Metrics) return;

        Settings.Metrics = metrics;
        foreach (var option in _options)
            option.SyncSelection(metrics.HasFlag(option.Metric));
        // IsSelectionEmpty and the order lists depend on the selection, so both are refreshed
        // before persisting.
        OnPropertyChanged(nameof(IsSelectionEmpty));
        RebuildOrderOptions();
        PersistChange();
    }

    public void SetEnabled(bool enabled)
    {
        if (Settings.Enabled == enabled) return;
        Settings.Enabled = enabled;
        OnPropertyChanged(nameof(Enabled));
        PersistChange();
    }

    public void SetAlwaysOnTop(bool enabled)
    {
        if (Settings.AlwaysOnTop == enabled) return;
        Settings.AlwaysOnTop = enabled;
        OnPropertyChanged(nameof(AlwaysOnTop));
        PersistChange();
    }

    public void SavePlacement(WidgetPlacement? placement)
    {
        // Compared after normalizing, so an equal placement, including null against null, causes
        // no save.
        var normalized = WidgetPlacementPolicy.Normalize(placement);
        if (Equals(Settings.Placement, normalized)) return;
        Settings.Placement = normalized;
        PersistChange();
    }

    public void RefreshLocalization()
    {
        foreach (var option in _options)
            option.RefreshLocalization();
        foreach (var group in OptionGroups)
            group.RefreshLocalization();
        RefreshOrderLocalization();
        // The message is re-translated only when the last save failed; otherwise the text stays
        // empty.
        if (_hasSaveError)
            SaveErrorText = Loc.Instance["Widget.SaveFailed"];
    }

    /// <summary>
    /// Clears the stored placement only when one is set, but raises ResetPlacementRequested even
    /// when nothing was stored.
    /// </summary>
    private void ResetPlacement()
    {
        if (Settings.Placement != null)
        {
            Settings.Placement = null;
            PersistChange();
        }
        ResetPlacementRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Settings is replaced by its normalized form first. The full settings are then reloaded and
    /// only the widget section is swapped in, so other sections are written back as loaded. The
    /// save result sets or clears the error text, and SettingsChanged fires whether or not the save
    /// succeeded.
    /// </summary>
    private void PersistChange()
    {
        Settings = Settings.Normalize();
        var settings = _store.Load();
        settings.Widget = Settings;
        var result = _store.TrySave(settings);
        _hasSaveError = !result.Succeeded;
        SaveErrorText = _hasSaveError ? Loc.Instance["Widget.SaveFailed"] : string.Empty;
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Tests for a power of two: value &amp; (value - 1) clears the lowest set bit. So 4 (100)
    /// gives 100 &amp; 011 = 0 and counts, while 6 (110) gives 100 and does not; zero is excluded
    /// explicitly.
    /// </summary>
    private static bool IsIndividualMetric(WidgetMetric metric)
    {
        var value = (ulong)metric;
        return value != 0 && (value & (value - 1)) == 0;
    }

    private WidgetMetricGroupViewModel CreateGroup(string name, params WidgetMetric[] metrics) =>
        new(name, Array.AsReadOnly(metrics.Select(metric => _options.Single(option => option.Metric == metric)).ToArray()));
}

/// <summary>
/// A named group of metric options. Its label is looked up by a key built from the name, such as
/// "Widget.Group.Cpu", and re-read when RefreshLocalization raises a change.
/// </summary>
public sealed class WidgetMetricGroupViewModel : ObservableObject
{
    internal WidgetMetricGroupViewModel(string name, IReadOnlyList<WidgetMetricOptionViewModel> options)
    {
        Name = name;
        Options = options;
    }

    public string Name { get; }
    public string Label => Loc.Instance["Widget.Group." + Name];
    public IReadOnlyList<WidgetMetricOptionViewModel> Options { get; }

    internal void RefreshLocalization() => OnPropertyChanged(nameof(Label));
}

/// <summary>
/// One selectable metric. Reads come from its own field, while writes go to the owner, which
/// updates the settings and then syncs every option's field back.
/// </summary>
public sealed class WidgetMetricOptionViewModel : ObservableObject
{
    private readonly WidgetSettingsViewModel _owner;
    private bool _isSelected;

    internal WidgetMetricOptionViewModel(WidgetSettingsViewModel owner, WidgetMetric metric, bool isSelected)
    {
        _owner = owner;
        Metric = metric;
        _isSelected = isSelected;
    }

    public WidgetMetric Metric { get; }
    public string Label => Localization.Loc.Instance[Localization.LocKeys.ForWidgetMetric(Metric)];
    public string Description => Localization.Loc.Instance[Localization.LocKeys.ForWidgetMetricDescription(Metric)];
    public bool IsSelected
    {
        get => _isSelected;
        set => _owner.SetMetric(Metric, value);
    }

    internal void SyncSelection(bool value) => SetProperty(ref _isSelected, value, nameof(IsSelected));
    internal void RefreshLocalization()
    {
        OnPropertyChanged(nameof(Label));
        OnPropertyChanged(nameof(Description));
    }
}

/// <summary>
/// One movable entry in the list, shared or table order. Its commands ask the owner to move it and
/// use CanMove as their guard, and RefreshPosition makes them re-query that guard after each
/// rebuild.
/// </summary>
public sealed class WidgetOrderOptionViewModel : ObservableObject
{
    internal WidgetOrderOptionViewModel(WidgetSettingsViewModel owner, WidgetOrderScope scope,
        WidgetMetric metric, WidgetTableRow tableRow)
    {
        Scope = scope;
        Metric = metric;
        TableRow = tableRow;
        MoveUpCommand = new RelayCommand(() => owner.MoveBy(this, -1), () => owner.CanMove(this, -1));
        MoveDownCommand = new RelayCommand(() => owner.MoveBy(this, 1), () => owner.CanMove(this, 1));
    }

    internal WidgetOrderScope Scope { get; }
    internal WidgetMetric Metric { get; }
    internal WidgetTableRow TableRow { get; }
    /// <summary>
    /// Table entries are labelled by row, and the other scopes by metric.
    /// </summary>
    public string Label => Scope == WidgetOrderScope.Table
        ? Localization.Loc.Instance[Localization.LocKeys.ForWidgetTableRow(TableRow)]
        : Localization.Loc.Instance[Localization.LocKeys.ForWidgetMetric(Metric)];
    public IRelayCommand MoveUpCommand { get; }
    public IRelayCommand MoveDownCommand { get; }

    internal void RefreshLocalization() => OnPropertyChanged(nameof(Label));
    internal void RefreshPosition()
    {
        MoveUpCommand.NotifyCanExecuteChanged();
        MoveDownCommand.NotifyCanExecuteChanged();
    }
}
