namespace SoldaZa.Installer;

/// <summary>
/// Colours, fonts, icon and wordmark of the setup window. Fonts are made once per size and style
/// and live until the theme is disposed.
/// </summary>
internal sealed class InstallerTheme : IDisposable
{
    public static readonly Color Background = Color.FromArgb(11, 17, 23);
    public static readonly Color Surface = Color.FromArgb(17, 25, 33);
    public static readonly Color Rail = Color.FromArgb(22, 32, 42);
    public static readonly Color Border = Color.FromArgb(40, 53, 66);
    public static readonly Color Text = Color.FromArgb(236, 242, 246);
    public static readonly Color Muted = Color.FromArgb(146, 160, 172);
    public static readonly Color Accent = Color.FromArgb(46, 204, 214);
    public static readonly Color Completed = Color.FromArgb(72, 196, 128);
    public static readonly Color Success = Color.FromArgb(92, 214, 146);
    public static readonly Color Error = Color.FromArgb(240, 98, 98);

    private readonly Dictionary<(float Size, bool Heading, bool Bold), Font> fonts = [];

    public Icon Icon { get; }
    public Image Wordmark { get; }

    public InstallerTheme()
    {
        // The window shows the icon of the setup program itself.
        Icon = (Environment.ProcessPath is { } path ? Icon.ExtractAssociatedIcon(path) : null) ?? (Icon)SystemIcons.Application.Clone();
        Wordmark = DrawWordmark();
    }

    public Font Font(float size, bool heading = false, bool bold = false)
    {
        if (!fonts.TryGetValue((size, heading, bold), out var font))
            fonts[(size, heading, bold)] = font = new Font(heading ? "Segoe UI Semibold" : "Segoe UI", size,
                bold ? FontStyle.Bold : FontStyle.Regular);
        return font;
    }

    /// <summary>
    /// The name drawn at twice the 235 x 32 box it is shown in, so it stays sharp when zoomed.
    /// </summary>
    private Image DrawWordmark()
    {
        var image = new Bitmap(470, 64);
        using var graphics = Graphics.FromImage(image);
        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
        using var font = new Font("Segoe UI Semibold", 30F, FontStyle.Bold, GraphicsUnit.Pixel);
        using var accent = new SolidBrush(Accent);
        using var text = new SolidBrush(Text);
        var first = graphics.MeasureString("Solda", font);
        graphics.DrawString("Solda", font, text, 0, 12);
        graphics.DrawString("Za", font, accent, first.Width - 8, 12);
        return image;
    }

    /// <summary>
    /// Control.LogicalToDeviceUnits where the runtime has it (.NET Framework 4.7 and later); Mono's
    /// Windows Forms lacks it and a method that calls it does not compile there, so under Mono the
    /// 96-DPI logical size is kept.
    /// </summary>
    public static int DeviceUnits(Control control, int value) => mono ? value : ScaledUnits(control, value);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static int ScaledUnits(Control control, int value) => control.LogicalToDeviceUnits(value);

    private static readonly bool mono = Type.GetType("Mono.Runtime") is not null;

    public void Dispose()
    {
        foreach (var font in fonts.Values) font.Dispose();
        fonts.Clear();
        Icon.Dispose();
        Wordmark.Dispose();
    }
}
