using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

/// <summary>
/// Display topology and refresh snapshot. Refresh warnings derive from current vs max Hz.
/// </summary>
public sealed record DisplayHardwareInfo(
    int Number,
    string Name,
    int PixelWidth,
    int PixelHeight,
    int? CurrentRefreshHz,
    int? MaxRefreshHz,
    bool IsPrimary)
{
    /// <summary>
    /// Set through init only; defaults to empty when the creator supplies none.
    /// </summary>
    public string StableId { get; init; } = string.Empty;

    public string NumberText => Number.ToString("D", Loc.Instance.Culture);

    public string NameText => Name.Length > 0 ? Name : Loc.Instance["Overview.HardwareUnknown"];

    /// <summary>
    /// Both dimensions must be positive, so a partial size shows "—".
    /// </summary>
    public string ResolutionText =>
        PixelWidth > 0 && PixelHeight > 0
            ? $"{PixelWidth} × {PixelHeight}"
            : "—";

    public string RefreshText
    {
        get
        {
            // Without a positive current rate nothing is shown, even if a maximum is known.
            if (CurrentRefreshHz is not > 0)
                return "—";

            // A missing maximum shows the current rate alone, e.g. "60 Hz"; otherwise "60 / 144
            // Hz".
            if (MaxRefreshHz is not > 0)
                return $"{CurrentRefreshHz.Value} Hz";

            return $"{CurrentRefreshHz.Value} / {MaxRefreshHz.Value} Hz";
        }
    }

    /// <summary>True when the panel is reporting below its known maximum refresh.</summary>
    public bool IsRefreshBelowMax =>
        DisplayRefreshMath.IsBelowMax(CurrentRefreshHz, MaxRefreshHz);
}
