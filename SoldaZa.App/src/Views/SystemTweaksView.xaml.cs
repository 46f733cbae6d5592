using System.Windows.Controls;

namespace SoldaZa.App.Views;

public partial class SystemTweaksView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; the tweaks page is bound there to MainViewModel.Tweaks.
    /// </summary>
    public SystemTweaksView() => InitializeComponent();
}
