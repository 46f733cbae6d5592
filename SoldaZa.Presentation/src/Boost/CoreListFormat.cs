/*
 * Describe looks up each CPU Set id's logical index in the layout and keeps ids with no match
 * apart. It sorts both lists and passes each to AppendRanges, mapped indices first, then unmapped
 * ids with a # prefix, all in one comma-separated string.
 */
namespace SoldaZa.Presentation.Boost;

/// <summary>
/// Renders CPU Set ids as the LOGICAL indices the user's engine talks in, condensed
/// as ranges. 0, 2–7 means logical cores 0 and 2 through 7. Ids that cannot be mapped
/// to a core in the layout are shown as #id rather than silently dropped or guessed.
/// </summary>
public static class CoreListFormat
{
    private const char RangeSeparator = '–';

    public static string Describe(IReadOnlyList<uint> cpuSetIds, CpuLayout layout)
    {
        ArgumentNullException.ThrowIfNull(cpuSetIds);
        ArgumentNullException.ThrowIfNull(layout);

        if (cpuSetIds.Count == 0)
        {
            return string.Empty;
        }

        // If the layout repeats a CpuSetId, the last core listed wins.
        var indexByCpuSetId = new Dictionary<uint, uint>(layout.Cores.Count);
        foreach (var core in layout.Cores)
        {
            indexByCpuSetId[core.CpuSetId] = core.LogicalIndex;
        }

        var indices = new List<uint>(cpuSetIds.Count);
        var unmapped = new List<uint>();
        foreach (var cpuSetId in cpuSetIds)
        {
            if (indexByCpuSetId.TryGetValue(cpuSetId, out var logicalIndex))
            {
                indices.Add(logicalIndex);
            }
            else
            {
                unmapped.Add(cpuSetId);
            }
        }

        // AppendRanges finds runs only in sorted input, and a duplicate id breaks a run and prints
        // twice.
        indices.Sort();
        unmapped.Sort();

        var text = new System.Text.StringBuilder();
        AppendRanges(text, indices, prefix: string.Empty);
        AppendRanges(text, unmapped, prefix: "#");
        return text.ToString();
    }

    private static void AppendRanges(System.Text.StringBuilder text, List<uint> values, string prefix)
    {
        for (var i = 0; i < values.Count; i++)
        {
            var rangeStart = i;
            // The run grows while each next value is one higher, leaving i on its last element.
            while (i + 1 < values.Count && values[i + 1] == values[i] + 1)
            {
                i++;
            }

            // The check is on the shared builder rather than on i, so the # list follows the
            // mapped list after a separator.
            if (text.Length > 0)
            {
                text.Append(", ");
            }

            // Only runs of three or more collapse: 2,3,4 becomes 2–4, but 2,3 stays 2, 3.
            if (i - rangeStart >= 2)
            {
                text.Append(prefix).Append(values[rangeStart]).Append(RangeSeparator)
                    .Append(prefix).Append(values[i]);
            }
            else
            {
                for (var j = rangeStart; j <= i; j++)
                {
                    if (j > rangeStart)
                    {
                        text.Append(", ");
                    }

                    text.Append(prefix).Append(values[j]);
                }
            }
        }
    }
}
