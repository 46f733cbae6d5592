/*
 * Tests InstallerProgress as a state machine: Ready, Begin, package preparation, BeginPackage, MSI
 * action names and Complete move it through numbered steps. Each MSI action chooses the title and
 * the current step, and the exit status decides success, restart, failure or cancellation. Once
 * the run has finished, later reports are ignored. ApplicationBlocked offers closing the
 * application only when the check listed copies.
 */
using SoldaZa.Installer;

namespace SoldaZa.Tests.Installer;

public class InstallerProgressTests
{
    [Fact]
    public void InstallRunsThroughItsStagesToSuccess()
    {
        var progress = new InstallerProgress(InstallerOperation.Install, false);
        progress.Ready();
        Assert.True(progress.CanBegin);
        progress.CheckingApplication();
        progress.Begin();
        progress.PreparePackage("VisualCppX64");
        // The package key passed to PreparePackage chooses the human-readable description.
        Assert.Equal("Preparing Microsoft Visual C++ files from the setup package.", progress.Description);
        progress.VerifyPackage();
        progress.CompletePreparation(0);
        progress.BeginPackage("SoldaZa", false);
        progress.ApplyMsiAction("InstallFiles");
        Assert.Equal("Installing files", progress.Title);
        // The InstallFiles action puts the install on step 2.
        Assert.Equal(2, progress.Step);
        // A raw report of 150 is held at 99 while the run is still going; only Complete(0) below
        // gives 100.
        progress.ReportProgress(150);
        Assert.Equal(99, progress.Percentage);
        progress.ApplyMsiAction("RegisterProduct");
        progress.Complete(0);
        Assert.True(progress.Succeeded);
        Assert.Equal(100, progress.Percentage);
        // A successful install leaves all four steps, indices 0 to 3, completed.
        Assert.All(Enumerable.Range(0, 4), step => Assert.Equal(InstallerStepState.Completed, progress.GetStepState(step)));
    }

    [Fact]
    public void UpgradeDetectedBeforeBeginTurnsInstallIntoUpdate()
    {
        var progress = new InstallerProgress(InstallerOperation.Install, false);
        // SetUpgrade must come before Ready for the operation and the "Ready to update" title to
        // switch.
        progress.SetUpgrade();
        progress.Ready();
        Assert.Equal(InstallerOperation.Update, progress.Operation);
        Assert.Equal("Ready to update", progress.Title);
    }

    [Fact]
    public void UninstallRemovesFilesAndAsksForRestartOn3010()
    {
        var progress = new InstallerProgress(InstallerOperation.Uninstall, false);
        progress.Ready();
        progress.Begin();
        progress.BeginPackage("SoldaZa", false);
        progress.ApplyMsiAction("RemoveFiles");
        Assert.Equal("Removing files", progress.Title);
        // 3010 counts as success that asks for a restart.
        progress.Complete(3010);
        Assert.True(progress.RestartRequired);
    }

    [Fact]
    public void RepairFailureMarksTheCurrentStepFailedAndIgnoresLaterReports()
    {
        var progress = new InstallerProgress(InstallerOperation.Repair, false);
        progress.Ready();
        progress.Begin();
        progress.BeginPackage("SoldaZa", false);
        // 0x80070643 is a failure: step 2 becomes Failed and the percentage is cleared to null.
        // The progress report and MSI action that follow change nothing.
        progress.Complete(unchecked((int)0x80070643));
        progress.ReportProgress(50);
        progress.ApplyMsiAction("InstallFinalize");
        Assert.True(progress.IsFinished);
        Assert.False(progress.Succeeded);
        Assert.Null(progress.Percentage);
        Assert.Equal(InstallerStepState.Failed, progress.GetStepState(2));
        Assert.Equal("Operation could not finish", progress.Title);
    }

    [Fact]
    public void CancelDuringRollbackStaysRollingBackThenEndsCancelled()
    {
        var progress = new InstallerProgress(InstallerOperation.Install, false);
        progress.Ready();
        progress.Begin();
        // With the second BeginPackage argument set to true, a cancellation request first shows
        // step 2 as RollingBack. The cancellation status 0x80070642 then ends it as Cancelled.
        progress.BeginPackage("SoldaZa", true);
        progress.RequestCancellation();
        Assert.Equal(InstallerStepState.RollingBack, progress.GetStepState(2));
        progress.Complete(unchecked((int)0x80070642));
        Assert.Equal(InstallerStepState.Cancelled, progress.GetStepState(2));
    }

    [Fact]
    public void BlockedApplicationOffersClosingOnlyWhenItsCopiesAreKnown()
    {
        var progress = new InstallerProgress(InstallerOperation.Install, false);
        progress.ApplicationBlocked(new ApplicationCheck(ApplicationCheckState.Running, [new(42, 7)]));
        Assert.True(progress.CanCloseApplication);
        // With an empty instance list, closing is no longer offered, but the user must still be
        // asked to decide.
        progress.ApplicationBlocked(new ApplicationCheck(ApplicationCheckState.Running, []));
        Assert.False(progress.CanCloseApplication);
        Assert.True(progress.ApplicationChoiceRequired);
    }
}
