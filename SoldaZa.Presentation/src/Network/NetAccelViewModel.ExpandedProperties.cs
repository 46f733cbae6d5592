/*
 * Hand-written observable properties for the network acceleration view model, each stored through
 * the C# `field` keyword instead of a declared backing field. Every setter returns early when the
 * new value equals the stored one, so a repeated assignment raises no events. Otherwise it raises
 * PropertyChanging, stores the value, calls the matching On...Changed method where one exists, and
 * then raises PropertyChanged. A few setters also announce derived properties such as
 * IsConnectionBusy and CanToggleEnabled, and re-query command availability, so bindings and
 * buttons refresh from a single assignment.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using Google.Protobuf;

namespace SoldaZa.Presentation.Network;

public sealed partial class NetAccelViewModel : ObservableObject
{
    /// <summary>
    /// The setter announces six other property names besides its own, so bindings to those names
    /// re-read them whenever the authorization state moves. All seven PropertyChanging events fire
    /// before the store and all seven PropertyChanged events fire after it, in the same order.
    /// </summary>
    public NetAccelAuthorizationState AuthorizationState
    {
        get => field;
        set
        {
            // Enum values compare by number, so assigning the current state raises nothing and
            // leaves both commands untouched.
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(AuthorizationState));
            OnPropertyChanging(nameof(IsAuthorizationPending));
            OnPropertyChanging(nameof(HasAuthorizationStatus));
            OnPropertyChanging(nameof(HasAuthorizationError));
            OnPropertyChanging(nameof(AuthorizationStatusText));
            OnPropertyChanging(nameof(CanToggleEnabled));
            OnPropertyChanging(nameof(IsConnectionBusy));
            field = value;
            // The hook runs after the field already holds the new state but before any
            // PropertyChanged event, so code inside it reads the new value while listeners still
            // show the old one.
            OnAuthorizationStateChanged(value);
            OnPropertyChanged(nameof(AuthorizationState));
            OnPropertyChanged(nameof(IsAuthorizationPending));
            OnPropertyChanged(nameof(HasAuthorizationStatus));
            OnPropertyChanged(nameof(HasAuthorizationError));
            OnPropertyChanged(nameof(AuthorizationStatusText));
            OnPropertyChanged(nameof(CanToggleEnabled));
            OnPropertyChanged(nameof(IsConnectionBusy));
            // Both commands re-query CanExecute only after every PropertyChanged event has gone
            // out, so a CanExecute that reads the derived properties sees them in their settled
            // state.
            CancelAuthorizationCommand.NotifyCanExecuteChanged();
            SetEnabledCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// Besides AuthorizationState, this is the only setter in the file that announces
    /// IsConnectionBusy, so changes to either value refresh that binding.
    /// </summary>
    public bool IsChangingEnabled
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(IsChangingEnabled));
            OnPropertyChanging(nameof(IsConnectionBusy));
            field = value;
            // The hook sees the new value before IsChangingEnabled and IsConnectionBusy are
            // reported changed.
            OnIsChangingEnabledChanged(value);
            OnPropertyChanged(nameof(IsChangingEnabled));
            OnPropertyChanged(nameof(IsConnectionBusy));
        }
    }

    public bool ServiceEnabled
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(ServiceEnabled));
            field = value;
            OnPropertyChanged(nameof(ServiceEnabled));
        }
    }

    /// <summary>
    /// The initializer writes the field directly without running the setter, so a new instance
    /// starts at Unavailable without raising any event.
    /// </summary>
    public NetAccelStatus Status
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(Status));
            field = value;
            OnPropertyChanged(nameof(Status));
        }
    } = NetAccelStatus.Unavailable;

    /// <summary>
    /// Starts at ServiceUnavailable in the same way, with no event raised at construction.
    /// </summary>
    public NetAccelReason Reason
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(Reason));
            field = value;
            OnPropertyChanged(nameof(Reason));
        }
    } = NetAccelReason.ServiceUnavailable;

    /// <summary>
    /// Unlike ConfigPresent, this setter neither announces CanToggleEnabled nor re-queries
    /// SetEnabledCommand. Any such refresh when IsEnabled changes has to come from
    /// OnIsEnabledChanged.
    /// </summary>
    public bool IsEnabled
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(IsEnabled));
            field = value;
            OnIsEnabledChanged(value);
            OnPropertyChanged(nameof(IsEnabled));
        }
    }

    /// <summary>
    /// Only this setter and AuthorizationState announce CanToggleEnabled and re-query
    /// SetEnabledCommand, so those two values feed the toggle's availability through change
    /// notification.
    /// </summary>
    public bool ConfigPresent
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(ConfigPresent));
            OnPropertyChanging(nameof(CanToggleEnabled));
            field = value;
            OnPropertyChanged(nameof(ConfigPresent));
            OnPropertyChanged(nameof(CanToggleEnabled));
            SetEnabledCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// String equality is ordinal by content, so assigning an equal string from another source
    /// raises nothing. The field starts as null until the first assignment.
    /// </summary>
    public string GameProcess
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(GameProcess));
            field = value;
            OnPropertyChanged(nameof(GameProcess));
        }
    }

    /// <summary>
    /// The hook runs between the store and PropertyChanged, like the other hooked setters.
    /// </summary>
    public bool GameRunning
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(GameRunning));
            field = value;
            OnGameRunningChanged(value);
            OnPropertyChanged(nameof(GameRunning));
        }
    }

    /// <summary>
    /// ActiveRouteCount and RouteCapacity are stored independently. No setter checks that one stays
    /// within the other.
    /// </summary>
    public uint ActiveRouteCount
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(ActiveRouteCount));
            field = value;
            OnPropertyChanged(nameof(ActiveRouteCount));
        }
    }

    public uint RouteCapacity
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(RouteCapacity));
            field = value;
            OnPropertyChanged(nameof(RouteCapacity));
        }
    }

    /// <summary>
    /// Stored as given, with no conversion or range check. A value of zero is treated like any
    /// other.
    /// </summary>
    public long LastHandshakeUnixMs
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(LastHandshakeUnixMs));
            field = value;
            OnPropertyChanged(nameof(LastHandshakeUnixMs));
        }
    }

    public uint RelayLegRttUs
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(RelayLegRttUs));
            field = value;
            OnPropertyChanged(nameof(RelayLegRttUs));
        }
    }

    public string Endpoint
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(Endpoint));
            field = value;
            OnPropertyChanged(nameof(Endpoint));
        }
    }

    /// <summary>
    /// RouteAllTraffic and CaptureRunningGame are separate flags. Neither setter changes the other,
    /// and only CaptureRunningGame runs a hook.
    /// </summary>
    public bool RouteAllTraffic
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(RouteAllTraffic));
            field = value;
            OnPropertyChanged(nameof(RouteAllTraffic));
        }
    }

    public bool CaptureRunningGame
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(CaptureRunningGame));
            field = value;
            OnCaptureRunningGameChanged(value);
            OnPropertyChanged(nameof(CaptureRunningGame));
        }
    }

    /// <summary>
    /// IsCaptureConfirmOpen and IsSwitchConfirmOpen are plain flags with no hook, so opening one
    /// does not close the other.
    /// </summary>
    public bool IsCaptureConfirmOpen
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(IsCaptureConfirmOpen));
            field = value;
            OnPropertyChanged(nameof(IsCaptureConfirmOpen));
        }
    }

    public bool IsSwitchConfirmOpen
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(IsSwitchConfirmOpen));
            field = value;
            OnPropertyChanged(nameof(IsSwitchConfirmOpen));
        }
    }

    /// <summary>
    /// Held apart from IsSwitchConfirmOpen; setting the text does not open the confirmation.
    /// </summary>
    public string SwitchConfirmTarget
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(SwitchConfirmTarget));
            field = value;
            OnPropertyChanged(nameof(SwitchConfirmTarget));
        }
    }

    /// <summary>
    /// PinnedRelayId, PinnedFlowIp and PinnedFlowPort are set one at a time, each raising its own
    /// pair of events, so listeners can observe a partly updated pin between assignments.
    /// </summary>
    public uint PinnedRelayId
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(PinnedRelayId));
            field = value;
            OnPropertyChanged(nameof(PinnedRelayId));
        }
    }

    public string PinnedFlowIp
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(PinnedFlowIp));
            field = value;
            OnPropertyChanged(nameof(PinnedFlowIp));
        }
    }

    public uint PinnedFlowPort
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(PinnedFlowPort));
            field = value;
            OnPropertyChanged(nameof(PinnedFlowPort));
        }
    }

    public uint AutoRelayId
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(AutoRelayId));
            field = value;
            OnPropertyChanged(nameof(AutoRelayId));
        }
    }

    /// <summary>
    /// Signed, unlike the relay ids, so the stored difference can be negative.
    /// </summary>
    public long AutoVsPinnedUs
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(AutoVsPinnedUs));
            field = value;
            OnPropertyChanged(nameof(AutoVsPinnedUs));
        }
    }

    /// <summary>
    /// The generic default comparer handles null on either side and uses the type's own Equals. An
    /// equal but distinct instance is therefore skipped, and so is assigning null over null.
    /// </summary>
    public NetAccelRelayOption SelectedRelayOption
    {
        get => field;
        set
        {
            if (EqualityComparer<NetAccelRelayOption>.Default.Equals(field, value))
            {
                return;
            }

            OnPropertyChanging(nameof(SelectedRelayOption));
            field = value;
            // The selection hook runs before PropertyChanged for SelectedRelayOption, so anything
            // it sets raises its own events ahead of this one.
            OnSelectedRelayOptionChanged(value);
            OnPropertyChanged(nameof(SelectedRelayOption));
        }
    }

    public bool IsRelayPickerOpen
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(IsRelayPickerOpen));
            field = value;
            OnPropertyChanged(nameof(IsRelayPickerOpen));
        }
    }

    /// <summary>
    /// Equality again goes through the default comparer, so replacing the geometry with an equal
    /// value neither calls OnChartGeometryChanged nor notifies listeners.
    /// </summary>
    public NetAccelChartGeometry ChartGeometry
    {
        get => field;
        set
        {
            if (EqualityComparer<NetAccelChartGeometry>.Default.Equals(field, value))
            {
                return;
            }

            OnPropertyChanging(nameof(ChartGeometry));
            field = value;
            OnChartGeometryChanged(value);
            OnPropertyChanged(nameof(ChartGeometry));
        }
    }

    public bool DebugJournal
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(DebugJournal));
            field = value;
            OnDebugJournalChanged(value);
            OnPropertyChanged(nameof(DebugJournal));
        }
    }

    /// <summary>
    /// SelectedRelayId is stored apart from SelectedRelayOption, and neither setter updates the
    /// other.
    /// </summary>
    public uint SelectedRelayId
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(SelectedRelayId));
            field = value;
            OnPropertyChanged(nameof(SelectedRelayId));
        }
    }

    public string RelayTargetText
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(RelayTargetText));
            field = value;
            OnPropertyChanged(nameof(RelayTargetText));
        }
    }

    /// <summary>
    /// A plain flag with no hook and no derived names; whatever depends on it must listen for its
    /// own PropertyChanged.
    /// </summary>
    public bool HasState
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanging(nameof(HasState));
            field = value;
            OnPropertyChanged(nameof(HasState));
        }
    }
}
