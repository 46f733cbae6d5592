/*
 * Turns a horizontal drag, a tap or the Left/Right keys into the on/off state of a boost switch,
 * and draws thumb, fill bar, chevrons and a percentage from one Position between 0 and 1. During a
 * drag the handlers set Position directly; on release EndDrag either changes IsOn or springs the
 * thumb back. ApplyStage animates Position to 0 or 1 for each stage unless a drag is running.
 * Every Position change reaches Render through the property callback, while UpdateAmbient pulses
 * chevron opacity separately.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace SoldaZa.App.BoostWorkshop;

/// <summary>
/// A live gas lever: a thumb the user drags right until it clicks into BOOST, then left to release.
/// </summary>
public partial class ThrottleBoostVariant : BoostVariantControl
{
    /// <summary>
    /// Fraction of travel the thumb must pass to switch on; switching off needs the mirror value,
    /// 0.20 or less.
    /// </summary>
    internal const double CommitThreshold = 0.80d;

    private const double TrackWidth = 330d;
    private const double ThumbSize = 64d;
    private const double ThumbInset = 6d;
    /// <summary>
    /// 330 − 12 − 64 = 254 px, the thumb's full movement at Position 1.
    /// </summary>
    private const double Travel = TrackWidth - (ThumbInset * 2d) - ThumbSize;
    private const int ChevronCount = 8;
    private const double ChevronStartX = 92d;
    private const double ChevronSpacing = 28d;

    private static readonly Geometry ChevronGeometry = Freeze(Geometry.Parse("M0,0 L6,0 L14,12 L6,24 L0,24 L8,12 Z"));
    private static readonly SolidColorBrush DimChevron = Brush("#FF22323A");

    private static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
        nameof(Position), typeof(double), typeof(ThrottleBoostVariant),
        new PropertyMetadata(0d, static (d, e) => ((ThrottleBoostVariant)d).Render((double)e.NewValue)));

    private readonly Path[] _chevrons = new Path[ChevronCount];
    private readonly SolidColorBrush[] _litChevrons = new SolidColorBrush[ChevronCount];

    private bool _dragging;
    private bool _moved;
    private Point _dragStart;
    private double _dragFrom;

    public ThrottleBoostVariant()
    {
        InitializeComponent();

        for (var index = 0; index < ChevronCount; index++)
        {
            _litChevrons[index] = WorkshopPalette.Ramp(index / (double)(ChevronCount - 1));
            _chevrons[index] = new Path { Data = ChevronGeometry, Width = 14, Height = 24, Fill = DimChevron };
            // Chevron centres fall at 92, 120 … 288; subtracting half the 14 px width gives the
            // left edge.
            Canvas.SetLeft(_chevrons[index], ChevronStartX + (index * ChevronSpacing) - 7d);
            Canvas.SetTop(_chevrons[index], 26d);
            Chevrons.Children.Add(_chevrons[index]);
        }

        Toggle.PreviewMouseLeftButtonDown += OnDragStart;
        Toggle.PreviewMouseMove += OnDragMove;
        Toggle.PreviewMouseLeftButtonUp += (_, e) =>
        {
            if (!_dragging)
            {
                return;
            }

            e.Handled = true;
            // Releasing capture can also raise LostMouseCapture; EndDrag's guard makes whichever
            // call comes second do nothing.
            Toggle.ReleaseMouseCapture();
            EndDrag();
        };
        Toggle.LostMouseCapture += (_, _) =>
        {
            if (_dragging)
            {
                EndDrag();
            }
        };
        Toggle.PreviewKeyDown += (_, e) =>
        {
            if (e.Key is Key.Right or Key.Left)
            {
                e.Handled = true;
                SetOn(e.Key == Key.Right);
            }
        };
        Toggle.ClickRequested += (_, _) => SetOn(!IsOn);

        Render(0d);
    }

    internal double Position
    {
        get => (double)GetValue(PositionProperty);
        private set => SetValue(PositionProperty, value);
    }

    /// <summary>
    /// Any fill other than the shared DimChevron instance counts as lit.
    /// </summary>
    internal bool IsChevronLit(int index) => !ReferenceEquals(_chevrons[index].Fill, DimChevron);

    protected override bool IsGestureActive => _dragging;

    private static Geometry Freeze(Geometry geometry)
    {
        geometry.Freeze();
        return geometry;
    }

    #region Input

    private void OnDragStart(object sender, MouseButtonEventArgs e)
    {
        e.Handled = true;
        Toggle.Focus();
        _dragStart = e.GetPosition(Track);
        Snap(this, PositionProperty, Position);
        _dragFrom = Position;
        _dragging = true;
        _moved = false;
        Toggle.CaptureMouse();
        RefreshAmbient();
    }

    private void OnDragMove(object sender, MouseEventArgs e)
    {
        if (!_dragging)
        {
            return;
        }

        e.Handled = true;
        var delta = e.GetPosition(Track).X - _dragStart.X;
        // Moving more than 3 px marks a drag; anything smaller counts as a tap on release.
        if (Math.Abs(delta) > 3d)
        {
            _moved = true;
        }

        // Pixels become travel fraction: dragging 127 px right from 0 gives 0.5, clamped to 0…1.
        Position = Math.Clamp(_dragFrom + (delta / Travel), 0d, 1d);
    }

    private void EndDrag()
    {
        if (!_dragging)
        {
            return;
        }

        // Cleared before IsOn may change, because ApplyStage leaves Position alone while this flag
        // is set.
        _dragging = false;

        // A tap only wiggles the thumb. A drag from off ending at 0.85 switches on; one ending at
        // 0.5 springs back to its end with a slight overshoot.
        if (!_moved)
        {
            Nudge();
        }
        else if (!IsOn && Position >= CommitThreshold)
        {
            IsOn = true;
        }
        else if (IsOn && Position <= (1d - CommitThreshold))
        {
            IsOn = false;
        }
        else
        {
            Animate(this, PositionProperty, IsOn ? 1d : 0d, 300, new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.35 });
            Hint.Text = IsOn ? "Kapatmak için sonuna kadar sola çek" : "Sonuna kadar kaydır";
        }

        RefreshAmbient();
    }

    internal void SimulateDrag(double toPosition)
    {
        // Sets the flags a real drag would, so EndDrag applies its commit rules to the given
        // position; capture is released only if it was obtained.
        var hadCapture = Toggle.CaptureMouse();
        _dragging = true;
        _moved = true;
        Snap(this, PositionProperty, Math.Clamp(toPosition, 0d, 1d));

        if (hadCapture)
        {
            Toggle.ReleaseMouseCapture();
        }

        EndDrag();
    }

    private void SetOn(bool on)
    {
        if (on == IsOn)
        {
            Nudge();
            return;
        }

        IsOn = on;
    }

    private void Nudge()
    {
        // Moves 0.12 toward the middle in 140 ms, then returns by 420 ms with overshoot: 0 → 0.12
        // → 0 when off, 1 → 0.88 → 1 when on.
        var rest = IsOn ? 1d : 0d;
        var animation = new DoubleAnimationUsingKeyFrames();
        animation.KeyFrames.Add(
            new EasingDoubleKeyFrame(rest + (IsOn ? -0.12 : 0.12), KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(140)), new QuadraticEase { EasingMode = EasingMode.EaseOut }));
        animation.KeyFrames.Add(
            new EasingDoubleKeyFrame(rest, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(420)), new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.4 }));
        BeginAnimation(PositionProperty, animation);
        Hint.Text = IsOn ? "← Kapatmak için sola kaydır" : "Hızlandırmak için sağa kaydır →";
    }

    #endregion

    #region Presentation

    private void Render(double position)
    {
        ThumbShift.X = position * Travel;
        // The fill runs from the track start to the thumb's right edge: 70 px at Position 0, 324
        // px at 1.
        Fill.Width = ThumbInset + ThumbSize + (position * Travel);
        // At Position 0.5 while Waiting: (0.25 + 0.375) × 0.7 ≈ 0.44.
        Fill.Opacity = (0.25 + (0.75 * position)) * Stage switch
        {
            BoostWorkshopStage.Waiting => 0.7d,
            BoostWorkshopStage.Applying => 0.85d,
            _ => 1d
        };

        // A chevron lights once this point, 22 px ahead of the thumb centre, reaches its centre:
        // 60 at Position 0 lights none, 314 at 1 lights all eight.
        var thumbCenter = ThumbInset + (ThumbSize / 2d) + (position * Travel) + 22d;
        for (var index = 0; index < ChevronCount; index++)
        {
            _chevrons[index].Fill = thumbCenter >= ChevronStartX + (index * ChevronSpacing) ? _litChevrons[index] : DimChevron;
        }

        var pct = (int)Math.Round(position * 100d);
        Percent.Text = $"%{pct}";
        // The bright colour begins at 80 %, the same point as CommitThreshold.
        Percent.Foreground = pct >= 80 ? WorkshopPalette.AccentBright : pct > 0 ? WorkshopPalette.ActionText : WorkshopPalette.Faint;
    }

    protected override void ApplyStage(BoostWorkshopStage previous, BoostWorkshopStage stage, bool animate)
    {
        var on = stage != BoostWorkshopStage.Ready;
        ActionLabel.Text = stage switch
        {
            BoostWorkshopStage.Ready => "HIZLANDIR",
            BoostWorkshopStage.Active => "TAM GAZ",
            _ => "BOOST AÇIK"
        };
        ActionLabel.Foreground = on ? WorkshopPalette.AccentBright : WorkshopPalette.ActionText;
        Hint.Text = on ? "← Kapatmak için sola kaydır" : "Sağa kaydır → hızlan";
        AutomationProperties.SetName(Toggle, on ? "Gaz kolu: BOOST açık" : "Gaz kolu: sağa kaydırarak hızlandır");

        // During a drag labels still update, but the thumb is not moved out from under the
        // pointer.
        if (_dragging)
        {
            return;
        }

        if (animate)
        {
            Animate(this, PositionProperty, on ? 1d : 0d, 340, new QuadraticEase { EasingMode = EasingMode.EaseOut });
        }
        else
        {
            Snap(this, PositionProperty, on ? 1d : 0d);
        }

        // Render reads Stage for fill opacity, and the Position callback runs only when the value
        // changes, so Render is called directly.
        Render(Position);
    }

    protected override void UpdateAmbient(bool run, BoostWorkshopStage stage)
    {
        // Passing null removes each chevron's opacity animation.
        if (!run)
        {
            foreach (var chevron in _chevrons)
            {
                chevron.BeginAnimation(OpacityProperty, null);
            }

            return;
        }

        var cycleMs = stage switch
        {
            BoostWorkshopStage.Waiting => 1400,
            BoostWorkshopStage.Applying => 900,
            _ => 520
        };
        var cycle = TimeSpan.FromMilliseconds(cycleMs);

        for (var index = 0; index < ChevronCount; index++)
        {
            var animation = new DoubleAnimationUsingKeyFrames
            {
                Duration = cycle,
                RepeatBehavior = RepeatBehavior.Forever,
                BeginTime = TimeSpan.FromTicks(cycle.Ticks * index / ChevronCount)
            };
            // Each cycle flashes to full opacity, fades to 0.30 by 40 % and holds there.
            animation.KeyFrames.Add(new LinearDoubleKeyFrame(1.0, KeyTime.FromPercent(0d)));
            animation.KeyFrames.Add(new LinearDoubleKeyFrame(0.30, KeyTime.FromPercent(0.4)));
            animation.KeyFrames.Add(new LinearDoubleKeyFrame(0.30, KeyTime.FromPercent(1d)));
            _chevrons[index].BeginAnimation(OpacityProperty, animation);
        }
    }

    #endregion
}
