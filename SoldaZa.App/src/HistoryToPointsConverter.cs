using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace SoldaZa.App;

// Converts a 0-100% history series, the control's actual width, and the
// control's actual height into a frozen PointCollection for a sparkline.
//
// Value[0] is the history, Value[1] is the control's ActualWidth, and
// Value[2] is the control's ActualHeight. While either dimension is zero,
// or the history has fewer than two samples, the converter returns null
// instead of dividing by a zero span.
public sealed class HistoryToPointsConverter : IMultiValueConverter
{
    public object? Convert(object?[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values is not [IReadOnlyList<double> history, double width, double height]
            || width <= 0d
            || height <= 0d
            || history.Count < 2)
        {
            return null;
        }

        // Samples are spread evenly across the full width. Example: width 100 with 5 samples gives
        // x = 0, 25, 50, 75, 100.
        double xSpan = width / (history.Count - 1);
        PointCollection points = new(history.Count);
        for (int index = 0; index < history.Count; index++)
        {
            // Out-of-range samples are clamped so the line stays inside the control.
            double value = Math.Clamp(history[index], 0d, 100d);
            // WPF's Y axis points down, so 100% maps to y = 0 (top) and 0% maps to y = height.
            points.Add(new Point(index * xSpan, height - (value / 100d) * height));
        }

        // A frozen collection is read-only and can be shared across threads without change
        // tracking.
        points.Freeze();
        return points;
    }

    public object?[] ConvertBack(object? value, Type[] targetTypes, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
