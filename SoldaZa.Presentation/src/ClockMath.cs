/*
 * Pure conversions between performance percentages, megahertz values and display strings.
 * CpuFromPerformance reduces per-core percentages to an average and a peak, then scales both by
 * the base clock. The overclock checks compare a reading against a stock maximum with an absolute
 * margin. The formatters use the localized culture for decimals.
 */
using System;
using System.Collections.Generic;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

/// <summary>
/// Чистая арифметика частот: сопоставление процента производительности и
/// определение разгона.
/// </summary>
public static class ClockMath
{
    /// <summary>Процент частоты около базовой (Turbo включён), считается штатной.</summary>
    public const int BaseTolerancePercent = 2;

    /// <summary>Разгон только уверенно выше штатного максимума (запас на округление).</summary>
    public const int OverclockToleranceMhz = 30;

    /// <summary>
    /// Null entries are skipped; if every entry is null, both frequencies come back null while
    /// baseMhz is still passed through.
    /// </summary>
    public static CpuClockInfo CpuFromPerformance(IReadOnlyList<double?> values, int? baseMhz)
    {
        double? sum = null;
        double? peak = null;
        var count = 0;
        foreach (var value in values)
        {
            if (value is not double percent)
                continue;
            sum = (sum ?? 0) + percent;
            peak = Math.Max(peak ?? percent, percent);
            count++;
        }

        var averagePercent = count > 0 && sum is { } total ? total / count : (double?)null;
        return new CpuClockInfo(
            FrequencyFromPerformance(averagePercent, baseMhz),
            FrequencyFromPerformance(peak, baseMhz),
            baseMhz);
    }

    /// <summary>
    /// Example: base 3000 at 115.5 percent gives 3465. NaN, infinite and non-positive percentages,
    /// or a missing base, give null.
    /// </summary>
    public static int? FrequencyFromPerformance(double? performancePercent, int? baseMhz) =>
        performancePercent is > 0 and var percent && double.IsFinite(percent) && baseMhz is > 0 and var baseValue
            ? (int)Math.Round(
                baseValue * percent / 100.0,
                MidpointRounding.AwayFromZero)
            : null;

    public static int? PercentOf(int? valueMhz, int? referenceMhz) =>
        valueMhz is > 0 and var current && referenceMhz is > 0 and var reference
            ? (int)Math.Round(current * 100.0 / reference, MidpointRounding.AwayFromZero)
            : null;

    /// <summary>
    /// Requires the rounded percentage to be strictly above 102. Base 3000 with 3060 gives 102,
    /// which is false; 3075 gives 102.5, rounded away from zero to 103, which is true.
    /// </summary>
    public static bool IsAboveBase(int? currentMhz, int? baseMhz) =>
        PercentOf(currentMhz, baseMhz) is > 100 + BaseTolerancePercent;

    /// <summary>
    /// The reading must beat the stock value by more than 30 MHz; 2030 against 2000 is not
    /// overclocked.
    /// </summary>
    public static bool IsOverclocked(int? currentMhz, int? stockMaxMhz) =>
        currentMhz is { } current
        && stockMaxMhz is { } stock
        && stock > 0
        && current - stock > OverclockToleranceMhz;

    /// <summary>
    /// The null-forgiving reads hold because IsOverclocked already proved both values present.
    /// Example: 2100 against 2000 gives 5.0.
    /// </summary>
    public static double? OverclockPercent(int? currentMhz, int? stockMaxMhz) =>
        IsOverclocked(currentMhz, stockMaxMhz)
            ? (currentMhz!.Value - stockMaxMhz!.Value) * 100.0 / stockMaxMhz.Value
            : null;

    public static string? FormatGigahertz(int? mhz) =>
        mhz is > 0 and var value
            ? (value / 1000.0).ToString("F2", Loc.Instance.Culture) + " GHz"
            : null;

    /// <summary>
    /// A missing or non-positive current value renders as a dash, whatever the reference is.
    /// </summary>
    public static string FormatMegahertzPair(int? mhz, int? referenceMhz) =>
        mhz is > 0 and var current
            ? referenceMhz is > 0 and var reference
                ? $"{current} / {reference} MHz"
                : $"{current} MHz"
            : "—";
}
