/*
 * Reports to the bound MemoryPanelViewModel whether the card is really on screen. It combines WPF
 * visibility with a viewport flag that a parent sets through SetViewportVisible, and it closes the
 * settings popup when the card is hidden, unloaded, or Escape is pressed inside it. Opening the
 * popup focuses its first setting, and closing it returns focus to the settings button.
 */
using System.Windows;
using System.Windows.Input;
using SoldaZa.Presentation.Memory;

namespace SoldaZa.App.Views;

public partial class MemoryCardView
{
    private bool _viewportVisible = true;

    public MemoryCardView()
    {
        InitializeComponent();
        IsVisibleChanged += (_, _) => UpdateVisibility();
        Loaded += (_, _) => UpdateVisibility();
        Unloaded += (_, _) =>
        {
            if (DataContext is MemoryPanelViewModel viewModel)
            {
                viewModel.SetCardVisible(false);
                viewModel.IsSettingsOpen = false;
            }
        };
        DataContextChanged += (_, e) =>
        {
            // The old view model is marked hidden first, so a detached model is not left counted
            // as visible.
            if (e.OldValue is MemoryPanelViewModel oldViewModel)
            {
                oldViewModel.SetCardVisible(false);
            }
            UpdateVisibility();
        };
        SettingsPopup.Opened += (_, _) => SettingsContent.FocusFirstSetting();
        SettingsPopup.Closed += (_, _) =>
        {
            if (IsVisible && (Window.GetWindow(this)?.IsActive ?? false))
            {
                SettingsButton.Focus();
            }
        };
        SettingsContent.PreviewKeyDown += (_, e) =>
        {
            if (e.Key != Key.Escape || DataContext is not MemoryPanelViewModel viewModel)
            {
                return;
            }
            viewModel.IsSettingsOpen = false;
            e.Handled = true;
        };
    }

    public void SetViewportVisible(bool visible)
    {
        if (_viewportVisible == visible)
        {
            return;
        }
        _viewportVisible = visible;
        UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        if (DataContext is not MemoryPanelViewModel viewModel)
        {
            return;
        }
        // Both flags must hold: a loaded card scrolled out of the viewport reports false and
        // closes settings.
        viewModel.SetCardVisible(IsVisible && _viewportVisible);
        if (!IsVisible || !_viewportVisible)
        {
            viewModel.IsSettingsOpen = false;
        }
    }
}
