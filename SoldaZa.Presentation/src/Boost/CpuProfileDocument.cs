namespace SoldaZa.Presentation.Boost;

// ------------------------------------------------------------------
// Persisted document shape for soldaza's OWN ~/.soldaza/cpu-profile.json,
// the per-machine calibration. Deliberately kept
// separate from the lemonade.exe manifests: that external contract's binding
// shape is mirrored from the derived specimens in LemonadeBoostManifestMirror.
// These types are soldaza's own wire format; they do not need the specimen
// mirror's parsed>authored>derived fallback, and keeping them separate means
// a change here never touches the external binding's own snapshot test.
// ------------------------------------------------------------------

/// <summary>The full persisted document -- PascalCase on the wire, matching the rest of this
/// repo's own JSON artifacts (OrchestratorSummary, ManifestSummary): no PropertyNamingPolicy on
/// the serializer, every `[JsonPropertyName]` spells out the on-disk name explicitly.</summary>
public sealed record CpuProfileDocument(
    [property: System.Text.Json.Serialization.JsonPropertyName("Version")] int Version,
    [property: System.Text.Json.Serialization.JsonPropertyName("TopologySignature")] string TopologySignature,
    [property: System.Text.Json.Serialization.JsonPropertyName("MeasuredUtc")] DateTime MeasuredUtc,
    [property: System.Text.Json.Serialization.JsonPropertyName("Frequencies")] List<CpuProfileFrequencyEntry> Frequencies,
    [property: System.Text.Json.Serialization.JsonPropertyName("CacheSizes")] List<CpuProfileCacheEntry> CacheSizes);

/// <summary>One physical core's recorded frequency.</summary>
public sealed record CpuProfileFrequencyEntry(
    [property: System.Text.Json.Serialization.JsonPropertyName("Group")] uint Group,
    [property: System.Text.Json.Serialization.JsonPropertyName("CoreIndex")] uint CoreIndex,
    [property: System.Text.Json.Serialization.JsonPropertyName("AchievedMhz")] double AchievedMhz);

/// <summary>One last-level-cache instance's recorded working-set size.</summary>
public sealed record CpuProfileCacheEntry(
    [property: System.Text.Json.Serialization.JsonPropertyName("Group")] uint Group,
    [property: System.Text.Json.Serialization.JsonPropertyName("LastLevelCacheIndex")] uint LastLevelCacheIndex,
    [property: System.Text.Json.Serialization.JsonPropertyName("SizeBytes")] ulong SizeBytes);
