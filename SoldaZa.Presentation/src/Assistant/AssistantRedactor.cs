/*
 * Masks personal details in text: Windows profile folder names, UNC host names, e-mail, MAC, IPv6
 * and IPv4 addresses, and identity strings given at construction. ForCurrentMachine uses the
 * machine, user and domain names as identities. Redact applies the patterns in a fixed order, then
 * the identities longest first, then cuts the result to a maximum length.
 */
namespace SoldaZa.Presentation.Assistant;

using System.Text.RegularExpressions;

public sealed partial class AssistantRedactor
{
    public const int DefaultMaxChars = 6_000;

    private readonly string[] _identities;

    public AssistantRedactor(IEnumerable<string> identities)
    {
        // Blank values and values shorter than three characters after trimming are dropped,
        // duplicates are removed ignoring case, and longer identities come first so a longer name
        // is replaced whole before a shorter one can match inside it.
        _identities = identities
            .Where(static value => !string.IsNullOrWhiteSpace(value) && value.Trim().Length >= 3)
            .Select(static value => value.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderByDescending(static value => value.Length)
            .ToArray();
    }

    public static AssistantRedactor ForCurrentMachine() => new([
        Environment.MachineName,
        Environment.UserName,
        Environment.UserDomainName
    ]);

    public string Redact(string text, int maxChars = DefaultMaxChars)
    {
        // Group 1 keeps the drive and Users prefix, so only the profile folder name is masked.
        var redacted = ProfilePath().Replace(text, "$1<user>");
        redacted = UncHost().Replace(redacted, "$1<host>");
        redacted = Email().Replace(redacted, "<email>");
        // Runs before the IPv6 patterns because a colon-separated MAC also fits Ipv6Full's four to
        // seven groups and would otherwise become <ip>.
        redacted = Mac().Replace(redacted, "<mac>");
        redacted = Ipv6Full().Replace(redacted, "<ip>");
        // A bare :: is only two characters and is kept, so only real compressed addresses such as
        // fe80::1 are masked.
        redacted = Ipv6Compressed().Replace(redacted, static match => match.Length > 2 ? "<ip>" : match.Value);
        redacted = Ipv4().Replace(redacted, "<ip>");
        foreach (var identity in _identities)
        {
            // The lookarounds need a non-letter, non-digit on each side, so an identity inside a
            // longer word is left as is; matching ignores case, and a match running past 200 ms
            // throws RegexMatchTimeoutException.
            redacted = Regex.Replace(
                redacted,
                @"(?<![\p{L}\p{N}])" + Regex.Escape(identity) + @"(?![\p{L}\p{N}])",
                "<redacted>",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant,
                TimeSpan.FromMilliseconds(200));
        }
        // The limit applies to the redacted text and the suffix is added after the cut, so 6,500
        // characters with the default become the first 6,000 plus …[truncated].
        return redacted.Length <= maxChars
            ? redacted
            : redacted[..maxChars] + "…[truncated]";
    }

    [GeneratedRegex(@"([A-Za-z]:[\\/]+(?:Users|Documents and Settings)[\\/]+)[^\\/""'<>|\r\n]+", RegexOptions.IgnoreCase)]
    private static partial Regex ProfilePath();

    /// <summary>
    /// Keeps the two or four leading backslashes and masks the host name, but only when another
    /// backslash follows and the start of text, whitespace, a quote, parenthesis, equals sign,
    /// comma or bracket comes before.
    /// </summary>
    [GeneratedRegex(@"(?<=^|[\s""'(=,\[])(\\{4}|\\{2})[A-Za-z0-9][A-Za-z0-9._-]*(?=\\)")]
    private static partial Regex UncHost();

    [GeneratedRegex(@"[A-Za-z0-9._%+-]+@[A-Za-z0-9-]+(?:\.[A-Za-z0-9-]+)*\.[A-Za-z]{2,}")]
    private static partial Regex Email();

    [GeneratedRegex(@"(?<![\w:-])(?:[0-9A-Fa-f]{2}[:-]){5}[0-9A-Fa-f]{2}(?![\w:-])")]
    private static partial Regex Mac();

    [GeneratedRegex(@"(?<![\w:])(?:[0-9A-Fa-f]{1,4}:){4,7}[0-9A-Fa-f]{1,4}(?![\w:])")]
    private static partial Regex Ipv6Full();

    [GeneratedRegex(@"(?<![\w:])(?:[0-9A-Fa-f]{1,4}(?::[0-9A-Fa-f]{1,4}){0,6})?::(?:[0-9A-Fa-f]{1,4}(?::[0-9A-Fa-f]{1,4}){0,6})?(?![\w:])")]
    private static partial Regex Ipv6Compressed();

    /// <summary>
    /// Each part must be 0 to 255, and no digit or dot may touch either end, so a longer dotted run
    /// such as 1.2.3.4.5 is left unmasked.
    /// </summary>
    [GeneratedRegex(@"(?<![\d.])(?:25[0-5]|2[0-4]\d|1?\d?\d)(?:\.(?:25[0-5]|2[0-4]\d|1?\d?\d)){3}(?![\d.])")]
    private static partial Regex Ipv4();
}
