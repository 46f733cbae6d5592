using System.Security;
using System.Text.Json;
using System.Text.Json.Serialization;
using SoldaZa.Presentation.Widget;

namespace SoldaZa.Presentation;

/// <summary>
/// The desktop program's own preferences, one JSON file per user. Each screen loads the whole
/// object, changes its own fields and saves it back, so the fields of the other screens survive.
/// </summary>
public sealed class UiSettings
{
    /// <summary>Null until the user picks a language; the system UI language applies then.</summary>
    public string? Language { get; set; }
    public bool? NavExpanded { get; set; }
    public MinimizeTarget? MinimizeTarget { get; set; }
    public bool StartupRegistrationInitialized { get; set; }
    public GridLayoutSettings? ProcessGrid { get; set; }
    public AssistantIconPositionSettings? AssistantIcon { get; set; }
    public bool AutoFeedbackEnabled { get; set; }
    public bool BoostEnabled { get; set; }
    public bool SmartRouteEnabled { get; set; }
    public bool UltraBoostEnabled { get; set; }
    public bool SkipGpuTuning { get; set; }
    public bool ReduceGpuAfterGameCrash { get; set; }
    public bool RestoreMonitoringOffAfterBoost { get; set; }
    public bool WindowsMemoryEnabled { get; set; } = true;
    public bool BrowserMemoryEnabled { get; set; }
    public bool BrowserSetupAcknowledged { get; set; }
    public string MemoryExcludedApplications { get; set; } = string.Empty;
    public LineCapacitySettings? LineCapacity { get; set; }
    public string? AiModel { get; set; }
    public long? PromotionFirstSeenAtUnixMs { get; set; }
    public WidgetSettings Widget { get; set; } = new();
}

/// <summary>Column order, widths and sort of the process grid.</summary>
public sealed class GridLayoutSettings
{
    public List<GridColumnLayout>? Columns { get; set; }
    public string? SortMemberPath { get; set; }
    public bool SortDescending { get; set; }
}

public sealed class GridColumnLayout
{
    public int Index { get; set; }
    public int DisplayIndex { get; set; }
    public double Width { get; set; }
    public bool IsStar { get; set; }
}

/// <summary>Assistant icon offset in DIPs from the window edges it is anchored to.</summary>
public sealed record AssistantIconPositionSettings
{
    public bool FromRight { get; init; }
    public double Horizontal { get; init; }
    public bool FromBottom { get; init; }
    public double Vertical { get; init; }

    /// <summary>Offsets must be finite and not negative; anything else was not written by the layout.</summary>
    [JsonIgnore]
    public bool IsValid => double.IsFinite(Horizontal) && Horizontal >= 0 && double.IsFinite(Vertical) && Vertical >= 0;
}

/// <summary>The last measured line capacity, in Mbit/s.</summary>
public sealed class LineCapacitySettings
{
    public double DownloadMbps { get; set; }
    public double UploadMbps { get; set; }
    public long MeasuredAtUnixMs { get; set; }
}

/// <summary>Outcome of <see cref="UiSettingsStore.TrySave"/>; ErrorType names the exception of a failed write.</summary>
public readonly record struct UiSettingsSaveResult(bool Succeeded, string? ErrorType = null);

public sealed class UiSettingsStore
{
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    private readonly object _gate = new();

    public UiSettingsStore(string path)
    {
        FilePath = path;
    }

    public static string DefaultPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SoldaZa",
        "settings.json");

    public static UiSettingsStore Default { get; } = new(DefaultPath);

    public string FilePath { get; }

    /// <summary>
    /// A missing or damaged file gives the defaults; a file that cannot be read throws
    /// (IOException, UnauthorizedAccessException, ...), so callers never overwrite it blindly.
    /// </summary>
    public UiSettings Load()
    {
        string text;
        lock (_gate)
        {
            if (!File.Exists(FilePath)) return new UiSettings();
            text = File.ReadAllText(FilePath);
        }
        try
        {
            var settings = JsonSerializer.Deserialize<UiSettings>(text, Options) ?? new UiSettings();
            settings.Widget ??= new WidgetSettings();
            settings.MemoryExcludedApplications ??= string.Empty;
            return settings;
        }
        catch (JsonException)
        {
            return new UiSettings();
        }
    }

    /// <summary>Writes through a temporary file, so a failed write leaves the previous file whole.</summary>
    public void Save(UiSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        var json = JsonSerializer.Serialize(settings, Options);
        lock (_gate)
        {
            var temp = FilePath + ".tmp";
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath))!);
            File.WriteAllText(temp, json);
            File.Move(temp, FilePath, overwrite: true);
        }
    }

    public UiSettingsSaveResult TrySave(UiSettings settings)
    {
        try
        {
            Save(settings);
            return new UiSettingsSaveResult(true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or SecurityException
                                       or NotSupportedException)
        {
            return new UiSettingsSaveResult(false, ex.GetType().Name);
        }
    }
}
