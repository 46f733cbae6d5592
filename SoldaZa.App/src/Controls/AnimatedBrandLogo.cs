/*
 * Draws a ring image beneath a static logo image and spins the ring only while the control is
 * loaded and visible, IsAnimationEnabled is true, and the system's client-area animation setting
 * is on. Loaded, IsVisibleChanged and property changes all route through UpdateAnimation, which
 * starts or stops the spin, while Unloaded stops it directly. Stopping keeps the ring at its
 * current angle, so the next start resumes there.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace SoldaZa.App.Controls;

/// <summary>
/// Renders the brand logo with a ring that completes a revolution
/// every twelve seconds.
/// </summary>
public sealed class AnimatedBrandLogo : Grid
{
    /// <summary>
    /// The ring image uses this as its render transform, so animating its Angle turns only the ring
    /// layer.
    /// </summary>
    private readonly RotateTransform _ringRotation = new();

    public AnimatedBrandLogo()
    {
        // The logo is decorative and takes no mouse input.
        IsHitTestVisible = false;
        RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
        // Added first so it draws beneath the logo; the origin of (0.5, 0.5) turns it about its
        // own centre.
        Children.Add(new Image
        {
            Source = LoadSprite("logo-ring.png"),
            Stretch = Stretch.Uniform,
            RenderTransform = _ringRotation,
            RenderTransformOrigin = new Point(0.5, 0.5)
        });
        Children.Add(new Image
        {
            Source = LoadSprite("logo.png"),
            Stretch = Stretch.Uniform
        });

        Loaded += (_, _) => UpdateAnimation();
        Unloaded += (_, _) => StopAnimation();
        IsVisibleChanged += (_, _) => UpdateAnimation();
    }

    /// <summary>
    /// Defaults to false, so the ring stays still until a caller turns animation on.
    /// </summary>
    public static readonly DependencyProperty IsAnimationEnabledProperty =
        DependencyProperty.Register(
            nameof(IsAnimationEnabled),
            typeof(bool),
            typeof(AnimatedBrandLogo),
            new FrameworkPropertyMetadata(false, OnAnimationPermissionChanged));

    public bool IsAnimationEnabled
    {
        get => (bool)GetValue(IsAnimationEnabledProperty);
        set => SetValue(IsAnimationEnabledProperty, value);
    }

    private static BitmapImage LoadSprite(string name)
    {
        var image = new BitmapImage();
        image.BeginInit();
        image.UriSource = new Uri($"pack://application:,,,/SoldaZa;component/Assets/{name}", UriKind.Absolute);
        // OnLoad reads the whole image during EndInit, so no stream stays open afterwards.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.EndInit();
        image.Freeze();
        return image;
    }

    private static void OnAnimationPermissionChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        ((AnimatedBrandLogo)target).UpdateAnimation();
    }

    private void UpdateAnimation()
    {
        if (!IsLoaded || !IsVisible || !IsAnimationEnabled || !SystemParameters.ClientAreaAnimation)
        {
            StopAnimation();
            return;
        }

        // Already spinning, so repeated Loaded or visibility events return here instead of
        // restarting the timeline.
        if (_ringRotation.HasAnimatedProperties)
        {
            return;
        }

        // Resumes from the held angle: if the ring stopped at 90 degrees, each cycle runs from 90
        // to 450.
        var from = _ringRotation.Angle;
        var rotation = new DoubleAnimation(from, from + 360, TimeSpan.FromSeconds(12))
        {
            RepeatBehavior = RepeatBehavior.Forever
        };
        Timeline.SetDesiredFrameRate(rotation, 30);
        rotation.Freeze();
        _ringRotation.BeginAnimation(RotateTransform.AngleProperty, rotation, HandoffBehavior.SnapshotAndReplace);
    }

    private void StopAnimation()
    {
        if (!_ringRotation.HasAnimatedProperties)
        {
            return;
        }

        // The angle is read while the animation is still applied, and the modulo keeps it within
        // one turn (450 becomes 90). It is assigned after the animation is removed because the
        // property would otherwise fall back to its base value.
        var angle = _ringRotation.Angle % 360;
        _ringRotation.BeginAnimation(RotateTransform.AngleProperty, null);
        _ringRotation.Angle = angle;
    }
}
