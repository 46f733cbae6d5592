/*
 * Code-behind that only loads the feedback settings markup.
 */
using System.Windows.Controls;

namespace SoldaZa.App.Views;

public partial class FeedbackSettingsView : UserControl
{
    public FeedbackSettingsView()
    {
        InitializeComponent();
    }
}
