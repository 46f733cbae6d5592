using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SoldaZa.Presentation.Monitoring;

public static class AiChatDefaults
{
    /// <summary>
    /// Used when the host supplies no model of its own.
    /// </summary>
    public const string Model = "openrouter/auto";
}

public static class AiChatRoles
{
    /// <summary>
    /// These strings go out on the wire as chat role names and must match exactly.
    /// </summary>
    public const string System = "system";
    public const string User = "user";
    public const string Assistant = "assistant";
}

public enum AiChatRowKind
{
    User,
    Assistant,
    Error
}

/// <summary>
/// Runtime configuration owned by the AI Help presentation state. It is deliberately
/// not a general app configuration object (SPEC.md AI-R24).
/// </summary>
public interface IAiChatHost
{
    /// <summary>
    /// The key is read from the host on each use rather than kept by the client.
    /// </summary>
    string ApiKey { get; }
    string Model { get; }
}

public interface IAiChatClient
{
    /// <summary>
    /// Streamed text arrives through onContentDelta, which can be awaited; the returned reply comes
    /// after the stream ends.
    /// </summary>
    Task<AiChatReply> CompleteAsync(AiChatRequest request, string apiKey,
        Func<string, CancellationToken, ValueTask> onContentDelta, CancellationToken cancellationToken);
}
