/*
 * Checks SingleInstanceCoordinator. TryAcquire on a name succeeds only while no live owner holds
 * it, and a later launch hands off through NotifyExistingAsync, which reports whether the owner's
 * Listen handler took the request. IsRequest and BuildPipeName are checked directly.
 */
using SoldaZa.App.Startup;

namespace SoldaZa.Tests.App;

public class SingleInstanceTests
{
    /// <summary>
    /// A random 12-hex-digit suffix gives each test its own name, so tests never find each other's
    /// owner.
    /// </summary>
    static string NewName() => "SoldaZa.T." + Guid.NewGuid().ToString("N")[..12];

    [Fact]
    public async Task SecondLaunchWakesTheFirst()
    {
        var name = NewName();
        using var first = SingleInstanceCoordinator.TryAcquire(name);
        Assert.NotNull(first);
        Assert.Null(SingleInstanceCoordinator.TryAcquire(name));
        var shown = 0;
        first!.Listen(_ => { Interlocked.Increment(ref shown); return Task.CompletedTask; },
            error => Assert.Fail(error.Message));

        Assert.True(await SingleInstanceCoordinator.NotifyExistingAsync(name, showWindow: true));
        Assert.Equal(1, shown);
        // A tray launch is taken without showing the window.
        Assert.True(await SingleInstanceCoordinator.NotifyExistingAsync(name, showWindow: false));
        Assert.Equal(1, shown);
    }

    [Fact]
    public async Task HandOffFailsWhenTheOwnerRefuses()
    {
        var name = NewName();
        using var first = SingleInstanceCoordinator.TryAcquire(name)!;
        // A handler that throws makes the hand-off report false.
        first.Listen(_ => throw new InvalidOperationException("WINDOW_EXITING"), _ => { });
        Assert.False(await SingleInstanceCoordinator.NotifyExistingAsync(name, showWindow: true));

        // An owner that exits frees the instance for the next launch.
        var gone = NewName();
        SingleInstanceCoordinator.TryAcquire(gone)!.Dispose();
        using var next = SingleInstanceCoordinator.TryAcquire(gone);
        Assert.NotNull(next);
    }

    [Fact]
    public void OnlyTheWholeHandOffMessageIsARequest()
    {
        // A last byte of 1 asks to show the window and 0 does not, while a last byte of 2 or a
        // changed first byte is rejected.
        Assert.True(SingleInstanceCoordinator.IsRequest("SZI1\u0001"u8, out var show) && show);
        Assert.True(SingleInstanceCoordinator.IsRequest("SZI1\u0000"u8, out show) && !show);
        Assert.False(SingleInstanceCoordinator.IsRequest("SZI1\u0002"u8, out _));
        Assert.False(SingleInstanceCoordinator.IsRequest("XZI1\u0001"u8, out _));
        // The name ignores letter case in the first argument but changes with the second.
        Assert.Equal(SingleInstanceCoordinator.BuildPipeName(@"pc\ana", 1),
            SingleInstanceCoordinator.BuildPipeName(@"PC\Ana", 1));
        Assert.NotEqual(SingleInstanceCoordinator.BuildPipeName(@"pc\ana", 1),
            SingleInstanceCoordinator.BuildPipeName(@"pc\ana", 2));
    }
}
