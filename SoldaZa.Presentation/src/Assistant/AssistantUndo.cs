/*
 * Pairs a description with a cancellable async operation that returns a string.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SoldaZa.Presentation.Assistant;

public sealed record AssistantUndo(string Description,
    Func<CancellationToken, Task<string>> RunAsync);
