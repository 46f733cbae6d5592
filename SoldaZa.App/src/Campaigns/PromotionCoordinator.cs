/*
 * Keeps a promotion service bound to the current account and opens issued promotion links in the
 * browser. The account delegate is read again at each step, so work started for one account is
 * dropped if the identity or generation has moved on. Binding and issuing both go through one
 * operation queue. Bind failures are swallowed, while open failures call showFailure only for a
 * still-current account.
 */
using SoldaZa.Campaigns;

namespace SoldaZa.App.Campaigns;

sealed class PromotionCoordinator : IDisposable
{
    readonly Func<PromotionAccountState> account;
    readonly Func<Uri, Uri, PromotionClient> createClient;
    readonly Action<Uri> openBrowser;
    readonly Action showFailure;
    readonly PromotionOperationQueue queue = new();
    readonly CancellationTokenSource lifetime = new();
    /// <summary>
    /// synchronized is the identity last bound; pending is the identity whose bind is queued, which
    /// stops duplicate queueing.
    /// </summary>
    PromotionAccountIdentity? synchronized;
    PromotionAccountIdentity? pending;
    bool opening;
    bool closed;

    public PromotionCoordinator(
        Func<PromotionAccountState> account,
        Func<Uri, Uri, PromotionClient> createClient,
        Action<Uri> openBrowser,
        Action showFailure)
        => (this.account, this.createClient, this.openBrowser, this.showFailure) =
            (account, createClient, openBrowser, showFailure);

    public Task AccountChangedAsync()
    {
        var state = account();
        if (closed || !CanIssue(state) || synchronized == state.Identity ||
            pending == state.Identity)
            return Task.CompletedTask;
        synchronized = null;
        pending = state.Identity;
        return queue.Enqueue(() => SynchronizeAsync(state));
    }

    async Task SynchronizeAsync(PromotionAccountState state)
    {
        try
        {
            // The queued bind can run later, so it rechecks that the account is still the same and
            // still able to issue.
            if (closed || account().Identity != state.Identity || !CanIssue(account()))
                return;
            using var client = createClient(state.Identity.Api, state.Identity.Site);
            await client.BindAccountAsync(state.AccessToken!, lifetime.Token);
            if (account().Identity == state.Identity) synchronized = state.Identity;
        }
        catch (Exception)
        {
        }
        finally
        {
            // Clearing pending without setting synchronized lets a later AccountChangedAsync retry
            // after a failure.
            if (pending == state.Identity) pending = null;
        }
    }

    public async Task OpenAsync(string locale)
    {
        // While one open is in flight, further calls return at once.
        if (opening || closed) return;
        opening = true;
        var state = account();
        try
        {
            if (!CanIssue(state))
                throw new PromotionException(PromotionFailure.Unavailable);
            var link = await queue.Enqueue(async () =>
            {
                if (!IsCurrent(state) || !CanIssue(account())) return null;
                using var client = createClient(state.Identity.Api, state.Identity.Site);
                return await client.IssueAsync("free", locale, state.AccessToken!,
                    lifetime.Token);
            });
            if (link is not null && IsCurrent(state) && CanIssue(account()))
                openBrowser(link);
        }
        catch (OperationCanceledException) when (closed)
        {
        }
        catch (Exception)
        {
            if (IsCurrent(state)) showFailure();
        }
        finally { opening = false; }
    }

    /// <summary>
    /// Blocks while the account is busy, interactive or restoring, and when a session exists
    /// without an access token.
    /// </summary>
    static bool CanIssue(PromotionAccountState state)
        => !state.IsBusy && !state.IsInteractive && !state.IsRestorePending &&
            (!state.HasSession || state.AccessToken is not null);

    bool IsCurrent(PromotionAccountState state)
    {
        var current = account();
        // A matching identity with a newer generation still counts as stale.
        return !closed && current.Generation == state.Generation &&
            current.Identity == state.Identity;
    }

    public void Dispose()
    {
        if (closed) return;
        closed = true;
        lifetime.Cancel();
        lifetime.Dispose();
    }
}
