// Stand-in for the WiX Burn engine's bootstrapper application (BA) API. The Burn engine is the
// host program that loads the setup bundle's BA; no registry here serves it, so this project holds
// only the types and members that SoldaZa.Setup uses. ManagedBootstrapperApplication.Run plays
// the engine's part plainly: it creates the BA, runs it, and answers Detect, Plan and Apply with
// the engine's callbacks in order on its own thread. It installs nothing.

namespace WixToolset.BootstrapperApplicationApi;

/// <summary>
/// Imitates the Burn engine's managed bootstrapper application API: callback argument types, a base
/// class with overridable On* methods, and an engine that answers Detect, Plan and Apply by calling
/// those methods in sequence on a worker thread.
/// </summary>
public enum LaunchAction { Uninstall, Install, Modify, Repair }
public enum Display { None, Embedded, Passive, Full }
public enum RelationType { None, Upgrade }
public enum LogLevel { Error, Verbose }
public enum BundleScope { PerMachine }
public enum PackageState { Absent, Present }
public enum RequestState { None, Absent, Present }
public enum FilesInUseType { Msi, MsiRm }
public enum Result { Ignore, Cancel }
public enum InstallMessage { ActionStart }
public enum ApplyRestart { None }
public enum BOOTSTRAPPER_APPLYCOMPLETE_ACTION { None }

public interface IBootstrapperCommand
{
    LaunchAction Action { get; }
    Display Display { get; }
    string CommandLine { get; }
    RelationType Relation { get; }
}

public interface IEngine
{
    void Log(LogLevel level, string message);
    string GetVariableString(string name);
    void SetVariableNumeric(string name, long value);
    void Detect();
    void Plan(LaunchAction action, BundleScope scope);
    void Apply(IntPtr window);
    void Quit(int exitCode);
}

public abstract class CancellableBaseEventArgs : EventArgs
{
    public bool Cancel { get; set; }
}

public sealed class CreateEventArgs(IEngine engine, IBootstrapperCommand command) : EventArgs
{
    public IEngine Engine { get; } = engine;
    public IBootstrapperCommand Command { get; } = command;
}

public sealed class DetectRelatedBundleEventArgs(RelationType relationType) : CancellableBaseEventArgs
{
    public RelationType RelationType { get; } = relationType;
}

public sealed class DetectCompleteEventArgs(int status) : EventArgs
{
    public int Status { get; } = status;
}

public sealed class PlanPackageBeginEventArgs(string packageId, PackageState currentState, RequestState state) : CancellableBaseEventArgs
{
    public string PackageId { get; } = packageId;
    public PackageState CurrentState { get; } = currentState;
    public RequestState State { get; set; } = state;
}

public sealed class PlanCompleteEventArgs(int status) : EventArgs
{
    public int Status { get; } = status;
}

public sealed class CachePackageBeginEventArgs(string packageId) : CancellableBaseEventArgs
{
    public string PackageId { get; } = packageId;
}

public sealed class CacheAcquireProgressEventArgs : CancellableBaseEventArgs;

public sealed class CacheVerifyBeginEventArgs : CancellableBaseEventArgs;

public sealed class CacheCompleteEventArgs(int status) : EventArgs
{
    public int Status { get; } = status;
}

public sealed class ExecutePackageBeginEventArgs(string packageId, bool shouldExecute) : CancellableBaseEventArgs
{
    public string PackageId { get; } = packageId;
    public bool ShouldExecute { get; } = shouldExecute;
}

public sealed class ExecuteProgressEventArgs : CancellableBaseEventArgs;

public sealed class ProgressEventArgs(int overallPercentage) : CancellableBaseEventArgs
{
    public int OverallPercentage { get; } = overallPercentage;
}

public sealed class ExecuteMsiMessageEventArgs(InstallMessage messageType, IReadOnlyList<string> data) : EventArgs
{
    public InstallMessage MessageType { get; } = messageType;
    public IReadOnlyList<string> Data { get; } = data;
}

public sealed class ExecuteFilesInUseEventArgs(string packageId, FilesInUseType source) : EventArgs
{
    public string PackageId { get; } = packageId;
    public FilesInUseType Source { get; } = source;
    public Result Result { get; set; }
}

public sealed class ErrorEventArgs(string packageId, int errorCode, string errorMessage) : EventArgs
{
    public string PackageId { get; } = packageId;
    public int ErrorCode { get; } = errorCode;
    public string ErrorMessage { get; } = errorMessage;
}

public sealed class ApplyDowngradeEventArgs(int status) : EventArgs
{
    public int Status { get; set; } = status;
}

public sealed class ApplyCompleteEventArgs(int status, ApplyRestart restart) : EventArgs
{
    public int Status { get; } = status;
    public ApplyRestart Restart { get; } = restart;
    public BOOTSTRAPPER_APPLYCOMPLETE_ACTION Action { get; set; }
}

/// <summary>
/// Base of a managed BA. The engine calls the On* methods; a BA overrides the ones it needs and
/// calls base first.
/// </summary>
public abstract class BootstrapperApplication
{
    protected IEngine engine;

    protected internal abstract void Run();

    protected internal virtual void OnCreate(CreateEventArgs args) => engine = args.Engine;
    protected internal virtual void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args) { }
    protected internal virtual void OnDetectComplete(DetectCompleteEventArgs args) { }
    protected internal virtual void OnPlanPackageBegin(PlanPackageBeginEventArgs args) { }
    protected internal virtual void OnPlanComplete(PlanCompleteEventArgs args) { }
    protected internal virtual void OnCachePackageBegin(CachePackageBeginEventArgs args) { }
    protected internal virtual void OnCacheAcquireProgress(CacheAcquireProgressEventArgs args) { }
    protected internal virtual void OnCacheVerifyBegin(CacheVerifyBeginEventArgs args) { }
    protected internal virtual void OnCacheComplete(CacheCompleteEventArgs args) { }
    protected internal virtual void OnExecutePackageBegin(ExecutePackageBeginEventArgs args) { }
    protected internal virtual void OnExecuteProgress(ExecuteProgressEventArgs args) { }
    protected internal virtual void OnProgress(ProgressEventArgs args) { }
    protected internal virtual void OnExecuteMsiMessage(ExecuteMsiMessageEventArgs args) { }
    protected internal virtual void OnExecuteFilesInUse(ExecuteFilesInUseEventArgs args) { }
    protected internal virtual void OnError(ErrorEventArgs args) { }
    protected internal virtual void OnApplyDowngrade(ApplyDowngradeEventArgs args) { }
    protected internal virtual void OnApplyComplete(ApplyCompleteEventArgs args) { }
}

public static class ManagedBootstrapperApplication
{
    /// <summary>
    /// Creates the BA with the command taken from this process's arguments, runs it, and returns
    /// when its Run returns. The exit code the BA passes to Quit is logged.
    /// </summary>
    public static void Run(BootstrapperApplication application)
    {
        var command = StandInCommand.Parse(Environment.GetCommandLineArgs().Skip(1));
        using var engine = new StandInEngine(application, command);
        application.OnCreate(new CreateEventArgs(engine, command));
        application.Run();
    }
}

internal sealed record StandInCommand(LaunchAction Action, Display Display, string CommandLine, RelationType Relation) : IBootstrapperCommand
{
    /// <summary>
    /// Burn's own switches pick the action and display; every other argument is passed on as the
    /// BA's command line.
    /// </summary>
    public static StandInCommand Parse(IEnumerable<string> arguments)
    {
        var action = LaunchAction.Install;
        var display = Display.Full;
        var rest = new List<string>();
        foreach (var argument in arguments)
            switch (argument.ToLowerInvariant())
            {
                case "/install" or "-install": action = LaunchAction.Install; break;
                case "/uninstall" or "-uninstall": action = LaunchAction.Uninstall; break;
                case "/repair" or "-repair": action = LaunchAction.Repair; break;
                case "/modify" or "-modify": action = LaunchAction.Modify; break;
                case "/quiet" or "-quiet" or "/q" or "-q" or "/silent" or "-silent": display = Display.None; break;
                case "/passive" or "-passive": display = Display.Passive; break;
                default: rest.Add(argument); break;
            }
        // Relation is always None here, whereas Burn sets it when a related bundle, such as an
        // upgrade, launches this one.
        return new StandInCommand(action, display, string.Join(" ", rest), RelationType.None);
    }
}

/// <summary>
/// Plays the engine: requests run one at a time on the engine's own thread, so callbacks reach the
/// BA off its UI thread as they do under Burn.
/// </summary>
internal sealed class StandInEngine : IEngine, IDisposable
{
    // HRESULT_FROM_WIN32(ERROR_INSTALL_USEREXIT): the status Burn reports for a cancelled apply.
    private const int UserExit = unchecked((int)0x80070642);
    private static readonly string[] Packages = ["VisualCppX64", "PawnIO", "SoldaZa"];

    private readonly BootstrapperApplication application;
    private readonly StandInCommand command;
    private readonly Dictionary<string, string> variables = new(StringComparer.Ordinal);
    private readonly System.Collections.Concurrent.BlockingCollection<Action> requests = new();
    private readonly Thread thread;
    private readonly List<string> planned = [];
    private LaunchAction plannedAction;

    public StandInEngine(BootstrapperApplication application, StandInCommand command)
    {
        this.application = application;
        this.command = command;
        var version = application.GetType().Assembly.GetName().Version ?? new Version(0, 0, 0);
        variables["ProductVersion"] = $"{version.Major}.{version.Minor}.{Math.Max(version.Build, 0)}";
        variables["WixBundleLog"] = "";
        thread = new Thread(() => { foreach (var request in requests.GetConsumingEnumerable()) request(); })
        { IsBackground = true, Name = "Burn engine stand-in" };
        thread.Start();
    }

    public void Log(LogLevel level, string message) => Console.Error.WriteLine($"[{level}] {message}");

    public string GetVariableString(string name)
    {
        lock (variables)
            return variables.TryGetValue(name, out var value) ? value : throw new KeyNotFoundException(name);
    }

    public void SetVariableNumeric(string name, long value)
    {
        lock (variables) variables[name] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Raises only DetectComplete with status 0, whereas Burn also reports related bundles and each
    /// package's detected state through their own callbacks; OnDetectRelatedBundle is therefore
    /// never called by this stub.
    /// </summary>
    public void Detect() => requests.Add(() => application.OnDetectComplete(new DetectCompleteEventArgs(0)));

    public void Plan(LaunchAction action, BundleScope scope) => requests.Add(() =>
    {
        planned.Clear();
        plannedAction = action;
        foreach (var id in Packages)
        {
            var args = new PlanPackageBeginEventArgs(id, State(id),
                action == LaunchAction.Uninstall ? RequestState.Absent : RequestState.Present);
            application.OnPlanPackageBegin(args);
            if (args.State != RequestState.None) planned.Add(id);
        }
        application.OnPlanComplete(new PlanCompleteEventArgs(0));
    });

    /// <summary>
    /// The window handle is ignored, and this stub never raises the downgrade, error or
    /// files-in-use callbacks, which Burn raises when those cases occur during apply.
    /// </summary>
    public void Apply(IntPtr window) => requests.Add(() =>
    {
        var status = Cache() ? Execute() : UserExit;
        application.OnApplyComplete(new ApplyCompleteEventArgs(status, ApplyRestart.None));
    });

    /// <summary>
    /// Only logs the exit code, whereas Burn's Quit shuts the engine down with that code; here the
    /// process keeps running until the BA's Run returns.
    /// </summary>
    public void Quit(int exitCode) => Log(LogLevel.Verbose, $"Quit: {exitCode}");

    /// <summary>
    /// The prerequisite packages read the variables the BA set before Detect; SoldaZa counts as
    /// present for every action but Install.
    /// </summary>
    private PackageState State(string id)
    {
        var variable = id switch { "VisualCppX64" => "VcPresent", "PawnIO" => "PawnPresent", _ => null };
        if (variable is null) return command.Action == LaunchAction.Install ? PackageState.Absent : PackageState.Present;
        lock (variables) return variables.TryGetValue(variable, out var value) && value == "1" ? PackageState.Present : PackageState.Absent;
    }

    private bool Cache()
    {
        if (plannedAction != LaunchAction.Uninstall)
            foreach (var id in planned)
            {
                CachePackageBeginEventArgs begin = new(id);
                application.OnCachePackageBegin(begin);
                CacheAcquireProgressEventArgs acquire = new();
                if (!begin.Cancel) application.OnCacheAcquireProgress(acquire);
                CacheVerifyBeginEventArgs verify = new();
                if (!begin.Cancel && !acquire.Cancel) application.OnCacheVerifyBegin(verify);
                if (begin.Cancel || acquire.Cancel || verify.Cancel)
                {
                    application.OnCacheComplete(new CacheCompleteEventArgs(UserExit));
                    return false;
                }
            }
        application.OnCacheComplete(new CacheCompleteEventArgs(0));
        return true;
    }

    /// <summary>
    /// Runs each planned package with the MSI actions of its direction; a cancel answer rolls the
    /// packages already run back in reverse order.
    /// </summary>
    private int Execute()
    {
        string[] actions = plannedAction == LaunchAction.Uninstall
            ? ["InstallValidate", "StopServices", "RemoveShortcuts", "RemoveFiles", "InstallFinalize"]
            : ["InstallValidate", "StopServices", "InstallFiles", "CreateShortcuts", "StartServices", "RegisterProduct", "InstallFinalize"];
        var done = new List<string>();
        for (var index = 0; index < planned.Count; index++)
        {
            var id = planned[index];
            ExecutePackageBeginEventArgs begin = new(id, true);
            application.OnExecutePackageBegin(begin);
            var cancelled = begin.Cancel;
            done.Add(id);
            for (var step = 0; !cancelled && step < actions.Length; step++)
            {
                application.OnExecuteMsiMessage(new ExecuteMsiMessageEventArgs(InstallMessage.ActionStart, [actions[step]]));
                ExecuteProgressEventArgs execute = new();
                application.OnExecuteProgress(execute);
                ProgressEventArgs progress = new((index * actions.Length + step + 1) * 100 / (planned.Count * actions.Length));
                application.OnProgress(progress);
                cancelled = execute.Cancel || progress.Cancel;
            }
            if (cancelled)
            {
                for (var back = done.Count - 1; back >= 0; back--)
                    application.OnExecutePackageBegin(new ExecutePackageBeginEventArgs(done[back], false));
                return UserExit;
            }
        }
        return 0;
    }

    public void Dispose()
    {
        requests.CompleteAdding();
        thread.Join();
        requests.Dispose();
    }
}
