/*
 * Drives a WPF process list page. Once the page is loaded and visible, it asynchronously builds a
 * filtered, live-shaped collection view over the view model's Processes and restores the saved
 * column layout and sort. The layout is saved again when the host window closes. Each preparation
 * runs under its own cancellation source, which is cancelled whenever the page hides or unloads;
 * while one is pending, the grid stays hidden behind a loading message and filter refreshes are
 * skipped. Search text and the all/optimized tabs feed a single row filter. A details panel and a
 * rules panel share one overlay that disables the main content, remembers and restores keyboard
 * focus, and closes on Escape.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.App.Views;

public partial class ProcessTuningView : UserControl
{
    /// <summary>
    /// View model attached at load; it is swapped when the DataContext changes and cleared on
    /// unload.
    /// </summary>
    private MainViewModel? _viewModel;
    /// <summary>
    /// Default view over Processes, created by preparation. It stays null until then and is reset
    /// on unload, so the next load rebuilds it.
    /// </summary>
    private ICollectionView? _processView;
    /// <summary>
    /// The same view cast to live shaping, or null when the view does not support it.
    /// </summary>
    private ICollectionViewLiveShaping? _liveShaping;
    private Window? _hostWindow;
    private bool _optimizedOnly;
    /// <summary>
    /// Combined with the view model's IsRulesPanelOpen to decide whether the overlay is shown.
    /// </summary>
    private bool _isDetailsOpen;
    private UiSettingsStore _settingsStore;
    /// <summary>
    /// Element that had keyboard focus when the overlay opened; focus returns to it when the
    /// overlay closes.
    /// </summary>
    private IInputElement? _previousFocus;
    private DispatcherOperation? _panelFocusOperation;
    /// <summary>
    /// Non-null only while a preparation is in flight. Refresh paths check it so they do not
    /// re-filter a view that is still being built.
    /// </summary>
    private CancellationTokenSource? _preparationCancellation;
    private Func<CancellationToken, Task<UiSettings>> _loadSettings;
    private string _search = string.Empty;

    /// <summary>
    /// Latest preparation run, so callers can await it; it starts out completed.
    /// </summary>
    internal Task PreparationTask { get; private set; } = Task.CompletedTask;

    public ProcessTuningView() : this(UiSettingsStore.Default)
    {
    }

    internal ProcessTuningView(UiSettingsStore settingsStore, Func<CancellationToken, Task<UiSettings>>? loadSettings = null)
    {
        _settingsStore = settingsStore;
        // The default loader runs the store's Load on the thread pool; the token only stops it
        // from starting if it is already cancelled.
        _loadSettings = loadSettings ?? (token => Task.Run(_settingsStore.Load, token));
        InitializeComponent();
        // The page can be hidden without being unloaded, so visibility changes also start or
        // cancel preparation.
        IsVisibleChanged += OnPageVisibilityChanged;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Subscribes to the window only once, so the grid layout is saved when the window closes.
        if (_hostWindow is null && Window.GetWindow(this) is { } window)
        {
            _hostWindow = window;
            _hostWindow.Closing += OnHostWindowClosing;
        }

        // Loading again with the same view model returns early, which avoids duplicate
        // subscriptions and a second preparation.
        if (DataContext is not MainViewModel viewModel || ReferenceEquals(viewModel, _viewModel))
            return;

        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            DetachLiveSorting();
        }

        _viewModel = viewModel;
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        UpdatePanelOverlay();
        SchedulePreparation();
    }

    internal void UseSettingsStore(UiSettingsStore store)
    {
        // Preparation captures the loader, so it can only be replaced before the view loads.
        if (IsLoaded)
            throw new InvalidOperationException("Configure the settings store before loading the view.");

        _settingsStore = store;
        _loadSettings = token => Task.Run(store.Load, token);
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Cancels first, so a pending preparation stops before the view and view model are torn
        // down below.
        CancelPreparation();
        ProcessGrid.Visibility = Visibility.Hidden;
        _panelFocusOperation?.Abort();
        _panelFocusOperation = null;
        if (_hostWindow is not null)
        {
            _hostWindow.Closing -= OnHostWindowClosing;
            _hostWindow = null;
        }

        if (_viewModel is not null)
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        if (_processView is not null)
            _processView.Filter = null;
        DetachLiveSorting();
        _processView = null;
        _viewModel = null;
    }

    private void OnPageVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (IsVisible)
        {
            SchedulePreparation();
        }
        else
        {
            CancelPreparation();
            ProcessGrid.Visibility = Visibility.Hidden;
            // Hidden pages stop live filtering. ApplyLiveSorting then empties the live sort
            // properties, because its filter requires IsVisible.
            if (_liveShaping?.CanChangeLiveFiltering == true)
                _liveShaping.IsLiveFiltering = false;
            ApplyLiveSorting();
        }
    }

    private void SchedulePreparation()
    {
        if (!IsLoaded || !IsVisible || _viewModel is null)
            return;

        CancelPreparation();
        var cancellation = new CancellationTokenSource();
        _preparationCancellation = cancellation;
        // The grid stays hidden behind the loading text until preparation finishes.
        ProcessGrid.Visibility = Visibility.Hidden;
        ProcessLoadingState.Visibility = Visibility.Visible;
        // Rebinds the text because a failed run replaces this binding with the failure message.
        ProcessLoadingText.SetBinding(TextBlock.TextProperty, new Binding("[Tuning.LoadingProcesses]") { Source = Loc.Instance });
        PreparationTask = PrepareProcessViewAsync(_viewModel, cancellation);
    }

    private void CancelPreparation()
    {
        _preparationCancellation?.Cancel();
        _preparationCancellation = null;
    }

    private async Task PrepareProcessViewAsync(MainViewModel viewModel, CancellationTokenSource cancellation)
    {
        // The token is read up front because the source is disposed in the finally block.
        CancellationToken token = cancellation.Token;
        try
        {
            // Let page visibility, bound to the UI thread, become visible first.
            await Dispatcher.Yield(DispatcherPriority.Background);
            token.ThrowIfCancellationRequested();

            if (_processView is null)
            {
                // Load state, visibility and view model can change during the await, so they are
                // checked again before the view is touched.
                UiSettings settings = await _loadSettings(token);
                token.ThrowIfCancellationRequested();
                if (!IsLoaded || !IsVisible || !ReferenceEquals(viewModel, _viewModel))
                    return;

                _processView = CollectionViewSource.GetDefaultView(viewModel.Processes);
                // DeferRefresh gathers the filter, live shaping and saved sort into a single
                // refresh when the block ends.
                using (_processView.DeferRefresh())
                {
                    _processView.Filter = FilterRow;
                    AttachLiveShaping();
                    ApplySavedGridLayout(settings.ProcessGrid);
                }

                // ItemsSource is bound only after the view is configured, so the grid never shows
                // unfiltered or unsorted rows.
                ProcessGrid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Processes"));
            }
            else
            {
                // When the page is shown again, this restores the live filtering and sorting that
                // were switched off while hidden. It also reassigns Filter so that search or tab
                // changes skipped while hidden are applied in one deferred refresh.
                using (_processView.DeferRefresh())
                {
                    if (_liveShaping?.CanChangeLiveFiltering == true)
                        _liveShaping.IsLiveFiltering = true;
                    ApplyLiveSorting();
                    _processView.Filter = item => FilterRow(item);
                }
            }

            // Last cancellation check before the grid is revealed.
            token.ThrowIfCancellationRequested();
            ProcessGrid.Visibility = Visibility.Visible;
            ProcessLoadingState.Visibility = Visibility.Collapsed;
            // An overlay opened while loading gets focus only now.
            if (ProcessPanelOverlay.Visibility == Visibility.Visible)
                RequestPanelFocus();
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        catch (Exception ex) // Surface an operation-level failure without leaking the stack to the UI.
        {
            // Only the exception type name is logged.
            System.Diagnostics.Trace.TraceError("Process page preparation failed: {0}", ex.GetType().Name);
            // The failure text is shown only if this run is still the current one.
            if (!token.IsCancellationRequested && ReferenceEquals(viewModel, _viewModel))
                ProcessLoadingText.SetBinding(TextBlock.TextProperty, new Binding("[Tuning.LoadFailed]") { Source = Loc.Instance });
        }
        finally
        {
            // A newer preparation may already own the field, so only this run's own source is
            // cleared.
            if (ReferenceEquals(_preparationCancellation, cancellation))
                _preparationCancellation = null;
            cancellation.Dispose();
        }
    }

    private void AttachLiveShaping()
    {
        if (_processView is not ICollectionViewLiveShaping liveShaping)
            return;

        _liveShaping = liveShaping;
        if (liveShaping.CanChangeLiveFiltering)
        {
            // The containment check prevents duplicates. With IsOptimized listed, a row whose
            // IsOptimized changes is re-filtered without a manual refresh.
            if (!liveShaping.LiveFilteringProperties.Contains(nameof(ProcessRow.IsOptimized)))
                liveShaping.LiveFilteringProperties.Add(nameof(ProcessRow.IsOptimized));
            liveShaping.IsLiveFiltering = IsVisible;
        }

        if (!liveShaping.CanChangeLiveSorting)
            return;

        // Whenever the user changes sorting, the live sort properties are derived again.
        if (_processView.SortDescriptions is INotifyCollectionChanged sortDescriptions)
            sortDescriptions.CollectionChanged += OnSortDescriptionsChanged;

        ApplyLiveSorting();
    }

    private void DetachLiveSorting()
    {
        if (_processView?.SortDescriptions is INotifyCollectionChanged sortDescriptions)
            sortDescriptions.CollectionChanged -= OnSortDescriptionsChanged;
        if (_liveShaping?.CanChangeLiveSorting == true)
            _liveShaping.IsLiveSorting = false;
        if (_liveShaping?.CanChangeLiveFiltering == true)
            _liveShaping.IsLiveFiltering = false;
        _liveShaping = null;
    }

    private void OnSortDescriptionsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        => ApplyLiveSorting();

    private void ApplyLiveSorting()
    {
        if (_liveShaping is null || _processView is null || !_liveShaping.CanChangeLiveSorting)
            return;

        // Keeps only sorted properties that are live metrics, and only while visible. For example,
        // a sort on one metric plus one other property leaves one live property; a hidden page
        // leaves none, which turns live sorting off.
        var properties = _processView.SortDescriptions
            .Select(sort => sort.PropertyName)
            .Where(property => IsVisible && ProcessRow.LiveMetricProperties.Contains(property))
            .Distinct(StringComparer.Ordinal)
            .ToList();

        var current = _liveShaping.LiveSortingProperties;
        // Returns early when nothing changed, so live sorting is not reset on each call.
        if (current.SequenceEqual(properties, StringComparer.Ordinal))
            return;

        current.Clear();
        foreach (string property in properties)
            current.Add(property);

        _liveShaping.IsLiveSorting = properties.Count > 0;
    }

    private void OnHostWindowClosing(object? sender, CancelEventArgs e)
        => SaveGridLayout();

    private void ApplySavedGridLayout(GridLayoutSettings? layout)
    {
        // A layout is ignored unless it has one entry per grid column and every width is finite.
        var columns = ProcessGrid.Columns;
        if (layout?.Columns is null
            || layout.Columns.Count != columns.Count
            || layout.Columns.Any(column => column is null || !double.IsFinite(column.Width)))
        {
            return;
        }

        // Index and DisplayIndex must each be a permutation of 0..n-1. With three columns {2,0,1}
        // passes, while {0,0,2} is rejected.
        var indexes = layout.Columns.Select(c => c.Index).OrderBy(i => i).ToArray();
        var displayIndexes = layout.Columns.Select(c => c.DisplayIndex).OrderBy(i => i).ToArray();
        if (!indexes.SequenceEqual(Enumerable.Range(0, columns.Count))
            || !displayIndexes.SequenceEqual(Enumerable.Range(0, columns.Count)))
        {
            return;
        }

        // Positions are assigned in ascending DisplayIndex order. Each column moves from a slot at
        // or after its target, so columns already placed never shift.
        foreach (var column in layout.Columns.OrderBy(c => c.DisplayIndex))
        {
            var gridColumn = columns[column.Index];
            // A zero width keeps the width declared in XAML.
            if (column.Width > 0)
                gridColumn.Width = column.IsStar ? new DataGridLength(column.Width, DataGridLengthUnitType.Star) : new DataGridLength(column.Width);
            gridColumn.DisplayIndex = column.DisplayIndex;
        }

        // The sort is restored only when the view exists, which preparation ensures by setting it
        // first.
        if (string.IsNullOrEmpty(layout.SortMemberPath) || _processView is null)
            return;

        DataGridColumn? sortColumn = columns.FirstOrDefault(c => c.SortMemberPath == layout.SortMemberPath);
        if (sortColumn is null)
            return;

        ListSortDirection direction = layout.SortDescending ? ListSortDirection.Descending : ListSortDirection.Ascending;
        // Replaces any existing sort with the single saved one and sets the column's SortDirection
        // so the header shows the restored direction.
        _processView.SortDescriptions.Clear();
        _processView.SortDescriptions.Add(new SortDescription(layout.SortMemberPath, direction));
        sortColumn.SortDirection = direction;
    }

    private void SaveGridLayout()
    {
        var columns = ProcessGrid.Columns;
        var layout = new GridLayoutSettings
        {
            Columns = columns.Select((column, index) => new GridColumnLayout
            {
                Index = index,
                DisplayIndex = column.DisplayIndex,
                Width = column.Width.IsStar ? column.Width.Value : column.ActualWidth,
                IsStar = column.Width.IsStar
            }).ToList()
        };
        // Only the first column with a sort direction is persisted.
        DataGridColumn? sorted = columns.FirstOrDefault(c => c.SortDirection is not null);
        layout.SortMemberPath = sorted?.SortMemberPath;
        layout.SortDescending = sorted?.SortDirection == ListSortDirection.Descending;

        // Loads, modifies and saves, so other settings are kept; this runs synchronously while the
        // window closes.
        UiSettings settings = _settingsStore.Load();
        settings.ProcessGrid = layout;
        _settingsStore.Save(settings);
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MainViewModel.IsRulesPanelOpen))
            UpdatePanelOverlay();

        // Clearing the selection also closes the details panel.
        if (e.PropertyName == nameof(MainViewModel.SelectedProcess) && _viewModel?.SelectedProcess is null)
        {
            _isDetailsOpen = false;
            UpdatePanelOverlay();
        }

        // Fallback for when live filtering is off or unavailable. While the Optimized tab is
        // shown, a change in the optimized count triggers a refresh, so rows whose IsOptimized
        // changed enter or leave the list.
        if (IsVisible && _preparationCancellation is null && _optimizedOnly && _liveShaping?.IsLiveFiltering != true && e.PropertyName == nameof(MainViewModel.OptimizedProcessCount))
            _processView?.Refresh();
    }

    private bool FilterRow(object item)
    {
        if (item is not ProcessRow row)
            return false;
        if (_optimizedOnly && !row.IsOptimized)
            return false;
        // An empty search matches every row. Otherwise, searching "12" matches a pid of 1234 or
        // any name containing "12", ignoring case.
        return _search.Length == 0
            || row.Name.Contains(_search, StringComparison.OrdinalIgnoreCase)
            || row.Pid.ToString().Contains(_search, StringComparison.Ordinal);
    }

    private void OnSearchChanged(object sender, TextChangedEventArgs e)
    {
        // Trimmed, so whitespace-only input shows all rows.
        _search = SearchBox.Text.Trim();
        RefreshVisibleRows();
    }

    private void OnTabAllChecked(object sender, RoutedEventArgs e)
    {
        _optimizedOnly = false;
        RefreshVisibleRows();
    }

    private void OnTabOptimizedChecked(object sender, RoutedEventArgs e)
    {
        _optimizedOnly = true;
        RefreshVisibleRows();
    }

    private void RefreshVisibleRows()
    {
        // Skipped while hidden or preparing, because preparation applies the current filter when
        // it finishes.
        if (IsVisible && _preparationCancellation is null)
            _processView?.Refresh();
    }

    private void OnOpenDetailsClick(object sender, RoutedEventArgs e)
    {
        if (_viewModel?.SelectedProcess is null)
            return;

        OpenDetails(_viewModel);
    }

    private void OnProcessRowDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (TryOpenDetailsForClickedRow(e.OriginalSource))
            e.Handled = true;
    }

    private void OnProcessRowRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (TryOpenDetailsForClickedRow(e.OriginalSource))
            e.Handled = true;
    }

    private bool TryOpenDetailsForClickedRow(object originalSource)
    {
        if (_viewModel is null || originalSource is not DependencyObject source)
            return false;

        // Maps the clicked element to its row. Clicks outside rows, such as on headers, return
        // false so normal handling continues.
        if (ItemsControl.ContainerFromElement(ProcessGrid, source) is not DataGridRow row || row.Item is not ProcessRow process)
            return false;

        // The clicked row is selected before the panel opens, so the selection points at it.
        ProcessGrid.SelectedItem = process;
        OpenDetails(_viewModel);
        return true;
    }

    private void OpenDetails(MainViewModel viewModel)
    {
        // The details and rules panels are mutually exclusive.
        viewModel.IsRulesPanelOpen = false;
        _isDetailsOpen = true;
        UpdatePanelOverlay();
    }

    private void OnCloseDetailsClick(object sender, RoutedEventArgs e)
    {
        _isDetailsOpen = false;
        UpdatePanelOverlay();
    }

    private void OnRuleFromSelectedClick(object sender, RoutedEventArgs e)
    {
        if (_viewModel is not null)
        {
            // The panel opens on a draft rule for the selected process.
            if (_viewModel.NewRuleFromSelectedCommand.CanExecute(null))
                _viewModel.NewRuleFromSelectedCommand.Execute(null);
            _isDetailsOpen = false;
            _viewModel.IsRulesPanelOpen = true;
            UpdatePanelOverlay();
        }
    }

    private void OnCloseRulesClick(object sender, RoutedEventArgs e)
    {
        if (_viewModel is not null)
            _viewModel.IsRulesPanelOpen = false;
        UpdatePanelOverlay();
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape || ProcessPanelOverlay.Visibility != Visibility.Visible)
            return;

        _isDetailsOpen = false;
        if (_viewModel is not null)
            _viewModel.IsRulesPanelOpen = false;
        UpdatePanelOverlay();
        e.Handled = true;
    }

    private void UpdatePanelOverlay()
    {
        bool open = _isDetailsOpen || _viewModel?.IsRulesPanelOpen == true;
        bool wasOpen = ProcessPanelOverlay.Visibility == Visibility.Visible;
        // Focus is captured only on the closed-to-open transition, so switching between panels
        // keeps the original element.
        if (open && !wasOpen)
            _previousFocus = Keyboard.FocusedElement;

        // Disabling the main content keeps mouse and keyboard input off the grid behind the
        // overlay.
        ProcessMainContent.IsEnabled = !open;
        ProcessPanelOverlay.Visibility = open ? Visibility.Visible : Visibility.Collapsed;

        if (open && !wasOpen)
        {
            // Don't move focus synchronously if gaining it would collapse this same overlay.
            RequestPanelFocus();
        }
        else if (!open && wasOpen)
        {
            _panelFocusOperation?.Abort();
            _panelFocusOperation = null;
            // Focus is restored only to an element that can still accept it.
            if (_previousFocus is UIElement previous && previous.IsVisible && previous.IsEnabled)
                previous.Focus();
            _previousFocus = null;
        }
    }

    private void RequestPanelFocus()
    {
        _panelFocusOperation?.Abort();
        // Input priority defers focus until the newly shown overlay can take it. The callback
        // re-checks state because the overlay may have closed or the page unloaded in the
        // meantime.
        _panelFocusOperation = Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
        {
            _panelFocusOperation = null;
            if (!IsLoaded || !IsVisible || ProcessPanelOverlay.Visibility != Visibility.Visible)
                return;

            if (_viewModel?.IsRulesPanelOpen == true)
            {
                // FocusManager needs the overlay's active keyboard scope; absolute Focus() can be rejected.
                FocusManager.SetFocusedElement(ProcessPanelOverlay, RuleNameField);
                RuleNameField.Focus();
            }
            else
            {
                // The details panel focuses its first focusable element.
                ProcessPanelOverlay.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }
        });
    }
}
