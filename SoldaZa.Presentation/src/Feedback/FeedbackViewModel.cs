/*
 * Backs the feedback form by holding the chosen category and message and building localized status
 * and error strings from the coordinator's state. Submit, clear and the automatic-feedback toggle
 * are routed to the coordinator. Coordinator change events, language changes, message edits and
 * toggles all end in Publish, which raises every derived property and re-checks whether submit may
 * run. Dispose detaches both handlers and disposes the coordinator.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Feedback;

public sealed class FeedbackViewModel : ObservableObject, IDisposable
{
    private readonly UiSettingsStore _settings;
    private bool _preferenceFailed;
    public FeedbackCoordinator Coordinator { get; }
    public FeedbackCategoryChoice[] Categories { get; } = Enum.GetValues<FeedbackCategory>()
        .Select(value => new FeedbackCategoryChoice(value)).ToArray();
    private string _message = string.Empty;

    public IAsyncRelayCommand SubmitCommand { get; }
    public IRelayCommand ClearCommand { get; }

    public FeedbackViewModel(FeedbackCoordinator coordinator, UiSettingsStore settings)
    {
        Coordinator = coordinator;
        _settings = settings;
        // Submit is allowed only while signed in and not busy, and only when the trimmed message
        // has 10 to 4000 characters. For example, "  hello  " trims to 5 characters, so submit
        // stays disabled.
        SubmitCommand = new AsyncRelayCommand(
            SubmitAsync,
            () => Coordinator.IsSignedIn
               && !Coordinator.IsBusy
               && Message.Trim().Length is >= 10 and <= 4000);
        ClearCommand = new RelayCommand(Coordinator.ClearPending);
        Coordinator.Changed += OnChanged;
        Loc.Instance.LanguageChanged += OnLanguageChanged;
    }

    private FeedbackCategory _category = FeedbackCategory.Bug;
    public FeedbackCategory Category
    {
        get => _category;
        set
        {
            // Undefined enum values, such as an arbitrary cast integer, are ignored and the
            // previous category is kept.
            if (Enum.IsDefined(value)) SetProperty(ref _category, value);
        }
    }

    public string Message
    {
        get => _message;
        set
        {
            // Null is stored as empty. Publish runs only when the text actually changed, so the
            // count and submit availability follow each edit.
            if (SetProperty(ref _message, value ?? string.Empty)) Publish();
        }
    }

    public bool AutomaticEnabled
    {
        get => Coordinator.AutomaticEnabled;
        set
        {
            if (value == Coordinator.AutomaticEnabled) return;
            // Disabling reaches the coordinator before the save, so a failed save still leaves
            // automatic feedback off. Enabling is applied only after a successful save.
            if (!value) Coordinator.SetAutomaticEnabled(false);
            var settings = _settings.Load();
            settings.AutoFeedbackEnabled = value;
            // The flag stays set until the next toggle and replaces the coordinator's failure in
            // AutomaticErrorText.
            _preferenceFailed = !_settings.TrySave(settings).Succeeded;
            if (!_preferenceFailed) Coordinator.SetAutomaticEnabled(value);
            Publish();
        }
    }

    public string CharacterCount => string.Format(
        Loc.Instance.Culture, Loc.Instance["Feedback.CharacterCount"], Message.Length);
    public string PendingText => string.Format(
        Loc.Instance.Culture, Loc.Instance["Feedback.Pending"], Coordinator.PendingCount);
    /// <summary>
    /// The key is built from the Submission value's name, so each value needs a matching resource
    /// entry.
    /// </summary>
    public string StatusText => Loc.Instance[Coordinator.IsSignedIn
        ? "Feedback.Status." + Coordinator.Submission
        : "Feedback.SignIn"];
    public string AutomaticErrorText => _preferenceFailed
        ? Loc.Instance["Feedback.PreferenceFailed"]
        : Error(Coordinator.AutomaticFailure);
    public string ErrorText => Error(Coordinator.ManualFailure);

    private static string Error(FeedbackFailure failure) => failure == FeedbackFailure.None
        ? string.Empty
        : Loc.Instance["Feedback.Error." + failure];

    private async Task SubmitAsync()
    {
        await Coordinator.SubmitManualAsync(Category, Message).ConfigureAwait(true);
        // The text is kept after any outcome other than Sent, so the user can retry without
        // retyping.
        if (Coordinator.Submission is FeedbackSubmission.Sent)
            Message = string.Empty;
        Publish();
    }

    private void OnChanged(object? sender, EventArgs args) => Publish();

    private void OnLanguageChanged(object? sender, EventArgs args)
    {
        // The Categories array is built once, so its labels are refreshed in place.
        foreach (var choice in Categories) choice.RefreshLocalization();
        Publish();
    }

    private void Publish()
    {
        OnPropertyChanged(nameof(AutomaticEnabled));
        OnPropertyChanged(nameof(CharacterCount));
        OnPropertyChanged(nameof(PendingText));
        OnPropertyChanged(nameof(StatusText));
        OnPropertyChanged(nameof(ErrorText));
        OnPropertyChanged(nameof(AutomaticErrorText));
        SubmitCommand.NotifyCanExecuteChanged();
    }

    public void Dispose()
    {
        Coordinator.Changed -= OnChanged;
        Loc.Instance.LanguageChanged -= OnLanguageChanged;
        Coordinator.Dispose();
    }
}
