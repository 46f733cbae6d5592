namespace SoldaZa.Presentation.Assistant;

/// <summary>
/// The user's raw words. They are displayed verbatim and are never parsed,
/// routed, summarized, or persisted anywhere else.
/// </summary>
public sealed class AssistantUserRow : AssistantChatRow
{
    /// <summary>
    /// Stored as given, with no trimming or normalisation.
    /// </summary>
    public AssistantUserRow(string text) => Text = text;

    public string Text { get; }
}

/// <summary>A fixed, literal service notice: a settings cue, a choice list, or a daemon error.</summary>
public sealed class AssistantNoticeRow : AssistantChatRow
{
    /// <summary>
    /// IsError only flags the row for styling; the text is kept exactly as passed.
    /// </summary>
    public AssistantNoticeRow(string text, bool isWarning)
    {
        Text = text;
        IsError = isWarning;
    }

    public string Text { get; }

    /// <summary>Errors are the daemon's words verbatim and must never be softened.</summary>
    public bool IsError { get; }
}
