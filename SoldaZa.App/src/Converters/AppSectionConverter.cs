using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SoldaZa.Presentation;

namespace SoldaZa.App.Converters;

/// <summary>
/// Compares MainViewModel.SelectedSection with the section named in the parameter: gives a
/// Visibility for page hosts and a bool for navigation buttons; a checked button selects its section.
/// </summary>
public sealed class AppSectionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var match = value is AppSection section && section.ToString() == parameter as string;
        return targetType == typeof(Visibility) ? match ? Visibility.Visible : Visibility.Collapsed : match;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is true && Enum.TryParse(parameter as string, out AppSection section) ? section : Binding.DoNothing;
}
