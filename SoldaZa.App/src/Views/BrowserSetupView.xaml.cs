/*
 * Loads its markup and takes keyboard focus whenever it becomes visible.
 */
using System.Windows.Controls;

namespace SoldaZa.App.Views;

public partial class BrowserSetupView : UserControl
{
    public BrowserSetupView()
    {
        InitializeComponent();
        IsVisibleChanged += (_, _) => { if (IsVisible) Focus(); };
    }
}
