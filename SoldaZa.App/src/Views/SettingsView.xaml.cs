/*
 * Code-behind for the settings control that only loads its XAML-defined content.
 */
namespace SoldaZa.App.Views;

public partial class SettingsView : System.Windows.Controls.UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
