/*
 * Runs a three-step countdown before switching the boost on. OnPress cancels a running countdown,
 * turns the boost off if it is on, or starts the countdown. A DispatcherTimer ticks once per
 * ArmStep and advances _armStep, which lights the chevrons cumulatively; the third tick sets IsOn.
 * While _arming is true, ApplyStage exits early so a stage refresh cannot overwrite the countdown
 * display. CancelArm clears the flag and reapplies the current stage, and UpdateAmbient loops the
 * speed lines across the lane.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using SoldaZa.App.Controls;
using WpfPath = System.Windows.Shapes.Path;
using WpfRectangle = System.Windows.Shapes.Rectangle;

namespace SoldaZa.App.BoostWorkshop;

/// <summary>
/// LAUNCH CONTROL — köşesi kesilmiş yüzey + akan hız çizgileri.
///
/// Basınca üç şevronlu 3·2·1 geri sayımı başlar; sayım bitince boost açılır.
/// Sayım sırasında yeniden basmak iptal eder, açıkken basmak kapatır.
/// </summary>
public partial class LaunchBoostVariant : BoostVariantControl
{
    /// <summary>
    /// Geri sayımın her adımının süresi (3·2·1).
    /// </summary>
    internal static readonly TimeSpan ArmStep = TimeSpan.FromMilliseconds(330);

    /// <summary>
    /// The geometry is frozen and shared by all three chevrons.
    /// </summary>
    private static readonly Geometry ChevronGeometry = Freeze(Geometry.Parse(
        "M0,0 L8,0 L18,14 L8,28 L0,28 L10,14 Z"));
    private static readonly SolidColorBrush DimChevron = Brush("#FF22343B");

    // Hız çizgilerinin genişlikleri ve dikey konumları.
    private static readonly double[] LineWidths = [64, 96, 42, 74, 112, 52, 84, 46, 100];
    /// <summary>
    /// LineTops pairs with LineWidths by index. The line arrays take their size from LineWidths, so
    /// LineTops must be at least that long.
    /// </summary>
    private static readonly double[] LineTops = [6, 16, 27, 38, 47, 57, 66, 76, 86];

    private readonly WpfPath[] _chevrons = new WpfPath[ArmSteps];
    private readonly Brush[] _litChevrons = new Brush[ArmSteps];
    private readonly TranslateTransform[] _lineShifts = new TranslateTransform[LineWidths.Length];
    private readonly double[] _lineHome = new double[LineWidths.Length];

    private readonly DispatcherTimer _arm;
    /// <summary>
    /// _armStep counts 0, 1, 2 while a countdown shows, and reaches 3 only on the tick that ends
    /// it.
    /// </summary>
    private int _armStep;
    private bool _arming;

    internal const int ArmSteps = 3;

    private const double LaneWidth = 332;

    public LaunchBoostVariant()
    {
        InitializeComponent();

        for (var step = 0; step < ArmSteps; step++)
        {
            // The ramp positions come out as 0.35, 0.67 and 0.99, so later chevrons are brighter.
            _litChevrons[step] = WorkshopPalette.Ramp(0.35 + step * 0.32);
            _chevrons[step] = new WpfPath
            {
                Data = ChevronGeometry,
                Width = 18,
                Height = 28,
                Margin = new Thickness(3, 0, 0, 0),
                Fill = DimChevron,
            };
            Chevrons.Children.Add(_chevrons[step]);
        }

        // At angle 0 the gradient runs horizontally, from 0xAA alpha on the left to fully
        // transparent on the right.
        var laneFill = new LinearGradientBrush(
            Color.FromArgb(0xAA, 0x4C, 0xDB, 0xE3), Color.FromArgb(0, 0x4C, 0xDB, 0xE3), 0);
        laneFill.Freeze();

        for (var index = 0; index < LineWidths.Length; index++)
        {
            // Multiplying by 71 modulo 292 scatters the resting offsets: 0, 71, 142, 213, 284, 63,
            // 134, 205, 276.
            _lineHome[index] = index * 71 % 292;
            _lineShifts[index] = new TranslateTransform(_lineHome[index], 0);

            var line = new WpfRectangle
            {
                Width = LineWidths[index],
                Height = 2,
                RadiusX = 1,
                RadiusY = 1,
                Fill = laneFill,
                RenderTransform = _lineShifts[index],
            };
            Canvas.SetTop(line, LineTops[index]);
            SpeedLines.Children.Add(line);
        }

        // The timer is bound to the control's Dispatcher, so OnArmTick runs on the UI thread.
        _arm = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher) { Interval = ArmStep };
        _arm.Tick += OnArmTick;

        Toggle.ClickRequested += (_, _) => OnPress();
        Unloaded += (_, _) =>
        {
            if (_arming)
            {
                // Stops the timer on unload, so a later tick cannot switch the boost on for a
                // control that is gone.
                CancelArm(silent: true);
            }
        };
    }

    internal bool IsArming => _arming;

    internal int ArmStepIndex => _armStep;

    internal void OnPress()
    {
        // Checking _arming first means a second press during the countdown cancels it instead of
        // being read as an on/off toggle.
        if (_arming)
        {
            CancelArm(silent: false);
            return;
        }

        if (IsOn)
        {
            IsOn = false;
            return;
        }

        BeginArm();
    }

    private void BeginArm()
    {
        _arming = true;
        _armStep = 0;
        ShowArmStep();
        if (CanAnimate)
        {
            Snap(ArmScale, ScaleTransform.ScaleXProperty, 0);
            // The bar fills over 3 × 330 = 990 ms, which matches the three timer ticks.
            Animate(ArmScale, ScaleTransform.ScaleXProperty, 1, ArmStep.TotalMilliseconds * ArmSteps);
        }

        _arm.Start();
    }

    private void ShowArmStep()
    {
        // The eyebrow counts 3, 2, 1 as _armStep goes 0, 1, 2.
        Eyebrow.Text = $"KALKIŞA {ArmSteps - _armStep}";
        Eyebrow.Foreground = WorkshopPalette.AccentBright;
        ActionLabel.Text = "HAZIRLAN";
        Hint.Text = "Tekrar dokun: iptal";

        for (var step = 0; step < ArmSteps; step++)
        {
            // Chevrons light cumulatively. At step 1, the first two are lit.
            _chevrons[step].Fill = step <= _armStep ? _litChevrons[step] : DimChevron;
        }

        if (!CanAnimate)
        {
            // Without animation, the bar jumps to 1/3, 2/3 and then full.
            Snap(ArmScale, ScaleTransform.ScaleXProperty, (_armStep + 1) / (double)ArmSteps);
        }
    }

    private void OnArmTick(object? sender, EventArgs e)
    {
        _armStep++;
        if (_armStep < ArmSteps)
        {
            ShowArmStep();
            return;
        }

        _arm.Stop();
        // The flag is cleared before IsOn is set, so ApplyStage will not take its early return for
        // anything IsOn triggers.
        _arming = false;
        IsOn = true;

        if (CanAnimate)
        {
            // Kalkış anında kısa bir parlama.
            var flare = new DoubleAnimationUsingKeyFrames();
            // The flash rises to 0.32 within 70 ms and falls back to 0 by 380 ms.
            flare.KeyFrames.Add(new LinearDoubleKeyFrame(0.32, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(70))));
            flare.KeyFrames.Add(new EasingDoubleKeyFrame(
                0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(380))));
            Flash.BeginAnimation(OpacityProperty, flare);
        }
    }

    private void CancelArm(bool silent)
    {
        _arm.Stop();
        _arming = false;
        // This must follow clearing _arming, or ApplyStage would return at once. Passing Stage as
        // both arguments restores the labels, chevrons and bar that ShowArmStep overwrote.
        ApplyStage(Stage, Stage, CanAnimate);
        if (!silent)
        {
            // Set after ApplyStage, because ApplyStage writes Hint itself.
            Hint.Text = "Kalkış iptal edildi";
        }
    }

    // ---- Davranış ----

    protected override void ApplyStage(BoostWorkshopStage previous, BoostWorkshopStage stage, bool animate)
    {
        var on = stage != BoostWorkshopStage.Ready;

        // A stage that turns on during the countdown ends it, and stopping the timer keeps a later
        // tick from setting IsOn again.
        if (on && _arming)
        {
            _arm.Stop();
            _arming = false;
        }

        // A Ready refresh during the countdown leaves the countdown display untouched.
        if (_arming)
        {
            return;
        }

        Eyebrow.Text = on ? "LAUNCH CONTROL · AÇIK" : "LAUNCH CONTROL";
        Eyebrow.Foreground = on ? WorkshopPalette.Accent : WorkshopPalette.Faint;
        ActionLabel.Text = stage switch
        {
            BoostWorkshopStage.Ready => "HIZLANDIR",
            BoostWorkshopStage.Active => "HIZLANIYOR",
            _ => "BOOST AÇIK",
        };
        ActionLabel.Foreground = on ? WorkshopPalette.AccentBright : WorkshopPalette.ActionText;
        Hint.Text = on ? "Dokun: kapat" : "Dokun: 3·2·1 sonra kalkış";
        AutomationProperties.SetName(Toggle, on ? "Launch control: BOOST açık" : "Launch control: hızlandır");

        for (var step = 0; step < ArmSteps; step++)
        {
            _chevrons[step].Fill = on ? _litChevrons[step] : DimChevron;
        }

        // Speed lines are hidden in Ready, full in Active and at 0.55 otherwise.
        var lines = stage switch
        {
            BoostWorkshopStage.Ready => 0.0,
            BoostWorkshopStage.Active => 1,
            _ => 0.55,
        };

        if (animate)
        {
            Animate(SurfaceActive, OpacityProperty, on ? 1 : 0, 220);
            Animate(SpeedLines, OpacityProperty, lines, 300);

            // Geri sayım çubuğu boşalır.
            Animate(ArmScale, ScaleTransform.ScaleXProperty, 0, on ? 420 : 200);
        }
        else
        {
            Snap(SurfaceActive, OpacityProperty, on ? 1 : 0);
            Snap(SpeedLines, OpacityProperty, lines);
            Snap(ArmScale, ScaleTransform.ScaleXProperty, 0);
        }
    }

    protected override void UpdateAmbient(bool run, BoostWorkshopStage stage)
    {
        if (!run)
        {
            for (var index = 0; index < _lineShifts.Length; index++)
            {
                // When ambient stops, each line snaps back to its resting offset.
                Snap(_lineShifts[index], TranslateTransform.XProperty, _lineHome[index]);
            }

            return;
        }

        // Basılıyken (Waiting / Applying) çizgiler daha yavaş akar.
        var period = stage switch
        {
            BoostWorkshopStage.Waiting => 1500.0,
            BoostWorkshopStage.Applying => 950.0,
            _ => 520.0,
        };

        for (var index = 0; index < _lineShifts.Length; index++)
        {
            var width = LineWidths[index];
            var home = _lineHome[index];
            var span = LaneWidth + width;
            // The loop lasts 1, 1.22 or 1.44 periods by index % 3. For example, index 2 in Active
            // takes 520 × 1.44 = 748.8 ms.
            var loopDuration = TimeSpan.FromMilliseconds(period * (1 + (index % 3) * 0.22));

            // Çizginin soldan çıktığı an; ardından sağdan yeniden girer.
            var wake = (home + width) / span;

            var animation = new DoubleAnimationUsingKeyFrames
            {
                Duration = loopDuration,
                RepeatBehavior = RepeatBehavior.Forever,
            };
            animation.KeyFrames.Add(new LinearDoubleKeyFrame(home, KeyTime.FromPercent(0)));
            animation.KeyFrames.Add(new LinearDoubleKeyFrame(-width, KeyTime.FromPercent(wake)));
            // The discrete frame shares its key time with the previous frame, so the line jumps
            // from off the left edge to LaneWidth and then slides back to home by the loop's end.
            animation.KeyFrames.Add(new DiscreteDoubleKeyFrame(LaneWidth, KeyTime.FromPercent(wake)));
            animation.KeyFrames.Add(new LinearDoubleKeyFrame(home, KeyTime.FromPercent(1)));
            _lineShifts[index].BeginAnimation(TranslateTransform.XProperty, animation);
        }
    }

    /// <summary>
    /// Returns the same instance once it is frozen, so a static field initializer can use it.
    /// </summary>
    private static Geometry Freeze(Geometry geometry)
    {
        geometry.Freeze();
        return geometry;
    }
}
