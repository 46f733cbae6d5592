using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SoldaZa.IpcClient;

namespace SoldaZa.Presentation.Assistant;

/// <summary>
/// One conversation: the history, the bounded agent loop, and what it actually did.
///
/// When a turn's loop ends at the round cap, the turn ends with the last round's
/// result and reports that the limit was reached; the next send resumes from the
/// history. A turn that is cancelled while its tools run answers every pending
/// call as cancelled, so the history stays valid for the next send.
/// </summary>
public sealed class AssistantConversation(
    IAssistantApi api,
    Func<AssistantSession?> session,
    Func<AssistantSession, Task>? refreshRejected,
    AssistantToolExecutor executor,
    Func<string> locale)
{
    /// Bound the loop even if the service misbehaves.
    public const int MaxClientToolRounds = 8;
    /// <summary>
    /// Both history caps are enforced by Trim after each user message, whole user-led exchanges at
    /// a time.
    /// </summary>
    public const int MaxHistoryMessages = 40;
    /// <summary>
    /// Counted in Content characters only; tool call arguments do not count towards it.
    /// </summary>
    public const int MaxHistoryChars = 60000;

    private readonly List<AssistantWireMessage> _history = [];
    private readonly List<string> _notes = [];
    private readonly IAssistantApi _api = api;
    private readonly Func<AssistantSession?> _session = session;
    private readonly Func<AssistantSession, Task>? _refreshRejected = refreshRejected;
    private readonly AssistantToolExecutor _executor = executor;
    private readonly Func<string> _locale = locale;

    public IReadOnlyList<AssistantWireMessage> History => _history;

    /// <summary>
    /// A note that something happened outside the conversation, so a later
    /// question can be answered with it in view. Notes are delivered ahead of
    /// the next user message and then discarded.
    /// </summary>
    public void AddNote(string note)
    {
        // Holds at most 8 notes (the round cap is reused as the bound); later notes are dropped
        // silently until the next send clears the list.
        if (_notes.Count < MaxClientToolRounds)
        {
            _notes.Add(note);
        }
    }

    /// <summary>
    /// Discard the history and any pending notes.
    /// </summary>
    public void Reset()
    {
        _history.Clear();
        _notes.Clear();
    }

    public async Task<AssistantTurnOutcome> SendAsync(
        string text,
        IAssistantTurnObserver observer,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(observer);

        // Read once so every request in this turn is tied to this generation, even when the token
        // itself is refreshed midway.
        var start = _session();
        if (start is null)
        {
            return new AssistantTurnOutcome(AssistantFailure.SignedOut, false, 0, null);
        }

        foreach (var note in _notes)
        {
            // Notes go in as user messages with a prefix, so the model sees them in order but can
            // tell them from what the user typed.
            _history.Add(AssistantWireMessage.FromUser($"[app note, not a user request] {note}"));
        }
        _notes.Clear();

        _history.Add(AssistantWireMessage.FromUser(text.Trim()));
        // Trimming happens before the request, so the outgoing history is already within the caps.
        Trim();

        AssistantUsage? usage = null;
        var rounds = 0;

        while (true)
        {
            // Checked before each round, so a cancel between rounds never starts another request.
            cancellationToken.ThrowIfCancellationRequested();
            observer.OnThinking(true);
            AssistantReply reply;
            try
            {
                reply = await CallAsync(start.Generation, cancellationToken).ConfigureAwait(true);
                // A reply that arrives after cancellation is discarded rather than acted on.
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (AssistantException failure)
            {
                // A cancelled turn reports its cancellation, not the failure of
                // the request that was aborted.
                cancellationToken.ThrowIfCancellationRequested();

                return new AssistantTurnOutcome(failure.Failure, false, rounds, usage);
            }
            finally
            {
                observer.OnThinking(false);
            }

            // A reply without usage keeps the last usage seen, so the outcome reports the most
            // recent figures the turn received.
            usage = reply.Usage ?? usage;
            var content = string.IsNullOrWhiteSpace(reply.Content) ? null : reply.Content.Trim();
            if (content is not null)
            {
                observer.OnAssistantText(content);
            }

            // With a cap of 8, a turn makes at most 9 requests: 8 tool rounds plus one more whose
            // tool calls are not run.
            if (!reply.HasToolCalls || rounds >= MaxClientToolRounds)
            {
                if (content is not null)
                {
                    // Tool calls that hit the cap are left out of the history, since no results
                    // follow them; only the text is kept, and the next send resumes from there.
                    _history.Add(new AssistantWireMessage("assistant", content, null, null));
                }
                return new AssistantTurnOutcome(
                    null,
                    reply.LimitReached || reply.HasToolCalls,
                    rounds,
                    usage);
            }

            // The assistant message with its calls must come before their results, which
            // AnswerPending relies on to find unanswered calls.
            _history.Add(new AssistantWireMessage("assistant", content, reply.ToolCalls, null));
            try
            {
                foreach (var call in reply.ToolCalls!)
                {
                    var result = await RunToolAsync(call, observer, cancellationToken).ConfigureAwait(true);
                    _history.Add(AssistantWireMessage.ToolResult(call.Id, result));
                }
            }
            catch (OperationCanceledException)
            {
                // Every call left without a result is answered as cancelled so the
                // history stays acceptable to the service; the turn itself still fails.
                AnswerPending(_executor.Cancelled());
                throw;
            }
            // Counted only after every call in the round has a result, so a cancelled round is not
            // reported as run.
            rounds++;
        }
    }

    private async Task<string> RunToolAsync(
        AssistantWireToolCall call,
        IAssistantTurnObserver observer,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var parsed = AssistantToolCatalog.Parse(call.Name, call.Arguments);
        if (parsed.Request is not { } request)
        {
            observer.OnToolRejected(call.Name, parsed.Error ?? "invalid");
            // A malformed call still gets a result, since every call id must be answered for the
            // history to stay valid; applied=false tells the model nothing was changed.
            return JsonSerializer.Serialize(new { error = "invalid_arguments", detail = parsed.Error, applied = false }, Json);
        }

        if (!request.IsMutating)
        {
            // Read-only requests skip the proposal and confirmation steps entirely.
            var result = await _executor.RunReadOnlyAsync(request, cancellationToken).ConfigureAwait(true);
            observer.OnToolRan(request, result);
            return result;
        }

        var proposal = await _executor.ProposeAsync(request, cancellationToken).ConfigureAwait(true);
        if (proposal.ImmediateResultJson is { } immediate)
        {
            // The executor can settle a mutating request without asking, for example when there is
            // nothing to apply; that result is returned like a read-only one.
            observer.OnToolRan(request, immediate);
            return immediate;
        }

        // Nothing is changed until the user confirms the proposal.
        if (!await observer.ConfirmAsync(proposal, cancellationToken).ConfigureAwait(true))
        {
            // A declined proposal is answered with the same result a cancelled call gets, and the
            // loop goes on to the next call.
            return _executor.Cancelled();
        }

        try
        {
            var applied = await proposal.Apply(cancellationToken).ConfigureAwait(true);
            observer.OnApplied(proposal, applied);
            return applied.ResultJson;
        }
        catch (SoldaZaServiceException failure)
        {
            // The service's own error code is reported as given.
            observer.OnApplyFailed(proposal, failure.Code.ToString());
            return JsonSerializer.Serialize(new { result = "failed", reason = failure.Code.ToString() }, Json);
        }
        catch (Exception failure) when (
            failure is System.IO.IOException
                 or TimeoutException
                 or InvalidOperationException)
        {
            // The service could not be reached. Nothing is retried: whether this
            // apply arrived cannot be told from the error.
            observer.OnApplyFailed(proposal, "service_unreachable");
            return JsonSerializer.Serialize(new { result = "failed", reason = "service_unreachable" }, Json);
        }
    }

    private async Task<AssistantReply> CallAsync(long generation, CancellationToken cancellationToken)
    {
        var current = SessionFor(generation);
        // The history is copied, so later additions during this turn do not alter the request
        // already built.
        var request = new AssistantChatRequest(_locale(), _history.ToArray());

        try
        {
            return await _api.ChatAsync(current, request, cancellationToken).ConfigureAwait(true);
        }
        catch (AssistantException failure)
            when (failure.Failure == AssistantFailure.SessionExpired
                && _refreshRejected is not null)
        {
            // Refresh once, and retry only when that produced a different token.
            await _refreshRejected(current).ConfigureAwait(true);
            cancellationToken.ThrowIfCancellationRequested();

            var refreshed = _session();
            // An unchanged token means the refresh achieved nothing; retrying would only repeat
            // the rejection.
            if (refreshed is null || refreshed.AccessToken == current.AccessToken)
            {
                throw;
            }

            // The refreshed session must still belong to the generation the turn started on, or
            // the turn is cancelled.
            return await _api.ChatAsync(SameTurn(refreshed, generation), request, cancellationToken)
                .ConfigureAwait(true);
        }
    }

    private AssistantSession SessionFor(long generation) =>
        SameTurn(_session() ?? throw new AssistantException(AssistantFailure.SignedOut, null), generation);

    private static AssistantSession SameTurn(AssistantSession current, long generation)
    {
        if (current.Generation != generation)
        {
            // A change of account ends the turn as a cancellation, which the tool loop answers
            // through AnswerPending.
            throw new System.OperationCanceledException("The account session changed during the turn.");
        }

        return current;
    }

    /// <summary>
    /// Close out the last assistant turn whose tool calls have no answers yet. The
    /// service only accepts an assistant tool_call message when answers for every
    /// call follow it.
    /// </summary>
    private void AnswerPending(string result)
    {
        // Only the latest assistant message with calls can be unanswered; earlier ones were
        // completed before the next request.
        var index = _history.FindLastIndex(message =>
            message is { Role: "assistant", ToolCalls.Count: > 0 });
        if (index < 0)
        {
            return;
        }

        // Results are matched by ToolCallId; non-tool messages add null to the set, which never
        // matches a call id.
        var answered = _history.Skip(index + 1)
            .Select(message => message.ToolCallId)
            .ToHashSet();

        foreach (var call in _history[index].ToolCalls!)
        {
            if (!answered.Contains(call.Id))
            {
                _history.Add(AssistantWireMessage.ToolResult(call.Id, result));
            }
        }
    }

    private void Trim()
    {
        // Drop from the front but keep the history starting on a user message,
        // so a tool result never outlives the call it answers.
        while (_history.Count > MaxHistoryMessages
               || _history.Sum(message => message.Content?.Length ?? 0) > MaxHistoryChars)
        {
            // The search starts at 1 because the message at 0 is the one being dropped; whole
            // exchanges up to the next user message go with it.
            var next = _history.FindIndex(1, message => message.Role == "user");
            // When no later user message exists, the history is left over the caps rather than
            // cutting into the current exchange.
            if (next <= 0)
            {
                break;
            }
            // Example: with 41 messages and the second user message at index 5, messages 0 to 4 go
            // and 36 remain.
            _history.RemoveRange(0, next);
        }
    }

    private static readonly JsonSerializerOptions Json = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };
}
