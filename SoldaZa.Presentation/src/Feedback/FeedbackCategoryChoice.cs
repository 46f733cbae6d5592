using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Feedback;

/// <summary>One entry of the category picker; its label follows the language.</summary>
public sealed class FeedbackCategoryChoice(FeedbackCategory value) : ObservableObject
{
    public FeedbackCategory Value { get; } = value;
    public string Label => Loc.Instance["Feedback.Category." + Value];
    public void RefreshLocalization() => OnPropertyChanged(nameof(Label));
}
