using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SoldaZa.App.Converters;

/// <summary>Sabit ölçülerin bir çarpanla çarpılması:
/// MaxWidth/Width gibi XAML değer alanları çarpan kabul etmez, bu dönüştürücü köprü kurar.</summary>
public sealed class ScaleConverter : IValueConverter
{
    public double Factor { get; set; } = 1;

    /// <summary>
    /// A value that is not a double, or is zero or less, gives infinity, which leaves a MaxWidth
    /// unbounded. For example, 300 with Factor 1.5 gives 450.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is double width && width > 0 ? width * Factor : double.PositiveInfinity;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
}

/// <summary>Gezinme şeridi kompakt şekli için iç aralık.</summary>
public sealed class CompactThicknessConverter : IValueConverter
{
    public Thickness Regular { get; set; }

    public Thickness Compact { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is true ? Compact : Regular;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
}
