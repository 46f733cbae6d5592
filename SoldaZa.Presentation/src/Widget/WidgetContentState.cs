/*
 * Shortens CPU and GPU names for display and splits formatted metric values into number and unit
 * text. Each name is trimmed and its trademark marks removed, then it is shortened only when it
 * starts with a known vendor prefix; if no prefix matches, or nothing is left after shortening,
 * the trimmed input is returned instead. Font choices map to family names, and undefined font
 * values are normalized to Segoe UI both in code and when reading or writing the integer JSON
 * form.
 */
namespace SoldaZa.Presentation.Widget;

internal static class WidgetDisplayText {
  public static string CpuName(string name) {
    var trimmed = name.Trim();
    if (trimmed.Length == 0) return "CPU";
    // Names longer than 512 characters skip the regex work and are returned only trimmed.
    if (trimmed.Length > MaxFormattedNameLength) return trimmed;

    var simplified = WithoutTrademarks(trimmed);
    // A name without a recognized vendor prefix keeps its trademark marks, because the trimmed
    // original is returned.
    if (!CpuVendorPrefix.IsMatch(simplified)) return trimmed;

    simplified = CpuVendorPrefix.Replace(simplified, string.Empty);
    simplified = NameWhitespace.Replace(simplified, " ");
    // Drops "Core " before an i3/i5/i7/i9 model with a hyphen, so "Core i7-9700K" becomes
    // "i7-9700K", while "Core Ultra 7" is kept.
    if (simplified.Length > 7 && simplified.StartsWith("Core ", StringComparison.OrdinalIgnoreCase) &&
        simplified[5] is 'I' or 'i' && simplified[6] is '3' or '5' or '7' or '9' && simplified[7] == '-')
      simplified = simplified[5..];
    // Example: "Intel(R) Core(TM) i5-8250U CPU @ 1.60GHz" becomes "Intel Core i5-8250U CPU @
    // 1.60GHz", then "Core i5-8250U CPU @ 1.60GHz", then "i5-8250U CPU @ 1.60GHz", and finally
    // "i5-8250U".
    simplified = CpuDescriptionSuffix.Replace(simplified, string.Empty).Trim();

    return simplified.Length == 0 ? trimmed : simplified;
  }

  public static string GpuName(string name) {
    var trimmed = name.Trim();
    if (trimmed.Length == 0) return "GPU";
    if (trimmed.Length > MaxFormattedNameLength) return trimmed;

    var simplified = WithoutTrademarks(trimmed);
    if (!GpuVendorPrefix.IsMatch(simplified)) return trimmed;

    // Example: "NVIDIA GeForce RTX 3060" becomes "RTX 3060", and runs of whitespace collapse to
    // single spaces.
    simplified = NameWhitespace.Replace(GpuVendorPrefix.Replace(simplified, string.Empty), " ").Trim();
    return simplified.Length == 0 ? trimmed : simplified;
  }

  public static string NumberText(WidgetMetric metric, string value) {
    var suffixStart = UnitStart(metric, value);
    return suffixStart < 0 ? value : value[..suffixStart];
  }

  public static string UnitText(WidgetMetric metric, string value) {
    var suffixStart = UnitStart(metric, value);
    return suffixStart < 0 ? string.Empty : value[suffixStart..];
  }

  private static int UnitStart(WidgetMetric metric, string value) {
    var unit = metric switch {
      WidgetMetric.CpuUsage or WidgetMetric.GpuUsage or WidgetMetric.Responsiveness => "%",
      WidgetMetric.Fps or WidgetMetric.OnePercentLowFps => "FPS",
      WidgetMetric.CpuClock or WidgetMetric.CpuPeakClock => "GHz",
      WidgetMetric.GpuCoreClock or WidgetMetric.GpuMemoryClock => "MHz",
      WidgetMetric.CpuTemperature or WidgetMetric.CpuTemperature1m or WidgetMetric.CpuTemperature10m or
      WidgetMetric.GpuTemperature or WidgetMetric.GpuTemperature1m or WidgetMetric.GpuTemperature10m => "°C",
      _ => null
    };
    // The unit is matched ordinally and is case-sensitive; metrics without a listed unit, and
    // values not ending in it, give -1, so the whole value is the number and the unit is empty.
    if (unit is null || !value.EndsWith(unit, StringComparison.Ordinal)) return -1;

    // Backs up over whitespace before the unit, so the number excludes it and the unit keeps it:
    // "45 %" gives "45" and " %".
    var suffixStart = value.Length - unit.Length;
    while (suffixStart > 0 && char.IsWhiteSpace(value[suffixStart - 1])) suffixStart--;
    // A value made of only the unit, with or without leading spaces, reaches 0 and is reported as
    // -1.
    return suffixStart > 0 ? suffixStart : -1;
  }

  private static string WithoutTrademarks(string name) => name
    .Replace("(R)", string.Empty, StringComparison.OrdinalIgnoreCase)
    .Replace("(TM)", string.Empty, StringComparison.OrdinalIgnoreCase)
    .Replace("®", string.Empty, StringComparison.Ordinal)
    .Replace("™", string.Empty, StringComparison.Ordinal);

  private const int MaxFormattedNameLength = 512;
  private const System.Text.RegularExpressions.RegexOptions NameOptions =
    System.Text.RegularExpressions.RegexOptions.IgnoreCase |
    System.Text.RegularExpressions.RegexOptions.CultureInvariant |
    System.Text.RegularExpressions.RegexOptions.NonBacktracking;

  /// <summary>
  /// An optional generation prefix such as "12th Gen " is accepted only before Intel, and trailing
  /// whitespace is required after the vendor.
  /// </summary>
  private static readonly System.Text.RegularExpressions.Regex CpuVendorPrefix = new(
    @"^(?:(?:[0-9]{1,2}(?:st|nd|rd|th)\s+Gen\s+)?Intel|AMD)\s+", NameOptions);
  private static readonly System.Text.RegularExpressions.Regex GpuVendorPrefix = new(
    @"^(?:NVIDIA(?:\s+GeForce)?|AMD|Intel)\s+", NameOptions);
  /// <summary>
  /// Removes one of three endings anchored at the end: an "@ clock GHz/MHz" part with an optional
  /// "CPU" before it, "n-Core(s)" with an optional "Processor" after it, or a bare "Processor".
  /// </summary>
  private static readonly System.Text.RegularExpressions.Regex CpuDescriptionSuffix = new(
    @"(?:\s+CPU)?\s*@\s*[0-9]+(?:[.,][0-9]+)?\s*[GM]Hz$|\s+[0-9]{1,3}-Cores?(?:\s+Processor)?$|\s+Processor$",
    NameOptions);
  private static readonly System.Text.RegularExpressions.Regex NameWhitespace = new(
    @"\s+", System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.NonBacktracking);
}

public sealed record WidgetFontOption(WidgetFont Id, string FamilyName);

public static class WidgetFontPolicy {
  public static WidgetFont Normalize(WidgetFont font) => Enum.IsDefined(font) ? font : WidgetFont.SegoeUi;

  public static WidgetFontOption Resolve(WidgetFont font) =>
    Options.First(option => option.Id == Normalize(font));

  public static IReadOnlyList<WidgetFontOption> Options { get; } = Array.AsReadOnly(new[] {
    new WidgetFontOption(WidgetFont.SegoeUi, "Segoe UI"),
    new WidgetFontOption(WidgetFont.Bahnschrift, "Bahnschrift"),
    new WidgetFontOption(WidgetFont.Consolas, "Consolas"),
    new WidgetFontOption(WidgetFont.Tahoma, "Tahoma"),
    new WidgetFontOption(WidgetFont.Verdana, "Verdana")
  });
}

/// <summary>
/// Requires an integer token so a renamed future member or corrupt token cannot become
/// a valid but surprising font identifier.
/// </summary>
public sealed class WidgetFontJsonConverter : System.Text.Json.Serialization.JsonConverter<WidgetFont> {
  /// <summary>
  /// Lets a JSON null reach Read, where it falls back to Segoe UI.
  /// </summary>
  public override bool HandleNull => true;

  public override WidgetFont Read(
    ref System.Text.Json.Utf8JsonReader reader,
    Type typeToConvert,
    System.Text.Json.JsonSerializerOptions options) {
    if (reader.TokenType == System.Text.Json.JsonTokenType.Number &&
        reader.TryGetInt32(out var token)) return WidgetFontPolicy.Normalize((WidgetFont)token);
    // Consumes the whole rejected token, including nested objects or arrays, so the reader stays
    // positioned after this value; strings and non-Int32 numbers such as 1.5 also end here.
    reader.Skip();
    return WidgetFont.SegoeUi;
  }

  /// <summary>
  /// Undefined values are written as Segoe UI's number.
  /// </summary>
  public override void Write(
    System.Text.Json.Utf8JsonWriter writer, WidgetFont value, System.Text.Json.JsonSerializerOptions options) =>
    writer.WriteNumberValue((int)WidgetFontPolicy.Normalize(value));
}
