/*
 * Draws a ring of 24 arc segments twice: a dim base layer, and a colored layer whose opacity shows
 * how strongly the current stage is lit. It also draws a three-arc comet that spins over the ring.
 * ApplyStage sets the labels and then either snaps or animates the lit segments, glow and cap.
 * Leaving Ready runs a staggered sweep that lights each segment fully in turn and then settles all
 * of them to the stage level. The sweep stores its end time in _revUntil, and UpdateAmbient reads
 * it to hold the comet back until the sweep has finished.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace SoldaZa.App.BoostWorkshop;

/// <summary>
/// IGNITION — segmentli halka.
///
/// Rezonans: boost açılırken 24 segment 22 ms aralıkla sırayla tam yanar,
/// sonra aşamanın yakım düzeyine iner. Bekleme ve uygulama sırasında halkanın
/// üzerinde kuyruklu bir iz döner.
/// </summary>
public partial class IgnitionBoostVariant : BoostVariantControl
{
    private const int SegmentCount = 24;
    /// <summary>
    /// Each segment spans only 10.5° of its 15° slot, which leaves a 4.5° gap between neighbours.
    /// </summary>
    private const double SegmentStep = 15; // 360° / 24
    private const double SegmentSweep = 10.5;
    private const double RingSize = 228;

    private const double RevStepMs = 22;
    private const double RevRampMs = 90;
    /// <summary>
    /// This is the moment the last segment reaches full: it begins at 23 × 22 = 506 ms and takes
    /// another 90 ms.
    /// </summary>
    private static readonly double RevTotalMs = (SegmentCount - 1) * RevStepMs + RevRampMs; // 596 ms

    private static readonly SolidColorBrush DimSegment = Brush("#FF1B262C");
    private static readonly SolidColorBrush CometBrush = Brush("#FFD8FCFF");

    /// <summary>
    /// These are the colored segments whose opacity carries the stage level, and LitLevelOf reads
    /// it back from here.
    /// </summary>
    private readonly RingArc[] _lit = new RingArc[SegmentCount];
    /// <summary>
    /// A Stopwatch timestamp for when the sweep and its glow settle; UpdateAmbient uses it to delay
    /// the comet.
    /// </summary>
    private long _revUntil;

    public IgnitionBoostVariant()
    {
        InitializeComponent();

        for (var index = 0; index < SegmentCount; index++)
        {
            DimRing.Children.Add(Segment(index, DimSegment));

            // The ramp position runs from 0 for segment 0 to 1 for segment 23, so the colors grade
            // around the ring.
            _lit[index] = Segment(index, WorkshopPalette.Ramp(index / (SegmentCount - 1d)));
            _lit[index].Opacity = 0;
            LitRing.Children.Add(_lit[index]);
        }

        // Dönen iz: kafa opak, kuyruk üç adımda silinir.
        double[] tailOpacities = [1.0, 0.55, 0.25];
        for (var index = 0; index < tailOpacities.Length; index++)
        {
            // Negative indices place the tail arcs at −15° and −30° from the head. Since CometSpin
            // raises the angle, the tail trails the head one slot at a time.
            var segment = Segment(-index, CometBrush);
            segment.Opacity = tailOpacities[index];
            Comet.Children.Add(segment);
        }
    }

    /// <summary>Bir segmentin şu anki yakımı (sınamalar ve görünür yoğunluk için).</summary>
    internal double LitLevelOf(int segment) => _lit[segment].Opacity;

    /// <summary>
    /// The start angle centers arc n on n × 15°. For example, index 2 starts at 24.75° and ends at
    /// 35.25°.
    /// </summary>
    private static RingArc Segment(int index, Brush brush) => new()
    {
        Width = RingSize,
        Height = RingSize,
        StartAngle = index * SegmentStep - SegmentSweep / 2,
        SweepAngle = SegmentSweep,
        Thickness = 7,
        Stroke = brush,
    };

    /// <summary>Bu ekrana ve aşamaya özel yakım yoğunluğu.</summary>
    private static double LitLevel(BoostWorkshopStage stage) => stage switch
    {
        BoostWorkshopStage.Waiting => 0.3,
        BoostWorkshopStage.Applying => 0.55,
        BoostWorkshopStage.Active => 1,
        _ => 0,
    };

    // ---- Davranış ----

    protected override bool WantsAmbient(BoostWorkshopStage stage)
        => stage is BoostWorkshopStage.Waiting or BoostWorkshopStage.Applying;

    protected override void ApplyStage(BoostWorkshopStage previous, BoostWorkshopStage stage, bool animate)
    {
        // Every stage except Ready counts as on, including any stage that LitLevel maps to 0.
        var on = stage != BoostWorkshopStage.Ready;

        ActionLabel.Text = on ? "BOOST" : "HIZLANDIR";
        ActionLabel.Foreground = on ? WorkshopPalette.AccentBright : WorkshopPalette.ActionText;
        Caption.Text = on ? "DURDUR" : "ÇALIŞTIR";
        Caption.Foreground = on ? WorkshopPalette.Accent : WorkshopPalette.Faint;
        AutomationProperties.SetName(Toggle, on ? "BOOST açık" : "Hızlandır");

        var lit = LitLevel(stage);
        // Glow is 0.85 for Active, 0.35 for the other on stages and 0 for Ready.
        var glow = stage == BoostWorkshopStage.Active ? 0.85 : (on ? 0.35 : 0.0);

        if (!animate)
        {
            foreach (var segment in _lit)
            {
                Snap(segment, OpacityProperty, lit);
            }

            Snap(CapActive, OpacityProperty, on ? 1 : 0);
            Snap(Glow, OpacityProperty, glow);
            return;
        }

        // The sweep runs only on the step out of Ready. A move between two on stages takes the
        // last branch instead.
        if (previous == BoostWorkshopStage.Ready && on)
        {
            // REZONANS
            for (var index = 0; index < SegmentCount; index++)
            {
                // Key times are relative to BeginTime. Subtracting start makes every segment hold
                // full until the same moment, 756 ms after the press, and reach lit at 1116 ms.
                // For index 23, the hold ends at 596 − 506 + 160 = 250 ms after it begins.
                var start = index * RevStepMs;
                var segment = new DoubleAnimationUsingKeyFrames { BeginTime = TimeSpan.FromMilliseconds(start) };
                segment.KeyFrames.Add(new LinearDoubleKeyFrame(
                    1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(RevRampMs))));
                segment.KeyFrames.Add(new LinearDoubleKeyFrame(
                    1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(RevTotalMs - start + 160))));
                segment.KeyFrames.Add(new EasingDoubleKeyFrame(
                    lit, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(RevTotalMs - start + 520)),
                    new QuadraticEase { EasingMode = EasingMode.EaseOut }));
                _lit[index].BeginAnimation(OpacityProperty, segment);
            }

            // The glow climbs to 1 by 676 ms and eases back to the stage glow by 1156 ms.
            var flare = new DoubleAnimationUsingKeyFrames();
            flare.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(RevTotalMs + 80))));
            flare.KeyFrames.Add(new EasingDoubleKeyFrame(
                glow, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(RevTotalMs + 560))));
            Glow.BeginAnimation(OpacityProperty, flare);

            // This marks 896 ms from now in Stopwatch ticks.
            _revUntil = Stopwatch.GetTimestamp() + (long)((RevTotalMs + 300) / 1000.0 * Stopwatch.Frequency);
        }
        else if (!on)
        {
            for (var index = 0; index < SegmentCount; index++)
            {
                // The final argument, 10 ms per step, is 0 for segment 23 and 230 for segment 0,
                // so the ring goes dark from its last segment back to its first.
                Animate(_lit[index], OpacityProperty, 0, 160, null, (SegmentCount - 1 - index) * 10.0);
            }

            Animate(Glow, OpacityProperty, 0, 300);
        }
        else
        {
            foreach (var segment in _lit)
            {
                Animate(segment, OpacityProperty, lit, 320);
            }

            Animate(Glow, OpacityProperty, glow, 400);
        }

        Animate(CapActive, OpacityProperty, on ? 1 : 0, 220);
    }

    protected override void UpdateAmbient(bool run, BoostWorkshopStage stage)
    {
        if (!run)
        {
            // Passing null removes the spin animation, so the angle returns to its base value.
            CometSpin.BeginAnimation(RotateTransform.AngleProperty, null);
            Snap(Comet, OpacityProperty, 0);
            return;
        }

        var period = TimeSpan.FromMilliseconds(stage == BoostWorkshopStage.Waiting ? 1700 : 850);
        // GetElapsedTime(now, _revUntil) is the time left until _revUntil, and it is clamped to 0
        // once that time has passed. For example, ambient starting 100 ms after the sweep gives a
        // phase of 796 ms.
        var phase = Math.Max(0, Stopwatch.GetElapsedTime(Stopwatch.GetTimestamp(), _revUntil).TotalMilliseconds);

        // Discrete keyframes move the comet in 24 jumps of 15° per period, one jump every 1700 /
        // 24 ≈ 70.8 ms while Waiting.
        var spin = new DoubleAnimationUsingKeyFrames { Duration = period, RepeatBehavior = RepeatBehavior.Forever, BeginTime = TimeSpan.FromMilliseconds(phase) };
        for (var index = 0; index < SegmentCount; index++)
        {
            spin.KeyFrames.Add(new DiscreteDoubleKeyFrame(
                index * SegmentStep,
                KeyTime.FromTimeSpan(TimeSpan.FromTicks(period.Ticks * index / SegmentCount))));
        }

        CometSpin.BeginAnimation(RotateTransform.AngleProperty, spin);
        // The fade-in waits for the same phase, so the comet appears when it starts to spin.
        Animate(Comet, OpacityProperty, 1, 200, null, phase);
    }
}
