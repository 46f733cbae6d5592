/*
 * Enumerations for an interrupt quarantine: whether it is pending, declined or in place, why it
 * was declined, and whether its core was measured or taken by default.
 */
namespace SoldaZa.Presentation.Boost;

/// <summary>A completed interrupt-loss measurement and its decision.</summary>
public enum InterruptQuarantineStatus
{
    Pending,
    Declined,
    Quarantined
}

public enum InterruptQuarantineDecline
{
    None,
    Unmeasured,
    NotHot,
    TooFewCores,
    FrequencyFavored
}

public enum InterruptQuarantineOrigin
{
    Measured,
    DefaultCore0,
    UnmeasuredDefaultCore0
}
