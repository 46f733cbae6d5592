using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace SoldaZa.App.Widget;

/// <summary>
/// The borderless desktop widget: the game name over one line per selected metric (label, number,
/// unit) of the <c>WidgetViewModel</c> it gets as DataContext. A left drag moves it unless its
/// position is locked; a double click opens the main window; the context menu locks the position
/// or opens the main window. Built in code, as it has no markup of its own.
/// </summary>
public sealed class DesktopWidgetWindow : Window
{
    private readonly MenuItem _lockItem;
    private bool _positionLocked;

    public DesktopWidgetWindow()
    {
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        AllowsTransparency = true;
        Background = new SolidColorBrush(Color.FromArgb(0xD8, 0x12, 0x14, 0x1A));
        Foreground = Brushes.White;
        ShowInTaskbar = false;
        ShowActivated = false;
        SizeToContent = SizeToContent.Manual;
        MaxWidth = Presentation.Widget.WidgetPlacementPolicy.MaximumWidthDip;
        MinWidth = Presentation.Widget.WidgetPlacementPolicy.MinimumWidthDip;
        Title = "SoldaZa";

        var game = new TextBlock { FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6), TextTrimming = TextTrimming.CharacterEllipsis };
        game.SetBinding(TextBlock.TextProperty, new Binding("GameName"));
        var rows = new ItemsControl { ItemTemplate = RowTemplate() };
        rows.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Rows"));
        var panel = new StackPanel { Margin = new Thickness(12) };
        panel.Children.Add(game);
        panel.Children.Add(rows);
        Content = panel;

        var open = new MenuItem { Header = Presentation.Localization.Loc.Instance["Widget.OpenMain"] };
        open.Click += (_, _) => OpenMainRequested?.Invoke(this, EventArgs.Empty);
        _lockItem = new MenuItem { Header = Presentation.Localization.Loc.Instance["Widget.LockPosition"], IsCheckable = true };
        _lockItem.Click += (_, _) =>
        {
            _positionLocked = _lockItem.IsChecked;
            PositionLockChanged?.Invoke(this, EventArgs.Empty);
        };
        ContextMenu = new ContextMenu { Items = { open, _lockItem } };
    }

    /// <summary>Raised when the user asks for the main window (double click or menu).</summary>
    public event EventHandler? OpenMainRequested;

    /// <summary>Raised only for the user's own change through the menu, not when set in code.</summary>
    public event EventHandler? PositionLockChanged;

    public bool PositionLocked
    {
        get => _positionLocked;
        set
        {
            _positionLocked = value;
            _lockItem.IsChecked = value;
        }
    }

    /// <summary>The height the content asks for at <paramref name="width"/>, within the window's limits.</summary>
    public double MeasurePreferredHeight(double width)
    {
        if (Content is not UIElement content) return MinHeight;
        content.Measure(new Size(width, double.PositiveInfinity));
        return Math.Clamp(Math.Ceiling(content.DesiredSize.Height), MinHeight, MaxHeight);
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);
        if (e.ClickCount == 2)
        {
            OpenMainRequested?.Invoke(this, EventArgs.Empty);
            return;
        }
        // DragMove runs the system move loop, whose start and end the placement service observes.
        if (!_positionLocked && e.ButtonState == MouseButtonState.Pressed)
            DragMove();
    }

    private static DataTemplate RowTemplate()
    {
        var grid = new FrameworkElementFactory(typeof(DockPanel));
        grid.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 1, 0, 1));
        var label = new FrameworkElementFactory(typeof(TextBlock));
        label.SetBinding(TextBlock.TextProperty, new Binding("DisplayLabel"));
        label.SetValue(TextBlock.OpacityProperty, 0.75);
        var unit = new FrameworkElementFactory(typeof(TextBlock));
        unit.SetBinding(TextBlock.TextProperty, new Binding("UnitText"));
        unit.SetValue(DockPanel.DockProperty, Dock.Right);
        unit.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 0, 0, 0));
        var number = new FrameworkElementFactory(typeof(TextBlock));
        number.SetBinding(TextBlock.TextProperty, new Binding("NumberText"));
        number.SetValue(DockPanel.DockProperty, Dock.Right);
        number.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
        grid.AppendChild(unit);
        grid.AppendChild(number);
        grid.AppendChild(label);
        return new DataTemplate { VisualTree = grid };
    }
}
