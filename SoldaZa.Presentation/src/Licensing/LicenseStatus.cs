using SoldaZa.Contracts.V1;
using SoldaZa.Presentation.Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldaZa.Presentation.Licensing;

/// <summary>
/// Immutable view model for the license panel; instances come only from the factories and static
/// states below, never the private constructor directly.
/// </summary>
public sealed class LicenseStatus
{
    /// <summary>
    /// Every string starts empty and the list starts empty, so non-valid states never expose null
    /// to bindings.
    /// </summary>
    private LicenseStatus(LicenseStatusKind kind)
    {
        Kind = kind;
        Subject = string.Empty;
        Plan = string.Empty;
        FeatureIds = [];
        DeviceId = string.Empty;
        InvalidReasonKey = string.Empty;
    }

    public static LicenseStatus Rejected(ErrorCode code)
        => new(LicenseStatusKind.Invalid) { InvalidReasonKey = LocKeys.ForErrorCode(code) };

    /// <summary>
    /// Copies features so the status is unaffected by later changes to the description.
    /// </summary>
    public static LicenseStatus FromDescription(EntitlementDescription description, long nowUnixMs)
    {
        ArgumentNullException.ThrowIfNull(description);
        return new LicenseStatus(LicenseStatusKind.Valid)
        {
            Subject = description.Subject,
            Plan = description.Plan,
            FeatureIds = [.. description.Features],
            DeviceId = description.DeviceId,
            ExpiresAtMs = description.ExpiresAtMs,
            RemainingDays = RemainingDaysOf(description.ExpiresAtMs, nowUnixMs),
        };
    }

    public LicenseStatusKind Kind { get; }

    public string Subject { get; private init; }

    /// <summary>The plan label, empty for a valid key that names no tier.</summary>
    public string Plan { get; private init; }

    public IReadOnlyList<string> FeatureIds { get; private init; }

    public string DeviceId { get; private init; }

    public long ExpiresAtMs { get; private init; }

    public int RemainingDays { get; private init; }

    /// <summary>The resource key of the rejection reason, or empty outside Invalid.</summary>
    public string InvalidReasonKey { get; private init; }

    /// <summary>
    /// Whether the status row is shown at all. The panel is hidden until a key
    /// has been checked, so a fresh installation keeps a clean form.
    /// </summary>
    public bool IsVisible => Kind != LicenseStatusKind.Empty;

    /// <summary>Whether the advanced-feature list carries any rows.</summary>
    public bool HasFeatures => Kind == LicenseStatusKind.Valid && FeatureIds.Count > 0;

    /// <summary>
    /// Whether the key was accepted yet grants no advanced feature. Shown as its
    /// own line so a valid-but-empty entitlement is not mistaken for a failed
    /// check.
    /// </summary>
    public bool IsValidWithoutFeatures => Kind == LicenseStatusKind.Valid && FeatureIds.Count == 0;

    /// <summary>
    /// Any kind not listed, in practice Invalid, shows the rejection reason looked up from
    /// InvalidReasonKey.
    /// </summary>
    public string HeadlineText => Kind switch
    {
        LicenseStatusKind.Empty => string.Empty,
        LicenseStatusKind.Checking => Loc.Instance["Settings.License.Checking"],
        LicenseStatusKind.Valid => Plan.Length == 0
            ? Loc.Instance["Settings.License.Valid"]
            : Loc.Instance.Format("Settings.License.ValidPlanFormat", Plan),
        LicenseStatusKind.Unreachable => Loc.Instance["Settings.License.Unreachable"],
        _ => Loc.Instance.Format("Settings.License.InvalidFormat", Loc.Instance[InvalidReasonKey]),
    };

    /// <summary>
    /// One line of validity detail for a verified key: who it was issued to, when
    /// it runs out, and what it binds to. Empty outside the valid state, because
    /// none of those fields means anything for a rejected or unknown key.
    /// </summary>
    public string DetailText
    {
        get
        {
            if (Kind != LicenseStatusKind.Valid)
                return string.Empty;
            // Expiry is shown as a short date in the local time zone and the UI culture.
            var expires = DateTimeOffset.FromUnixTimeMilliseconds(ExpiresAtMs)
                .ToLocalTime().ToString("d", Loc.Instance.Culture);
            var parts = new List<string>(capacity: 3)
            {
                Loc.Instance.Format("Settings.License.ExpiresFormat", expires, RemainingDays),
                DeviceId.Length == 0
                    ? Loc.Instance["Settings.License.DeviceAny"]
                    : Loc.Instance.Format("Settings.License.DeviceBoundFormat", DeviceId),
            };
            // The subject leads the line when present, for example "name · expires … · any
            // device".
            if (Subject.Length > 0)
                parts.Insert(0, Subject);
            return string.Join(" · ", parts);
        }
    }

    /// <summary>The advanced features the key grants, in display order.</summary>
    public IReadOnlyList<LicenseFeatureRow> Features
    {
        get
        {
            var rows = new List<LicenseFeatureRow>();
            rows.AddRange(FeatureIds.Select(id => new LicenseFeatureRow(id)));
            return [.. rows];
        }
    }

    /// <summary>
    /// Whole days left, rounded down: 1.9 days gives 1, and a past or present expiry gives 0 rather
    /// than a negative count.
    /// </summary>
    private static int RemainingDaysOf(long expiresAtMs, long nowUnixMs)
    {
        const long msPerDay = 86_400_000;
        var remaining = expiresAtMs - nowUnixMs;
        return remaining <= 0 ? 0 : (int)(remaining / msPerDay);
    }

    public static LicenseStatus Empty { get; } = new(LicenseStatusKind.Empty);

    public static LicenseStatus Checking { get; } = new(LicenseStatusKind.Checking);

    public static LicenseStatus Unreachable { get; } = new(LicenseStatusKind.Unreachable);

    public static LicenseStatus BadHex { get; } = new(LicenseStatusKind.Invalid)
    {
        InvalidReasonKey = "Settings.License.BadHex",
    };
}

/// <summary>
/// One row of the verified key's advanced-feature list.
/// </summary>
public sealed class LicenseFeatureRow
{
    public LicenseFeatureRow(string featureId)
    {
        Id = featureId;
    }

    /// <summary>The advanced-feature id, the stable machine-checked identity.</summary>
    public string Id { get; }

    /// <summary>The label shown in the row; see <see cref="LicenseFeatureCatalog"/>.</summary>
    public string LabelText => LicenseFeatureCatalog.Describe(Id);

    public override string ToString() => LabelText;
}
