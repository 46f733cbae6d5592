/*
 * Reacts to changes of the view model's generated observable properties: busy state, the selected
 * process, and the per-process priority and mode choices. A busy change refreshes command
 * availability and, once work ends, resumes feature startup. Picking a process clears the earlier
 * state, seeds the exclusion flag from its stored rule and loads its live state. Each priority or
 * mode change goes to AutoApply with its matching set command.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Threading.Channels;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Network;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;
using Google.Protobuf;
using Microsoft.Win32;
using System.Net.Http;
using System.Net.Http.Json;
using SoldaZa.Presentation.Assistant;
using System.Security.Cryptography;
using SoldaZa.Presentation.Telemetry;

namespace SoldaZa.Presentation;

public sealed partial class MainViewModel : ObservableObject
    , IAssistantAppContext
    , Assistant.IAssistantHost
    , Tweaks.ITweakHost
    , Network.INetAccelHost
    , Monitoring.IMonitorHost
    , IAiChatHost
{
    [ObservableProperty]
    public partial PriorityClass RulePriority { get; set; } = PriorityClass.AboveNormal;

    partial void OnIsBusyChanged(bool value)
    {
        NotifyActionCommandsCanExecute();
        NotifyGpuCalibrationCommands();
        // Feature startup resumes only when the busy flag turns off; turning it on just refreshes
        // the commands.
        if (!value)
        {
            ResumeFeatureStartup();
        }
    }

    partial void OnSelectedProcessChanged(ProcessRow value)
    {
        ResetSelectedProcessState();
        NotifyActionCommandsCanExecute();

        if (value is not null)
        {
            // The sync flag is raised while the exclusion flag is copied from the matching rule,
            // and the finally block lowers it even if the lookup throws. With no matching rule,
            // the exclusion flag becomes false.
            _isSyncingSelectedState = true;
            try
            {
                IsExcludeFromAutoBalanceRequested = FindRuleForSelected()?.ExcludeFromAutoBalance ?? false;
            }
            finally
            {
                _isSyncingSelectedState = false;
            }

            LoadSelectedStateCommand.Execute(null);
        }
    }

    /// <summary>
    /// Each selection change hands its set command to AutoApply rather than executing it directly.
    /// </summary>
    partial void OnSelectedPriorityChanged(PriorityClass value) => AutoApply(SetPriorityCommand);
    partial void OnSelectedIoPriorityChanged(IoPriority value) => AutoApply(SetIoPriorityCommand);
    partial void OnSelectedMemoryPriorityChanged(MemoryPriority value) => AutoApply(SetMemoryPriorityCommand);

    partial void OnSelectedGpuPriorityChanged(GpuPriority value) => AutoApply(SetGpuPriorityCommand);

    partial void OnIsEfficiencyModeRequestedChanged(bool value) => AutoApply(SetEfficiencyModeCommand);
    partial void OnIsPreventSleepRequestedChanged(bool value) => AutoApply(SetPreventSleepCommand);
}
