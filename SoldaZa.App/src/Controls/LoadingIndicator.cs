/*
 * A small busy spinner: a faint ring with a rotating arc on top. It is shown only while IsActive
 * is true. It spins only when it is also loaded, visible and IsAnimationEnabled is set, and the
 * system's client-area animation setting is on. Both property callbacks and the Loaded, Unloaded
 * and IsVisibleChanged handlers go through UpdateAnimation, which either starts one endless
 * rotation or calls StopAnimation. Stopping keeps the current angle, so a restart resumes from
 * where the arc stood, and UI Automation reports the control as a progress bar.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace SoldaZa.App.Controls;

public sealed class LoadingIndicator : Viewbox
{
    /// <summary>
    /// Changing IsActive drives Visibility, so an inactive indicator collapses and takes no layout
    /// space.
    /// </summary>
    public static readonly DependencyProperty IsActiveProperty =
        DependencyProperty.Register(
            nameof(IsActive),
            typeof(bool),
            typeof(LoadingIndicator),
            new FrameworkPropertyMetadata(false, OnActivityChanged));

    /// <summary>
    /// Defaults to false, so an active indicator shows a still arc until this is also set.
    /// </summary>
    public static readonly DependencyProperty IsAnimationEnabledProperty =
        DependencyProperty.Register(
            nameof(IsAnimationEnabled),
            typeof(bool),
            typeof(LoadingIndicator),
            new FrameworkPropertyMetadata(false, OnAnimationChanged));

    /// <summary>
    /// Rotation applied to the arc; its Angle carries both the running spin and the angle kept
    /// after a stop.
    /// </summary>
    private readonly RotateTransform _rotation;

    public LoadingIndicator()
    {
        // The rotation centre (10,10) is the middle of the 20x20 canvas, so the arc turns in
        // place.
        _rotation = new RotateTransform(0, 10, 10);
        Width = 20;
        Height = 20;
        // Never takes clicks or keyboard focus away from the controls around it.
        IsHitTestVisible = false;
        Focusable = false;
        // Starts collapsed to match IsActive's default of false, because the change callback does
        // not run for the default value.
        Visibility = Visibility.Collapsed;

        var canvas = new Canvas
        {
            Width = 20,
            Height = 20
        };

        var track = new Ellipse
        {
            Width = 16,
            Height = 16,
            StrokeThickness = 2,
            Opacity = .18
        };
        // A resource reference rather than a fixed brush, so a changed "NeonAccentBright" resource
        // re-colours the ring.
        track.SetResourceReference(Shape.StrokeProperty, "NeonAccentBright");
        Canvas.SetLeft(track, 2);
        Canvas.SetTop(track, 2);

        // Arc of radius 8 on the same circle as the ring, running clockwise the long way from the
        // top point (10,2) to the left point (2,10), which covers three quarters of the circle.
        var sweep = new System.Windows.Shapes.Path
        {
            Data = Geometry.Parse("M 10,2 A 8,8 0 1 1 2,10"),
            StrokeThickness = 2,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            RenderTransform = _rotation
        };
        sweep.Data.Freeze();
        sweep.SetResourceReference(Shape.StrokeProperty, "NeonAccentBright");

        canvas.Children.Add(track);
        canvas.Children.Add(sweep);
        Child = canvas;

        // Loaded and visibility changes re-check every start condition; Unloaded stops the clock
        // so it does not keep running outside the visual tree.
        Loaded += (_, _) => UpdateAnimation();
        Unloaded += (_, _) => StopAnimation();
        IsVisibleChanged += (_, _) => UpdateAnimation();
    }

    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    public bool IsAnimationEnabled
    {
        get => (bool)GetValue(IsAnimationEnabledProperty);
        set => SetValue(IsAnimationEnabledProperty, value);
    }

    /// <summary>
    /// True while an animation clock is attached to Angle; both UpdateAnimation and StopAnimation
    /// use it as a guard.
    /// </summary>
    internal bool IsAnimating => _rotation.HasAnimatedProperties;

    protected override AutomationPeer OnCreateAutomationPeer() =>
        new LoadingIndicatorAutomationPeer(this);

    private static void OnActivityChanged(
        DependencyObject target,
        DependencyPropertyChangedEventArgs args)
    {
        var indicator = (LoadingIndicator)target;
        // SetCurrentValue changes the effective Visibility without replacing a binding or style
        // value set on it.
        indicator.SetCurrentValue(
            VisibilityProperty,
            indicator.IsActive ? Visibility.Visible : Visibility.Collapsed);
        indicator.UpdateAnimation();
    }

    private static void OnAnimationChanged(
        DependencyObject target,
        DependencyPropertyChangedEventArgs args) =>
        ((LoadingIndicator)target).UpdateAnimation();

    private void UpdateAnimation()
    {
        // If any one condition fails, the spin stops; the last check follows the user's system
        // animation preference.
        if (!IsActive
            || !IsLoaded
            || !IsVisible
            || !IsAnimationEnabled
            || !SystemParameters.ClientAreaAnimation)
        {
            StopAnimation();
            return;
        }

        // Keeps repeated callbacks, such as Loaded followed by IsVisibleChanged, from restarting
        // the animation and making the arc jump.
        if (IsAnimating)
            return;

        // Runs from the current angle to a full turn beyond it in one second, so an arc stopped at
        // 135 resumes from 135 to 495 without a jump.
        var animation = new DoubleAnimation(
            _rotation.Angle,
            _rotation.Angle + 360,
            TimeSpan.FromSeconds(1))
        {
            RepeatBehavior = RepeatBehavior.Forever
        };
        // Caps the frame rate at 30 per second to limit rendering work for a small spinner.
        Timeline.SetDesiredFrameRate(animation, 30);
        animation.Freeze();

        _rotation.BeginAnimation(
            RotateTransform.AngleProperty,
            animation);
    }

    private void StopAnimation()
    {
        if (!IsAnimating)
            return;

        // The animated value must be read before the animation is removed, because removing it
        // returns Angle to its base value. The modulo keeps it within one turn, so 495 becomes
        // 135.
        var angle = _rotation.Angle % 360;
        _rotation.BeginAnimation(RotateTransform.AngleProperty, null);
        _rotation.Angle = angle;
    }

    /// <summary>
    /// Gives assistive tools a class name and the progress bar control type, and keeps the element
    /// in the control view.
    /// </summary>
    private sealed class LoadingIndicatorAutomationPeer : FrameworkElementAutomationPeer
    {
        public LoadingIndicatorAutomationPeer(LoadingIndicator owner)
            : base(owner)
        {
        }

        protected override string GetClassNameCore() => nameof(LoadingIndicator);

        protected override AutomationControlType GetAutomationControlTypeCore() =>
            AutomationControlType.ProgressBar;

        protected override bool IsControlElementCore() => true;
    }
}
