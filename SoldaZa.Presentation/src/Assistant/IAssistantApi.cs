/*
 * The chat endpoint the assistant calls, sending a request within a session and returning the
 * reply.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using SoldaZa.Presentation.Accounts;

namespace SoldaZa.Presentation.Assistant;

public interface IAssistantApi : IDisposable
{
    Task<AssistantReply> ChatAsync(AssistantSession session, AssistantChatRequest request, CancellationToken token);
}
