/*
 * Abstracts where GPU clock readings come from. The null sampler always reports nothing. The
 * composite asks its samplers in array order and returns the first non-null result, treating a
 * throwing sampler like an empty one. Disposal reaches every sampler that supports it and gathers
 * any failures.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SoldaZa.Presentation;

/// <summary>Источник фонового снимка частот GPU.</summary>
public interface IGpuClockSampler
{
    GpuClockInfo? Sample();
}

/// <summary>Заглушка, если платформенный сэмплер видеокарты недоступен.</summary>
public sealed class NullGpuClockSampler : IGpuClockSampler
{
    public static NullGpuClockSampler Instance { get; } = new();

    private NullGpuClockSampler() { }

    public GpuClockInfo? Sample() => null;
}

/// <summary>Пробует сэмплеры по очереди и возвращает первый непустой кадр.</summary>
public sealed class CompositeGpuClockSampler : IGpuClockSampler, IAsyncDisposable
{
    private readonly IReadOnlyList<IGpuClockSampler> _samplers;

    public CompositeGpuClockSampler(params IGpuClockSampler[] samplers)
    {
        // The order of the array is the priority order used by Sample.
        _samplers = samplers;
    }

    public GpuClockInfo? Sample()
    {
        foreach (var sampler in _samplers)
        {
            GpuClockInfo? result;
            try
            {
                result = sampler.Sample();
            }
            catch
            {
                // An exception only skips this sampler, so later samplers still get a chance to
                // supply a reading.
                continue;
            }

            if (result is not null)
                return result;
        }

        return null;
    }

    public async ValueTask DisposeAsync()
    {
        List<Exception>? errors = null;
        foreach (var sampler in _samplers)
        {
            try
            {
                // Async disposal is preferred when a sampler implements both interfaces, so each
                // sampler is disposed once.
                if (sampler is IAsyncDisposable async)
                    await async.DisposeAsync().ConfigureAwait(false);
                else if (sampler is IDisposable disp)
                    disp.Dispose();
            }
            catch (Exception ex)
            {
                (errors ??= []).Add(ex);
            }
        }

        // Errors are raised only after every sampler has been tried, so one failing sampler does
        // not stop the others from being disposed.
        if (errors is not null)
            throw new AggregateException(errors);
    }
}
