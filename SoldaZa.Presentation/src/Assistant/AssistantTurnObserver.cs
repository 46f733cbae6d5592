/*
 * Callbacks one assistant turn reports through: thinking on and off, text, tool runs and
 * rejections, and the result of applying a proposal. ConfirmAsync lets the user approve a proposal
 * asynchronously and can be cancelled. Role names are plain string constants.
 */
using System.Text.Json;

namespace SoldaZa.Presentation.Assistant;

public interface IAssistantTurnObserver
{
    void OnThinking(bool thinking);

    void OnAssistantText(string text);

    void OnToolRan(AssistantToolRequest request, string resultJson);

    void OnToolRejected(string toolName, string error);

    Task<bool> ConfirmAsync(AssistantProposal proposal, CancellationToken cancellationToken);

    void OnApplied(AssistantProposal proposal, AssistantActionResult result);

    void OnApplyFailed(AssistantProposal proposal, string error);
}

public static class AssistantRoles
{
    public const string User = "user";
    public const string Assistant = "assistant";
    public const string Tool = "tool";
}
