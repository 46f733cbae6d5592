namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Window is 0; Unreadable marks a foreground that could not be read, which differs from no window
/// at all.
/// </summary>
public enum ForegroundKind { Window, Shell, NoWindow, Unreadable }

/// <summary>Foreground identity used exclusively to bind hidden game work.</summary>
public interface IForegroundWindowProbe
{
    ForegroundWindowSnapshot Read();
}
