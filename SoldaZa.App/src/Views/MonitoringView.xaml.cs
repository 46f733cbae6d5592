using System.Windows;
using System.Windows.Controls;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Monitoring;

namespace SoldaZa.App.Views;

public partial class MonitoringView
{
    /// <summary>
    /// True while the AI conversation should stay pinned to its newest output.
    /// </summary>
    private bool _followAiOutput = true;

    public MonitoringView()
    {
        InitializeComponent();
    }

    private void OnSampleSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only scrolls while following the latest sample, and only once a sample is selected.
        if (DataContext is not MainViewModel { Monitor: { FollowLatest: true, SelectedSample: { } selected } })
        {
            return;
        }

        SampleGrid.ScrollIntoView(selected);
    }

    /// <summary>
    /// Binds the process picked in the game picker as the recorded game; the picker lists the
    /// process rows, which carry no image path, so the row is made from name, PID and start time.
    /// </summary>
    private void OnChooseGameClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is not MainViewModel viewModel || GamePicker.SelectedItem is not ProcessRow process)
        {
            return;
        }

        viewModel.Monitor.ChooseGameCommand.Execute(
            new MonitorGamePickerRow(process.Pid, process.StartTime, process.Name, string.Empty));
    }

    private void OnAiConversationScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (sender is not ScrollViewer scrollViewer)
        {
            return;
        }

        // Nothing to scroll means the user cannot have scrolled away, so following resumes.
        if (scrollViewer.ScrollableHeight <= 0)
        {
            _followAiOutput = true;
        }

        // Content growth, not user scrolling: pin to the end only while following.
        if (e.ExtentHeightChange != 0)
        {
            if (_followAiOutput)
            {
                scrollViewer.ScrollToEnd();
            }

            return;
        }

        if (e.VerticalChange != 0)
        {
            // The 2 px tolerance lets a view resting near the bottom still count as following;
            // scrolling up further stops following until the user returns.
            _followAiOutput = scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight - 2;
        }
    }
}
