using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Assistant;

/// <summary>
/// A deterministic tool outcome in the Assistant transcript. The only local
/// affordance is undo, replayed through the supplied undo callback.
/// </summary>
public sealed partial class AssistantResultRow : AssistantChatRow
{
    /// <summary>
    /// Null for read-only outcomes; every undo affordance keys off this being non-null.
    /// </summary>
    private readonly AssistantUndo? _undo;
    private readonly Func<AssistantUndo, Task<bool>> _runUndo;

    /// <summary>
    /// Text is the only mutable display field; undo state starts clear, so a fresh row with an undo
    /// offers it at once.
    /// </summary>
    public AssistantResultRow(string text, AssistantUndo? undo, Func<AssistantUndo, Task<bool>> runUndo)
    {
        _text = text;
        _undo = undo;
        _runUndo = runUndo;
    }

    /// <summary>Whether this outcome changed state at all. Read-only evidence never offers undo.</summary>
    public bool HasUndo => _undo is not null;

    /// <summary>Whether the outcome can still be undone right now.</summary>
    public bool IsUndoAvailable => _undo is not null && !IsUndone;

    [ObservableProperty]
    private string _text;

    /// <summary>
    /// Set only after the callback reports success, so a failed undo leaves the row undoable for
    /// another try.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(UndoCommand))]
    [NotifyPropertyChangedFor(nameof(CanUndo))]
    [NotifyPropertyChangedFor(nameof(IsUndoAvailable))]
    private bool _isUndone;

    /// <summary>
    /// Disables the command while the callback runs, so a second click cannot replay the same undo
    /// concurrently.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(UndoCommand))]
    [NotifyPropertyChangedFor(nameof(CanUndo))]
    private bool _isUndoing;

    [ObservableProperty]
    private string _undoError = string.Empty;

    public bool CanUndo => _undo is not null && !IsUndone && !IsUndoing;

    [RelayCommand(CanExecute = nameof(CanUndo))]
    private async Task UndoAsync()
    {
        // Guards direct invocation; the command's CanExecute already excludes rows without an
        // undo.
        if (_undo is null)
        {
            return;
        }

        IsUndoing = true;
        try
        {
            // Resumes on the captured context so the observable properties below are raised on the
            // UI thread.
            var ok = await _runUndo(_undo).ConfigureAwait(true);
            IsUndone = ok;
            // A failure keeps IsUndone false and shows a message; a later success clears the
            // message.
            UndoError = ok
                ? string.Empty
                : Loc.Instance.Format("Assistant.UndoFailed", _undo.Description);
        }
        finally
        {
            // Runs even if the callback throws, so the row never stays stuck in the undoing state.
            IsUndoing = false;
        }
    }
}
