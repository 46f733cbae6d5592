using System.Windows.Controls;

namespace SoldaZa.App.Views;

public partial class WidgetSettingsView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; the settings are bound there.
    /// </summary>
    public WidgetSettingsView() => InitializeComponent();
}
