using System;

namespace SoldaZa.Presentation;

/// <summary>
/// What a caller currently needs from itself and from the system.
/// </summary>
/// <remarks>
/// Each member is something the caller already knows, so computing the
/// budget performs no measurement of its own.
///
/// <para>
/// <list type="bullet">
/// <item><c>IsWorkSpread</c> - the caller's refresh is a host-side computation
/// rather than only an RPC; the reason travels beside
/// <see cref="IsRefreshing"/> rather than overloading it.</item>
/// <item><c>WorkPeriodFloor</c> - the OS timer period actually in force.</item>
/// </list>
/// </para>
/// </remarks>
public readonly record struct ShellResourceBudget(
    bool IsRefreshing,
    TimeSpan RefreshInterval,
    bool IsDecorativeAnimationEnabled,
    bool IsResponsivenessProbeEnabled,
    bool IsForeground,
    bool IsWorkSpread = false,
    TimeSpan WorkPeriodFloor = default,
    bool IsFunctionalOnly = false);
