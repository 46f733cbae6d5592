namespace SoldaZa.Presentation.GameTelemetry;

/// <summary>Collection states the telemetry status line names; each is a localization key suffix.</summary>
public enum GameTelemetryCollectionStatus
{
    Starting,
    Off,
    Unavailable,
    Pending,
    Collecting,
    Ready
}
