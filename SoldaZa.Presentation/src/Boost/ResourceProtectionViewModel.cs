/*
 * Keeps the last resource-protection state read from the service, plus any local command failure,
 * and turns them into localized texts and per-target rows for binding. Capture, CommandFailed and
 * ResetCapability change that state and then call RefreshLanguage. RefreshLanguage rebuilds Rows
 * and announces that every property changed. A recorded failure overrides the phase and notice
 * texts until a captured state differs in revision, phase or update time, or is null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;

namespace SoldaZa.Presentation.Boost;

/// <summary>Observable representation of the service resource-protection state.</summary>
public sealed class ResourceProtectionViewModel : ObservableObject
{
    /// <summary>
    /// Stores the clone made in Capture, not the caller's instance.
    /// </summary>
    private BoostResourceProtectionState? _state;
    /// <summary>
    /// Separates "never read" (unknown) from "read as null" (unsupported).
    /// </summary>
    private bool _read;
    private (bool Restoring, ResourceProtectionReason Reason, ErrorCode Code)? _failure;

    public IReadOnlyList<ResourceProtectionRow> Rows { get; private set; } = CreateRows(null);
    /// <summary>
    /// Null before the first Capture, then true only when the captured state is non-null.
    /// </summary>
    public bool? IsSupported => _read ? _state is not null : null;
    public BoostResourceProtectionState? State => _state;
    /// <summary>
    /// A pending command failure hides an Active phase.
    /// </summary>
    public bool IsApplied => _failure is null && _state?.Phase is ResourceProtectionPhase.Active;

    public string PhaseText
    {
        get
        {
            // A command failure takes precedence over anything the service reported.
            if (_failure is { } failure)
            {
                return Localization.Loc.Instance[
                    Localization.LocKeys.ForResourceProtectionPhase(
                        failure.Restoring
                            ? ResourceProtectionPhase.Failed
                            : ResourceProtectionPhase.Failed)];
            }
            if (!_read)
            {
                return Localization.Loc.Instance["ResourceProtection.Unknown"];
            }
            if (_state is null)
            {
                return Localization.Loc.Instance["ResourceProtection.Unsupported"];
            }
            return Localization.Loc.Instance[
                Localization.LocKeys.ForResourceProtectionPhase(_state.Phase)];
        }
    }

    public string LastOperationText
    {
        get
        {
            // Shows unknown when there is no state or its timestamp is zero or negative.
            if (_state is not { UpdatedUnixMs: > 0 } state)
            {
                return Localization.Loc.Instance["ResourceProtection.LastUnknown"];
            }
            // FromUnixTimeMilliseconds throws ArgumentOutOfRangeException for values outside
            // DateTimeOffset's range, and that case is shown as unknown.
            try
            {
                return Localization.Loc.Instance.Format(
                    "ResourceProtection.LastOperation",
                    DateTimeOffset
                        .FromUnixTimeMilliseconds(state.UpdatedUnixMs)
                        .ToLocalTime()
                        .ToString("g", Localization.Loc.Instance.Culture));
            }
            catch (ArgumentOutOfRangeException)
            {
                return Localization.Loc.Instance["ResourceProtection.LastUnknown"];
            }
        }
    }

    public string NoticeText
    {
        get
        {
            // Priority is failure, then recovery pending, then the other-owner notice; otherwise
            // the text is empty.
            if (_failure is { } failure)
            {
                return Describe(failure.Reason, failure.Code);
            }
            if (_state?.RecoveryPending == true)
            {
                return Localization.Loc.Instance["ResourceProtection.RecoveryPending"];
            }
            // The other-owner notice shows only while another client holds protection in Active,
            // Restoring or RestorePending.
            return _state is not null && !_state.OwnedByClient &&
                _state.Phase is ResourceProtectionPhase.Active
                    or ResourceProtectionPhase.Restoring
                    or ResourceProtectionPhase.RestorePending
                ? Localization.Loc.Instance["ResourceProtection.OtherOwner"]
                : string.Empty;
        }
    }

    public void ResetCapability()
    {
        // Returns to the unread state, so IsSupported becomes null and the phase shows unknown.
        _read = false;
        _state = null;
        _failure = null;
        RefreshLanguage();
    }

    public void Capture(BoostResourceProtectionState? state)
    {
        // After a read, a state equal to the stored one triggers no refresh.
        if (_read && Equals(_state, state))
        {
            return;
        }
        // The failure survives only if the new state keeps the same revision, phase and update
        // time, so a resent snapshot does not erase a local command error.
        if (state is null || _state is null ||
            state.Revision != _state.Revision ||
            state.Phase != _state.Phase ||
            state.UpdatedUnixMs != _state.UpdatedUnixMs)
        {
            _failure = null;
        }
        _read = true;
        _state = state?.Clone();
        RefreshLanguage();
    }

    public void CommandFailed(Exception error, bool restoring)
    {
        // Only service exceptions carry an error code; anything else maps to Unspecified.
        var code = error is SoldaZaServiceException service ? service.Code : ErrorCode.Unspecified;
        // Cancellation and timeouts become Timeout, an Unsupported code becomes Unsupported, and
        // permission or authentication codes become AccessDenied.
        var reason = error switch
        {
            OperationCanceledException or TimeoutException => ResourceProtectionReason.Timeout,
            SoldaZaServiceException { Code: ErrorCode.Unsupported } =>
                ResourceProtectionReason.Unsupported,
            SoldaZaServiceException { Code: ErrorCode.PermissionDenied or ErrorCode.Unauthenticated } =>
                ResourceProtectionReason.AccessDenied,
            _ => ResourceProtectionReason.Unspecified
        };
        _failure = (restoring, reason, code);
        RefreshLanguage();
    }

    public void RefreshLanguage()
    {
        Rows = CreateRows(_state);
        // An empty property name signals that all properties changed, so bindings re-read every
        // localized text.
        OnPropertyChanged(string.Empty);
    }

    /// <summary>
    /// Builds one row per target in display order, even when the state is null or has no action for
    /// that target; the outcome then reads Unspecified.
    /// </summary>
    private static ResourceProtectionRow[] CreateRows(BoostResourceProtectionState? state) =>
        BoostViewModel.ResourceProtectionTargetDisplayOrder
            .Select(target =>
            {
                var result = state?.Actions.FirstOrDefault(a => a.Target == target);
                var outcome = result?.Outcome ?? ResourceProtectionOutcome.Unspecified;
                var text = Localization.Loc.Instance[Localization.LocKeys.ForResourceProtectionOutcome(outcome)];
                // A meaningful reason takes precedence; the raw error-code name is appended only
                // when the reason is None or Unspecified.
                if (result is { Reason: not ResourceProtectionReason.Unspecified and
                    not ResourceProtectionReason.None })
                {
                    text += " · " + Describe(result.Reason, result.ErrorCode);
                }
                else if (result is { ErrorCode: not ErrorCode.Unspecified })
                {
                    text += " · " + result.ErrorCode.ToString();
                }
                return new ResourceProtectionRow(
                    target,
                    Localization.Loc.Instance[Localization.LocKeys.ForResourceProtectionTarget(target)],
                    text);
            })
            .ToArray();

    /// <summary>
    /// Appends the code in parentheses only when it is not Unspecified.
    /// </summary>
    private static string Describe(ResourceProtectionReason reason, ErrorCode code) =>
        Localization.Loc.Instance[Localization.LocKeys.ForResourceProtectionReason(reason)] +
            (code == ErrorCode.Unspecified ? string.Empty : $" ({code})");
}

/// <summary>One localized row in the resource-protection manifest.</summary>
public sealed record ResourceProtectionRow(ResourceProtectionTarget Target, string Name, string ResultText);
