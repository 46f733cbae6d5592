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
