/*
 * Calibrates a CPU layout by measuring one clock rate per physical core and the size of each
 * last-level cache. CalibrateAsync reads cache sizes from GetLogicalProcessorInformationEx records
 * first, then measures frequencies. It picks one logical processor per core, reads every
 * processor's maximum MHz once and adds one PDH counter per target to a single shared query. Then,
 * core by core, it pins a spinning CoreLoad thread to the target while collecting that counter.
 * Cores are measured strictly one after another, so each core's samples overlap only its own load;
 * cancellation drops the frequencies but keeps the cache sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SoldaZa.Presentation.Boost;
using Microsoft.Win32.SafeHandles;

namespace SoldaZa.App;

/// <summary>
/// Measures per-core clock rates and last-level cache sizes. The clock of a core is the PDH
/// <c>Processor Information(group,logical)\% Processor Performance</c> value times the maximum MHz
/// reported by the power interface, sampled while the core is kept busy.
/// </summary>
public sealed class WindowsCpuCalibrationSampler : ICpuCalibrationSampler
{
    /// <summary>Delay between two counter collections.</summary>
    public static readonly TimeSpan SampleInterval = TimeSpan.FromMilliseconds(600);

    /// <summary>Measurement rounds per core.</summary>
    public const int SamplesPerCore = 2;

    /// <summary>
    /// How long Start waits for the load thread to report its pin attempt; if the wait runs out
    /// before pinning succeeds, the core counts as unpinned and is skipped.
    /// </summary>
    private static readonly TimeSpan PinTimeout = TimeSpan.FromSeconds(2);
    /// <summary>
    /// How long Dispose waits for the load thread to leave its loop after the stop flag is set.
    /// </summary>
    private static readonly TimeSpan JoinTimeout = TimeSpan.FromSeconds(2);
    private const uint ErrorSuccess = 0;
    private const int ErrorInsufficientBuffer = 122;
    private const uint PdhFormatDouble = 0x200;
    /// <summary>
    /// ReadPerformancePercent rejects any status above PdhStatusNewData, so only these two values
    /// pass.
    /// </summary>
    private const uint PdhStatusValidData = 0;
    private const uint PdhStatusNewData = 1;
    private const int RelationCache = 2;
    private const uint CacheUnified = 0;
    private const uint CacheData = 2;
    private const int ProcessorInformation = 11;
    private const int ProcessorPowerInformationSize = 24; // six ULONGs
    /// <summary>
    /// MaxMhz is the second ULONG of each power record, hence byte 4 of every 24-byte record.
    /// </summary>
    private const int MaxMhzOffset = 4;
    /// <summary>
    /// Passed to GetActiveProcessorCount to count processors across all groups rather than in one
    /// group.
    /// </summary>
    private const ushort AllProcessorGroups = 0xFFFF;

    /// <summary>
    /// Returns CpuCalibration.Empty for an empty layout; otherwise returns both parts, and either
    /// list may be empty when its native source fails.
    /// </summary>
    public async Task<CpuCalibration> CalibrateAsync(CpuLayout layout, CancellationToken cancellationToken)
    {
        if (layout.IsEmpty)
            return CpuCalibration.Empty;

        // Read before measuring, so cancellation during measurement never affects the cache sizes.
        var cacheSizes = ReadCacheSizes(layout);
        IReadOnlyList<CoreFrequencyReading> frequencies;
        try
        {
            frequencies = await MeasureFrequenciesAsync(layout, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Readings already taken for earlier cores are discarded too; a cancelled calibration
            // returns no frequencies at all.
            frequencies = Array.Empty<CoreFrequencyReading>();
        }

        return new CpuCalibration(frequencies, cacheSizes);
    }

    /// <summary>
    /// Nominal busy time per core: 600 ms × 2 = 1.2 s, excluding the wait for pinning and the
    /// baseline collection.
    /// </summary>
    public static TimeSpan LoadPerCore => SampleInterval * SamplesPerCore;

    /// <summary>
    /// Returns readings in target order, leaving out each core whose counter, reference MHz, pin or
    /// samples failed.
    /// </summary>
    private static async Task<IReadOnlyList<CoreFrequencyReading>> MeasureFrequenciesAsync(
        CpuLayout layout, CancellationToken cancellationToken)
    {
        var targets = ResolveTargets(layout);
        if (targets.Count == 0)
            return Array.Empty<CoreFrequencyReading>();

        // Maximum MHz per logical processor, read once for all cores.
        var reference = ReadReferenceMhz();
        if (reference.Count == 0)
            return Array.Empty<CoreFrequencyReading>();

        SafePdhQueryHandle? query = null;
        try
        {
            // On failure the out handle may still be set, so it is disposed before returning.
            if (PdhOpenQuery(null, UIntPtr.Zero, out query) != ErrorSuccess)
            {
                query?.Dispose();
                return Array.Empty<CoreFrequencyReading>();
            }

            // A counter that cannot be added is dropped instead of disabling the whole calibration.
            var counters = new Dictionary<CoreTarget, nint>();
            foreach (var target in targets)
            {
                var counter = TryAddPerformanceCounter(query, target);
                if (counter != IntPtr.Zero)
                    counters[target] = counter;
            }
            if (counters.Count == 0)
                return Array.Empty<CoreFrequencyReading>();

            var readings = new List<CoreFrequencyReading>(counters.Count);
            // Loops over targets rather than the dictionary so that readings keep the order of
            // layout.PhysicalCores.
            foreach (var target in targets)
            {
                // Checked between cores; inside a core, Task.Delay observes the same token.
                cancellationToken.ThrowIfCancellationRequested();
                if (!counters.TryGetValue(target, out var counter) ||
                    !reference.TryGetValue((target.Group, target.LogicalIndex), out var maxMhz))
                {
                    continue;
                }

                var percent = await MeasurePeakPerformanceAsync(query, counter, target, cancellationToken)
                    .ConfigureAwait(false);
                if (percent is not { } measuredPercent)
                    continue;

                // For example, a max of 3000 MHz and a measured 112.5 % give 3000 × 112.5 / 100 =
                // 3375 MHz.
                var mhz = maxMhz * measuredPercent / 100d;
                if (double.IsFinite(mhz) && mhz > 0)
                    readings.Add(new CoreFrequencyReading(target.Group, target.CoreIndex, mhz));
            }

            return readings;
        }
        finally
        {
            query?.Dispose();
        }
    }

    /// <summary>
    /// Collecting the query samples every counter, but only this target's counter is read, while
    /// its core alone is under load.
    /// </summary>
    private static async Task<double?> MeasurePeakPerformanceAsync(
        SafePdhQueryHandle query, nint counter, CoreTarget target, CancellationToken cancellationToken)
    {
        // The using disposes the load on every exit, including a cancelled delay, so the spinning
        // thread is told to stop.
        using var load = CoreLoad.Start(target.Group, target.LogicalIndex);
        if (!load.IsPinned)
            return null;

        // The first collection establishes a baseline for the rate counter.
        if (PdhCollectQueryData(query) != ErrorSuccess)
            return null;

        // A failed collection or a rejected value just skips its round; the result is null only
        // when every round fails.
        double? peak = null;
        for (var round = 0; round < SamplesPerCore; round++)
        {
            await Task.Delay(SampleInterval, cancellationToken).ConfigureAwait(false);
            if (PdhCollectQueryData(query) != ErrorSuccess)
                continue;

            var percent = ReadPerformancePercent(counter);
            if (percent is { } sample)
            {
                // Keeps the largest sample, e.g. 98 then 105 gives 105.
                peak = peak is { } current ? Math.Max(current, sample) : sample;
            }
        }

        return peak;
    }

    /// <summary>One representative logical processor per physical core: the one of the core's
    /// first CPU Set, else the lowest logical index.</summary>
    private static List<CoreTarget> ResolveTargets(CpuLayout layout)
    {
        // Scans all logical processors once per physical core, matching them by group and core
        // index.
        var targets = new List<CoreTarget>(layout.PhysicalCores.Count);
        foreach (var core in layout.PhysicalCores)
        {
            uint? main = null;
            uint? lowest = null;
            foreach (var logical in layout.Cores)
            {
                if (logical.Group != core.Group || logical.CoreIndex != core.CoreIndex)
                    continue;
                lowest = lowest is { } value ? Math.Min(value, logical.LogicalIndex) : logical.LogicalIndex;
                // Only the first CPU Set id is compared; when none match, the lowest logical index
                // is used.
                if (core.CpuSetIds.Count > 0 && logical.CpuSetId == core.CpuSetIds[0])
                    main = logical.LogicalIndex;
            }

            main ??= lowest;
            // A physical core with no matching logical processor produces no target.
            if (main is { } index)
                targets.Add(new CoreTarget(core.Group, core.CoreIndex, index));
        }

        return targets;
    }

    /// <summary>Reads every logical processor's maximum MHz in one call to the processor power
    /// interface. Indexed by (group, logical index).</summary>
    private static Dictionary<(uint Group, uint LogicalIndex), double> ReadReferenceMhz()
    {
        var result = new Dictionary<(uint Group, uint LogicalIndex), double>();
        var groupCount = GetActiveProcessorGroupCount();
        // The buffer needs one record per active processor in every group.
        var totalProcessors = (int)GetActiveProcessorCount(AllProcessorGroups);
        if (groupCount == 0 || totalProcessors <= 0)
            return result;

        // For example, 16 processors need 24 × 16 = 384 bytes.
        var size = ProcessorPowerInformationSize * totalProcessors;
        var buffer = Marshal.AllocHGlobal(size);
        try
        {
            if (CallNtPowerInformation(ProcessorInformation, IntPtr.Zero, 0, buffer, (uint)size) != ErrorSuccess)
                return result;

            var index = 0;
            // Records are taken as grouped in group order, so a record's index is the count of
            // processors in earlier groups plus the logical index; with 64 in group 0, group 1
            // logical 3 is record 67.
            for (ushort group = 0; group < groupCount; group++)
            {
                var processorsInGroup = (int)GetActiveProcessorCount(group);
                for (var logical = 0; logical < processorsInGroup; logical++)
                {
                    var record = index + logical;
                    // Guards against groups reporting more processors than the total used to size
                    // the buffer.
                    if (record >= totalProcessors)
                        break;

                    var maxMhz = (uint)Marshal.ReadInt32(buffer, record * ProcessorPowerInformationSize + MaxMhzOffset);
                    // A zero maximum leaves no entry, so that processor's core is skipped during
                    // measurement.
                    if (maxMhz != 0)
                        result[(group, (uint)logical)] = maxMhz;
                }

                index += processorsInGroup;
            }

            return result;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    private static nint TryAddPerformanceCounter(SafePdhQueryHandle query, CoreTarget target)
    {
        // The English counter path is used, so the name does not depend on the system's display
        // language.
        var path = $@"\Processor Information({target.Group},{target.LogicalIndex})\% Processor Performance";
        if (PdhAddEnglishCounter(query, path, UIntPtr.Zero, out var counter) != ErrorSuccess)
            return IntPtr.Zero;
        return counter;
    }

    private static double? ReadPerformancePercent(nint counter)
    {
        // A failed call or a status other than valid or new data yields no sample.
        if (PdhGetFormattedCounterValue(counter, PdhFormatDouble, out _, out var value) != ErrorSuccess ||
            value.Status > PdhStatusNewData)
        {
            return null;
        }

        // Accepts only finite values in (0, 1000]; anything else is dropped as a bad sample.
        if (!double.IsFinite(value.DoubleValue) || value.DoubleValue <= 0 || value.DoubleValue > 1000d)
            return null;
        return value.DoubleValue;
    }

    /// <summary>Sizes of the highest-level cache, one per group and last-level cache index.</summary>
    private static IReadOnlyList<LlcCacheSize> ReadCacheSizes(CpuLayout layout)
    {
        // Logical processor → its last-level cache index.
        var llcOf = new Dictionary<(uint Group, uint LogicalIndex), uint>();
        // Keyed by group and logical index, the same form in which mask bits are read below.
        foreach (var core in layout.Cores)
            llcOf[(core.Group, core.LogicalIndex)] = core.LastLevelCacheIndex;

        var records = ReadCacheRecords();
        if (records.Count == 0)
            return Array.Empty<LlcCacheSize>();

        // Only records of the deepest level count, e.g. level 3 when level 1 to 3 caches are
        // reported.
        var highest = records.Max(record => record.Level);
        var sizes = new Dictionary<(uint Group, uint LlcId), ulong>();
        foreach (var record in records)
        {
            if (record.Level != highest)
                continue;
            // A set bit is a logical index within the record's group; processors absent from the
            // layout are ignored.
            for (var bit = 0; bit < 64; bit++)
            {
                if ((record.Mask & (1UL << bit)) == 0 ||
                    !llcOf.TryGetValue((record.Group, (uint)bit), out var llc))
                {
                    continue;
                }

                var key = (record.Group, llc);
                // When several records map to one group and index, the largest size is kept.
                sizes[key] = sizes.TryGetValue(key, out var existing)
                    ? Math.Max(existing, record.SizeBytes)
                    : record.SizeBytes;
            }
        }

        var result = new List<LlcCacheSize>();
        // Sorted by group, then cache index, so the output order is stable.
        result.AddRange(sizes.OrderBy(entry => entry.Key.Group).ThenBy(entry => entry.Key.LlcId)
            .Select(entry => new LlcCacheSize(entry.Key.Group, entry.Key.LlcId, entry.Value)));
        return result;
    }

    /// <summary>Cache relation records from <c>GetLogicalProcessorInformationEx(RelationCache)</c>.
    /// The fixed header layout is documented in
    /// <see href="https://learn.microsoft.com/windows/win32/api/winnt/ns-winnt-cache_relationship">CACHE_RELATIONSHIP</see>.</summary>
    private static List<CacheRecord> ReadCacheRecords()
    {
        var result = new List<CacheRecord>();
        var needed = 0u;
        // Size query: a first call without a buffer must fail with ERROR_INSUFFICIENT_BUFFER and
        // report the needed length; any other outcome gives no records.
        if (GetLogicalProcessorInformationEx(RelationCache, IntPtr.Zero, ref needed) ||
            Marshal.GetLastWin32Error() != ErrorInsufficientBuffer || needed == 0)
        {
            return result;
        }

        var buffer = Marshal.AllocHGlobal((int)needed);
        try
        {
            if (!GetLogicalProcessorInformationEx(RelationCache, buffer, ref needed))
                return result;

            var length = (int)needed;
            var groupAffinityStride = IntPtr.Size == 8 ? 16 : 12; // GROUP_AFFINITY: KAFFINITY + 4 × USHORT
            var offset = 0;
            // Each record starts with its Relationship and Size fields, which need 8 bytes.
            while (offset + 8 <= length)
            {
                var relationship = Marshal.ReadInt32(buffer, offset);
                var size = Marshal.ReadInt32(buffer, offset + 4);
                // A non-positive or overrunning size ends the walk instead of looping forever or
                // reading past the buffer.
                if (size <= 0 || offset + size > length)
                    break;

                // The 40-byte check ensures the fixed header is inside the buffer before its
                // fields are read.
                if (relationship == RelationCache && offset + 40 <= length)
                    ReadCacheRecord(buffer, offset, size, groupAffinityStride, result);

                offset += size;
            }

            return result;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    private static void ReadCacheRecord(nint buffer, int offset, int size, int groupStride, List<CacheRecord> records)
    {
        // Level, CacheSize and Type sit at bytes 8, 12 and 16 of the record; entries with zero
        // level or size, or of instruction type, are dropped.
        var level = Marshal.ReadByte(buffer, offset + 8);
        var cacheSize = (uint)Marshal.ReadInt32(buffer, offset + 12);
        var type = (uint)Marshal.ReadInt32(buffer, offset + 16);
        if (level == 0 || cacheSize == 0 || (type != CacheUnified && type != CacheData))
            return;

        // GroupCount at byte 38; a zero count is read as one mask so a single GroupMask is still
        // used.
        var groupCount = (ushort)Marshal.ReadInt16(buffer, offset + 38);
        if (groupCount == 0)
            groupCount = 1;

        // GroupMasks[] follows the 40-byte header; each mask must lie inside the record's
        // reported size.
        for (var i = 0; i < groupCount; i++)
        {
            var mask = offset + 40 + i * groupStride;
            if (mask + groupStride > offset + size)
                break;

            // The mask is pointer-sized, so it is read as an IntPtr, and the group number follows
            // it.
            var affinity = (ulong)Marshal.ReadIntPtr(buffer, mask).ToInt64();
            var group = (ushort)Marshal.ReadInt16(buffer, mask + IntPtr.Size);
            if (affinity != 0)
                records.Add(new CacheRecord(level, cacheSize, group, affinity));
        }
    }

    /// <summary>
    /// The core to measure: its group and core index for the reading, and the logical processor to
    /// pin and sample.
    /// </summary>
    private readonly record struct CoreTarget(uint Group, uint CoreIndex, uint LogicalIndex);

    /// <summary>
    /// One group mask of one cache entry; an entry covering several groups yields one record per
    /// group.
    /// </summary>
    private readonly record struct CacheRecord(byte Level, ulong SizeBytes, uint Group, ulong Mask);

    /// <summary>Pins a background thread to one logical processor and keeps it busy for the
    /// measurement.</summary>
    private sealed class CoreLoad : IDisposable
    {
        private readonly Thread _thread;
        private volatile bool _stop;
        private volatile bool _isPinned;
        /// <summary>
        /// Receives the loop's result through a volatile write so the arithmetic cannot be removed.
        /// </summary>
        private long _sink;
        /// <summary>
        /// Signalled once the load thread has tried to pin, whether it succeeded or threw.
        /// </summary>
        private readonly ManualResetEventSlim _pinAttempted = new(false);

        private CoreLoad(uint group, uint logicalIndex)
        {
            _thread = new Thread(() => Run(group, logicalIndex))
            {
                IsBackground = true,
                Name = "SoldaZa.CpuCalibration",
            };
        }

        /// <summary>
        /// Returns after the pin attempt or after PinTimeout, whichever comes first; callers must
        /// check IsPinned.
        /// </summary>
        public static CoreLoad Start(uint group, uint logicalIndex)
        {
            var load = new CoreLoad(group, logicalIndex);
            load._thread.Start();
            load._pinAttempted.Wait(PinTimeout);
            return load;
        }

        public bool IsPinned => _isPinned;

        /// <summary>
        /// The event is disposed only if the thread has exited, since Run may still have to call
        /// Set on it.
        /// </summary>
        public void Dispose()
        {
            _stop = true;
            if (_thread.Join(JoinTimeout))
                _pinAttempted.Dispose();
        }

        private void Run(uint group, uint logicalIndex)
        {
            try
            {
                _isPinned = TryPinCurrentThread(group, logicalIndex);
            }
            finally
            {
                // Set in finally so Start is released even when pinning throws.
                _pinAttempted.Set();
            }

            if (!_isPinned)
                return;

            // Integer work; the sink keeps the loop from being optimized away.
            var value = 0L;
            // The stop flag is checked after every 4096 multiply-adds, so Dispose takes effect
            // quickly.
            while (!_stop)
            {
                for (var i = 0; i < 4096; i++)
                    value = unchecked(value * 31 + i);
                Volatile.Write(ref _sink, value);
            }
        }
    }

    /// <summary>
    /// Owns the PDH query; releasing it closes the query, and with it the counters added to it.
    /// </summary>
    private sealed class SafePdhQueryHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafePdhQueryHandle() : base(ownsHandle: true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return PdhCloseQuery(handle) == ErrorSuccess;
        }
    }

    [DllImport("pdh.dll", CharSet = CharSet.Unicode, EntryPoint = "PdhOpenQueryW")]
    private static extern uint PdhOpenQuery(string? dataSource, nuint userData, out SafePdhQueryHandle query);

    [DllImport("pdh.dll", CharSet = CharSet.Unicode, EntryPoint = "PdhAddEnglishCounterW")]
    private static extern uint PdhAddEnglishCounter(SafePdhQueryHandle query, string fullCounterPath,
        nuint userData, out nint counter);

    [DllImport("pdh.dll", EntryPoint = "PdhCollectQueryData")]
    private static extern uint PdhCollectQueryData(SafePdhQueryHandle query);

    [DllImport("pdh.dll", EntryPoint = "PdhGetFormattedCounterValue")]
    private static extern uint PdhGetFormattedCounterValue(nint counter, uint format, out uint counterType,
        out PdhFormattedCounterValue value);

    [DllImport("pdh.dll", EntryPoint = "PdhCloseQuery")]
    private static extern uint PdhCloseQuery(nint query);

    [DllImport("kernel32.dll", EntryPoint = "GetActiveProcessorGroupCount")]
    private static extern ushort GetActiveProcessorGroupCount();

    [DllImport("kernel32.dll", EntryPoint = "GetActiveProcessorCount")]
    private static extern uint GetActiveProcessorCount(ushort groupNumber);

    [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "GetLogicalProcessorInformationEx")]
    private static extern bool GetLogicalProcessorInformationEx(int relationshipType, nint buffer,
        ref uint returnedLength);

    [DllImport("kernel32.dll", EntryPoint = "GetCurrentThread")]
    private static extern nint GetCurrentThread();

    [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "SetThreadAffinityMask")]
    private static extern nuint SetThreadAffinityMask(nint thread, nuint affinityMask);

    [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "SetThreadGroupAffinity")]
    private static extern bool SetThreadGroupAffinity(nint thread, ref GroupAffinity groupAffinity,
        nint previousGroupAffinity);

    [DllImport("powrprof.dll", EntryPoint = "CallNtPowerInformation")]
    private static extern int CallNtPowerInformation(int informationLevel, nint inputBuffer,
        uint inputBufferLength, nint outputBuffer, uint outputBufferLength);

    /// <summary>
    /// Returns false for indexes that do not fit in a pointer-sized mask, e.g. 32 or more on a
    /// 32-bit process.
    /// </summary>
    private static bool TryPinCurrentThread(uint group, uint logicalIndex)
    {
        if (logicalIndex >= (uint)(IntPtr.Size * 8))
            return false;

        // Single-bit mask, e.g. logical index 5 gives 0x20.
        var mask = (nuint)(1L << (int)logicalIndex);
        var thread = GetCurrentThread();
        // A single-group system uses the plain affinity mask. Otherwise SetThreadGroupAffinity
        // carries the group number, since the thread may start in any group.
        if (group == 0 && GetActiveProcessorGroupCount() <= 1)
            return SetThreadAffinityMask(thread, mask) != 0;

        var affinity = new GroupAffinity { Mask = mask, Group = (ushort)group };
        // Pins the thread to the processor's group as well as to the bit within that group.
        return SetThreadGroupAffinity(thread, ref affinity, IntPtr.Zero);
    }

    /// <summary>
    /// Mirrors GROUP_AFFINITY: the mask, the group number and three reserved fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct GroupAffinity
    {
        public nuint Mask;
        public ushort Group;
        public ushort Reserved0;
        public ushort Reserved1;
        public ushort Reserved2;
    }

    /// <summary>
    /// Mirrors the PDH formatted value: a status, then the double result, which sequential layout
    /// aligns at byte 8.
    /// </summary>
    private struct PdhFormattedCounterValue
    {
        public uint Status;
        public double DoubleValue;
    }
}
