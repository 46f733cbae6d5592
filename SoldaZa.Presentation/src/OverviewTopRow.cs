/*
 * Positional record bundling a PID, name, display value, ratio and hot flag.
 */
namespace SoldaZa.Presentation;

public sealed record OverviewTopRow(uint Pid, string Name, string Value, double Ratio, bool IsHot);
