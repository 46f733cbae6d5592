/*
 * Settings panel whose FocusFirstSetting puts keyboard focus on the WindowsSwitch control.
 */
using System.Windows.Controls;

namespace SoldaZa.App.Views;

public partial class MemorySettingsView : UserControl
{
    public MemorySettingsView()
    {
        InitializeComponent();
    }

    public void FocusFirstSetting() => WindowsSwitch.Focus();
}
