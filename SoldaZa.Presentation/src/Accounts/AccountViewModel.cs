/*
 * Turns the state of an AccountSessionCoordinator into bindable properties and commands for an
 * account panel. The constructor subscribes to the coordinator's Changed event. Each change, and
 * each RefreshDisplay call, raises a property-changed notification with an empty name, which makes
 * bindings reread every property, and then re-evaluates each command's CanExecute. Plan properties
 * use the subscription only when the profile and the native status name the same desktop session.
 * Every command checks its guard again before calling the coordinator, so invoking a command whose
 * guard is false does nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.LocalAlerts;

namespace SoldaZa.Presentation.Accounts;

public sealed partial class AccountViewModel : ObservableObject
{
    private readonly AccountSessionCoordinator _session;
    private readonly TimeProvider _time;

    public AccountViewModel(AccountSessionCoordinator session)
        : this(session, TimeProvider.System) { }
    /// <summary>
    /// The TimeProvider sets "now" for the subscription expiry checks and the handover countdown,
    /// so tests can pin the clock.
    /// </summary>
    internal AccountViewModel(AccountSessionCoordinator session, TimeProvider time)
    {
        _session = session;
        _time = time;
        session.Changed += OnChanged;
    }

    public AccountSessionCoordinator Session => _session;
    public event EventHandler? RetryRequested;
    public bool IsBusy => _session.IsBusy;
    public bool HasSession => _session.HasSession;
    public AccountDisplayState DisplayState => _session.DisplayState;
    public bool ShowLogin => DisplayState is
        AccountDisplayState.SignedOut;
    public bool CanLogin => !IsBusy && ShowLogin;
    /// <summary>
    /// Logout is allowed with a session, or while a restore is pending with an automatic retry
    /// scheduled. It is refused during an interactive browser sign-in and while a logout is already
    /// running.
    /// </summary>
    public bool CanLogout => (HasSession ||
        (_session.IsSessionRestorePending && _session.IsAutomaticRetryPending)) &&
        !_session.IsInteractive && _session.Operation != AccountOperation.Logout;
    public bool CanCancel => _session.IsInteractive;
    public bool ShowRecover => DisplayState is
        AccountDisplayState.RecoveryRequired;
    public bool CanRecover => !IsBusy && ShowRecover;
    /// <summary>
    /// &amp;&amp; binds tighter than ||. RetryAvailable always shows retry. Reconnecting shows it
    /// only when an automatic retry is queued, or when the native service supports background
    /// reconnect and reports a reconnect delay.
    /// </summary>
    public bool ShowRetry => DisplayState == AccountDisplayState.RetryAvailable ||
        DisplayState == AccountDisplayState.Reconnecting && (
            _session.IsAutomaticRetryPending ||
            _session.NativeStatus is { BackgroundReconnectSupported: true, HasReconnectAfterMs: true });
    public bool CanRetry => !IsBusy && ShowRetry;
    public bool CanChangeRememberMe => CanLogin;
    public bool ShowBrowserDetail => _session.IsInteractive;

    public bool RememberMe
    {
        get => _session.RememberMe;
        set
        {
            // Changes are ignored unless login is currently possible, so the coordinator's flag
            // cannot move mid-sign-in or while a session exists. A notification is raised only
            // when the value was passed on.
            if (!CanChangeRememberMe) return;
            _session.RememberMe = value;
            OnPropertyChanged();
        }
    }

    public string AccountLabel => _session.Profile?.Email ??
        Loc.Instance["Account.Guest"];
    public string DeviceAssurance => _session.Session?.DeviceAssurance switch
    {
        "tpm_attested" => Loc.Instance["Account.TpmVerified"],
        "software" => Loc.Instance["Account.SoftwareProtected"],
        _ => string.Empty,
    };

    /// <summary>
    /// A failure other than None is shown through the key "Account.Error.&lt;failure name&gt;". In
    /// the default branch it wins over the connected, offline and signed-out texts. In
    /// RetryAvailable it replaces the generic retry text.
    /// </summary>
    public string StatusText => DisplayState switch
    {
        AccountDisplayState.SigningIn => Loc.Instance["Account.WaitingForBrowser"],
        AccountDisplayState.Restoring => Loc.Instance["Account.Restoring"],
        AccountDisplayState.SigningOut => Loc.Instance["Account.SigningOut"],
        AccountDisplayState.Reconnecting => Loc.Instance["Account.Reconnecting"],
        AccountDisplayState.RetryAvailable => _session.Failure == AccountFailure.None
            ? Loc.Instance["Account.RetryAvailable"] : Loc.Instance[$"Account.Error.{_session.Failure}"],
        _ => _session.Failure != AccountFailure.None ? Loc.Instance[$"Account.Error.{_session.Failure}"] :
            Loc.Instance[_session.NativeStatus.Connected ? "Account.Connected" :
                _session.HasSession ? "Account.Offline" : "Account.SignedOut"],
    };

    // Plan facts come only from the native status of the current desktop session.
    private bool HasAccount => HasSession || _session.Profile is not null;

    /// <summary>
    /// Returns null with no profile, or when the profile's DesktopSessionId differs from the native
    /// status's. A plan reported for another desktop session is therefore never shown.
    /// </summary>
    private OnlineAccountSubscription? Subscription
    {
        get
        {
            var profile = _session.Profile;
            return profile is null ||
                profile.DesktopSessionId != _session.NativeStatus.DesktopSessionId ? null :
                _session.NativeStatus.Subscription;
        }
    }

    private DateTimeOffset? SubscriptionExpiry
    {
        get
        {
            var subscription = Subscription;
            // Accepts 1 through 253402300799999 ms, the largest Unix-milliseconds value
            // DateTimeOffset can hold, so FromUnixTimeMilliseconds cannot throw. Zero, negative or
            // larger values count as an unknown expiry.
            if (subscription is not { HasExpiresAtMs: true } ||
                subscription.ExpiresAtMs is <= 0 or > 253402300799999) return null;
            return DateTimeOffset.FromUnixTimeMilliseconds(subscription.ExpiresAtMs);
        }
    }

    private bool SubscriptionExpired => SubscriptionExpiry is { } expiresAt &&
        expiresAt <= _time.GetUtcNow();
    public bool IsProPlan => Subscription is { Pro: true } && !SubscriptionExpired;

    /// <summary>
    /// Yields 0 when not Pro, the expiry in Unix milliseconds when known, and 1 for Pro without an
    /// expiry. A Pro plan expiring at E stamps E, so a change of plan or expiry changes the stamp.
    /// </summary>
    internal long ProPlanStamp => !IsProPlan ? 0 :
        SubscriptionExpiry is { } stampedExpiryAt ? stampedExpiryAt.ToUnixTimeMilliseconds() : 1;

    // `null` unless a current, unexpired Pro plan has a known expiry and account id.
    public SubscriptionAlertFacts? ExpiryAlertFacts =>
        IsProPlan && SubscriptionExpiry is { } alertExpiresAt &&
        _session.Profile is { AccountId.Length: > 0 } profile
            ? new SubscriptionAlertFacts(LocalAlertScope.Of(profile.AccountId), alertExpiresAt)
            : null;

    /// <summary>
    /// No session and no profile counts as free, and so does an expired Pro plan. A profile whose
    /// desktop session does not match leaves Subscription null, so neither IsProPlan nor IsFreePlan
    /// holds and PlanText falls to "Account.PlanUnknown".
    /// </summary>
    public bool IsFreePlan => !HasAccount || Subscription is { Pro: false } || SubscriptionExpired;

    public bool ShowConnectionWarning => IsProPlan && !_session.NativeStatus.Connected;

    public string PlanText => Loc.Instance[IsProPlan ? "Account.PlanPro" :
        IsFreePlan ? "Account.PlanFree" : "Account.PlanUnknown"];

    /// <summary>
    /// The order follows PlanText: free, then empty for an unmatched subscription, then valid-until
    /// or expired-at in local time for a known expiry. A Pro plan with no usable expiry shows the
    /// unknown text.
    /// </summary>
    public string ValidityText => !HasAccount || Subscription is { Pro: false } ? Loc.Instance["Account.FreeValidity"] :
        Subscription is null ? string.Empty :
        SubscriptionExpiry is { } validUntil ?
            Loc.Instance.Format(SubscriptionExpired ? "Account.ProExpiredAt" : "Account.ProValidUntil",
                validUntil.ToLocalTime()) :
        Loc.Instance["Account.ValidityUnknown"];
    public string TimeText
    {
        get
        {
            var now = _time.GetUtcNow();
            // The handover countdown is empty once DeviceAvailableAt is now or past.
            if (_session.DeviceAvailableAt <= now) return string.Empty;
            return Loc.Instance.Format("Account.Handover",
                Format(_session.DeviceAvailableAt - now));
        }
    }

    /// <summary>
    /// Minutes are total minutes and may exceed 59. For example, 75 s gives "01:15" and 3725 s
    /// gives "62:05". Math.Max turns small negative spans into zeros.
    /// </summary>
    private static string Format(TimeSpan duration) => $"{Math.Max(0, (int)duration.TotalMinutes):00}:{Math.Max(0, duration.Seconds):00}";

    [RelayCommand(CanExecute = nameof(CanLogin))]
    private Task LoginAsync() => CanLogin
        ? _session.LoginAsync(Loc.Instance.CurrentLanguage)
        : Task.CompletedTask;

    [RelayCommand(CanExecute = nameof(CanLogout))]
    private Task LogoutAsync() => CanLogout ? _session.LogoutAsync() : Task.CompletedTask;

    [RelayCommand(CanExecute = nameof(CanCancel))]
    private void Cancel()
    {
        if (CanCancel) _session.CancelLogin();
    }

    [RelayCommand(CanExecute = nameof(CanRecover))]
    private Task RecoverAsync() => CanRecover
        ? _session.LoginAsync(Loc.Instance.CurrentLanguage, OnlineIdentityIntent.OnlineIdentityBeginGuidedRecovery)
        : Task.CompletedTask;

    [RelayCommand(CanExecute = nameof(CanRetry))]
    private Task RetryAsync()
    {
        if (!CanRetry) return Task.CompletedTask;
        // The context failure is cleared before RetryRequested fires and the retry starts. The
        // retry runs with CancellationToken.None, so it is not tied to the command's lifetime.
        _session.SetContextFailure(false);
        RetryRequested?.Invoke(this, EventArgs.Empty);
        return _session.RetryAsync(CancellationToken.None);
    }

    public void RefreshDisplay() => OnChanged(this, EventArgs.Empty);

    private void OnChanged(object? sender, EventArgs args)
    {
        // An empty property name tells bindings that every property may have changed.
        OnPropertyChanged(string.Empty);
        LoginCommand.NotifyCanExecuteChanged(); LogoutCommand.NotifyCanExecuteChanged();
        CancelCommand.NotifyCanExecuteChanged();
        RecoverCommand.NotifyCanExecuteChanged(); RetryCommand.NotifyCanExecuteChanged();
    }
}
