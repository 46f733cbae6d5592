/*
 * Moves keyboard focus to the close button while the prompt is visible, then returns focus to
 * whatever held it before once the prompt is hidden.
 */
using System.Windows;
using System.Windows.Input;

namespace SoldaZa.App.Views;

public partial class UpgradePromptView : System.Windows.Controls.UserControl
{
    private IInputElement? _previousFocus;

    public UpgradePromptView() => InitializeComponent();

    private void OnPromptVisibilityChanged(object? sender, DependencyPropertyChangedEventArgs e)
    {
        if (IsVisible)
        {
            _previousFocus = Keyboard.FocusedElement;
            CloseButton.Focus();
        }
        else if (_previousFocus is { } previous)
        {
            Keyboard.Focus(previous);
            // Cleared so that a later hide without a new show does not refocus a stale element.
            _previousFocus = null;
        }
    }
}
