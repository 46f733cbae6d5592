/*
 * Plain data for alerts: a log event naming rule, result and reason, and display content whose tag
 * and extra button labels default to empty.
 */
namespace SoldaZa.Presentation.LocalAlerts;

public sealed record LocalAlertLogEvent(string RuleId, string Result, string Reason);

public sealed record LocalAlertCard(
    LocalAlertKind Kind,
    string Title,
    string Body,
    string PrimaryLabel)
{
    public string Tag { get; init; } = string.Empty;
    public string RemindTomorrowLabel { get; init; } = string.Empty;
    public string DontAskLabel { get; init; } = string.Empty;
    public string CloseLabel { get; init; } = string.Empty;
    public string AppName { get; init; } = "SoldaZa";
}
