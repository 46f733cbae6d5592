/*
 * Starts ServiceStandIn on a pipe named with a new GUID and connects SoldaZaPipeClient to it
 * before each test. xUnit creates a new instance for each test, so each test has its own service
 * and pipe. DisposeAsync closes the client, then cancels the token and awaits the service task.
 * The tests cover process listing, setting and reading back a priority, identity checks by pid and
 * start time, and refusal of licence and paid commands.
 */
using System.Diagnostics;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Service;

namespace SoldaZa.Tests.Service;

/// <summary>
/// The project's own pipe client against the service stand-in, started in-process on a pipe of its own.
/// </summary>
public sealed class ServiceStandInTests : IAsyncLifetime
{
    private readonly CancellationTokenSource _stop = new();
    /// <summary>
    /// The GUID suffix keeps this pipe apart from pipes opened by other test classes running in
    /// parallel.
    /// </summary>
    private readonly string _pipeName = "SoldaZa.Tests." + Guid.NewGuid().ToString("N");
    /// <summary>
    /// Starts out as a completed task, so the field is never null.
    /// </summary>
    private Task _service = Task.CompletedTask;
    private SoldaZaPipeClient _client = null!;

    public async Task InitializeAsync()
    {
        _service = ServiceStandIn.RunAsync(_pipeName, _stop.Token);
        _client = new SoldaZaPipeClient(_pipeName);
        // Allows ten seconds for the in-process service to open its pipe and accept the
        // connection.
        await _client.ConnectAsync(TimeSpan.FromSeconds(10), CancellationToken.None);
    }

    public async Task DisposeAsync()
    {
        await _client.DisposeAsync();
        _stop.Cancel();
        await _service;
    }

    [Fact]
    public async Task The_process_list_holds_this_process_and_a_priority_set_on_it_is_reported_back()
    {
        using var self = Process.GetCurrentProcess();
        var list = await _client.ListProcessesAsync(CancellationToken.None);
        var me = Assert.Single(list.Processes, p => p.Pid == (uint)self.Id);
        // The start time is compared as a UTC FILETIME value, the form the service reports it in.
        Assert.Equal(self.StartTime.ToUniversalTime().ToFileTimeUtc(), me.StartTime);
        Assert.Equal(self.ProcessName, me.Name);

        // Setting the priority takes the pid together with its start time, and no entitlement is
        // passed.
        var set = await _client.SetPriorityAsync(me.Pid, me.StartTime, PriorityClass.BelowNormal, ReadOnlyMemory<byte>.Empty, CancellationToken.None);
        var state = await _client.GetProcessStateAsync(me.Pid, me.StartTime, CancellationToken.None);

        Assert.Equal(PriorityClass.BelowNormal, set.Applied);
        Assert.Equal(PriorityClass.BelowNormal, state.Priority);
        // The new priority must also show in a fresh process listing, not only in the per-process
        // state.
        Assert.Equal(PriorityClass.BelowNormal, (await _client.ListProcessesAsync(CancellationToken.None)).Processes.Single(p => p.Pid == me.Pid).Priority);
    }

    [Fact]
    public async Task An_unknown_process_and_a_wrong_start_time_are_refused()
    {
        using var self = Process.GetCurrentProcess();
        var start = self.StartTime.ToUniversalTime().ToFileTimeUtc();

        var missing = await Assert.ThrowsAsync<SoldaZaServiceException>(() =>
            _client.SetPriorityAsync(int.MaxValue, start, PriorityClass.High, ReadOnlyMemory<byte>.Empty, CancellationToken.None));
        var reused = await Assert.ThrowsAsync<SoldaZaServiceException>(() =>
            _client.GetProcessStateAsync((uint)self.Id, start + 1, CancellationToken.None));

        Assert.Equal(ErrorCode.ProcessNotFound, missing.Code);
        Assert.Equal(ErrorCode.ProcessIdentityMismatch, reused.Code);
    }

    [Fact]
    public async Task Licence_commands_and_paid_features_are_refused()
    {
        // The licence commands are only required to throw, and no code is checked for them.
        await Assert.ThrowsAsync<SoldaZaServiceException>(() => _client.GetProductAccessAsync(CancellationToken.None));
        await Assert.ThrowsAsync<SoldaZaServiceException>(() =>
            _client.GetOnlineLicenseStatusAsync(new GetOnlineLicenseStatusRequest(), CancellationToken.None));
        var paid = await Assert.ThrowsAsync<SoldaZaServiceException>(() => _client.ApplyUltraBoostAsync(CancellationToken.None));
        Assert.Equal(ErrorCode.FeatureNotLicensed, paid.Code);
    }
}
