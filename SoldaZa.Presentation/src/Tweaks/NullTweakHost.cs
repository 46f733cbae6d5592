using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Tweaks;

/// <summary>
/// Host used when none is attached: no entitlement, and status, busy state and log go nowhere.
/// </summary>
public sealed class NullTweakHost : ITweakHost
{
    private NullTweakHost()
    {
    }

    public static NullTweakHost Instance { get; } = new();

    public ReadOnlyMemory<byte> Entitlement => ReadOnlyMemory<byte>.Empty;

    public IDisposable BeginBusy() => NoBusy.Instance;

    public void SetStatus(string key, params object[] args)
    {
    }

    public void SetStatusError(string key, ErrorCode code, string detail)
    {
    }

    public void SetStatusVerbatim(string text)
    {
    }

    public void AppendActionLog(string target, string actionKey, string detail)
    {
    }

    private sealed class NoBusy : IDisposable
    {
        public static NoBusy Instance { get; } = new();

        public void Dispose()
        {
        }
    }
}
