/*
 * Checks the command-line readers used at startup. AppLaunchOptions.Prepare maps --startup in any
 * case, or --start-in-tray, to a tray start, and only --startup calls the priority setter with
 * BelowNormal. A Win32Exception from the setter still gives a tray start and sets the second
 * option, while an ArgumentException propagates.
 */
using System.ComponentModel;
using System.Diagnostics;
using SoldaZa.App;
using SoldaZa.Presentation.Licensing;

namespace SoldaZa.Tests.App;

/// <summary>The start arguments App.OnStartup reads before it builds the main window.</summary>
public class StartupArgumentsTests
{
    [Fact]
    public void AWindowsStartLowersPriorityAndStartsInTrayEvenWhenThePriorityIsDenied()
    {
        var set = new List<ProcessPriorityClass>();
        Assert.Equal(new AppLaunchOptions(true, false), AppLaunchOptions.Prepare(["--STARTUP"], set.Add));
        Assert.Equal([ProcessPriorityClass.BelowNormal], set);

        Assert.Equal(new AppLaunchOptions(true, false), AppLaunchOptions.Prepare(["--start-in-tray"], set.Add));
        Assert.Single(set);
        Assert.Equal(new AppLaunchOptions(false, false), AppLaunchOptions.Prepare([], set.Add));

        Assert.Equal(new AppLaunchOptions(true, true),
            AppLaunchOptions.Prepare(["--startup"], _ => throw new Win32Exception(5)));
        Assert.Throws<ArgumentException>(() => AppLaunchOptions.Prepare(["--startup"], _ => throw new ArgumentException()));
    }

    [Fact]
    public void TheLastLeaseArgumentWinsAndABadOneOnlyReportsItself()
    {
        var files = new Dictionary<string, byte[]> { ["hex.txt"] = "ab cd\r\n"u8.ToArray(), ["bin"] = [0x01, 0xFF], ["blank"] = " \n"u8.ToArray() };
        byte[] Read(string path) => files.TryGetValue(path, out var bytes) ? bytes : throw new IOException();

        Assert.Equal(StartupLeaseResult.Empty, StartupLeaseArgs.Resolve(["--startup"], Read));
        Assert.Equal("ABCD", StartupLeaseArgs.Resolve(["--lease", " ABCD "], Read).LeaseHex);
        // A later --lease-file with no value replaces an earlier valid --lease, giving
        // MissingValue that names the flag.
        Assert.Equal(new StartupLeaseResult("", StartupLeaseError.MissingValue, "--lease-file"),
            StartupLeaseArgs.Resolve(["--lease", "ABCD", "--lease-file"], Read));
        // The bare --lease is overridden by the later --lease-file without an error, and the
        // file's hex text keeps its case but loses its spaces and line break.
        Assert.Equal(new StartupLeaseResult("abcd", StartupLeaseError.None, ""),
            StartupLeaseArgs.Resolve(["--lease", "--lease-file", "hex.txt"], Read));
        // A file that is not hex text is read as bytes, so 0x01, 0xFF gives uppercase 01FF.
        Assert.Equal("01FF", StartupLeaseArgs.Resolve(["--lease-file", "bin"], Read).LeaseHex);
        // A whitespace-only file counts as unreadable, like a path Read cannot open.
        Assert.Equal(new StartupLeaseResult("", StartupLeaseError.FileUnreadable, "blank"), StartupLeaseArgs.Resolve(["--lease-file", "blank"], Read));
        Assert.Equal(new StartupLeaseResult("", StartupLeaseError.FileUnreadable, "gone"), StartupLeaseArgs.Resolve(["--lease-file", "gone"], Read));
    }
}
