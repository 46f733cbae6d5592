using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Assistant;

/// <summary>
/// State and behavior for the assistant dialog. Owns the transcript, the mascot and the
/// confirmation cards; delegates the model loop to <see cref="AssistantConversation"/>
/// and window-level work to <see cref="IAssistantHost"/>.
/// </summary>
public sealed partial class AssistantViewModel : ObservableObject, IAssistantTurnObserver
{
    private readonly AssistantConversation _conversation;
    private readonly IAssistantHost _host;
    private readonly Func<TimeSpan, CancellationToken, Task> _delay;
    private readonly Func<AssistantAccessSnapshot>? _access;
    private CancellationTokenSource? _turn;
    private CancellationTokenSource? _talking;
    private AssistantConfirmationRow? _pending;
    // The plan the UI is saying is current, and the one we stopped a turn for. Kept apart
    // so Pro arriving mid-turn is not mistaken for a rejection.
    private AssistantAccessSnapshot _current;
    private AssistantAccessSnapshot? _rejected;
    private AssistantAccessSnapshot _turnAccess;

    /// <summary>
    /// The confirmed step that has been applied but whose outcome has not been reported yet.
    /// </summary>
    private AssistantConfirmationRow? _approved;

    // Set by Stop while an approval is being applied: keep the card interactive only
    // until its outcome is reported, then end the turn (see EndTurn).
    private bool _endTurnRequested;

    private string? _sentPageContext;

    public AssistantViewModel(
        AssistantConversation conversation,
        IAssistantHost host,
        Func<TimeSpan, CancellationToken, Task>? delay = null,
        Func<AssistantAccessSnapshot>? access = null)
    {
        _conversation = conversation;
        _host = host;
        _delay = delay ?? Task.Delay;
        _access = access;
        // Without an access provider, the chat starts as Available with a default snapshot, and
        // RefreshAccess never changes it.
        _current = access?.Invoke() ?? new AssistantAccessSnapshot(AssistantAccess.Available, 0, 0);
        _accessState = _current.Access;
        // Keeps HasPendingUndos in step with additions, removals and the clear done by NewChat.
        PendingUndos.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasPendingUndos));
    }

    public ObservableCollection<AssistantChatRow> Rows { get; } = [];

    public ObservableCollection<AssistantResultRow> PendingUndos { get; } = [];

    public bool HasPendingUndos => PendingUndos.Count > 0;

    public bool IsEmpty => Rows.Count == 0;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SendCommand))]
    private string _inputText = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SendCommand))]
    [NotifyCanExecuteChangedFor(nameof(StopCommand))]
    [NotifyCanExecuteChangedFor(nameof(NewChatCommand))]
    [NotifyCanExecuteChangedFor(nameof(AskSuggestionCommand))]
    private bool _isBusy;

    /// <summary>True while a tool that changes the system is waiting on the user.</summary>
    [ObservableProperty]
    private bool _isAwaitingDecision;

    [ObservableProperty]
    private AssistantMascotState _mascotState = AssistantMascotState.Idle;

    // CanExecute is false for every state but Available, so Send must re-evaluate
    // when the access changes.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsChatAvailable))]
    [NotifyPropertyChangedFor(nameof(ShowIntro))]
    [NotifyPropertyChangedFor(nameof(IntroAccess))]
    [NotifyCanExecuteChangedFor(nameof(SendCommand))]
    [NotifyCanExecuteChangedFor(nameof(AskSuggestionCommand))]
    private AssistantAccess _accessState = AssistantAccess.Available;

    /// <summary>Set when the service rejected the session with no refresh left.</summary>
    [ObservableProperty]
    private bool _isSignedOut;

    /// <summary>Whether the chat can be used.</summary>
    public bool IsChatAvailable => AccessState == AssistantAccess.Available && !IsLocked;

    /// <summary>Whether the transcript or the intro is shown. Never both.</summary>
    public bool ShowIntro => !IsChatAvailable;

    /// <summary>
    /// A locked chat always introduces itself as needing Pro, whatever the reported access.
    /// </summary>
    public AssistantAccess IntroAccess => IsLocked ? AssistantAccess.ProRequired : AccessState;

    /// <summary>
    /// Supplies the current page's context; a context is sent once until it changes.
    /// </summary>
    public Func<string?>? PageContextProvider { get; set; }

    [RelayCommand(CanExecute = nameof(CanSend))]
    private Task SendAsync() => AskAsync(InputText);

    /// <summary>
    /// Input over 2000 characters disables Send rather than being trimmed.
    /// </summary>
    private bool CanSend() =>
        !IsBusy && IsChatAvailable && !string.IsNullOrWhiteSpace(InputText)
        && InputText.Length <= 2000;

    [RelayCommand(CanExecute = nameof(CanAskSuggestion))]
    private Task AskSuggestionAsync(string? text) =>
        string.IsNullOrWhiteSpace(text) ? Task.CompletedTask : AskAsync(text);

    private bool CanAskSuggestion(string? text) => !IsBusy && IsChatAvailable;

    /// <summary>
    /// Reconciles with the current access and ends a turn it no longer allows.
    /// </summary>
    public void RefreshAccess()
    {
        if (_access is null)
        {
            return;
        }

        _current = _access();
        // The lock is lifted once the owner changes or the plan differs from the rejected one; a
        // Checking snapshot keeps the lock so a refresh in progress does not briefly unlock the
        // chat.
        if (_rejected is { } rejected && !Covers(rejected, _current))
        {
            SetRejected(null);
        }
        // A new session may be able to continue where the old one was rejected.
        var previous = AccessState;
        AccessState = _current.Access;
        if (AccessState == AssistantAccess.Available && previous != AssistantAccess.Available)
        {
            IsSignedOut = false;
        }
        // The owner is compared against the snapshot taken when the turn began, so a sign-in as
        // someone else ends the turn even if the new account also has access.
        if (IsBusy && (!IsChatAvailable || _current.Owner != _turnAccess.Owner))
        {
            // The entitlement went, or a different user signed in. An applied outcome
            // is still reported first.
            EndTurn();
        }
    }

    /// <summary>Set while the service's Pro rejection still covers the current access.</summary>
    public bool IsLocked => _rejected is not null;

    /// <summary>True while the current snapshot still matches the rejected one. Checking is a transition.</summary>
    private static bool Covers(AssistantAccessSnapshot rejected, AssistantAccessSnapshot current) =>
        current.Owner == rejected.Owner
        && (current.Access == AssistantAccess.Checking || current.Plan == rejected.Plan);

    private void SetRejected(AssistantAccessSnapshot? rejected)
    {
        // Skips the notifications when the rejected snapshot is unchanged, compared by value.
        if (_rejected == rejected)
        {
            return;
        }
        _rejected = rejected;
        OnPropertyChanged(nameof(IsLocked));
        OnPropertyChanged(nameof(IsChatAvailable));
        OnPropertyChanged(nameof(ShowIntro));
        OnPropertyChanged(nameof(IntroAccess));
        SendCommand.NotifyCanExecuteChanged();
        AskSuggestionCommand.NotifyCanExecuteChanged();
    }

    internal void SetRejectedForTesting(bool rejected) =>
        SetRejected(rejected ? _current : null);

    /// <summary>
    /// Ends the turn early: only a confirmation that is applying right now is allowed
    /// to report its outcome before the loop is cancelled, so the stored conversation
    /// never keeps a change the user is told "was cancelled".
    /// </summary>
    private void EndTurn()
    {
        // A second Stop while an applied outcome is still pending changes nothing; the card stays
        // live until FinishApply cancels the turn.
        if (_endTurnRequested)
        {
            return;
        }
        var pending = _pending;
        _pending = null;
        // Only a card already applying is kept for its outcome report; a card still waiting for
        // the user is abandoned below.
        if (pending is not null && pending.DecisionState == AssistantDecision.Applying)
        {
            _approved = pending;
        }
        // _approved may also be set from an earlier approval whose OnApplied or OnApplyFailed has
        // not arrived yet, so it is checked separately from pending.
        if (_approved is not null)
        {
            _endTurnRequested = true;
        }
        else
        {
            pending?.Abandon();
            _turn?.Cancel();
        }
        IsAwaitingDecision = false;
    }

    /// <summary>An applied step reported its outcome; stopping may take effect now.</summary>
    private void FinishApply()
    {
        _approved = null;
        if (_endTurnRequested)
        {
            _endTurnRequested = false;
            _turn?.Cancel();
        }
    }

    [RelayCommand(CanExecute = nameof(IsBusy))]
    private void Stop()
    {
        // Cancels the in-flight request and releases a confirmation card that is
        // still waiting; a change being applied reports its outcome first (see EndTurn).
        EndTurn();
    }

    [RelayCommand(CanExecute = nameof(CanStartNewChat))]
    private void NewChat()
    {
        _conversation.Reset();
        _sentPageContext = null;
        Rows.Clear();
        PendingUndos.Clear();
        OnPropertyChanged(nameof(IsEmpty));
        SetMascot(AssistantMascotState.Idle);
    }

    private bool CanStartNewChat() => !IsBusy;

    [RelayCommand]
    private void Upgrade() => _host.RequestAssistantUpgrade();

    [RelayCommand]
    private void SignIn() => _host.OpenAccount();

    private async Task AskAsync(string text)
    {
        var trimmed = text.Trim();
        // Access is refreshed before the check, so a plan or sign-in change since the last refresh
        // is honored before the message is sent.
        RefreshAccess();
        if (trimmed.Length == 0 || IsBusy || !IsChatAvailable)
        {
            return;
        }

        InputText = string.Empty;
        IsSignedOut = false;
        var pageContext = PageContextProvider?.Invoke();
        // A context is sent as a note only when it is non-empty and differs from the last one
        // sent; NewChat clears the memory so the next chat sends it again.
        if (pageContext is { Length: > 0 } && pageContext != _sentPageContext)
        {
            _conversation.AddNote(pageContext);
            _sentPageContext = pageContext;
        }
        Add(new AssistantMessageRow(isUser: true, trimmed));

        // The snapshot at send time is what later plan changes and a ProRequired failure are
        // compared against.
        _turnAccess = _current;
        IsBusy = true;
        // Disposed when AskAsync returns, after the finally block has cleared _turn, so no other
        // path cancels a disposed source.
        using var turn = new CancellationTokenSource();
        _turn = turn;
        try
        {
            var outcome = await _conversation.SendAsync(trimmed, this, turn.Token).ConfigureAwait(true);
            if (outcome.Failure is { } failure)
            {
                ShowFailure(failure);
            }
            else if (outcome.LimitReached &&
                     Rows.LastOrDefault() is not AssistantMessageRow { IsAssistant: true })
            {
                Add(new AssistantNoticeRow(Loc.Instance["Assistant.LimitReached"], isWarning: false));
            }
        }
        catch (OperationCanceledException)
        {
            Add(new AssistantNoticeRow(Loc.Instance["Assistant.Stopped"], isWarning: false));
        }
        finally
        {
            // Whatever way the turn ends, all per-turn state is cleared so the next turn starts
            // with no pending card, approval or deferred stop.
            _turn = null;
            _pending = null;
            _approved = null;
            _endTurnRequested = false;
            IsAwaitingDecision = false;
            IsBusy = false;
            // Talking is left to finish on its own timer; only a Thinking mascot would otherwise
            // stay stuck after the turn.
            if (MascotState == AssistantMascotState.Thinking)
            {
                SetMascot(AssistantMascotState.Idle);
            }
        }
    }

    private void ShowFailure(AssistantFailure failure)
    {
        switch (failure)
        {
            case AssistantFailure.SignedOut:
                // A sign-out notice, not an intro replacement: the message below still
                // reads as part of the ongoing conversation.
                IsSignedOut = true;
                Add(new AssistantNoticeRow(Loc.Instance["Assistant.Error.SignedOut"], isWarning: true));
                break;
            case AssistantFailure.ProRequired:
                // Only a snapshot that is still current can speak for the service's
                // answer.
                if (Covers(_turnAccess, _current))
                {
                    SetRejected(_turnAccess);
                }
                break;
            default:
                Add(new AssistantNoticeRow(Loc.Instance[FailureKey(failure)], isWarning: true));
                break;
        }
    }

    internal static string FailureKey(AssistantFailure failure) => failure switch
    {
        AssistantFailure.SessionExpired => "Assistant.Error.SessionExpired",
        AssistantFailure.Disabled => "Assistant.Error.Disabled",
        AssistantFailure.RateLimited => "Assistant.Error.RateLimited",
        AssistantFailure.QuotaExceeded => "Assistant.Error.Quota",
        AssistantFailure.RoundLimit => "Assistant.LimitReached",
        AssistantFailure.InvalidConversation => "Assistant.Error.Conversation",
        AssistantFailure.Upstream => "Assistant.Error.Upstream",
        AssistantFailure.Network => "Assistant.Error.Network",
        AssistantFailure.SignedOut => "Assistant.Error.SignedOut",
        _ => "Assistant.Error.Unexpected",
    };

    private void Add(AssistantChatRow row)
    {
        Rows.Add(row);
        OnPropertyChanged(nameof(IsEmpty));
    }

    private void SetMascot(AssistantMascotState state)
    {
        _talking?.Cancel();
        _talking = null;
        MascotState = state;
    }

    /// <summary>
    /// async void because it runs alongside the turn and is never awaited; all failures it expects
    /// are the cancellations caught below.
    /// </summary>
    private async void TalkFor(string text)
    {
        SetMascot(AssistantMascotState.Talking);
        using var talking = new CancellationTokenSource();
        _talking = talking;
        try
        {
            await _delay(TalkDuration(text), talking.Token).ConfigureAwait(true);
            // Only the talk that still owns the mascot may end it; a newer SetMascot or TalkFor
            // replaced _talking and cancelled this delay.
            if (ReferenceEquals(_talking, talking))
            {
                // After talking, the mascot goes back to Thinking only if the turn continues with
                // no card waiting for the user.
                MascotState = IsBusy && _pending is null
                    ? AssistantMascotState.Thinking
                    : AssistantMascotState.Idle;
                _talking = null;
            }
        }
        catch (OperationCanceledException)
        {
            // Superseded by another mascot state, which now owns the mascot.
        }
    }

    /// <summary>
    /// How long the mascot talks for a message: 12 ms per character, between 0.9 and 2 seconds.
    /// </summary>
    internal static TimeSpan TalkDuration(string text) =>
        TimeSpan.FromMilliseconds(Math.Clamp(text.Length * 12, 900, 2000));

    private async Task<bool> RunUndoAsync(AssistantUndo undo)
    {
        try
        {
            // Undo is not tied to the turn token, since it runs from a result row after the turn
            // may have ended.
            var summary = await undo.RunAsync(CancellationToken.None).ConfigureAwait(true);
            Add(new AssistantActivityRow(summary, isWarning: false));
            // The note lets the conversation know the change was reversed, so later replies do not
            // assume it is still in effect.
            _conversation.AddNote($"The user pressed Undo for: {undo.Description}");
            return true;
        }
        catch (Exception ex) when (ex is SoldaZaServiceException or IOException or TimeoutException or InvalidOperationException)
        {
            Add(new AssistantNoticeRow(
                Loc.Instance.Format("Assistant.UndoFailed", undo.Description), isWarning: true));
            return false;
        }
    }

    void IAssistantTurnObserver.OnThinking(bool thinking)
    {
        if (thinking)
        {
            SetMascot(AssistantMascotState.Thinking);
        }
    }

    void IAssistantTurnObserver.OnAssistantText(string text)
    {
        Add(new AssistantMessageRow(isUser: false, text));
        TalkFor(text);
    }

    void IAssistantTurnObserver.OnToolRan(AssistantToolRequest request, string resultJson)
    {
        Add(new AssistantActivityRow(ActivityText(request, resultJson, out var warning), warning));
    }

    void IAssistantTurnObserver.OnToolRejected(string toolName, string error)
    {
        Add(new AssistantActivityRow(Loc.Instance.Format("Assistant.Activity.Rejected", toolName), isWarning: true));
    }

    async Task<bool> IAssistantTurnObserver.ConfirmAsync(AssistantProposal proposal, CancellationToken cancellationToken)
    {
        var row = new AssistantConfirmationRow(proposal);
        _pending = row;
        Add(row);
        IsAwaitingDecision = true;
        SetMascot(AssistantMascotState.Idle);

        // Disposing the registration when the method returns keeps a later cancel of this token
        // from abandoning a card that is already resolved.
        using var abandon = cancellationToken.Register(row.Abandon);
        var approved = await row.Decision.ConfigureAwait(true);
        if (approved)
        {
            _approved = row;
        }
        _pending = null;
        IsAwaitingDecision = false;
        // Cancellation is checked after the decision resolves, because the user may have answered
        // the card in the same moment Stop fired; the approval is then withdrawn so no step is
        // applied.
        if (cancellationToken.IsCancellationRequested)
        {
            // The request was already being answered when the user pressed Stop: the
            // step is not used, and the card says so rather than reporting the answer.
            if (approved)
            {
                _approved = null;
                row.DecisionState = AssistantDecision.Cancelled;
                row.OutcomeText = Loc.Instance["Assistant.Card.Cancelled"];
            }
            // Throwing here lets AskAsync report the stop through its OperationCanceledException
            // handler rather than returning a decision.
            cancellationToken.ThrowIfCancellationRequested();
        }
        if (approved)
        {
            MascotState = AssistantMascotState.Thinking;
        }
        else
        {
            // A declined step is still a resolved one: say so instead of leaving a button,
            // which would let the same confirmation be issued again later.
            row.OutcomeText = Loc.Instance["Assistant.Card.Cancelled"];
        }
        return approved;
    }

    void IAssistantTurnObserver.OnApplied(AssistantProposal proposal, AssistantActionResult result)
    {
        var approval = _approved;
        // The card is updated only while it is still Applying, so a card already marked Cancelled
        // by Stop keeps that state.
        if (approval is not null && approval.DecisionState == AssistantDecision.Applying)
        {
            approval.DecisionState = AssistantDecision.Applied;
            approval.OutcomeText = Loc.Instance["Assistant.Card.Applied"];
        }
        var resultRow = new AssistantResultRow(
            result.Summary, result.Undo, RunUndoAsync);
        Add(resultRow);
        // Only results that carry an undo are tracked; the handler removes each one from
        // PendingUndos once it is undone, and detaches itself.
        if (resultRow.HasUndo)
        {
            resultRow.PropertyChanged += OnUndoChanged;
            PendingUndos.Add(resultRow);
        }
        // Reporting the outcome is what releases a Stop deferred by EndTurn.
        FinishApply();
    }

    private void OnUndoChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(AssistantResultRow.IsUndone)
            && sender is AssistantResultRow row && row.IsUndone)
        {
            row.PropertyChanged -= OnUndoChanged;
            PendingUndos.Remove(row);
        }
    }

    void IAssistantTurnObserver.OnApplyFailed(AssistantProposal proposal, string error)
    {
        var approval = _approved;
        if (approval is not null && approval.DecisionState == AssistantDecision.Applying)
        {
            approval.DecisionState = AssistantDecision.Failed;
            approval.OutcomeText = Loc.Instance.Format("Assistant.Card.Failed", error);
        }
        FinishApply();
    }

    private static string ActivityText(AssistantToolRequest request, string json, out bool warning)
    {
        warning = false;
        var status = Status(json, out var refused);
        // Every outcome of a tool that changes the system is flagged as a warning, since the shown
        // statuses are refusals, nothing to do, or unavailable.
        if (request.IsMutating)
        {
            warning = true;
            return status switch
            {
                "refused" => Loc.Instance.Format("Assistant.Activity.Refused",
                    refused.Length > 0 ? refused : AppLabel(request)),
                "nothing_to_do" => Loc.Instance.Format("Assistant.Activity.Nothing", AppLabel(request)),
                _ => Loc.Instance["Assistant.Activity.Unavailable"],
            };
        }
        if (status == "unavailable")
        {
            warning = true;
            return Loc.Instance["Assistant.Activity.Unavailable"];
        }
        return request.Name switch
        {
            "get_status" => Loc.Instance["Assistant.Activity.Status"],
            "get_app_rules" => request.App is { } app
                ? Loc.Instance.Format("Assistant.Activity.RulesFor", AssistantToolCatalog.DisplayName(app))
                : Loc.Instance["Assistant.Activity.Rules"],
            "get_recent_activity" => Loc.Instance["Assistant.Activity.Log"],
            "list_top_memory_processes" => Loc.Instance["Assistant.Activity.Memory"],
            "reduce_gpu_overclock" => Loc.Instance["Assistant.Activity.Gpu"],
            _ => request.Name,
        };
    }

    /// <summary>The app's display name, falling back to the tool name.</summary>
    private static string AppLabel(AssistantToolRequest request) =>
        request.App is { } app ? AssistantToolCatalog.DisplayName(app) : request.Name;

    private static string Status(string json, out string refused)
    {
        refused = string.Empty;
        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            // A list of refused items takes precedence over a single app name; entries without a
            // name are skipped.
            if (root.TryGetProperty("refused", out var items) && items.ValueKind == JsonValueKind.Array)
            {
                refused = string.Join(", ", items.EnumerateArray()
                    .Select(item => item.TryGetProperty("name", out var name) ? name.GetString() : null)
                    .Where(name => !string.IsNullOrEmpty(name)));
            }
            else if (root.TryGetProperty("app", out var app) && app.ValueKind == JsonValueKind.String)
            {
                refused = app.GetString() ?? string.Empty;
            }

            return root.TryGetProperty("status", out var value) && value.ValueKind == JsonValueKind.String
                ? value.GetString() ?? string.Empty
                : string.Empty;
        }
        catch (JsonException)
        {
            return string.Empty;
        }
    }
}
