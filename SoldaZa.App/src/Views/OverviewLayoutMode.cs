/*
 * An overview layout is one of three modes: Compact, Medium or Wide.
 */
namespace SoldaZa.App.Views;

public enum OverviewLayoutMode
{
    Compact,
    Medium,
    Wide
}
