/*
 * Checks assistant rules that need no service. It covers AssistantRedactor's masking and length
 * limit, and how AssistantToolCatalog.Parse rejects or normalizes tool calls. It also checks that
 * a confirmation card is decided once, and how AssistantResultRow offers undo.
 */
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Assistant;

namespace SoldaZa.Tests.Assistant;

public class AssistantRuleTests
{
    [Fact]
    public void Redaction_strips_private_data_before_sending()
    {
        var redactor = new AssistantRedactor(["DESKTOP-KAYA", "ay", "mehmet"]);
        // Each private value becomes its tag, while the short term ay inside okay is kept. Since
        // the limit equals this text's length, the rest is cut and …[truncated] appended.
        const string redacted = @"C:\Users\<user>\AppData crashed on <redacted>; mail <email> from <ip> " +
            @"via \\<host>\share, mac <mac>, ipv6 <ip>, say okay";

        var text = redactor.Redact(
            @"C:\Users\mehmet\AppData crashed on DESKTOP-KAYA; mail mehmet@example.org from 192.168.1.20 " +
            @"via \\fileserver\share, mac 00:1A:2B:3C:4D:5E, ipv6 fe80::1, say okay and the rest", redacted.Length);

        Assert.Equal(redacted + "…[truncated]", text);
    }

    [Theory]
    [InlineData("delete_everything", "{}", "unknown_tool")]
    [InlineData("set_app_priority", """{"app":"chrome","priority":"realtime"}""", "invalid_priority")]
    [InlineData("set_app_priority", """{"app":"C:\\x\\chrome.exe","priority":"high"}""", "invalid_app")]
    [InlineData("get_status", """{"verbose":true}""", "unexpected_argument")]
    [InlineData("list_top_memory_processes", """{"limit":16}""", "invalid_limit")]
    [InlineData("close_processes", """{"processes":[]}""", "invalid_process_count")]
    [InlineData("get_app_rules", "[1]", "arguments_not_object")]
    public void A_malformed_tool_call_never_becomes_a_proposal(string name, string arguments, string error)
    {
        // Every case here yields no request and the given error code, so the tool is never
        // proposed.
        var parse = AssistantToolCatalog.Parse(name, arguments);

        Assert.Null(parse.Request);
        Assert.Equal(error, parse.Error);
    }

    [Fact]
    public void A_valid_tool_call_is_normalized_and_only_changes_are_mutating()
    {
        // The app name is trimmed, lowercased and given .exe.
        var priority = AssistantToolCatalog.Parse("set_app_priority", """{"app":" Chrome ","priority":"below_normal"}""").Request!;
        // Two entries with the same pid collapse into the first, with .exe added to its name.
        var close = AssistantToolCatalog.Parse("close_processes", """{"processes":[{"pid":7,"name":"a"},{"pid":7,"name":"b"}]}""").Request!;

        Assert.Equal(("chrome.exe", PriorityClass.BelowNormal, true), (priority.App, priority.Priority, priority.IsMutating));
        Assert.Equal([new AssistantProcessTarget(7, "a.exe")], close.Processes);
        // get_status accepts empty arguments and is not mutating.
        Assert.False(AssistantToolCatalog.Parse("get_status", "").Request!.IsMutating);
    }

    [Fact]
    public async Task A_proposal_card_is_decided_once()
    {
        var proposal = new AssistantProposal { Request = new("disable_gpu_overclock"), Title = "GPU" };
        var applied = new AssistantConfirmationRow(proposal);
        var cancelled = new AssistantConfirmationRow(proposal);

        // Abandon after Apply does not change the decision: it stays true and Applying, and Cancel
        // is disabled.
        applied.ApplyCommand.Execute(null);
        applied.Abandon();
        cancelled.CancelCommand.Execute(null);

        Assert.True(await applied.Decision);
        Assert.Equal(AssistantDecision.Applying, applied.DecisionState);
        Assert.False(applied.CancelCommand.CanExecute(null));
        Assert.False(await cancelled.Decision);
        Assert.Equal(AssistantDecision.Cancelled, cancelled.DecisionState);
    }

    [Fact]
    public async Task A_failed_undo_stays_offered_and_a_done_undo_is_not_offered_again()
    {
        // The first undo reports failure and the second success.
        var results = new Queue<bool>([false, true]);
        var row = new AssistantResultRow("Chrome set to Below normal",
            new AssistantUndo("Chrome priority", _ => Task.FromResult("undone")), _ => Task.FromResult(results.Dequeue()));

        // A failed undo stays offered with an error, while the successful one clears the error and
        // is not offered again.
        await row.UndoCommand.ExecuteAsync(null);
        Assert.True(row.CanUndo);
        Assert.NotEmpty(row.UndoError);

        await row.UndoCommand.ExecuteAsync(null);
        Assert.False(row.CanUndo);
        Assert.Empty(row.UndoError);
        Assert.False(new AssistantResultRow("read only", null, _ => Task.FromResult(true)).HasUndo);
    }
}
