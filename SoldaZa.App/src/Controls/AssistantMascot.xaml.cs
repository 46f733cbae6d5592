using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.App.Controls;

/// <summary>
/// The chat assistant's face. The full variant shows the whole figure; the
/// head variant (<see cref="AssistantMascotVariant.Head"/>) is just the face.
/// It reacts to the assistant state in real time:
/// <see cref="AssistantMascotState.Idle"/> blinks on an irregular cycle;
/// <see cref="AssistantMascotState.Thinking"/> lifts the eyes, tilts and
/// shows thinking dots; <see cref="AssistantMascotState.Talking"/> shows the
/// mouth working with a slight bob. Animation is purely visual and fully
/// handled here.
/// </summary>
public partial class AssistantMascot : UserControl
{
    public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
        nameof(State), typeof(AssistantMascotState), typeof(AssistantMascot),
        new FrameworkPropertyMetadata(AssistantMascotState.Idle, OnVisualInputChanged));

    public static readonly DependencyProperty IsAnimationEnabledProperty = DependencyProperty.Register(
        nameof(IsAnimationEnabled), typeof(bool), typeof(AssistantMascot),
        new FrameworkPropertyMetadata(false, OnVisualInputChanged));

    public static readonly DependencyProperty VariantProperty = DependencyProperty.Register(
        nameof(Variant), typeof(AssistantMascotVariant), typeof(AssistantMascot),
        new FrameworkPropertyMetadata(AssistantMascotVariant.Full, OnVariantChanged));

    // Keyframe step waveforms: each track holds its value for a fixed
    // fraction of the cycle, then jumps.
    private static readonly Duration Blink = TimeSpan.FromSeconds(4.2);
    /// <summary>
    /// TalkCycle has four mouth frames of 0.12 s each.
    /// </summary>
    private static readonly Duration TalkCycle = TimeSpan.FromSeconds(0.48);
    private static readonly Duration DotCycle = TimeSpan.FromSeconds(1.2);

    private bool _animating;

    public AssistantMascot()
    {
        InitializeComponent();
        // CanAnimate needs IsLoaded, so loops can only start from here or from a later change.
        Loaded += (_, _) => Refresh();
        // Unloading stops the loops. A later Loaded event starts them again through Refresh.
        Unloaded += (_, _) => StopAll();
        IsVisibleChanged += (_, _) => Refresh();
        // Sets the size and static pose before load, so the face looks right even though no
        // animation can run yet.
        ApplyVariant();
        ApplyPose();
    }

    /// <summary>The assistant state the mascot expresses.</summary>
    public AssistantMascotState State
    {
        get => (AssistantMascotState)GetValue(StateProperty);
        set => SetValue(StateProperty, value);
    }

    /// <summary>Whether state and blink animations run. The Windows
    /// <c>ClientAreaAnimation</c> setting is always AND-ed in.</summary>
    public bool IsAnimationEnabled
    {
        get => (bool)GetValue(IsAnimationEnabledProperty);
        set => SetValue(IsAnimationEnabledProperty, value);
    }

    /// <summary>Which face to show — framed (default) or head-only.</summary>
    public AssistantMascotVariant Variant
    {
        get => (AssistantMascotVariant)GetValue(VariantProperty);
        set => SetValue(VariantProperty, value);
    }

    /// <summary>True while any looping animation is running (test hook).</summary>
    internal bool IsAnimating => _animating;

    /// <summary>
    /// IsAnimationEnabled defaults to false, so the control stays in its static pose until a caller
    /// turns animation on. It also needs to be loaded and visible.
    /// </summary>
    private bool CanAnimate =>
        IsLoaded && IsVisible && IsAnimationEnabled && SystemParameters.ClientAreaAnimation;

    private static void OnVisualInputChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
    {
        ((AssistantMascot)target).Refresh();
    }

    private static void OnVariantChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
    {
        var self = (AssistantMascot)target;
        self.ApplyVariant();
        self.Refresh();
    }

    /// <summary>Sizes the canvas and stage for the active variant — the head
    /// variant is a smaller, shifted crop of the 128-unit canvas.</summary>
    private void ApplyVariant()
    {
        var head = Variant == AssistantMascotVariant.Head;
        // The head variant is a 72×66 window. Shifting the stage by (-28, -2) keeps the face
        // inside that window while the 128-unit drawing stays unchanged.
        Frame.Width = head ? 72 : 128;
        Frame.Height = head ? 66 : 128;
        Canvas.SetLeft(Stage, head ? -28 : 0);
        Canvas.SetTop(Stage, head ? -2 : 0);
    }

    private void Refresh()
    {
        // Order matters. Stop first so the local values written by ApplyPose are not hidden under
        // old animations, then start the loops on top of that pose.
        StopAll();
        ApplyPose();
        // The accessible name is refreshed together with the pose, so screen readers always name
        // the current state. States other than Thinking and Talking are read as idle.
        AutomationProperties.SetName(this, State switch
        {
            AssistantMascotState.Thinking => Loc.Instance["Assistant.Mascot.Thinking"],
            AssistantMascotState.Talking => Loc.Instance["Assistant.Mascot.Talking"],
            _ => Loc.Instance["Assistant.Mascot.Idle"],
        });
        if (CanAnimate)
        {
            StartAll();
        }
    }

    /// <summary>Static pose for the current state — always correct, animated or not.</summary>
    private void ApplyPose()
    {
        var thinking = State == AssistantMascotState.Thinking;
        var talking = State == AssistantMascotState.Talking;

        // Every animated property is reset here, so the pose is complete whether or not StartAll
        // runs afterwards.
        ThinkBubble.Opacity = thinking ? 1 : 0;
        Look.X = thinking ? 1.5 : 0;
        Look.Y = thinking ? -2.5 : 0;
        HeadTilt.Angle = thinking ? -5 : 0;
        EyesOpen.Opacity = 1;
        EyesClosed.Opacity = 0;
        MouthSmile.Opacity = talking ? 0 : 1;
        MouthHalf.Opacity = talking ? 1 : 0;
        MouthOpen.Opacity = 0;
        BreathScale.ScaleY = 1;
        BobShift.Y = 0;
        Flutter.Angle = 0;
        Dot1.Opacity = Dot2.Opacity = Dot3.Opacity = 1;
    }

    private void StartAll()
    {
        _animating = true;

        // Always-alive breathing and flutter.
        Run(BreathScale, ScaleTransform.ScaleYProperty, Loop(1, 1.022, 2.6));
        Run(Flutter, RotateTransform.AngleProperty, Loop(-3, 4, 1.4));

        // Irregular natural blink.
        Run(EyesOpen, UIElement.OpacityProperty, Steps(Blink, (0, 1), (3.6, 0), (3.75, 1)));
        Run(EyesClosed, UIElement.OpacityProperty, Steps(Blink, (0, 0), (3.6, 1), (3.75, 0)));

        switch (State)
        {
            case AssistantMascotState.Thinking:
                // Starts at -5, the same angle ApplyPose sets, so the tilt does not jump when
                // animation begins.
                Run(HeadTilt, RotateTransform.AngleProperty, Loop(-5, -2, 1.6));
                // Each dot is at full opacity for its own 0.4 s third of the 1.2 s cycle and
                // dimmed to 0.35 otherwise, so the highlight walks across the three dots.
                Run(Dot1, UIElement.OpacityProperty, Steps(DotCycle, (0, 1), (0.4, 0.35), (0.8, 0.35)));
                Run(Dot2, UIElement.OpacityProperty, Steps(DotCycle, (0, 0.35), (0.4, 1), (0.8, 0.35)));
                Run(Dot3, UIElement.OpacityProperty, Steps(DotCycle, (0, 0.35), (0.4, 0.35), (0.8, 1)));
                break;

            case AssistantMascotState.Talking:
                Run(MouthSmile, UIElement.OpacityProperty, Steps(TalkCycle, (0, 1), (0.12, 0), (0.36, 0)));
                // Mouth sequence over 0.48 s: smile for 0–0.12, half for 0.12–0.24, open for
                // 0.24–0.36, then half again until the cycle wraps.
                Run(MouthHalf, UIElement.OpacityProperty, Steps(TalkCycle, (0, 0), (0.12, 1), (0.24, 0), (0.36, 1)));
                Run(MouthOpen, UIElement.OpacityProperty, Steps(TalkCycle, (0, 0), (0.24, 1), (0.36, 0)));
                // With auto-reverse, one down-and-up bob takes 0.48 s, the same as TalkCycle.
                Run(BobShift, TranslateTransform.YProperty, Loop(0, -1.5, 0.24));
                break;
        }
    }

    private void StopAll()
    {
        // The flag skips the clearing pass when nothing was started. Refresh calls this on every
        // input change.
        if (!_animating)
        {
            return;
        }
        _animating = false;
        (IAnimatable Target, DependencyProperty Property)[] tracks =
        {
            (BreathScale, ScaleTransform.ScaleYProperty),
            (Flutter, RotateTransform.AngleProperty),
            (EyesOpen, UIElement.OpacityProperty),
            (EyesClosed, UIElement.OpacityProperty),
            (HeadTilt, RotateTransform.AngleProperty),
            (Dot1, UIElement.OpacityProperty),
            (Dot2, UIElement.OpacityProperty),
            (Dot3, UIElement.OpacityProperty),
            (MouthSmile, UIElement.OpacityProperty),
            (MouthHalf, UIElement.OpacityProperty),
            (MouthOpen, UIElement.OpacityProperty),
            (BobShift, TranslateTransform.YProperty),
        };
        foreach (var (target, property) in tracks)
        {
            // Clearing each animation lets the base values written by ApplyPose show again. Tracks
            // that were never started are cleared too, which does no harm.
            target.BeginAnimation(property, null);
        }
    }

    private static void Run(IAnimatable target, DependencyProperty property, AnimationTimeline animation)
    {
        Timeline.SetDesiredFrameRate(animation, 30); // fixed low frame rate
        // Freezing the timeline makes it read-only before it is handed to the target.
        animation.Freeze();
        // SnapshotAndReplace replaces any clock already running on this property instead of
        // stacking a second one.
        target.BeginAnimation(property, animation, HandoffBehavior.SnapshotAndReplace);
    }

    /// <summary>
    /// AutoReverse doubles the visible period. Loop(1, 1.022, 2.6) breathes in and out over 5.2 s.
    /// </summary>
    private static DoubleAnimation Loop(double from, double to, double seconds) => new()
    {
        From = from,
        To = to,
        Duration = TimeSpan.FromSeconds(seconds),
        AutoReverse = true,
        RepeatBehavior = RepeatBehavior.Forever,
        EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
    };

    private static DoubleAnimationUsingKeyFrames Steps(Duration cycle, params (double at, double value)[] frames)
    {
        var animation = new DoubleAnimationUsingKeyFrames
        {
            Duration = cycle,
            RepeatBehavior = RepeatBehavior.Forever,
        };
        foreach (var (at, value) in frames)
        {
            // Discrete frames hold each value until the next key time. In the blink, the eyes stay
            // closed from 3.6 s to 3.75 s, which is 0.15 s of every 4.2 s cycle.
            animation.KeyFrames.Add(new DiscreteDoubleKeyFrame(value, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(at))));
        }
        return animation;
    }
}
