/*
 * Keeps the start-with-Windows toggle in step with the system startup registration and records in
 * the UI settings store that first-run registration has been handled. Initialize runs once: it
 * reads the registration and, when no preference is recorded and the stored flag is unset, turns a
 * disabled registration on before saving the flag. The StartWithWindows setter writes the
 * registration and saves the same flag on success. Every path passes results through
 * ApplyRegistrationResult, and RefreshLocalization then builds ErrorText from the error key and
 * any settings-store failure.
 */
using System.Security;
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Startup;

/// <summary>Result of reading or changing the startup registration.</summary>
public readonly record struct StartupRegistrationResult(
    StartupRegistrationState State,
    StartupRegistrationError Error = StartupRegistrationError.None,
    bool HasRecordedPreference = false)
{
    public bool Succeeded => Error == StartupRegistrationError.None;

    public bool IsEnabled => State == StartupRegistrationState.Enabled;
}

/// <summary>Settings presentation state for the start-with-Windows registration.</summary>
public sealed class StartupSettingsViewModel : ObservableObject
{
    private readonly IStartupRegistration _registration;
    private readonly UiSettingsStore _store;

    /// <summary>
    /// Set by Initialize or by the first StartWithWindows write; once set, Initialize returns at
    /// once and the setter may skip unchanged values.
    /// </summary>
    private bool _hasInitialized;
    private bool _startWithWindows;
    /// <summary>
    /// Becomes true when the settings store cannot be read or saved, and is cleared only by a later
    /// successful save in PersistInitialized.
    /// </summary>
    private bool _preferenceSaveFailed;
    /// <summary>
    /// Holds a localization key rather than text, so RefreshLocalization can translate it again
    /// after a language change.
    /// </summary>
    private string? _registrationErrorKey;
    private string _errorText = string.Empty;

    public StartupSettingsViewModel(IStartupRegistration registration, UiSettingsStore store)
    {
        ArgumentNullException.ThrowIfNull(registration);
        ArgumentNullException.ThrowIfNull(store);
        _registration = registration;
        _store = store;
    }

    public bool StartWithWindows
    {
        get => _startWithWindows;
        set
        {
            // A write equal to the current value still goes through while a registration error or
            // save failure is pending, so setting the same value again acts as a retry.
            if (_hasInitialized && _startWithWindows == value && _registrationErrorKey is null && !_preferenceSaveFailed)
            {
                return;
            }

            _hasInitialized = true;
            var result = _registration.SetEnabled(value);
            ApplyRegistrationResult(result);
            // The flag is saved only for a successful, known state, so a failed or unknown write
            // leaves the stored settings untouched.
            if (result.Succeeded
                && result.State != StartupRegistrationState.Unknown
                && TryLoadSettings(out var settings))
            {
                PersistInitialized(settings);
            }

            RefreshLocalization();
        }
    }

    public string ErrorText
    {
        get => _errorText;
        private set => SetProperty(ref _errorText, value);
    }

    public void Initialize()
    {
        if (_hasInitialized)
        {
            return;
        }

        _hasInitialized = true;
        var registration = _registration.Read();
        ApplyRegistrationResult(registration);
        // Leaves the registration as found when it cannot be read reliably, when it already
        // records a preference, or when settings are unreadable.
        if (!registration.Succeeded
            || registration.State == StartupRegistrationState.Unknown
            || registration.HasRecordedPreference
            || !TryLoadSettings(out var settings))
        {
            RefreshLocalization();
            return;
        }

        if (!settings.StartupRegistrationInitialized)
        {
            // Exact first-run defaults do not erase an explicit pre-existing
            // preference. Any non-default preference is preserved as-is.
            if (registration.State == StartupRegistrationState.Disabled)
            {
                // A DisabledByWindows state is not Disabled, so it is never overridden here.
                registration = _registration.SetEnabled(true);
                ApplyRegistrationResult(registration);
            }

            if (registration.Succeeded && registration.State != StartupRegistrationState.Unknown)
            {
                PersistInitialized(settings);
            }
        }

        RefreshLocalization();
    }

    public void RefreshLocalization()
    {
        // Example: a DisabledByWindows key plus a save failure gives two lines joined by
        // Environment.NewLine; one of them is shown alone; neither gives an empty string.
        var registrationError = _registrationErrorKey is null ? string.Empty : Loc.Instance[_registrationErrorKey];
        var preferenceError = _preferenceSaveFailed ? Loc.Instance["Startup.PreferenceSaveFailed"] : string.Empty;
        ErrorText = registrationError.Length > 0 && preferenceError.Length > 0
            ? registrationError + Environment.NewLine + preferenceError
            : registrationError + preferenceError;
    }

    public void Refresh()
    {
        // Re-reads without the first-run logic and without touching _hasInitialized, so it works
        // before or after Initialize.
        ApplyRegistrationResult(_registration.Read());
        RefreshLocalization();
    }

    private void ApplyRegistrationResult(StartupRegistrationResult result)
    {
        _startWithWindows = result.IsEnabled;
        OnPropertyChanged(nameof(StartWithWindows));
        // DisabledByWindows wins: an Error of DisabledByWindows picks that key even though
        // Succeeded is false; any other error or an Unknown state picks the generic failure key.
        _registrationErrorKey = result.State == StartupRegistrationState.DisabledByWindows
            || result.Error == StartupRegistrationError.DisabledByWindows
            ? "Startup.DisabledByWindows"
            : !result.Succeeded || result.State == StartupRegistrationState.Unknown
                ? "Startup.RegistrationFailed"
                : null;
    }

    private bool TryLoadSettings(out UiSettings settings)
    {
        try
        {
            settings = _store.Load();
            return true;
        }
        catch (Exception exception) when (IsSettingsFailure(exception))
        {
            settings = new UiSettings();
            _preferenceSaveFailed = true;
            return false;
        }
    }

    private void PersistInitialized(UiSettings settings)
    {
        // Changes the caller's settings instance before it is saved.
        settings.StartupRegistrationInitialized = true;
        try
        {
            _preferenceSaveFailed = !_store.TrySave(settings).Succeeded;
        }
        catch (Exception exception) when (IsSettingsFailure(exception))
        {
            _preferenceSaveFailed = true;
        }
    }

    private static bool IsSettingsFailure(Exception exception)
    {
        return exception is IOException
            or UnauthorizedAccessException
            or SecurityException
            or ArgumentException
            or NotSupportedException;
    }
}
