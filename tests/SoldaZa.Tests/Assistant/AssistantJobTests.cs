/*
 * Runs the assistant chat end to end. Service is an HttpMessageHandler that answers each chat
 * request with the next queued reply. Tool calls go through PipeAssistantSystemGateway to the pipe
 * client of StandInConnection, so a test can read rules and priorities back afterwards. Assistant
 * wires the view model, conversation and Host together. A mutating tool call shows a confirmation
 * card, and CardAsync waits for it while the send is still pending, so the test can press Apply or
 * Cancel. Further tests cover rejections, the balloon, the API's transport checks and the dev
 * session override.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation;
using SoldaZa.Presentation.Assistant;

namespace SoldaZa.Tests.Assistant;

public class AssistantJobTests
{
    /// <summary>
    /// A plain message reply with no tool calls, which ends the turn with the text Done.
    /// </summary>
    private const string Final = """{"type":"message","content":"Done.","tool_calls":[],"tool_rounds_remaining":6,"limit_reached":false,"usage":null}""";

    /// <summary>
    /// Builds a reply with one tool call whose id is c1. The arguments are serialized again, so
    /// they arrive as a JSON string, not a nested object.
    /// </summary>
    private static string Call(string name, string arguments) =>
        $$"""{"type":"tool_calls","content":null,"tool_calls":[{"id":"c1","name":"{{name}}","arguments":{{System.Text.Json.JsonSerializer.Serialize(arguments)}}}],"tool_rounds_remaining":7,"limit_reached":false,"usage":null}""";

    private sealed class Service(params (HttpStatusCode Status, string Body)[] replies) : HttpMessageHandler
    {
        /// <summary>
        /// Replies are used in queue order, one per request, and a request beyond them makes
        /// Dequeue throw.
        /// </summary>
        private readonly Queue<(HttpStatusCode, string)> _replies = new(replies);
        public List<(HttpRequestMessage Request, string Body)> Requests { get; } = [];

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            Requests.Add((request, await request.Content!.ReadAsStringAsync(token)));
            var (status, body) = _replies.Dequeue();
            return new HttpResponseMessage(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        }
    }

    /// <summary>What MainViewModel is to the assistant: its host, its app context and its settings store.</summary>
    private sealed class Host : IAssistantHost, IAssistantAppContext, IAsyncDisposable
    {
        public int Upgrades, Accounts;
        public StandInConnection Service = null!;
        public PipeAssistantSystemGateway Gateway = null!;
        /// <summary>
        /// Each Host gets its own settings file under a random temp name, deleted in DisposeAsync.
        /// </summary>
        public readonly UiSettingsStore Store = new(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json"));
        public void RequestAssistantUpgrade() => Upgrades++;
        public void OpenAccount() => Accounts++;
        public AssistantStatusSnapshot CaptureStatus() => new(false, false, null, false, false, null, "pro", SkipGpuTuning);
        public IReadOnlyList<ActionLogEntry> RecentActions(int limit) => [];
        public bool SupportsGpuPreference => true;
        public bool SkipGpuTuning { get; set; }
        public void RecordAction(string processName, string actionKey, string detail) { }
        public void RulesChanged() { }

        /// <summary>
        /// Loads, changes only the icon position and saves, so other stored settings are kept.
        /// </summary>
        public void SaveIconPosition(AssistantIconPositionSettings position)
        {
            var settings = Store.Load();
            settings.AssistantIcon = position;
            Store.TrySave(settings);
        }

        public async ValueTask DisposeAsync()
        {
            await Service.DisposeAsync();
            File.Delete(Store.FilePath);
        }
    }

    /// <summary>The chat joined as MainViewModel.CreateAssistant joins it, over the service stand-in's pipe.</summary>
    private static async Task<(AssistantViewModel Chat, AssistantConversation Conversation, Host Host)> Assistant(
        HttpMessageHandler service, bool signedIn = true)
    {
        // The connection is started first because the gateway, and through it the executor, work
        // over its Client.
        var host = new Host { Service = await StandInConnection.StartAsync() };
        host.Gateway = new PipeAssistantSystemGateway(host.Service.Client, _ => Task.CompletedTask);
        var executor = new AssistantToolExecutor(host.Gateway, host, new AssistantRedactor([]));
        // When signedIn is false the session factory returns null. The session URI's path is not
        // used: the first test expects requests at /api/v1/assistant/chat on its host.
        var conversation = new AssistantConversation(new AssistantApi(service),
            () => signedIn ? new AssistantSession("token-1", 1, new Uri("https://assistant.example.test/ignored")) : null,
            null, executor, () => "en");
        return (new AssistantViewModel(conversation, host, null), conversation, host);
    }

    private static async Task<AssistantConfirmationRow> CardAsync(AssistantViewModel chat)
    {
        // Polls every 10 ms at most 500 times, about 5 s. Single then throws if no card, or more
        // than one, appeared.
        for (var i = 0; i < 500 && !chat.Rows.OfType<AssistantConfirmationRow>().Any(); i++) await Task.Delay(10);
        return chat.Rows.OfType<AssistantConfirmationRow>().Single();
    }

    [Fact]
    public async Task A_proposal_applied_from_the_chat_changes_the_rule_and_undo_puts_it_back()
    {
        using var self = Process.GetCurrentProcess();
        var service = new Service((HttpStatusCode.OK, Call("set_app_priority", $$"""{"app":"{{self.ProcessName}}","priority":"below_normal"}""")), (HttpStatusCode.OK, Final));
        var (chat, conversation, host) = await Assistant(service);
        await using var _ = host;
        // Reads this process's live priority from the gateway's process list, matched by pid.
        async Task<PriorityClass> Mine() => (await host.Gateway.ListProcessesAsync(default)).Single(p => p.Pid == (uint)self.Id).Priority;
        var before = await Mine();
        chat.InputText = "My game stutters";

        // Not awaited yet: the send waits on the card, and only pressing Apply lets it finish.
        var send = chat.SendCommand.ExecuteAsync(null);
        (await CardAsync(chat)).ApplyCommand.Execute(null);
        await send;

        var (first, body) = service.Requests[0];
        Assert.Equal(("https://assistant.example.test/api/v1/assistant/chat", "token-1"), (first.RequestUri!.AbsoluteUri, first.Headers.Authorization!.Parameter));
        Assert.Contains("\"locale\":\"en\"", body);
        // The second request returns the tool result under the call's id c1.
        Assert.Contains("\"tool_call_id\":\"c1\"", service.Requests[1].Body);
        Assert.Equal("Done.", chat.Rows.OfType<AssistantMessageRow>().Last().Text);
        // Applying both stores one rule and changes the running process's priority.
        Assert.Equal(PriorityClass.BelowNormal, Assert.Single(await host.Gateway.ListRulesAsync(default)).Priority);
        Assert.Equal(PriorityClass.BelowNormal, await Mine());

        // Undo removes the rule and restores the earlier priority, and the undo is no longer
        // offered.
        await chat.PendingUndos.Single().UndoCommand.ExecuteAsync(null);

        Assert.Empty(await host.Gateway.ListRulesAsync(default));
        Assert.Equal(before, await Mine());
        Assert.False(chat.HasPendingUndos);

        // A new chat clears both the rows and the conversation history.
        chat.NewChatCommand.Execute(null);
        Assert.True(chat.IsEmpty);
        Assert.Empty(conversation.History);
    }

    [Fact]
    public async Task A_cancelled_proposal_changes_nothing_and_stop_ends_a_waiting_turn()
    {
        // The third reply is a second proposal, answered by neither Apply nor Cancel but by Stop.
        var service = new Service((HttpStatusCode.OK, Call("disable_gpu_overclock", "{}")), (HttpStatusCode.OK, Final),
            (HttpStatusCode.OK, Call("set_app_priority", """{"app":"chrome","priority":"idle"}""")));
        var (chat, conversation, host) = await Assistant(service);
        await using var _ = host;

        var ask = chat.AskSuggestionCommand.ExecuteAsync("My GPU crashes");
        (await CardAsync(chat)).CancelCommand.Execute(null);
        await ask;
        // Cancelling the card sends cancelled_by_user as the tool result in the next request.
        Assert.Contains("cancelled_by_user", service.Requests[1].Body);

        chat.NewChatCommand.Execute(null);
        var stopped = chat.AskSuggestionCommand.ExecuteAsync("Slow Chrome down");
        await CardAsync(chat);
        // Stopping while the second card waits ends the turn with a notice row and records
        // cancelled_by_user in the history. Neither proposal changed GPU tuning or rules.
        chat.StopCommand.Execute(null);
        await stopped;

        Assert.False(chat.IsBusy);
        Assert.IsType<AssistantNoticeRow>(chat.Rows.Last());
        Assert.Contains("cancelled_by_user", conversation.History.Last().Content);
        Assert.False(host.SkipGpuTuning);
        Assert.Empty(await host.Gateway.ListRulesAsync(default));
    }

    [Fact]
    public async Task Closing_a_protected_process_is_refused_without_a_card()
    {
        // csrss is refused at once: the model hears critical_system_process and no card is shown.
        var service = new Service((HttpStatusCode.OK, Call("close_processes", """{"processes":[{"pid":4113,"name":"csrss"}]}""")), (HttpStatusCode.OK, Final));
        var (chat, _, host) = await Assistant(service);
        await using var _ = host;

        await chat.AskSuggestionCommand.ExecuteAsync("Free some memory");

        Assert.Contains("critical_system_process", service.Requests[1].Body);
        Assert.Empty(chat.Rows.OfType<AssistantConfirmationRow>());
    }

    [Fact]
    public async Task Closing_a_running_process_through_its_card_tells_the_model_it_was_applied()
    {
        // A sleep process gives a real target that can be closed.
        using var sleeper = Process.Start("sleep", "60");
        var service = new Service((HttpStatusCode.OK, Call("close_processes", $$"""{"processes":[{"pid":{{sleeper.Id}},"name":"sleep"}]}""")), (HttpStatusCode.OK, Final));
        var (chat, conversation, host) = await Assistant(service);
        await using var _ = host;

        var ask = chat.AskSuggestionCommand.ExecuteAsync("Free some memory");
        (await CardAsync(chat)).ApplyCommand.Execute(null);
        await ask;
        sleeper.Kill();

        Assert.Contains("\"applied\":true", conversation.History.Single(message => message.Role == "tool").Content);
    }

    [Fact]
    public async Task A_pro_rejection_locks_the_chat_and_the_prompts_reach_the_host()
    {
        // A 403 with code assistant.pro_required locks the chat and marks Pro as required.
        var (chat, _, host) = await Assistant(new Service((HttpStatusCode.Forbidden, """{"code":"assistant.pro_required"}""")));
        await using var _ = host;
        await chat.AskSuggestionCommand.ExecuteAsync("Hi");
        // No replies are queued, so the signed-out turn is expected to end before any request.
        var (signedOut, _, signedOutHost) = await Assistant(new Service(), signedIn: false);
        await using var __ = signedOutHost;
        await signedOut.AskSuggestionCommand.ExecuteAsync("Hi");

        Assert.True(chat.IsLocked);
        Assert.Equal(AssistantAccess.ProRequired, chat.IntroAccess);
        Assert.False(chat.AskSuggestionCommand.CanExecute("Hi"));
        Assert.True(signedOut.IsSignedOut);
        chat.UpgradeCommand.Execute(null);
        chat.SignInCommand.Execute(null);
        Assert.Equal((1, 1), (host.Upgrades, host.Accounts));
    }

    [Fact]
    public async Task The_balloon_opens_closes_hands_over_to_the_page_and_forgets_its_position()
    {
        var (chat, _, host) = await Assistant(new Service());
        await using var _ = host;
        // The position is stored before the balloon is built, so the reset below has something to
        // clear.
        host.SaveIconPosition(new AssistantIconPositionSettings { Horizontal = 10, Vertical = 20 });
        var balloon = new AssistantBalloonViewModel(chat, () => "Overview", AppSection.Overview,
            host.Store.Load().AssistantIcon, host.SaveIconPosition);
        var pageOpened = 0;
        balloon.OpenPageRequested += (_, _) => pageOpened++;

        // The chat has no page context until the balloon opens, then reports the current page's
        // name.
        Assert.Null(chat.PageContextProvider!());
        balloon.ToggleCommand.Execute(null);
        Assert.Equal("Overview", chat.PageContextProvider!());
        balloon.OpenPageCommand.Execute(null);
        Assert.Equal((false, 1), (balloon.IsOpen, pageOpened));
        // Reset clears the stored position and then disables itself.
        balloon.ResetIconPositionCommand.Execute(null);
        Assert.Null(host.Store.Load().AssistantIcon);
        Assert.False(balloon.ResetIconPositionCommand.CanExecute(null));

        // On the Assistant section the toggle leaves the balloon closed.
        balloon.OnSectionChanged(AppSection.Assistant);
        balloon.ToggleCommand.Execute(null);
        Assert.False(balloon.IsOpen);
    }

    [Fact]
    public async Task The_api_refuses_plain_http_and_overlong_replies_before_acting()
    {
        // Final with five get_status calls in place of its empty list, a reply the API is expected
        // to refuse.
        var tooMany = Final.Replace("\"tool_calls\":[]", "\"tool_calls\":[" + string.Join(",", Enumerable.Range(1, 5).Select(i => $$"""{"id":"c{{i}}","name":"get_status","arguments":"{}"}""")) + "]");
        var service = new Service((HttpStatusCode.OK, tooMany));
        using var api = new AssistantApi(service);
        var request = new AssistantChatRequest("en", [AssistantWireMessage.FromUser("hi")]);

        // An http origin fails before sending, since no request reaches the handler.
        var plain = await Assert.ThrowsAsync<AssistantException>(() => api.ChatAsync(new("t", 1, new Uri("http://assistant.example.test")), request, default));
        Assert.Empty(service.Requests);
        // The same request over https reaches the handler, and its five-call reply fails as
        // InvalidResponse.
        var overlong = await Assert.ThrowsAsync<AssistantException>(() => api.ChatAsync(new("t", 1, new Uri("https://assistant.example.test")), request, default));

        Assert.Equal((AssistantFailure.InvalidResponse, AssistantFailure.InvalidResponse), (plain.Failure, overlong.Failure));
    }

    [Fact]
    public void The_dev_session_is_read_only_in_a_dev_build_with_both_variables()
    {
        var tokenFile = Path.GetTempFileName();
        File.WriteAllText(tokenFile, "dev-token\n");
        Environment.SetEnvironmentVariable(AssistantDevOverride.OriginVariable, "http://127.0.0.1:5000");
        try
        {
            // With only the origin variable set there is no session.
            Assert.Null(AssistantDevOverride.Session());
            Environment.SetEnvironmentVariable(AssistantDevOverride.TokenFileVariable, tokenFile);
            // With both variables set, the token is read without its trailing line break, but only
            // in a dev build.
            Assert.Equal(DevMode.IsDevBuild ? "dev-token" : null, AssistantDevOverride.Session()?.AccessToken);
        }
        finally
        {
            // Environment variables are process-wide, so both are cleared even when an assertion
            // fails.
            Environment.SetEnvironmentVariable(AssistantDevOverride.OriginVariable, null);
            Environment.SetEnvironmentVariable(AssistantDevOverride.TokenFileVariable, null);
            File.Delete(tokenFile);
        }
    }
}
