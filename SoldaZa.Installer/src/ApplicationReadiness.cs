namespace SoldaZa.Installer;

/// <summary>
/// Checks that the application is not running before setup plans or applies, and closes it when
/// the user asked for that.
/// </summary>
public sealed class ApplicationReadiness(IApplicationControl control)
{
    public async Task<ApplicationCheck> CheckAsync(bool closeApplication, CancellationToken cancellationToken)
    {
        // Inspect lists and opens processes, so it runs off the caller's thread.
        var check = await Task.Run(control.Inspect, cancellationToken);
        if (!closeApplication || check.State != ApplicationCheckState.Running || !check.CanClose) return check;
        var closed = await control.CloseAsync(check.Instances, cancellationToken);
        // A clean close is confirmed by a fresh look, since another copy may have started meanwhile.
        // A failed or late close keeps the same copies so closing can be offered again.
        return closed switch
        {
            ApplicationCheckState.Clear => await Task.Run(control.Inspect, cancellationToken),
            ApplicationCheckState.CloseFailed or ApplicationCheckState.CloseTimedOut => check with { State = closed },
            _ => new ApplicationCheck(closed, Array.Empty<ApplicationProcessIdentity>())
        };
    }
}
