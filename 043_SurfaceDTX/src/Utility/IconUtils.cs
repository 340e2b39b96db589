/*
 * Turns the icon that Windows associates with a file path into a WPF ImageSource by passing it
 * through a GDI bitmap handle.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SurfaceDTX.Native;

namespace SurfaceDTX.Utility
{
    public static class IconUtils
    {
        public static ImageSource GetImageSourceFromIcon(string fullPath)
        {
            IntPtr hBitmap = System.Drawing.Icon.ExtractAssociatedIcon(fullPath).ToBitmap().GetHbitmap();

            BitmapSource bitMapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                                                                               IntPtr.Zero, Int32Rect.Empty,
                                                                               BitmapSizeOptions.FromEmptyOptions());

            // Frees the GDI handle that GetHbitmap allocated, but only after the BitmapSource has
            // been built from it.
            NativeMethods.DeleteObject(hBitmap);

            return bitMapSource;
        }
    }
}
