/*
 * A log row of display strings that can also carry the structured event behind it.
 */
namespace SoldaZa.Presentation;

public sealed record ActionLogEntry
    (string Time, string ProcessName, string Action, string Detail)
{
    public ActivityEvent? Event { get; init; }
}
