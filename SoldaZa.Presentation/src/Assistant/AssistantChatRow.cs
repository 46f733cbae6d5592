/*
 * Defines the rows of an assistant chat list: a user or assistant message whose text can change
 * after creation, a fixed activity line that may be flagged as a warning, and a confirmation card
 * built from a proposal. Every row gets a numeric id shared across all row types. The confirmation
 * card links the UI to waiting code: whoever awaits Decision gets true after Apply and false after
 * Cancel or Abandon, and only the first of these settles the task.
 */
namespace SoldaZa.Presentation.Assistant;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

public abstract class AssistantChatRow : ObservableObject
{
    /// <summary>
    /// Shared by all row types; Interlocked.Increment keeps ids unique across threads, and the
    /// first row created gets 1.
    /// </summary>
    private static long _nextId;
    public long Id { get; } = Interlocked.Increment(ref _nextId);
}

public sealed partial class AssistantMessageRow : AssistantChatRow
{
    public AssistantMessageRow(bool isUser, string text)
    {
        IsUser = isUser;
        _text = text;
    }

    public bool IsUser { get; }
    public bool IsAssistant => !IsUser;

    [ObservableProperty]
    private string _text;
}

public sealed class AssistantActivityRow : AssistantChatRow
{
    public AssistantActivityRow(string text, bool isWarning = false)
    {
        Text = text;
        IsWarning = isWarning;
    }

    public string Text { get; }
    public bool IsWarning { get; }
}

public sealed partial class AssistantConfirmationRow : AssistantChatRow
{
    /// <summary>
    /// Continuations run asynchronously, so code awaiting Decision does not resume inline inside
    /// the Apply or Cancel handler.
    /// </summary>
    private readonly TaskCompletionSource<bool> _decision = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public AssistantConfirmationRow(AssistantProposal proposal)
    {
        Title = proposal.Title;
        Details = proposal.Details;
        IsIrreversible = proposal.IsIrreversible;
    }

    public string Title { get; }
    public IReadOnlyList<string> Details { get; }
    public bool IsIrreversible { get; }
    public bool IsReversible => !IsIrreversible;

    /// <summary>
    /// Changing this state also refreshes IsPending and the CanExecute of both commands, so once a
    /// card leaves Pending neither button can fire again.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPending))]
    [NotifyCanExecuteChangedFor(nameof(ApplyCommand), nameof(CancelCommand))]
    private AssistantDecision _decisionState;

    public bool IsPending => DecisionState == AssistantDecision.Pending;

    [ObservableProperty]
    private string _outcomeText = string.Empty;

    public Task<bool> Decision => _decision.Task;

    [RelayCommand(CanExecute = nameof(IsPending))]
    private void Apply()
    {
        DecisionState = AssistantDecision.Applying;
        _decision.TrySetResult(true);
    }

    [RelayCommand(CanExecute = nameof(IsPending))]
    private void Cancel()
    {
        DecisionState = AssistantDecision.Cancelled;
        _decision.TrySetResult(false);
    }

    /// <summary>
    /// Always settles the decision as false, but moves the state to Cancelled only while still
    /// pending, so a card already Applying keeps its state; if Apply or Cancel already settled the
    /// task, TrySetResult leaves it unchanged.
    /// </summary>
    internal void Abandon()
    {
        if (IsPending)
        {
            DecisionState = AssistantDecision.Cancelled;
        }
        _decision.TrySetResult(false);
    }
}
