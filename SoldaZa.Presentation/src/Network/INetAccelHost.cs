namespace SoldaZa.Presentation.Network;

/// <summary>
/// The narrow surface the voluntary route page needs from its shell, keeping the page
/// independent of any particular host view model.
/// </summary>
public interface INetAccelHost
{
    /// <summary>
    /// Current bounded Entitlement V1 token, not user content for reports, cache, or diagnostics.
    /// </summary>
    ReadOnlyMemory<byte> Entitlement { get; }

    /// <summary>Busy scope around a multi-step operation, such as retry + immediate refresh.</summary>
    IDisposable BeginBusy();

    /// <summary>
    /// The key selects a localized status text and the args fill its placeholders.
    /// </summary>
    void SetStatus(string key, params object[] args);

    void SetStatusError(string key, SoldaZa.Contracts.V1.ErrorCode code, string detail);

    /// <summary>Plain-text detail passed through redaction when it becomes an action-log value.</summary>
    void AppendActionLog(string target, string actionKey, string detail);

    // Smart-route members are optional for older hosts and test shells; the defaults deny
    // every capability and ignore every request.
    public bool CanUseSmartRoute => false;
    /// <summary>
    /// By default the license follows CanUseSmartRoute, so a host overriding only that member
    /// reports both consistently.
    /// </summary>
    public bool HasSmartRouteLicense => CanUseSmartRoute;
    public bool CanRequestSmartRouteAuthorization => false;
    /// <summary>
    /// Intent can be kept only where authorization can be requested; overriding one without the
    /// other keeps them linked.
    /// </summary>
    public bool CanPreserveSmartRouteIntent => CanRequestSmartRouteAuthorization;
    public bool IsSmartRouteAuthorityStopped => false;
    public void RequestSmartRouteAuthorization() { }
    public void RequestSmartRouteUpgrade() { }

    /// <summary>
    /// No-op by default; hosts without account handling ignore the request.
    /// </summary>
    public void RetryAccountConnectionForFeatureIntent() { }
    /// <summary>
    /// Empty by default; nothing should depend on the anchor for hosts that do not override it.
    /// </summary>
    public string SmartRouteAuthorityAnchor => string.Empty;

    /// <summary>Consumes a recorded intent after authority returns. False is fail-closed.</summary>
    public bool PreserveSmartRouteIntentAfterAuthorization() => false;

    /// <summary>
    /// Both notifications are ignored by default, so intent is not remembered across sessions
    /// unless a host overrides them.
    /// </summary>
    public void SmartRouteIntentChanged(bool enabled) { }
    public void RememberSmartRouteEnabled(bool enabled) { }
}

/// <summary>Values-free host for tests and previews. Mutations fail closed.</summary>
public sealed class NullNetAccelHost : INetAccelHost
{
    /// <summary>
    /// Single shared instance; state-free, so sharing it across tests is harmless.
    /// </summary>
    public static NullNetAccelHost Instance { get; } = new();
    private NullNetAccelHost() { }
    /// <summary>
    /// BeginBusy returns one shared scope whose Dispose does nothing, so nesting or repeated
    /// disposal has no effect.
    /// </summary>
    private sealed class NullScope : IDisposable
    {
        public static NullScope Instance { get; } = new();
        public void Dispose() { }
    }
    /// <summary>
    /// An empty entitlement is returned, so a real provider receiving it would not accept it as
    /// valid.
    /// </summary>
    public ReadOnlyMemory<byte> Entitlement => ReadOnlyMemory<byte>.Empty;
    /// <summary>
    /// The smart-route members keep their denying defaults here, so every capability check returns
    /// false.
    /// </summary>
    public IDisposable BeginBusy() => NullScope.Instance;
    public void SetStatus(string key, params object[] args) { }
    public void SetStatusError(string key, SoldaZa.Contracts.V1.ErrorCode code, string detail) { }
    public void AppendActionLog(string target, string actionKey, string detail) { }
}
