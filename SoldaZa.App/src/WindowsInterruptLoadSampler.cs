/*
 * Measures processor interrupt load and network traffic from Windows system data. The interrupt
 * scan opens one PDH query and adds a DPC and interrupt counter pair for each active logical
 * processor in every processor group. It takes a baseline collection, then collects once per
 * second for eight rounds and averages the valid readings for each processor. The network sampler
 * is called repeatedly and keeps state between calls: the sorted LUIDs of the interfaces counted
 * last time, and an epoch that increments whenever that set changes.
 */
using System.Buffers.Binary;
using System.Diagnostics;
using System.Runtime.InteropServices;
using SoldaZa.Presentation;
using Microsoft.Win32.SafeHandles;

namespace SoldaZa.App;

public sealed class WindowsInterruptLoadSampler : IInterruptLoadSampler
{
    private const uint ErrorSuccess = 0;

    /// <summary>
    /// PDH_FMT_DOUBLE makes PdhGetFormattedCounterValue fill the double member of the result.
    /// </summary>
    private const uint PdhFormatDouble = 0x00000200;
    /// <summary>
    /// Only these two statuses are accepted by ReadCounter; any other status discards that reading.
    /// </summary>
    private const uint PdhStatusValidData = 0x00000000;
    private const uint PdhStatusNewData = 0x00000001;

    public static readonly TimeSpan SampleInterval = TimeSpan.FromSeconds(1);
    /// <summary>
    /// With the one-second interval, a full scan waits about eight seconds after the baseline
    /// collection.
    /// </summary>
    public const int SampleCount = 8;

    /// <summary>
    /// Returns an empty list if the query cannot be opened, no counter pair could be added, the
    /// baseline collection fails, or the scan is cancelled. Processors with no valid round are left
    /// out.
    /// </summary>
    public async Task<IReadOnlyList<InterruptLoadSample>> ScanAsync(CancellationToken cancellationToken)
    {
        SafePdhQueryHandle? query = null;
        try
        {
            if (PdhOpenQuery(null, UIntPtr.Zero, out query) != ErrorSuccess)
            {
                query?.Dispose();
                return [];
            }

            var slots = AddCounters(query);
            // Rate counters such as % DPC Time need two collections to produce a value, so this
            // first collection only sets the baseline and is never read.
            if (slots.Count == 0 || PdhCollectQueryData(query) != ErrorSuccess) return [];

            var totals = new Accumulator[slots.Count];
            for (var round = 0; round < SampleCount; round++)
            {
                // Cancellation throws out of Task.Delay into the catch below, so rounds already
                // summed are discarded.
                await Task.Delay(SampleInterval, cancellationToken).ConfigureAwait(false);
                // A failed collection still uses up one of the eight rounds, so an average can
                // cover fewer than eight readings.
                if (PdhCollectQueryData(query) != ErrorSuccess) continue;
                for (var i = 0; i < slots.Count; i++)
                {
                    var dpc = ReadCounter(slots[i].DpcCounter);
                    var interrupt = ReadCounter(slots[i].InterruptCounter);
                    // A round adds to a processor only when both values are valid, so the DPC and
                    // interrupt averages share one divisor.
                    if (dpc is not { } dpcValue || interrupt is not { } interruptValue) continue;
                    totals[i].DpcSum += dpcValue;
                    totals[i].InterruptSum += interruptValue;
                    totals[i].Count++;
                }
            }

            var result = new List<InterruptLoadSample>(slots.Count);
            for (var i = 0; i < slots.Count; i++)
            {
                // Worked example: DPC readings of 2, 4 and 3 give Count 3 and an average of 9 / 3
                // = 3.
                if (totals[i].Count != 0)
                    result.Add(new InterruptLoadSample(
                        slots[i].Group,
                        slots[i].LogicalIndex,
                        totals[i].DpcSum / totals[i].Count,
                        totals[i].InterruptSum / totals[i].Count));
            }

            return result;
        }
        catch (OperationCanceledException)
        {
            return [];
        }
        finally
        {
            query?.Dispose();
        }
    }

    private static List<CounterSlot> AddCounters(SafePdhQueryHandle query)
    {
        var slots = new List<CounterSlot>();
        // Logical processor indexes restart at zero in each group, so a processor is identified by
        // its group and index together.
        var groupCount = GetActiveProcessorGroupCount();
        for (ushort group = 0; group < groupCount; group++)
        {
            var processorCount = GetActiveProcessorCount(group);
            for (uint index = 0; index < processorCount; index++)
            {
                var dpc = TryAddCounter(query, group, index, "% DPC Time");
                var interrupt = TryAddCounter(query, group, index, "% Interrupt Time");
                // A processor is sampled only if both of its counters were added.
                if (dpc != IntPtr.Zero && interrupt != IntPtr.Zero)
                    slots.Add(new CounterSlot(group, index, dpc, interrupt));
            }
        }

        return slots;
    }

    /// <summary>
    /// Returns null when the call fails, the status is rejected, or the value is NaN, infinite or
    /// negative. Otherwise the value is clamped to 0..100, so 100.7 becomes 100.
    /// </summary>
    private static double? ReadCounter(IntPtr counter)
    {
        var failed = PdhGetFormattedCounterValue(counter, PdhFormatDouble, out _, out var value) != ErrorSuccess;
        if (!failed)
        {
            var status = value.Status;
            failed = status is not PdhStatusValidData and not PdhStatusNewData;
        }

        if (failed || !double.IsFinite(value.DoubleValue) || value.DoubleValue < 0) return null;
        return Math.Clamp(value.DoubleValue, 0, 100);
    }

    private static IntPtr TryAddCounter(
        SafePdhQueryHandle query,
        ushort group,
        uint logicalIndex,
        string counterName)
    {
        // For group 1 and processor 3 this gives \Processor Information(1,3)\% DPC Time.
        // PdhAddEnglishCounter accepts the English names whatever the system language.
        var path = $@"\Processor Information({group},{logicalIndex})\{counterName}";
        return PdhAddEnglishCounter(query, path, UIntPtr.Zero, out var counter) == ErrorSuccess
            ? counter
            : IntPtr.Zero;
    }

    private readonly record struct CounterSlot(uint Group, uint LogicalIndex, IntPtr DpcCounter, IntPtr InterruptCounter);

    /// <summary>
    /// The marshaller creates this handle from the PdhOpenQuery out parameter. Releasing it closes
    /// the query, and PdhCloseQuery also frees every counter added to it.
    /// </summary>
    private sealed class SafePdhQueryHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafePdhQueryHandle()
            : base(ownsHandle: true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return PdhCloseQuery(handle) == ErrorSuccess;
        }
    }

    /// <summary>
    /// Kept in an array of structs, so totals[i].DpcSum += updates the element in place.
    /// </summary>
    private struct Accumulator
    {
        public double DpcSum;
        public double InterruptSum;
        public int Count;
    }

    /// <summary>
    /// Sequential layout puts DoubleValue at offset 8, after Status and four bytes of padding,
    /// matching the native PDH_FMT_COUNTERVALUE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct PdhFormattedCounterValue
    {
        public uint Status;
        public double DoubleValue;
    }

    [DllImport("pdh.dll", EntryPoint = "PdhOpenQueryW", CharSet = CharSet.Unicode)]
    private static extern uint PdhOpenQuery(
        string? dataSource,
        UIntPtr userData,
        out SafePdhQueryHandle query);

    [DllImport("pdh.dll", EntryPoint = "PdhAddEnglishCounterW", CharSet = CharSet.Unicode)]
    private static extern uint PdhAddEnglishCounter(
        SafePdhQueryHandle query,
        string fullCounterPath,
        UIntPtr userData,
        out IntPtr counter);

    [DllImport("pdh.dll")]
    private static extern uint PdhCollectQueryData(SafePdhQueryHandle query);

    [DllImport("pdh.dll")]
    private static extern uint PdhGetFormattedCounterValue(
        IntPtr counter,
        uint format,
        out uint counterType,
        out PdhFormattedCounterValue value);

    /// <summary>
    /// Takes a raw IntPtr because ReleaseHandle passes the SafeHandle's underlying handle value.
    /// </summary>
    [DllImport("pdh.dll")]
    private static extern uint PdhCloseQuery(IntPtr query);

    [DllImport("kernel32.dll")]
    private static extern ushort GetActiveProcessorGroupCount();

    [DllImport("kernel32.dll")]
    private static extern uint GetActiveProcessorCount(ushort groupNumber);
}

/// <summary>
/// Reads the active hardware network adapters and returns the combined cumulative octet counters plus the combined
/// negotiated link speed, as defined by <see cref="NetworkCountersSnapshot"/>, through <c>GetIfTable2</c>
/// (<c>iphlpapi</c>). Any layout or read failure yields the unavailable value.
/// </summary>
public sealed class WindowsNetworkCountersSampler : INetworkCountersSampler
{
    private const uint NoError = 0;
    /// <summary>
    /// Bit 0 of the native flags byte is the HardwareInterface bit of MIB_IF_ROW2.
    /// </summary>
    private const byte HardwareInterfaceFlag = 0b1;
    /// <summary>
    /// Valid operational statuses run from 1 (up) to 7.
    /// </summary>
    private const uint IfOperStatusUp = 1;
    private const uint IfOperStatusMax = 7;

    // sizeof(MIB_IF_ROW2) on x64 Windows.
    private const int ExpectedRowSize = 1352;
    /// <summary>
    /// MIB_IF_TABLE2 begins with a 32-bit entry count, and the rows start at the next 8-byte
    /// boundary.
    /// </summary>
    private const int RowsOffset = 8;

    /// <summary>
    /// Starts at 0. The first successful sample always differs from the empty last set, so the
    /// first epoch returned is 1.
    /// </summary>
    private long _interfaceEpoch;
    private readonly List<ulong> _sampleInterfaces = [];
    private readonly List<ulong> _lastInterfaces = [];

    [DllImport("iphlpapi.dll")]
    private static extern uint GetIfTable2(out IntPtr table);

    [DllImport("iphlpapi.dll")]
    private static extern void FreeMibTable(IntPtr memory);

    // Stride- and prefix-compatible with the x64 Win32 MIB_IF_ROW2; every field the sampler reads is named below.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct MibIfRow2
    {
        public ulong InterfaceLuid;
        public uint InterfaceIndex;
        public Guid InterfaceGuid;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
        public string Alias;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
        public string Description;

        public uint PhysicalAddressLength;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] PhysicalAddress;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] PermanentPhysicalAddress;

        public uint Mtu;
        public uint Type;
        public uint TunnelType;
        public uint MediaType;
        public uint PhysicalMediumType;
        public uint AccessType;
        public uint DirectionType;

        public byte InterfaceAndOperStatusFlags;
        /// <summary>
        /// These padding fields fill out the 32-bit word that holds the native bitfields, so
        /// OperStatus lands at its native offset.
        /// </summary>
        private readonly byte _flagsPadding0;
        private readonly ushort _flagsPadding1;

        public uint OperStatus;
        public uint AdminStatus;
        public uint MediaConnectState;
        public Guid NetworkGuid;
        public uint ConnectionType;
        private readonly uint _connectionPadding;
        public ulong TransmitLinkSpeed;
        public ulong ReceiveLinkSpeed;
        public ulong InOctets;
        public ulong InUcastPkts;
        public ulong InNUcastPkts;
        public ulong InDiscards;
        public ulong InErrors;
        public ulong InUnknownProtos;
        public ulong InUcastOctets;
        public ulong InMulticastOctets;
        public ulong InBroadcastOctets;
        public ulong OutOctets;
        public ulong OutUcastPkts;
        public ulong OutNUcastPkts;
        public ulong OutDiscards;
        public ulong OutErrors;
        public ulong OutUcastOctets;
        public ulong OutMulticastOctets;
        public ulong OutBroadcastOctets;
        public ulong OutQLen;
    }

    public NetworkCountersSnapshot Sample()
    {
        var rowSize = Marshal.SizeOf<MibIfRow2>();
        // Row addresses are computed from rowSize, so a layout that does not match the native
        // stride is refused before any read.
        if (rowSize != ExpectedRowSize) return NetworkCountersSnapshot.Unavailable;

        var table = IntPtr.Zero;
        try
        {
            if (GetIfTable2(out table) != NoError || table == IntPtr.Zero)
                return NetworkCountersSnapshot.Unavailable;

            // The first four bytes of the table hold the entry count.
            var rowCount = Marshal.ReadInt32(table);
            if (rowCount <= 0) return NetworkCountersSnapshot.Unavailable;

            _sampleInterfaces.Clear();
            ulong received = 0, transmitted = 0, linkSpeed = 0;
            var active = 0;
            for (var i = 0; i < rowCount; i++)
            {
                var row = Marshal.PtrToStructure<MibIfRow2>(table + RowsOffset + i * rowSize);
                // A status outside 1..7 on any row is taken as a misread layout, and the whole
                // sample is reported unavailable.
                if (row.OperStatus == 0 || row.OperStatus > IfOperStatusMax)
                    return NetworkCountersSnapshot.Unavailable;
                if ((row.InterfaceAndOperStatusFlags & HardwareInterfaceFlag) == 0 || row.OperStatus != IfOperStatusUp)
                    continue;

                received += row.InOctets;
                transmitted += row.OutOctets;
                _sampleInterfaces.Add(row.InterfaceLuid);
                active++;
                // Uses the slower direction of each adapter. For example, 1 Gb/s receive and 100
                // Mb/s transmit adds 100,000,000. ulong.MaxValue marks an unknown speed and is not
                // added.
                var pairSpeed = Math.Min(row.ReceiveLinkSpeed, row.TransmitLinkSpeed);
                if (pairSpeed != ulong.MaxValue) linkSpeed += pairSpeed;
            }

            if (active == 0) return NetworkCountersSnapshot.Unavailable;

            // Sorting makes the comparison independent of row order, so the same adapters listed
            // in a different order keep the epoch.
            _sampleInterfaces.Sort();
            if (!_sampleInterfaces.SequenceEqual(_lastInterfaces))
            {
                _lastInterfaces.Clear();
                _lastInterfaces.AddRange(_sampleInterfaces);
                // A changed adapter set gets a new epoch, even if the totals happen to look
                // continuous.
                _interfaceEpoch++;
            }

            return new NetworkCountersSnapshot(
                received,
                transmitted,
                Stopwatch.GetTimestamp(),
                linkSpeed > 0 ? linkSpeed : null,
                _interfaceEpoch);
        }
        catch (Exception exception) when (exception is EntryPointNotFoundException or DllNotFoundException)
        {
            // Only a missing DLL or entry point is mapped to unavailable; any other exception
            // still propagates after the table is freed.
            return NetworkCountersSnapshot.Unavailable;
        }
        finally
        {
            // Runs on every exit path, including the early returns inside the loop, so the table
            // from GetIfTable2 is always freed.
            if (table != IntPtr.Zero) FreeMibTable(table);
        }
    }
}
