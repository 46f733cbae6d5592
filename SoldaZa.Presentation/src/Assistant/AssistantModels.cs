/*
 * Access and mascot states that describe what the assistant panel can do and show.
 */
using System.Text.Json;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Boost;

namespace SoldaZa.Presentation.Assistant;

public enum AssistantAccess
{
    Available,
    ProRequired,
    SignInRequired,
    Checking
}

public enum AssistantMascotState
{
    Idle,
    Thinking,
    Talking
}
