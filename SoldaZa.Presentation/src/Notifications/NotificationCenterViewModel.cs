/*
 * Keeps the unread badge, paged list and in-app preference in step with the signed-in session and
 * with shell visibility. SessionChanged resets all per-owner state and bumps an epoch. Every
 * request runs through RunAsync, which runs one step at a time and rebuilds the API client when
 * the session's API origin changes. It also captures the epoch, so results that arrive after an
 * owner change or disposal are dropped. PulseAsync is the periodic entry and refreshes only when
 * the policy yields an interval and the data is stale or due. Commands and setters start work
 * without awaiting it, and NotificationException failures land in Failure.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace SoldaZa.Presentation.Notifications;

/// <summary>
/// The notification centre: the unread badge of the navigation entry, the paged list, mark read,
/// mark all read and the in-app preference. Work runs only while the shell is visible, at the
/// cadence of <see cref="ShellResourcePolicy.NotificationRefreshInterval"/>; the list page and the
/// preference are read only while their section is selected.
/// </summary>
public sealed class NotificationCenterViewModel : ObservableObject, IDisposable
{
    private readonly Func<NotificationSession?> _session;
    private readonly Func<Uri, INotificationApi> _apiFactory;
    private readonly Action<Uri> _open;
    private readonly TimeProvider _time;
    private INotificationApi? _api;
    private Uri? _apiOrigin;
    /// <summary>
    /// Desktop session id, generation and API origin; null while signed out, and a change in any
    /// part counts as a new owner.
    /// </summary>
    private (string, long, Uri)? _owner;
    /// <summary>
    /// Incremented on owner change and dispose; each step compares its captured value after every
    /// await.
    /// </summary>
    private long _epoch;
    /// <summary>
    /// _stale starts true so the first pulse reads at once; while true, the cadence check is
    /// bypassed.
    /// </summary>
    private bool _visible, _foreground, _pageSelected, _settingsSelected, _disposed, _stale = true, _preferencesKnown;
    private DateTimeOffset _lastRefresh;
    /// <summary>
    /// Last refresh task, handed back to callers of PulseAsync while busy or disposed.
    /// </summary>
    private Task _work = Task.CompletedTask;
    private int _unreadCount, _page = 1, _lastPage = 1;
    private bool _inAppEnabled = true, _isBusy;
    private NotificationFilter _filter;
    private NotificationFailure _failure;

    public NotificationCenterViewModel(Func<NotificationSession?> session, Func<Uri, INotificationApi> apiFactory,
        Action<Uri> open, TimeProvider? time = null)
    {
        _session = session;
        _apiFactory = apiFactory;
        _open = open;
        _time = time ?? TimeProvider.System;
        // A null parameter completes without doing anything.
        MarkReadCommand = new AsyncRelayCommand<AppNotification?>(n => n is null ? Task.CompletedTask : MarkReadAsync(n));
        // Re-evaluated by the UnreadCount setter and by Publish.
        MarkAllReadCommand = new AsyncRelayCommand(MarkAllReadAsync, () => IsSignedIn && UnreadCount > 0);
        OpenCommand = new AsyncRelayCommand<AppNotification?>(n => n is null ? Task.CompletedTask : OpenAsync(n));
        // Paging goes through RunAsync, so a click while another step runs does nothing.
        NextPageCommand = new AsyncRelayCommand(() => LoadPageAsync(Page + 1), () => Page < LastPage);
        PreviousPageCommand = new AsyncRelayCommand(() => LoadPageAsync(Page - 1), () => Page > 1);
    }

    public ObservableCollection<AppNotification> Items { get; } = [];
    public IAsyncRelayCommand<AppNotification?> MarkReadCommand { get; }
    public IAsyncRelayCommand MarkAllReadCommand { get; }
    public IAsyncRelayCommand<AppNotification?> OpenCommand { get; }
    public IAsyncRelayCommand NextPageCommand { get; }
    public IAsyncRelayCommand PreviousPageCommand { get; }

    public bool IsSignedIn => _owner is not null;
    public bool IsBusy { get => _isBusy; private set => SetProperty(ref _isBusy, value); }
    public int Page { get => _page; private set => SetProperty(ref _page, value); }
    public int LastPage { get => _lastPage; private set => SetProperty(ref _lastPage, value); }
    public NotificationFailure Failure { get => _failure; private set => SetProperty(ref _failure, value); }

    public int UnreadCount
    {
        get => _unreadCount;
        private set
        {
            // Negative values are clamped to zero; dependents are notified only on an actual
            // change.
            if (!SetProperty(ref _unreadCount, Math.Max(0, value))) return;
            OnPropertyChanged(nameof(HasBadge));
            OnPropertyChanged(nameof(BadgeText));
            MarkAllReadCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>The navigation badge shows while something is unread and in-app notices are on.</summary>
    public bool HasBadge => IsSignedIn && InAppEnabled && UnreadCount > 0;
    /// <summary>
    /// For example 150 shows "99+" and 7 shows "7".
    /// </summary>
    public string BadgeText => UnreadCount > 99 ? "99+" : UnreadCount.ToString(CultureInfo.CurrentCulture);

    public NotificationFilter Filter
    {
        get => _filter;
        set
        {
            // Undefined enum values are ignored; a change reloads from page 1, and RunAsync skips
            // the load if a step is already running.
            if (!Enum.IsDefined(value) || !SetProperty(ref _filter, value)) return;
            _ = LoadPageAsync(1);
        }
    }

    /// <summary>The in-app preference; setting it asks the service and shows what it stored.</summary>
    public bool InAppEnabled
    {
        get => _inAppEnabled;
        // The value is not stored here; the field changes only when ApplyPreferences receives the
        // service's answer.
        set { if (value != _inAppEnabled) _ = SetInAppAsync(value); }
    }

    public void SetVisibility(bool visible, bool foreground, bool pageSelected, bool settingsSelected)
    {
        // Opening the page or settings reads at once rather than at the next cadence.
        var opened = (pageSelected && !_pageSelected) || (settingsSelected && !_settingsSelected) || (visible && !_visible);
        (_visible, _foreground, _pageSelected, _settingsSelected) = (visible, foreground, pageSelected, settingsSelected);
        // Still subject to the busy check and the visibility policy in PulseAsync.
        if (opened) { _stale = true; _ = PulseAsync(); }
    }

    public void SessionChanged()
    {
        if (_disposed) return;
        var session = _session();
        var owner = session is null ? ((string, long, Uri)?)null : (session.DesktopSessionId, session.Generation, session.ApiOrigin);
        // The same owner leaves all state untouched.
        if (owner == _owner) return;
        // A new owner never sees the previous owner's list, count or preference.
        _owner = owner;
        // In-flight steps for the old owner see a different epoch and discard their results.
        _epoch++;
        Items.Clear();
        Page = LastPage = 1;
        UnreadCount = 0;
        _preferencesKnown = false;
        _inAppEnabled = true;
        Failure = NotificationFailure.None;
        _stale = true;
        Publish();
        // Starts the first read for the new owner.
        _ = PulseAsync();
    }

    /// <summary>Refreshes when the cadence is due; a hidden shell does no work.</summary>
    public Task PulseAsync()
    {
        if (_disposed || IsBusy) return _work;
        // With no owner yet, one SessionChanged call may pick up a session; if there is still
        // none, nothing runs.
        if (_owner is null) { SessionChanged(); if (_owner is null) return Task.CompletedTask; }
        // A null interval means the current visibility state allows no work.
        if (ShellResourcePolicy.NotificationRefreshInterval(_visible, _foreground) is not { } interval) return Task.CompletedTask;
        // For example, with a 60-second interval and a refresh 30 seconds ago, a non-stale pulse
        // does nothing.
        if (!_stale && _time.GetUtcNow() - _lastRefresh < interval) return Task.CompletedTask;
        return _work = RefreshAsync();
    }

    private async Task RefreshAsync()
    {
        // Marked fresh and timestamped before the request, so a failed refresh still waits a full
        // interval.
        _stale = false;
        _lastRefresh = _time.GetUtcNow();
        await RunAsync(async (api, token, epoch) =>
        {
            // Here token is the access token string; calls pass no cancellation and rely on the
            // client's own deadline.
            var unread = await api.UnreadCountAsync(token, CancellationToken.None).ConfigureAwait(true);
            if (epoch != _epoch) return;
            UnreadCount = unread;
            // Preferences are read while settings are shown, or once per owner if never read.
            if (_settingsSelected || !_preferencesKnown)
            {
                var preferences = await api.PreferencesAsync(token, CancellationToken.None).ConfigureAwait(true);
                if (epoch != _epoch) return;
                ApplyPreferences(preferences);
            }
            if (_pageSelected) await ReadPageAsync(api, token, epoch, Page).ConfigureAwait(true);
        }).ConfigureAwait(true);
    }

    private Task LoadPageAsync(int page) => RunAsync((api, token, epoch) => ReadPageAsync(api, token, epoch, page));

    private async Task ReadPageAsync(INotificationApi api, string token, long epoch, int page)
    {
        // Requested page is clamped to 1 or above.
        var result = await api.ListAsync(token, Math.Max(1, page), Filter, CancellationToken.None).ConfigureAwait(true);
        if (epoch != _epoch) return;
        Items.Clear();
        foreach (var item in result.Items) Items.Add(item);
        // Page and last page come from the answer, not from the request.
        Page = result.Page;
        LastPage = result.LastPage;
        Publish();
    }

    private Task MarkReadAsync(AppNotification notification)
    {
        // Already-read rows send no request.
        if (notification.IsRead) return Task.CompletedTask;
        return RunAsync(async (api, token, epoch) =>
        {
            var read = await api.MarkReadAsync(token, notification.Id, CancellationToken.None).ConfigureAwait(true);
            if (epoch != _epoch) return;
            // Not found when the list was reloaded meanwhile; then only the count changes.
            var index = Items.IndexOf(notification);
            // The unread filter drops the row that is now read; otherwise the row is replaced.
            if (index >= 0 && Filter == NotificationFilter.Unread) Items.RemoveAt(index);
            else if (index >= 0) Items[index] = read;
            // The setter keeps the count at zero or above.
            UnreadCount--;
        });
    }

    private Task MarkAllReadAsync() => RunAsync(async (api, token, epoch) =>
    {
        await api.MarkAllReadAsync(token, CancellationToken.None).ConfigureAwait(true);
        if (epoch != _epoch) return;
        // Under the Unread filter the list empties; otherwise each row is copied as read.
        var rows = Filter == NotificationFilter.Unread ? [] : Items.Select(n => n with { IsRead = true }).ToList();
        Items.Clear();
        foreach (var row in rows) Items.Add(row);
        UnreadCount = 0;
    });

    /// <summary>Opens a link only on the site's own https origin, then marks the notification read.</summary>
    private async Task OpenAsync(AppNotification notification)
    {
        var site = _session()?.SiteOrigin;
        // The link may be relative to the site origin, but the result must be https, on the same
        // host and port, and carry no user info.
        if (site is null || string.IsNullOrWhiteSpace(notification.Link) ||
            !Uri.TryCreate(site, notification.Link, out var target) ||
            target.Scheme != Uri.UriSchemeHttps || target.Authority != site.Authority || target.UserInfo.Length != 0)
        {
            Failure = NotificationFailure.LinkUnavailable;
            return;
        }
        // If the opener throws, LinkUnavailable is shown and the notification stays unread.
        try { _open(target); }
        catch (Exception) { Failure = NotificationFailure.LinkUnavailable; return; }
        await MarkReadAsync(notification).ConfigureAwait(true);
    }

    private Task SetInAppAsync(bool enabled) => RunAsync(async (api, token, epoch) =>
    {
        var stored = await api.SetInAppAsync(token, enabled, CancellationToken.None).ConfigureAwait(true);
        // The stored value is applied only if the owner is unchanged.
        if (epoch == _epoch) ApplyPreferences(stored);
    });

    private void ApplyPreferences(NotificationPreferences preferences)
    {
        _preferencesKnown = true;
        // The field is written directly, so the property name is given explicitly; HasBadge
        // depends on it.
        if (SetProperty(ref _inAppEnabled, preferences.InApp, nameof(InAppEnabled))) OnPropertyChanged(nameof(HasBadge));
    }

    /// <summary>
    /// Runs one request step for the current owner; a failure is shown, an expired session sends
    /// nothing, and results that arrive after the owner changed are dropped by the step itself.
    /// </summary>
    private async Task RunAsync(Func<INotificationApi, string, long, Task> step)
    {
        // Busy, disposed or signed-out calls return silently.
        if (_disposed || IsBusy || _session() is not { } session) return;
        // An expired session fails before any client is built or request sent.
        if (session.ExpiresAt <= _time.GetUtcNow()) { Failure = NotificationFailure.SessionExpired; return; }
        var epoch = _epoch;
        // A changed API origin disposes the old client and creates one for the new origin.
        if (_api is null || _apiOrigin != session.ApiOrigin)
        {
            _api?.Dispose();
            _api = _apiFactory(session.ApiOrigin);
            _apiOrigin = session.ApiOrigin;
        }
        IsBusy = true;
        try
        {
            await step(_api, session.AccessToken, epoch).ConfigureAwait(true);
            // Success clears an earlier failure, but only for the same owner.
            if (epoch == _epoch) Failure = NotificationFailure.None;
        }
        catch (NotificationException error)
        {
            if (epoch == _epoch) Failure = error.Failure;
        }
        finally
        {
            IsBusy = false;
            // Runs even after a failure, so command states and badge always reflect the final
            // counts.
            Publish();
        }
    }

    private void Publish()
    {
        OnPropertyChanged(nameof(IsSignedIn));
        OnPropertyChanged(nameof(HasBadge));
        MarkAllReadCommand.NotifyCanExecuteChanged();
        NextPageCommand.NotifyCanExecuteChanged();
        PreviousPageCommand.NotifyCanExecuteChanged();
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        // Running steps drop their results, and later calls return early on _disposed.
        _epoch++;
        _api?.Dispose();
        _api = null;
    }
}
