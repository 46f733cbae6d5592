/*
 * Declares the Check and Install routed commands, both owned by this static class.
 */
using System.Windows.Input;

namespace SoldaZa.App.Commands;

public static class AppUpdateCommands
{
    public static RoutedCommand Check { get; } = new("Check", typeof(AppUpdateCommands));
    public static RoutedCommand Install { get; } = new("Install", typeof(AppUpdateCommands));
}
