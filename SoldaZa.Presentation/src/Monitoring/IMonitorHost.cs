/*
 * Lets monitor viewmodels drive shared UI services (a busy indicator, keyed status text, an action
 * log and persisted line capacity) through one interface, and supplies a host that does nothing.
 * The realtime boost members chain by default: MayDiscoverForRecordingIntent follows
 * HasRealtimeBoostLicense, which follows CanUseRealtimeBoost, which is false. A host that
 * overrides only CanUseRealtimeBoost therefore changes all three.
 */
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// Monitor viewmodel'lerinin meşguliyet göstergesine, durum çubuğuna,
/// eylem günlüğüne ve satır kapasitesi ayarına erişimi.
/// </summary>
public interface IMonitorHost
{
    /// <summary>
    /// The returned scope is meant to be disposed when the work ends; the null host hands back one
    /// shared no-op scope.
    /// </summary>
    IDisposable BeginBusy();

    void SetStatus(string key, params object[] args);

    void SetStatusError(string key, ErrorCode code, string detail);

    void AppendActionLog(string target, string actionKey, string detail);

    LineCapacity LoadLineCapacity();

    void SaveLineCapacity(LineCapacity capacity);

    bool CanUseRealtimeBoost => false;

    bool HasRealtimeBoostLicense => CanUseRealtimeBoost;

    bool MayDiscoverForRecordingIntent => HasRealtimeBoostLicense;

    void RequestRealtimeBoostUpgrade()
    {
    }

    void RecordingPreferenceRequested(bool enabled)
    {
    }
}

/// <summary>Hiçbir şey yapmayan host.</summary>
public sealed class NullMonitorHost : IMonitorHost
{
    public static NullMonitorHost Instance { get; } = new();

    private NullMonitorHost()
    {
    }

    public IDisposable BeginBusy() => NullScope.Instance;

    public void SetStatus(string key, params object[] args)
    {
    }

    public void SetStatusError(string key, ErrorCode code, string detail)
    {
    }

    public void AppendActionLog(string target, string actionKey, string detail)
    {
    }

    /// <summary>
    /// Yields null through the null-forgiving operator, so no capacity value reaches callers of
    /// this host.
    /// </summary>
    public LineCapacity LoadLineCapacity() => null!;

    public void SaveLineCapacity(LineCapacity capacity)
    {
    }

    /// <summary>
    /// Stateless disposable reused for every BeginBusy call.
    /// </summary>
    private sealed class NullScope : IDisposable
    {
        public static NullScope Instance { get; } = new();

        public void Dispose()
        {
        }
    }
}
