using System.Windows;
using System.Windows.Media;
using SoldaZa.Presentation;

namespace SoldaZa.App;

/// <summary>
/// Attached UI scale of the shell. Factor and Density inherit down the element tree from where
/// MainWindow sets them (ShellRoot), so a view such as OverviewView sees a density change in its
/// own OnPropertyChanged.
/// </summary>
public static class UiScale
{
    public static readonly DependencyProperty FactorProperty = DependencyProperty.RegisterAttached(
        "Factor", typeof(double), typeof(UiScale),
        new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.Inherits));

    public static readonly DependencyProperty DensityProperty = DependencyProperty.RegisterAttached(
        "Density", typeof(UiDensity), typeof(UiScale),
        new FrameworkPropertyMetadata(UiDensity.Normal, FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// The shell's current factor, for windows outside the shell's element tree (popups, widget,
    /// alert windows), which do not inherit the attached value.
    /// </summary>
    public static double ShellFactor { get; private set; } = 1d;

    public static double GetFactor(DependencyObject element) => (double)element.GetValue(FactorProperty);

    public static void SetFactor(DependencyObject element, double value) => element.SetValue(FactorProperty, value);

    public static UiDensity GetDensity(DependencyObject element) => (UiDensity)element.GetValue(DensityProperty);

    public static void SetDensity(DependencyObject element, UiDensity value) => element.SetValue(DensityProperty, value);

    public static void PublishShellFactor(double scale) => ShellFactor = scale;

    /// <summary>
    /// A frozen layout transform for the factor; 1 gives the identity transform, so an unscaled
    /// shell lays out without a transform.
    /// </summary>
    public static Transform TransformFor(double scale)
    {
        if (scale == 1d)
            return Transform.Identity;
        var transform = new ScaleTransform(scale, scale);
        transform.Freeze();
        return transform;
    }
}

/// <summary>
/// Whether the navigation rail shows its labels. Inherits down the rail, so each navigation item
/// can collapse its label when the rail is narrow.
/// </summary>
public static class ShellNavigation
{
    public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.RegisterAttached(
        "IsExpanded", typeof(bool), typeof(ShellNavigation),
        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));

    public static bool GetIsExpanded(DependencyObject element) => (bool)element.GetValue(IsExpandedProperty);

    public static void SetIsExpanded(DependencyObject element, bool value) => element.SetValue(IsExpandedProperty, value);
}
