using System.Text.Json;

namespace SoldaZa.Presentation.Boost;

/// <summary>
/// Keeps the learned <see cref="BoostProfiles"/> in a JSON file, by default
/// %LOCALAPPDATA%\SoldaZa\boost-profiles.json beside the Boost logs. A missing or damaged file
/// loads as no profiles; a failed save leaves the previous file in place.
/// </summary>
public sealed class BoostProfileStore
{
    private readonly string _path;

    public BoostProfileStore(string path)
    {
        _path = path;
    }

    public static string DefaultPath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SoldaZa", "boost-profiles.json");

    public BoostProfiles Load()
    {
        try
        {
            if (!File.Exists(_path)) return new BoostProfiles();
            var profiles = JsonSerializer.Deserialize<BoostProfiles>(File.ReadAllText(_path)) ?? new BoostProfiles();
            profiles.Games = (profiles.Games ?? []).Where(game => game is { GameName: not null, GameNormalizedPath: not null, Targets: not null }).ToList();
            return profiles;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException or NotSupportedException)
        {
            return new BoostProfiles();
        }
    }

    public void Save(BoostProfiles profiles) => WriteReplacing(_path, JsonSerializer.Serialize(profiles), "boost_profiles");

    /// <summary>
    /// Writes a temporary file beside the target and moves it over, so readers never see half a
    /// file; a failure is noted and leaves the previous file in place.
    /// </summary>
    internal static void WriteReplacing(string path, string text, string area)
    {
        var temporary = path + ".tmp";
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            File.WriteAllText(temporary, text);
            File.Move(temporary, path, overwrite: true);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            DiagnosticTrail.Note(area, "save failed: " + exception.GetType().Name);
        }
    }

    /// <summary>
    /// The form image paths are compared in: trimmed of blanks and quotes, and made canonical when
    /// fully qualified. Blank or unreadable input gives an empty string.
    /// </summary>
    public static string NormalizePath(string? path)
    {
        var trimmed = (path ?? string.Empty).Trim().Trim('"').Trim();
        if (trimmed.Length == 0) return string.Empty;
        try
        {
            return Path.IsPathFullyQualified(trimmed) ? Path.GetFullPath(trimmed) : trimmed;
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return string.Empty;
        }
    }
}
