namespace SoldaZa.Presentation.Monitoring;

/// <summary>Screen rectangle used by window and monitor geometry checks.</summary>
public readonly record struct ScreenRect(int Left, int Top, int Right, int Bottom)
{
    // width/height distinguish empty geometry from valid zero-length boundaries.
    public int Width => Right - Left;

    public int Height => Bottom - Top;
    /// <summary>
    /// Inverted or zero-length rectangles have no area, e.g. Left 10, Right 10 gives width 0.
    /// </summary>
    public bool HasArea => Width > 0 && Height > 0;
}
