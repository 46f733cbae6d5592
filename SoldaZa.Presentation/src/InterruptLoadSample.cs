/*
 * Holds one logical CPU's DPC and interrupt percentages, identified by group and index.
 * TotalPercent adds the two.
 */
namespace SoldaZa.Presentation;

/// <summary>論理 CPU 1 台のハードウェア割り込み占有率。</summary>
public readonly record struct InterruptLoadSample(
    uint Group,
    uint LogicalIndex,
    double DpcPercent,
    double InterruptPercent)
{
    public double TotalPercent => DpcPercent + InterruptPercent;
}
