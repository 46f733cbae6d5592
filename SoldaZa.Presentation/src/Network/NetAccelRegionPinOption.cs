/*
 * Describes one region-pin choice: a fixed kind and relay id, plus display text that notifies
 * bindings when it changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SoldaZa.Presentation.Network;

public sealed partial class NetAccelRegionPinOption : ObservableObject
{
    [ObservableProperty]
    private string _text;

    public NetAccelRegionPinOption(NetAccelRegionPinKind kind, uint relayId, string text)
    {
        Kind = kind;
        RelayId = relayId;
        // Sets the field directly, so construction raises no change event.
        _text = text;
    }

    public NetAccelRegionPinKind Kind { get; }

    public uint RelayId { get; }
}
