/*
 * Tests that ApplicationReadiness only asks IApplicationControl to close the application when its
 * caller allows it, and which outcomes still let the user retry. A scripted RunningApplication
 * supplies the checks and the close result. In the first test, an InstallerProgress turns one
 * check's instance list into the permission passed to the next CheckAsync call.
 */
using SoldaZa.Installer;

namespace SoldaZa.Tests.Installer;

public class ApplicationReadinessTests
{
    /// <summary>
    /// Stands for the running application: Inspect reports the queued checks in turn, CloseAsync
    /// answers with the given state and records what it was asked to close.
    /// </summary>
    private sealed class RunningApplication(ApplicationCheckState closeResult, params ApplicationCheck[] checks) : IApplicationControl
    {
        /// <summary>
        /// Each Inspect call dequeues the next scripted check, so the order given to the
        /// constructor is the order CheckAsync sees. Queue.Dequeue throws InvalidOperationException
        /// once the queue is empty, so a test that queues too few checks fails.
        /// </summary>
        private readonly Queue<ApplicationCheck> checks = new(checks);
        /// <summary>
        /// Every CloseAsync call appends its instance list here, so a test can assert both whether
        /// a close happened and which copies it targeted.
        /// </summary>
        public List<IReadOnlyList<ApplicationProcessIdentity>> Closed { get; } = [];
        public ApplicationCheck Inspect() => checks.Dequeue();
        public Task<ApplicationCheckState> CloseAsync(IReadOnlyList<ApplicationProcessIdentity> instances, CancellationToken cancellationToken)
        {
            Closed.Add(instances);
            return Task.FromResult(closeResult);
        }
    }

    /// <summary>
    /// A running result with exactly one known instance; an empty instance list would not let
    /// InstallerProgress offer closing.
    /// </summary>
    private static readonly ApplicationCheck Running = new(ApplicationCheckState.Running, [new(1234, 99)]);

    [Fact]
    public async Task ClosingTheRunningAppLetsSetupBegin()
    {
        // Three checks are queued and the close itself reports Clear, so a permitted close ends in
        // a clear state.
        var app = new RunningApplication(ApplicationCheckState.Clear, Running, Running, ApplicationCheck.Clear);
        var readiness = new ApplicationReadiness(app);
        var progress = new InstallerProgress(InstallerOperation.Update, false);

        // Called with closing not allowed, the check only reports; the following Assert.Empty
        // proves that no close was attempted.
        var first = await readiness.CheckAsync(false, CancellationToken.None);
        progress.ApplicationBlocked(first);
        Assert.True(progress.CanCloseApplication);
        Assert.Empty(app.Closed);

        // The permission comes from progress.CanCloseApplication, which ApplicationBlocked set to
        // true because the first check listed an instance.
        var second = await readiness.CheckAsync(progress.CanCloseApplication, CancellationToken.None);
        Assert.Equal(ApplicationCheckState.Clear, second.State);
        Assert.Equal(Running.Instances, Assert.Single(app.Closed));
    }

    [Fact]
    public async Task ALateCloseCanBeRetriedButAManualOneCannot()
    {
        // A timed-out close keeps CanClose true, so the user may try again. ManualRequired below
        // turns it off.
        var late = await new ApplicationReadiness(new RunningApplication(ApplicationCheckState.CloseTimedOut, Running))
            .CheckAsync(true, CancellationToken.None);
        Assert.Equal(ApplicationCheckState.CloseTimedOut, late.State);
        Assert.True(late.CanClose);

        var manual = await new ApplicationReadiness(new RunningApplication(ApplicationCheckState.ManualRequired, Running))
            .CheckAsync(true, CancellationToken.None);
        Assert.Equal(ApplicationCheckState.ManualRequired, manual.State);
        Assert.False(manual.CanClose);
    }

    [Fact]
    public async Task ACancelledCheckThrows()
    {
        var readiness = new ApplicationReadiness(new RunningApplication(ApplicationCheckState.Clear, Running));
        // The token is already cancelled, so CheckAsync must throw, either
        // OperationCanceledException or a subclass such as TaskCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => readiness.CheckAsync(true, new CancellationToken(true)));
    }
}
