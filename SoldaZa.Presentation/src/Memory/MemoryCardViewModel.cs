/*
 * Turns raw memory measurements into display state for a memory card: a validated current reading,
 * a rolling one-minute usage history and a staleness flag, plus formatted hardware speed and
 * memory-profile text. Accept checks each sample and either stores it or falls back to Pause.
 * Pause marks the data stale and drops it once a minute has passed without a good sample. Each
 * change to stored state ends in a single notification for all properties, and the text goes
 * through the localization instance and the current culture.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation.Memory;

public sealed record MemoryUsagePoint(long Milliseconds, double Percent);

public sealed class MemoryCardTelemetry : ObservableObject
{
    /// <summary>
    /// Length of the history window, and also of the silence after which Pause drops the reading.
    /// </summary>
    public const long WindowMilliseconds = 60_000;
    private readonly List<MemoryUsagePoint> _points = [];
    private MemoryMeasurement? _reading;
    private long _receivedAt;
    /// <summary>
    /// Monotonic stamp of the last accepted sample; a later sample must exceed it, which rejects
    /// duplicates and out-of-order arrivals.
    /// </summary>
    private ulong _lastSourceStamp;

    public IReadOnlyList<MemoryUsagePoint> History { get; private set; } = [];
    public bool IsStale { get; private set; } = true;
    public bool HasReading => _reading is not null;
    /// <summary>
    /// Used share of total memory: for example, 16 GiB total with 4 GiB available gives 100 × 12 /
    /// 16 = 75. Accept rejects zero totals, so the stored reading never divides by zero.
    /// </summary>
    public double Percent => _reading is { } reading
        ? 100d * (reading.TotalBytes - reading.AvailableBytes) / reading.TotalBytes
        : 0d;
    public string PercentText => HasReading ? Percent.ToString("F0", CultureInfo.CurrentCulture) + "%" : "—";
    public string UsedText => _reading is { } reading ? Gib(reading.TotalBytes - reading.AvailableBytes) + " GB" : "—";
    public string UsedOfTotalText => _reading is { } reading
        ? string.Format(Loc.Instance["Memory.Card.UsedOfTotal"], Gib(reading.TotalBytes - reading.AvailableBytes), Gib(reading.TotalBytes))
        : "— / — GB";
    public string AvailableText => _reading is { } reading
        ? string.Format(Loc.Instance["Memory.Card.Available"], Gib(reading.AvailableBytes))
        : Loc.Instance["Memory.Card.Waiting"];
    /// <summary>
    /// Only a fresh reading at 90 percent or more counts as high.
    /// </summary>
    public bool IsHigh => !IsStale && HasReading && Percent >= 90d;
    public string StateText => !HasReading ? Loc.Instance["Memory.Card.Waiting"] :
        IsStale ? Loc.Instance["Memory.Card.Paused"] :
        Percent >= 90d ? Loc.Instance["Memory.Card.High"] : Loc.Instance["Memory.Card.Healthy"];

    public void Accept(MemoryMeasurement sample, long nowMilliseconds, long utcMilliseconds)
    {
        // Also rejects samples measured later than the given UTC time or more than 15 seconds
        // before it.
        bool invalid = sample is null ||
            sample.Source != "GetPerformanceInfo" ||
            sample.TotalBytes == 0 ||
            sample.AvailableBytes > sample.TotalBytes ||
            sample.MonotonicMs == 0 ||
            sample.MonotonicMs <= _lastSourceStamp ||
            sample.MeasuredUnixMs <= 0 ||
            utcMilliseconds - sample.MeasuredUnixMs is < 0 or > 15_000;
        if (invalid)
        {
            Pause(nowMilliseconds);
            return;
        }
        _reading = sample.Clone();
        _lastSourceStamp = sample.MonotonicMs;
        _receivedAt = nowMilliseconds;
        IsStale = false;
        // Drops points older than the window, then caps the list at 64 entries by removing the
        // oldest, so frequent samples cannot grow it past 64.
        _points.RemoveAll(p => nowMilliseconds - p.Milliseconds > WindowMilliseconds);
        _points.Add(new MemoryUsagePoint(nowMilliseconds, Percent));
        if (_points.Count > 64) _points.RemoveAt(0);
        // A new array on each accepted sample gives bindings a new reference to react to.
        History = _points.ToArray();
        Refresh();
    }

    public void Pause(long nowMilliseconds)
    {
        bool changed = !IsStale;
        IsStale = true;
        // A reading survives brief pauses but is discarded once a full window has passed since the
        // last accepted sample.
        if (_reading is not null && nowMilliseconds - _receivedAt >= WindowMilliseconds)
        {
            _reading = null;
            _points.Clear();
            History = [];
            changed = true;
        }
        if (changed) Refresh();
    }

    public void ClearReading()
    {
        if (_reading is null && _points.Count == 0) return;
        _reading = null;
        IsStale = true;
        _points.Clear();
        History = [];
        Refresh();
    }

    /// <summary>
    /// An empty property name signals that all properties changed.
    /// </summary>
    public void Refresh() => OnPropertyChanged(string.Empty);
    /// <summary>
    /// Converts bytes to binary gigabytes with one decimal; for example, 17,179,869,184 bytes gives
    /// 16.0.
    /// </summary>
    private static string Gib(ulong bytes) => (bytes / 1024d / 1024 / 1024).ToString("F1", CultureInfo.CurrentCulture);
}

public sealed record MemoryHardwareInfo(uint? ConfiguredSpeedMt, bool IsDdr, MemoryProfileState ProfileState = MemoryProfileState.Unknown)
{
    public static MemoryHardwareInfo Unknown { get; } = new(null, false);

    /// <summary>The DDR clock is half of the reported MT/s data rate.</summary>
    public decimal? ClockMhz => IsDdr && ConfiguredSpeedMt is > 0 ? ConfiguredSpeedMt.Value / 2m : null;
    /// <summary>
    /// For example, DDR at 6000 MT/s shows 3000 MHz · 6000 MT/s, non-DDR shows only the data rate,
    /// and a null or zero rate shows a dash.
    /// </summary>
    public string SpeedText => ConfiguredSpeedMt is not > 0
        ? "—"
        : ClockMhz is { } clock
            ? $"{clock.ToString("0.#", Loc.Instance.Culture)} MHz · {ConfiguredSpeedMt.Value} MT/s"
            : $"{ConfiguredSpeedMt.Value} MT/s";

    /// <summary>
    /// Any state other than the two estimates, including Unknown, uses the unknown text.
    /// </summary>
    public string ProfileText => Loc.Instance[ProfileState switch
    {
        MemoryProfileState.EstimatedEnabled => "Memory.Card.ProfileEnabled",
        MemoryProfileState.EstimatedDisabled => "Memory.Card.ProfileDisabled",
        _ => "Memory.Card.ProfileUnknown"
    }];

    public string ProfileHint => Loc.Instance[ProfileState switch
    {
        MemoryProfileState.EstimatedEnabled => "Memory.Card.ProfileEnabledHint",
        MemoryProfileState.EstimatedDisabled => "Memory.Card.ProfileDisabledHint",
        _ => "Memory.Card.ProfileUnknownHint"
    }];

    public bool IsProfileEnabled => ProfileState == MemoryProfileState.EstimatedEnabled;
    public bool IsProfileDisabled => ProfileState == MemoryProfileState.EstimatedDisabled;
}
