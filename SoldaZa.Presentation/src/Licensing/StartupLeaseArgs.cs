/*
 * Turns command-line arguments into a startup lease hex string, taken from a "--lease" value or
 * from a file read through the supplied reader. Resolve scans every argument, and the last lease
 * flag wins even when it failed.
 */
namespace SoldaZa.Presentation.Licensing;

/// <summary>Startup lease's official parsing stage result.</summary>
public sealed record StartupLeaseResult(string LeaseHex, StartupLeaseError Error, string ErrorDetail)
{
    public static readonly StartupLeaseResult Empty = new(string.Empty, StartupLeaseError.None, string.Empty);
}

/// <summary>Strict startup lease parsing: precedence rules, text as hex, everything else as binary. Never reads registry.</summary>
public static class StartupLeaseArgs
{
    public const string LeaseFlag = "--lease";
    public const string LeaseFileFlag = "--lease-file";

    /// <summary>
    /// A flag followed by nothing or by another "--" token records MissingValue, and that token is
    /// still checked as a flag. For example, "--lease --lease-file x" ends with the file's result.
    /// </summary>
    public static StartupLeaseResult Resolve(IReadOnlyList<string> args, Func<string, byte[]> readFile)
    {
        StartupLeaseResult result = StartupLeaseResult.Empty;
        for (int index = 0; index < args.Count; index++)
        {
            bool isDirect = string.Equals(args[index], LeaseFlag, StringComparison.Ordinal);
            bool isFile = string.Equals(args[index], LeaseFileFlag, StringComparison.Ordinal);
            if (!isDirect && !isFile) continue;

            string? value = index + 1 < args.Count ? args[index + 1] : null;
            if (value is null || value.StartsWith("--", StringComparison.Ordinal))
            {
                result = new(string.Empty, StartupLeaseError.MissingValue, args[index]);
                continue;
            }
            // Skips the consumed value so it is not rescanned as a flag.
            index++;
            result = isDirect
                ? new(value.Trim(), StartupLeaseError.None, string.Empty)
                : FromFile(value, readFile);
        }
        return result;
    }

    private static StartupLeaseResult FromFile(string path, Func<string, byte[]> readFile)
    {
        byte[] bytes;
        // Any exception from the reader becomes FileUnreadable.
        try { bytes = readFile(path); }
        catch (Exception) { return new(string.Empty, StartupLeaseError.FileUnreadable, path); }
        // Bytes "ab 12\n" give "ab12", while bytes 0x01 0xFF give "01FF". An empty or
        // whitespace-only file gives "" and is reported as FileUnreadable.
        string hex = TryAsHexText(bytes) ?? Convert.ToHexString(bytes);
        return hex.Length == 0 ? new(string.Empty, StartupLeaseError.FileUnreadable, path) : new(hex, StartupLeaseError.None, string.Empty);
    }

    /// <summary>
    /// Returns null at the first byte that is neither whitespace nor an ASCII hex digit; letter
    /// case is kept.
    /// </summary>
    private static string? TryAsHexText(byte[] bytes)
    {
        var builder = new System.Text.StringBuilder(bytes.Length);
        foreach (byte value in bytes)
        {
            if (value is (byte)'\t' or (byte)'\n' or (byte)'\r' or (byte)' ') continue;
            bool isHex = value is >= (byte)'0' and <= (byte)'9' ||
                         value is >= (byte)'a' and <= (byte)'f' ||
                         value is >= (byte)'A' and <= (byte)'F';
            if (!isHex) return null;
            builder.Append((char)value);
        }
        return builder.ToString();
    }
}
