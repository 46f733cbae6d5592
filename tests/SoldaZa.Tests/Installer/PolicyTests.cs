/*
 * Tests Policy's pure rules. They cover how command-line arguments map to a mode and to a
 * presentation (hidden, automatic, dialogs), which argument lists are refused, how a restart is
 * folded into the exit code, and when a prerequisite version must be installed or must stop setup.
 */
using SoldaZa.Installer;

namespace SoldaZa.Tests.Installer;

public class PolicyTests
{
    [Fact]
    public void CommandLinesPickTheModeAndPresentation()
    {
        // A null command line means an interactive run.
        Assert.Equal(InstallerMode.Interactive, Policy.Parse(null));
        // /norestart and -norestart are both accepted in one line, while a repeated --update is
        // refused, as the theory below shows.
        Assert.Equal(InstallerMode.Update, Policy.Parse("--update /norestart --show-dialogs -norestart"));
        // --update makes the run hidden and automatic even when the display is Full;
        // --show-dialogs is allowed here because --update is present.
        var update = Policy.Presentation("--update --show-dialogs", InstallerDisplay.Full);
        Assert.True(update.Hidden && update.Automatic && update.ShowDialogs);
        var passive = Policy.Presentation("", InstallerDisplay.Passive);
        Assert.True(passive.Automatic && passive.Hidden);
        Assert.False(Policy.Presentation("", InstallerDisplay.Full).Automatic);
    }

    /// <summary>
    /// The three cases: --show-dialogs without --update, a repeated --update, and the unknown
    /// --repair.
    /// </summary>
    [Theory]
    [InlineData("--show-dialogs")]
    [InlineData("--update --update")]
    [InlineData("--repair")]
    public void UnknownRepeatedOrUnpairedArgumentsAreRefused(string arguments) =>
        Assert.Throws<ArgumentException>(() => Policy.Parse(arguments));

    [Fact]
    public void ExitCodesKeepFailuresAndFoldInTheRestart()
    {
        // A success that needs a restart becomes 3010, a plain success stays 0, and a failure code
        // is kept even when a restart was requested.
        Assert.Equal(3010, Policy.ExitCode(0, true));
        Assert.Equal(0, Policy.ExitCode(0, false));
        Assert.Equal(unchecked((int)0x80070643), Policy.ExitCode(unchecked((int)0x80070643), true));
        Assert.True(Policy.Succeeded(3010));
        Assert.False(Policy.Succeeded(1602));
    }

    [Fact]
    public void PrerequisitesInstallWhenMissingOrOldAndRefuseANewerSharedOne()
    {
        // Arguments are the installed version, a flag and the required version. null and "v2.1.0"
        // (a leading v is accepted) need the prerequisite, and a newer "2.3.0" does not. A newer
        // version with the flag false, or an unparsable version, throws.
        Assert.True(Policy.NeedsPrerequisite(null, true, "2.2.0.0"));
        Assert.True(Policy.NeedsPrerequisite("v2.1.0", true, "2.2.0.0"));
        Assert.False(Policy.NeedsPrerequisite("2.3.0", true, "2.2.0.0"));
        Assert.Throws<InvalidOperationException>(() => Policy.NeedsPrerequisite("15.0", false, "14.51.36247.0"));
        Assert.Throws<InvalidOperationException>(() => Policy.NeedsPrerequisite("garbage", true, "1.0"));
    }
}
