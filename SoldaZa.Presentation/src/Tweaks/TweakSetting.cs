/*
 * Holds a registry value as either a DWORD or text; the factories set the unused field to 0 or an
 * empty string.
 */
using System.Globalization;

namespace SoldaZa.Presentation.Tweaks;

//Presentation's own view of a registry value, kept independent of protobuf.
public readonly record struct TweakSetting
{
    TweakSetting(TweakValueKind kind, uint dword, string text)
    {
        Kind = kind;
        Dword = dword;
        Text = text;
    }

    public TweakValueKind Kind { get; }
    public uint Dword { get; }
    public string Text { get; }

    public static TweakSetting OfDword(uint value) => new(TweakValueKind.Dword, value, string.Empty);
    public static TweakSetting OfText(string value) => new(TweakValueKind.Text, 0, value);

    public bool SameKind(TweakSetting other) => Kind == other.Kind;

    /// <summary>
    /// Numbers show as invariant-culture decimal digits, so 1 displays as "1" whatever the user's
    /// locale.
    /// </summary>
    public string Display => Kind == TweakValueKind.Dword
        ? Dword.ToString("D", CultureInfo.InvariantCulture)
        : Text;
}
