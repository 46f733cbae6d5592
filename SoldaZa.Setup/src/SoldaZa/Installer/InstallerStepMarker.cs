namespace SoldaZa.Installer;

/// <summary>
/// The round marker beside a step name in the rail, drawn in ForeColor: a tick when complete, a
/// cross when failed or cancelled, a filled dot while active or awaiting a result, an empty ring
/// otherwise. A connector line runs down to the next step.
/// </summary>
internal sealed class InstallerStepMarker : Control
{
    private readonly bool connector;
    private InstallerStepState state;

    public InstallerStepMarker(bool connector)
    {
        this.connector = connector;
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw |
            ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
        BackColor = Color.Transparent;
        AccessibleRole = AccessibleRole.Graphic;
    }

    public void SetState(InstallerStepState value)
    {
        if (state == value) return;
        state = value;
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        var graphics = e.Graphics;
        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        var size = LogicalToDeviceUnits(22);
        var circle = new Rectangle((Width - size) / 2, LogicalToDeviceUnits(2), size, size);
        using var pen = new Pen(ForeColor, LogicalToDeviceUnits(2));
        if (connector)
        {
            using var line = new Pen(InstallerTheme.Border, LogicalToDeviceUnits(2));
            graphics.DrawLine(line, Width / 2, circle.Bottom + LogicalToDeviceUnits(6), Width / 2, Height);
        }
        graphics.DrawEllipse(pen, circle);
        var inner = Rectangle.Inflate(circle, -size / 4, -size / 4);
        switch (state)
        {
            case InstallerStepState.Completed:
                graphics.DrawLines(pen, [new(inner.Left, inner.Top + inner.Height / 2), new(inner.Left + inner.Width / 3, inner.Bottom),
                    new(inner.Right, inner.Top)]);
                break;
            case InstallerStepState.Failed or InstallerStepState.Cancelled:
                graphics.DrawLine(pen, inner.Left, inner.Top, inner.Right, inner.Bottom);
                graphics.DrawLine(pen, inner.Left, inner.Bottom, inner.Right, inner.Top);
                break;
            case InstallerStepState.Active or InstallerStepState.AwaitingResult or InstallerStepState.RollingBack:
                using (var brush = new SolidBrush(ForeColor)) graphics.FillEllipse(brush, inner);
                break;
        }
    }

    /// <summary>
    /// Control's own on Windows; see InstallerTheme.DeviceUnits.
    /// </summary>
    private new int LogicalToDeviceUnits(int value) => InstallerTheme.DeviceUnits(this, value);
}
