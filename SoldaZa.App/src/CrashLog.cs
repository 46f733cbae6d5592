/*
 * Appends timestamped exception records to a crash log under local application data, deleting the
 * file first once it grows past MaxBytes. Any failure is swallowed, so callers never see an
 * exception from logging.
 */
using System.IO;

namespace SoldaZa.App;

internal static class CrashLog
{
    private const long MaxBytes = 1_000_000;
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SoldaZa",
        "crash.log");

    public static void Write(string source, Exception? exception)
    {
        if (exception is null)
        {
            return;
        }

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);

            // This is deletion, not rotation: earlier entries are lost entirely.
            if (File.Exists(FilePath) && new FileInfo(FilePath).Length > MaxBytes)
            {
                File.Delete(FilePath);
            }

            File.AppendAllText(
                FilePath,
                $"{DateTimeOffset.Now:O} [{source}] {exception.GetType().FullName} " +
                $"HResult=0x{exception.HResult:X8}{Environment.NewLine}{exception}{Environment.NewLine}{Environment.NewLine}");
        }
        catch (Exception)
        {
        }
    }
}
