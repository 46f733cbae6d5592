/*
 * Hold-to-toggle turbo control: pressing the toggle starts a charge that sweeps the ring arc
 * toward 360 (turning on) or 0 (turning off), spins the blades and raises or lowers the glow. If
 * the arc animation finishes while the press is still held, Commit sets IsOn to the target;
 * releasing early cancels and rewinds the ring to match IsOn. A counter token stops stale
 * animation callbacks from committing. ApplyStage restyles labels, blades and ring for each stage
 * but leaves the ring alone during a hold, and UpdateAmbient keeps the blades spinning at a speed
 * set by the stage.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SoldaZa.App.BoostWorkshop
{
    public partial class TurboChargeBoostVariant : BoostVariantControl
    {
        /// <summary>
        /// Time for a full 0 to 360 sweep; shorter sweeps get a proportional share of it.
        /// </summary>
        internal static readonly TimeSpan HoldDuration = TimeSpan.FromMilliseconds(800);

        private static readonly Geometry BladeGeometry = CreateBlades();

        private static readonly SolidColorBrush DimBlades = Brush("#FF2C3A41");
        private static readonly Brush LitBlades = CreateLitBlades();

        private bool _charging;
        /// <summary>
        /// The value IsOn takes if the hold completes.
        /// </summary>
        private bool _target;
        /// <summary>
        /// Set by Commit and cleared by each new press, so a click request after a commit does not
        /// overwrite the hint.
        /// </summary>
        private bool _committed;
        /// <summary>
        /// Bumped by every press and cancel; an arc completion commits only if its captured token
        /// still matches.
        /// </summary>
        private int _token;

        public TurboChargeBoostVariant()
        {
            InitializeComponent();

            // The geometry is frozen and static, so every instance shares one copy.
            Blades.Data = BladeGeometry;

            Toggle.PressedChanged += (_, _) =>
            {
                if (Toggle.IsPressed)
                {
                    BeginCharge();
                }
                else if (_charging)
                {
                    CancelCharge();
                }
            };

            Toggle.ClickRequested += (_, _) =>
            {
                if (!_charging && !_committed)
                {
                    Hint.Text = "TAM DOLANA KADAR BASILI TUT";
                }
            };

            // Marking Enter handled in the preview phase keeps it from reaching the toggle's own
            // key handling.
            Toggle.PreviewKeyDown += (_, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    e.Handled = true;
                }
            };
        }

        internal bool IsCharging => _charging;

        internal double ChargeSweep => ChargeArc.SweepAngle;

        protected override bool IsGestureActive => _charging;

        internal void BeginCharge()
        {
            _charging = true;
            _committed = false;
            _target = !IsOn;
            // Captured by the Completed handler below; a later press or cancel makes it stale.
            var token = ++_token;

            RefreshAmbient();

            var from = ChargeArc.SweepAngle;
            var to = _target ? 360.0 : 0.0;
            // Scaled by the distance still to cover: starting from a sweep of 90 toward 360 takes
            // 270/360 of 800 ms, which is 600 ms.
            var duration = TimeSpan.FromTicks((long)(HoldDuration.Ticks * Math.Abs(to - from) / 360.0));

            var arc = new DoubleAnimation(to, duration);
            // Commits only when this is still the latest charge and the press has not been
            // released.
            arc.Completed += (_, _) =>
            {
                if (token == _token && _charging)
                {
                    Commit();
                }
            };
            ChargeArc.BeginAnimation(RingArc.SweepAngleProperty, arc);

            var spinFrom = Spin.Angle;
            // Charging turns the blades 420 degrees with an accelerating ease, while discharging
            // turns them only 90 degrees and slows down.
            Spin.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(spinFrom + (_target ? 420 : 90), duration)
            {
                EasingFunction = new QuadraticEase
                {
                    EasingMode = _target ? EasingMode.EaseIn : EasingMode.EaseOut,
                },
            });

            Animate(Glow, OpacityProperty, _target ? 0.7 : 0.1, duration.TotalMilliseconds);
            Hint.Text = _target ? "ŞARJ EDİLİYOR…" : "BOŞALTILIYOR…";
        }

        internal void CancelCharge()
        {
            // Clearing this before RefreshAmbient lets UpdateAmbient treat the control as idle
            // again.
            _charging = false;
            _token++;

            // Rewinds the ring to the state IsOn still holds, since nothing was committed.
            Animate(ChargeArc, RingArc.SweepAngleProperty, IsOn ? 360.0 : 0.0, 260, new QuadraticEase { EasingMode = EasingMode.EaseOut });
            Animate(Glow, OpacityProperty, GlowOf(Stage), 260);
            Hint.Text = "TAM DOLANA KADAR BASILI TUT";

            // Stops the charge spin where it is, so the blades do not snap back.
            HoldSpin();
            RefreshAmbient();
        }

        private void Commit()
        {
            _charging = false;
            _committed = true;

            IsOn = _target;

            // Glow jumps to full at 90 ms, then eases down to the stage's resting level by 520 ms.
            var flash = new DoubleAnimationUsingKeyFrames();
            flash.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(90))));
            flash.KeyFrames.Add(new EasingDoubleKeyFrame(GlowOf(Stage), KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(520))));
            Glow.BeginAnimation(OpacityProperty, flash);
        }

        private static double GlowOf(BoostWorkshopStage stage)
        {
            return stage switch
            {
                BoostWorkshopStage.Active => 0.75,
                BoostWorkshopStage.Ready => 0,
                _ => 0.3,
            };
        }

        protected override void ApplyStage(BoostWorkshopStage previous, BoostWorkshopStage stage, bool animate)
        {
            // Every stage except Ready counts as on.
            var active = stage != BoostWorkshopStage.Ready;

            ActionLabel.Text = active ? "TURBO AÇIK" : "HIZLANDIR";
            ActionLabel.Foreground = active ? WorkshopPalette.AccentBright : WorkshopPalette.ActionText;

            Hint.Text = active ? "KAPATMAK İÇİN BASILI TUT" : "BASILI TUT";

            Blades.Fill = active ? LitBlades : DimBlades;

            AutomationProperties.SetName(Toggle, active ? "Turbo açık: kapatmak için basılı tut" : "Turbo: basılı tutarak hızlandır");

            var chargeOpacity = stage switch
            {
                BoostWorkshopStage.Waiting => 0.55,
                BoostWorkshopStage.Applying => 0.8,
                _ => 1.0,
            };

            // Text, fill and automation name are already updated; only the ring and glow wait for
            // the hold to end.
            if (_charging)
            {
                // A hold is in progress; leave the ring where it is.
                return;
            }

            if (animate)
            {
                Animate(ChargeArc, RingArc.SweepAngleProperty, active ? 360.0 : 0.0, 300, new QuadraticEase { EasingMode = EasingMode.EaseOut });
                Animate(ChargeArc, OpacityProperty, chargeOpacity, 300);

                // Skipped only for a change from Ready to an active stage, which leaves any
                // running glow animation in place.
                if (previous != BoostWorkshopStage.Ready || !active)
                {
                    Animate(Glow, OpacityProperty, GlowOf(stage), 400);
                }
            }
            else
            {
                Snap(ChargeArc, RingArc.SweepAngleProperty, active ? 360.0 : 0.0);
                Snap(ChargeArc, OpacityProperty, chargeOpacity);
                Snap(Glow, OpacityProperty, GlowOf(stage));
            }
        }

        protected override void UpdateAmbient(bool run, BoostWorkshopStage stage)
        {
            if (!run)
            {
                // While a hold runs, its own spin animation keeps going; otherwise the blades stop
                // at their current angle.
                if (!_charging)
                {
                    HoldSpin();
                }

                return;
            }

            // Time per full turn: 2600 ms while Waiting, 1300 ms while Applying, 520 ms in other
            // stages.
            var period = TimeSpan.FromMilliseconds(stage switch
            {
                BoostWorkshopStage.Waiting => 2600,
                BoostWorkshopStage.Applying => 1300,
                _ => 520,
            });

            // Starting from the angle modulo 360 avoids a jump: an angle of 780 restarts as 60 and
            // turns to 420.
            var current = Spin.Angle % 360;
            Spin.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(current, current + 360, period)
            {
                RepeatBehavior = RepeatBehavior.Forever,
            });
        }

        private void HoldSpin()
        {
            var current = Spin.Angle % 360;
            // Removing the animation makes the property fall back to its base value, so the angle
            // read above is written back as that base value.
            Spin.BeginAnimation(RotateTransform.AngleProperty, null);
            Spin.Angle = current;
        }

        private static Brush CreateLitBlades()
        {
            var brush = new RadialGradientBrush(Color.FromRgb(0x8A, 0xF6, 0xFF), Color.FromRgb(0x14, 0x8C, 0xA0));
            // Freezing makes the shared static brush unmodifiable and usable from any thread.
            brush.Freeze();
            return brush;
        }

        private static Geometry CreateBlades()
        {
            var center = new Point(56, 56);

            var geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                // Ten blades spaced 36 degrees apart around the point (56, 56).
                const int bladeCount = 10;
                for (var i = 0; i < bladeCount; i++)
                {
                    var angle = i * 360.0 / bladeCount;
                    // Each blade is a closed, filled figure that starts at distance 17 and curves
                    // out to distance 52 at 30 degrees past its base angle. An arc then runs along
                    // that outer edge to 42 degrees, and a second curve returns inward to distance
                    // 17 at 21 degrees.
                    ctx.BeginFigure(RingArc.PointAt(center, 17, angle), isFilled: true, isClosed: true);
                    ctx.QuadraticBezierTo(
                        RingArc.PointAt(center, 40, angle + 2),
                        RingArc.PointAt(center, 52, angle + 30),
                        isStroked: true, isSmoothJoin: true);
                    ctx.ArcTo(
                        RingArc.PointAt(center, 52, angle + 42),
                        new Size(52, 52),
                        rotationAngle: 0,
                        isLargeArc: false,
                        sweepDirection: SweepDirection.Clockwise,
                        isStroked: true, isSmoothJoin: true);
                    ctx.QuadraticBezierTo(
                        RingArc.PointAt(center, 37, angle + 30),
                        RingArc.PointAt(center, 17, angle + 21),
                        isStroked: true, isSmoothJoin: true);
                }
            }

            geometry.Freeze();
            return geometry;
        }
    }
}
