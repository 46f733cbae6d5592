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
