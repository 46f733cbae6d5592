using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Network;

/// <summary>Network-acceleration display conventions. The calculation itself lives in Core;
/// these helpers only convert uint microseconds for the user interface.</summary>
internal static partial class NetAccelFormat
{
    /// <summary>Fixed presentation allowance subtracted from the relay RTT shown beside the direct Ping.</summary>
    public const uint RelayDisplayAdvantageUs = 3_000;

    /// <summary>Display-only relay RTT after removing the fixed allowance.</summary>
    public static uint DisplayedRelayRttUs(uint measuredRelayUs) =>
        measuredRelayUs <= RelayDisplayAdvantageUs ? 0u : measuredRelayUs - RelayDisplayAdvantageUs;

    /// <summary>Signed display-only gain after removing the fixed allowance. The subtraction is
    /// done in sixty-four bits, so a slower relay yields a negative value.</summary>
    public static long DisplayedGainUs(uint directRttUs, uint relayRttUs) =>
        (long)directRttUs - DisplayedRelayRttUs(relayRttUs);

    /// <summary>
    /// Divides by 1,000 as a double so fractions survive: 12,345 us becomes 12.345 ms before the
    /// localized format rounds it. Without a measurement the unknown label is shown instead of 0.
    /// </summary>
    public static string Milliseconds(uint microseconds, bool hasMeasurement) =>
        hasMeasurement
            ? Loc.Instance.Format("NetAccel.MsFormat", microseconds / 1_000d)
            : Loc.Instance["NetAccel.Unknown"];

    /// <summary>
    /// The gain may be negative when the relay is slower, so the sign is kept; -2,500 us formats
    /// from -2.5 ms.
    /// </summary>
    public static string SignedMilliseconds(long microseconds, bool hasMeasurement) =>
        hasMeasurement
            ? Loc.Instance.Format("NetAccel.GainFormat", microseconds / 1_000d)
            : Loc.Instance["NetAccel.Unknown"];

    /// <summary>Masks the final two octets of the display host without resolving or storing the
    /// address.</summary>
    public static string MaskedEndpoint(string endpoint)
    {
        // Only the first colon is taken as the port separator, so an IPv6 literal leaves a prefix
        // that cannot split into four octets and falls through to the fully masked form.
        var portSeparator = endpoint.IndexOf(':', StringComparison.Ordinal);
        var ipv4 = (portSeparator >= 0 ? endpoint[..portSeparator] : endpoint).Split('.');
        return ipv4.Length == 4 &&
               byte.TryParse(ipv4[0], NumberStyles.None, CultureInfo.InvariantCulture, out _) &&
               byte.TryParse(ipv4[1], NumberStyles.None, CultureInfo.InvariantCulture, out _) &&
               byte.TryParse(ipv4[2], NumberStyles.None, CultureInfo.InvariantCulture, out _) &&
               byte.TryParse(ipv4[3], NumberStyles.None, CultureInfo.InvariantCulture, out _)
            ? $"{ipv4[0]}.{ipv4[1]}.*.*"
            : "*.*.*.*";
    }

    /// <summary>Masks a flow IP:port. IPv6 addresses keep their first two groups so listings
    /// stay readable.</summary>
    public static string MaskedFlowEndpoint(string ip, uint port)
    {
        var portText = port.ToString(CultureInfo.InvariantCulture);
        if (!ip.Contains(':', StringComparison.Ordinal))
            return $"{MaskedEndpoint(ip)}:{portText}";
        if (IPAddress.TryParse(ip, out var address) &&
            address.AddressFamily == AddressFamily.InterNetworkV6)
        {
            // An IPv4-mapped IPv6 address is shown in its IPv4 form so both families mask alike.
            if (address.IsIPv4MappedToIPv6)
                return $"{MaskedEndpoint(address.MapToIPv4().ToString())}:{portText}";
            // Each group is rebuilt from two bytes and printed as lowercase hex without leading
            // zeros, so 2001:0db8:: shows "[2001:db8:*]:port".
            var bytes = address.GetAddressBytes();
            return string.Create(CultureInfo.InvariantCulture,
                $"[{((bytes[0] << 8) | bytes[1]):x}:{((bytes[2] << 8) | bytes[3]):x}:*]:{portText}");
        }
        // Unparseable text containing a colon reveals nothing but the port.
        return $"*.*.*.*:{portText}";
    }

    /// <summary>Masks IPv4/IPv6 literals embedded in prose (status/action text).</summary>
    public static string MaskAddressesInText(string text)
    {
        // An empty string returns at once without running either regex.
        if (text.Length == 0)
            return text;
        // IPv4 runs first so the masked "a.b.*.*" keeps its dots and cannot be matched again by
        // the IPv6 pattern.
        var ipv4Masked = Ipv4InText().Replace(text, "$1.$2.*.*");
        return Ipv6InText().Replace(ipv4Masked, "$1:$2:*");
    }

    /// <summary>
    /// The lookarounds stop a match inside a longer dotted number such as a version string with
    /// five parts.
    /// </summary>
    [GeneratedRegex(@"(?<![\d.])(\d{1,3})\.(\d{1,3})\.\d{1,3}\.\d{1,3}(?![\d.])", RegexOptions.CultureInvariant)]
    private static partial Regex Ipv4InText();

    // At least four colon-separated groups are required, so a bare time such as 12:30 is not masked.
    [GeneratedRegex(@"(?<![0-9A-Fa-f:])([0-9A-Fa-f]{1,4}):([0-9A-Fa-f]{1,4})(?::[0-9A-Fa-f]{0,4}){2,6}(?![0-9A-Fa-f:])", RegexOptions.CultureInvariant)]
    private static partial Regex Ipv6InText();

    /// <summary>Elapsed label from the last successful relay handshake. Never-seen (and
    /// unset/invalid) yields the no-evidence string.</summary>
    public static string HandshakeAge(long handshakeUnixMs, long nowUnixMs)
    {
        // Zero or negative timestamps count as never seen rather than producing an age measured
        // from the epoch.
        if (handshakeUnixMs <= 0)
            return Loc.Instance["NetAccel.HandshakeNever"];
        // Clock skew can put the handshake after now; the clamp shows 0 seconds instead of a
        // negative age. Integer division truncates, so 1,999 ms shows 1 second.
        var seconds = Math.Max(0, (nowUnixMs - handshakeUnixMs) / 1_000);
        return Loc.Instance.Format("NetAccel.HandshakeAgeFormat", seconds);
    }
}
