/*
 * Declares six enums for the licensing V2 contract. Each OriginalName attribute records the
 * value's name in the protobuf schema, so Google.Protobuf reflection and JSON formatting can map
 * between that name and the C# member. Every enum reserves 0 for Unspecified.
 */
using Google.Protobuf.Reflection;

namespace SoldaZa.Contracts.Licensing.V2;

public enum CategoryPlacement
{
    /// <summary>
    /// Zero is the value an absent protobuf enum field decodes to, so Unspecified reads as "not
    /// set" rather than as a chosen placement.
    /// </summary>
    [OriginalName("CATEGORY_PLACEMENT_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("CATEGORY_PLACEMENT_PRESERVE")] Preserve = 1,
    [OriginalName("CATEGORY_PLACEMENT_SIDE_POOL")] SidePool = 2,
}

public enum ContextKind
{
    [OriginalName("CONTEXT_KIND_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("CONTEXT_KIND_GAME")] Game = 1,
    [OriginalName("CONTEXT_KIND_SYSTEM")] System = 2,
}

public enum EfficiencyPolicy
{
    [OriginalName("EFFICIENCY_POLICY_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("EFFICIENCY_POLICY_PRESERVE")] Preserve = 1,
    [OriginalName("EFFICIENCY_POLICY_ENABLE")] Enable = 2,
}

public enum MemoryMode
{
    [OriginalName("MEMORY_MODE_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("MEMORY_MODE_DISABLED")] Disabled = 1,
    [OriginalName("MEMORY_MODE_PRESSURE_TRIM")] PressureTrim = 2,
}

public enum PlacementMode
{
    [OriginalName("PLACEMENT_MODE_UNSPECIFIED")] Unspecified = 0,
    [OriginalName("PLACEMENT_MODE_PRESERVE")] Preserve = 1,
    [OriginalName("PLACEMENT_MODE_CPU_SETS")] CpuSets = 2,
    [OriginalName("PLACEMENT_MODE_HARD_AFFINITY")] HardAffinity = 3,
}

public enum SideAppCategory
{
    [OriginalName("SIDE_APP_CATEGORY_UNSPECIFIED")] Unspecified = 0,
    /// <summary>
    /// Unknown (1) is a separate, explicitly sent category, distinct from the unset default 0.
    /// </summary>
    [OriginalName("SIDE_APP_CATEGORY_UNKNOWN")] Unknown = 1,
    [OriginalName("SIDE_APP_CATEGORY_VOICE_CHAT")] VoiceChat = 2,
    [OriginalName("SIDE_APP_CATEGORY_CAPTURE")] Capture = 3,
    [OriginalName("SIDE_APP_CATEGORY_AUDIO_PROCESSING")] AudioProcessing = 4,
    [OriginalName("SIDE_APP_CATEGORY_PERIPHERAL_SUITE")] PeripheralSuite = 5,
    [OriginalName("SIDE_APP_CATEGORY_LAUNCHER")] Launcher = 6,
    [OriginalName("SIDE_APP_CATEGORY_OVERLAY")] Overlay = 7,
    [OriginalName("SIDE_APP_CATEGORY_BROWSER")] Browser = 8,
    [OriginalName("SIDE_APP_CATEGORY_SELF_PRODUCT")] SelfProduct = 9,
}
