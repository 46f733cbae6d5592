using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using SoldaZa.Presentation.Accounts;

namespace SoldaZa.Presentation.Assistant;

/// <summary>The service's reply. <c>content</c> may be null on tool-call turns.</summary>
public sealed record AssistantReply(
    [property: JsonPropertyName("type")] [property: JsonRequired] string Type,
    [property: JsonPropertyName("content")] string? Content,
    [property: JsonPropertyName("tool_calls")] [property: JsonRequired] IReadOnlyList<AssistantWireToolCall> ToolCalls,
    [property: JsonPropertyName("tool_rounds_remaining")] int ToolRoundsRemaining,
    [property: JsonPropertyName("limit_reached")] bool LimitReached,
    [property: JsonPropertyName("usage")] AssistantUsage? Usage)
{
    /// <summary>
    /// A reply typed "tool_calls" with an empty list counts as a final answer, so the loop in
    /// SendAsync ends on it instead of running a round with nothing to do.
    /// </summary>
    public bool HasToolCalls => Type == "tool_calls" && ToolCalls.Count > 0;
}

/// <summary>Which account the requests are made under. <paramref name="Generation"/>
/// is the <see cref="AccountSessionCoordinator.OperationGeneration"/> the session was
/// read at; the conversation stops acting on it the moment that changes.</summary>
public sealed record AssistantSession(
    string AccessToken,
    long Generation,
    Uri ApiOrigin)
{
    /// The installed build's session, or null when anything is missing. The origin is
    /// the signed-in account's own.
    internal static AssistantSession? FromAccount(AccountSessionCoordinator? account)
    {
        // The session is used only when the profile's desktop session and device match the
        // session's own, so a profile and a session that have drifted apart yield null instead of
        // a mixed pairing.
        if (account is
            {
                Session: { AccessToken: var token } session,
                Profile: { DesktopSessionId: var profileSession, DeviceId: var deviceId },
                ApiOrigin: { } origin,
            } && profileSession == session.DesktopSessionId && deviceId == session.DeviceId)
        {
            // Generation is captured here; SameTurn later compares it with each fresh read and
            // ends the turn once the account's generation has moved.
            return new AssistantSession(token, account.OperationGeneration, origin);
        }

        return null;
    }

    /// Keeps the access token out of any text the session is printed into.
    public override string ToString() => "AssistantSession";
}

/// <summary>Carries the coded reply so the panel can state which reason it got.</summary>
public sealed class AssistantException(AssistantFailure failure, string? code)
    : Exception($"Assistant: {failure}")
{
    /// <summary>
    /// Failure drives the outcome the conversation returns; Code stays alongside it for the panel
    /// to show.
    /// </summary>
    public AssistantFailure Failure { get; } = failure;
    public string? Code { get; } = code;
}

/// <summary>What a completed turn reports beyond its text.</summary>
/// <param name="ToolRounds">How many tool rounds ran during the turn.</param>
public sealed record AssistantTurnOutcome(
    AssistantFailure? Failure,
    bool LimitReached,
    int ToolRounds,
    AssistantUsage? Usage);
