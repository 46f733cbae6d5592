namespace SoldaZa.Installer;

/// <summary>
/// The framed notice box of the setup window: a table of the caller's labels on the surface colour
/// with a one-pixel border.
/// </summary>
internal sealed class InstallerNotice : TableLayoutPanel
{
    public InstallerNotice()
    {
        DoubleBuffered = true;
        ResizeRedraw = true;
        BackColor = InstallerTheme.Surface;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        using var pen = new Pen(InstallerTheme.Border);
        e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
    }
}
