/*
 * A filter chip for one tweak group, or for all groups when Kind is null, over the rows it is
 * given. Issue figures are recounted from the rows on every read but raise no change notice by
 * themselves, so the owner calls Refresh after row states change and RefreshLocalization after a
 * language switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldaZa.Presentation.Localization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SoldaZa.Presentation.Tweaks;

public sealed class TweakCategoryChip : ObservableObject
{
    readonly IReadOnlyList<TweakRow> _rows;
    readonly Action<TweakCategoryChip> _selectionChanged;
    bool _isSelected;

    public TweakCategoryChip(TweakGroupKind? kind, IReadOnlyList<TweakRow> rows, Action<TweakCategoryChip> selectionChanged)
    {
        Kind = kind;
        _rows = rows;
        _selectionChanged = selectionChanged;
    }

    public TweakGroupKind? Kind { get; }
    public string Title => Kind is { } group ? Loc.Instance[LocKeys.ForTweakGroup(group)] : Loc.Instance["Tweaks.CategoryAll"];
    public int IssueCount => _rows.Count(row => row.NeedsAttention);
    public bool HasIssues => IssueCount > 0;
    public string IssueText => Loc.Instance.Format("Tweaks.GroupCountFormat", IssueCount);

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // SetProperty returns false for an unchanged value, so the owner hears only a change
            // to selected, never a deselect or a repeated select.
            if (SetProperty(ref _isSelected, value) && value)
            {
                _selectionChanged(this);
            }
        }
    }

    public void Refresh()
    {
        OnPropertyChanged(nameof(IssueCount));
        OnPropertyChanged(nameof(HasIssues));
        OnPropertyChanged(nameof(IssueText));
    }

    public void RefreshLocalization()
    {
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(IssueText));
    }
}
