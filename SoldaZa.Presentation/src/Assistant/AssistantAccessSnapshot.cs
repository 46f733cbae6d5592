namespace SoldaZa.Presentation.Assistant;

/// <summary>
/// 助手授权快照。
/// </summary>
/// <param name="Access">授权快照。</param>
/// <param name="Owner">归属者 ID。</param>
/// <param name="Plan">计划 ID。</param>
public readonly record struct AssistantAccessSnapshot(
    AssistantAccess Access,
    long Owner = 0,
    long Plan = 0);
