/*
 * Holds a GPU's name, dedicated memory and driver version and formats them as a model label and a
 * detail line joined by " · ", or "—" when neither detail is present.
 */
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

/// <summary>
/// Identity-only GPU hardware snapshot. No live utilization or temperature.
/// </summary>
public sealed record GpuHardwareInfo(
    string ModelName,
    double? DedicatedMemoryMb,
    string? DriverVersion)
{
    public string ModelText => ModelName.Length > 0
        ? ModelName
        : Loc.Instance["Overview.HardwareUnknown"];

    public string DetailText
    {
        get
        {
            var parts = new List<string>(capacity: 2);

            if (DedicatedMemoryMb is > 0)
                parts.Add(FormatMegabytes(DedicatedMemoryMb.Value));

            // A null, empty or whitespace-only driver version is left out.
            if (!string.IsNullOrWhiteSpace(DriverVersion))
                parts.Add(Loc.Instance.Format("Overview.GpuDriverFormat", DriverVersion));

            return parts.Count > 0 ? string.Join(" · ", parts) : "—";
        }
    }

    private static string FormatMegabytes(double mb)
    {
        // At 1024 MB and above the value switches to gigabytes with one decimal, e.g. 6144 gives
        // 6.0 GB, while 512.4 gives 512 MB.
        if (mb >= 1024)
            return (mb / 1024.0).ToString("F1", Loc.Instance.Culture) + " GB";
        return mb.ToString("F0", Loc.Instance.Culture) + " MB";
    }
}
