/*
 * Helpers for the desktop sign-in handshake. They build PKCE-style secrets and challenges, and
 * check the configured site origin and the authorization URL the service returns before it is
 * opened. They also parse the raw HTTP request the browser sends back to the loopback listener.
 * Anything outside the narrow expected shape is rejected: invalid configuration or responses throw
 * AccountException, and ParseCallback returns null.
 */
using System.Collections.Frozen;
using System.Security.Cryptography;
using System.Text;

namespace SoldaZa.Presentation.Accounts;

public static class DesktopAuthProtocol
{
    /// <summary>
    /// 32 random bytes encode to 44 base64 characters with one '=' pad. Trimming the pad and
    /// swapping to the URL-safe alphabet leaves 43 characters, which is exactly the length IsSecret
    /// accepts.
    /// </summary>
    public static string RandomSecret() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>
    /// The verifier's ASCII bytes are hashed with SHA-256 and base64url-encoded without padding, as
    /// in the PKCE S256 method. The 32-byte hash also yields 43 characters.
    /// </summary>
    public static string Challenge(string verifier) => Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>
    /// Accepts only a bare HTTPS origin of at most 256 characters: no user info, a path of exactly
    /// "/", no query, no fragment, and no whitespace or backslash. Any other value means the app is
    /// misconfigured.
    /// </summary>
    public static Uri ValidateOrigin(string value)
    {
        if (value.Length > 256 || value.Any(char.IsWhiteSpace) || !Uri.TryCreate(value, UriKind.Absolute, out var uri) ||
            uri.Scheme != Uri.UriSchemeHttps || uri.UserInfo.Length != 0 || uri.AbsolutePath != "/" || uri.Query.Length != 0 || uri.Fragment.Length != 0 || value.Contains('\\'))
        {
            throw new AccountException(AccountFailure.Unconfigured);
        }
        return uri;
    }

    /// <summary>
    /// The URL must be HTTPS on the same authority as the site and use one of the two login paths.
    /// Its raw text must start with that authority and path followed by "?". Its query must hold
    /// exactly request_id and state, both equal to the expected values. requestId must be a
    /// hyphenated GUID and state a well-formed secret. Any mismatch is treated as a bad service
    /// response.
    /// </summary>
    public static Uri ValidateAuthorizationUrl(Uri site, string value, string requestId, string state)
    {
        if (value.Length > 1024 || !Uri.TryCreate(value, UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttps || uri.Authority != site.Authority || uri.UserInfo.Length != 0 || uri.Fragment.Length != 0 || value.Contains('\\') || value.Any(char.IsWhiteSpace) || !value.StartsWith(site.GetLeftPart(UriPartial.Authority) + uri.AbsolutePath + "?", StringComparison.Ordinal) ||
            uri.AbsolutePath is not ("/tr/uygulama-girisi" or "/en/desktop-login") ||
            !Guid.TryParseExact(requestId, "D", out _) || !IsSecret(state) || !TryQuery(uri.Query.TrimStart('?'), out var query) || query.Count != 2 ||
            !query.TryGetValue("request_id", out var actualId) || actualId != requestId || !query.TryGetValue("state", out var actualState) || actualState != state)
        {
            throw new AccountException(AccountFailure.InvalidResponse);
        }
        return uri;
    }

    /// <summary>
    /// Returns the authorization code on success and an empty string when the user denied access
    /// (error=access_denied). It returns null for every other input. The header must be at most 8
    /// KiB of non-NUL ASCII and end with a blank line.
    /// </summary>
    public static string? ParseCallback(string header, int port, string state)
    {
        if (header.Length > 8 * 1024 || !header.EndsWith("\r\n\r\n", StringComparison.Ordinal) || header.Any(c => c > 127 || c == 0)) return null;
        var lines = header.Split("\r\n");
        var request = lines[0].Split(' ');
        // The request line must be exactly "GET /callback?... HTTP/1.1", with the target capped at
        // 1024 characters.
        if (request.Length != 3 || request[0] != "GET" || request[2] != "HTTP/1.1" || !request[1].StartsWith("/callback?", StringComparison.Ordinal) || request[1].Length > 1024) return null;
        var hosts = lines.Skip(1).Where(line => line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase)).ToArray();
        if (hosts.Length != 1 || hosts[0][5..].Trim() != $"127.0.0.1:{port}" || lines.Skip(1).Any(line => line.Length > 0 && (char.IsWhiteSpace(line[0]) || !line.Contains(':')))) return null;
        // [10..] drops "/callback?". The query must have exactly two pairs, one of them a state
        // that matches. The comparison runs in fixed time so its duration does not reveal how many
        // characters matched.
        if (!TryQuery(request[1][10..], out var query) || query.Count != 2 || !query.TryGetValue("state", out var actual) || !IsSecret(actual) || !IsSecret(state) ||
            !CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(actual), Encoding.ASCII.GetBytes(state)))
        {
            return null;
        }
        // With state taking one of the two slots, the other pair is either the code or an error. A
        // code that is not secret-shaped falls through to null.
        if (query.TryGetValue("code", out var code) && IsSecret(code)) return code;
        return query.TryGetValue("error", out var error) && error == "access_denied" ? string.Empty : null;
    }

    /// <summary>
    /// Every '&amp;'-separated part must be exactly name=value, with both sides non-empty and made
    /// only of ASCII letters, digits, '-' or '_'. A repeated name also fails. Nothing is
    /// percent-decoded, so encoded characters are rejected. An empty string yields one part without
    /// '=' and fails.
    /// </summary>
    private static bool TryQuery(string value, out Dictionary<string, string> result)
    {
        result = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var part in value.Split('&'))
        {
            var item = part.Split('=');
            if (item.Length != 2 || item.Any(p => p.Length == 0 || p.Any(c => !char.IsAsciiLetterOrDigit(c) && c is not ('-' or '_'))) || !result.TryAdd(item[0], item[1])) return false;
        }
        return true;
    }
    /// <summary>
    /// Matches the 43-character base64url form produced by RandomSecret and Challenge.
    /// </summary>
    internal static bool IsSecret(string? value) => value is { Length: 43 } && value.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_');

    /// <summary>
    /// Sends the UI language as Accept-Language so the service answers in it; a value that is not a
    /// plain language tag (letters, digits and hyphens, at most 35 characters) is left out.
    /// </summary>
    public static void AddLanguage(System.Net.Http.Headers.HttpRequestHeaders headers, string locale)
    {
        if (locale.Length is > 0 and <= 35 && locale.All(c => char.IsAsciiLetterOrDigit(c) || c == '-'))
            headers.AcceptLanguage.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue(locale));
    }
}
