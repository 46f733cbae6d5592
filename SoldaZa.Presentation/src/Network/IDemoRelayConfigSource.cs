using System.Text.Json;
using System.Text.Json.Serialization;

namespace SoldaZa.Presentation.Network;

public interface IDemoRelayConfigSource
{
    /// <summary>
    /// The folder Load reads relay configs from.
    /// </summary>
    string FolderPath { get; }

    IReadOnlyList<DemoRelayConfig> Load();
}

/// <summary>One demo relay: the display name and the wg-quick text imported for it.</summary>
public sealed record DemoRelayConfig(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("wgQuickConf")] string WgQuickConf);

/// <summary>Source used when the host gives none: no folder, no configs.</summary>
public sealed class NullDemoRelayConfigSource : IDemoRelayConfigSource
{
    public static NullDemoRelayConfigSource Instance { get; } = new();
    private NullDemoRelayConfigSource() { }

    public string FolderPath => string.Empty;

    public IReadOnlyList<DemoRelayConfig> Load() => [];
}

/// <summary>Source that reads the demo relays from the *.json files of one folder, one relay each.</summary>
public sealed class FolderDemoRelayConfigSource(string folderPath) : IDemoRelayConfigSource
{
    public string FolderPath { get; } = folderPath;

    public IReadOnlyList<DemoRelayConfig> Load() => Directory.Exists(FolderPath)
        ? Directory.EnumerateFiles(FolderPath, "*.json").Order(StringComparer.OrdinalIgnoreCase)
            .Select(file => JsonSerializer.Deserialize<DemoRelayConfig>(File.ReadAllText(file))!)
            .Where(config => config is { Name.Length: > 0, WgQuickConf.Length: > 0 }).ToArray()
        : [];
}
