namespace SoldaZa.Presentation.Boost;

/// <summary>
/// Rolling median over the last ten samples; a missing sample ages out the
/// oldest one instead of blanking the presented value.
/// </summary>
public sealed class BoostEffectSmoother
{
    public const int Capacity = 10;

    /// <summary>
    /// Samples are kept oldest first; shifting left drops the oldest.
    /// </summary>
    private readonly double[] _samples = new double[Capacity];
    private int _count;

    public int SampleCount => _count;

    public void Reset() => _count = 0;

    public double? Add(double? value)
    {
        if (value is { } measured)
        {
            if (_count == Capacity)
            {
                Array.Copy(_samples, 1, _samples, 0, Capacity - 1);
                _count--;
            }
            // A full buffer drops its oldest sample first, so at most ten are held.
            _samples[_count++] = measured;
        }
        else if (_count > 0)
        {
            // Preserve magnitude but age stale evidence out.
            Array.Copy(_samples, 1, _samples, 0, _count - 1);
            _count--;
        }
        return Median();
    }

    public double? Median()
    {
        if (_count == 0) return null;
        // Sorts a stack copy so the arrival order in _samples stays intact; Capacity of 10 keeps
        // the stackalloc small.
        Span<double> ordered = stackalloc double[Capacity];
        _samples.AsSpan(0, _count).CopyTo(ordered);
        ordered = ordered[.._count];
        ordered.Sort();
        var middle = _count / 2;
        // For even counts the median averages the two middle values, e.g. 1, 3, 5, 9 gives 4.
        return _count % 2 == 1 ? ordered[middle] : (ordered[middle - 1] + ordered[middle]) / 2.0;
    }
}
