using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>One turn of the ladder-grounded advisory chat. <see cref="Role"/> is exactly
/// <c>system</c>, <c>user</c> or <c>assistant</c>, the OpenAI-compatible vocabulary the completions
/// endpoint takes verbatim (<see cref="AiChatClient.Post"/> passes the value through unchanged).</summary>
public sealed record AiChatMessage(string Role, string Content);

/// <summary>Everything one completion needs besides the credential, which never travels on a
/// request: <c>AuthEntry</c> makes it the one piece of the object graph the Terminal
/// cannot see, so it must arrive as a separate argument.</summary>
public sealed record AiChatRequest(string Model, IReadOnlyList<AiChatMessage> Messages);

/// <summary>A completed turn, or why there is none: exactly one of the two is null, and the failure
/// wording is already in the active language (<c>ErrorHttp</c>) — the backend contributes a status
/// code, never a sentence, and the one non-translated detail the JSON error body
/// carries is shown verbatim on its own, as the OpenRouter message.</summary>
public sealed record AiChatReply(string? Content, string? ErrorDetail)
{
    public static AiChatReply Success(string content)
    {
        // Exactly one side is non-null: a success carries content and no detail.
        return new AiChatReply(content, null);
    }

    public static AiChatReply Failure(string detail)
    {
        // A failure carries detail and never content, which keeps the "exactly one is null" rule.
        return new AiChatReply(null, detail);
    }
}

/// <summary>The seam the advisory chat cuts at, so its behaviour is tested without a network:
/// production is <see cref="AiChatClient"/>, which is <c>primaryHandler</c>-injectable for the same
/// reason the patch client takes a <c>manifestSource</c>,
/// and a redirect would replay the credential to wherever it points next.
///
/// Never throws for any server, network, cancellation or body-shape outcome: a missing key, a 429,
/// an abort and a malformed envelope all come back as <see cref="AiChatReply.Failure"/> or a <c>null</c>
/// reply, so the view model settles the turn in one place (<see cref="AiAdvisorViewModel.Reply"/>)
/// instead of guarding every outcome and risking a transcript left mid-stream forever.</summary>
public interface IAiChatClient
{
    Task<AiChatReply?> CompleteAsync(AiChatRequest request, string? apiKey,
        Func<string, CancellationToken, ValueTask>? onContentDelta, CancellationToken cancellationToken);
}

/// <summary>The credential and model the advisory chat sends its completions with.</summary>
public interface IAiChatHost
{
    string ApiKey { get; }

    string Model { get; }
}

/// <summary>The default service graph answers "no AI here": an empty key never matches a real one, so
/// <see cref="AiAdvisorViewModel.Empty"/> stays empty and the button stays disabled. A fresh host
/// binding (Settings save) exchanges which instance <see cref="AiAdvisorViewModel.Bound"/> holds; no
/// call is ever awaited against it.</summary>
public sealed class NullAiChatClient : IAiChatClient
{
    private NullAiChatClient()
    {
    }

    public static NullAiChatClient Instance { get; } = new();

    public Task<AiChatReply?> CompleteAsync(AiChatRequest request, string? apiKey,
        Func<string, CancellationToken, ValueTask>? onContentDelta, CancellationToken cancellationToken)
    {
        // Returning a null reply, and never throwing, lets the caller settle the turn the same way
        // it handles any other missing reply.
        return Task.FromResult<AiChatReply?>(null);
    }
}

/// <inheritdoc cref="IAiChatHost"/>
public sealed class NullAiChatHost : IAiChatHost
{
    private NullAiChatHost()
    {
    }

    public static NullAiChatHost Instance { get; } = new();

    /// <summary>
    /// The empty key is what tells callers that no AI is configured.
    /// </summary>
    public string ApiKey => string.Empty;

    public string Model => "openrouter/auto";
}

/// <summary>
/// Bounds the slice of a conversation the *next* request repeats, without storing anything the screen
/// itself still shows: the transcript keeps its every visible turn, only the copy a turn sends is
/// clipped.
///
/// Two caps, because they bound different things: a turn *count* bounds the request size regardless
/// of length, and a *character* cap keeps a few pasted logs from spending a long run's entire context
/// window. The oldest non-system turn is evicted first.
///
/// System turns are exempt: <see cref="AiAdvisorViewModel.Begin"/> never adds one, and the only one the
/// transcript ever holds is at index 0 (<see cref="AiAdvisorViewModel.ToMessages"/> relies on exactly
/// that), so exempting index 0 keeps the contract whatever a future <c>Purge</c> change does.
/// </summary>
public static class AiChatHistoryPolicy
{
    /// <summary>Turns a request may carry, own turn included.</summary>
    public const int MaxMessages = 24;

    /// <summary>Characters summed over the turns that remain; a streamed reply grows <see cref="AiChatRow.Text"/>,
    /// so this is re-measured per request instead of trusting the arithmetic of the old estimate.</summary>
    public const int MaxTotalChars = 32768;

    /// <summary>Clips <paramref name="transcript"/> in place until both caps hold. Stops when one
    /// non-system turn remains, so it terminates even if a cap is unreachable: the turn just added still goes,
    /// which is the point — the request must never be empty.</summary>
    public static void Trim(List<AiChatMessage> transcript)
    {
        ArgumentNullException.ThrowIfNull(transcript);
        // A system turn is exempt only when it sits at index 0; one anywhere else can be trimmed
        // like any other turn.
        var first = transcript.Count > 0 && transcript[0].Role == "system" ? 1 : 0;
        // The first test keeps at least one non-system turn, so the loop ends even when a single
        // turn by itself is over the character cap.
        while (transcript.Count - first > 1
            && (transcript.Count - first > MaxMessages || TotalChars(transcript) > MaxTotalChars))
        {
            // Turns are evicted oldest first. With a system turn present and 26 turns in all, two
            // are removed to get back to 24 non-system turns, before the characters are measured.
            transcript.RemoveAt(first);
        }
    }

    internal static int TotalChars(List<AiChatMessage> messages)
    {
        // This is recounted on every pass, because each removal changes the total. Each message's
        // Content has to be non-null.
        return messages.Sum(message => message.Content.Length);
    }
}

/// <summary>
/// One line of the advisory conversation, shared by both surfaces — the dock's tape (in Workbench) and
/// the popped-out page (which has no access to the first, being its own window) bind the same
/// collection, so a question asked in one shows the streaming answer in the other without copying.
///
/// The role text and error flag are derived here rather than by the view, because the view cannot
/// look a <see cref="AiChatRowKind"/> up: that enum lives in
/// <c>SoldaZa.Presentation.Monitoring</c>, which sits above <c>SoldaZa.Workbench.Views</c> in
/// the layering. The view binds the two strings instead.
///
/// <see cref="Kind"/> is fixed for the row's whole life, so the two derived strings take no change
/// notification — only <see cref="Text"/>, the property a <c>TextBlock</c> actually binds for a
/// streamed answer, keeps one.
/// </summary>
public sealed partial class AiChatRow : ObservableObject
{
    public AiChatRow(AiChatRowKind kind, string text)
    {
        Kind = kind;
        // The backing field is set directly, so building a row raises no change notification.
        _text = text;
    }

    public AiChatRowKind Kind { get; }

    [ObservableProperty]
    private string _text;

    /// <summary>Adds a streamed piece of the answer; an empty piece changes nothing.</summary>
    public void Append(string contentDelta)
    {
        // Skipping empty pieces avoids a property-changed event that would not change anything.
        if (contentDelta.Length > 0)
        {
            // Each streamed piece builds a new string, so the cost of a long answer grows with its
            // length multiplied by the number of pieces.
            Text += contentDelta;
        }
    }

    /// <summary>
    /// This overwrites whatever has been streamed so far, for example when an answer is replaced by
    /// final or error text.
    /// </summary>
    public void Replace(string text)
    {
        Text = text;
    }

    public bool IsError => Kind == AiChatRowKind.Error;

    /// <summary>The role label, in the workbench's language.</summary>
    public string RoleText => Loc.Instance[LocKeys.ForAiRole(Kind)];

    public override string ToString()
    {
        return $"{RoleText}: {Text}";
    }

    /// <summary>Called by the owning view model when <see cref="PresentationMessages.CultureChanged"/>
    /// arrives; the same shape as <see cref="AdvisoryRow.RaiseDerived"/>.</summary>
    public void RaiseDerived()
    {
        // Only RoleText depends on the language; Text is raised through its own setter.
        OnPropertyChanged(nameof(RoleText));
    }
}
