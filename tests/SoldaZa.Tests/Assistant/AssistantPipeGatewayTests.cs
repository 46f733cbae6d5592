using System.Diagnostics;
using SoldaZa.Contracts.V1;
using SoldaZa.IpcClient;
using SoldaZa.Presentation.Assistant;
using SoldaZa.Service;

namespace SoldaZa.Tests.Assistant;

public class AssistantPipeGatewayTests
{
    /// <summary>The assistant's tool calls through its pipe gateway, against the service stand-in.</summary>
    [Fact]
    public async Task A_rule_and_a_priority_change_go_through_the_service_and_back()
    {
        using var stop = new CancellationTokenSource();
        var pipe = "SoldaZa.Tests.Assistant." + Guid.NewGuid().ToString("N");
        var service = ServiceStandIn.RunAsync(pipe, stop.Token);
        var client = new SoldaZaPipeClient(pipe);
        var connected = false;
        var gateway = new PipeAssistantSystemGateway(client, async token =>
        {
            if (!connected) await client.ConnectAsync(TimeSpan.FromSeconds(10), token);
            connected = true;
        });
        using var self = Process.GetCurrentProcess();
        try
        {
            var saved = await gateway.UpsertRuleAsync(new Rule { MatchName = "spotify.exe", Enabled = true, Priority = PriorityClass.BelowNormal }, default);
            var me = (await gateway.ListProcessesAsync(default)).Single(p => p.Pid == (uint)self.Id);
            await gateway.SetPriorityAsync(me, PriorityClass.BelowNormal, default);

            Assert.Equal(saved.RuleId, Assert.Single(await gateway.ListRulesAsync(default)).RuleId);
            Assert.Equal(PriorityClass.BelowNormal, (await gateway.ListProcessesAsync(default)).Single(p => p.Pid == me.Pid).Priority);
            await gateway.DeleteRuleAsync(saved.RuleId, default);
            Assert.Empty(await gateway.ListRulesAsync(default));
            var refused = await Assert.ThrowsAsync<SoldaZaServiceException>(() => gateway.SetPriorityAsync(me with { StartTime = me.StartTime + 1 }, PriorityClass.High, default));
            Assert.Equal(ErrorCode.ProcessIdentityMismatch, refused.Code);
        }
        finally
        {
            await client.DisposeAsync();
            stop.Cancel();
            await service;
        }
    }
}
