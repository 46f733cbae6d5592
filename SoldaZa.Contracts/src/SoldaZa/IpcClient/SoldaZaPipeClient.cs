/*
 * Sends typed commands to a local service over a named pipe and returns the matching typed
 * results. Each public call builds a request envelope with fresh random ids and fills one command
 * case. Many calls also add an entitlement or an access revision. The envelope then goes to
 * ExchangeAsync, which adds a ten-second deadline for bounded reads and hands it to
 * ExchangeCoreAsync. That method stamps online-context revisions, takes the single exchange lock,
 * writes one length-prefixed protobuf frame, reads one back, and drops the pipe on IO failure or
 * cancellation. ConnectAsync must succeed before any exchange, and again after the pipe is
 * dropped; the pipe, the idle timestamp, the stored access context and the online revision map are
 * shared by all calls on one instance.
 */
namespace SoldaZa.IpcClient;

using Google.Protobuf;
using SoldaZa.Contracts.V1;
using System.Buffers.Binary;
using System.IO;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Security.Principal;

/// <summary>
/// One instance owns at most one pipe at a time and runs connects and exchanges one after another
/// through _exchangeLock. Work that must not wait behind another exchange needs a second instance
/// from CreateIndependentConnection or CreateSibling. After DisposeAsync, waiting on the disposed
/// lock throws ObjectDisposedException, so connects and exchanges fail that way.
/// </summary>
public sealed class SoldaZaPipeClient : IAsyncDisposable
{
    /// <summary>
    /// Default pipe name, used by the public parameterless constructor. CreateIndependentConnection
    /// and CreateSibling copy whatever name this instance was built with.
    /// </summary>
    public const string PipeName = "SoldaZa.Ipc.v1";
    /// <summary>
    /// Limit on a frame body in both directions, 1,048,576 bytes; the four-byte length prefix is
    /// not counted. WriteFrameAsync and ReadFrameAsync both check against it, and
    /// NetAccelCatalogAsync keeps its chunks well under it.
    /// </summary>
    public const int MaxFrameBytes = 1024 * 1024;
    /// <summary>
    /// Written into every envelope by NewEnvelope, together with a minor version of 0.
    /// </summary>
    public const uint ProtocolMajor = 1;
    /// <summary>
    /// sizeof(uint) is 4, so every frame starts with exactly four length bytes.
    /// </summary>
    private const int LengthPrefixBytes = sizeof(uint);
    /// <summary>
    /// Length in bytes of both the request id and the nonce that NewEnvelope generates.
    /// </summary>
    private const int IdentifierBytes = 16;
    private readonly string _pipeName;
    /// <summary>
    /// Source of the idle timestamps and of the read deadline. Decode and exchange timing use
    /// Stopwatch instead, so replacing this provider does not change those figures.
    /// </summary>
    private readonly TimeProvider _time;
    /// <summary>
    /// This must be no later than the service's idle close. If it were later, a broken pipe caused
    /// by that close would be reported as a fault.
    /// </summary>
    internal static readonly TimeSpan ServiceIdleClose = TimeSpan.FromSeconds(29);
    /// <summary>
    /// Null whenever there is no usable connection. It is assigned only by ConnectAsync while
    /// holding the lock, and cleared by a failed exchange and by DisposeAsync.
    /// </summary>
    private NamedPipeClientStream? _pipe;
    /// <summary>
    /// TimeProvider timestamp of the last successful connect or fully read response.
    /// ExchangeCoreAsync compares it with ServiceIdleClose. Both writers hold the exchange lock
    /// when they update it.
    /// </summary>
    private long _lastActivity;
    /// <summary>
    /// One permit, so at most one connect or request/response pair uses the pipe at a time. Waiters
    /// queue on it in WaitAsync with their own cancellation token.
    /// </summary>
    private readonly SemaphoreSlim _exchangeLock = new(1, 1);

    /// <summary>
    /// WaitMs also decides whether the read deadline applies. With WaitMs 0 and no
    /// installer-maintenance check, IsBoundedRead returns true and the call times out after 10 s.
    /// Any nonzero WaitMs, up to the 25 000 allowed here, removes the deadline so the service's
    /// wait is not cut short.
    /// </summary>
    public async Task<AppUpdateStatus> GetAppUpdateStatusAsync(GetAppUpdateStatusRequest command, CancellationToken token)
    {
        // WaitMs above 25 000 is refused on the client.
        if (command.WaitMs > 25_000) throw new ArgumentOutOfRangeException(nameof(command));
        var request = NewEnvelope(); request.GetAppUpdateStatus = command;
        var response = await ExchangeAsync(request, token).ConfigureAwait(false);
        // Every result case other than GetAppUpdateStatus throws here, including an Error result.
        // ToException decides between a service exception and invalid data.
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.GetAppUpdateStatus) throw ToException(response);
        return response.GetAppUpdateStatus;
    }

    /// <summary>
    /// CheckForAppUpdate is not in IsBoundedRead's list, so only the caller's token limits how long
    /// it runs. It returns the same status type as the passive read above.
    /// </summary>
    public async Task<AppUpdateStatus> CheckForAppUpdateAsync(CancellationToken token)
    {
        var request = NewEnvelope(); request.CheckForAppUpdate = new CheckForAppUpdateRequest();
        var response = await ExchangeAsync(request, token).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.CheckForAppUpdate) throw ToException(response);
        return response.CheckForAppUpdate;
    }

    /// <summary>
    /// Sends no entitlement or revision. It has no deadline, and an Error result is raised through
    /// DiagnosticFault because this command is not in the polling list.
    /// </summary>
    public async Task<AppUpdateStatus> InstallAppUpdateAsync(CancellationToken token)
    {
        var request = NewEnvelope(); request.InstallAppUpdate = new InstallAppUpdateRequest();
        var response = await ExchangeAsync(request, token).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.InstallAppUpdate) throw ToException(response);
        return response.InstallAppUpdate;
    }

    /// <summary>
    /// Starts at 0, which means no connect has succeeded yet. Only ConnectAsync increments it, once
    /// per successful connect.
    /// </summary>
    private long _connectionGeneration;
    /// <summary>
    /// Interlocked.Read gives an untorn 64-bit read even on 32-bit processes. A caller can record
    /// the value before a sequence of calls and compare it afterwards: 3 before and 4 after means a
    /// reconnect happened in between.
    /// </summary>
    public long ConnectionGeneration => Interlocked.Read(ref _connectionGeneration);

    // Raised with the service's error code, or null for a broken pipe.
    // Polling reads never raise it.
    public event Action<ErrorCode?>? DiagnosticFault;

    /// <summary>
    /// Filters out six polling commands by command case and raises the event for every other
    /// command. This list differs from IsBoundedRead, so an error on a bounded read such as
    /// ListProcesses is still reported. Handlers run synchronously while _exchangeLock is still
    /// held.
    /// </summary>
    private void ReportDiagnosticFault(RequestEnvelope request, ErrorCode? code)
    {
        // The six skipped cases are desktop telemetry, game telemetry reads, online license
        // status, relay catalog, watcher state and feedback diagnostics.
        if (request.CommandCase is RequestEnvelope.CommandOneofCase.GetDesktopTelemetry or
            RequestEnvelope.CommandOneofCase.ReadGameTelemetry or
            RequestEnvelope.CommandOneofCase.GetOnlineLicenseStatus or RequestEnvelope.CommandOneofCase.GetRelayCatalog or
            RequestEnvelope.CommandOneofCase.GetWatcherState or RequestEnvelope.CommandOneofCase.GetFeedbackDiagnostics)
            return;
        // Exceptions from handlers are swallowed, so a failing subscriber cannot replace the
        // response or stop ExchangeCoreAsync from disposing a broken pipe.
        try { DiagnosticFault?.Invoke(code); } catch { }
    }

    /// <summary>
    /// Uses the default pipe name and, through the internal constructor, TimeProvider.System.
    /// </summary>
    public SoldaZaPipeClient() : this(PipeName) { }

    /// <summary>
    /// The new client shares the pipe name and TimeProvider but has its own pipe and lock, so its
    /// calls do not queue behind this client's exchanges. It starts disconnected and has no access
    /// context.
    /// </summary>
    public SoldaZaPipeClient CreateIndependentConnection() => new(_pipeName, _time);

    /// <summary>
    /// A null time falls back to TimeProvider.System, so callers only pass a provider when they
    /// want control over idle and deadline timing.
    /// </summary>
    internal SoldaZaPipeClient(string pipeName, TimeProvider? time = null)
    {
        _pipeName = pipeName;
        _time = time ?? TimeProvider.System;
    }

    /// <summary>
    /// Reads the pipe's own flag without taking the lock. A pipe the service has closed can still
    /// report true until an exchange fails on it and clears _pipe.
    /// </summary>
    public bool IsConnected => _pipe is { IsConnected: true };

    /// <summary>
    /// Does nothing if the pipe is already connected. A stale, disconnected pipe is disposed before
    /// the new one is created. The lock keeps a reconnect from swapping the pipe while an exchange
    /// is using it.
    /// </summary>
    public async Task ConnectAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        // The timeout argument covers only the pipe connect, not this wait. A connect can
        // therefore take longer than the timeout while an exchange in progress still holds the
        // lock.
        await _exchangeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Returning here still passes through finally, so the lock is released and the
            // generation is left unchanged.
            if (_pipe is { IsConnected: true }) return;
            if (_pipe is { } formerPipe)
            {
                // The field is cleared before the old pipe is disposed, which matches the order
                // used in ExchangeCoreAsync.
                _pipe = null;
                await formerPipe.DisposeAsync().ConfigureAwait(false);
            }
            // "." names the local machine. InOut carries both request and response on one stream,
            // and Asynchronous lets the cancellation tokens interrupt pending IO. Identification
            // lets the server learn the caller's identity without acting as it.
            var pipe = new NamedPipeClientStream(
                ".",
                _pipeName,
                PipeDirection.InOut,
                PipeOptions.Asynchronous,
                TokenImpersonationLevel.Identification);

            try
            {
                // The timeout is truncated to whole milliseconds. A timeout over int.MaxValue ms
                // overflows this cast.
                await pipe.ConnectAsync((int)timeout.TotalMilliseconds, cancellationToken)
                    .ConfigureAwait(false);
                // The pipe, the activity time and the generation are published only after the
                // connect succeeds. A failed attempt leaves _pipe null and the generation
                // unchanged.
                _pipe = pipe;
                // A connect counts as activity, so the first exchange on a fresh pipe is not
                // treated as possibly idle-closed.
                _lastActivity = _time.GetTimestamp();
                // Every successful connect increments the generation, so callers can tell that a
                // new connection replaced the previous one, along with any service-side state tied
                // to it.
                Interlocked.Increment(ref _connectionGeneration);
            }
            catch
            {
                // The new pipe is disposed on failure, or on cancellation, so the handle does not
                // leak before the exception is rethrown.
                await pipe.DisposeAsync().ConfigureAwait(false);
                // A connect timeout surfaces as the TimeoutException thrown by
                // NamedPipeClientStream.ConnectAsync. Cancellation surfaces as
                // OperationCanceledException. In both cases the state is unchanged.
                throw;
            }
        }
        finally
        {
            // Released on every path, including the early return and a failed connect.
            _exchangeLock.Release();
        }
    }

    /// <summary>
    /// cancellationToken comes first so the optional flags and timing can follow it. A null
    /// displayRefreshMillihertz sends 0 with PreserveDisplayRefresh true. An explicit value, even
    /// 0, sends that value with PreserveDisplayRefresh false, so the service can tell "keep" apart
    /// from "set to 0".
    /// </summary>
    public async Task<ListProcessesResult> ListProcessesAsync(
        CancellationToken cancellationToken,
        bool includeCpuThermal = false,
        bool includeGpuOverclock = false,
        bool includeNetCounters = false,
        uint? displayRefreshMillihertz = null,
        FrameTiming? timing = null)
    {
        var request = NewEnvelope();
        request.ListProcesses = new ListProcessesRequest
        {
            IncludeCpuThermal = includeCpuThermal,
            IncludeGpuOverclock = includeGpuOverclock,
            IncludeNetCounters = includeNetCounters,
            DisplayRefreshMillihertz = displayRefreshMillihertz ?? 0,
            PreserveDisplayRefresh = displayRefreshMillihertz is null,
        };

        // Timing is passed through, so encode, wait and decode can be measured for this call.
        var response = await ExchangeAsync(request, cancellationToken, timing).ConfigureAwait(false);
        // ListProcesses is a bounded read: after 10 s without an answer the caller gets a
        // TimeoutException and the pipe has been dropped.
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.ListProcesses)
            throw ToException(response);

        return response.ListProcesses;
    }

    /// <summary>
    /// A bounded read with no entitlement. The pid and start time are sent as given, with no check
    /// on the client.
    /// </summary>
    public async Task<ProcessStateResult> GetProcessStateAsync(
        uint pid,
        long processStartTime,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.GetProcessState = new GetProcessStateRequest
        {
            Pid = pid,
            ProcessStartTime = processStartTime,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.GetProcessState)
            throw ToException(response);

        return response.GetProcessState;
    }

    /// <summary>
    /// The entitlement is copied into a ByteString when the envelope is built, so the caller's
    /// buffer may change afterwards. An empty memory sends an empty entitlement. As a
    /// state-changing command it has no deadline.
    /// </summary>
    public async Task<SetPriorityResult> SetPriorityAsync(
        uint pid,
        long processStartTime,
        PriorityClass priority,
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        // This stamped entitlement goes out as is because SetPriority is not in
        // StampOnlineProductAccess's switch.
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.SetPriority = new SetPriorityRequest
        {
            Pid = pid,
            ProcessStartTime = processStartTime,
            Priority = priority,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetPriority)
            throw ToException(response);

        return response.SetPriority;
    }

    /// <summary>
    /// A bounded read with no arguments and no entitlement.
    /// </summary>
    public async Task<CpuTopologyResult> GetCpuTopologyAsync(CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.GetCpuTopology = new GetCpuTopologyRequest();

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.GetCpuTopology)
            throw ToException(response);

        return response.GetCpuTopology;
    }

    /// <summary>
    /// The CPU set ids are sent in the caller's order without deduplication. An empty list produces
    /// a request with no ids.
    /// </summary>
    public async Task<SetCpuSetsResult> SetCpuSetsAsync(
        uint pid,
        long processStartTime,
        IReadOnlyList<uint> cpuSetIds,
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        var command = new SetCpuSetsRequest
        {
            Pid = pid,
            ProcessStartTime = processStartTime,
        };
        // Appends to the repeated field of the new command, so the caller's list is not kept by
        // the request.
        command.CpuSetIds.AddRange(cpuSetIds);
        request.SetCpuSets = command;

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetCpuSets)
            throw ToException(response);

        return response.SetCpuSets;
    }

    /// <summary>
    /// The 64-bit mask is passed through unchanged. The client does not check it against the
    /// topology returned by GetCpuTopologyAsync.
    /// </summary>
    public async Task<SetAffinityResult> SetAffinityAsync(
        uint pid,
        long processStartTime,
        ulong affinityMask,
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.SetAffinity = new SetAffinityRequest
        {
            Pid = pid,
            ProcessStartTime = processStartTime,
            AffinityMask = affinityMask,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetAffinity)
            throw ToException(response);

        return response.SetAffinity;
    }

    /// <summary>
    /// Same shape as SetPriorityAsync: process identity, one enum value and a copied entitlement.
    /// It has no deadline.
    /// </summary>
    public async Task<SetIoPriorityResult> SetIoPriorityAsync(
        uint pid,
        long processStartTime,
        IoPriority ioPriority,
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.SetIoPriority = new SetIoPriorityRequest
        {
            Pid = pid,
            ProcessStartTime = processStartTime,
            IoPriority = ioPriority,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetIoPriority)
            throw ToException(response);

        return response.SetIoPriority;
    }

    /// <summary>
    /// Same pattern with a memory priority value. The enum is passed through and not range-checked
    /// on the client.
    /// </summary>
    public async Task<SetMemoryPriorityResult> SetMemoryPriorityAsync(
        uint pid,
        long processStartTime,
        MemoryPriority memoryPriority,
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.SetMemoryPriority = new SetMemoryPriorityRequest
        {
            Pid = pid,
            ProcessStartTime = processStartTime,
            MemoryPriority = memoryPriority,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetMemoryPriority)
            throw ToException(response);

        return response.SetMemoryPriority;
    }

    /// <summary>
    /// Same pattern with an efficiency mode value. The entitlement is always sent here, whatever
    /// the mode.
    /// </summary>
    public async Task<SetEfficiencyModeResult> SetEfficiencyModeAsync(
        uint pid,
        long processStartTime,
        EfficiencyMode efficiencyMode,
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.SetEfficiencyMode = new SetEfficiencyModeRequest
        {
            Pid = pid,
            ProcessStartTime = processStartTime,
            EfficiencyMode = efficiencyMode,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetEfficiencyMode)
            throw ToException(response);

        return response.SetEfficiencyMode;
    }

    /// <summary>
    /// Same pattern with a GPU priority value. It is not part of online stamping, so the caller's
    /// entitlement is kept even after SetOnlineContextRevisions.
    /// </summary>
    public async Task<SetGpuPriorityResult> SetGpuPriorityAsync(
        uint pid,
        long processStartTime,
        GpuPriority gpuPriority,
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.SetGpuPriority = new SetGpuPriorityRequest
        {
            Pid = pid,
            ProcessStartTime = processStartTime,
            GpuPriority = gpuPriority,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetGpuPriority)
            throw ToException(response);

        return response.SetGpuPriority;
    }

    /// <summary>
    /// Needs only the process identity and the entitlement. It has no extra parameters and no
    /// deadline.
    /// </summary>
    public async Task<TrimMemoryResult> TrimMemoryAsync(
        uint pid,
        long processStartTime,
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.TrimMemory = new TrimMemoryRequest
        {
            Pid = pid,
            ProcessStartTime = processStartTime,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.TrimMemory)
            throw ToException(response);

        return response.TrimMemory;
    }

    /// <summary>
    /// exitCode is passed through unchanged. A service error is raised through DiagnosticFault,
    /// because this command is not in the polling list.
    /// </summary>
    public async Task<TerminateProcessResult> TerminateProcessAsync(
        uint pid,
        long processStartTime,
        uint exitCode,
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.TerminateProcess = new TerminateProcessRequest
        {
            Pid = pid,
            ProcessStartTime = processStartTime,
            ExitCode = exitCode,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.TerminateProcess)
            throw ToException(response);

        return response.TerminateProcess;
    }

    /// <summary>
    /// durationSeconds is sent as given, and 0 is not refused on the client. The priority uses the
    /// same enum as SetPriorityAsync.
    /// </summary>
    public async Task<BoostProcessResult> BoostProcessAsync(
        uint pid,
        long processStartTime,
        PriorityClass priority,
        uint durationSeconds,
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.BoostProcess = new BoostProcessRequest
        {
            Pid = pid,
            ProcessStartTime = processStartTime,
            Priority = priority,
            DurationSeconds = durationSeconds,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.BoostProcess)
            throw ToException(response);

        return response.BoostProcess;
    }

    /// <summary>
    /// Sends the entitlement for every state, unlike SetPerformanceModeAsync and
    /// SetBoostResourceProtectionAsync, which drop it for some states.
    /// </summary>
    public async Task<SetPreventSleepResult> SetPreventSleepAsync(
        uint pid,
        long processStartTime,
        PowerEffectState state,
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.SetPreventSleep = new SetPreventSleepRequest
        {
            Pid = pid,
            ProcessStartTime = processStartTime,
            State = state,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetPreventSleep)
            throw ToException(response);

        return response.SetPreventSleep;
    }

    /// <summary>
    /// The check is on Off specifically, so On and any other enum value, including the default,
    /// carry the entitlement. SetBoostResourceProtectionAsync checks for On instead, so there an
    /// unspecified state sends none.
    /// </summary>
    public async Task<SetPerformanceModeResult> SetPerformanceModeAsync(
        uint pid,
        long processStartTime,
        PowerEffectState state,
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        // Turning performance mode off sends no entitlement.
        request.Entitlement = state == PowerEffectState.Off ? ByteString.Empty : ByteString.CopyFrom(entitlement.Span);
        request.SetPerformanceMode = new SetPerformanceModeRequest
        {
            Pid = pid,
            ProcessStartTime = processStartTime,
            State = state,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetPerformanceMode)
            throw ToException(response);

        return response.SetPerformanceMode;
    }

    /// <summary>
    /// Carries two process identities, the target and a sentinel, each as a pid plus a start time.
    /// The entitlement is sent for every state.
    /// </summary>
    public async Task<GpuOverclockState> SetGpuOverclockAsync(
        uint pid,
        long processStartTime,
        PowerEffectState state,
        uint sentinelPid,
        long sentinelStartTime,
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken,
        bool? reduceAfterGameCrash = null)
    {
        var request = NewEnvelope();
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.SetGpuOverclock = new SetGpuOverclockRequest
        {
            Pid = pid,
            ProcessStartTime = processStartTime,
            State = state,
            SentinelPid = sentinelPid,
            SentinelStartTime = sentinelStartTime,
        };
        // The field is set only when the caller gave a value, so the service can tell "not given"
        // apart from false.
        if (reduceAfterGameCrash is bool rac) { request.SetGpuOverclock.ReduceAfterGameCrash = rac; }

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetGpuOverclock)
            throw ToException(response);

        return response.SetGpuOverclock;
    }
    /// <summary>
    /// The caller builds the command. GpuCalibration is one of the cases that
    /// StampOnlineProductAccess leaves alone, so this entitlement is sent even after online
    /// revisions are set.
    /// </summary>
    public async Task<GpuCalibrationState> GpuCalibrationAsync(GpuCalibrationRequest command, ReadOnlyMemory<byte> entitlement, CancellationToken cancellationToken)
    {
        var request = NewEnvelope(); request.GpuCalibration = command; request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.GpuCalibration) throw ToException(response);
        return response.GpuCalibration;
    }

    /// <summary>
    /// Stamps the stored revision and the given entitlement. Once an online map exists,
    /// ExchangeCoreAsync replaces both with the Game-kind revision for relay 0 and an empty
    /// entitlement. For example, a map entry (Game, 0) → 12 sends revision 12, and without that
    /// entry it sends 0.
    /// </summary>
    public async Task<ApplyBoostPlanResult> ApplyBoostPlanAsync(
        uint sentinelPid,
        long sentinelStartTime,
        IReadOnlyList<PlannedBoostAction> actions,
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        // Reads the value most recently given to SetProductAccessContext, or 0 if it was never
        // called.
        request.AccessRevision = _productAccessRevision;
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        var command = new ApplyBoostPlanRequest
        {
            Sentinel = new ProcessRef
            {
                Pid = sentinelPid,
                ProcessStartTime = sentinelStartTime,
            },
        };
        // Actions are sent in the caller's order. An empty list sends a plan with no actions.
        command.Actions.AddRange(actions);
        request.ApplyBoostPlan = command;

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.ApplyBoostPlan)
            throw ToException(response);

        return response.ApplyBoostPlan;
    }

    /// <summary>
    /// Sends only the sentinel identity, with no entitlement or revision. RevertBoostPlan is not in
    /// the online stamping switch, so the request goes out as built.
    /// </summary>
    public async Task<RevertBoostPlanResult> RevertBoostPlanAsync(
        uint sentinelPid,
        long sentinelStartTime,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.RevertBoostPlan = new RevertBoostPlanRequest
        {
            Sentinel = new ProcessRef
            {
                Pid = sentinelPid,
                ProcessStartTime = sentinelStartTime,
            },
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.RevertBoostPlan)
            throw ToException(response);

        return response.RevertBoostPlan;
    }

    /// <summary>
    /// The scheme id string is sent without parsing. Unlike GetFeedbackDiagnosticsAsync, no format
    /// is checked on the client.
    /// </summary>
    public async Task<SetPowerProfileResult> SetPowerProfileAsync(
        string schemeGuid,
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.SetPowerProfile = new SetPowerProfileRequest
        {
            SchemeGuid = schemeGuid,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetPowerProfile)
            throw ToException(response);

        return response.SetPowerProfile;
    }

    /// <summary>
    /// A bounded read with no entitlement.
    /// </summary>
    public async Task<PowerSchemeListResult> ListPowerProfilesAsync(CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.ListPowerProfiles = new ListPowerProfilesRequest();

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.ListPowerProfiles)
            throw ToException(response);

        return response.ListPowerProfiles;
    }

    /// <summary>
    /// Bounded, and also in the polling list, so a service error here is returned and thrown but
    /// never raised through DiagnosticFault.
    /// </summary>
    public async Task<WatcherStateResult> GetWatcherStateAsync(CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.GetWatcherState = new GetWatcherStateRequest();

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.GetWatcherState)
            throw ToException(response);

        return response.GetWatcherState;
    }

    /// <summary>
    /// Also stamps the stored revision. Once an online map exists, the System-kind revision
    /// replaces it and the entitlement is cleared for every state, On included.
    /// </summary>
    public async Task<BoostResourceProtectionState> SetBoostResourceProtectionAsync(
        PowerEffectState state,
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.AccessRevision = _productAccessRevision;
        request.SetBoostResourceProtection = new SetBoostResourceProtectionRequest { State = state };
        // Only turning protection on sends the entitlement. Any other state sends an empty one.
        request.Entitlement = state == PowerEffectState.On ? ByteString.CopyFrom(entitlement.Span) : ByteString.Empty;

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetBoostResourceProtection)
            throw ToException(response);

        return response.SetBoostResourceProtection;
    }

    /// <summary>
    /// A bounded read with no entitlement.
    /// </summary>
    public async Task<RuleListResult> ListRulesAsync(CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.ListRules = new ListRulesRequest();

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.ListRules)
            throw ToException(response);

        return response.ListRules;
    }

    /// <summary>
    /// Sends the whole rule message with no entitlement. It is not bounded.
    /// </summary>
    public async Task<RuleResult> UpsertRuleAsync(
        Rule rule,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.UpsertRule = new UpsertRuleRequest
        {
            Rule = rule,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.UpsertRule)
            throw ToException(response);

        return response.UpsertRule;
    }

    /// <summary>
    /// The rule id is sent as given. An empty string is not refused on the client.
    /// </summary>
    public async Task<DeleteRuleResult> DeleteRuleAsync(
        string ruleId,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.DeleteRule = new DeleteRuleRequest
        {
            RuleId = ruleId,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.DeleteRule)
            throw ToException(response);

        return response.DeleteRule;
    }

    /// <summary>
    /// The command itself is empty. The entitlement is the only payload besides the envelope.
    /// </summary>
    public async Task<ApplyRulesResult> ApplyRulesAsync(
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.ApplyRules = new ApplyRulesRequest();

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.ApplyRules)
            throw ToException(response);

        return response.ApplyRules;
    }

    /// <summary>
    /// ScanTweaks is not in IsBoundedRead's list, so a scan is limited only by the caller's token,
    /// even though it sends no entitlement.
    /// </summary>
    public async Task<ScanTweaksResult> ScanTweaksAsync(
        IReadOnlyList<TweakId> ids,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        var command = new ScanTweaksRequest();
        command.Ids.AddRange(ids);
        request.ScanTweaks = command;
        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.ScanTweaks) throw ToException(response);
        return response.ScanTweaks;
    }

    /// <summary>
    /// Ids are sent in the caller's order, together with the copied entitlement. No deadline
    /// applies.
    /// </summary>
    public async Task<ApplyTweaksResult> ApplyTweaksAsync(
        ReadOnlyMemory<byte> entitlement,
        IReadOnlyList<TweakId> ids,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        var command = new ApplyTweaksRequest();
        command.Ids.AddRange(ids);
        request.ApplyTweaks = command;
        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.ApplyTweaks) throw ToException(response);
        return response.ApplyTweaks;
    }

    /// <summary>
    /// Mirrors ApplyTweaksAsync with the revert command case.
    /// </summary>
    public async Task<RevertTweaksResult> RevertTweaksAsync(
        ReadOnlyMemory<byte> entitlement,
        IReadOnlyList<TweakId> ids,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        var command = new RevertTweaksRequest();
        command.Ids.AddRange(ids);
        request.RevertTweaks = command;
        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.RevertTweaks) throw ToException(response);
        return response.RevertTweaks;
    }

    /// <summary>
    /// A bounded read with no entitlement.
    /// </summary>
    public async Task<NetAccelStateResult> GetNetAccelStateAsync(CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.GetNetAccelState = new GetNetAccelStateRequest();

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.GetNetAccelState)
            throw ToException(response);

        return response.GetNetAccelState;
    }

    /// <summary>
    /// The whole config text goes into one frame, so text plus envelope over MaxFrameBytes makes
    /// WriteFrameAsync throw before anything is sent. ImportNetAccelConfig is not in the online
    /// stamping switch, so the stored revision and the entitlement are kept.
    /// </summary>
    public async Task<NetAccelStateResult> ImportNetAccelConfigAsync(
        ReadOnlyMemory<byte> entitlement,
        string wgQuickConf,
        string displayName,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.AccessRevision = _productAccessRevision;
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.ImportNetAccelConfig = new ImportNetAccelConfigRequest
        {
            WgQuickConf = wgQuickConf,
            DisplayName = displayName,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.ImportNetAccelConfig)
            throw ToException(response);

        return response.ImportNetAccelConfig;
    }

    /// <summary>
    /// Sends no entitlement or revision, only the relay id.
    /// </summary>
    public async Task<NetAccelStateResult> RemoveNetAccelRelayAsync(
        uint relayId,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.RemoveNetAccelRelay = new RemoveNetAccelRelayRequest
        {
            RelayId = relayId,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.RemoveNetAccelRelay)
            throw ToException(response);

        return response.RemoveNetAccelRelay;
    }

    /// <summary>
    /// catalogGeneration defaults to 0. Under online stamping this command names no relay, so it
    /// gets the revision of the lowest Relay-kind id in the map.
    /// </summary>
    public async Task<NetAccelStateResult> SetNetAccelEnabledAsync(
        ReadOnlyMemory<byte> entitlement,
        bool enabled,
        CancellationToken cancellationToken,
        ulong catalogGeneration = 0)
    {
        var request = NewEnvelope();
        request.AccessRevision = _productAccessRevision;
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.SetNetAccelEnabled = new SetNetAccelEnabledRequest
        {
            Enabled = enabled,
            CatalogGeneration = catalogGeneration,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetNetAccelEnabled)
            throw ToException(response);

        return response.SetNetAccelEnabled;
    }

    /// <summary>
    /// All three flags are always written, with false sent explicitly. Online stamping treats this
    /// command like SetNetAccelEnabled: Relay kind with relay 0.
    /// </summary>
    public async Task<NetAccelStateResult> SetNetAccelOptionsAsync(
        ReadOnlyMemory<byte> entitlement,
        bool routeAllTraffic,
        bool captureRunningGame,
        bool debugJournal,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.AccessRevision = _productAccessRevision;
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.SetNetAccelOptions = new SetNetAccelOptionsRequest
        {
            RouteAllTraffic = routeAllTraffic,
            CaptureRunningGame = captureRunningGame,
            DebugJournal = debugJournal,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetNetAccelOptions)
            throw ToException(response);

        return response.SetNetAccelOptions;
    }

    /// <summary>
    /// Online stamping looks up (Relay, relayId) exactly. A pinned relay of 5 with no map entry for
    /// 5 sends revision 0. A relayId of 0 instead falls back to the lowest relay in the map.
    /// </summary>
    public async Task<NetAccelStateResult> SetNetAccelPinnedRelayAsync(
        ReadOnlyMemory<byte> entitlement,
        uint relayId,
        CancellationToken cancellationToken,
        bool migrateLiveFlows = false)
    {
        var request = NewEnvelope();
        request.AccessRevision = _productAccessRevision;
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        var command = new SetNetAccelPinnedRelayRequest
        {
            RelayId = relayId,
        };
        // The flag is written only when it is true, so the default leaves the field unset.
        if (migrateLiveFlows)
            command.MigrateLiveFlows = true;
        request.SetNetAccelPinnedRelay = command;

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetNetAccelPinnedRelay)
            throw ToException(response);

        return response.SetNetAccelPinnedRelay;
    }

    /// <summary>
    /// The command carries no relay id, so under online stamping it always uses the lowest
    /// Relay-kind revision.
    /// </summary>
    public async Task<NetAccelStateResult> SetNetAccelPinnedFlowAsync(
        ReadOnlyMemory<byte> entitlement,
        string remoteIp,
        uint remotePort,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.AccessRevision = _productAccessRevision;
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.SetNetAccelPinnedFlow = new SetNetAccelPinnedFlowRequest
        {
            RemoteIp = remoteIp,
            RemotePort = remotePort,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetNetAccelPinnedFlow)
            throw ToException(response);

        return response.SetNetAccelPinnedFlow;
    }

    /// <summary>
    /// Online stamping uses this relayId for an exact lookup, falling back to the lowest relay only
    /// when it is 0.
    /// </summary>
    public async Task<NetAccelStateResult> SwitchNetAccelFlowAsync(
        ReadOnlyMemory<byte> entitlement,
        string remoteIp,
        uint remotePort,
        uint relayId,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.AccessRevision = _productAccessRevision;
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.SwitchNetAccelFlow = new SwitchNetAccelFlowRequest
        {
            RemoteIp = remoteIp,
            RemotePort = remotePort,
            RelayId = relayId,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SwitchNetAccelFlow)
            throw ToException(response);

        return response.SwitchNetAccelFlow;
    }

    /// <summary>
    /// Stamps no stored revision. Without an online map it sends revision 0 and the caller's
    /// entitlement. With a map, the SwitchNetAccelFlow case sees relay 0, clears the entitlement
    /// and takes the lowest Relay-kind revision.
    /// </summary>
    public async Task<NetAccelStateResult> ClearNetAccelFlowChoiceAsync(
        ReadOnlyMemory<byte> entitlement,
        string remoteIp,
        uint remotePort,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        // ClearUserChoice without a relay: relay 0 means “no new relay”.
        request.SwitchNetAccelFlow = new SwitchNetAccelFlowRequest
        {
            RemoteIp = remoteIp,
            RemotePort = remotePort,
            RelayId = 0,
            ClearUserChoice = true,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SwitchNetAccelFlow)
            throw ToException(response);

        return response.SwitchNetAccelFlow;
    }

    /// <summary>
    /// clearPin is always written. The relay id goes into an exact online lookup unless it is 0.
    /// </summary>
    public async Task<NetAccelStateResult> SetNetAccelRegionRelayAsync(
        ReadOnlyMemory<byte> entitlement,
        string region,
        uint relayId,
        bool clearPin,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.AccessRevision = _productAccessRevision;
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.SetNetAccelRegionRelay = new SetNetAccelRegionRelayRequest
        {
            Region = region,
            RelayId = relayId,
            ClearPin = clearPin,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetNetAccelRegionRelay)
            throw ToException(response);

        return response.SetNetAccelRegionRelay;
    }

    /// <summary>
    /// Bounded, and listed among the early returns in StampOnlineProductAccess, so it goes out with
    /// no access fields.
    /// </summary>
    public async Task<MonitorStateResult> GetMonitorStateAsync(CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.GetMonitorState = new GetMonitorStateRequest();

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.GetMonitorState)
            throw ToException(response);

        return response.GetMonitorState;
    }

    /// <summary>
    /// Sets only Enabled and leaves Watched unset, so HasEnabled is true and enabling stamps the
    /// stored context.
    /// </summary>
    public Task<MonitorStateResult> SetMonitorEnabledAsync(
        bool enabled,
        CancellationToken cancellationToken)
        => ExchangeMonitorPreferenceAsync(new SetMonitorEnabledRequest { Enabled = enabled }, cancellationToken);

    /// <summary>
    /// Sets only Watched, so HasEnabled is false and nothing is stamped. An empty list still sends
    /// a present, empty watch list, which is different from leaving Watched unset.
    /// </summary>
    public Task<MonitorStateResult> SetMonitorWatchedNamesAsync(
        IReadOnlyList<string> watchedProcessNames,
        CancellationToken cancellationToken)
    {
        var list = new MonitorWatchList();
        list.Names.AddRange(watchedProcessNames);
        return ExchangeMonitorPreferenceAsync(new SetMonitorEnabledRequest { Watched = list }, cancellationToken);
    }

    /// <summary>
    /// Both public setters share the SetMonitorEnabled case. Once an online map exists, a
    /// watched-names update is also stamped with the Game revision and an empty entitlement, just
    /// as enabling is.
    /// </summary>
    private async Task<MonitorStateResult> ExchangeMonitorPreferenceAsync(
        SetMonitorEnabledRequest command,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.SetMonitorEnabled = command;
        // Only enabling the monitor stamps the stored access context. Disabling it and changing
        // watched names send none.
        if (command.HasEnabled && command.Enabled) StampProductAccess(request);

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetMonitorEnabled)
            throw ToException(response);

        return response.SetMonitorEnabled;
    }

    /// <summary>
    /// Sends the target message only. SetMonitorGame is not stamped on either path.
    /// </summary>
    public async Task<MonitorStateResult> SetMonitorGameAsync(
        MonitorGameTarget target,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.SetMonitorGame = new SetMonitorGameRequest
        {
            Target = target,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetMonitorGame)
            throw ToException(response);

        return response.SetMonitorGame;
    }

    /// <summary>
    /// No entitlement and no deadline. After a successful reply the pipe stays open until the
    /// service closes it or DisposeAsync runs.
    /// </summary>
    public async Task<ClientShutdownResult> ClientShutdownAsync(CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.ClientShutdown = new ClientShutdownRequest();

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.ClientShutdown)
            throw ToException(response);

        return response.ClientShutdown;
    }

    /// <summary>
    /// Bounded. maxSamples is not range-checked on the client, unlike maxEvents in
    /// GetFeedbackDiagnosticsAsync. Like GetMonitorState, it is skipped by online stamping.
    /// </summary>
    public async Task<MonitorSampleListResult> ReadMonitorSamplesAsync(
        long sessionId,
        long fromUnixMs,
        uint maxSamples,
        MonitorReadCursor cursor,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.ReadMonitorSamples = new ReadMonitorSamplesRequest
        {
            SessionId = sessionId,
            FromUnixMs = fromUnixMs,
            MaxSamples = maxSamples,
            Cursor = cursor,
        };

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.ReadMonitorSamples)
            throw ToException(response);

        return response.ReadMonitorSamples;
    }

    /// <summary>
    /// Passes a null cursor, which starts the read from fromUnixMs.
    /// </summary>
    public Task<MonitorSampleListResult> ReadMonitorSamplesAsync(
        long sessionId,
        long fromUnixMs,
        uint maxSamples,
        CancellationToken cancellationToken) =>
        ReadMonitorSamplesAsync(sessionId, fromUnixMs, maxSamples, null, cancellationToken);

    /// <summary>
    /// The entitlement is the subject of this request, so it is sent even though the command is
    /// empty. It is bounded.
    /// </summary>
    public async Task<EntitlementDescription> DescribeEntitlementAsync(
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        request.DescribeEntitlement = new DescribeEntitlementRequest();

        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.DescribeEntitlement)
            throw ToException(response);

        return response.DescribeEntitlement;
    }

    /// <summary>
    /// Every envelope gets a fresh 16-byte request id and nonce from the cryptographic RNG, plus
    /// the client's wall-clock time in Unix milliseconds. Envelopes are built per call and must not
    /// be resent.
    /// </summary>
    internal static RequestEnvelope NewEnvelope()
    {
        var requestId = new byte[IdentifierBytes];
        var nonce = new byte[IdentifierBytes];
        RandomNumberGenerator.Fill(requestId);
        RandomNumberGenerator.Fill(nonce);

        // ClientTimestampMs comes from DateTimeOffset.UtcNow, not from _time, so a test
        // TimeProvider does not change it.
        return new RequestEnvelope
        {
            ProtocolMajor = ProtocolMajor,
            ProtocolMinor = 0,
            RequestId = ByteString.CopyFrom(requestId),
            Nonce = ByteString.CopyFrom(nonce),
            ClientTimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
        };
    }

    /// <summary>
    /// Covers the whole exchange, including time spent queued on _exchangeLock behind another
    /// caller, because the linked token is also passed to the lock wait.
    /// </summary>
    internal static readonly TimeSpan DefaultReadDeadline = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Three cases depend on the request. For example, GetOnlineLicenseStatus with WaitMs 0 and no
    /// retry is bounded, but WaitMs 500 is not, and GetRelayCatalog with RefreshLoad true is not.
    /// Any command case not listed falls to false.
    /// </summary>
    internal static bool IsBoundedRead(RequestEnvelope request) => request.CommandCase switch
    {
        RequestEnvelope.CommandOneofCase.ListProcesses => true,
        RequestEnvelope.CommandOneofCase.GetCpuTopology => true,
        RequestEnvelope.CommandOneofCase.GetProcessState => true,
        RequestEnvelope.CommandOneofCase.ListRules => true,
        RequestEnvelope.CommandOneofCase.ListPowerProfiles => true,
        RequestEnvelope.CommandOneofCase.GetWatcherState => true,
        RequestEnvelope.CommandOneofCase.GetNetAccelState => true,
        RequestEnvelope.CommandOneofCase.GetMonitorState => true,
        RequestEnvelope.CommandOneofCase.ReadMonitorSamples => true,
        RequestEnvelope.CommandOneofCase.GetOnlineLicenseStatus =>
            request.GetOnlineLicenseStatus.WaitMs == 0 && !request.GetOnlineLicenseStatus.RetryConnection,
        RequestEnvelope.CommandOneofCase.GetAppUpdateStatus =>
            request.GetAppUpdateStatus.WaitMs == 0 && !request.GetAppUpdateStatus.CheckInstallerMaintenance,
        RequestEnvelope.CommandOneofCase.DescribeEntitlement => true,
        RequestEnvelope.CommandOneofCase.GetMemoryOptimizationStatus => true,
        RequestEnvelope.CommandOneofCase.GetRelayCatalog =>
            !request.GetRelayCatalog.RefreshLoad,
        RequestEnvelope.CommandOneofCase.GetDesktopTelemetry => true,
        RequestEnvelope.CommandOneofCase.GetProductAccess => true,
        RequestEnvelope.CommandOneofCase.GetUltraBoostState => true,
        RequestEnvelope.CommandOneofCase.GetFeedbackDiagnostics => true,
        _ => false,
    };

    /// <summary>
    /// Every public call and helper ends up here. This method only chooses the cancellation token;
    /// all pipe work is in ExchangeCoreAsync.
    /// </summary>
    private async Task<ResponseEnvelope> ExchangeAsync(
        RequestEnvelope request,
        CancellationToken cancellationToken,
        FrameTiming? timing = null)
    {
        // Only reads classed as bounded get the deadline. Commands that change state, and reads
        // that ask the service to wait or retry, run for as long as the caller's token allows.
        if (!IsBoundedRead(request))
            return await ExchangeCoreAsync(request, cancellationToken, timing).ConfigureAwait(false);

        // The deadline uses the injected TimeProvider, so tests can move it forward without
        // waiting 10 s in real time.
        using var deadline = new CancellationTokenSource(DefaultReadDeadline, _time);
        // Cancels when either the caller's token or the deadline fires. Disposing both sources at
        // the end stops the deadline timer.
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, deadline.Token);
        try
        {
            return await ExchangeCoreAsync(request, linked.Token, timing).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (deadline.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
        {
            // Raised only when the deadline fired and the caller did not cancel; if both fired,
            // the caller's OperationCanceledException passes through. ExchangeCoreAsync has
            // already dropped the pipe, so ConnectAsync is needed before the next call.
            throw new TimeoutException(
                $"{request.CommandCase} did not answer within {DefaultReadDeadline.TotalSeconds:0} s.");
        }
    }

    /// <summary>
    /// Runs one request/response pair under the exchange lock, so frames from concurrent callers
    /// never interleave on the pipe. Any IO failure or cancellation drops and disposes the pipe,
    /// because a half-written or half-read frame leaves the stream out of step. After that every
    /// call throws IOException until ConnectAsync is called again.
    /// </summary>
    private async Task<ResponseEnvelope> ExchangeCoreAsync(
        RequestEnvelope request,
        CancellationToken cancellationToken,
        FrameTiming? timing)
    {
        // Commands tied to an online context carry that context's revision
        // instead of an entitlement.
        StampOnlineProductAccess(request);
        // Taken before the lock wait, so the recorded exchange time includes queueing behind other
        // callers.
        var exchangeStart = timing is null ? 0 : System.Diagnostics.Stopwatch.GetTimestamp();
        // Stamping happens before this wait, so online revisions are read from the map current
        // when the call started.
        await _exchangeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // One local copy is used for the whole exchange, so the pipe cannot change under it.
            var pipe = _pipe;
            // Thrown outside the inner try, so no DiagnosticFault is raised and there is no pipe
            // to dispose.
            if (pipe is null || !pipe.IsConnected)
                throw new IOException("Not connected to the service; call ConnectAsync first.");
            // The service closes an idle pipe; after that gap a broken pipe is expected.
            var mayBeIdleClosed = _time.GetElapsedTime(_lastActivity) >= ServiceIdleClose;

            try
            {
                // A write that fails partway goes to the catch below, which discards the pipe
                // whose stream is now out of step.
                await WriteFrameAsync(pipe, request, cancellationToken).ConfigureAwait(false);
                // A protobuf parse failure throws InvalidProtocolBufferException, which is an
                // IOException, so it also drops the pipe.
                var response = await ReadFrameAsync(pipe, cancellationToken, timing).ConfigureAwait(false);
                // The activity time is updated only after a full response has been read, so a
                // failed exchange does not reset the idle clock.
                _lastActivity = _time.GetTimestamp();
                // Error replies are reported but still returned. The framing is intact, so the
                // pipe stays connected and the caller's result check throws.
                if (response.ResultCase == ResponseEnvelope.ResultOneofCase.Error)
                    ReportDiagnosticFault(request, response.Error.Code);
                // Runs only after a full response, so failed exchanges record no exchange time.
                timing?.CompleteExchange(exchangeStart, System.Diagnostics.Stopwatch.GetTimestamp());
                return response;
            }
            catch (Exception ex) when (ex is IOException or OperationCanceledException)
            {
                // Only a broken pipe on a connection that was not idle is reported;
                // cancellation is not a fault.
                if (ex is IOException && !mayBeIdleClosed) ReportDiagnosticFault(request, null);
                // The pipe is cleared before it is disposed, so IsConnected and later exchanges
                // never see a stream that is being disposed.
                _pipe = null;
                // Disposal finishes before the exception is rethrown, still inside the lock, so no
                // other caller can use the pipe meanwhile.
                await pipe.DisposeAsync().ConfigureAwait(false);
                throw;
            }
        }
        finally
        {
            // Released on every path, including the not-connected throw and a rethrown IO failure.
            _exchangeLock.Release();
        }
    }

    /// <summary>
    /// Writes one frame: a 4-byte little-endian length, then the protobuf body. An empty body or
    /// one over MaxFrameBytes (1 MiB) is refused before anything is written, so the stream never
    /// gets a prefix without its body. For example, a 300-byte body is sent as 2C 01 00 00 followed
    /// by the 300 bytes.
    /// </summary>
    internal static async Task WriteFrameAsync(
        Stream pipe,
        RequestEnvelope request,
        CancellationToken cancellationToken)
    {
        // Serializing before the size check means an oversized request costs one allocation but
        // never a partial write.
        var body = request.ToByteArray();
        // An envelope always carries a protocol version and random ids, so a zero-length body
        // would also be refused by the service's reader.
        if (body.Length is 0 or > MaxFrameBytes)
            throw new InvalidOperationException($"Request frame out of bounds: {body.Length} bytes");

        var prefix = new byte[LengthPrefixBytes];
        // The maximum body of 1,048,576 bytes is written as 00 00 10 00.
        BinaryPrimitives.WriteUInt32LittleEndian(prefix, (uint)body.Length);

        await pipe.WriteAsync(prefix, cancellationToken).ConfigureAwait(false);
        await pipe.WriteAsync(body, cancellationToken).ConfigureAwait(false);
        // Flushing after both writes pushes the whole frame to the pipe before the response is
        // read.
        await pipe.FlushAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads one frame with the same layout. ReadExactlyAsync throws EndOfStreamException, which is
    /// an IOException, if the pipe closes mid-frame. The length is checked before the buffer is
    /// allocated, so a corrupt prefix cannot cause an allocation of up to 4 GiB.
    /// </summary>
    internal static async Task<ResponseEnvelope> ReadFrameAsync(
        Stream pipe,
        CancellationToken cancellationToken,
        FrameTiming? timing = null)
    {
        var prefix = new byte[LengthPrefixBytes];
        // A close before four bytes arrive throws EndOfStreamException, and ExchangeCoreAsync
        // treats that as a broken pipe.
        await pipe.ReadExactlyAsync(prefix, cancellationToken).ConfigureAwait(false);

        var length = BinaryPrimitives.ReadUInt32LittleEndian(prefix);
        // A zero length is refused too, because a valid response always has a body.
        if (length is 0 or > MaxFrameBytes)
            throw new InvalidDataException($"Response frame out of bounds: {length} bytes");

        var body = new byte[length];
        // Reads the whole body or throws, so a short read never reaches the parser.
        await pipe.ReadExactlyAsync(body, cancellationToken).ConfigureAwait(false);

        // Decode time is measured only when timing was requested, so the usual path skips the two
        // extra timestamp reads.
        if (timing is null)
            return ResponseEnvelope.Parser.ParseFrom(body);

        var decodeStart = System.Diagnostics.Stopwatch.GetTimestamp();
        var response = ResponseEnvelope.Parser.ParseFrom(body);
        // Decode time is measured with Stopwatch ticks, the same clock that CompleteExchange
        // receives.
        timing.RecordDecode(decodeStart, System.Diagnostics.Stopwatch.GetTimestamp());
        return response;
    }

    /// <summary>
    /// An Error result becomes a service exception that carries its code. Any other mismatched
    /// result case means the request and the response are out of step, and is reported as invalid
    /// data.
    /// </summary>
    private static Exception ToException(ResponseEnvelope response)
    {
        // Any other case, for example a reply for a different command, gives an
        // InvalidDataException naming the received case.
        return response.ResultCase == ResponseEnvelope.ResultOneofCase.Error
            ? new SoldaZaServiceException(response.Error)
            : new InvalidDataException($"Unexpected response type: {response.ResultCase}");
    }

    /// <summary>
    /// The lock is disposed first, so an exchange still waiting on it throws
    /// ObjectDisposedException instead of finding the pipe gone.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        // Does not take the lock, so it returns without waiting for an exchange in progress.
        _exchangeLock.Dispose();
        var pipe = _pipe;
        _pipe = null;
        // With no pipe it completes at once, so disposing a never-connected client does no IO.
        return pipe?.DisposeAsync() ?? ValueTask.CompletedTask;
    }
    /// <summary>
    /// Sends only the flag, with no entitlement. It has no deadline.
    /// </summary>
    public async Task<FeedbackConsentResult> SetFeedbackConsentAsync(bool enabled, CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.SetFeedbackConsent = new SetFeedbackConsentRequest { Enabled = enabled };
        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SetFeedbackConsent) throw ToException(response);
        return response.SetFeedbackConsent;
    }

    /// <summary>
    /// Checks run before an envelope is built, so a bad argument never touches the pipe. For
    /// example, maxEvents 0 or 33 throws, an empty id is accepted, and "abc" throws
    /// ArgumentException.
    /// </summary>
    public async Task<FeedbackDiagnosticsResult> GetFeedbackDiagnosticsAsync(
        string serviceInstanceId,
        ulong afterSequence,
        uint maxEvents,
        CancellationToken cancellationToken)
    {
        // Runs first so that the Length check below cannot fail on null.
        ArgumentNullException.ThrowIfNull(serviceInstanceId);
        // maxEvents must be between 1 and 32 inclusive. The instance id must be empty or a
        // hyphenated UUID such as "D" format.
        if (maxEvents is < 1 or > 32) throw new ArgumentOutOfRangeException(nameof(maxEvents));
        // "D" accepts 32 hex digits in the 8-4-4-4-12 hyphen pattern, so braced or unhyphenated
        // forms are refused.
        if (serviceInstanceId.Length != 0 && !Guid.TryParseExact(serviceInstanceId, "D", out _))
            throw new ArgumentException("Expected an empty instance or UUID.", nameof(serviceInstanceId));
        var request = NewEnvelope();
        request.GetFeedbackDiagnostics = new GetFeedbackDiagnosticsRequest
        {
            ServiceInstanceId = serviceInstanceId,
            AfterSequence = afterSequence,
            MaxEvents = maxEvents,
        };
        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.GetFeedbackDiagnostics) throw ToException(response);
        return response.GetFeedbackDiagnostics;
    }

    /// <summary>
    /// 0 until SetProductAccessContext runs. Several commands stamp it directly, and online
    /// stamping can replace it.
    /// </summary>
    private ulong _productAccessRevision;
    /// <summary>
    /// Empty until set. Only StampProductAccess sends it, which happens for monitor enabling and
    /// ultra boost.
    /// </summary>
    private ByteString _productEntitlement = ByteString.Empty;

    /// <summary>
    /// Stores the revision and a copy of the entitlement for later stamped requests. The caller's
    /// memory can be reused after this returns.
    /// </summary>
    public void SetProductAccessContext(ulong revision, ReadOnlyMemory<byte> entitlement)
    {
        // The two fields are written one after the other, with no lock.
        _productAccessRevision = revision;
        _productEntitlement = ByteString.CopyFrom(entitlement.Span);
    }

    /// <summary>
    /// A bounded read with no entitlement.
    /// </summary>
    public async Task<ProductAccessResult> GetProductAccessAsync(CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.GetProductAccess = new GetProductAccessRequest();
        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.GetProductAccess) throw ToException(response);
        return response.GetProductAccess;
    }

    /// <summary>
    /// The result does not update the stored context. SetProductAccessContext must be called
    /// separately for later stamped commands to carry the new revision.
    /// </summary>
    public async Task<ProductAccessResult> UpdateProductAccessAsync(
        ulong expectedRevision,
        ReadOnlyMemory<byte> entitlement,
        CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.UpdateProductAccess = new UpdateProductAccessRequest { ExpectedRevision = expectedRevision };
        request.Entitlement = ByteString.CopyFrom(entitlement.Span);
        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.UpdateProductAccess) throw ToException(response);
        return response.UpdateProductAccess;
    }

    /// <summary>
    /// The game is sent as a ProcessRef with no entitlement. The result uses the same type as
    /// ApplyBoostPlanAsync.
    /// </summary>
    public async Task<ApplyBoostPlanResult> ApplyBasicBoostAsync(uint pid, long startTime, CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.ApplyBasicBoost = new ApplyBasicBoostRequest { Game = new ProcessRef { Pid = pid, ProcessStartTime = startTime } };
        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.ApplyBasicBoost) throw ToException(response);
        return response.ApplyBasicBoost;
    }

    /// <summary>
    /// Only the game identity is sent. The result uses the same type as RevertBoostPlanAsync.
    /// </summary>
    public async Task<RevertBoostPlanResult> RevertProBoostAsync(uint pid, long startTime, CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.RevertProBoost = new RevertProBoostRequest { Game = new ProcessRef { Pid = pid, ProcessStartTime = startTime } };
        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.RevertProBoost) throw ToException(response);
        return response.RevertProBoost;
    }

    /// <summary>
    /// Sends the stored context, even if SetProductAccessContext was never called: in that case the
    /// revision is 0 and the entitlement is empty.
    /// </summary>
    private void StampProductAccess(RequestEnvelope request)
    {
        // Sets both fields together, replacing anything the caller stamped earlier on this
        // envelope.
        request.AccessRevision = _productAccessRevision;
        // ByteString is immutable, so the same stored instance can go into many envelopes.
        request.Entitlement = _productEntitlement;
    }


    /// <summary>
    /// Unlike CreateIndependentConnection, the sibling uses the system TimeProvider and not this
    /// client's.
    /// </summary>
    public SoldaZaPipeClient CreateSibling() => new(_pipeName);

    /// <summary>
    /// The caller builds the command and no access fields are added. It has no deadline.
    /// </summary>
    public async Task<GameTelemetryState> ConfigureGameTelemetryAsync(ConfigureGameTelemetryRequest command, CancellationToken token)
    { var request = NewEnvelope(); request.ConfigureGameTelemetry = command;
      var response = await ExchangeAsync(request, token).ConfigureAwait(false);
      if (response.ResultCase != ResponseEnvelope.ResultOneofCase.ConfigureGameTelemetry) throw ToException(response);
      return response.ConfigureGameTelemetry; }
    /// <summary>
    /// Same pattern as the configure call, with the observe case and no deadline.
    /// </summary>
    public async Task<GameTelemetryState> ObserveGameTelemetryAsync(ObserveGameTelemetryRequest command, CancellationToken token)
    { var request = NewEnvelope(); request.ObserveGameTelemetry = command;
      var response = await ExchangeAsync(request, token).ConfigureAwait(false);
      if (response.ResultCase != ResponseEnvelope.ResultOneofCase.ObserveGameTelemetry) throw ToException(response);
      return response.ObserveGameTelemetry; }
    /// <summary>
    /// Not a bounded read, so it has no deadline. It is in the polling list, though, so errors are
    /// not raised through DiagnosticFault.
    /// </summary>
    public async Task<GameTelemetryState> ReadGameTelemetryAsync(ReadGameTelemetryRequest command, CancellationToken token)
    { var request = NewEnvelope(); request.ReadGameTelemetry = command;
      var response = await ExchangeAsync(request, token).ConfigureAwait(false);
      if (response.ResultCase != ResponseEnvelope.ResultOneofCase.ReadGameTelemetry) throw ToException(response);
      return response.ReadGameTelemetry; }
    /// <summary>
    /// Same pattern with the complete case. Errors here are reported through DiagnosticFault.
    /// </summary>
    public async Task<GameTelemetryState> CompleteGameTelemetryAsync(CompleteGameTelemetryRequest command, CancellationToken token)
    { var request = NewEnvelope(); request.CompleteGameTelemetry = command;
      var response = await ExchangeAsync(request, token).ConfigureAwait(false);
      if (response.ResultCase != ResponseEnvelope.ResultOneofCase.CompleteGameTelemetry) throw ToException(response);
      return response.CompleteGameTelemetry; }

    /// <summary>
    /// Under online stamping the System-kind revision replaces whatever was set here, and the
    /// entitlement is cleared even for manual optimization. For example, Automatic false with a map
    /// entry (System, 0) → 5 sends revision 5 and no entitlement.
    /// </summary>
    public async Task<MemoryOptimizationResult> OptimizeMemoryAsync(OptimizeMemoryRequest command, ReadOnlyMemory<byte> entitlement, CancellationToken cancellationToken)
    {
        var request = NewEnvelope(); request.Entitlement = ByteString.CopyFrom(entitlement.Span); request.OptimizeMemory = command;
        // Only automatic optimization carries the stored revision. Manual optimization relies on
        // the entitlement alone.
        if (command.Automatic) request.AccessRevision = _productAccessRevision;
        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.OptimizeMemory) throw ToException(response);
        return response.OptimizeMemory;
    }

    /// <summary>
    /// Bounded. Note that the result case is MemoryOptimizationStatus, not
    /// GetMemoryOptimizationStatus.
    /// </summary>
    public async Task<MemoryOptimizationResult> GetMemoryOptimizationStatusAsync(CancellationToken cancellationToken)
    {
        var request = NewEnvelope(); request.GetMemoryOptimizationStatus = new GetMemoryOptimizationStatusRequest();
        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.MemoryOptimizationStatus) throw ToException(response);
        return response.MemoryOptimizationStatus;
    }

    /// <summary>
    /// The owner is sent as given, and the command is one of the early returns in online stamping.
    /// </summary>
    public async Task<MemoryOptimizationResult> StopMemoryOptimizationAsync(ProcessRef owner, CancellationToken cancellationToken)
    {
        var request = NewEnvelope(); request.StopMemoryOptimization = new StopMemoryOptimizationRequest { Owner = owner };
        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.StopMemoryOptimization) throw ToException(response);
        return response.StopMemoryOptimization;
    }

    /// <summary>
    /// A chunk of 262,144 bytes passes, and 262,145 throws. A declared total of 16,777,216 passes,
    /// and one byte more throws. Nothing is sent when a check fails.
    /// </summary>
    public async Task<NetAccelCatalogResult> NetAccelCatalogAsync(ReadOnlyMemory<byte> entitlement, NetAccelCatalogRequest command, CancellationToken token)
    {
        // The client refuses a chunk larger than 256 KiB, or a declared total larger than 16 MiB.
        // A 256 KiB chunk plus its envelope still fits within MaxFrameBytes.
        if (command.Data.Length > 256 * 1024 || command.TotalBytes > 16u * 1024 * 1024) throw new ArgumentOutOfRangeException(nameof(command));
        // Online stamping treats the catalog as Relay kind with relay 0, so it uses the lowest
        // relay's revision and drops this entitlement.
        var request = NewEnvelope(); request.Entitlement = ByteString.CopyFrom(entitlement.Span); request.NetAccelCatalog = command;
        var response = await ExchangeAsync(request, token).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.NetAccelCatalog) throw ToException(response);
        return response.NetAccelCatalog;
    }

    /// <summary>
    /// Null until SetOnlineContextRevisions first runs, and never set back to null. An empty policy
    /// list gives an empty map, which still turns on online stamping and yields revision 0.
    /// </summary>
    private IReadOnlyDictionary<(OnlineContextKind Kind, uint RelayId), ulong>? _onlineRevisions;

    /// <summary>
    /// Keeps only policies with time left and a nonzero revision. When several policies share a
    /// (Kind, RelayId) key, the last one in list order wins. The dictionary is swapped in with a
    /// single reference write, so readers see either the old map or the new one.
    /// </summary>
    public void SetOnlineContextRevisions(OnlineLicenseStatusResult status) =>
        _onlineRevisions = status.Policies.Where(p => p.RemainingMs > 0 && p.AccessRevision != 0)
            .GroupBy(p => (p.Kind, p.RelayId)).ToDictionary(g => g.Key, g => g.Last().AccessRevision);

    /// <summary>
    /// Chooses the revision of the matching online context from the map built by
    /// SetOnlineContextRevisions, and clears the entitlement for commands that belong to an online
    /// context. It does nothing until that map has been set. Commands that return early keep
    /// whatever access fields their caller stamped.
    /// </summary>
    internal void StampOnlineProductAccess(RequestEnvelope request)
    {
        // A single read of the field, so one map is used for the whole decision even if it is
        // replaced concurrently.
        var map = _onlineRevisions;
        if (map is null) return;
        // Unspecified and relay 0 are defaults that every stamping branch overwrites before the
        // lookup.
        var kind = OnlineContextKind.Unspecified; uint relay = 0;
        switch (request.CommandCase)
        {
            case RequestEnvelope.CommandOneofCase.ApplyBoostPlan:
            // Game-kind commands carry no relay, so they look up (Game, 0) exactly.
            case RequestEnvelope.CommandOneofCase.SetMonitorEnabled: kind = OnlineContextKind.Game; break;
            case RequestEnvelope.CommandOneofCase.OptimizeMemory:
            case RequestEnvelope.CommandOneofCase.SetBoostResourceProtection:
            // System-kind commands likewise look up (System, 0) exactly.
            case RequestEnvelope.CommandOneofCase.ApplyUltraBoost: kind = OnlineContextKind.System; break;
            case RequestEnvelope.CommandOneofCase.GpuCalibration:
            case RequestEnvelope.CommandOneofCase.GetMonitorState:
            case RequestEnvelope.CommandOneofCase.ReadMonitorSamples:
            case RequestEnvelope.CommandOneofCase.GetMemoryOptimizationStatus:
            // These five return just as the default does, and keep whatever access fields their
            // public method stamped.
            case RequestEnvelope.CommandOneofCase.StopMemoryOptimization: return;
            case RequestEnvelope.CommandOneofCase.SetNetAccelPinnedRelay: kind = OnlineContextKind.Relay; relay = request.SetNetAccelPinnedRelay.RelayId; break;
            case RequestEnvelope.CommandOneofCase.SwitchNetAccelFlow: kind = OnlineContextKind.Relay; relay = request.SwitchNetAccelFlow.RelayId; break;
            case RequestEnvelope.CommandOneofCase.SetNetAccelRegionRelay: kind = OnlineContextKind.Relay; relay = request.SetNetAccelRegionRelay.RelayId; break;
            case RequestEnvelope.CommandOneofCase.RetryNetAccelRelay:
                // These four relay cases take the relay id from their own command, so only a 0 id
                // falls back to the lowest relay.
                kind = OnlineContextKind.Relay; relay = request.RetryNetAccelRelay.RelayId; break;
            case RequestEnvelope.CommandOneofCase.SetNetAccelEnabled:
            case RequestEnvelope.CommandOneofCase.SetNetAccelOptions:
            case RequestEnvelope.CommandOneofCase.SetNetAccelPinnedFlow:
            // These commands carry no relay id, so they always take the lowest Relay-kind
            // revision.
            case RequestEnvelope.CommandOneofCase.NetAccelCatalog: kind = OnlineContextKind.Relay; break;
            default: return;
        }
        // This replaces the entitlement and revision that the public method stamped, because
        // StampOnlineProductAccess runs inside ExchangeCoreAsync after the envelope is built.
        request.Entitlement = ByteString.Empty;
        // A relay command with relay 0 names no relay, so it uses the revision of the lowest relay
        // id of that kind. For example, map entries for relays 7 and 3 give relay 3's revision. A
        // missing key or an empty map yields 0.
        request.AccessRevision = kind == OnlineContextKind.Relay && relay == 0
            ? map.Where(p => p.Key.Kind == kind).OrderBy(p => p.Key.RelayId).Select(p => p.Value).FirstOrDefault()
            : map.GetValueOrDefault((kind, relay));
    }

    /// <summary>
    /// The caller builds the command and no access fields are added. It has no deadline.
    /// </summary>
    public async Task<OnlineIdentityResult> PrepareOnlineIdentityAsync(PrepareOnlineIdentityRequest command, CancellationToken token)
    {
        var request = NewEnvelope(); request.PrepareOnlineIdentity = command;
        var response = await ExchangeAsync(request, token).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.PrepareOnlineIdentity) throw ToException(response);
        return response.PrepareOnlineIdentity;
    }
    /// <summary>
    /// Same pattern with the device proof case. It is not bounded.
    /// </summary>
    public async Task<DeviceProofResult> DeviceProofAsync(DeviceProofRequest command, CancellationToken token)
    {
        var request = NewEnvelope(); request.DeviceProof = command;
        var response = await ExchangeAsync(request, token).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.DeviceProof) throw ToException(response);
        return response.DeviceProof;
    }

    /// <summary>
    /// The returned status is not applied to the stored map here. SetOnlineContextRevisions takes
    /// it as a separate step.
    /// </summary>
    public async Task<OnlineLicenseStatusResult> AttachOnlineSessionAsync(AttachOnlineSessionRequest command, CancellationToken token)
    {
        var request = NewEnvelope(); request.AttachOnlineSession = command;
        var response = await ExchangeAsync(request, token).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.AttachOnlineSession) throw ToException(response);
        return response.AttachOnlineSession;
    }

    /// <summary>
    /// Returns the same status type as attach. Again, the map is not updated by this call.
    /// </summary>
    public async Task<OnlineLicenseStatusResult> DetachOnlineSessionAsync(DetachOnlineSessionRequest command, CancellationToken token)
    {
        var request = NewEnvelope(); request.DetachOnlineSession = command;
        var response = await ExchangeAsync(request, token).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.DetachOnlineSession) throw ToException(response);
        return response.DetachOnlineSession;
    }

    /// <summary>
    /// Bounded only when WaitMs is 0 and RetryConnection is false. Errors are never raised through
    /// DiagnosticFault.
    /// </summary>
    public async Task<OnlineLicenseStatusResult> GetOnlineLicenseStatusAsync(GetOnlineLicenseStatusRequest command, CancellationToken token)
    {
        var request = NewEnvelope(); request.GetOnlineLicenseStatus = command;
        var response = await ExchangeAsync(request, token).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.GetOnlineLicenseStatus) throw ToException(response);
        return response.GetOnlineLicenseStatus;
    }

    /// <summary>
    /// Returns a status result and, like attach, leaves _onlineRevisions untouched.
    /// </summary>
    public async Task<OnlineLicenseStatusResult> RequestOnlineContextAsync(RequestOnlineContextRequest command, CancellationToken token)
    {
        var request = NewEnvelope(); request.RequestOnlineContext = command;
        var response = await ExchangeAsync(request, token).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.RequestOnlineContext) throw ToException(response);
        return response.RequestOnlineContext;
    }
    
    
    /// <summary>
    /// Bounded unless RefreshLoad is set. It is in the polling list, so errors are not reported.
    /// </summary>
    public async Task<RelayCatalogResult> GetRelayCatalogAsync(GetRelayCatalogRequest command, CancellationToken token)
    { var request = NewEnvelope(); request.GetRelayCatalog = command; var response = await ExchangeAsync(request, token).ConfigureAwait(false);
      if (response.ResultCase != ResponseEnvelope.ResultOneofCase.GetRelayCatalog) throw ToException(response); return response.GetRelayCatalog; }
    /// <summary>
    /// A state-changing call with no deadline and no access fields.
    /// </summary>
    public async Task<RelayCatalogResult> SelectRelayCandidateAsync(SelectRelayCandidateRequest command, CancellationToken token)
    { var request = NewEnvelope(); request.SelectRelayCandidate = command; var response = await ExchangeAsync(request, token).ConfigureAwait(false);
      if (response.ResultCase != ResponseEnvelope.ResultOneofCase.SelectRelayCandidate) throw ToException(response); return response.SelectRelayCandidate; }
    /// <summary>
    /// Stamps the stored revision and the given entitlement. Online stamping replaces both, using
    /// an exact lookup on relayId, or the lowest relay when the id is 0.
    /// </summary>
    public async Task<NetAccelStateResult> RetryNetAccelRelayAsync(ReadOnlyMemory<byte> entitlement, uint relayId, CancellationToken cancellationToken)
    { var request = NewEnvelope(); request.AccessRevision = _productAccessRevision;
      request.Entitlement = ByteString.CopyFrom(entitlement.Span);
      request.RetryNetAccelRelay = new RetryNetAccelRelayRequest { RelayId = relayId };
      var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
      if (response.ResultCase != ResponseEnvelope.ResultOneofCase.RetryNetAccelRelay) throw ToException(response); return response.RetryNetAccelRelay; }

    /// <summary>
    /// Bounded and in the polling list. The result case is DesktopTelemetry, not
    /// GetDesktopTelemetry.
    /// </summary>
    public async Task<DesktopTelemetryResult> GetDesktopTelemetryAsync(
        bool includeCpuThermal, bool includeFrames, bool includeMemory, CancellationToken cancellationToken)
    {
        var request = NewEnvelope();
        request.GetDesktopTelemetry = new GetDesktopTelemetryRequest
        { IncludeCpuThermal = includeCpuThermal, IncludeFrames = includeFrames, IncludeMemory = includeMemory };
        var response = await ExchangeAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.ResultCase != ResponseEnvelope.ResultOneofCase.DesktopTelemetry) throw ToException(response);
        return response.DesktopTelemetry;
    }

    /// <summary>
    /// Sends the stored entitlement and revision through StampProductAccess. Once an online map
    /// exists, ExchangeCoreAsync replaces them with the System-kind revision and an empty
    /// entitlement.
    /// </summary>
    public async Task<UltraBoostState> ApplyUltraBoostAsync(CancellationToken token)
    { var request = NewEnvelope(); request.ApplyUltraBoost = new ApplyUltraBoostRequest();
      StampProductAccess(request);
      var response = await ExchangeAsync(request, token).ConfigureAwait(false);
      if (response.ResultCase != ResponseEnvelope.ResultOneofCase.ApplyUltraBoost) throw ToException(response);
      return response.ApplyUltraBoost; }
    /// <summary>
    /// Sends nothing besides the empty command, so reverting needs no stored context.
    /// </summary>
    public async Task<UltraBoostState> RevertUltraBoostAsync(CancellationToken token)
    { var request = NewEnvelope(); request.RevertUltraBoost = new RevertUltraBoostRequest();
      var response = await ExchangeAsync(request, token).ConfigureAwait(false);
      if (response.ResultCase != ResponseEnvelope.ResultOneofCase.RevertUltraBoost) throw ToException(response);
      return response.RevertUltraBoost; }
    /// <summary>
    /// Bounded and not in the polling list, so an error reply is still raised through
    /// DiagnosticFault.
    /// </summary>
    public async Task<UltraBoostState> GetUltraBoostStateAsync(CancellationToken token)
    { var request = NewEnvelope(); request.GetUltraBoostState = new GetUltraBoostStateRequest();
      var response = await ExchangeAsync(request, token).ConfigureAwait(false);
      if (response.ResultCase != ResponseEnvelope.ResultOneofCase.GetUltraBoostState) throw ToException(response);
      return response.GetUltraBoostState; }
}
