/*
 * Maps boost session state to the widget's status badge, either from a basic session with enable
 * and game flags or from the session engine. Each overload checks its conditions in a fixed
 * priority, and the first rule that matches wins.
 */
using SoldaZa.Presentation.Boost;

namespace SoldaZa.Presentation.Widget;

public static class BoostWidgetStatePolicy
{
    public static BoostWidgetState For(BasicBoostSession session, bool enabled, bool hasGame)
    {
        if (session.RecoveryPending) return BoostWidgetState.Error;
        if (!enabled) return BoostWidgetState.Off;
        if (!hasGame) return BoostWidgetState.Waiting;
        if (!session.HasAppliedGame) return session.IsApplying ? BoostWidgetState.Applying : BoostWidgetState.Unknown;
        return BoostWidgetState.Active;
    }

    public static BoostWidgetState For(BoostSessionEngine engine)
    {
        if (!engine.IsArmed)
            return BoostWidgetState.Off;
        if (!engine.HasActiveSession)
            return BoostWidgetState.Waiting;
        // Any failed action or latch gives Partial when some game actions were already applied,
        // and Error otherwise.
        if (engine.HasFailedGameActions || engine.IsEntitlementLatched || engine.IsCapacityLatched) return engine.HasAppliedGameActions ? BoostWidgetState.Partial : BoostWidgetState.Error;
        if (engine.HasInFlightGameActions)
            return BoostWidgetState.Applying;
        return engine.HasAppliedGameActions
            ? BoostWidgetState.Active
            : BoostWidgetState.Unknown;
    }
}
