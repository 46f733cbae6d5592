/*
 * Turns an Ultra Boost state into UI text: a one-line summary, a recovery notice with a stable
 * key, and per-game and per-provider detail rows. All text is localized, and reason codes become
 * lookup keys by their numeric value. Notice and NoticeKeys share the same recovery key, and
 * Notice reuses the short form of Summary. Game counts and detail rows appear only when the
 * details flag is set, which the short overloads take from DevMode.IsDevBuild.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation;

public sealed record UltraBoostFailureReport(
    Feedback.FeedbackDiagnosticScope Scope,
    IReadOnlyList<Feedback.FeedbackDiagnosticCode> Codes);

public readonly record struct UltraBoostNotice(string Key, string Text)
{
    /// <summary>
    /// Notice returns this when no recovery is pending, and null while an error is shown or a busy
    /// phase runs.
    /// </summary>
    public static readonly UltraBoostNotice None = new(string.Empty, string.Empty);
}

/// <summary>Ultra Boost display policy, isolated from WinUI rendering and local I/O for tests.</summary>
public static class UltraBoostDisplay
{
    public static string Summary(UltraBoostState state, bool hasError)
        => Summary(state, hasError, DevMode.IsDevBuild);

    public static string Summary(UltraBoostState state, bool hasError, bool showDetails)
    {
        // Checks run in order: error, pending recovery, discovering or preparing, restoring, not
        // desired. Only a desired, settled state gets to the reason and the counts.
        if (hasError) return Localization.Loc.Instance["UltraBoost.Unavailable"];
        if (state.RecoveryPending)
        {
            return state.Reason == UltraBoostReason.UltraReasonNone
                ? Localization.Loc.Instance["UltraBoost.RecoveryPending"]
                : Localization.Loc.Instance["UltraBoost.RecoveryPending"] + " · " + Reason(state.Reason);
        }
        if (state.Phase is UltraBoostPhase.UltraBoostDiscovering or UltraBoostPhase.UltraBoostPreparing)
            return Localization.Loc.Instance["UltraBoost.Preparing"];
        if (state.Phase == UltraBoostPhase.UltraBoostRestoring)
            return Localization.Loc.Instance["UltraBoost.Restoring"];
        if (!state.Desired)
            return state.Reason == UltraBoostReason.UltraReasonNone ? string.Empty : Reason(state.Reason);
        var reason = state.Reason == UltraBoostReason.UltraReasonNone ? string.Empty : Reason(state.Reason);
        // Without details, a desired state shows just its reason, or an empty string when the
        // reason is None.
        if (!showDetails) return reason;

        // The template gets the counts of ready, skipped and non-retryable games in that order; 3,
        // 1 and 0 fill slots 0, 1 and 2.
        var summary = string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            Localization.Loc.Instance["UltraBoost.Summary"],
            state.Games.Count(g => g.Status == UltraGameStatus.UltraGameReady),
            state.Games.Count(g => g.Status == UltraGameStatus.UltraGameSkipped),
            state.Games.Count(g => g.Status == UltraGameStatus.UltraGameNonRetryable));
        return reason.Length > 0 ? summary + " · " + reason : summary;
    }

    /// <summary>True while Ultra Boost is desired and the state, a provider or a game is waiting for the GPU.</summary>
    public static bool IsWaitingForGpu(UltraBoostState state)
        => state.Desired && (state.Reason == UltraBoostReason.UltraReasonGpuBusy
            || state.Providers.Any(p => p.Reason == UltraBoostReason.UltraReasonGpuBusy)
            || state.Games.Any(g => g.Reason == UltraBoostReason.UltraReasonGpuBusy));

    /// <summary>
    /// The listed reasons are waits, skips or unsupported setups; every unlisted reason counts as a
    /// failure.
    /// </summary>
    public static bool IsFailure(UltraBoostReason reason) => reason is not (
        UltraBoostReason.UltraReasonNone
        or UltraBoostReason.UltraReasonNotApplicable
        or UltraBoostReason.UltraReasonSelfUpdateInProgress
        or UltraBoostReason.UltraReasonNoGamesDetected
        or UltraBoostReason.UltraReasonGpuBusy
        or UltraBoostReason.UltraReasonInvalidTarget
        or UltraBoostReason.UltraReasonProviderPending
        or UltraBoostReason.UltraReasonDisableSkipped
        or UltraBoostReason.UltraReasonRadeonSuperResolutionUnavailable
        or UltraBoostReason.UltraReasonVendorMismatch
        or UltraBoostReason.UltraReasonMethodNotCompiled
        or UltraBoostReason.UltraReasonGpuSelectionRequired);

    /// <summary>Persistent recovery notice; null while an error is shown or Ultra Boost is preparing, applying or restoring.</summary>
    public static UltraBoostNotice? Notice(UltraBoostState state, bool hasError)
    {
        if (hasError) return null;
        // showDetails is false, so the notice text is only the recovery message plus any reason,
        // never game counts.
        return state.Phase is UltraBoostPhase.UltraBoostDiscovering or UltraBoostPhase.UltraBoostPreparing or UltraBoostPhase.UltraBoostRestoring
            ? null
            : state.RecoveryPending ? new(RecoveryKey(state), Summary(state, false, false)) : UltraBoostNotice.None;
    }

    /// <summary>
    /// Unlike Notice, this ignores the phase and the error flag, so the key is returned whenever
    /// recovery is pending.
    /// </summary>
    public static IReadOnlySet<string> NoticeKeys(UltraBoostState state)
        => state.RecoveryPending
            ? new HashSet<string>(StringComparer.Ordinal) { RecoveryKey(state) }
            : new HashSet<string>(StringComparer.Ordinal);

    /// <summary>
    /// The same reason always gives the same key, and a different reason gives a different one;
    /// reason value 7 gives "recovery:7".
    /// </summary>
    private static string RecoveryKey(UltraBoostState state) => $"recovery:{(int)state.Reason}";

    public static IReadOnlyList<UltraBoostDetailRow> Details(UltraBoostState state)
        => Details(state, DevMode.IsDevBuild);

    public static IReadOnlyList<UltraBoostDetailRow> Details(UltraBoostState state, bool showDetails)
    {
        if (!showDetails) return Array.Empty<UltraBoostDetailRow>();
        // Games that are not installed are skipped. A ready game shows its original and applied
        // size, the ratio, the method and any output size; RatioBasisPoints 7500 prints as 75% and
        // 6667 as 66.7% under "0.#".
        var rows = state.Games.Where(g => g.Status != UltraGameStatus.UltraGameNotInstalled).Select(g =>
            new UltraBoostDetailRow(string.IsNullOrEmpty(g.Store) ? g.Title : $"{g.Title} ({g.Store})",
                g.Status == UltraGameStatus.UltraGameReady
                    ? $"{g.OriginalWidth}×{g.OriginalHeight} → {g.AppliedWidth}×{g.AppliedHeight} · {g.RatioBasisPoints / 100.0:0.#}% · {Method(g.Method)}{Output(g)} · {Localization.Loc.Instance["UltraBoost.Prepared"]}"
                    : g.Status == UltraGameStatus.UltraGameRestored
                        ? Localization.Loc.Instance["UltraBoost.Restored"]
                        : Reason(g.Reason))).ToList();
        // Provider rows come after the games. A pending recovery outranks prepared, and a provider
        // with neither flag and no reason is shown as restored.
        rows.AddRange(state.Providers.Select(p => new UltraBoostDetailRow(p.Provider,
            p.RecoveryPending ? Localization.Loc.Instance["UltraBoost.RecoveryPending"] : p.Prepared ? Localization.Loc.Instance["UltraBoost.Prepared"] : p.Reason == UltraBoostReason.UltraReasonNone ? Localization.Loc.Instance["UltraBoost.Restored"] : Reason(p.Reason))));
        if (state.Reason != UltraBoostReason.UltraReasonNone) rows.Add(new("Ultra Boost", Reason(state.Reason)));
        return rows;
    }

    /// <summary>
    /// The key comes from the enum's number, so reason 3 looks up UltraBoost.Reason.3.
    /// </summary>
    private static string Reason(UltraBoostReason reason) => Localization.Loc.Instance[$"UltraBoost.Reason.{(int)reason}"];
    private static string Method(UltraBoostMethod method) => method switch
    {
        UltraBoostMethod.UltraMethodNvidiaNis => "NVIDIA NIS",
        UltraBoostMethod.UltraMethodAmdRsr => "AMD RSR",
        UltraBoostMethod.UltraMethodInGame => Localization.Loc.Instance["UltraBoost.InGame"],
        _ => "",
    };

    /// <summary>
    /// The output part is left out when either output dimension is zero.
    /// </summary>
    private static string Output(UltraGameResult game)
        => game.OutputWidth == 0 || game.OutputHeight == 0
            ? ""
            : " · " + string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                Localization.Loc.Instance["UltraBoost.Output"],
                game.OutputWidth,
                game.OutputHeight);
}
