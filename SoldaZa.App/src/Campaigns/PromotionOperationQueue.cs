namespace SoldaZa.App.Campaigns;

/// <summary>
/// Runs queued operations one after another, in the order they were enqueued. A failed or
/// cancelled operation does not stop the ones behind it; its own task carries the failure.
/// </summary>
sealed class PromotionOperationQueue
{
    readonly object gate = new();
    Task tail = Task.CompletedTask;

    public Task Enqueue(Func<Task> operation)
        => Enqueue(async () => { await operation(); return true; });

    public Task<T> Enqueue<T>(Func<Task<T>> operation)
    {
        lock (gate)
        {
            var previous = tail;
            var next = RunAfterAsync(previous, operation);
            tail = next.ContinueWith(static _ => { }, CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            return next;
        }
    }

    static async Task<T> RunAfterAsync<T>(Task previous, Func<Task<T>> operation)
    {
        // The tail never faults (see the continuation above), so this only waits for its turn; the
        // operation then runs in the caller's context, as the coordinator's account reads expect.
        await previous;
        return await operation();
    }
}
