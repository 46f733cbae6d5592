using System.Windows;
using SoldaZa.Presentation;

namespace SoldaZa.App.Views;

/// <summary>
/// Lets the user choose what minimizing the SoldaZa window does.
/// </summary>
public partial class MinimizeChoiceDialog : Window
{
    private MinimizeTarget? _selection;

    public MinimizeChoiceDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Shows the dialog owned by <paramref name="owner"/> and returns the
    /// chosen target, or <c>null</c> when the prompt was cancelled.
    /// </summary>
    internal static MinimizeTarget? Choose(Window owner)
    {
        MinimizeChoiceDialog dialog = new()
        {
            Owner = owner
        };
        // Closing any other way leaves DialogResult not true, which returns null.
        return dialog.ShowDialog() == true ? dialog._selection : null;
    }

    private void OnTaskbarClick(object sender, RoutedEventArgs e) => Select(MinimizeTarget.Taskbar);

    private void OnTrayClick(object sender, RoutedEventArgs e) => Select(MinimizeTarget.SystemTray);

    private void Select(MinimizeTarget target)
    {
        _selection = target;
        // Setting DialogResult closes the modal dialog, so the selection must be stored first.
        DialogResult = true;
    }
}
