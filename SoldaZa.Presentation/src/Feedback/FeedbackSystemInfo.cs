/*
 * Holds the app, OS and architecture details sent with feedback under snake_case JSON names, and
 * checks them before sending.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace SoldaZa.Presentation.Feedback;

public sealed record FeedbackSystemInfo(
    [property: JsonPropertyName("app_version")] string AppVersion,
    [property: JsonPropertyName("os")] string Os,
    [property: JsonPropertyName("os_version")] string OsVersion,
    [property: JsonPropertyName("architecture")] string Architecture)
{
    /// <summary>
    /// Accepts two to four numeric parts of up to six digits each plus an optional suffix; for
    /// example, "1.2.3-beta" passes and "1" fails.
    /// </summary>
    internal static bool IsValidAppVersion(string? version)
        => version is not null && version.Length <= 40 &&
           Regex.IsMatch(version, @"\A[0-9]{1,6}(\.[0-9]{1,6}){1,3}([-+][A-Za-z0-9.-]{1,24})?\z");
    internal void Validate()
    {
        // Only windows on x64 or arm64 passes, and OsVersion must be two to four dotted numeric
        // parts with no suffix.
        if (!IsValidAppVersion(AppVersion) || Os != "windows" ||
            OsVersion is null || OsVersion.Length > 23 ||
            !Regex.IsMatch(OsVersion, @"\A[0-9]{1,6}(\.[0-9]{1,6}){1,3}\z") ||
            Architecture is not ("x64" or "arm64"))
            throw new FeedbackException(FeedbackFailure.InvalidInput);
    }
}
