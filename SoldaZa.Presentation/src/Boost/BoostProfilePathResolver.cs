/*
 * Fills in missing image paths for processes targeted by the selected game's boost profile. Paths
 * come from a caller-supplied reader and are cached per process identity. When no game is
 * selected, each call clears the cache. Otherwise it drops entries for processes that are no
 * longer live, and returns early if the game has no profile targets. Paths are written directly
 * into each ProcessInfo's ImagePath. At most MaxQueriesPerSnapshot reads happen per call, and no
 * new reads start once the cache holds MaxCachedProcesses entries.
 */
using System.Collections.Generic;
using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Monitoring;
using Data = SoldaZa.Contracts.V1;

namespace SoldaZa.Presentation.Boost;
using IO = System.IO;

public sealed class BoostProfilePathResolver
{
    public const int MaxQueriesPerSnapshot = 4;
    public const int MaxCachedProcesses = 256;
    /// <summary>
    /// Keyed by PID plus start time, so a reused PID with a different start time gets a separate
    /// entry.
    /// </summary>
    private readonly Dictionary<(uint Pid, long StartTime), Entry> _cache = new();

    public async Task ResolveAsync(
        IList<ProcessInfo> processes,
        IReadOnlySet<(uint Pid, long StartTime)> live,
        SelectedGame? game,
        BoostProfiles profiles,
        Func<uint, long, CancellationToken, Task<string>> readPath,
        CancellationToken token)
    {
        if (game is null)
        {
            _cache.Clear();
            return;
        }
        foreach ((uint, long) key in _cache.Keys.Where(key => !live.Contains(key)).ToArray())
        {
            _cache.Remove(key);
        }
        ProcessInfo? selected = processes.FirstOrDefault(p => p.Pid == game.Pid && p.StartTime == game.StartTime);
        BoostGameProfile? profile = selected is null
            ? null
            : profiles.FindGame(game.Name, BoostProfileStore.NormalizePath(selected.ImagePath));
        if (profile is null || profile.Targets.Count == 0)
        {
            return;
        }
        int queries = 0;
        foreach (ProcessInfo process in processes)
        {
            token.ThrowIfCancellationRequested();
            // Skips processes that already carry a path, and those without a usable identity.
            if (process.Pid == 0 || process.StartTime <= 0 || process.ImagePath.Length > 0)
            {
                continue;
            }
            if (process.Pid == game.Pid && process.StartTime == game.StartTime)
            {
                continue;
            }
            if (!profile.Targets.Any(t => string.Equals(t.Name, process.Name, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }
            var key = (process.Pid, process.StartTime);
            // A cached path is reused only if the cached name still matches. Otherwise the entry
            // is discarded and the path is read again.
            if (_cache.TryGetValue(key, out Entry? cached))
            {
                if (string.Equals(cached.Name, process.Name, StringComparison.OrdinalIgnoreCase))
                {
                    process.ImagePath = cached.Path;
                    continue;
                }
                _cache.Remove(key);
            }
            // Skipped processes keep an empty path until a later call. For example, with six
            // uncached targets, four are read now and two wait.
            if (queries >= MaxQueriesPerSnapshot || _cache.Count >= MaxCachedProcesses)
            {
                continue;
            }
            queries++;
            string raw = await readPath(process.Pid, process.StartTime, token).ConfigureAwait(false);
            token.ThrowIfCancellationRequested();
            // A result that is not fully qualified is cached as an empty path, so that process is
            // not queried again while it stays live.
            string path = IO::Path.IsPathFullyQualified(raw) ? BoostProfileStore.NormalizePath(raw) : string.Empty;
            _cache[key] = new Entry(process.Name, path);
            process.ImagePath = path;
        }
    }

    private sealed record Entry(string Name, string Path);
}
