/*
 * Loads each readable JSON object file in the search directories as a language named after its
 * file, and keeps the "en" table as the fallback. Lookups read an immutable snapshot of the
 * current language, falling through to the fallback table and then to the key itself. SetLanguage
 * swaps the snapshot in one assignment, then raises property notifications and LanguageChanged so
 * bound text and culture-aware formatting refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace SoldaZa.Presentation.Localization;

public sealed record LanguageInfo(string Code, string DisplayName);

public sealed class LocalizationService : INotifyPropertyChanged
{
    /// <summary>
    /// Property name that indexer bindings listen on; raising it makes every bound lookup read
    /// again.
    /// </summary>
    private const string IndexerName = "Item[]";
    private const string FallbackLanguageCode = "en";
    /// <summary>
    /// Keys starting with "_" are metadata and never become translatable strings; only
    /// "_displayName" is read from them.
    /// </summary>
    private const string DisplayNameMetaKey = "_displayName";
    private const string MetaKeyPrefix = "_";

    /// <summary>
    /// Lets locale files carry comments and trailing commas without failing to parse.
    /// </summary>
    private static readonly JsonDocumentOptions JsonReadOptions = new()
    {
        AllowTrailingCommas = true,
        CommentHandling = JsonCommentHandling.Skip
    };

    private static readonly IReadOnlyDictionary<string, string> EmptyStrings =
        new Dictionary<string, string>(StringComparer.Ordinal);

    private readonly IReadOnlyDictionary<string, LoadedLanguage> _languages;
    private readonly IReadOnlyDictionary<string, string> _fallbackStrings;
    /// <summary>
    /// Code, culture and strings travel together, so one assignment switches all three at once.
    /// </summary>
    private Snapshot _current;

    public LocalizationService(IEnumerable<string> searchDirectories)
    {
        _languages = DiscoverLanguages(searchDirectories);
        // With no loaded en.json the fallback is empty, and any key missing from the current
        // language comes back as the key text.
        _fallbackStrings = _languages.TryGetValue(FallbackLanguageCode, out var fallback)
            ? fallback.Strings
            : EmptyStrings;
        AvailableLanguages = _languages.Values
            .Select(language => new LanguageInfo(language.Code, language.DisplayName))
            .OrderBy(language => language.Code, StringComparer.Ordinal)
            .ToList();
        // Starts on "en" even when no such file exists; the snapshot then uses the fallback
        // strings and the "en" culture.
        _current = CreateSnapshot(FallbackLanguageCode);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public event EventHandler? LanguageChanged;

    public IReadOnlyList<LanguageInfo> AvailableLanguages { get; }

    public string CurrentLanguage => _current.Code;

    public CultureInfo Culture => _current.Culture;

    /// <summary>
    /// Example: a key absent from "de" but present in "en" returns the English text; a key absent
    /// from both returns the key string itself.
    /// </summary>
    public string this[string key] => _current.Strings.TryGetValue(key, out var value)
        ? value
        : _fallbackStrings.TryGetValue(key, out var fallback)
            ? fallback
            : key;

    public string Format(string key, params object[] args)
    {
        var snapshot = _current;
        var template = this[key];
        // Without arguments the template is returned unformatted, so literal braces in it are not
        // treated as placeholders.
        if (args.Length == 0)
        {
            return template;
        }

        try
        {
            return string.Format(snapshot.Culture, template, args);
        }
        catch (FormatException)
        {
            return template;
        }
    }

    public void SetLanguage(string code)
    {
        // Unknown codes fall back to "en"; calling SetLanguage("xx") while already on "en" returns
        // here and raises no events.
        var target = _languages.ContainsKey(code) ? code : FallbackLanguageCode;
        if (string.Equals(target, _current.Code, StringComparison.Ordinal))
        {
            return;
        }

        // The snapshot is replaced before any event fires, so handlers already read the new
        // language and culture.
        _current = CreateSnapshot(target);
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IndexerName));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentLanguage)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Culture)));
        LanguageChanged?.Invoke(this, EventArgs.Empty);
    }

    private Snapshot CreateSnapshot(string code)
    {
        // Only an unknown code, such as the constructor's "en" when no en.json loaded, takes the
        // fallback table.
        var strings = _languages.TryGetValue(code, out var language) ? language.Strings : _fallbackStrings;
        return new Snapshot(code, ResolveCulture(code), strings);
    }

    private static Dictionary<string, LoadedLanguage> DiscoverLanguages(IEnumerable<string> searchDirectories)
    {
        var languages = new Dictionary<string, LoadedLanguage>(StringComparer.Ordinal);
        // Directories are read in order, and a later file with the same code replaces an earlier
        // one.
        foreach (var directory in searchDirectories)
        {
            if (!Directory.Exists(directory))
            {
                continue;
            }

            // Not recursive; the code is the file name without extension and is compared
            // ordinally, so "EN.json" and "en.json" are different languages.
            foreach (var path in Directory.EnumerateFiles(directory, "*.json"))
            {
                var code = Path.GetFileNameWithoutExtension(path);
                // A file named just ".json" has an empty code and is skipped.
                if (code.Length == 0)
                {
                    continue;
                }

                var language = TryLoadLanguageFile(path, code);
                if (language is not null)
                {
                    languages[code] = language;
                }
            }
        }

        return languages;
    }

    private static LoadedLanguage? TryLoadLanguageFile(string path, string code)
    {
        try
        {
            using var stream = File.OpenRead(path);
            using var document = JsonDocument.Parse(stream, JsonReadOptions);
            // A root that is an array or a scalar discards the whole file.
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            string? metaDisplayName = null;
            var strings = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var property in document.RootElement.EnumerateObject())
            {
                // Numbers, booleans and nested objects are ignored; only string values become
                // entries.
                if (property.Value.ValueKind != JsonValueKind.String)
                {
                    continue;
                }

                if (property.Name.StartsWith(MetaKeyPrefix, StringComparison.Ordinal))
                {
                    if (string.Equals(property.Name, DisplayNameMetaKey, StringComparison.Ordinal))
                    {
                        metaDisplayName = property.Value.GetString();
                    }

                    continue;
                }

                // A key repeated within one file keeps its last value.
                strings[property.Name] = property.Value.GetString() ?? string.Empty;
            }

            return new LoadedLanguage(code, ResolveDisplayName(code, metaDisplayName), strings);
        }
        catch (Exception exception) when (exception is IOException or JsonException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private static string ResolveDisplayName(string code, string? metaDisplayName)
    {
        // Order is a non-blank _displayName, then the culture's native name, then the bare code.
        if (!string.IsNullOrWhiteSpace(metaDisplayName))
        {
            return metaDisplayName;
        }

        try
        {
            var nativeName = CultureInfo.GetCultureInfo(code).NativeName;
            return string.IsNullOrWhiteSpace(nativeName) ? code : nativeName;
        }
        catch (CultureNotFoundException)
        {
            return code;
        }
    }

    private static CultureInfo ResolveCulture(string code)
    {
        try
        {
            return CultureInfo.GetCultureInfo(code);
        }
        catch (CultureNotFoundException)
        {
            // A code that is not a known culture formats numbers and dates with the invariant
            // culture.
            return CultureInfo.InvariantCulture;
        }
    }

    private sealed record LoadedLanguage(
        string Code,
        string DisplayName,
        IReadOnlyDictionary<string, string> Strings);

    private sealed record Snapshot(
        string Code,
        CultureInfo Culture,
        IReadOnlyDictionary<string, string> Strings);
}
