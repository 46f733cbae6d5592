/*
 * Checks an assistant's tool call, a tool name plus JSON argument text, against a fixed catalog
 * and turns it into either a typed request or a short error code. Parse rejects unknown names and
 * oversized text, parses the JSON, then runs per-tool helpers joined by null-coalescing, where
 * each helper returns null to let the chain continue or a failed parse to stop it. Tool names are
 * split into read-only and mutating sets, and a request reports IsMutating from that split. A
 * proposal pairs a request with display text and an optional apply delegate that yields a result
 * summary and an optional undo.
 */
namespace SoldaZa.Presentation.Assistant;

using System.Linq;
using System.Text.Json;
using SoldaZa.Contracts.V1;

public static partial class AssistantToolCatalog
{
    public const string GetStatus = "get_status";
    public const string GetRecentActivity = "get_recent_activity";
    public const string GetAppRules = "get_app_rules";
    public const string ListTopMemoryProcesses = "list_top_memory_processes";
    public const string ReduceGpuOverclock = "reduce_gpu_overclock";
    public const string SetAppPriority = "set_app_priority";
    public const string RemoveAppRule = "remove_app_rule";
    public const string CloseProcesses = "close_processes";
    public const string DisableGpuOverclock = "disable_gpu_overclock";
    /// <summary>
    /// Checked on raw length before any JSON parsing, so oversized input is rejected without being
    /// parsed.
    /// </summary>
    public const int MaxArgumentChars = 2_000;
    /// <summary>
    /// Caps the raw length of the processes array, counted before duplicate pids are dropped.
    /// </summary>
    public const int MaxCloseCount = 10;

    /// <summary>
    /// Ordinal comparison makes tool names match case-sensitively, so "Get_Status" is unknown.
    /// </summary>
    public static IReadOnlySet<string> ReadOnly { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        GetStatus, GetRecentActivity, GetAppRules, ListTopMemoryProcesses, ReduceGpuOverclock,
    };

    public static IReadOnlySet<string> Mutating { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        SetAppPriority, RemoveAppRule, CloseProcesses, DisableGpuOverclock,
    };

    public static bool IsKnown(string name) => ReadOnly.Contains(name) || Mutating.Contains(name);
    public static AssistantToolParse Parse(string name, string arguments)
    {
        if (!IsKnown(name)) return AssistantToolParse.Fail("unknown_tool");
        if (arguments.Length > MaxArgumentChars)
            return AssistantToolParse.Fail("arguments_too_long");
        try
        {
            // Blank or whitespace text is read as an empty object, so tools whose arguments are
            // all optional accept no arguments at all. Nesting deeper than four levels throws a
            // JsonException and ends as arguments_not_json.
            using var document = JsonDocument.Parse(string.IsNullOrWhiteSpace(arguments) ? "{}" : arguments,
                new JsonDocumentOptions { MaxDepth = 4 });
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
                return AssistantToolParse.Fail("arguments_not_object");
            // The first non-null helper result wins. For get_recent_activity, {"limit":40} passes
            // OnlyKeys but Int returns invalid_limit, while {} yields a request with Limit 15.
            return name switch
            {
                GetStatus or DisableGpuOverclock => OnlyKeys(root) ?? AssistantToolParse.Ok(new(name)),
                GetRecentActivity => OnlyKeys(root, "limit")
                    ?? Int(root, "limit", 1, 30, 15, out var limit) ?? AssistantToolParse.Ok(new(name) { Limit = limit }),
                ListTopMemoryProcesses => OnlyKeys(root, "limit")
                    ?? Int(root, "limit", 1, 15, 8, out var limit) ?? AssistantToolParse.Ok(new(name) { Limit = limit }),
                ReduceGpuOverclock => OnlyKeys(root, "percent")
                    ?? Int(root, "percent", 5, 50, 20, out var percent) ?? AssistantToolParse.Ok(new(name) { Percent = percent }),
                GetAppRules => OnlyKeys(root, "app")
                    ?? App(root, false, out var app) ?? AssistantToolParse.Ok(new(name) { App = app }),
                SetAppPriority => OnlyKeys(root, "app", "priority")
                    ?? App(root, true, out var app) ?? Priority(root, out var priority)
                    ?? AssistantToolParse.Ok(new(name) { App = app, Priority = priority }),
                RemoveAppRule => OnlyKeys(root, "app", "part")
                    ?? App(root, true, out var app) ?? Part(root, out var part)
                    ?? AssistantToolParse.Ok(new(name) { App = app, Part = part }),
                CloseProcesses => OnlyKeys(root, "processes")
                    ?? Processes(root, out var processes) ?? AssistantToolParse.Ok(new(name) { Processes = processes }),
                _ => AssistantToolParse.Fail("unknown_tool")
            };
        }
        catch (JsonException) { return AssistantToolParse.Fail("arguments_not_json"); }
    }
    /// <summary>
    /// Returns null for null, blank, over-128-character or pattern-failing input. Otherwise it
    /// lowercases before the suffix check, so " Game.EXE " becomes "game.exe" and "Chrome" becomes
    /// "chrome.exe".
    /// </summary>
    public static string? NormalizeAppName(string? value)
    {
        var trimmed = value?.Trim();
        if (string.IsNullOrEmpty(trimmed) || trimmed.Length > 128 ||
            !AppNamePattern().IsMatch(trimmed)) return null;
        var normalized = trimmed.ToLowerInvariant();
        return normalized.EndsWith(".exe", StringComparison.Ordinal) ? normalized : normalized + ".exe";
    }
    /// <summary>
    /// The first letter is capitalized only when the name has no uppercase letters at all.
    /// "chrome.exe" gives "Chrome", "OBS64.exe" stays "OBS64", and ".exe" gives an empty string.
    /// </summary>
    public static string DisplayName(string app)
    {
        var name = app.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
            ? app[..^4] : app;
        return name.Length > 0 && name.All(c => !char.IsUpper(c))
            ? char.ToUpperInvariant(name[0]) + name[1..] : name;
    }
    /// <summary>
    /// Uses the same strings that Priority accepts. Unspecified and any other value map to
    /// "unchanged".
    /// </summary>
    public static string WireName(PriorityClass priority) => priority switch
    {
        PriorityClass.Idle => "idle", PriorityClass.BelowNormal => "below_normal",
        PriorityClass.Normal => "normal", PriorityClass.AboveNormal => "above_normal",
        PriorityClass.High => "high", _ => "unchanged",
    };
    /// <summary>
    /// Returns null when every property name is in allowed; with no allowed keys, any property
    /// fails. Keys do not have to be present, only permitted.
    /// </summary>
    private static AssistantToolParse? OnlyKeys(JsonElement root, params string[] allowed)
    {
        foreach (var property in root.EnumerateObject())
            if (Array.IndexOf(allowed, property.Name) < 0) return AssistantToolParse.Fail("unexpected_argument");
        return null;
    }
    /// <summary>
    /// An absent or null key keeps the fallback. Fractional numbers fail TryGetInt32, and the error
    /// code is built from the key, for example invalid_percent. On failure, value may hold the
    /// rejected number, but the caller never reaches Ok.
    /// </summary>
    private static AssistantToolParse? Int(
        JsonElement root, string key, int min, int max, int fallback, out int value)
    {
        value = fallback;
        if (!root.TryGetProperty(key, out var element) || element.ValueKind == JsonValueKind.Null) return null;
        if (element.ValueKind != JsonValueKind.Number || !element.TryGetInt32(out value) ||
            value < min || value > max) return AssistantToolParse.Fail($"invalid_{key}");
        return null;
    }
    /// <summary>
    /// When required is false, an absent or null app leaves App null. A non-string value or a name
    /// NormalizeAppName rejects fails as invalid_app.
    /// </summary>
    private static AssistantToolParse? App(JsonElement root, bool required, out string? app)
    {
        app = null;
        if (!root.TryGetProperty("app", out var value) || value.ValueKind == JsonValueKind.Null)
            return required ? AssistantToolParse.Fail("missing_app") : null;
        app = value.ValueKind == JsonValueKind.String ? NormalizeAppName(value.GetString()) : null;
        return app is null ? AssistantToolParse.Fail("invalid_app") : null;
    }
    /// <summary>
    /// Priority is always required. A missing key, a non-string value or an unlisted string leaves
    /// the Unspecified sentinel, which is reported as invalid_priority.
    /// </summary>
    private static AssistantToolParse? Priority(JsonElement root, out PriorityClass priority)
    {
        priority = PriorityClass.Unspecified;
        var raw = root.TryGetProperty("priority", out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString() : null;
        priority = raw switch
        {
            "idle" => PriorityClass.Idle, "below_normal" => PriorityClass.BelowNormal,
            "normal" => PriorityClass.Normal, "above_normal" => PriorityClass.AboveNormal,
            "high" => PriorityClass.High, _ => PriorityClass.Unspecified,
        };
        return priority == PriorityClass.Unspecified ? AssistantToolParse.Fail("invalid_priority") : null;
    }
    /// <summary>
    /// An absent or null part defaults to All. An unrecognized string becomes the sentinel -1,
    /// which the sign check turns into invalid_part.
    /// </summary>
    private static AssistantToolParse? Part(JsonElement root, out AssistantRulePart part)
    {
        part = AssistantRulePart.All;
        if (!root.TryGetProperty("part", out var value) || value.ValueKind == JsonValueKind.Null) return null;
        var raw = value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        part = raw switch { "all" => AssistantRulePart.All, "priority" => AssistantRulePart.Priority,
            "cpu_cores" => AssistantRulePart.CpuCores, _ => (AssistantRulePart)(-1) };
        return (int)part < 0 ? AssistantToolParse.Fail("invalid_part") : null;
    }
    private static AssistantToolParse? Processes(
        JsonElement root, out IReadOnlyList<AssistantProcessTarget> processes)
    {
        processes = [];
        if (!root.TryGetProperty("processes", out var input) || input.ValueKind != JsonValueKind.Array)
            return AssistantToolParse.Fail("missing_processes");
        var count = input.GetArrayLength();
        if (count is < 1 or > MaxCloseCount) return AssistantToolParse.Fail("invalid_process_count");
        var targets = new List<AssistantProcessTarget>(count);
        foreach (var element in input.EnumerateArray())
        {
            // One bad element fails the whole call. Each element must be an object holding only
            // pid and name, with pid a nonzero unsigned 32-bit number and name a valid app name.
            if (element.ValueKind != JsonValueKind.Object || OnlyKeys(element, "pid", "name") is not null ||
                !element.TryGetProperty("pid", out var pidValue) ||
                pidValue.ValueKind != JsonValueKind.Number || !pidValue.TryGetUInt32(out var id) ||
                id == 0 || !element.TryGetProperty("name", out var nameValue) ||
                nameValue.ValueKind != JsonValueKind.String ||
                NormalizeAppName(nameValue.GetString()) is not { } name)
                return AssistantToolParse.Fail("invalid_process");
            // A repeated pid keeps its first entry. [{"pid":42,"name":"a"},{"pid":42,"name":"b"}]
            // gives a single target named "a.exe".
            if (targets.All(existing => existing.Pid != id))
                targets.Add(new AssistantProcessTarget(id, name));
        }
        processes = targets;
        return null;
    }
    /// <summary>
    /// Matches one or more characters with no backslash, slash, colon, asterisk, question mark,
    /// double quote, angle bracket, pipe or control character.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^[^\\/:*?""<>|\p{Cc}]+$")]
    private static partial System.Text.RegularExpressions.Regex AppNamePattern();
}
public sealed record AssistantProcessTarget(uint Pid, string Name);

public sealed record AssistantToolRequest(string Name)
{
    public bool IsMutating => AssistantToolCatalog.Mutating.Contains(Name);
    /// <summary>
    /// Tools that do not set Limit, Percent or Part leave them at their type defaults.
    /// </summary>
    public int Limit { get; init; }
    public int Percent { get; init; }
    public string? App { get; init; }
    public PriorityClass Priority { get; init; }
    public AssistantRulePart Part { get; init; }
    public IReadOnlyList<AssistantProcessTarget> Processes { get; init; } = [];
}

/// <summary>
/// The factories set exactly one of Request and Error.
/// </summary>
public sealed record AssistantToolParse(AssistantToolRequest? Request, string? Error)
{
    public static AssistantToolParse Ok(AssistantToolRequest request) => new(request, null);
    public static AssistantToolParse Fail(string error) => new(null, error);
}

public sealed class AssistantProposal
{
    public required AssistantToolRequest Request { get; init; }
    public string Title { get; init; } = string.Empty;
    public IReadOnlyList<string> Details { get; init; } = [];
    public bool IsIrreversible { get; init; }
    public string? ImmediateResultJson { get; init; }
    /// <summary>
    /// When null, the proposal carries nothing to run.
    /// </summary>
    internal Func<CancellationToken, Task<AssistantActionResult>>? Apply { get; init; }
}

public sealed record AssistantActionResult(
    string ResultJson, string Summary, AssistantUndo? Undo);
