/*
 * Builds one localized "recovery pending" message: a headline followed by sentences that say why
 * restoration is still waiting. Pending resource-protection restores are described first, and
 * cleanup contexts are described only when no such restore is pending.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;
using System.Collections.Generic;
using System.Linq;

namespace SoldaZa.Presentation.Licensing;

public static class AccessRecoveryDisplay
{
    public static string Describe(BoostResourceProtectionState? resource, IEnumerable<OnlineContextKind> cleanup)
    {
        var suffixes = new List<string>();
        // A null resource counts as no actions. Only RestorePending actions are kept, grouped by
        // reason, so two RestartRequired actions give one sentence naming both targets, separated
        // by a comma.
        foreach (var group in (resource?.Actions ?? []).Where(a => a.Outcome is ResourceProtectionOutcome.RestorePending).GroupBy(a => a.Reason))
        {
            var targets = string.Join(", ", group.Select(a => Loc.Instance[LocKeys.ForResourceProtectionTarget(a.Target)]));
            // Journal and restart reasons have their own messages. Any other reason uses the
            // generic message with the reason's localized label added.
            suffixes.Add(group.Key switch
            {
                ResourceProtectionReason.JournalUnavailable => Loc.Instance.Format("Freemium.RecoveryPending.Journal", targets),
                ResourceProtectionReason.RestartRequired => Loc.Instance.Format("Freemium.RecoveryPending.Restart", targets),
                var reason => Loc.Instance.Format("Freemium.RecoveryPending.Target", targets, Loc.Instance[LocKeys.ForResourceProtectionReason(reason)]),
            });
        }
        if (suffixes.Count == 0)
        {
            // Duplicates are removed and contexts are sorted by enum order, so the same set of
            // contexts always gives the same text.
            foreach (var context in cleanup.Distinct().Order())
            {
                var key = context switch
                {
                    OnlineContextKind.System => "Freemium.RecoveryPending.System",
                    OnlineContextKind.Game => "Freemium.RecoveryPending.Game",
                    OnlineContextKind.Relay => "Freemium.RecoveryPending.Relay",
                    _ => null,
                };
                // Context kinds without a mapped key add nothing.
                if (key is not null)
                    suffixes.Add(Loc.Instance[key]);
            }
        }
        var headline = Loc.Instance["Freemium.RecoveryPending"];
        // When nothing was added, only the headline is returned.
        return suffixes.Count == 0 ? headline : $"{headline} {string.Join(" ", suffixes)}";
    }
}
