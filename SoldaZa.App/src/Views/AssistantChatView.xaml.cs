/*
 * Keeps the chat transcript pinned to its newest message while the reader stays at the bottom, and
 * exposes a compact flag and the input box to hosting code.
 */
using System.Windows;
using System.Windows.Controls;

namespace SoldaZa.App.Views;

public partial class AssistantChatView : UserControl
{
    public static readonly DependencyProperty IsCompactProperty = DependencyProperty.Register(
        nameof(IsCompact), typeof(bool), typeof(AssistantChatView),
        new PropertyMetadata(false));

    /// <summary>
    /// Starts true so the first messages scroll into view; only a user scroll away from the end
    /// clears it.
    /// </summary>
    private bool _follow = true;

    public AssistantChatView()
    {
        InitializeComponent();
    }

    public bool IsCompact
    {
        get => (bool)GetValue(IsCompactProperty);
        set => SetValue(IsCompactProperty, value);
    }

    /// <summary>Sohbet girdisi kutusunu dışarıya açar (ör. odak vermek için).</summary>
    public TextBox InputBox => Input;

    private void OnChatScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (sender is not ScrollViewer viewer)
        {
            return;
        }

        if (viewer.ScrollableHeight <= 0)
        {
            _follow = true;
        }

        if (e.ExtentHeightChange != 0)
        {
            if (_follow)
            {
                viewer.ScrollToEnd();
            }
        }
        else if (e.VerticalChange != 0)
        {
            // A user scroll turns following back on only within 2 pixels of the end. An extent
            // change takes the first branch instead, so content growth alone never clears the
            // flag.
            _follow = viewer.VerticalOffset >= viewer.ScrollableHeight - 2;
        }
    }
}
