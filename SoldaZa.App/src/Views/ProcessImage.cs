/*
 * Shows a 32×32 icon for the selected executable. The constructor binds ImagePath to
 * SelectedImagePath on the inherited DataContext, and each change runs Load, whose result replaces
 * Source. Load pulls the first large icon through the shell, turns it into a frozen bitmap and
 * frees the native handle before it returns.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using SoldaZa.Presentation;

namespace SoldaZa.App.Views;

/// <summary>
/// The selected process's icon in the details panel: the first icon of the executable at
/// <see cref="MainViewModel.SelectedImagePath"/>; blank when the path is empty or has no icon.
/// </summary>
public sealed class ProcessImage : Image
{
    public static readonly DependencyProperty ImagePathProperty = DependencyProperty.Register(
        nameof(ImagePath), typeof(string), typeof(ProcessImage),
        new PropertyMetadata(null, (d, e) => ((ProcessImage)d).Source = Load(e.NewValue as string)));

    public ProcessImage()
    {
        Width = 32;
        Height = 32;
        SetBinding(ImagePathProperty, new Binding(nameof(MainViewModel.SelectedImagePath)));
    }

    public string? ImagePath
    {
        get => (string?)GetValue(ImagePathProperty);
        set => SetValue(ImagePathProperty, value);
    }

    private static BitmapSource? Load(string? path)
    {
        // A count of 0 or a zero handle means no icon was extracted, so null is returned without
        // calling DestroyIcon.
        if (string.IsNullOrEmpty(path) || ExtractIconEx(path, 0, out nint icon, 0, 1) == 0 || icon == 0)
            return null;
        try
        {
            // The bitmap is built before the finally block destroys the handle, and that block
            // runs whether the conversion succeeds or throws.
            BitmapSource source = Imaging.CreateBitmapSourceFromHIcon(
                icon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            source.Freeze();
            return source;
        }
        finally
        {
            DestroyIcon(icon);
        }
    }

    /// <summary>
    /// Unlike the tray service, large is the out parameter and small is 0, so only the large icon
    /// is requested.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "ExtractIconExW")]
    private static extern uint ExtractIconEx(string file, int index, out nint large, nint small, uint count);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool DestroyIcon(nint icon);
}
