namespace SoldaZa.Installer;

/// <summary>
/// The overall progress bar: the rail colour across the whole width and ForeColor over the done
/// part. A null value means progress is unknown and leaves the bar empty.
/// </summary>
internal sealed class InstallerProgressTrack : Control
{
    private int? value;

    public InstallerProgressTrack()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw |
            ControlStyles.UserPaint, true);
        AccessibleRole = AccessibleRole.ProgressBar;
    }

    public void SetValue(int? percentage)
    {
        percentage = percentage is { } known ? Math.Clamp(known, 0, 100) : null;
        if (value == percentage) return;
        value = percentage;
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        using var rail = new SolidBrush(InstallerTheme.Rail);
        e.Graphics.FillRectangle(rail, ClientRectangle);
        if (value is not { } done || done == 0) return;
        using var fill = new SolidBrush(ForeColor);
        e.Graphics.FillRectangle(fill, 0, 0, Width * done / 100, Height);
    }
}
