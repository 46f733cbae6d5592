using System.Text.Json;

namespace SoldaZa.Presentation.Boost;

/// <summary>
/// Persists the per-machine CPU calibration as a <see cref="CpuProfileDocument"/> in
/// ~/.soldaza/cpu-profile.json, so a later run on the same topology can skip measurement.
/// A stored profile is used only when its version and topology signature match the layout.
/// </summary>
public sealed class CpuProfileStore
{
    public const int CurrentVersion = 1;
    private readonly string _path;

    public CpuProfileStore(string path)
    {
        _path = path;
    }

    public static string DefaultPath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".soldaza", "cpu-profile.json");

    /// <summary>Null when nothing usable is stored for this layout.</summary>
    public CpuCalibration? Load(CpuLayout layout)
    {
        if (layout.IsEmpty) return null;
        try
        {
            if (!File.Exists(_path)) return null;
            var document = JsonSerializer.Deserialize<CpuProfileDocument>(File.ReadAllText(_path));
            if (document is null || document.Version != CurrentVersion
                || document.TopologySignature != TopologySignature(layout))
                return null;
            return new CpuCalibration(
                [.. (document.Frequencies ?? []).Select(f => new CoreFrequencyReading(f.Group, f.CoreIndex, f.AchievedMhz))],
                [.. (document.CacheSizes ?? []).Select(c => new LlcCacheSize(c.Group, c.LastLevelCacheIndex, c.SizeBytes))]);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException or NotSupportedException)
        {
            return null;
        }
    }

    /// <summary>Writes the calibration for this layout; a write failure keeps the previous file.</summary>
    public void Save(CpuLayout layout, CpuCalibration calibration)
    {
        if (layout.IsEmpty) return;
        var document = new CpuProfileDocument(
            CurrentVersion,
            TopologySignature(layout),
            DateTime.UtcNow,
            [.. calibration.Frequencies.Select(f => new CpuProfileFrequencyEntry(f.Group, f.CoreIndex, f.AchievedMhz))],
            [.. calibration.CacheSizes.Select(c => new CpuProfileCacheEntry(c.Group, c.LastLevelCacheIndex, c.SizeBytes))]);
        BoostProfileStore.WriteReplacing(_path, JsonSerializer.Serialize(document), "cpu_profile");
    }

    /// <summary>Every logical processor's identity, in layout order.</summary>
    internal static string TopologySignature(CpuLayout layout) => string.Join(';', layout.Cores.Select(core =>
        FormattableString.Invariant(
            $"{core.Group}:{core.LogicalIndex}:{core.CoreIndex}:{core.EfficiencyClass}:{core.LastLevelCacheIndex}:{core.CpuSetId}")));
}
