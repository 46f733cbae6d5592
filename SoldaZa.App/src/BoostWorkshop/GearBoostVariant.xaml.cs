/*
 * Drives a three-stop gear selector whose knob, choice buttons, accessible name and segment meter
 * all follow the computed Gear, which combines IsOn, IsUltra and IsUltraLocked. Clicks, Up/Down
 * keys and knob drags all end in Select, which writes IsOn and IsUltra; changes to IsUltra or
 * IsUltraLocked reach UpdateGear through OnGearInputChanged, and stage changes reach it through
 * ApplyStage. UpdateGear records the lit segment count in _litCount, which UpdateAmbient reads to
 * pick the segment to pulse. During a drag _dragging keeps gear updates from moving the knob,
 * which follows the pointer until release picks the nearest stop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SoldaZa.App.BoostWorkshop;

/// <summary>
/// The workshop's Boost gear: a gate with three stops - ULTRA at the top, BOOST in the middle and
/// OFF at the bottom - beside a ten-segment meter. The ULTRA stop shows a PRO mark while it is
/// locked. The knob snaps to a stop; dragging follows the hand and releases to the nearest one, and
/// the lit run of the meter marks the gear.
/// </summary>
public partial class GearBoostVariant : BoostVariantControl
{
    /// <summary>
    /// Distance of the ULTRA and OFF stops from the middle BOOST stop on the knob's Y translation;
    /// ULTRA sits at the negative offset and OFF at the positive one.
    /// </summary>
    private const double DetentOffset = 68;
    private const int SegmentCount = 10;
    /// <summary>
    /// Segments lit in BOOST; ULTRA lights all SegmentCount segments and OFF lights none.
    /// </summary>
    private const int BoostSegments = 6;

    public static readonly DependencyProperty IsUltraProperty = DependencyProperty.Register(
        nameof(IsUltra), typeof(bool), typeof(GearBoostVariant),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnGearInputChanged));

    public static readonly DependencyProperty IsUltraLockedProperty = DependencyProperty.Register(
        nameof(IsUltraLocked), typeof(bool), typeof(GearBoostVariant),
        new FrameworkPropertyMetadata(false, OnGearInputChanged));

    private static readonly SolidColorBrush DimSegment = Brush("#FF18242A");
    private static readonly SolidColorBrush IdleKnobBorder = Brush("#FF3A4A52");

    private readonly Border[] _segments = new Border[SegmentCount];
    private readonly Brush[] _litSegments = new Brush[SegmentCount];
    /// <summary>
    /// Number of segments lit by the last UpdateGear; the next update compares against it to find
    /// newly lit segments, and UpdateAmbient uses it to find the top lit one.
    /// </summary>
    private int _litCount;
    /// <summary>
    /// Index of the segment currently pulsing, or -1 when none is.
    /// </summary>
    private int _pulsing = -1;
    private bool _dragging;
    private double _dragStartY;
    private double _dragFrom;

    public GearBoostVariant()
    {
        InitializeComponent();

        for (int i = 0; i < SegmentCount; i++)
        {
            // The boost run follows the palette ramp, the remaining segments are the Ultra run.
            _litSegments[i] = i < BoostSegments
                ? WorkshopPalette.Ramp(i / (double)(BoostSegments - 1))
                : Brush(i < BoostSegments + 2 ? "#FF9C7BFF" : "#FFC79BFF");
            _segments[i] = new Border
            {
                Width = 30,
                Height = 12,
                CornerRadius = new CornerRadius(2),
                Margin = new Thickness(0, 2, 0, 2),
                Background = DimSegment,
            };
        }
        // Added in reverse so the first segment ends up last in the meter.
        for (int i = SegmentCount - 1; i >= 0; i--) Meter.Children.Add(_segments[i]);

        UltraChoice.Click += (_, _) => Select(BoostGear.Ultra);
        BoostChoice.Click += (_, _) => Select(BoostGear.Boost);
        OffChoice.Click += (_, _) => Select(BoostGear.Off);
        Gate.PreviewKeyDown += OnGateKey;
        Knob.MouseLeftButtonDown += OnKnobDown;
        Knob.MouseMove += OnKnobMove;
        // Releasing capture raises LostMouseCapture, which ends the drag.
        Knob.MouseLeftButtonUp += (_, e) =>
        {
            if (!_dragging) return;
            e.Handled = true;
            Knob.ReleaseMouseCapture();
        };
        // Ending the drag here also covers capture lost without a button release.
        Knob.LostMouseCapture += (_, _) =>
        {
            if (_dragging) EndKnobDrag();
        };
    }

    public bool IsUltra
    {
        get { return (bool)GetValue(IsUltraProperty); }
        set { SetValue(IsUltraProperty, value); }
    }

    /// <summary>When set, the ULTRA stop cannot be chosen and shows the PRO mark.</summary>
    public bool IsUltraLocked
    {
        get { return (bool)GetValue(IsUltraLockedProperty); }
        set { SetValue(IsUltraLockedProperty, value); }
    }

    /// <summary>
    /// A locked ULTRA request reads as BOOST: IsOn true, IsUltra true and IsUltraLocked true give
    /// BoostGear.Boost.
    /// </summary>
    public BoostGear Gear => !IsOn ? BoostGear.Off
        : IsUltra && !IsUltraLocked ? BoostGear.Ultra
        : BoostGear.Boost;

    /// <summary>The segments the gear is currently lighting (test hook).</summary>
    internal int LitSegmentCount => _litCount;

    /// <summary>
    /// Tells the base class a drag is in progress.
    /// </summary>
    protected override bool IsGestureActive => _dragging;

    /// <summary>Ambient motion runs only while Waiting or Applying.</summary>
    protected override bool WantsAmbient(BoostWorkshopStage stage) =>
        stage is BoostWorkshopStage.Waiting or BoostWorkshopStage.Applying;

    /// <summary>
    /// Sets the requested gear and moves the knob to its stop. A locked ULTRA request keeps the
    /// current gear, shakes the knob and flashes the lock hint instead.
    /// </summary>
    public void Select(BoostGear gear)
    {
        if (gear == BoostGear.Ultra && IsUltraLocked)
        {
            // Puts the choice buttons back on the current gear, undoing the check the ULTRA click
            // may have left.
            SyncChoices(Gear);
            Bounce();
            return;
        }

        // OFF clears IsUltra too, so turning back on later starts in BOOST rather than ULTRA.
        if (gear == BoostGear.Off) { IsOn = false; IsUltra = false; }
        else { IsUltra = gear == BoostGear.Ultra; IsOn = true; }
        SyncChoices(Gear);

        // While dragging, the knob stays under the pointer; EndKnobDrag clears _dragging before
        // calling Select so the knob then animates to its stop.
        if (!_dragging)
        {
            Animate(KnobShift, TranslateTransform.YProperty, Offset(Gear), 280,
                new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 });
        }
    }

    private void SyncChoices(BoostGear gear)
    {
        UltraChoice.IsChecked = gear == BoostGear.Ultra;
        BoostChoice.IsChecked = gear == BoostGear.Boost;
        OffChoice.IsChecked = gear == BoostGear.Off;
    }

    private static void OnGearInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var self = (GearBoostVariant)d;
        // The PRO badge is updated even before load; gear visuals wait until the control is
        // loaded.
        self.ProBadge.Visibility = self.IsUltraLocked ? Visibility.Visible : Visibility.Collapsed;
        if (!self.IsLoaded) return;
        self.UpdateGear(self.CanAnimate);
        self.RefreshAmbient();
    }

    private void OnGateKey(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Up && e.Key != Key.Down) return;
        // Up adds one to the gear's numeric value and Down subtracts one; a result outside 0 to 2
        // is ignored, so at an end stop the key is consumed but nothing changes.
        e.Handled = true;   // the arrows belong to the gate, not the tab list or a scroll viewer
        int step = e.Key == Key.Up ? +1 : -1;
        int value = (int)Gear + step;
        if (value is >= 0 and <= 2) Select((BoostGear)value);
    }

    private void OnKnobDown(object sender, MouseButtonEventArgs e)
    {
        e.Handled = true;
        Gate.Focus();
        _dragStartY = e.GetPosition(Gate).Y;
        // Passes the knob's current value to Snap so the drag starts from where the knob is shown,
        // even mid-animation.
        Snap(KnobShift, TranslateTransform.YProperty, KnobShift.Y);
        _dragFrom = KnobShift.Y;
        _dragging = true;
        Knob.CaptureMouse();
        RefreshAmbient();
    }

    private void OnKnobMove(object sender, MouseEventArgs e)
    {
        if (!_dragging) return;
        // Example: knob at 0, press at Y 100, pointer at 150 gives 50; pointer at 200 gives 100,
        // clamped to 68.
        KnobShift.Y = Math.Clamp(_dragFrom + e.GetPosition(Gate).Y - _dragStartY, -DetentOffset, DetentOffset);
    }

    private void EndKnobDrag()
    {
        _dragging = false;
        double shift = KnobShift.Y;
        // ULTRA in the upper half of the travel, OFF in the lower half, BOOST around the middle.
        Select(shift < -DetentOffset / 2 ? BoostGear.Ultra
            : shift > DetentOffset / 2 ? BoostGear.Off
            : BoostGear.Boost);
        RefreshAmbient();
    }

    /// <summary>
    /// Shakes the knob 50 units upward over 150 ms and springs it back to its stop by 520 ms; the
    /// lock hint fades in within 120 ms, holds until 2 s and fades out by 2.4 s.
    /// </summary>
    private void Bounce()
    {
        double from = Offset(Gear);

        var shake = new DoubleAnimationUsingKeyFrames();
        shake.KeyFrames.Add(new EasingDoubleKeyFrame(-50, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(150)),
            new QuadraticEase { EasingMode = EasingMode.EaseOut }));
        shake.KeyFrames.Add(new EasingDoubleKeyFrame(from, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(520)),
            new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.5 }));
        KnobShift.BeginAnimation(TranslateTransform.YProperty, shake);

        var flash = new DoubleAnimationUsingKeyFrames();
        flash.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(120))));
        flash.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(2000))));
        flash.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(2400))));
        LockHint.BeginAnimation(OpacityProperty, flash);
    }

    private static double Offset(BoostGear gear) => gear switch
    {
        BoostGear.Boost => 0,
        BoostGear.Ultra => -DetentOffset,
        _ => DetentOffset,
    };

    /// <summary>
    /// Opacity of lit segments per stage: 0.5 while Waiting, 0.78 while Applying, full otherwise.
    /// </summary>
    private static double LitLevel(BoostWorkshopStage stage) => stage switch
    {
        BoostWorkshopStage.Waiting => 0.5,
        BoostWorkshopStage.Applying => 0.78,
        _ => 1,
    };

    private void UpdateGear(bool animate)
    {
        BoostGear gear = Gear;
        if (!_dragging)
        {
            if (animate)
            {
                Animate(KnobShift, TranslateTransform.YProperty, Offset(gear), 280,
                    new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 });
            }
            else
            {
                Snap(KnobShift, TranslateTransform.YProperty, Offset(gear));
            }
        }

        SyncChoices(gear);
        Knob.BorderBrush = gear switch
        {
            BoostGear.Boost => WorkshopPalette.AccentBright,
            BoostGear.Ultra => WorkshopPalette.Purple,
            _ => IdleKnobBorder,
        };
        KnobBolt.Fill = gear switch
        {
            BoostGear.Boost => WorkshopPalette.ActionText,
            BoostGear.Ultra => WorkshopPalette.Purple,
            _ => WorkshopPalette.Faint,
        };
        // The gate's accessible name carries the gear, so screen readers announce it as it
        // changes.
        Gate.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, gear switch
        {
            BoostGear.Boost => "BOOST vitesi: BOOST",
            BoostGear.Ultra => "BOOST vitesi: ULTRA",
            _ => "BOOST vitesi: KAPALI",
        });

        int litCount = gear switch
        {
            BoostGear.Boost => BoostSegments,
            BoostGear.Ultra => SegmentCount,
            _ => 0,
        };
        double level = LitLevel(Stage);
        for (int i = 0; i < SegmentCount; i++)
        {
            Border segment = _segments[i];
            segment.Background = i < litCount ? _litSegments[i] : DimSegment;
            double target = TargetOpacity(i, litCount, level);
            // Only segments newly lit since the last update fade in, each 45 ms after the one
            // below: going from BOOST to ULTRA, segments 6 to 9 start at 0, 45, 90 and 135 ms.
            if (animate && i < litCount && i >= _litCount)
            {
                var fill = new DoubleAnimationUsingKeyFrames { BeginTime = TimeSpan.FromMilliseconds((i - _litCount) * 45) };
                fill.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromPercent(0)));
                fill.KeyFrames.Add(new LinearDoubleKeyFrame(target, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(120))));
                // Holds the segment invisible during the BeginTime delay, when the animation does
                // not yet supply a value.
                segment.Opacity = 0;
                segment.BeginAnimation(OpacityProperty, fill);
            }
            else
            {
                Snap(segment, OpacityProperty, target);
            }
        }
        // Stored last because the loop above compares against the previous count.
        _litCount = litCount;
    }

    protected override void ApplyStage(BoostWorkshopStage previous, BoostWorkshopStage stage, bool animate) =>
        UpdateGear(animate);

    /// <summary>
    /// The topmost lit segment pulses while the ambient motion runs; stopping restores the stage's
    /// level on it.
    /// </summary>
    protected override void UpdateAmbient(bool run, BoostWorkshopStage stage)
    {
        double level = LitLevel(stage);
        if (_pulsing >= 0)
        {
            // Stops the old pulse and sets that segment back to its steady opacity before any new
            // pulse starts.
            Snap(_segments[_pulsing], OpacityProperty, TargetOpacity(_pulsing, _litCount, level));
            _pulsing = -1;
        }
        if (!run || _litCount == 0) return;

        // Pulses the top lit segment, for example index 5 in BOOST, between the stage level and
        // 0.15; a half-cycle is 700 ms while Waiting and 380 ms otherwise.
        _pulsing = _litCount - 1;
        _segments[_pulsing].BeginAnimation(OpacityProperty, new DoubleAnimation(level, 0.15,
            TimeSpan.FromMilliseconds(stage == BoostWorkshopStage.Waiting ? 700 : 380))
        {
            AutoReverse = true,
            RepeatBehavior = RepeatBehavior.Forever,
        });
    }

    /// <summary>
    /// Unlit segments keep full opacity with the dim brush; only lit segments take the stage level.
    /// </summary>
    private static double TargetOpacity(int index, int lit, double level) =>
        index >= lit ? 1 : level;
}
