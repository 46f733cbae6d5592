using System;
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.IpcClient;
using SoldaZa.Contracts.V1;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Input;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Presentation.Feedback;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Tweaks;
using SoldaZa.Presentation.Monitoring;
using SoldaZa.Presentation.Network;

namespace SoldaZa.Presentation;

/// <summary>ViewModel principal do painel. Expõe a lista de processos e os comandos para
/// calibrar CPUs, ajustar prioridade, afinidade e energia dos processos, editar as regras
/// e controlar o modo boost.</summary>
public sealed partial class MainViewModel : ObservableObject, IAssistantAppContext, IAssistantHost, ITweakHost, INetAccelHost, IMonitorHost, IAiChatHost
{
    /// <summary>
    /// Each of these partial methods runs after the generated property setter has stored a value
    /// that differs from the old one, so they react only to real changes.
    /// </summary>
    partial void OnSelectedGpuPreferenceChanged(GpuPreferenceMode value) => AutoApply(ApplyGpuPreferenceCommand);

    partial void OnIsExcludeFromAutoBalanceRequestedChanged(bool value) =>
        AutoApply(SetExcludeFromAutoBalanceCommand);

    partial void OnEntitlementHexChanged(string? value) => RestartLicenseCheck(value);

    partial void OnOpenRouterApiKeyChanged(string? value)
    {
        Monitor.RefreshAiCommandGates();
    }

    partial void OnAiModelChanged(string? value)
    {
        // A failed load or save is swallowed here; the model stays set for this session and is
        // written on the next change.
        try
        {
            var settings = UiSettingsStore.Default.Load();
            // Blank or whitespace input is stored as null, and other values are trimmed, so " x "
            // is saved as "x".
            settings.AiModel = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
            UiSettingsStore.Default.Save(settings);
        }
        catch
        {
            // preferência local — a sessão continua; grava no próximo toque
        }
    }

    partial void OnSelectedSectionChanged(AppSection value)
    {
        // Entering the Boost section, or regaining focus further down, clears this flag so the GPU
        // calibration data can be read again.
        if (value == AppSection.Overview)
        {
            _gpuCalibrationReadAttempted = false;
        }
        UpdateNotificationPanel();
        _assistantBalloon?.OnSectionChanged(value);
        if (value == AppSection.Assistant)
        {
            _assistant?.RefreshAccess();
        }
    }

    partial void OnIsForegroundChanged(bool value)
    {
        if (!value)
        {
            Memory?.PauseCard();
        }

        if (value)
        {
            _gpuCalibrationReadAttempted = false;
        }

        // Losing focus cancels only a CPU calibration that is still running; the flag is set
        // before Cancel so the completion path can tell a cancel from a failure.
        if (!value)
        {
            // The task is copied to a local so the null and completion checks and the cancel all
            // see the same task.
            var t = _cpuCalibrationTask;
            if (t is not null && !t.IsCompleted)
            {
                _cpuCalibrationCancelled = true;
                _cpuCalibration?.Cancel();
            }
        }
    }

    partial void OnIsBoostOnChanged(bool value)
    {
        // Syncing the selected state must not count as a user choice, so only a real toggle drops
        // the startup restore and the wait for GPU calibration.
        if (!_isSyncingSelectedState)
        {
            _restoreBoostOnStartup = false;
            IsBoostWaitingForGpuCalibration = false;
        }
        if (!value) _waitingForGpuProfile = false;
        if (!value) IsGpuProfileMissingForBoost = false;
        // Turning boost off withdraws the ultra boost intent and forbids persisting it, so the
        // next start does not bring it back.
        if (!value) _ultraBoostSession.SetIntent(false, 0, allowAutomaticRetry: false);
        OnPropertyChanged(nameof(HasGameDetectionConsumer));
        // The flag is raised only around the AutoApply call so SetBoostMode can offer GPU
        // calibration for a user toggle; a state sync turns boost on without that offer, and the
        // flag is cleared right after so later applies never see it.
        _offerGpuCalibrationForBoost = value && !_isSyncingSelectedState;
        AutoApply(SetBoostModeCommand);
        _offerGpuCalibrationForBoost = false;
    }

    partial void OnSkipGpuTuningChanged(bool value)
    {
        if (value)
        {
            _waitingForGpuProfile = false;
            IsGpuProfileMissingForBoost = false;
        }
        PersistSkipGpuTuning(value);
        // If boost is waiting on calibration when tuning is skipped, running the skip command
        // releases that wait at once instead of leaving boost blocked.
        if (value && IsBoostWaitingForGpuCalibration && SkipGpuCalibrationCommand.CanExecute(null))
            SkipGpuCalibrationCommand.Execute(null);
        // desativar o tuning da GPU tem, além de persistir, dois efeitos
        // imediatos dentro da sessão: interromper a calibração em curso do passo 2 e reverter o
        // overclock que já está aplicado — senão o usuário ficaria preso ao OC que acabou de pedir
        // para não usar até reiniciar.
        if (value && IsBoostOn && RevertGpuOverclockCommand.CanExecute(null))
            RevertGpuOverclockCommand.Execute(null);
    }

    partial void OnReduceGpuAfterGameCrashChanged(bool value)
    {
        // A preferência tem efeito na próxima calibração (o perfil de estabilidade reduz a
        // margem de segurança antes de buscar o limite), não na sessão já validada.
        var settings = _uiSettingsStore.Load();
        settings.ReduceGpuAfterGameCrash = value;
        if (!_uiSettingsStore.TrySave(settings).Succeeded)
        {
            SetStatus("GpuCalibration.PreferenceSaveFailed");
        }
    }

    partial void OnHardwareChanged(SystemHardwareSnapshot value)
    {
        Memory.Hardware = value.Memory;
        // Avisos de limite de quadro entram pela espinha que já trava o Iniciar da Estação de
        // Jogo.
        LocalAlertCoordinator?.SetDisplays(value.Displays);
    }

    partial void OnGpuOverclockChanged(GpuOverclockInfo value)
    {
        ObserveGpuFailures(Feedback?.Coordinator.CaptureDiagnosticScope());
    }

    partial void OnSelectedLanguageChanged(LanguageInfo? value)
    {
        // Returning early when the language is already current avoids reloading the strings and
        // rewriting settings on a repeated selection.
        if (value is null || value.Code == Loc.Instance.CurrentLanguage)
        {
            return;
        }
        Loc.Instance.SetLanguage(value.Code);
        var settings = _uiSettingsStore.Load();
        // The code saved is the one Loc reports after SetLanguage, not the raw selection.
        settings.Language = Loc.Instance.CurrentLanguage;
        _uiSettingsStore.Save(settings);
    }

    partial void OnSelectedImagePathChanged(string? value)
    {
        NotifyActionCommandsCanExecute();
    }

    partial void OnSelectedRuleChanged(RuleRow? value)
    {
        // A cleared selection leaves the edit fields untouched.
        if (value is null) return;
        var r = value.Rule;
        _editingRuleId = r.RuleId;
        RuleEnabled = r.Enabled;
        RuleMatchName = r.MatchName;
        RuleMatchPath = r.MatchPath;
        RulePriority = r.Priority;
        RuleManageCpuSets = r.ManageCpuSets;
        RuleExcludeFromAutoBalance = r.ExcludeFromAutoBalance;
        // The CPU set ids are copied so that editing the core checkboxes does not change the
        // stored rule until it is saved.
        _ruleCpuSetIds = new HashSet<uint>(r.CpuSetIds);
        foreach (var core in Cores)
        {
            core.IsRuleSelected = _ruleCpuSetIds.Contains(core.CpuSetId);
        }
    }

    partial void OnIsBoostWaitingForGpuCalibrationChanged(bool value)
    {
        if (!value) _gpuCalibrationWaitCts?.Cancel();
    }

    partial void OnUltraBoostEnabledChanged(bool value)
    {
        // A notice still open when the setting changes counts as dismissed, so it is not shown
        // again for the same key.
        if (HasUltraBoostNotice)
        {
            _ultraDismissed.Add(_ultraNoticeKey);
        }
        CloseUltraBoostNotice();

        try
        {
            var settings = _uiSettingsStore.Load();
            settings.UltraBoostEnabled = value;
            // A failed save is reported to the session the same way as an exception, and
            // reconciling and publishing still run.
            if (!_uiSettingsStore.TrySave(settings).Succeeded)
            {
                _ultraBoostSession.ReadFailed(null);
            }
        }
        catch (Exception)
        {
            _ultraBoostSession.ReadFailed(null);
        }

        ReconcileUltraBoost();
        PublishUltraBoost();
    }

}
