/*
 * Contracts the assistant uses to read app status and recent actions, change the GPU-tuning
 * setting, record actions and report rule changes. The host interface opens the upgrade and
 * account screens.
 */
using SoldaZa.Presentation.Boost;

namespace SoldaZa.Presentation.Assistant;

public interface IAssistantAppContext
{
    AssistantStatusSnapshot CaptureStatus();

    IReadOnlyList<ActionLogEntry> RecentActions(int limit);

    bool SupportsGpuPreference { get; }

    bool SkipGpuTuning { get; set; }

    void RecordAction(string processName, string actionKey, string detail);

    void RulesChanged();
}

public interface IAssistantHost
{
    void RequestAssistantUpgrade();

    void OpenAccount();
}
