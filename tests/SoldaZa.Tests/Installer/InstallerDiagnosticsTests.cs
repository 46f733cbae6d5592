/*
 * Tests how InstallerDiagnostics builds the failure text from three sources: an engine error
 * captured per package, the codes that HelperDiagnostic.Parse keeps from a helper's JSON record,
 * and the log path. Parse filters the helper entries before they are captured, and it refuses a
 * code with invalid characters.
 */
using System.Text;
using SoldaZa.Installer;

namespace SoldaZa.Tests.Installer;

public class InstallerDiagnosticsTests
{
    [Fact]
    public void AFailedApplyDescribesEngineErrorsHelperCodesAndTheLog()
    {
        var diagnostics = new InstallerDiagnostics();
        diagnostics.Capture("SoldaZa", 1603, "Fatal error during installation.", @"C:\Temp\SoldaZa_SoldaZa.log");
        // Parse is given version "2.4.0", threshold 1000 and no job id. Only
        // SERVICE_HEALTH_TIMEOUT survives: OLD_RUN is dropped at 500 < 1000, OTHER_JOB because it
        // names a job, and OTHER_VERSION because of its version.
        var found = HelperDiagnostic.Parse(Encoding.UTF8.GetBytes("""
            {"entries":[
              {"code":"SERVICE_HEALTH_TIMEOUT","version":"2.4.0","atUnixMs":2000,"rolledBack":true},
              {"code":"OLD_RUN","version":"2.4.0","atUnixMs":500},
              {"code":"OTHER_JOB","version":"2.4.0","atUnixMs":2000,"jobId":"job-1"},
              {"code":"OTHER_VERSION","version":"2.3.0","atUnixMs":2000}]}
            """), "2.4.0", 1000, null);
        foreach (var (diagnostic, rolledBack) in found) diagnostics.CaptureHelper(diagnostic.Code, rolledBack);

        // The package error 1603 is shown as 0x00000643, since 1603 = 0x643. The overall HRESULT
        // keeps its full form, 0x80070643.
        var text = diagnostics.Describe(false, unchecked((int)0x80070643), "Planning failed");
        Assert.Equal("SERVICE_HEALTH_TIMEOUT", Assert.Single(found).Diagnostic.Code);
        Assert.Contains("Setup could not finish (code 0x80070643).", text);
        Assert.Contains("Planning failed", text);
        Assert.Contains("SoldaZa: 0x00000643 Fatal error during installation.", text);
        Assert.Contains("Rolled back: The setup helper reported SERVICE_HEALTH_TIMEOUT.", text);
        Assert.Contains(@"Log: C:\Temp\SoldaZa_SoldaZa.log", text);
        // The status 0x80070642 makes the description open with the cancellation sentence instead
        // of the failure sentence.
        Assert.StartsWith("The operation was cancelled.", diagnostics.Describe(false, unchecked((int)0x80070642), null));
    }

    /// <summary>
    /// A code containing a space and a newline makes the whole record invalid; it is not silently
    /// dropped.
    /// </summary>
    [Fact]
    public void AHelperCodeThatIsNotACodeIsRefused() =>
        Assert.Throws<InvalidDataException>(() => HelperDiagnostic.Parse(
            """{"entries":[{"code":"bad code\n","version":"2.4.0","atUnixMs":2000}]}"""u8.ToArray(), "2.4.0", 0, null));
}
