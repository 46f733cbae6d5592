/*
 * Drives the boost workshop's animated variant controls from three flags: boost on, a session
 * present and a boost applied. BoostWorkshopSession holds those flags. While auto flow is on, its
 * dispatcher timer steps them from Waiting through Applying to Active, and StageOf turns the three
 * flags into a stage. BoostVariantControl takes the same flags as dependency properties and
 * recomputes Stage and the localized StateText and SubText on each change. It hands stage
 * transitions and ambient motion to subclasses through ApplyStage and UpdateAmbient. StageCaption
 * binds to the nearest BoostVariantControl ancestor to show those texts, and GestureToggleButton
 * reports clicks instead of toggling itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.App.BoostWorkshop;

/// <summary>
/// Base for each visual variant: subclasses draw the stage, and this class decides when to redraw,
/// when motion is allowed and when the ambient loop runs.
/// </summary>
public abstract class BoostVariantControl : UserControl
{
    /// <summary>
    /// Binds two-way by default, so a plain binding to a session's IsBoostOn writes the user's
    /// toggle back to it.
    /// </summary>
    public static readonly DependencyProperty IsOnProperty =
        DependencyProperty.Register(nameof(IsOn), typeof(bool),
            typeof(BoostVariantControl),
            new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnInputChanged));

    /// <summary>
    /// Passed to StageOf as the session flag, so on its own it separates Waiting from Applying.
    /// </summary>
    public static readonly DependencyProperty IsGameDetectedProperty =
        DependencyProperty.Register(nameof(IsGameDetected), typeof(bool),
            typeof(BoostVariantControl), new FrameworkPropertyMetadata(false,
                OnInputChanged));

    public static readonly DependencyProperty IsAppliedProperty =
        DependencyProperty.Register(nameof(IsApplied), typeof(bool),
            typeof(BoostVariantControl), new FrameworkPropertyMetadata(false,
                OnInputChanged));

    /// <summary>
    /// A change here refreshes without motion (see OnInputChanged), so switching animation off
    /// settles the view at once.
    /// </summary>
    public static readonly DependencyProperty IsAnimationEnabledProperty =
        DependencyProperty.Register(nameof(IsAnimationEnabled), typeof(bool),
            typeof(BoostVariantControl), new FrameworkPropertyMetadata(true,
                OnInputChanged));

    /// <summary>
    /// Stage, StateText and SubText are read-only keys: only Refresh writes them, and they are
    /// always derived from the inputs.
    /// </summary>
    static readonly DependencyPropertyKey StagePropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(Stage),
            typeof(BoostWorkshopStage), typeof(BoostVariantControl), new FrameworkPropertyMetadata(
                BoostWorkshopStage.Ready));
    public static readonly DependencyProperty StageProperty =
        StagePropertyKey.DependencyProperty;

    static readonly DependencyPropertyKey StateTextPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(StateText), typeof(string),
            typeof(BoostVariantControl), new FrameworkPropertyMetadata(string.Empty));
    public static readonly DependencyProperty StateTextProperty =
        StateTextPropertyKey.DependencyProperty;

    static readonly DependencyPropertyKey SubTextPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(SubText), typeof(string),
            typeof(BoostVariantControl), new FrameworkPropertyMetadata(string.Empty));
    public static readonly DependencyProperty SubTextProperty =
        SubTextPropertyKey.DependencyProperty;

    /// <summary>
    /// True once a stage has been applied while loaded; until then the next ApplyStage is a snap
    /// with no transition.
    /// </summary>
    bool _hasStage;
    bool _ambientRunning;

    protected BoostVariantControl()
    {
        // Load and visibility changes refresh without motion, so a control that appears shows its
        // stage directly instead of replaying a transition.
        Loaded += (_, _) => Refresh(false);
        // Stops the ambient loop when unloaded so subclass animations do not keep running
        // off-screen.
        Unloaded += (_, _) => SetAmbient(false);
        IsVisibleChanged += (_, _) => Refresh(false);
    }

    public bool IsOn
    {
        get => (bool)GetValue(IsOnProperty);
        set => SetValue(IsOnProperty, value);
    }

    public bool IsGameDetected
    {
        get => (bool)GetValue(IsGameDetectedProperty);
        set => SetValue(IsGameDetectedProperty, value);
    }

    public bool IsApplied
    {
        get => (bool)GetValue(IsAppliedProperty);
        set => SetValue(IsAppliedProperty, value);
    }

    public bool IsAnimationEnabled
    {
        get => (bool)GetValue(IsAnimationEnabledProperty);
        set => SetValue(IsAnimationEnabledProperty, value);
    }

    public BoostWorkshopStage Stage => (BoostWorkshopStage)GetValue(StageProperty);

    public string StateText => (string)GetValue(StateTextProperty);

    public string SubText => (string)GetValue(SubTextProperty);

    internal bool IsAmbientRunning => _ambientRunning;

    /// <summary>
    /// Motion also respects the system setting for client-area animation and is off in high
    /// contrast.
    /// </summary>
    protected bool CanAnimate => IsLoaded && IsVisible && IsAnimationEnabled &&
        SystemParameters.ClientAreaAnimation && !SystemParameters.HighContrast;

    /// <summary>
    /// Subclasses return true while the user is pressing, which holds the ambient loop off until
    /// the gesture ends.
    /// </summary>
    protected virtual bool IsGestureActive => false;

    protected void RefreshAmbient()
        => SetAmbient(CanAnimate && WantsAmbient(Stage) && !IsGestureActive);

    /// <summary>
    /// By default every stage but Ready has an ambient loop.
    /// </summary>
    protected virtual bool WantsAmbient(BoostWorkshopStage stage)
        => stage != BoostWorkshopStage.Ready;

    static void OnInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((BoostVariantControl)d).Refresh(e.Property != IsAnimationEnabledProperty);

    /// <summary>
    /// Recomputes the stage and both texts, and calls ApplyStage only on the first load or a real
    /// stage change. For example, IsOn=true with IsGameDetected=false gives Waiting and the
    /// Overview.StateWaiting text.
    /// </summary>
    void Refresh(bool allowMotion)
    {
        var previous = Stage;
        var stage = BoostWorkshopSession.StageOf(IsOn, IsGameDetected, IsApplied);
        SetValue(StagePropertyKey, stage);
        SetValue(StateTextPropertyKey, Loc.Instance[stage switch
        {
            BoostWorkshopStage.Waiting => "Overview.StateWaiting",
            BoostWorkshopStage.Applying => "Overview.StateApplying",
            BoostWorkshopStage.Active => "Overview.StateActive",
            _ => "Overview.StateReady",
        }]);
        SetValue(SubTextPropertyKey, Loc.Instance[stage switch
        {
            BoostWorkshopStage.Waiting => "Overview.SubWaiting",
            BoostWorkshopStage.Applying => "Overview.SubApplying",
            BoostWorkshopStage.Active => "Overview.SubActive",
            _ => "Overview.SubReady",
        }]);
        if (!_hasStage || previous != stage)
        {
            // Animates only if the caller allows motion, a stage was already shown and animation
            // is possible; otherwise the subclass snaps to the new stage.
            if (IsLoaded) ApplyStage(previous, stage, allowMotion && _hasStage && CanAnimate);
            // Stays false while not loaded, so the first stage applied after Loaded is still
            // snapped.
            _hasStage = IsLoaded;
        }
        // Stopping before RefreshAmbient makes every refresh restart the ambient loop from scratch
        // for the current stage.
        SetAmbient(false);
        RefreshAmbient();
    }

    void SetAmbient(bool run)
    {
        // Only a repeated stop is skipped; a repeated start still reaches UpdateAmbient, which is
        // what lets Refresh restart the loop.
        if (run == _ambientRunning && !run) return;
        _ambientRunning = run;
        UpdateAmbient(run, Stage);
    }

    protected abstract void ApplyStage(
        BoostWorkshopStage previous, BoostWorkshopStage stage, bool animate);
    protected abstract void UpdateAmbient(bool run, BoostWorkshopStage stage);

    /// <summary>
    /// Parses a #AARRGGBB string and freezes the brush so it can be shared as a static.
    /// </summary>
    internal static SolidColorBrush Brush(string hex)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// SnapshotAndReplace starts the new animation from the current animated value, so an
    /// interrupted transition continues smoothly instead of jumping.
    /// </summary>
    internal static void Animate(UIElement element, DependencyProperty property,
        double to, double milliseconds, IEasingFunction? ease = null,
        double beginMilliseconds = 0) => element.BeginAnimation(property,
            new DoubleAnimation(to, TimeSpan.FromMilliseconds(milliseconds))
            { EasingFunction = ease, BeginTime = TimeSpan.FromMilliseconds(beginMilliseconds) },
            HandoffBehavior.SnapshotAndReplace);

    /// <summary>
    /// Removing the animation first is needed: while an animation holds the property, the value set
    /// here would be hidden by it.
    /// </summary>
    internal static void Snap(UIElement element, DependencyProperty property, double value)
    {
        element.BeginAnimation(property, null);
        element.SetValue(property, value);
    }

    internal static void Animate(Animatable target, DependencyProperty property,
        double to, double milliseconds, IEasingFunction? ease = null) => target
        .BeginAnimation(property, new DoubleAnimation(to,
            TimeSpan.FromMilliseconds(milliseconds)) { EasingFunction = ease },
            HandoffBehavior.SnapshotAndReplace);

    internal static void Snap(Animatable target, DependencyProperty property,
        double value)
    {
        target.BeginAnimation(property, null);
        target.SetValue(property, value);
    }
}

internal static class WorkshopPalette
{
    public static readonly SolidColorBrush Accent = BoostVariantControl.Brush("#FF30BED6");
    public static readonly SolidColorBrush AccentBright = BoostVariantControl.Brush("#FF4CDBE3");
    public static readonly SolidColorBrush ActionText = BoostVariantControl.Brush("#FF85F5ED");
    public static readonly SolidColorBrush Faint = BoostVariantControl.Brush("#FF7D8B90");
    public static readonly SolidColorBrush Dim = BoostVariantControl.Brush("#FF24333A");
    public static readonly SolidColorBrush Purple = BoostVariantControl.Brush("#FFB98CFF");
    public static readonly SolidColorBrush Red = BoostVariantControl.Brush("#FFFF8A8A");

    /// <summary>
    /// Interpolates each channel linearly and truncates to a byte; t is clamped to 0..1. For
    /// example, t=0.5 gives (79, 193, 207).
    /// </summary>
    public static SolidColorBrush Ramp(double t)
    {
        t = Math.Clamp(t, 0, 1);
        var brush = new SolidColorBrush(Color.FromRgb(
            (byte)(20 + 118 * t), (byte)(140 + 106 * t), (byte)(160 + 95 * t)));
        brush.Freeze();
        return brush;
    }
}

/// <summary>
/// Two centred lines under a variant: the state title, lit while the ancestor is on, and the dimmer
/// sub text.
/// </summary>
public sealed class StageCaption : StackPanel
{
    static readonly Brush Idle = BoostVariantControl.Brush("#FF7D8B90");
    static readonly Brush Lit = BoostVariantControl.Brush("#FF4CDBE3");

    public StageCaption()
    {
        HorizontalAlignment = HorizontalAlignment.Center;
        Margin = new Thickness(0, 12, 0, 0);
        // Looks up the first BoostVariantControl above this panel; outside one, the bindings
        // resolve to nothing.
        var relative = new RelativeSource(RelativeSourceMode.FindAncestor,
            typeof(BoostVariantControl), 1);

        var title = new TextBlock { FontSize = 13, FontWeight = FontWeights.Bold,
            HorizontalAlignment = HorizontalAlignment.Center };
        title.SetResourceReference(TextBlock.FontFamilyProperty, "NeonSubheadFont");
        title.SetBinding(TextBlock.TextProperty,
            new Binding(nameof(BoostVariantControl.StateText)) { RelativeSource = relative });
        // The foreground comes from a style setter rather than a local value, because a local
        // value would override the trigger.
        var titleStyle = new Style(typeof(TextBlock));
        titleStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, Idle));
        var litTrigger = new DataTrigger
        {
            Binding = new Binding(nameof(BoostVariantControl.IsOn)) { RelativeSource = relative },
            Value = true,
        };
        litTrigger.Setters.Add(new Setter(TextBlock.ForegroundProperty, Lit));
        titleStyle.Triggers.Add(litTrigger);
        title.Style = titleStyle;

        var sub = new TextBlock { FontSize = 11, Foreground = Idle,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 2, 0, 0) };
        sub.SetBinding(TextBlock.TextProperty,
            new Binding(nameof(BoostVariantControl.SubText)) { RelativeSource = relative });

        Children.Add(title);
        Children.Add(sub);
    }
}

/// <summary>
/// The base OnClick is not called, so the button never flips IsChecked itself; the listener on
/// ClickRequested decides what a click does.
/// </summary>
public sealed class GestureToggleButton : ToggleButton
{
    public event EventHandler? ClickRequested;
    public event EventHandler? PressedChanged;

    protected override void OnClick() => ClickRequested?.Invoke(this, EventArgs.Empty);

    protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnIsPressedChanged(e);
        PressedChanged?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>
/// Stage flow for one workshop entry. Every property raises change notifications, and changes to
/// the three stage flags also raise Stage.
/// </summary>
public sealed class BoostWorkshopSession : System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// With auto flow, each stage after Waiting is reached one interval later: about 1.6 s to
    /// Applying and about 3.2 s to Active.
    /// </summary>
    public static readonly TimeSpan FlowStepInterval = TimeSpan.FromSeconds(1.6);

    readonly System.Windows.Threading.DispatcherTimer _flow;
    bool _isBoostOn;
    bool _hasActiveBoostSession;
    bool _hasAppliedGameBoost;
    bool _isUltraBoostSelected;
    /// <summary>
    /// Counts user toggles of IsBoostOn; changes made by ApplyScenario are not counted.
    /// </summary>
    int _toggleCount;
    bool _isApplyingScenario;
    bool _isForeground = true;
    bool _isUltraBoostLocked = true;
    bool _isAutoFlow = true;

    public BoostWorkshopSession(string number, string title, string interaction)
    {
        Number = number;
        Title = title;
        Interaction = interaction;
        _flow = new System.Windows.Threading.DispatcherTimer { Interval = FlowStepInterval };
        _flow.Tick += OnFlowTick;
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public string Number { get; }
    public string Title { get; }
    public string Interaction { get; }

    public bool IsBoostOn
    {
        get => _isBoostOn;
        set
        {
            if (!Set(ref _isBoostOn, value)) return;
            // The _isApplyingScenario flag keeps scripted changes out of the count and stops them
            // from starting the timer.
            if (!_isApplyingScenario) ToggleCount++;
            // Turning off clears both later flags, so Stage becomes Ready and the flow starts
            // again from Waiting next time.
            if (!value)
            {
                _flow.Stop();
                HasActiveBoostSession = false;
                HasAppliedGameBoost = false;
            }
            else if (IsAutoFlow && !_isApplyingScenario)
            {
                _flow.Start();
            }
            // Stage is raised here as well as by Set, because the on flag alone can move the
            // stage.
            Raise(nameof(Stage));
        }
    }

    public bool HasActiveBoostSession
    {
        get => _hasActiveBoostSession;
        set { if (Set(ref _hasActiveBoostSession, value)) Raise(nameof(Stage)); }
    }

    public bool HasAppliedGameBoost
    {
        get => _hasAppliedGameBoost;
        set { if (Set(ref _hasAppliedGameBoost, value)) Raise(nameof(Stage)); }
    }

    public bool IsForeground
    {
        get => _isForeground;
        set => Set(ref _isForeground, value);
    }

    public bool IsUltraBoostSelected
    {
        get => _isUltraBoostSelected;
        set => Set(ref _isUltraBoostSelected, value);
    }

    public bool IsUltraBoostLocked
    {
        get => _isUltraBoostLocked;
        set => Set(ref _isUltraBoostLocked, value);
    }

    /// <summary>
    /// Turning auto flow back on resumes the timer only if a boost is on and not yet applied.
    /// </summary>
    public bool IsAutoFlow
    {
        get => _isAutoFlow;
        set
        {
            if (!Set(ref _isAutoFlow, value)) return;
            if (!value) _flow.Stop();
            else if (IsBoostOn && !HasAppliedGameBoost) _flow.Start();
        }
    }

    public int ToggleCount
    {
        get => _toggleCount;
        private set => Set(ref _toggleCount, value);
    }

    public BoostWorkshopStage Stage => StageOf(
        IsBoostOn, HasActiveBoostSession, HasAppliedGameBoost);

    /// <summary>
    /// Off gives Ready; on and applied gives Active whatever the session flag says; otherwise
    /// session=false gives Waiting and session=true gives Applying.
    /// </summary>
    public static BoostWorkshopStage StageOf(
        bool isOn, bool hasSession, bool isApplied)
        => !isOn ? BoostWorkshopStage.Ready :
        !isApplied ? (!hasSession ? BoostWorkshopStage.Waiting
        : BoostWorkshopStage.Applying) : BoostWorkshopStage.Active;

    /// <summary>
    /// Jumps straight to a stage. The timer is stopped and is not restarted, so the scenario stays
    /// put until the user toggles.
    /// </summary>
    public void ApplyScenario(BoostWorkshopStage stage)
    {
        _flow.Stop();
        // The try/finally clears the flag even if a PropertyChanged handler throws; otherwise
        // later user toggles would go uncounted.
        _isApplyingScenario = true;
        try
        {
            IsBoostOn = stage != BoostWorkshopStage.Ready;
            HasActiveBoostSession = stage is BoostWorkshopStage.Applying
                or BoostWorkshopStage.Active;
            HasAppliedGameBoost = stage == BoostWorkshopStage.Active;
            // Only Ready clears the ultra selection; other stages keep it.
            if (stage == BoostWorkshopStage.Ready) IsUltraBoostSelected = false;
        }
        finally { _isApplyingScenario = false; }
    }

    public void Reset()
    {
        ApplyScenario(BoostWorkshopStage.Ready);
        ToggleCount = 0;
    }

    public void Stop() => _flow.Stop();

    /// <summary>
    /// The first tick adds the session (Applying) and the second applies the boost (Active) and
    /// stops the timer.
    /// </summary>
    void OnFlowTick(object? sender, EventArgs e)
    {
        if (!IsBoostOn) { _flow.Stop(); return; }
        if (!HasActiveBoostSession) { HasActiveBoostSession = true; return; }
        HasAppliedGameBoost = true;
        _flow.Stop();
    }

    /// <summary>
    /// CallerMemberName supplies the property name. Equal values return false and raise nothing,
    /// which the setters use to skip side effects.
    /// </summary>
    bool Set<T>(ref T field, T value,
        [System.Runtime.CompilerServices.CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        Raise(name!);
        return true;
    }

    void Raise(string name)
        => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
}
