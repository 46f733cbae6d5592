/*
 * Pairs a process image name with an observable protection flag for binding, and maps known
 * launcher and peripheral executables to readable names, otherwise using the file name without
 * extension.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SoldaZa.Presentation.Memory;

public sealed partial class MemoryApplicationChoice : ObservableObject
{
    [ObservableProperty]
    private bool _isProtected;

    public MemoryApplicationChoice(string imageName, bool isProtected)
    {
        ImageName = imageName;
        // Writing the field directly sets the initial value without raising change notification.
        _isProtected = isProtected;
    }

    public string ImageName { get; }

    public string DisplayName => ImageName.ToLowerInvariant() switch
    {
        "epicgameslauncher.exe" => "Epic Games Launcher",
        "battle.net.exe" => "Battle.net",
        "eadesktop.exe" => "EA app",
        "upc.exe" => "Ubisoft Connect",
        "galaxyclient.exe" => "GOG Galaxy",
        "razer synapse 3.exe" => "Razer Synapse",
        "lghub.exe" => "Logitech G HUB",
        "icue.exe" => "Corsair iCUE",
        _ => Path.GetFileNameWithoutExtension(ImageName)
    };
}
