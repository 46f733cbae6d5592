namespace SoldaZa.Presentation.Monitoring;

public enum SideAppCategory
{
    /// <summary>
    /// Unknown is 0, the category of a side app that was never classified.
    /// </summary>
    Unknown,
    VoiceChat,
    Capture,
    AudioProcessing,
    PeripheralSuite,
    Launcher,
    Overlay,
    Browser,
    /// <summary>This product: explicitly selectable.</summary>
    SelfProduct,
    /// <summary>The game itself, when a boost plan names it as a target.</summary>
    Game
}
