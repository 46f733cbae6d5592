/*
 * Overlay control with a compact flag that defaults to false. A dismiss click raises Dismissed.
 * FocusPrimary sends keyboard focus to the first visible, enabled button, checked in a fixed
 * order: upgrade, sign-in, account, dismiss.
 */
using System.Windows;
using System.Windows.Controls;

namespace SoldaZa.App.Views;

public partial class AssistantLockOverlay : UserControl
{
    public static readonly DependencyProperty IsCompactProperty =
        DependencyProperty.Register(nameof(IsCompact), typeof(bool), typeof(AssistantLockOverlay), new PropertyMetadata(false));

    public AssistantLockOverlay()
    {
        InitializeComponent();
    }

    public bool IsCompact
    {
        get => (bool)GetValue(IsCompactProperty);
        set => SetValue(IsCompactProperty, value);
    }

    public event EventHandler? Dismissed;

    private void OnDismissClick(object? sender, RoutedEventArgs e)
    {
        Dismissed?.Invoke(this, EventArgs.Empty);
    }

    internal Button? PrimaryAction
    {
        get
        {
            // Yields no action while the overlay or its root content is hidden.
            if (!IsVisible || Content is not FrameworkElement { Visibility: Visibility.Visible })
            {
                return null;
            }

            // Forces any pending layout to finish, so each button's IsVisible reflects the latest
            // visibility changes before it is tested.
            UpdateLayout();
            return new[] { UpgradeButton, IntroSignInButton, IntroAccountButton, DismissButton }
                .FirstOrDefault(button => button.IsVisible && button.IsEnabled);
        }
    }

    /// <summary>Moves keyboard focus to the first available action. Returns false when none is available.</summary>
    public bool FocusPrimary()
    {
        if (PrimaryAction is not { } action)
        {
            return false;
        }

        action.Focus();
        return true;
    }

}
