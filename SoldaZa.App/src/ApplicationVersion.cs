using System.Reflection;

namespace SoldaZa.App;

/// <summary>
/// Major.minor.build of the executing assembly, e.g. 2.4.1; the revision part is dropped.
/// </summary>
public static class ApplicationVersion
{
    /// <summary>
    /// Falls back to "—" when the assembly has no version.
    /// </summary>
    public static string Current { get; } =
        (Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "—");
}
