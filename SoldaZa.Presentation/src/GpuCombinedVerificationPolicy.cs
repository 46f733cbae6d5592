/*
 * Checks a combined core and memory verification proof against the offsets and temperature limit
 * about to be used. The proof must name exactly those offsets and span a bounded wall time. It
 * must also consist of four probe windows whose points all have finite, positive readings and
 * stayed below the limit.
 */
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation;

internal static class GpuCombinedVerificationPolicy
{
    public static bool IsValid(
        GpuCombinedVerification? proof,
        int core,
        int memory,
        double temperatureLimit)
    {
        if (proof is null || proof.PolicyVersion != 1 || proof.CoreOffsetKhz != core ||
            proof.MemoryOffsetKhz != memory || proof.Points.Count != 4 || proof.DurationsMs.Count != 4 ||
            proof.CoreStepKhz is <= 0 or > 100_000)
        {
            return false;
        }

        // Wall time must lie in [90 s, 120 s). For example, windows of 20, 20, 20 and 30 s total
        // exactly 90000 ms, the smallest sum the loop accepts.
        if (proof.WallMs is < 90_000 or >= 120_000 ||
            !Within(proof.TemperatureRiseC, -120, 1) || !Within(temperatureLimit, 40, 120))
        {
            return false;
        }

        ulong probeWindows = 0;
        for (var index = 0; index < 4; index++)
        {
            var duration = proof.DurationsMs[index];
            // The first three windows need at least 20 s and the last at least 30 s, and each must
            // stay under 120 s. Their sum must then not exceed the wall time.
            if (duration < (ulong)(index == 3 ? 30_000 : 20_000) || duration >= 120_000)
                return false;
            probeWindows += duration;
        }
        return probeWindows <= proof.WallMs && proof.Points.All(point =>
            point.CoreOffsetKhz == core &&
            point.HasMemoryOffsetKhz && point.MemoryOffsetKhz == memory &&
            Positive(point.WorkPerSecond) && Within(point.NoiseRatio, 0, 1) &&
            Within(point.TemperatureC, 0, temperatureLimit) &&
            point.TemperatureC < temperatureLimit &&
            Positive(point.ActualCoreMhz) && Positive(point.ActualMemoryMhz) &&
            Positive(point.PowerMw) && Within(point.PowerLimitedFraction, 0, 1) &&
            point.HasThermalLimitedFraction && Within(point.ThermalLimitedFraction, 0, 1) &&
            (!point.HasPeakCoreMhz || Positive(point.PeakCoreMhz)));
    }

    /// <summary>
    /// Positive and Within reject NaN and infinities, so an unreadable value never passes as in
    /// range.
    /// </summary>
    private static bool Positive(double value) => double.IsFinite(value) && value > 0;

    private static bool Within(double value, double minimum, double maximum) =>
        double.IsFinite(value) && value >= minimum && value <= maximum;
}
