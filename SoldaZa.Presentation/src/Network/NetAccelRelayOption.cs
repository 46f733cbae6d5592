/*
 * Describes one relay choice: a fixed relay id, plus display and metrics text that notify bindings
 * when changed.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SoldaZa.Presentation.Network;

public sealed partial class NetAccelRelayOption : ObservableObject
{
    [ObservableProperty]
    private string _text;

    [ObservableProperty]
    private string _metricsText;

    public NetAccelRelayOption(uint relayId, string text, string metricsText = "")
    {
        RelayId = relayId;
        _text = text;
        // Metrics text is empty when the caller omits it.
        _metricsText = metricsText;
    }

    public uint RelayId { get; }
}
