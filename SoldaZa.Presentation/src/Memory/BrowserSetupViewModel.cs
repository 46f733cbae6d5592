/*
 * Guides the user through browser-extension setup in a modal and turns on browser memory only
 * after the extension is connected. Preparation runs through the setup service with a five-second
 * limit, and callers share one in-flight task; its outcome sets availability, readiness and the
 * error message key. Opening the modal, store links and completion each trigger preparation or a
 * connection poll, and each poll re-raises the status, error and completion-allowed notifications.
 * Dismissing or completing saves the acknowledgement in the settings store, so the automatic offer
 * does not return.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Memory;

/// <summary>Modal coordinator for browser-extension setup before browser memory may enable.</summary>
public sealed partial class BrowserSetupViewModel : ObservableObject
{
    private readonly IBrowserSetupService _service;
    private readonly UiSettingsStore _store;
    private readonly Action _enable;
    /// <summary>
    /// Set when the first preparation finishes, whether it succeeded, failed or timed out, so
    /// InitializeAsync never prepares a second time.
    /// </summary>
    private bool _initialized;
    private bool _available;
    private bool _prepared;
    /// <summary>
    /// Keeps this instance from offering the modal automatically more than once.
    /// </summary>
    private bool _offered;
    private Task? _preparation;
    private string? _errorKey;
    /// <summary>
    /// Message key from the last preparation, kept so a successful store launch can restore it
    /// instead of clearing it.
    /// </summary>
    private string? _registrationErrorKey;

    [ObservableProperty]
    private bool _isOpen;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isConnected;

    public bool CanComplete => IsConnected && _prepared && !IsBusy;
    /// <summary>
    /// Busy takes precedence over connected, which takes precedence over waiting.
    /// </summary>
    public string StatusText => Loc.Instance[IsBusy ? "BrowserSetup.Preparing" : IsConnected ? "BrowserSetup.Connected" : "BrowserSetup.Waiting"];
    public string ErrorText => _errorKey is null ? "" : Loc.Instance[_errorKey];

    public BrowserSetupViewModel(IBrowserSetupService service, UiSettingsStore store, Action enable)
    {
        _service = service;
        _store = store;
        _enable = enable;
    }

    public Task InitializeAsync(CancellationToken token) => _initialized ? Task.CompletedTask : PrepareAsync(token);

    public void OfferIfNeeded(bool visible)
    {
        // Auto-opens only when the view is shown and preparation found the service available, and
        // only if neither this instance nor the saved settings already handled the offer.
        if (!visible || !_initialized || !_available || _offered || _store.Load().BrowserSetupAcknowledged)
        {
            return;
        }
        _offered = true;
        IsOpen = true;
        RefreshConnection();
    }

    [RelayCommand]
    public async Task OpenAsync(CancellationToken token)
    {
        IsOpen = true;
        _offered = true;
        await PrepareAsync(token);
    }

    private Task PrepareAsync(CancellationToken token)
    {
        Task? preparation = _preparation;
        // A preparation that is still running is shared, so repeated opens or clicks start no
        // second service call; a finished one is replaced by a fresh attempt.
        if (preparation is { IsCompleted: false })
        {
            return _preparation ?? Task.CompletedTask;
        }
        _preparation = preparation = PrepareCoreAsync(token);
        return preparation;
    }

    private async Task PrepareCoreAsync(CancellationToken token)
    {
        using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
        // The linked source ends the attempt after five seconds or when the caller cancels,
        // whichever comes first; WaitAsync stops waiting even if the service ignores the token.
        timeout.CancelAfter(TimeSpan.FromSeconds(5));
        IsBusy = true;
        _prepared = false;
        Error(null);
        try
        {
            BrowserSetupPreparation preparation = await _service.PrepareAsync(timeout.Token).WaitAsync(timeout.Token);
            _available = preparation.Available;
            // A partial registration still counts as prepared, so the user can proceed while its
            // warning stays visible; any other error code blocks completion.
            _prepared = preparation.Available &&
                (preparation.ErrorCode is null or "BROWSER_PARTIALLY_REGISTERED");
            _registrationErrorKey = preparation.ErrorCode switch
            {
                "BROWSER_PARTIALLY_REGISTERED" => "BrowserSetup.PartialRegistration",
                null when !preparation.Available => "BrowserSetup.PackageRequired",
                null => null,
                _ => "BrowserSetup.RegistrationFailed"
            };
            Error(_registrationErrorKey);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            // Also reached when the five-second timeout fires without the caller cancelling, so a
            // timeout shows as a registration failure; cancellation by the caller alone is ignored
            // silently.
            Error("BrowserSetup.RegistrationFailed");
        }
        finally
        {
            // Runs on every outcome, so a failed preparation still counts as initialization and
            // the busy state is always released.
            _initialized = true;
            IsBusy = false;
            RefreshConnection();
        }
    }

    [RelayCommand]
    public async Task OpenStoreAsync(BrowserKind browser, CancellationToken token)
    {
        if (!_prepared)
        {
            await PrepareAsync(token);
        }
        // Checked again because the preparation above can fail or be cancelled.
        if (!_prepared || token.IsCancellationRequested)
        {
            return;
        }
        try
        {
            await _service.OpenStoreAsync(browser, token).WaitAsync(TimeSpan.FromSeconds(5), token);
            // Restores the preparation message, which clears an earlier open failure without
            // hiding a partial-registration warning.
            Error(_registrationErrorKey);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception exception) when (exception is not OutOfMemoryException) { Error("BrowserSetup.OpenFailed"); }
        RefreshConnection();
    }

    [RelayCommand]
    public void Dismiss()
    {
        UiSettings settings = _store.Load();
        settings.BrowserSetupAcknowledged = true;
        // The modal closes even when saving fails, so in that case only this instance's _offered
        // flag keeps it from reappearing.
        if (!_store.TrySave(settings).Succeeded)
        {
            Error("BrowserSetup.SaveFailed");
        }
        _offered = true;
        IsOpen = false;
    }

    [RelayCommand(CanExecute = nameof(CanComplete))]
    public void Complete()
    {
        // Polls the service first, so a disconnect since the last refresh blocks completion even
        // if the command was still enabled.
        RefreshConnection();
        if (!CanComplete)
        {
            return;
        }
        UiSettings settings = _store.Load();
        settings.BrowserSetupAcknowledged = true;
        settings.BrowserMemoryEnabled = true;
        // Settings are saved before the enable callback runs, so memory is not turned on without
        // the persisted flag; if saving fails, the modal stays open and shows an error.
        if (!_store.TrySave(settings).Succeeded)
        {
            Error("BrowserSetup.SaveFailed");
            return;
        }
        _enable();
        _offered = true;
        IsOpen = false;
    }

    public void RefreshConnection()
    {
        IsConnected = _service.IsConnected;
        RefreshLocalization();
        // CanComplete depends on IsConnected, IsBusy and _prepared, so both the command and bound
        // views are notified after each poll.
        CompleteCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(CanComplete));
    }

    public void RefreshLocalization()
    {
        OnPropertyChanged(nameof(StatusText));
        OnPropertyChanged(nameof(ErrorText));
    }

    /// <summary>
    /// A change in busy state alters CanComplete and StatusText, so it triggers the same refresh.
    /// </summary>
    partial void OnIsBusyChanged(bool value) => RefreshConnection();

    private void Error(string? key)
    {
        _errorKey = key;
        OnPropertyChanged(nameof(ErrorText));
    }
}
