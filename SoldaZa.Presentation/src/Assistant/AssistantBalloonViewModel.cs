/*
 * Drives a floating assistant balloon. It tracks whether the balloon may open in the current
 * section, whether it is open, and an optional custom icon position. The constructor makes the
 * assistant's page context depend on the balloon: context is supplied only while the balloon is
 * open. Opening the balloon refreshes the assistant's access. Switching to the assistant's own
 * section forces the balloon closed, and icon moves are saved through the supplied callback.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace SoldaZa.Presentation.Assistant;

public sealed partial class AssistantBalloonViewModel : ObservableObject
{
    private readonly Func<string> _pageContext;
    private readonly Action<AssistantIconPositionSettings> _saveIconPosition;

    public AssistantBalloonViewModel(
        AssistantViewModel assistant,
        Func<string> pageContext,
        AppSection section,
        AssistantIconPositionSettings? iconPosition = null,
        Action<AssistantIconPositionSettings>? saveIconPosition = null)
    {
        Assistant = assistant;
        _pageContext = pageContext;
        // The no-op default lets MoveIcon and ResetIconPosition call the callback without a null
        // check.
        _saveIconPosition = saveIconPosition ?? (_ => { });
        CurrentSection = section;
        IsAvailable = section != AppSection.Assistant;
        // A saved position that is not valid is dropped, so HasCustomIconPosition starts false and
        // the reset command is disabled.
        _iconPosition = iconPosition is { IsValid: true } ? iconPosition : null;
        // The lambda reads IsOpen on each call, so the assistant receives null context whenever
        // the balloon is closed.
        assistant.PageContextProvider = () => IsOpen ? _pageContext() : null;
    }

    public AssistantViewModel Assistant { get; }

    public bool HasCustomIconPosition => IconPosition is not null;

    public event EventHandler? OpenPageRequested;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ResetIconPositionCommand))]
    [NotifyPropertyChangedFor(nameof(HasCustomIconPosition))]
    private AssistantIconPositionSettings? _iconPosition;

    [ObservableProperty]
    private bool _isAvailable;

    [ObservableProperty]
    private bool _isOpen;

    [ObservableProperty]
    private AppSection _currentSection;

    public void OnSectionChanged(AppSection section)
    {
        CurrentSection = section;
        IsAvailable = section != AppSection.Assistant;
        if (!IsAvailable)
        {
            IsOpen = false;
        }
    }

    public void MoveIcon(AssistantIconPositionSettings position)
    {
        // An invalid position is neither stored nor saved.
        if (!position.IsValid) return;

        IconPosition = position;
        _saveIconPosition(position);
    }

    partial void OnIsOpenChanged(bool value)
    {
        if (value)
            Assistant.RefreshAccess();
    }

    [RelayCommand]
    private void Toggle() => IsOpen = !IsOpen && IsAvailable;

    [RelayCommand]
    private void Close() => IsOpen = false;

    [RelayCommand]
    private void OpenPage()
    {
        // The balloon closes before OpenPageRequested handlers run.
        IsOpen = false;
        OpenPageRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand(CanExecute = nameof(HasCustomIconPosition))]
    private void ResetIconPosition()
    {
        IconPosition = null;
        // Null is passed through the non-nullable callback to mark the position as cleared.
        _saveIconPosition(null!);
    }
}
