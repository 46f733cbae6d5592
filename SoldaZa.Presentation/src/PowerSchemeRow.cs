/*
 * Holds one power scheme for display, and shows a localized label when its name is empty.
 */
using SoldaZa.Presentation.Localization;

namespace SoldaZa.Presentation;

public sealed record PowerSchemeRow(
    string Guid,
    string Name,
    bool IsActive)
{
    public string DisplayText => string.IsNullOrEmpty(Name)
        ? Loc.Instance["Drawer.PowerSchemeUnnamed"]
        : Name;
}
