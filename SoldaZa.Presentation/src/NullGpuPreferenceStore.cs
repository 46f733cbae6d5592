/*
 * A singleton preference store that is always unavailable. Read returns no mode, and Write stores
 * nothing and returns Unavailable.
 */
namespace SoldaZa.Presentation;

/// <summary>設定ストアを利用できない環境の既定値。</summary>
public sealed class NullGpuPreferenceStore : IGpuPreferenceStore
{
    public static NullGpuPreferenceStore Instance { get; } = new();

    private NullGpuPreferenceStore()
    {
    }

    public bool IsAvailable => false;

    public GpuPreferenceMode? Read(string imagePath) => null;

    public ShellActionResult Write(string imagePath, GpuPreferenceMode mode) => ShellActionResult.Unavailable;
}
