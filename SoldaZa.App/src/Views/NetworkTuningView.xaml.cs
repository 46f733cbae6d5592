/*
 * Adjusts the network tuning layout to its size. FitHero moves HeroGain under the route hero when
 * the hero is narrower than 1000 units, hiding the divider and its column. FitWorkspace gives the
 * workspace tabs the height left under the upper grid rows. Both rerun whenever the watched
 * elements resize.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SoldaZa.App.Views;

public partial class NetworkTuningView
{
    private const double HeroWideMinWidth = 1000d;
    /// <summary>
    /// Null until FitHero first runs, so the first call always applies a layout.
    /// </summary>
    private bool? _heroCompact;

    public NetworkTuningView()
    {
        InitializeComponent();
        Loaded += (_, _) => FitWorkspace();
        SizeChanged += (_, _) => FitWorkspace();
        WorkspaceRoot.SizeChanged += (_, _) => FitWorkspace();
        RouteHero.SizeChanged += (_, _) => FitHero();
    }

    private void FitHero()
    {
        bool stacked = RouteHero.ActualWidth < HeroWideMinWidth;
        if (stacked == _heroCompact)
        {
            return;
        }

        _heroCompact = stacked;
        Grid.SetRow(HeroGain, stacked ? 2 : 1);
        Grid.SetColumn(HeroGain, stacked ? 1 : 3);
        HeroGain.Margin = stacked ? new Thickness(0, 6, 0, 0) : new Thickness(0);
        HeroGain.HorizontalAlignment = stacked ? HorizontalAlignment.Center : HorizontalAlignment.Stretch;
        HeroDivider.Visibility = stacked ? Visibility.Collapsed : Visibility.Visible;
        HeroGainColumn.Width = stacked ? new GridLength(0) : new GridLength(260);
    }

    /// <summary>
    /// Bounds the workspace tabs to whatever height the rows above them leave.
    /// </summary>
    private void FitWorkspace()
    {
        if (!IsLoaded || ActualHeight <= 0)
        {
            return; // sizes are meaningless before the view has a real size
        }

        double reserved = WorkspaceRoot.Margin.Top + WorkspaceRoot.Margin.Bottom
                        + WorkspaceTabs.Margin.Top + WorkspaceTabs.Margin.Bottom;
        foreach (UIElement child in WorkspaceRoot.Children)
        {
            // Rows 0 to 3 are counted as space above the tabs.
            if (Grid.GetRow(child) < 4)
            {
                reserved += child.DesiredSize.Height;
            }
        }

        // Floor of 280: a 700-high view with 500 reserved gives 198, which is raised to 280.
        double height = Math.Max(280, ActualHeight - reserved - 2);
        // Changes under one unit are ignored.
        if (Math.Abs(WorkspaceTabs.Height - height) > 1)
        {
            WorkspaceTabs.Height = height;
        }
    }
}
