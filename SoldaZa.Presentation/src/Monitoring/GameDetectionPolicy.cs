using System.Diagnostics.CodeAnalysis;

namespace SoldaZa.Presentation.Monitoring;

/// <summary>
/// One tick's evidence about a candidate process. Each flag is a fact, and deciding what
/// those facts add up to is <see cref="GameDetectionPolicy"/>'s job alone.
/// </summary>
public readonly record struct GameEvidence(
    bool ForegroundCoversScreen,
    bool InGameLibraryPath,
    bool SustainedUdp,
    bool SustainedCpu,
    bool KnownNonGame);

/// <summary>
/// The confidence gate of the game-detection heuristic: weighted evidence, the thresholds,
/// and the predicates themselves.
/// </summary>
/// <remarks>
/// Static and pure, so this gate is testable from a literal <see cref="GameEvidence"/>.
/// A full-screen window alone scores 40 and is not a candidate, so a fullscreen browser
/// video never qualifies by itself; a game-library path plus UDP scores 30+20 and is a
/// candidate only once the score reaches <see cref="CandidateScore"/>.
/// </remarks>
public static class GameDetectionPolicy
{
    /// <summary>Evidence weight: a window covering its whole monitor.</summary>
    public const int ForegroundFullScreenScore = 40;

    /// <summary>Evidence weight: an executable under a known game-library directory.</summary>
    public const int GameLibraryPathScore = 30;

    /// <summary>Evidence weight: sustained per-process UDP (a multiplayer session).</summary>
    public const int SustainedUdpScore = 20;

    /// <summary>Evidence weight: sustained CPU.</summary>
    public const int SustainedCpuScore = 10;

    /// <summary>Penalty for a known media/browser/shell image. The name list is weak evidence and never an exemption.</summary>
    public const int KnownNonGamePenalty = -40;

    /// <summary>The candidate threshold.</summary>
    public const int CandidateScore = 50;

    /// <summary>Consecutive ticks each UDP/CPU condition holds before its weight is granted.</summary>
    public const int SustainTicks = 3;

    /// <summary>Minimum per-process UDP bytes/sec a tick must carry to count toward <see cref="GameEvidence.SustainedUdp"/>.</summary>
    public const double UdpBytesPerSecondThreshold = 8192;

    /// <summary>Minimum process CPU percentage (0-100) a tick must carry to count toward <see cref="GameEvidence.SustainedCpu"/>.</summary>
    public const double CpuPercentThreshold = 5;

    /// <summary>Edge tolerance, in DIP: a fullscreen window may be this far short of its monitor on any edge and still cover it.</summary>
    public const int EdgeToleranceDip = 2;

    /// <summary>
    /// True when every edge of <paramref name="window"/> is within
    /// <see cref="EdgeToleranceDip"/> of the matching edge of <paramref name="monitor"/>.
    /// Empty rectangles cover nothing.
    /// </summary>
    public static bool CoversFully(ScreenRect window, ScreenRect monitor)
    {
        // A zero-area rectangle would otherwise pass the edge test against another zero-area
        // rectangle.
        if (!window.HasArea || !monitor.HasArea)
        {
            return false;
        }
        // The tolerance works in one direction only: a window larger than its monitor still counts
        // as covering it.
        return window.Left <= monitor.Left + EdgeToleranceDip
            && window.Top <= monitor.Top + EdgeToleranceDip
            && window.Right >= monitor.Right - EdgeToleranceDip
            && window.Bottom >= monitor.Bottom - EdgeToleranceDip;
    }

    /// <summary>Platform game-library directory segments. Used only as weak evidence, never as exemption.</summary>
    [SuppressMessage("Performance", "CA1861:Avoid constant arrays as arguments", Justification = "Static policy constant evaluated once per process.")]
    public static IReadOnlySet<string> GameLibrarySegments { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "steamapps", "epic games", "gog galaxy", "riot games", "rockstar games",
        "amazon games", "ea games", "origin games", "ubisoft", "battle.net",
        "xbox games", "games",
    };

    /// <summary>Image stems of known non-game media, browser, and shell processes. The list assists, it does not exempt.</summary>
    [SuppressMessage("Performance", "CA1861:Avoid constant arrays as arguments", Justification = "Static policy constant evaluated once per process.")]
    public static IReadOnlySet<string> KnownNonGames { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "chrome", "msedge", "firefox", "opera", "opera_gx", "brave", "vivaldi",
        "vlc", "mpc-hc64", "mpv", "potplayermini64", "netflix",
        "explorer", "dwm", "shellexperiencehost", "searchhost", "lockapp", "soldaza",
    };

    /// <summary>
    /// True when any directory segment of <paramref name="imagePath"/> is one of
    /// <see cref="GameLibrarySegments"/>. Backslash- or slash-separated.
    /// </summary>
    public static bool IsGameLibraryPath(string? imagePath)
    {
        if (string.IsNullOrWhiteSpace(imagePath))
        {
            return false;
        }
        // Empty entries are dropped, so leading, doubled or trailing separators add no blank
        // segments. Entries are trimmed, so " steamapps " still matches.
        var segments = imagePath.Split(['\\', '/'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // The file name itself is never checked, only the directories above it.
        for (var i = 0; i < segments.Length - 1; i++)
        {
            if (GameLibrarySegments.Contains(segments[i]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when <paramref name="imageName"/> is a known non-game image stem. Case-insensitive
    /// against the name with its extension removed (<c>chrome</c>, not <c>chrome.exe</c>).
    /// This is weak scoring evidence, never an exemption.
    /// </summary>
    public static bool IsKnownNonGame(string? imageName)
    {
        if (string.IsNullOrWhiteSpace(imageName))
        {
            return false;
        }

        var name = imageName.Trim();
        var dot = name.LastIndexOf('.');
        // A dot at index 0 is kept, so ".chrome" is not stripped. A name like "a.b.exe" only loses
        // ".exe".
        if (dot > 0)
        {
            // Strip any extension, not only a literal ".exe".
            name = name[..dot];
        }
        return KnownNonGames.Contains(name);
    }

    /// <summary>The full evidence → score sum, each weight firing on its own.</summary>
    public static int Score(GameEvidence evidence)
    {
        var score = 0;
        // The weights add independently. The maximum is 100; a known non-game needs at least 90
        // before the penalty to reach 50. For example, fullscreen plus library path plus CPU gives
        // 80, and 80 - 40 = 40, which does not qualify.
        if (evidence.ForegroundCoversScreen) score += ForegroundFullScreenScore;
        if (evidence.InGameLibraryPath) score += GameLibraryPathScore;
        if (evidence.SustainedUdp) score += SustainedUdpScore;
        if (evidence.SustainedCpu) score += SustainedCpuScore;
        if (evidence.KnownNonGame) score += KnownNonGamePenalty;
        return score;
    }

    /// <summary>
    /// True when <paramref name="score"/> reaches <see cref="CandidateScore"/>.
    /// </summary>
    public static bool IsCandidate(int score) => score >= CandidateScore;
}
