namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Known-software classification: the kind of software running while you play. Keyed case-insensitively on
/// the executable name WITHOUT its extension. The SelfProduct category carries this product's own processes.
/// </summary>
public static class SideAppCatalog
{
    /// <summary>
    /// The product's own processes, recognized by ImageFileName — deliberately separate from any allow-list
    /// policy.
    /// </summary>
    public static IReadOnlySet<string> SelfProcessNames { get; } =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "soldaza",
            "soldaza-service",
        };

    // The store/library/overlay clients that typically run alongside a game. Fixed list; IsStoreCompanion
    // additionally prefix-matches the eos overlay renderer family.
    public static IReadOnlySet<string> StoreCompanionNames { get; } =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "steam",
            "steamwebhelper",
            "gameoverlayui",
            "steamservice",
            "steamerrorreporter",
            "streaming_client",
            "eosoverlayrenderer-win64-shipping",
            "eosoverlayrenderer-win32-shipping",
            "battle.net helper",
            "eacefsubprocess",
            "ealaunchhelper",
            "originwebhelperservice",
            "galaxyclient helper",
            "galaxyoverlay",
        };

    /// <summary>
    /// Several names are in both this table and StoreCompanionNames, with Launcher or Overlay here.
    /// Classify returns a single category per name.
    /// </summary>
    private static readonly Dictionary<string, SideAppCategory> Entries =
        new Dictionary<string, SideAppCategory>(StringComparer.OrdinalIgnoreCase)
        {
            // Voice chat
            ["discord"] = SideAppCategory.VoiceChat,
            ["discordptb"] = SideAppCategory.VoiceChat,
            ["discordcanary"] = SideAppCategory.VoiceChat,
            ["teamspeak3"] = SideAppCategory.VoiceChat,
            ["ts3client_win64"] = SideAppCategory.VoiceChat,
            ["mumble"] = SideAppCategory.VoiceChat,

            // Capture and encoding
            ["obs64"] = SideAppCategory.Capture,
            ["obs32"] = SideAppCategory.Capture,
            ["streamlabs obs"] = SideAppCategory.Capture,
            ["nvidia share"] = SideAppCategory.Capture,
            ["bdcam"] = SideAppCategory.Capture,
            ["medal"] = SideAppCategory.Capture,
            ["xsplit.core"] = SideAppCategory.Capture,

            // Audio processing
            ["nvidia broadcast"] = SideAppCategory.AudioProcessing,
            ["voicemod"] = SideAppCategory.AudioProcessing,
            ["voicemoddesktop"] = SideAppCategory.AudioProcessing,

            // Device control
            ["razer synapse"] = SideAppCategory.PeripheralSuite,
            ["razer synapse service"] = SideAppCategory.PeripheralSuite,
            ["lghub"] = SideAppCategory.PeripheralSuite,
            ["lghub_agent"] = SideAppCategory.PeripheralSuite,
            ["steelseriesgg"] = SideAppCategory.PeripheralSuite,
            ["steelseriesggclient"] = SideAppCategory.PeripheralSuite,
            ["icue"] = SideAppCategory.PeripheralSuite,

            // Launcher and store clients — also listed as store companions, deliberately.
            ["steam"] = SideAppCategory.Launcher,
            ["steamwebhelper"] = SideAppCategory.Launcher,
            ["steamservice"] = SideAppCategory.Launcher,
            ["steamerrorreporter"] = SideAppCategory.Launcher,
            ["streaming_client"] = SideAppCategory.Launcher,
            ["epicgameslauncher"] = SideAppCategory.Launcher,
            ["battle.net"] = SideAppCategory.Launcher,
            ["riotclientservices"] = SideAppCategory.Launcher,
            ["eadesktop"] = SideAppCategory.Launcher,
            ["upc"] = SideAppCategory.Launcher,
            ["galaxyclient"] = SideAppCategory.Launcher,

            // Overlays and tuning
            ["msiafterburner"] = SideAppCategory.Overlay,
            ["rtss"] = SideAppCategory.Overlay,
            ["nvidia geforce experience"] = SideAppCategory.Overlay,
            ["gameoverlayui"] = SideAppCategory.Overlay,
            ["eosoverlayrenderer-win64-shipping"] = SideAppCategory.Overlay,
            ["eosoverlayrenderer-win32-shipping"] = SideAppCategory.Overlay,
            ["battle.net helper"] = SideAppCategory.Overlay,
            ["eacefsubprocess"] = SideAppCategory.Overlay,
            ["ealaunchhelper"] = SideAppCategory.Overlay,
            ["originwebhelperservice"] = SideAppCategory.Overlay,
            ["galaxyclient helper"] = SideAppCategory.Overlay,
            ["galaxyoverlay"] = SideAppCategory.Overlay,

            // Browsers
            ["chrome"] = SideAppCategory.Browser,
            ["msedge"] = SideAppCategory.Browser,
            ["firefox"] = SideAppCategory.Browser,
            ["opera"] = SideAppCategory.Browser,
            ["opera_gx"] = SideAppCategory.Browser,
            ["brave"] = SideAppCategory.Browser,
            ["vivaldi"] = SideAppCategory.Browser,
        };

    /// <summary>
    /// Runs after the field initializers. Any self process name already in the table is overwritten
    /// with SelfProduct.
    /// </summary>
    static SideAppCatalog()
    {
        foreach (var name in SelfProcessNames)
        {
            Entries[name] = SideAppCategory.SelfProduct;
        }
    }

    /// <summary>
    /// Includes the self-process entries added by the static constructor.
    /// </summary>
    public static int Count => Entries.Count;

    /// <summary>
    /// True when the image is one of the product's own processes. Deliberately separate from any allow-list
    /// policy; matches the bare ImageFileName or one that carries an extension.
    /// </summary>
    public static bool IsSelfProcess(string? imageName)
    {
        var stem = ImageStem(imageName);
        if (stem.IsEmpty)
        {
            return false;
        }

        foreach (var name in SelfProcessNames)
        {
            // Exact stem match ignoring case. A name that only starts with a self process name
            // does not match.
            if (stem.Equals(name.AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when the image belongs to the store/library/overlay family — including the eos* overlay renderer
    /// family, whose member names vary by title and therefore prefix-match.
    /// </summary>
    public static bool IsStoreCompanion(string? imageName)
    {
        var stem = ImageStem(imageName);
        if (stem.IsEmpty)
        {
            return false;
        }

        foreach (var name in StoreCompanionNames)
        {
            if (stem.Equals(name.AsSpan(), StringComparison.OrdinalIgnoreCase)
                || imageName!.AsSpan().Trim().Equals(name.AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        // The prefix also catches renderer names that are not in the fixed set.
        return stem.StartsWith(EpicOverlayPrefix, StringComparison.OrdinalIgnoreCase);
    }

    private const string EpicOverlayPrefix = "eosoverlayrenderer";

    private static ReadOnlySpan<char> ImageStem(string? imageName)
    {
        // A null or whitespace name returns the empty span, which every caller treats as no match.
        if (string.IsNullOrWhiteSpace(imageName))
        {
            return default;
        }

        var span = imageName.AsSpan().Trim();
        var dot = span.LastIndexOf('.');
        // Only the last dot-suffix is cut: "obs64.exe" becomes "obs64". With dot > 0, a name
        // starting with its only dot is kept whole.
        return dot > 0 ? span[..dot] : span;
    }

    public static SideAppCategory Classify(string? imageName)
    {
        if (string.IsNullOrWhiteSpace(imageName))
        {
            return SideAppCategory.Unknown;
        }

        // Same stem rule as ImageStem, applied to a string because the dictionary lookup needs
        // one.
        var name = imageName.Trim();
        if (Entries.TryGetValue(name, out var whole))
        {
            return whole;
        }

        var extension = name.LastIndexOf('.');
        if (extension > 0)
        {
            name = name[..extension];
        }

        // Matching ignores case through the dictionary comparer. Names not in the table are
        // Unknown.
        return Entries.TryGetValue(name, out var category) ? category : SideAppCategory.Unknown;
    }
}
