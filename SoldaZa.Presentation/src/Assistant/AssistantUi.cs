/*
 * Enums for the state of an assistant proposal, the reasons an assistant request fails, and which
 * part of a rule is affected.
 */
using SoldaZa.Presentation.Boost;

namespace SoldaZa.Presentation.Assistant;

public enum AssistantDecision
{
    Pending,
    Applying,
    Applied,
    Cancelled,
    Failed
}

public enum AssistantFailure
{
    SignedOut,
    SessionExpired,
    ProRequired,
    Disabled,
    RateLimited,
    QuotaExceeded,
    RoundLimit,
    InvalidConversation,
    Upstream,
    Network,
    InvalidResponse
}

public enum AssistantRulePart
{
    All,
    Priority,
    CpuCores
}
