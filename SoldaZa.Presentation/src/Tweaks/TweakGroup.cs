using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Tweaks;

/// <summary>
/// The rows of one group, in display order.
/// </summary>
public sealed class TweakGroup : ObservableObject
{
    public TweakGroup(TweakGroupKind kind, IReadOnlyList<TweakRow> rows)
    {
        Kind = kind;
        Rows = rows;
    }

    public TweakGroupKind Kind { get; }
    public IReadOnlyList<TweakRow> Rows { get; }
    public string Title => Loc.Instance[LocKeys.ForTweakGroup(Kind)];
    public int SelectedCount => Rows.Count(row => row.IsSelected);
    public bool HasVisibleRows => Rows.Any(row => row.IsVisible);

    /// <summary>
    /// Call after row selection or visibility changes; neither is observed on its own.
    /// </summary>
    public void RefreshSelection()
    {
        OnPropertyChanged(nameof(SelectedCount));
        OnPropertyChanged(nameof(HasVisibleRows));
    }

    public void RefreshLocalization() => OnPropertyChanged(nameof(Title));
}
