/*
 * Shares one LocalizationService over two locale folders; a same-named file under local
 * application data replaces the one beside the executable.
 */
namespace SoldaZa.Presentation.Localization;

public static class Loc
{
    public static LocalizationService Instance { get; } =
        new(new[]
        {
            Path.Combine(AppContext.BaseDirectory, "locales"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SoldaZa", "locales"),
        });
}
