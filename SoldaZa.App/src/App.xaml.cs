/*
 * Runs the WPF application's lifetime. Startup first hooks crash logging onto three
 * unhandled-exception sources and applies the UI language. It then opens a dev/demo window, or
 * passes the single-instance, benchmark-argument, priority and lease steps before showing the main
 * window. A second launch only notifies the running instance and exits, while the first keeps the
 * coordinator and listens for later launches. Exit closes the widget, then disposes the
 * coordinator, with nested finally blocks so base shutdown still runs if either step throws.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Boost;
using SoldaZa.Presentation.Localization;
using SoldaZa.Presentation.Licensing;
using SoldaZa.Presentation.Tweaks;
using SoldaZa.Presentation.Widget;
using SoldaZa.App.AssistantDemo;
using SoldaZa.App.BoostWorkshop;
using SoldaZa.App.Commands;
using SoldaZa.App.Startup;
using SoldaZa.App.Widget;

namespace SoldaZa.App
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Null until OnStartup acquires ownership; it stays null for dev/demo windows and for
        /// second launches, hence the null-conditional dispose in OnExit.
        /// </summary>
        private SingleInstanceCoordinator? _singleInstance;
        /// <summary>
        /// Touched only through Volatile, because the AppDomain and unobserved-task handlers can
        /// run off the UI thread.
        /// </summary>
        private DesktopFeedbackReporter? _feedbackReporter;
        // Resolved from the --lease argument/file in OnStartup, before any
        // window exists. Empty when the app launched without one.
        internal string StartupLeaseHex { get; private set; } = string.Empty;

        /// <summary>Tray-persistent desktop widget. Stays alive between
        /// windows and lives only as long as the process.</summary>
        public DesktopWidgetController? DesktopWidget { get; private set; }

        /// <summary>Creates the tray-persistent <see cref="DesktopWidgetController"/>
        /// alongside the running app — once, at app level, never per window.
        /// It stays alive between windows and lives only as long as the
        /// process.</summary>
        public DesktopWidgetController InitializeDesktopWidget(
            WidgetSettingsViewModel settings, WidgetViewModel widget)
            => DesktopWidget ??= new DesktopWidgetController(settings, widget);

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                DesktopWidget?.CloseForExit();
            }
            finally
            {
                try
                {
                    _singleInstance?.Dispose();
                }
                finally
                {
                    base.OnExit(e);
                }
            }
        }

        /// <summary>
        /// Until SetFeedbackReporter is called this does nothing, so unhandled exceptions only
        /// reach CrashLog.
        /// </summary>
        private void ReportUnhandledFeedback()
            => Volatile.Read(ref _feedbackReporter)?.PersistFatal();

        internal void SetFeedbackReporter(DesktopFeedbackReporter reporter)
            => Volatile.Write(ref _feedbackReporter, reporter);

        internal BoostBenchmarkCase? StartupBenchmarkCase { get; private set; }

        /// <summary>
        /// async void, so any exception escaping this method is posted to the dispatcher rather
        /// than returned to a caller.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Attached before all other startup work so later failures are logged. ExceptionObject
            // that is not an Exception is passed to CrashLog as null.
            DispatcherUnhandledException += (_, args) => { ReportUnhandledFeedback(); CrashLog.Write("dispatcher", args.Exception); };
            AppDomain.CurrentDomain.UnhandledException += (_, args) => { ReportUnhandledFeedback(); CrashLog.Write("appdomain", args.ExceptionObject as Exception); };
            TaskScheduler.UnobservedTaskException += (_, args) => { ReportUnhandledFeedback(); CrashLog.Write("task", args.Exception); };
            DiagnosticTrail.UseFile(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "SoldaZa", "account.log"));
            // Honour the user's language before any window/tooltip is built.
            string lang = UiSettingsStore.Default.Load().Language
                          ?? System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // Saved language wins; otherwise the two-letter code of the current UI culture is
            // used, e.g. "de" for de-AT.
            Loc.Instance.SetLanguage(lang);

            // Dev/demo windows return before the single-instance gate, so several can run at once,
            // and each shuts the app down explicitly when closed.
            if (BoostWorkshopWindow.IsRequested(e.Args, DevMode.IsDevBuild))
            {
                var workshop = new BoostWorkshopWindow();
                MainWindow = workshop;
                workshop.Closed += (_, _) => Shutdown();
                workshop.Show();
                return;
            }

            if (AssistantDemoWindow.IsRequested(e.Args, DevMode.IsDevBuild))
            {
                var demo = new AssistantDemoWindow(e.Args);
                MainWindow = demo;
                demo.Closed += (_, _) => Shutdown();
                demo.Show();
                return;
            }

            // Gate 1: single instance. This deliberately trails the dev/demo
            // action checks above.
            try
            {
                string pipeName = SingleInstanceCoordinator.GetPipeName();
                _singleInstance = SingleInstanceCoordinator.TryAcquire(pipeName);
                // Null means another process holds ownership.
                if (_singleInstance is null)
                {
                    bool activated = await SingleInstanceCoordinator.NotifyExistingAsync(
                        pipeName, showWindow: !AppLaunchOptions.StartsInTray(e.Args));
                    if (!activated)
                        ShowSingleInstanceError();
                    // Exit code 0 when the running instance was reached, 1 when it was not.
                    Shutdown(activated ? 0 : 1);
                    return;
                }
            }
            // Environmental failures abort startup with a notice; programming
            // errors and constructor validation failures propagate.
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                or SecurityException or InvalidOperationException
                or System.ComponentModel.Win32Exception)
            {
                // Same exit code 1 as a failed hand-off.
                CrashLog.Write("single-instance-startup", ex);
                ShowSingleInstanceError();
                Shutdown(1);
                return;
            }

            try
            {
                // An invalid benchmark argument exits with code 2, distinct from the
                // single-instance failures.
                StartupBenchmarkCase = BoostBenchmarkPolicy.Parse(e.Args);
            }
            catch (ArgumentException ex)
            {
                MessageBox.Show(
                    ex.Message,
                    "SoldaZa benchmark",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                Shutdown(2);
                return;
            }

            // Priority is lowered only for --startup; the lambda disposes its Process handle after
            // setting it.
            AppLaunchOptions launch = AppLaunchOptions.Prepare(
                e.Args,
                static priority =>
                {
                    using Process current = Process.GetCurrentProcess();
                    current.PriorityClass = priority;
                });
            // A lease error only warns; startup continues with whatever LeaseHex the resolver
            // returned.
            var lease = StartupLeaseArgs.Resolve(e.Args, File.ReadAllBytes);
            // No lease text or file content is logged.
            StartupLeaseHex = lease.LeaseHex;
            if (lease.Error != StartupLeaseError.None)
            {
                // Any error other than MissingValue uses the unreadable-file message.
                var key = lease.Error == StartupLeaseError.MissingValue
                    ? "Startup.LeaseMissingValueFormat"
                    : "Startup.LeaseFileUnreadableFormat";
                MessageBox.Show(
                    Loc.Instance.Format(key, lease.ErrorDetail),
                    "SoldaZa",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            // Reached only by the single-instance owner with valid benchmark arguments.
            var window = new MainWindow();
            MainWindow = window;
            // A denied priority change is shown inside the window instead of stopping startup.
            if (launch.PriorityFailed)
            {
                window.ViewModel.StartupLaunchError =
                    Loc.Instance["Startup.PriorityFailed"];
            }
            window.Start(launch.StartInTray);
            // Non-null here because the null path returned above. Activation requests are
            // marshalled onto the dispatcher with the listener's token.
            _singleInstance.Listen(
                token => Dispatcher.InvokeAsync(
                    window.ActivateFromLaunch,
                    DispatcherPriority.Normal,
                    token).Task,
                error =>
                {
                    CrashLog.Write("single-instance-listener", error);
                    // Skips posting the notice once the dispatcher is shutting down.
                    if (!Dispatcher.HasShutdownStarted)
                        Dispatcher.BeginInvoke(ShowSingleInstanceError);
                });
        }

        private static void ShowSingleInstanceError()
            => MessageBox.Show(
                Loc.Instance["Startup.SingleInstanceFailed"],
                "SoldaZa",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
    }
}
