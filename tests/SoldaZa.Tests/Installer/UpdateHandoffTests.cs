/*
 * Tests the update handoff record. Handoff.Parse accepts it only for the expected bundle version
 * and with a well-formed hash. UpdateSession.ParseUiSessions reads an optional list of sessions
 * and refuses one that is too long. PersistenceFailure turns an exception into a coded message.
 */
using System.Text;
using SoldaZa.Installer;

namespace SoldaZa.Tests.Installer;

public class UpdateHandoffTests
{
    /// <summary>
    /// The hash argument is repeated 32 times, so the default "ab" gives the 64 characters of a hex
    /// SHA-256. The extra text is spliced in just before the closing brace.
    /// </summary>
    private static byte[] Record(string version = "2.4.0", string hash = "ab", string extra = "") => Encoding.UTF8.GetBytes(
        $$"""{"schema":1,"jobId":"job-7","targetVersion":"{{version}}","installerPid":4321,"installerStartTime":133000000000000000,"installerSize":1048576,"installerSha256":"{{string.Concat(Enumerable.Repeat(hash, 32))}}"{{extra}}}""");

    [Fact]
    public void TheHandOffIsAcceptedForThisBundlesVersion()
    {
        var handoff = Handoff.Parse(Record(), "2.4.0");
        Assert.Equal(new Handoff("job-7", "2.4.0", 4321, 133000000000000000, 1048576, string.Concat(Enumerable.Repeat("ab", 32))), handoff);
        // A record without uiSessions yields an empty list, not an error.
        Assert.Empty(UpdateSession.ParseUiSessions(Record()));
    }

    [Fact]
    public void AnotherVersionABadHashOrBrokenJsonIsRefused()
    {
        // Refused in turn: a different target version, "zz" which is not hex, truncated JSON,
        // schema 2, and a 65537-byte input.
        Assert.Throws<InvalidDataException>(() => Handoff.Parse(Record("2.3.9"), "2.4.0"));
        Assert.Throws<InvalidDataException>(() => Handoff.Parse(Record(hash: "zz"), "2.4.0"));
        Assert.Throws<InvalidDataException>(() => Handoff.Parse("{\"schema\":1"u8.ToArray(), "2.4.0"));
        Assert.Throws<InvalidDataException>(() => Handoff.Parse("{\"schema\":2}"u8.ToArray(), "2.4.0"));
        Assert.Throws<InvalidDataException>(() => Handoff.Parse(new byte[65537], "2.4.0"));
    }

    [Fact]
    public void TooManyProgressSessionsAreRefused()
    {
        // 33 session entries are enough to be refused.
        var sessions = string.Join(",", Enumerable.Repeat("""{"sessionId":1,"sid":"S-1-5-21-1-2-3-1001"}""", 33));
        Assert.Throws<InvalidDataException>(() => UpdateSession.ParseUiSessions(Record(extra: $",\"uiSessions\":[{sessions}]")));
    }

    [Fact]
    public void AResultPersistenceFailureIsNamedByItsKind()
    {
        // An InvalidDataException maps to the invalid_identity_or_record kind after the fixed
        // prefix.
        Assert.StartsWith("INSTALLER_RESULT_PERSISTENCE: invalid_identity_or_record;",
            UpdateSession.PersistenceFailure(new InvalidDataException("Handoff changed during apply")));
    }
}
