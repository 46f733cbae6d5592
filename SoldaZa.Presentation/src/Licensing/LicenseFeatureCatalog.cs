using SoldaZa.Presentation.Localization;
using System.Collections.Generic;
using System.Linq;

namespace SoldaZa.Presentation.Licensing;

/// <summary>
/// The closed catalog of advanced-feature ids, mapping each known id to a
/// localized label; ids this catalog does not know are shown verbatim, so an
/// unknown feature still displays usefully, and never as a crash or an empty row.
/// </summary>
public static class LicenseFeatureCatalog
{
    /// <summary>
    /// Every advanced-feature id the catalog knows, in display order, grouped by
    /// kind. The fixed order keeps the panel stable across refreshes.
    /// </summary>
    public static readonly IReadOnlyList<string> KnownIds =
    [
        "process.priority", "cpu.affinity", "process.memory", "process.lifecycle",
        "gpu.priority", "gpu.tuning",
        "system.power", "system.tweaks",
        "network.accel",
        "boost.realtime",
    ];

    /// <summary>The resource key holding the catalog label for a known id.</summary>
    public static string KeyFor(string featureId) => "Settings.License.Feature." + featureId;

    /// <summary>
    /// The label for a feature id, or the id itself when the catalog does not
    /// know it: an unknown feature is still a real entitlement the user holds,
    /// and hiding it would misstate what the current key grants.
    /// </summary>
    public static string Describe(string featureId) =>
        KnownIds.Contains(featureId, System.StringComparer.Ordinal) ? Loc.Instance[KeyFor(featureId)] : featureId;
}
