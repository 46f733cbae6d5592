/*
 * Code-behind for the notifications view, which only loads the content defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using SoldaZa.Presentation.Notifications;

namespace SoldaZa.App.Views;

public partial class NotificationsView : UserControl
{
    public NotificationsView()
    {
        InitializeComponent();
    }
}
