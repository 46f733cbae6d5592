namespace SoldaZa.Presentation.Network;

/// <summary>
/// One connection event, ready for the log panel: the time it happened and a
/// one-line message. Both are display strings rather than raw values so the
/// view has nothing to format.
/// </summary>
public sealed record NetAccelEventRow(string Time, string Message);
