/*
 * Tests the pipe feed a progress viewer reads. ProgressMessage frames carry a bundle version and
 * either an InstallerProgress snapshot or a completion flag. InstallerProgress.FromSnapshot
 * rebuilds a viewer-side progress that must match the installer's. Malformed frames and snapshots
 * that contradict their own state are refused.
 */
using SoldaZa.Installer;

namespace SoldaZa.Tests.Installer;

public class ProgressViewerFeedTests
{
    [Fact]
    public void TheViewerRebuildsTheInstallersProgressFromThePipe()
    {
        var progress = new InstallerProgress(InstallerOperation.Update, false);
        progress.Ready();
        progress.Begin();
        progress.BeginPackage("SoldaZa", false);
        progress.ApplyMsiAction("InstallValidate");
        progress.ReportProgress(40);
        // A MemoryStream plays the pipe: frames are written in order, then the position is reset
        // to read them back.
        using var pipe = new MemoryStream();
        new ProgressMessage("2.4.0", progress.Snapshot(), false).WriteTo(pipe);
        new ProgressMessage("2.4.0", null, true).WriteTo(pipe);
        pipe.Position = 0;

        // ReadFrom returns the frames in the order they were written, and null once the stream is
        // exhausted.
        var message = ProgressMessage.ReadFrom(pipe)!;
        var shown = InstallerProgress.FromSnapshot(message.Snapshot!, false);
        Assert.Equal(progress.Title, shown.Title);
        // The InstallValidate action carries this notice, which travels through the snapshot.
        Assert.Equal("This step may take a few minutes.", shown.NoticeTitle);
        Assert.Equal(40, shown.Percentage);
        Assert.True(ProgressMessage.ReadFrom(pipe)!.Complete);
        Assert.Null(ProgressMessage.ReadFrom(pipe));
    }

    [Fact]
    public void AnUnfollowableRunShowsAsUnavailable()
    {
        var progress = new InstallerProgress(InstallerOperation.Update, false);
        progress.Begin();
        // Without Ready, ProgressUnavailable still gives an operation-specific title and leaves
        // step 2 waiting for a result.
        progress.ProgressUnavailable();
        Assert.Equal("Update status is unavailable", progress.Title);
        Assert.Equal(InstallerStepState.AwaitingResult, progress.GetStepState(2));
    }

    [Fact]
    public void BrokenFramesAndInconsistentSnapshotsAreRefused()
    {
        // Each malformed frame below throws InvalidDataException instead of yielding a message.
        Assert.Throws<InvalidDataException>(() => ProgressMessage.ReadFrom(new MemoryStream([5, 0, 0, 0, (byte)'{'])));
        Assert.Throws<InvalidDataException>(() => ProgressMessage.ReadFrom(new MemoryStream([0, 0, 1, 0])));
        Assert.Throws<InvalidDataException>(() => ProgressMessage.ReadFrom(new MemoryStream([2, 0, 0, 0, (byte)'[', (byte)']'])));
        var success = new InstallerProgress(InstallerOperation.Install, false);
        success.Complete(0);
        // A finished, successful run cannot claim 50 percent, and a snapshot for another package
        // is refused too.
        var claimed = success.Snapshot() with { Percentage = 50 };
        Assert.Throws<InvalidDataException>(() => InstallerProgress.FromSnapshot(claimed, false));
        Assert.Throws<InvalidDataException>(() => InstallerProgress.FromSnapshot(success.Snapshot() with { Package = "Other" }, false));
    }
}
