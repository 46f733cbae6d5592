using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace SoldaZa.App;

// Lets a " · "-separated text wrap only at its separators: the spaces inside
// each segment become no-break spaces, so labels stay glued to their values
// and a line break never lands between a name and its number.
public sealed class SegmentWrapConverter : IValueConverter
{
    private const char NoBreakSpace = '\u00A0';

    public object? Convert(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not string text)
        {
            // Non-string values pass through unchanged.
            return value;
        }

        // Example: "CPU 40 % · RAM 2 GB" becomes "CPU 40 %", then a no-break space and "· ", then
        // "RAM 2 GB". The dot stays on the line of the segment before it, and the only break point
        // is the ordinary space after the dot.
        return string.Join(
            NoBreakSpace + "· ",
            text.Split(" · ").Select(part => part.Replace(' ', NoBreakSpace)));
    }

    public object? ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
