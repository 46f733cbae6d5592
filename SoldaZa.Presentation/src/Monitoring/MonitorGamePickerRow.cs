/*
 * Builds immutable process-picker rows from ProcessInfo and exposes one space-separated search
 * string of name, PID and image path.
 */
using SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Monitoring;

public sealed record MonitorGamePickerRow(uint Pid, long StartTime, string Name, string ImagePath)
{
    public static MonitorGamePickerRow From(ProcessInfo process) =>
        new(process.Pid, process.StartTime, process.Name, process.ImagePath);

    public string SearchText => $"{Name} {Pid} {ImagePath}";
}
