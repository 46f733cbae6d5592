using System.Text.Json;

namespace SoldaZa.Installer;

/// <summary>
/// The update hand-off record (handoff.json) that names the job, the version to install and the
/// installer process that may apply it. UpdateSession compares two reads of it for equality.
/// </summary>
public sealed record Handoff(
    string JobId,
    string TargetVersion,
    uint InstallerPid,
    ulong InstallerStartTime,
    long InstallerSize,
    string InstallerSha256)
{
    /// <summary>
    /// Reads schema 1 and accepts it only for the version this bundle installs. Any missing or
    /// malformed field throws InvalidDataException.
    /// </summary>
    public static Handoff Parse(byte[] bytes, string version)
    {
        if (bytes.Length > 65536) throw new InvalidDataException("Oversized handoff");
        Handoff handoff;
        try
        {
            using var document = JsonDocument.Parse(bytes);
            var root = document.RootElement;
            if (root.GetProperty("schema").GetInt32() != 1) throw new InvalidDataException("Unknown handoff schema");
            handoff = new Handoff(
                root.GetProperty("jobId").GetString(),
                root.GetProperty("targetVersion").GetString(),
                root.GetProperty("installerPid").GetUInt32(),
                root.GetProperty("installerStartTime").GetUInt64(),
                root.GetProperty("installerSize").GetInt64(),
                root.GetProperty("installerSha256").GetString());
        }
        catch (Exception error) when (error is JsonException or KeyNotFoundException or InvalidOperationException or FormatException)
        {
            throw new InvalidDataException("Invalid handoff", error);
        }
        // The hash is SHA-256 as 64 hex digits.
        if (string.IsNullOrEmpty(handoff.JobId) || handoff.TargetVersion != version ||
            handoff.InstallerPid == 0 || handoff.InstallerStartTime == 0 || handoff.InstallerSize <= 0 ||
            handoff.InstallerSha256 is not { Length: 64 } hash || !hash.All(char.IsAsciiHexDigit))
            throw new InvalidDataException("Invalid handoff");
        return handoff;
    }
}
