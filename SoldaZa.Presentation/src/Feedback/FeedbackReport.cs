/*
 * Builds feedback reports of two kinds and turns them into snake_case request bodies: manual ones
 * carry a category and trimmed message, automatic ones an event code, component and optional
 * diagnostic code. The Manual and Automatic factories fill their own fields, leave the rest null
 * and call Validate before returning. WireBody then picks the body shape from IsAutomatic.
 */
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace SoldaZa.Presentation.Feedback;

public sealed partial record FeedbackReport(
    Guid ClientEventId,
    DateTimeOffset OccurredAt,
    FeedbackSystemInfo SystemInfo,
    FeedbackCategory? Category,
    string? Message,
    FeedbackEventCode? EventCode,
    FeedbackComponent? Component,
    FeedbackDiagnosticCode? DiagnosticCode = null)
{
    [JsonIgnore]
    public string Type => IsAutomatic ? "automatic" : "manual";

    /// <summary>
    /// Only the two warning event codes give "warning"; any other code, or no code at all, gives
    /// "error".
    /// </summary>
    [JsonIgnore]
    public string Severity => EventCode is FeedbackEventCode.NativeWarning or FeedbackEventCode.IpcWarning
        ? "warning" : "error";

    public static FeedbackReport Manual(
        FeedbackCategory category,
        string message,
        FeedbackSystemInfo system,
        DateTimeOffset at)
    {
        // A null message stays null, because Trim is only reached for a non-null value.
        var report = new FeedbackReport(
            Guid.NewGuid(),
            at,
            system,
            category,
            message?.Trim(),
            null,
            null);
        report.Validate();
        return report;
    }

    public static FeedbackReport Automatic(
        FeedbackEventCode code,
        FeedbackComponent component,
        FeedbackSystemInfo system,
        DateTimeOffset at,
        FeedbackDiagnosticCode? diagnosticCode = null)
    {
        var report = new FeedbackReport(
            Guid.NewGuid(),
            at,
            system,
            null,
            null,
            code,
            component,
            diagnosticCode);
        report.Validate();
        return report;
    }

    internal object WireBody()
    {
        // Manual bodies use an anonymous type whose member names already are the wire keys;
        // OccurredAt is sent as UTC in both shapes.
        if (!IsAutomatic)
            return new
            {
                client_event_id = ClientEventId,
                occurred_at = OccurredAt.UtcDateTime,
                system_info = SystemInfo,
                category = Wire(Category!.Value.ToString()),
                message = Message
            };

        return new AutomaticBody(
            ClientEventId,
            OccurredAt.UtcDateTime,
            SystemInfo,
            Wire(EventCode!.Value.ToString()),
            Severity,
            Wire(Component!.Value.ToString()),
            DiagnosticCode is { } diagnostic ? FeedbackDiagnosticCodes.Wire(diagnostic) : null);
    }

    /// <summary>
    /// Inserts an underscore before each capital that follows a lowercase letter, then lowercases
    /// the result: IpcWarning becomes Ipc_Warning, then ipc_warning.
    /// </summary>
    internal static string Wire(string value) => Regex
        .Replace(value, "(?<=[a-z])([A-Z])", "_$1")
        .ToLowerInvariant();

    /// <summary>
    /// Replaces the record's generated ToString, so the message and system info do not show up in
    /// string output.
    /// </summary>
    public override string ToString() => "FeedbackReport";

    /// <summary>
    /// A null diagnostic code is left out of the JSON instead of being written as null.
    /// </summary>
    private sealed record AutomaticBody(
        [property: JsonPropertyName("client_event_id")] Guid ClientEventId,
        [property: JsonPropertyName("occurred_at")] DateTime OccurredAt,
        [property: JsonPropertyName("system_info")] FeedbackSystemInfo SystemInfo,
        [property: JsonPropertyName("event_code")] string EventCode,
        [property: JsonPropertyName("severity")] string Severity,
        [property: JsonPropertyName("component")] string Component,
        [property: JsonPropertyName("diagnostic_code"),
            JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? DiagnosticCode);
}
