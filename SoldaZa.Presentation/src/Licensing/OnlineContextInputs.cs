/*
 * Builds the inputs for an online-context request: a hashed hint naming a game executable and the
 * measured CPU cache and core-frequency figures.
 */
using System.Security.Cryptography;
using System.Text;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Boost;

namespace SoldaZa.Presentation.Licensing;

public static class OnlineContextInputs
{
    /// <summary>
    /// Hashes only the lowercased file name, so "C:\Games\Foo.EXE" and "foo.exe" give the same
    /// "desktop:" hint, in lowercase hex.
    /// </summary>
    public static string GameCatalogHint(string imageName)
    {
        if (string.IsNullOrWhiteSpace(imageName))
        {
            return "desktop:uncatalogued";
        }

        var path = imageName.Replace('\\', '/').Split('/');
        var basename = path[^1].ToLowerInvariant();
        // A path ending in a slash leaves an empty file name, which is treated like a blank input.
        if (basename.Length == 0)
        {
            return "desktop:uncatalogued";
        }
        return "desktop:" + Convert.ToHexStringLower(
            SHA256.HashData(Encoding.UTF8.GetBytes(basename)));
    }

    public static void AddMeasurements(
        RequestOnlineContextRequest request,
        CpuCalibration calibration)
    {
        // Drops zero sizes and keeps the first entry for each group and cache index in input
        // order; it then sorts and keeps at most 1024, the lowest keys first.
        request.MeasuredCaches.Add(calibration.CacheSizes
            .Where(c => c.SizeBytes > 0)
            .DistinctBy(c => (c.Group, c.LastLevelCacheIndex))
            .OrderBy(c => c.Group)
            .ThenBy(c => c.LastLevelCacheIndex)
            .Take(1024)
            .Select(c => new OnlineMeasuredCache
            {
                ProcessorGroup = c.Group,
                LastLevelCacheIndex = c.LastLevelCacheIndex,
                SizeBytes = c.SizeBytes,
            }));

        // NaN, infinite and non-positive frequencies are dropped before the same first-wins
        // dedupe, sort and 1024 cap.
        request.MeasuredCoreFrequencies.Add(
            calibration.Frequencies
                .Where(c => double.IsFinite(c.AchievedMhz) && c.AchievedMhz > 0)
                .DistinctBy(c => (c.Group, c.CoreIndex))
                .OrderBy(c => c.Group)
                .ThenBy(c => c.CoreIndex)
                .Take(1024)
                .Select(c => new OnlineMeasuredCoreFrequency
                {
                    ProcessorGroup = c.Group,
                    CoreIndex = c.CoreIndex,
                    AchievedMhz = c.AchievedMhz,
                }));
    }
}
