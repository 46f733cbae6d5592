/*
 * Builds a fixed-layout window that shows an install or uninstall run: a header, a rail of four
 * steps, a progress area with a notice or details pane, and a footer with buttons. Button clicks
 * only raise the public events, and the owner decides what happens next. The owner drives the view
 * by calling Render with an InstallerProgress snapshot; AllowLaunch, SetUninstallOffer and
 * ShowLaunchFailure then adjust it and read the snapshot Render kept. In read-only mode every
 * action is hidden and a user cannot close the window until CloseObserver runs. A one-second timer
 * refreshes the elapsed clock, but only while a started, unfinished run is visible.
 */
using System.Runtime.InteropServices;

namespace SoldaZa.Installer;

internal sealed class InstallerWindow : Form
{
    /// <summary>
    /// PreserveSig returns the HRESULT as a plain int instead of throwing, and the value goes by
    /// reference with its byte size, so each call passes a 4-byte int.
    /// </summary>
    [DllImport("dwmapi.dll", PreserveSig = true)]
    private static extern int DwmSetWindowAttribute(IntPtr window, int attribute, ref int value, int size);

    private readonly InstallerTheme theme;
    private readonly bool turkish;
    /// <summary>
    /// Only the version is mutable; SetVersion changes it, but the header text picks it up only on
    /// the next Render.
    /// </summary>
    private string version;
    /// <summary>
    /// Read-only mode hides the control box and every button, keeps the details pane closed, and
    /// blocks user closing.
    /// </summary>
    private readonly bool readOnly;
    /// <summary>
    /// Set only by CloseObserver, so OnFormClosing lets that one close through in read-only mode.
    /// </summary>
    private bool allowDismiss;
    private readonly Label title;
    private readonly Label stage;
    private readonly Label percentage;
    private readonly Label elapsed;
    private readonly Label operation;
    private readonly Label progressLabel;
    private readonly Label noticeTitle;
    private readonly Label noticeText;
    private readonly Label footerHint;
    /// <summary>
    /// Each step array is sized four, and the constructor and Render loop over steps.Length, so
    /// progress.Steps and GetStepState must cover indexes 0 to 3.
    /// </summary>
    private readonly Label[] steps = new Label[4];
    private readonly Label[] stepStates = new Label[4];
    private readonly InstallerStepMarker[] markers = new InstallerStepMarker[4];
    private readonly Button primary;
    private readonly Button cancel;
    private readonly Button recheck;
    private readonly Button offer;
    private readonly CheckBox launch;
    private readonly LinkLabel detailsLink;
    private readonly TextBox details;
    private readonly InstallerNotice notice;
    private readonly InstallerProgressTrack track = new();
    /// <summary>
    /// Ticks every second while the window is active; Deactivate slows it to two seconds and
    /// Activated restores it.
    /// </summary>
    private readonly System.Windows.Forms.Timer timer = new() { Interval = 1000 };
    /// <summary>
    /// Holds the snapshot from the last Render and is null before the first one; AllowLaunch,
    /// SetUninstallOffer, UpdateDetails, UpdateElapsed and UpdateTimer all read it.
    /// </summary>
    private InstallerProgress? current;
    /// <summary>
    /// Once set, this text replaces the activity list in the details pane, and only later non-null
    /// text replaces it.
    /// </summary>
    private string? diagnostics;
    /// <summary>
    /// Persists across Render calls, so a pane the user opened stays open as the progress updates.
    /// </summary>
    private bool detailsExpanded;
    /// <summary>
    /// Remembers the previous Render's application-choice flag, so the recheck button gets focus
    /// only when the flag turns from false to true.
    /// </summary>
    private bool applicationChoiceWasVisible;

    public event Action? PrimaryRequested;
    public event Action? CancellationRequested;
    public event Action? ApplicationRecheckRequested;
    public event Action? OfferRequested;
    /// <summary>
    /// The checkbox starts Checked, so the visibility test keeps a launch from being reported when
    /// AllowLaunch never showed it.
    /// </summary>
    public bool LaunchSelected
        => launch.Visible && launch.Checked;
    internal bool ClockRunning => timer.Enabled;

    /// <summary>
    /// Takes effect on the next Render, which appends the version to the header text.
    /// </summary>
    public void SetVersion(string value) => version = value;

    /// <summary>
    /// Builds the whole control tree once; later calls only change texts, colors and visibility,
    /// never the layout.
    /// </summary>
    public InstallerWindow(bool turkish, string version, bool readOnly = false)
    {
        this.turkish = turkish;
        this.version = version;
        this.readOnly = readOnly;
        // Without the control box, a read-only window has no caption buttons to close it.
        ControlBox = !readOnly;
        Text = "SoldaZa Setup";
        theme = new();
        Icon = theme.Icon;
        ShowIcon = false;
        // Sizes in this constructor are written for 96 DPI and are scaled to the monitor's DPI at
        // run time.
        AutoScaleMode = AutoScaleMode.Dpi;
        AutoScaleDimensions = new SizeF(96F, 96F);
        ClientSize = new Size(920, 640);
        MinimumSize = new Size(860, 620);
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = InstallerTheme.Background;
        ForeColor = InstallerTheme.Text;
        Font = theme.Font(10.5F);
        MaximizeBox = false;
        DoubleBuffered = true;

        // Three rows: a 96-pixel header, a body that takes the remaining height, and a 78-pixel
        // footer.
        var root = Table(1, 3);
        root.ColumnStyles.Add(new(SizeType.Percent, 100));
        root.RowStyles.Add(new(SizeType.Absolute, 96));
        root.RowStyles.Add(new(SizeType.Percent, 100));
        root.RowStyles.Add(new(SizeType.Absolute, 78));
        Controls.Add(root);

        var header = Table(2, 1);
        header.Padding = new(32, 20, 32, 20);
        header.ColumnStyles.Add(new(SizeType.Percent, 100));
        header.ColumnStyles.Add(new(SizeType.Absolute, 170));
        var wordmark = new PictureBox
        {
            Image = theme.Wordmark,
            SizeMode = PictureBoxSizeMode.Zoom,
            Width = 235,
            Height = 32,
            Anchor = AnchorStyles.Left,
            Margin = Padding.Empty,
            AccessibleName = "SoldaZa"
        };
        header.Controls.Add(wordmark, 0, 0);
        operation = Label("", 10F, InstallerTheme.Muted, heading: true);
        operation.Dock = DockStyle.Fill;
        operation.TextAlign = ContentAlignment.MiddleRight;
        header.Controls.Add(operation, 1, 0);
        // Draws the separator on the header's last pixel row; the footer draws its own on row 0.
        header.Paint += (_, e) => Separator(e.Graphics, header.Width, header.Height - 1);
        root.Controls.Add(header, 0, 0);

        var body = Table(2, 1);
        body.ColumnStyles.Add(new(SizeType.Absolute, 226));
        body.ColumnStyles.Add(new(SizeType.Percent, 100));
        root.Controls.Add(body, 0, 1);
        // Gets one row per step plus a trailing row at 100 percent, added after the loop, so the
        // steps stack at the top and the filler takes the rest.
        var rail = Table(1, steps.Length + 1);
        rail.BackColor = InstallerTheme.Rail;
        rail.Padding = new(28, 32, 18, 24);
        rail.ColumnStyles.Add(new(SizeType.Percent, 100));
        for (var index = 0; index < steps.Length; index++)
        {
            rail.RowStyles.Add(new(SizeType.Absolute, 86));
            var step = Table(2, 1);
            step.ColumnStyles.Add(new(SizeType.Absolute, 34));
            step.ColumnStyles.Add(new(SizeType.Percent, 100));
            // The constructor flag is true for indexes 0 to 2 and false for the last marker, index
            // 3.
            markers[index] = new(index < steps.Length - 1)
            {
                Dock = DockStyle.Fill,
                Margin = Padding.Empty,
                ForeColor = InstallerTheme.Muted
            };
            step.Controls.Add(markers[index], 0, 0);
            var text = Table(1, 3);
            text.ColumnStyles.Add(new(SizeType.Percent, 100));
            text.RowStyles.Add(new(SizeType.AutoSize));
            text.RowStyles.Add(new(SizeType.AutoSize));
            text.RowStyles.Add(new(SizeType.Percent, 100));
            steps[index] = Label("", 10F, InstallerTheme.Muted, heading: true);
            stepStates[index] = Label("", 9.5F, InstallerTheme.Muted);
            stepStates[index].Margin = new(0, 5, 0, 0);
            text.Controls.Add(steps[index], 0, 0);
            text.Controls.Add(stepStates[index], 0, 1);
            step.Controls.Add(text, 1, 0);
            rail.Controls.Add(step, 0, index);
        }
        rail.RowStyles.Add(new(SizeType.Percent, 100));
        body.Controls.Add(rail, 0, 0);

        // Eight rows: title, stage, a 44-pixel progress header, a 6-pixel track, a 34-pixel
        // elapsed line, the notice, a 36-pixel details link, and a details box that fills the
        // rest.
        var content = Table(1, 8);
        content.Padding = new(34, 30, 34, 22);
        content.ColumnStyles.Add(new(SizeType.Percent, 100));
        content.RowStyles.Add(new(SizeType.AutoSize));
        content.RowStyles.Add(new(SizeType.AutoSize));
        content.RowStyles.Add(new(SizeType.Absolute, 44));
        content.RowStyles.Add(new(SizeType.Absolute, 6));
        content.RowStyles.Add(new(SizeType.Absolute, 34));
        content.RowStyles.Add(new(SizeType.AutoSize));
        content.RowStyles.Add(new(SizeType.Absolute, 36));
        content.RowStyles.Add(new(SizeType.Percent, 100));
        body.Controls.Add(content, 1, 0);
        title = Label("", 23F, InstallerTheme.Text, heading: true);
        title.Margin = new(0, 0, 0, 12);
        stage = Label("", 11F, InstallerTheme.Muted);
        stage.Margin = new(0, 0, 0, 16);
        content.Controls.Add(title, 0, 0);
        content.Controls.Add(stage, 0, 1);
        // Auto-sized labels wrap only when MaximumSize has a width; a height of 0 leaves height
        // unlimited, and the width is never below 100. For example, a width of 600 minus padding
        // of 68 gives a wrap width of 532.
        content.SizeChanged += delegate
        {
            var width = Math.Max(100, content.ClientSize.Width - content.Padding.Horizontal);
            stage.MaximumSize = title.MaximumSize = new(width, 0);
        };

        var progressHeader = Table(2, 1);
        progressHeader.ColumnStyles.Add(new(SizeType.Percent, 100));
        progressHeader.ColumnStyles.Add(new(SizeType.Absolute, 112));
        progressLabel = Label(Pick("Genel ilerleme", "Overall progress"), 9.5F, InstallerTheme.Muted);
        progressLabel.Dock = DockStyle.Fill;
        progressLabel.TextAlign = ContentAlignment.BottomLeft;
        progressLabel.Margin = new(0, 0, 0, 8);
        // The dash stays until a snapshot carries a percentage; Render puts it back whenever the
        // percentage is null.
        percentage = Label("—", 24F, InstallerTheme.Accent, heading: true);
        percentage.Dock = DockStyle.Fill;
        percentage.TextAlign = ContentAlignment.MiddleRight;
        progressHeader.Controls.Add(progressLabel, 0, 0);
        progressHeader.Controls.Add(percentage, 1, 0);
        content.Controls.Add(progressHeader, 0, 2);
        track.Dock = DockStyle.Fill;
        track.Margin = Padding.Empty;
        track.AccessibleName = Pick("Genel ilerleme", "Overall progress");
        content.Controls.Add(track, 0, 3);
        elapsed = Label("", 9.5F, InstallerTheme.Muted);
        elapsed.Dock = DockStyle.Fill;
        elapsed.TextAlign = ContentAlignment.MiddleLeft;
        content.Controls.Add(elapsed, 0, 4);

        notice = new()
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 2,
            RowCount = 2,
            Padding = new(14, 12, 14, 12),
            Margin = new(0, 12, 0, 8)
        };
        notice.ColumnStyles.Add(new(SizeType.Absolute, 26));
        notice.ColumnStyles.Add(new(SizeType.Percent, 100));
        notice.RowStyles.Add(new(SizeType.AutoSize));
        notice.RowStyles.Add(new(SizeType.AutoSize));
        var icon = Label("ⓘ", 11F, InstallerTheme.Accent);
        notice.Controls.Add(icon, 0, 0);
        notice.SetRowSpan(icon, 2);
        noticeTitle = Label("", 10F, InstallerTheme.Text, bold: true);
        noticeText = Label("", 10F, InstallerTheme.Muted);
        notice.Controls.Add(noticeTitle, 1, 0);
        notice.Controls.Add(noticeText, 1, 1);
        notice.SizeChanged += delegate
        {
            // Also subtracts the 26-pixel icon column. For example, a width of 500 minus padding
            // of 28 minus 26 gives 446.
            var width = Math.Max(100, notice.ClientSize.Width - notice.Padding.Horizontal - (int)notice.ColumnStyles[0].Width);
            noticeText.MaximumSize = noticeTitle.MaximumSize = new(width, 0);
        };
        content.Controls.Add(notice, 0, 5);
        detailsLink = new()
        {
            Text = "",
            AutoSize = true,
            LinkColor = InstallerTheme.Muted,
            ActiveLinkColor = InstallerTheme.Accent,
            VisitedLinkColor = InstallerTheme.Muted,
            LinkBehavior = LinkBehavior.HoverUnderline,
            Font = theme.Font(10F, bold: true),
            UseCompatibleTextRendering = true,
            Margin = new(0, 8, 0, 0),
            TabIndex = 1
        };
        details = new()
        {
            ReadOnly = true,
            Multiline = true,
            ScrollBars = ScrollBars.Vertical,
            BorderStyle = BorderStyle.None,
            BackColor = InstallerTheme.Background,
            ForeColor = InstallerTheme.Muted,
            Dock = DockStyle.Fill,
            Visible = false,
            Font = theme.Font(10.5F),
            AccessibleName = Pick("İşlem ayrıntıları", "Operation details"),
            TabIndex = 2
        };
        // Toggles the pane; ShowDetails also swaps the notice out while the details are shown.
        detailsLink.LinkClicked += (_, _) => ShowDetails(!detailsExpanded);
        content.Controls.Add(detailsLink, 0, 6);
        // The notice and the details box are never visible together; ShowDetails hides one when it
        // shows the other.
        content.Controls.Add(details, 0, 7);

        var footer = Table(2, 1);
        footer.BackColor = InstallerTheme.Surface;
        footer.Padding = new(32, 16, 32, 16);
        footer.ColumnStyles.Add(new(SizeType.Percent, 100));
        footer.ColumnStyles.Add(new(SizeType.AutoSize));
        footer.Paint += (_, e) => Separator(e.Graphics, footer.Width, 0);
        // The hint label and the launch checkbox share this panel and both fill it, so Render and
        // AllowLaunch decide which one is visible.
        var hint = new Panel { Dock = DockStyle.Fill, Margin = Padding.Empty };
        footerHint = Label("", 10F, InstallerTheme.Muted);
        footerHint.Dock = DockStyle.Fill;
        footerHint.TextAlign = ContentAlignment.MiddleLeft;
        launch = new CheckBox
        {
            Text = Pick("SoldaZa uygulamasını aç", "Launch SoldaZa"),
            Checked = true,
            Visible = false,
            Dock = DockStyle.Fill,
            UseCompatibleTextRendering = true,
            Font = theme.Font(10.5F),
            ForeColor = InstallerTheme.Text,
            TabIndex = 3
        };
        hint.Controls.Add(footerHint);
        hint.Controls.Add(launch);
        footer.Controls.Add(hint, 0, 0);
        // With right-to-left flow the first control added sits rightmost, so the order runs
        // primary, offer, recheck, then cancel on the left.
        var actions = new FlowLayoutPanel
        {
            AutoSize = true,
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.RightToLeft,
            WrapContents = false,
            Margin = Padding.Empty
        };
        primary = Button(Pick("Yükle", "Install"), true);
        cancel = Button(Pick("Vazgeç", "Cancel"), false);
        recheck = Button(Pick("Manuel kapattım, kontrol et", "Manually closed, Check again"), false);
        recheck.Width = 250;
        recheck.Visible = false;
        recheck.TabIndex = 1;
        recheck.Click += (_, _) => ApplicationRecheckRequested?.Invoke();
        offer = Button(Pick("Teklifi incele", "View offer"), false);
        offer.Visible = false;
        // Checks visibility and enablement again, so a click that arrives after SetUninstallOffer
        // withdrew the offer does nothing.
        offer.Click += (_, _) =>
        {
            if (!readOnly && offer.Visible && offer.Enabled)
                OfferRequested?.Invoke();
        };
        // Stays disabled until the first Render decides whether the run can begin.
        primary.Enabled = false;
        primary.TabIndex = 0;
        cancel.TabIndex = 4;
        primary.Click += (_, _) => PrimaryRequested?.Invoke();
        cancel.Click += (_, _) => CancellationRequested?.Invoke();
        actions.Controls.Add(primary);
        actions.Controls.Add(offer);
        actions.Controls.Add(recheck);
        actions.Controls.Add(cancel);
        footer.Controls.Add(actions, 1, 0);
        root.Controls.Add(footer, 0, 2);
        // Escape presses cancel, except in read-only mode, where cancel is never shown.
        CancelButton = readOnly ? null : cancel;

        // The timer is switched on and off whenever the window is shown, hidden, resized,
        // minimized or restored.
        timer.Tick += (_, _) => UpdateElapsed();
        VisibleChanged += (_, _) => UpdateTimer();
        Resize += (_, _) => UpdateTimer();
        Activated += (_, _) => timer.Interval = 1000;
        Deactivate += (_, _) => timer.Interval = 2000;
    }

    /// <summary>
    /// Pushes one progress snapshot into every control; a null diagnosticText keeps the previous
    /// diagnostics.
    /// </summary>
    public void Render(InstallerProgress progress, string? diagnosticText = null)
    {
        // Layout is suspended so the many text and visibility changes reflow once, when
        // ResumeLayout(true) runs.
        SuspendLayout();
        // This is true only on the Render where an application choice first appears, and it
        // triggers the focus move at the end.
        var showedApplicationChoice = progress.ApplicationChoiceRequired && !applicationChoiceWasVisible;
        applicationChoiceWasVisible = progress.ApplicationChoiceRequired;
        current = progress;
        if (diagnosticText is not null)
            diagnostics = diagnosticText;
        title.Text = progress.Headline;
        stage.Text = progress.Title;
        // The stage line is hidden when it would only repeat the headline.
        stage.Visible = progress.Headline != progress.Title;
        // A finished run colors the title green or red by outcome; an unfinished run keeps the
        // normal text color.
        title.ForeColor = progress.IsFinished
            ? progress.Succeeded ? InstallerTheme.Success : InstallerTheme.Error
            : InstallerTheme.Text;
        // An empty version adds nothing; otherwise "v" and the version go on a second line under
        // the operation text.
        operation.Text = progress.OperationText + (string.IsNullOrEmpty(version) ? "" : Environment.NewLine + "v" + version);
        primary.Text = progress.ActionText;
        // The widths are logical values converted to device units, because layout scaling does not
        // touch sizes set after construction.
        primary.Width = LogicalToDeviceUnits(progress.CanCloseApplication ? 200 : 146);
        // Primary shows and is enabled together, when the run can begin, has finished, or can
        // close the application.
        var showPrimary = !readOnly && (progress.CanBegin || progress.IsFinished || progress.CanCloseApplication);
        primary.Visible = showPrimary;
        primary.Enabled = showPrimary;
        var showRecheck = !readOnly && progress.ApplicationChoiceRequired;
        recheck.Visible = showRecheck;
        recheck.Enabled = showRecheck;
        // Enter goes to recheck while an application choice is pending, otherwise to primary if it
        // is shown, otherwise to nothing.
        AcceptButton = readOnly ? null : progress.ApplicationChoiceRequired ? recheck :
            showPrimary ? primary : null;
        // Cancel shrinks to 110 while the 250-wide recheck button shares the footer.
        cancel.Width = LogicalToDeviceUnits(progress.ApplicationChoiceRequired ? 110 : 146);
        cancel.Visible = !readOnly && !progress.IsFinished;
        // Cancel stays visible until the run finishes but is disabled once a cancellation is
        // pending, so it cannot be requested twice.
        cancel.Enabled = !readOnly && !progress.CancellationPending;
        cancel.Text = progress.CancellationPending ? Pick("İptal bekleniyor", "Cancelling")
            : progress.HasBegun ? Pick("İptal et", "Cancel") : Pick("Vazgeç", "Cancel");
        // A percentage of 42 shows as "42%", and null shows the dash.
        percentage.Text = progress.Percentage is { } value ? value.ToString() + "%" : "—";
        track.SetValue(progress.Percentage);
        // A finished failure is red, a success is green, and anything still running uses the
        // accent color.
        track.ForeColor = progress.IsFinished && !progress.Succeeded
            ? InstallerTheme.Error
            : progress.Succeeded ? InstallerTheme.Success : InstallerTheme.Accent;
        track.AccessibleDescription = percentage.Text;
        progressLabel.Text = progress.IsFinished ? Pick("İşlem sonucu", "Operation result")
            : Pick("Genel ilerleme", "Overall progress");
        noticeTitle.Text = progress.NoticeTitle ?? "";
        noticeTitle.Visible = progress.NoticeTitle is not null;
        noticeText.Text = progress.NoticeText;
        // There are three hints: keep the window open while running, see the result when finished,
        // or save your work before starting. Read-only mode overrides all of them just below.
        footerHint.Text = progress.HasBegun && !progress.IsFinished
            ? Pick("Kurulum penceresini açık tutun.", "Keep the setup window open.")
            : progress.IsFinished
                ? Pick("İşlem sonucu yukarıda gösteriliyor.", "The operation result is shown above.")
                : Pick("Başlamadan önce çalışmalarınızı kaydedin.", "Save your work before you begin.");
        if (readOnly)
            footerHint.Text = Pick("Güncelleme otomatik ilerler. Bu pencere kendiliğinden kapanır.",
                "The update runs automatically. This window closes on its own.");
        // Because && binds tighter than ||, the hint shows in read-only mode, or when there is
        // neither an application choice nor a launch checkbox.
        footerHint.Visible = readOnly || !progress.ApplicationChoiceRequired && !launch.Visible;

        var names = progress.Steps;
        for (var index = 0; index < steps.Length; index++)
        {
            // Markers use the state color, but a step name is highlighted only while active or
            // rolling back; completed steps keep muted names.
            var state = progress.GetStepState(index);
            var color = state switch
            {
                InstallerStepState.Completed => InstallerTheme.Completed,
                InstallerStepState.Active or InstallerStepState.RollingBack => InstallerTheme.Accent,
                InstallerStepState.Failed or InstallerStepState.Cancelled => InstallerTheme.Error,
                _ => InstallerTheme.Muted
            };
            steps[index].Text = names[index];
            stepStates[index].Text = progress.StepStatusText(index);
            markers[index].SetState(state);
            // Screen readers get the step name and its status text together, for example a name
            // followed by ": " and the status.
            markers[index].AccessibleName = names[index] + ": " + stepStates[index].Text;
            markers[index].ForeColor = color;
            steps[index].ForeColor = state is InstallerStepState.Active or InstallerStepState.RollingBack
                ? InstallerTheme.Accent : InstallerTheme.Muted;
        }

        UpdateDetails();
        // The details pane opens on its own after a failure, though ShowDetails still keeps it
        // closed in read-only mode.
        ShowDetails(detailsExpanded || (progress.IsFinished && !progress.Succeeded));
        UpdateElapsed();
        UpdateTimer();
        ResumeLayout(true);
        // Focus moves only after layout resumes, so the recheck button is already visible and can
        // take the selection.
        if (showedApplicationChoice && !readOnly)
        {
            ActiveControl = recheck;
            recheck.Select();
        }
    }

    /// <summary>
    /// Can run before the first Render: a null snapshot counts as no application choice, so the
    /// hint shows when launch is not allowed.
    /// </summary>
    public void AllowLaunch(bool allowed)
    {
        launch.Visible = !readOnly && allowed;
        footerHint.Visible = readOnly ||
            (!allowed && current?.ApplicationChoiceRequired != true);
    }

    /// <summary>
    /// The offer appears only for an uninstall that can begin but has not begun; the property
    /// pattern fails on a null snapshot, so nothing shows before Render.
    /// </summary>
    public void SetUninstallOffer(bool available, bool browserFailed = false)
    {
        available = available && !readOnly && current is
        {
            CanBegin: true,
            HasBegun: false,
            Operation: InstallerOperation.Uninstall
        };
        offer.Visible = offer.Enabled = available;
        if (!available)
            return;

        // Overwrites the notice, primary text and hint that Render set; the next Render writes its
        // own texts over them again.
        noticeTitle.Text = Pick("Gitmeden önce Pro'yu 30 gün 125 TL'ye dene",
            "Before you go, try Pro for 30 days at 125 TL");
        noticeTitle.Visible = true;
        noticeText.Text = browserFailed
            ? Pick("Tarayıcı açılamadı. Tekrar deneyebilir veya kaldırmaya devam edebilirsin.",
                "The browser could not be opened. Retry or continue uninstalling.")
            : Pick("Solo · 1 hesap · tek ödeme. Teklif 24 saat geçerli; hesap başına bir kez. Teklifi incelemek kaldırmayı başlatmaz.",
                "Solo · 1 account · one payment. Valid for 24 hours, once per account. Viewing the offer does not start uninstalling.");
        primary.Text = Pick("Kaldırmaya devam et", "Continue uninstalling");
        primary.Width = LogicalToDeviceUnits(220);
        footerHint.Text = Pick("Karar senin.", "Your choice.");
        // Closing the details pane makes the notice with the offer text visible.
        ShowDetails(false);
    }

    /// <summary>
    /// This is the only path that lets a read-only window close; it sets the flag before Close so
    /// OnFormClosing sees it.
    /// </summary>
    public void CloseObserver()
    {
        allowDismiss = true;
        Close();
    }

    /// <summary>
    /// Only user-initiated closes are cancelled; closes for other reasons, such as application
    /// exit, still go through.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        base.OnFormClosing(e);
        if (readOnly && !allowDismiss && e.CloseReason == CloseReason.UserClosing)
            e.Cancel = true;
    }

    /// <summary>
    /// Unchecks launch so LaunchSelected turns false, then shows the message in place of the
    /// activity list.
    /// </summary>
    public void ShowLaunchFailure(string message)
    {
        launch.Checked = false;
        diagnostics = message;
        UpdateDetails();
        ShowDetails(true);
    }

    /// <summary>
    /// The pane shows the description, a blank line, then either the diagnostics or the activity
    /// lines. The text is assigned only when it changed, because reassigning it moves the caret
    /// back to the start on every Render.
    /// </summary>
    private void UpdateDetails()
    {
        var value = current?.Description + Environment.NewLine + Environment.NewLine +
                    (diagnostics ?? string.Join(Environment.NewLine, current?.Activity ?? []));
        if (details.Text != value)
            details.Text = value;
    }

    /// <summary>
    /// Read-only mode forces the pane shut and hides the link, so only the notice can show.
    /// </summary>
    private void ShowDetails(bool show)
    {
        if (readOnly) show = false;
        detailsLink.Visible = !readOnly;
        detailsLink.Enabled = !readOnly;
        detailsExpanded = show;
        details.Visible = show;
        notice.Visible = !show;
        detailsLink.Text = show ? Pick("− Ayrıntıları gizle", "− Hide details") : Pick("› İşlem ayrıntıları", "› Operation details");
    }

    /// <summary>
    /// Minutes come from TotalMinutes, so 75 minutes 5 seconds shows "75:05" instead of wrapping at
    /// an hour. Before the start it shows a waiting line, or nothing in read-only mode.
    /// </summary>
    private void UpdateElapsed()
        => elapsed.Text = current?.HasBegun == true
            ? Pick("Geçen süre  ·  ", "Elapsed time  ·  ") + $"{(int)current.Elapsed.TotalMinutes:00}:{current.Elapsed.Seconds:00}"
            : current?.CanBegin == true && !readOnly ? Pick("Başlamanız bekleniyor.", "Waiting to begin.") : "";

    /// <summary>
    /// Runs only while the window is visible and not minimized during a started, unfinished run, so
    /// hidden windows stop ticking.
    /// </summary>
    private void UpdateTimer()
        => timer.Enabled = Visible && WindowState != FormWindowState.Minimized && current is { HasBegun: true, IsFinished: false };

    /// <summary>
    /// Auto-sized, top-docked and transparent, so each label grows with its text and takes the
    /// parent's background.
    /// </summary>
    private Label Label(string text, float size, Color color, bool heading = false, bool bold = false)
        => new()
        {
            Text = text,
            AutoSize = true,
            Dock = DockStyle.Top,
            BackColor = Color.Transparent,
            ForeColor = color,
            Font = theme.Font(size, heading, bold),
            UseCompatibleTextRendering = true,
            Margin = Padding.Empty
        };

    /// <summary>
    /// Single-row tables get a full-height row here; multi-row tables add their own row styles
    /// after this call.
    /// </summary>
    private static TableLayoutPanel Table(int columns, int rows)
    {
        var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = columns, RowCount = rows, Margin = Padding.Empty };
        if (rows == 1)
            table.RowStyles.Add(new(SizeType.Percent, 100));
        return table;
    }

    /// <summary>
    /// Draws a one-pixel line across the full width at the given row, with a pen that is disposed
    /// after the call.
    /// </summary>
    private static void Separator(Graphics graphics, int width, int y)
    {
        using var pen = new Pen(InstallerTheme.Border);
        graphics.DrawLine(pen, 0, y, width, y);
    }

    /// <summary>
    /// Every button starts at 146 by 44 logical pixels; accent buttons use dark text on the accent
    /// fill, and the others take the surface colors.
    /// </summary>
    private Button Button(string text, bool accent)
    {
        var value = new Button
        {
            Text = text,
            Width = 146,
            Height = 44,
            FlatStyle = FlatStyle.Flat,
            UseVisualStyleBackColor = false,
            BackColor = accent ? InstallerTheme.Accent : InstallerTheme.Surface,
            ForeColor = accent ? Color.FromArgb(4, 20, 26) : InstallerTheme.Muted,
            Font = theme.Font(11F, bold: true),
            UseCompatibleTextRendering = false,
            Margin = new(10, 0, 0, 0),
            Cursor = Cursors.Hand
        };
        value.FlatAppearance.BorderColor = accent ? InstallerTheme.Accent : InstallerTheme.Border;
        value.FlatAppearance.MouseOverBackColor = accent
            ? Color.FromArgb(76, 219, 227) : InstallerTheme.Rail;
        return value;
    }

    /// <summary>
    /// Needs the window handle, so it runs once the handle exists. The return codes are discarded,
    /// so a value the system rejects is simply not applied.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        // Other systems (Mono here) have no dwmapi.dll and keep their own frame.
        if (!OperatingSystem.IsWindows()) return;
        int dark = 1;
        int corners = 2;
        // ColorTranslator.ToWin32 turns each theme color into the integer color form that the
        // native call expects.
        int captionColor = ColorTranslator.ToWin32(InstallerTheme.Surface);
        int captionTextColor = ColorTranslator.ToWin32(InstallerTheme.Muted);
        _ = DwmSetWindowAttribute(Handle, 20, ref dark, 4);
        _ = DwmSetWindowAttribute(Handle, 33, ref corners, 4);
        _ = DwmSetWindowAttribute(Handle, 35, ref captionColor, 4);
        _ = DwmSetWindowAttribute(Handle, 36, ref captionTextColor, 4);
    }

    /// <summary>
    /// The timer is disposed first so it cannot tick into disposed controls, and the theme goes
    /// last because the controls hold its fonts and images.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing) timer.Dispose();
        base.Dispose(disposing);
        if (disposing) theme.Dispose();
    }

    /// <summary>
    /// Every user-visible string goes through here; the language is fixed for the window's lifetime
    /// by the constructor.
    /// </summary>
    private string Pick(string tr, string en) => turkish ? tr : en;

    /// <summary>
    /// Control's own on Windows; see InstallerTheme.DeviceUnits.
    /// </summary>
    private new int LogicalToDeviceUnits(int value) => InstallerTheme.DeviceUnits(this, value);
}
