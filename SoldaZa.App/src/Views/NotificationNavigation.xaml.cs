/*
 * Code-behind for the notification navigation control; it only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using SoldaZa.Presentation.Notifications;

namespace SoldaZa.App.Views;

public partial class NotificationNavigation : UserControl
{
    public NotificationNavigation()
    {
        InitializeComponent();
    }
}
