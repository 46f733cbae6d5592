using System.Buffers.Binary;
using System.Runtime.InteropServices;
using SoldaZa.Presentation.Memory;

namespace SoldaZa.App;

/// <summary>
/// Reads memory module details from the raw SMBIOS firmware table.
/// </summary>
internal static class WindowsMemoryHardwareReader
{
    private const uint RawSmbiosProvider = 0x52_53_4D_42; // 'RSMB', Raw SMBIOS Firmware Table

    // Caps the size of the table that is parsed.
    private const int MaxBytes = 1024 * 1024;

    // Caps the number of structures walked.
    private const int MaxRecords = 4096;

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern uint GetSystemFirmwareTable(uint provider, uint tableId, [Out] byte[] buffer, uint bufferSize);

    /// <summary>Reads the raw SMBIOS table (size query first, then the table) and parses it.</summary>
    internal static MemoryHardwareInfo Read()
    {
        var size = GetSystemFirmwareTable(RawSmbiosProvider, 0, [], 0);
        if (size is 0 or > MaxBytes) return MemoryHardwareInfo.Unknown;
        var buffer = new byte[size];
        var read = GetSystemFirmwareTable(RawSmbiosProvider, 0, buffer, size);
        return read == 0 || read > size ? MemoryHardwareInfo.Unknown : Parse(buffer.AsSpan(0, (int)read));
    }

    internal static MemoryHardwareInfo Parse(ReadOnlySpan<byte> raw)
    {
        if (raw.Length is < 8 or > MaxBytes) return MemoryHardwareInfo.Unknown;
        // Bytes 4 to 7 of the header hold the table length, and this must equal the bytes that
        // follow; for example a 108-byte buffer needs 100 there.
        if (BinaryPrimitives.ReadUInt32LittleEndian(raw[4..]) != raw.Length - 8) return MemoryHardwareInfo.Unknown;

        var table = raw[8..];
        var records = new List<(int start, int length)>();
        var arrayUses = new Dictionary<ushort, byte>();

        // Walk every structure and its null-terminated string area before evaluating memory fields.
        for (var position = 0; position < table.Length;)
        {
            // Each record needs at least its 4-byte header, and the record cap bounds the work
            // done on a malformed table.
            if (records.Count >= MaxRecords || table.Length - position < 4) return MemoryHardwareInfo.Unknown;
            var length = table[position + 1];
            if (length is < 4 || length > table.Length - position) return MemoryHardwareInfo.Unknown;
            var cursor = position + length;
            while (cursor + 1 < table.Length && (table[cursor] != 0 || table[cursor + 1] != 0)) cursor++;
            // A record with no double-null end to its string area means the table is truncated.
            if (cursor + 1 >= table.Length) return MemoryHardwareInfo.Unknown;

            var record = table.Slice(position, length);
            records.Add((position, length));
            if (record[0] == 16)
            {
                // Type 16 records map an array handle to its Use byte; a duplicate handle makes
                // the table ambiguous and is rejected.
                if (length < 6 || !arrayUses.TryAdd(BinaryPrimitives.ReadUInt16LittleEndian(record[2..]), record[5]))
                    return MemoryHardwareInfo.Unknown;
            }

            position = cursor + 2;
            if (record[0] == 127) break; // End-of-Table Indicator is final in the standard, but fields already parsed are preserved.
        }

        uint? configuredSpeed = null;
        var isDdr = true;
        var anyPopulated = false;
        MemoryProfileState? profile = null;
        foreach (var (start, length) in records)
        {
            var record = table.Slice(start, length);
            if (record[0] != 17) continue;
            if (length < 21) return MemoryHardwareInfo.Unknown;
            // A size of zero marks an empty slot, which is skipped.
            if (BinaryPrimitives.ReadUInt16LittleEndian(record[12..]) == 0) continue;
            if (!arrayUses.TryGetValue(BinaryPrimitives.ReadUInt16LittleEndian(record[4..]), out var arrayUse) ||
                arrayUse is < 3 or > 7) return MemoryHardwareInfo.Unknown;
            if (arrayUse != 3) continue;

            if (length < 34) return MemoryHardwareInfo.Unknown;
            uint rawConfiguredSpeed = BinaryPrimitives.ReadUInt16LittleEndian(record[32..]);
            // 0xFFFF means the speed is held in the 32-bit extended field at offset 88.
            if (rawConfiguredSpeed == 0xFFFF)
            {
                if (length < 92) return MemoryHardwareInfo.Unknown;
                rawConfiguredSpeed = BinaryPrimitives.ReadUInt32LittleEndian(record[88..]);
                if (rawConfiguredSpeed > int.MaxValue) return MemoryHardwareInfo.Unknown;
            }

            // Every populated module must report the same configured speed, otherwise the speed is
            // reported as unknown.
            if (rawConfiguredSpeed == 0 || configuredSpeed is uint observed && observed != rawConfiguredSpeed) return MemoryHardwareInfo.Unknown;
            configuredSpeed = rawConfiguredSpeed;
            anyPopulated = true;
            // DDR stays true only while every module's type is in this list.
            isDdr = isDdr && record[18] is
                18 or   // DDR
                19 or   // DDR2
                20 or   // DDR2 FB-DIMM
                24 or   // DDR3
                26 or   // DDR4
                27 or   // LPDDR
                28 or   // LPDDR2
                29 or   // LPDDR3
                30 or   // LPDDR4
                34 or   // DDR5
                35;     // LPDDR5

            uint rawSpeed = BinaryPrimitives.ReadUInt16LittleEndian(record[21..]);
            if (rawSpeed == 0xFFFF)
                rawSpeed = length >= 88 ? BinaryPrimitives.ReadUInt32LittleEndian(record[84..]) : 0;
            if (rawSpeed > int.MaxValue) rawSpeed = 0;
            var rawVoltage = length >= 40 ? BinaryPrimitives.ReadUInt16LittleEndian(record[38..]) : (ushort)0;
            var module = MemoryProfileEstimator.Estimate(record[18], rawConfiguredSpeed, rawSpeed, rawVoltage);
            // The profile is kept only while every module gives the same estimate, and any
            // mismatch makes it Unknown.
            profile = profile is not { } observedProfile
                ? module
                : observedProfile == module ? profile : MemoryProfileState.Unknown;
        }

        return anyPopulated
            ? new MemoryHardwareInfo(configuredSpeed, isDdr, profile ?? MemoryProfileState.Unknown)
            : MemoryHardwareInfo.Unknown;
    }
}
