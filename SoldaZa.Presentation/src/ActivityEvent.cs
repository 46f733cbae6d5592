/*
 * Records which feature acted, what triggered it, the result, when it happened, and any extra
 * named values.
 */
namespace SoldaZa.Presentation;

public sealed record ActivityEvent(string Feature, string Trigger, string Result)
{
    public required DateTimeOffset At { get; init; }
    public IReadOnlyDictionary<string, object> Values { get; init; } =
        new Dictionary<string, object>();
}
