/*
 * Drives a WiX bootstrapper user interface. A Windows Forms window runs the message loop, and
 * engine callbacks, which may arrive on other threads, are posted onto that window through Ui,
 * which sends any exception to Finish. The Shown handler reads the command line and checks the
 * action and the OS, opens an update session in update mode, records prerequisite presence in
 * engine variables and starts Detect. BeginPlan makes sure the installed application is not
 * running, then calls Plan; OnPlanComplete sets planReady and calls BeginPlan again, which checks
 * once more and then calls Apply. The applying, planning, checkingApplication and completed flags
 * block re-entry, and Finish takes effect once, storing finalCode for Run to hand to engine.Quit
 * after the window closes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SoldaZa.Campaigns;
using SoldaZa.Installer;
using WixToolset.BootstrapperApplicationApi;

internal sealed class InstallerApplication : BootstrapperApplication
{
    /// <summary>
    /// Named HRESULTs. Failure is used for unexpected exceptions, InstallFailure when an automatic
    /// run finds the application blocked, and ProductVersionConflict is the status given to
    /// downgrade attempts.
    /// </summary>
    private const int Failure = unchecked((int)0x80004005);
    private const int InstallFailure = unchecked((int)0x80070643);
    private const int ProductVersionConflict = unchecked((int)0x80070666);

    /// <summary>
    /// Both delegates can be injected; the constructor falls back to PromotionClient.CreateDefault
    /// and to opening the link through the shell.
    /// </summary>
    private readonly Func<PromotionClient> createPromotionClient;
    private readonly Action<Uri> openOfferBrowser;
    private IBootstrapperCommand command;
    private InstallerWindow window;
    private InstallerProgress progress;
    private readonly InstallerDiagnostics diagnostics;
    private readonly ApplicationReadiness applicationReadiness;
    /// <summary>
    /// Cancelled when the window closes and again after the message loop ends. BeginPlan and offer
    /// loading check it so that no work continues after the user leaves, and offerLifetime is
    /// linked to it.
    /// </summary>
    private readonly CancellationTokenSource preparationLifetime;
    private UpdateSession update;
    private ProgressDialogs dialogs;
    private string productVersion;
    private bool automatic;
    private bool applying;
    private bool completed;
    private bool planning;
    private bool planReady;
    private bool checkingApplication;
    /// <summary>
    /// Written on the UI thread and read by engine callbacks on other threads, which is why these
    /// two are volatile.
    /// </summary>
    private volatile bool cancel;
    private volatile bool rollingBack;
    /// <summary>
    /// Starts at -1 so the first progress report, even 0%, counts as a change and gets rendered.
    /// </summary>
    private int lastOverallPercentage;
    private int finalCode;
    /// <summary>
    /// Stays zero until Apply is called; Finish reads helper diagnostics only when this is above
    /// zero.
    /// </summary>
    private long applyStartedMs;
    private bool uninstallOfferAllowed;
    private Uri uninstallOffer;
    private CancellationTokenSource offerLifetime;
    /// <summary>
    /// Set once from the current UI culture. Every localized string is Turkish only when the
    /// language code is "tr", and English otherwise.
    /// </summary>
    private readonly bool tr;

    public InstallerApplication(Func<PromotionClient> promotionClientFactory = null, Action<Uri> offerBrowser = null)
    {
        createPromotionClient = promotionClientFactory ?? (() => PromotionClient.CreateDefault(null, null));
        openOfferBrowser = offerBrowser ?? (link => Process.Start(new ProcessStartInfo(link.AbsoluteUri) { UseShellExecute = true }));
        diagnostics = new InstallerDiagnostics();
        // The readiness check watches the installed executable under Program Files, with a
        // 30-second timeout; the primary button launches the same path after completion.
        applicationReadiness = new ApplicationReadiness(new WindowsApplicationControl(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "SoldaZa", "SoldaZa.exe"), TimeSpan.FromSeconds(30)));
        preparationLifetime = new CancellationTokenSource();
        productVersion = "";
        lastOverallPercentage = -1;
        tr = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "tr";
    }

    private string Text(string turkish, string english)
    {
        return tr ? turkish : english;
    }

    /// <summary>
    /// The uninstall offer is allowed only for an interactive, full-UI uninstall that no related
    /// bundle started, run by a user who is neither SYSTEM nor an administrator. An uninstall
    /// driven by an upgrade has a relation other than None, so it never gets an offer.
    /// </summary>
    internal static bool CanOfferUninstall(LaunchAction action, Display display, InstallerMode mode, RelationType relation, bool system, bool elevated)
    {
        return action == LaunchAction.Uninstall && display == Display.Full && mode == InstallerMode.Interactive && relation == RelationType.None && !system && !elevated;
    }

    /// <summary>
    /// The static conditions are checked first with false, false, so the user context is read only
    /// when everything else allows an offer. Any exception while reading it counts as "no offer".
    /// </summary>
    internal static bool CanOfferUninstall(LaunchAction action, Display display, InstallerMode mode, RelationType relation, Func<(bool System, bool Elevated)> userContext)
    {
        if (!CanOfferUninstall(action, display, mode, relation, false, false))
        {
            return false;
        }
        try
        {
            var context = userContext();
            return !context.System && !context.Elevated;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Disposes the current identity once both flags have been read.
    /// </summary>
    private static (bool System, bool Elevated) OfferUserContext()
    {
        using var identity = WindowsIdentity.GetCurrent();
        return (identity.IsSystem, new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator));
    }

    /// <summary>
    /// Update mode overrides the action, so Install under update mode gives Update. Otherwise
    /// Modify and Repair both show as Repair, Uninstall as Uninstall, and anything else as Install.
    /// </summary>
    internal static InstallerProgress CreateProgress(LaunchAction action, InstallerMode mode, bool turkish)
    {
        InstallerOperation operation;
        if (mode == InstallerMode.Update)
        {
            operation = InstallerOperation.Update;
        }
        else
        {
            operation = action switch
            {
                LaunchAction.Uninstall => InstallerOperation.Uninstall,
                LaunchAction.Modify or LaunchAction.Repair => InstallerOperation.Repair,
                _ => InstallerOperation.Install,
            };
        }
        return new InstallerProgress(operation, turkish);
    }

    protected override void OnCreate(CreateEventArgs args)
    {
        base.OnCreate(args);
        // Run later reads Action, Display, CommandLine and Relation from this command.
        command = args.Command;
    }

    protected override void Run()
    {
        engine.Log(LogLevel.Verbose, $"SoldaZa BA UI apartment: {Thread.CurrentThread.GetApartmentState()}");
        // Per-monitor DPI awareness (PerMonitorV2) comes from app.config and app.manifest.
        Application.EnableVisualStyles();
        // Built for interactive mode at first; the Shown handler replaces it when the command line
        // selects update mode.
        progress = CreateProgress(command.Action, InstallerMode.Interactive, tr);
        productVersion = engine.GetVariableString("ProductVersion");
        window = new InstallerWindow(tr, productVersion, false);
        Render();
        // Once the run has completed, the primary button may launch the application and then
        // closes the window; if the launch fails, the window stays open and shows the error.
        // Before completion it starts the readiness check and planning, and asks for the
        // application to be closed only when progress allows it.
        window.PrimaryRequested += async () =>
        {
            try
            {
                if (completed)
                {
                    if (window.LaunchSelected)
                    {
                        try
                        {
                            Process.Start(new ProcessStartInfo(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "SoldaZa", "SoldaZa.exe")) { UseShellExecute = false });
                        }
                        catch (Exception exception)
                        {
                            window.ShowLaunchFailure(exception.Message);
                            return;
                        }
                    }
                    window.Close();
                    return;
                }
                await BeginPlan(progress.CanCloseApplication);
            }
            catch (Exception exception)
            {
                await Finish(Failure, exception.Message);
            }
        };
        window.CancellationRequested += () => window.Close();
        window.ApplicationRecheckRequested += async () => await BeginPlan(false);
        ConnectOfferEvents();
        // During Apply, closing is refused. Instead, cancel is set so that the next engine
        // callbacks return Cancel, and the window stays open until Finish. Otherwise preparation
        // is cancelled, and a run that has not completed quits the engine with code 1602.
        window.FormClosing += (_, e) =>
        {
            if (applying && !completed)
            {
                cancel = true;
                progress.RequestCancellation();
                Render();
                e.Cancel = true;
                return;
            }
            preparationLifetime.Cancel();
            if (!completed)
            {
                engine.Quit(1602);
            }
        };
        window.Shown += async (_, _) =>
        {
            try
            {
                // The engine's display level is mapped onto the installer's own enum; any value
                // not listed counts as Full.
                var display = command.Display switch
                {
                    Display.None => InstallerDisplay.Quiet,
                    Display.Embedded => InstallerDisplay.Embedded,
                    Display.Passive => InstallerDisplay.Passive,
                    _ => InstallerDisplay.Full,
                };
                var presentation = Policy.Presentation(command.CommandLine, display);
                automatic = presentation.Automatic;
                if (presentation.Hidden)
                {
                    window.Hide();
                }
                var mode = Policy.Parse(command.CommandLine);
                // Computed before the action is validated; it only matters once detection
                // finishes.
                uninstallOfferAllowed = CanOfferUninstall(command.Action, command.Display, mode, command.Relation, OfferUserContext);
                if (command.Action is not (LaunchAction.Uninstall or LaunchAction.Install or LaunchAction.Modify or LaunchAction.Repair))
                {
                    throw new ArgumentException("Unsupported installer action");
                }
                // Needs an x64 OS at build 22000 or later, and the error message is localized.
                if (RuntimeInformation.OSArchitecture != Architecture.X64 || !OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000, 0))
                {
                    throw new InvalidOperationException(Text("Windows 11 x64 gerekli.", "Windows 11 x64 is required."));
                }
                if (mode == InstallerMode.Update)
                {
                    // Update mode accepts only Install or Modify.
                    if (command.Action is LaunchAction.Uninstall or LaunchAction.Repair)
                    {
                        throw new ArgumentException("Update action mismatch");
                    }
                    progress = CreateProgress(command.Action, mode, tr);
                    // Opened off the UI thread. Finish completes the session, and Run disposes it
                    // after the message loop ends.
                    update = await Task.Run(() => UpdateSession.Open(engine.GetVariableString("ProductVersion")));
                    if (presentation.ShowDialogs && display != InstallerDisplay.Embedded)
                    {
                        try
                        {
                            // If the progress dialogs fail to start, this is only logged, and the
                            // update goes ahead without them.
                            dialogs = await ProgressDialogs.StartAsync(update, LogProgressFailure, preparationLifetime.Token);
                        }
                        catch (Exception exception)
                        {
                            LogProgressFailure($"UPDATE_PROGRESS_UNAVAILABLE: hr=0x{exception.HResult:X8}");
                        }
                        Render();
                    }
                }
                // Uninstall skips prerequisite detection and reports both prerequisites as
                // present. The results are stored as numeric 1 or 0 variables before Detect is
                // called.
                var (vcPresent, pawnPresent) = command.Action == LaunchAction.Uninstall
                    ? (true, true)
                    : await Task.Run(() => Prerequisites.Detect());
                engine.SetVariableNumeric("VcPresent", vcPresent ? 1 : 0);
                engine.SetVariableNumeric("PawnPresent", pawnPresent ? 1 : 0);
                engine.Detect();
            }
            catch (Exception exception)
            {
                await Finish(Failure, exception.Message);
            }
        };
        // Blocks until the window closes. Cleanup follows, and the engine quits with finalCode
        // only if Finish ran; incomplete runs have already quit with 1602 in FormClosing.
        Application.Run(window);
        preparationLifetime.Cancel();
        offerLifetime?.Cancel();
        offerLifetime?.Dispose();
        preparationLifetime.Dispose();
        update?.Dispose();
        dialogs?.Dispose();
        if (completed)
        {
            engine.Quit(finalCode);
        }
    }

    /// <summary>
    /// Serves both phases. On the first call planReady is false, so it plans. OnPlanComplete sets
    /// planReady and calls it again, which runs the readiness check a second time, without closing
    /// the application, and then applies. Calls that arrive while any phase is busy, after
    /// completion, or after the window has closed return at once.
    /// </summary>
    private async Task BeginPlan(bool closeApplication = false)
    {
        if (applying || planning || checkingApplication || completed || preparationLifetime.IsCancellationRequested)
        {
            return;
        }
        // Removes the offer so it cannot be opened during the install.
        StopUninstallOffer();
        checkingApplication = true;
        bool ready = false;
        try
        {
            progress.CheckingApplication(closeApplication);
            Render();
            var check = await applicationReadiness.CheckAsync(closeApplication, preparationLifetime.Token);
            // While the check was awaited, the window may have closed or Finish may have run, so
            // nothing further happens.
            if (preparationLifetime.IsCancellationRequested || window.IsDisposed || completed)
            {
                return;
            }
            ready = check.State == ApplicationCheckState.Clear;
            if (!ready)
            {
                progress.ApplicationBlocked(check);
                Render();
                // An automatic run cannot ask the user, so a blocked application ends the run with
                // InstallFailure and the blocking description.
                if (automatic)
                {
                    await Finish(InstallFailure, progress.Description);
                }
            }
        }
        catch (OperationCanceledException) when (preparationLifetime.IsCancellationRequested)
        {
            return;
        }
        catch (Exception exception)
        {
            await Finish(Failure, exception.Message);
            return;
        }
        finally
        {
            // Cleared on every exit path so that a later click or recheck can try again.
            checkingApplication = false;
        }
        if (!ready || completed || preparationLifetime.IsCancellationRequested)
        {
            return;
        }
        progress.Begin();
        Render();
        try
        {
            if (planReady)
            {
                applying = true;
                applyStartedMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                // applying is set before Apply so that FormClosing turns a close into a cancel
                // request. The window handle is passed as the owner.
                engine.Apply(window.Handle);
            }
            else
            {
                planning = true;
                // Modify is planned as Repair, always per machine.
                engine.Plan(command.Action == LaunchAction.Modify ? LaunchAction.Repair : command.Action, BundleScope.PerMachine);
            }
        }
        catch (Exception exception)
        {
            await Finish(Failure, exception.Message);
        }
    }

    private void ConnectOfferEvents()
    {
        window.OfferRequested += () =>
        {
            // Ignored when there is no link or while any install phase is running or has ended.
            if (uninstallOffer is null || applying || planning || completed)
            {
                return;
            }
            try
            {
                openOfferBrowser(uninstallOffer);
            }
            catch (Exception)
            {
                // If the browser fails to open, the offer stays visible, with the second flag set
                // to true.
                window.SetUninstallOffer(true, true);
            }
        };
        window.FormClosed += (_, _) => StopUninstallOffer();
    }

    /// <summary>
    /// Cancels any pending offer request and forgets the link. The window is touched only if not
    /// disposed, because this also runs from FormClosed.
    /// </summary>
    private void StopUninstallOffer()
    {
        offerLifetime?.Cancel();
        uninstallOffer = null;
        if (!window.IsDisposed)
        {
            window.SetUninstallOffer(false, false);
        }
    }

    /// <summary>
    /// Wraps a synchronous action in a task so it gets the same marshalling and error handling.
    /// </summary>
    private void Ui(Action operation)
    {
        Ui(() =>
        {
            operation();
            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// Errors from logging are swallowed so that a failure in progress reporting never breaks the
    /// install.
    /// </summary>
    private void LogProgressFailure(string message)
    {
        try
        {
            engine.Log(LogLevel.Error, message);
        }
        catch
        {
        }
    }

    /// <summary>
    /// The window is always rendered. Publishing to the update dialogs is guarded because those
    /// dialogs are secondary.
    /// </summary>
    private void Render(string diagnosticText = null)
    {
        window.Render(progress, diagnosticText);
        try
        {
            dialogs?.Publish(productVersion, progress);
        }
        catch (Exception exception)
        {
            LogProgressFailure($"UPDATE_PROGRESS_PUBLISH_FAILED: hr=0x{exception.HResult:X8}");
        }
    }

    /// <summary>
    /// Posts the work to the window's thread only when the handle exists and the window is not
    /// disposed; otherwise the work is dropped. Exceptions end the run through Finish with Failure.
    /// </summary>
    private void Ui(Func<Task> operation)
    {
        if (window.IsHandleCreated && !window.IsDisposed)
        {
            window.BeginInvoke(new Action(async () =>
            {
                try
                {
                    await operation();
                }
                catch (Exception exception)
                {
                    await Finish(Failure, exception.Message);
                }
            }));
        }
    }

    protected override void OnDetectComplete(DetectCompleteEventArgs args)
    {
        base.OnDetectComplete(args);
        Ui(async () =>
        {
            // A negative status is a failure HRESULT and is passed straight through as the exit
            // code.
            if (args.Status < 0)
            {
                await Finish(args.Status, "Detection failed");
                return;
            }
            progress.Ready();
            Render();
            if (automatic)
            {
                await BeginPlan(false);
            }
            else if (uninstallOfferAllowed)
            {
                // The offer is loaded only in non-automatic runs that CanOfferUninstall allowed.
                await LoadUninstallOffer();
            }
        });
    }

    private async Task LoadUninstallOffer()
    {
        // Linked so that closing the window also cancels the request.
        offerLifetime = CancellationTokenSource.CreateLinkedTokenSource(preparationLifetime.Token);
        try
        {
            using var client = createPromotionClient();
            var link = await client.IssueAsync("uninstall", tr ? "tr" : "en", null, offerLifetime.Token);
            // The link is discarded if the state changed while the request was outstanding, for
            // example after the user pressed the primary button, so no offer appears in the middle
            // of an install.
            if (offerLifetime.IsCancellationRequested || window.IsDisposed || applying || planning || completed || !progress.CanBegin)
            {
                return;
            }
            uninstallOffer = link;
            window.SetUninstallOffer(true, false);
        }
        catch (Exception)
        {
            // Any failure hides the offer, unless an install phase has already taken over the
            // window.
            if (!window.IsDisposed && !applying && !planning && !completed)
            {
                window.SetUninstallOffer(false, false);
            }
        }
    }

    protected override void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args)
    {
        base.OnDetectRelatedBundle(args);
        // Only Upgrade relations change the presentation.
        if (args.RelationType == RelationType.Upgrade)
        {
            Ui(() =>
            {
                progress.SetUpgrade();
                Render();
            });
        }
    }

    protected override void OnPlanPackageBegin(PlanPackageBeginEventArgs args)
    {
        base.OnPlanPackageBegin(args);
        // Prerequisite packages are never removed on uninstall and are not reinstalled when
        // already present. For example, installing with PawnIO absent requests Present, while
        // uninstalling requests None even if PawnIO is installed.
        if (args.PackageId is "VisualCppX64" or "PawnIO")
        {
            args.State = command.Action == LaunchAction.Uninstall || args.CurrentState == PackageState.Present ? RequestState.None : RequestState.Present;
        }
    }

    protected override void OnPlanComplete(PlanCompleteEventArgs args)
    {
        base.OnPlanComplete(args);
        Ui(async () =>
        {
            // Cleared first so that the BeginPlan guard lets the apply phase through.
            planning = false;
            if (args.Status < 0)
            {
                await Finish(args.Status, "Planning failed");
                return;
            }
            planReady = true;
            await BeginPlan(false);
        });
    }

    protected override void OnProgress(ProgressEventArgs args)
    {
        base.OnProgress(args);
        // No cancel is sent during rollback, so that rollback can finish.
        args.Cancel = cancel && !rollingBack;
        int percentage = args.OverallPercentage;
        // Exchange returns the previous value, so UI work is posted only on a change. For example,
        // reports of 40, 40, 41 post 40 and 41.
        if (Interlocked.Exchange(ref lastOverallPercentage, percentage) != percentage)
        {
            Ui(() =>
            {
                progress.ReportProgress(percentage);
                Render();
            });
        }
    }

    protected override void OnCachePackageBegin(CachePackageBeginEventArgs args)
    {
        base.OnCachePackageBegin(args);
        // Cache callbacks pass the user's cancel request on directly, without checking
        // rollingBack.
        args.Cancel = cancel;
        Ui(() =>
        {
            progress.PreparePackage(args.PackageId);
            Render();
        });
    }

    protected override void OnCacheVerifyBegin(CacheVerifyBeginEventArgs args)
    {
        base.OnCacheVerifyBegin(args);
        args.Cancel = cancel;
        Ui(() =>
        {
            progress.VerifyPackage();
            Render();
        });
    }

    protected override void OnCacheAcquireProgress(CacheAcquireProgressEventArgs args)
    {
        base.OnCacheAcquireProgress(args);
        args.Cancel = cancel;
    }

    protected override void OnCacheComplete(CacheCompleteEventArgs args)
    {
        base.OnCacheComplete(args);
        Ui(() =>
        {
            progress.CompletePreparation(args.Status);
            Render();
        });
    }

    protected override void OnExecutePackageBegin(ExecutePackageBeginEventArgs args)
    {
        base.OnExecutePackageBegin(args);
        // ShouldExecute false marks a rollback package, so rollingBack is updated before the
        // cancel decision.
        rollingBack = !args.ShouldExecute;
        args.Cancel = cancel && !rollingBack;
        Ui(() =>
        {
            progress.BeginPackage(args.PackageId, !args.ShouldExecute);
            Render();
        });
    }

    protected override void OnExecuteProgress(ExecuteProgressEventArgs args)
    {
        base.OnExecuteProgress(args);
        args.Cancel = cancel && !rollingBack;
    }

    protected override void OnExecuteFilesInUse(ExecuteFilesInUseEventArgs args)
    {
        base.OnExecuteFilesInUse(args);
        // For the application package's MSI files-in-use prompts, the run continues with Ignore
        // unless the user cancelled outside rollback.
        if (args.PackageId == "SoldaZa" && args.Source is FilesInUseType.Msi or FilesInUseType.MsiRm)
        {
            args.Result = cancel && !rollingBack ? Result.Cancel : Result.Ignore;
        }
    }

    protected override void OnExecuteMsiMessage(ExecuteMsiMessageEventArgs args)
    {
        base.OnExecuteMsiMessage(args);
        if (args.MessageType == InstallMessage.ActionStart && args.Data.Count > 0)
        {
            // In an ActionStart message, the first data field is the action name; the "Rollback"
            // action stops later callbacks from sending cancel.
            string actionName = args.Data[0];
            if (actionName == "Rollback")
            {
                rollingBack = true;
            }
            Ui(() =>
            {
                progress.ApplyMsiAction(actionName);
                Render();
            });
        }
    }

    protected override void OnError(ErrorEventArgs args)
    {
        base.OnError(args);
        string log = null;
        // The three known packages each read their own log variable, for example
        // WixBundleLog_PawnIO. If that read is empty or fails, the bundle log is used.
        string variable = args.PackageId is "VisualCppX64" or "PawnIO" or "SoldaZa" ? "WixBundleLog_" + args.PackageId : "WixBundleLog";
        try
        {
            log = engine.GetVariableString(variable);
        }
        catch
        {
        }
        if (string.IsNullOrEmpty(log))
        {
            try
            {
                log = engine.GetVariableString("WixBundleLog");
            }
            catch
            {
            }
        }
        // Captured errors are described by Finish when the run fails.
        diagnostics.Capture(args.PackageId, args.ErrorCode, args.ErrorMessage, log);
    }

    protected override void OnApplyComplete(ApplyCompleteEventArgs args)
    {
        base.OnApplyComplete(args);
        // None leaves any restart to the exit code, which Policy.ExitCode derives from the status
        // and from whether a restart is needed.
        args.Action = BOOTSTRAPPER_APPLYCOMPLETE_ACTION.None;
        int code = Policy.ExitCode(args.Status, args.Restart != ApplyRestart.None);
        Ui(async () => await Finish(code, null));
    }

    protected override void OnApplyDowngrade(ApplyDowngradeEventArgs args)
    {
        base.OnApplyDowngrade(args);
        // Every downgrade is failed with ProductVersionConflict.
        args.Status = ProductVersionConflict;
    }

    private async Task Finish(int code, string detail)
    {
        // Only the first call takes effect, whether it comes from a failure, a blocked check or
        // ApplyComplete.
        if (completed)
        {
            return;
        }
        // Helper diagnostics are read only for failures after Apply started, filtered by the start
        // time and by the update job id. Errors while reading them are ignored.
        if (!Policy.Succeeded(code) && applyStartedMs > 0)
        {
            try
            {
                string version = engine.GetVariableString("ProductVersion");
                var helperDiagnostics = await Task.Run(() => HelperDiagnostic.ReadCurrent(version, applyStartedMs, update?.JobId));
                foreach (var (diagnostic, rolledBack) in helperDiagnostics)
                {
                    diagnostics.CaptureHelper(diagnostic.Code, rolledBack);
                    engine.Log(LogLevel.Error, $"SoldaZa helper {(rolledBack ? "rollback" : "failure")}: {diagnostic.Code}; version={diagnostic.Version}; utcMs={diagnostic.AtUnixMs}; {HelperDiagnostic.Guidance(diagnostic.Code, tr)}");
                }
            }
            catch
            {
            }
        }
        try
        {
            // If completing the update fails, the result becomes Failure with the persistence
            // detail, even when the install itself succeeded.
            if (update != null)
            {
                int updateCode = code;
                await Task.Run(() => update.Complete(updateCode));
            }
        }
        catch (Exception exception)
        {
            code = Failure;
            detail = UpdateSession.PersistenceFailure(exception);
            try
            {
                engine.Log(LogLevel.Error, detail);
            }
            catch
            {
            }
        }
        finalCode = code;
        // Set before rendering so that the primary button now launches or closes, and applying is
        // cleared so that closing no longer cancels.
        completed = true;
        applying = false;
        progress.Complete(code);
        Render(Policy.Succeeded(code) ? null : diagnostics.Describe(tr, code, detail));
        // Launch is offered only for exit code exactly 0, in a non-automatic run that is not an
        // uninstall, by a user who is neither SYSTEM nor an administrator.
        window.AllowLaunch(!automatic && code == 0 && command.Action != LaunchAction.Uninstall && !WindowsIdentity.GetCurrent().IsSystem && !new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator));
        try
        {
            if (dialogs != null)
            {
                await dialogs.CompleteAsync();
            }
        }
        catch (Exception exception)
        {
            try
            {
                engine.Log(LogLevel.Error, $"UPDATE_PROGRESS_CLOSE_FAILED: hr=0x{exception.HResult:X8}");
            }
            catch
            {
            }
        }
        finally
        {
            // An automatic run closes the window after the dialogs finish. That ends
            // Application.Run, and Run then quits the engine with finalCode.
            if (automatic)
            {
                window.Close();
            }
        }
    }
}
