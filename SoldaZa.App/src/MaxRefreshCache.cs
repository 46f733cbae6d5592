/*
 * Caches maximum refresh rates per monitor and display mode, calling the reader only on a cache
 * miss.
 */
namespace SoldaZa.App;

internal sealed class MaxRefreshCache(Func<string, int, int, uint, int> read)
{
    private readonly Func<string, int, int, uint, int> _read = read;
    private readonly Dictionary<(string Device, string Monitor, int Width, int Height, uint BitsPerPel), int> _values = [];

    public int Count => _values.Count;

    public int? Get(string device, string monitor, int width, int height, uint bitsPerPel)
    {
        if (width <= 0 || height <= 0) return null;
        var key = (device, monitor, width, height, bitsPerPel);
        if (_values.TryGetValue(key, out var cached)) return cached;
        // The monitor name is part of the cache key but is not passed to the reader.
        var rate = _read(device, width, height, bitsPerPel);
        // Non-positive readings are not cached, so later calls retry the reader.
        if (rate <= 0) return null;
        _values[key] = rate;
        return rate;
    }

    public void Clear() => _values.Clear();
}
