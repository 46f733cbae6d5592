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
