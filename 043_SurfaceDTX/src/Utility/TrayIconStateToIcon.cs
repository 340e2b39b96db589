/*
 * Value converter that maps a tray icon state and a bool parameter to one of two icon sets. True
 * picks the set loaded with the plain suffix and false picks the set whose files end in -Black.
 * Both sets are static arrays that the first constructed instance loads and every later instance
 * shares, and Convert indexes them by the state's integer value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SurfaceDTX.ViewModel;

namespace SurfaceDTX.Utility
{
    public class TrayIconStateToIcon : DependencyObject, IValueConverter
    {
        static private ImageSource[] g_Icons;
        static private ImageSource[] g_DarkIcons;

        public TrayIconStateToIcon()
        {
            if (g_Icons == null)
            {
                InitIcons(out g_Icons, ".ico");
            }

            if (g_DarkIcons == null)
            {
                InitIcons(out g_DarkIcons, "-Black.ico");
            }
        }

        void InitIcons(out ImageSource[] icons, string fileNameSuffix)
        {
            // The array is sized by the name count and each icon is stored at its enum value, so
            // TrayIconState values must run from 0 to count minus 1 or the store goes out of
            // range.
            int count = Enum.GetNames(typeof(TrayIconState)).Length;
            icons = new ImageSource[count];

            // In the designer every slot gets the system error icon, and no resource files are
            // loaded.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                // Simply return an error icon at design time.
                for (int i = 0; i < count; ++i)
                {
                    icons[i] = Imaging.CreateBitmapSourceFromHBitmap(SystemIcons.Error.ToBitmap().GetHbitmap(),
                                                                     System.IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                return;
            }


            ImageSourceConverter sourceConverter = new ImageSourceConverter();
            string[] names = Enum.GetNames(typeof(TrayIconState));
            var values = Enum.GetValues(typeof(TrayIconState));
            for (int i = 0; i < names.Length; i++)
            {
                // Each path is the enum member name plus the suffix under Resources; the as cast
                // leaves a slot null if the converted object is not an ImageSource.
                icons[(int)values.GetValue(i)] = sourceConverter.ConvertFromString("pack://application:,,,/Resources/" + names[i] + fileNameSuffix) as ImageSource;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(value is TrayIconState))
            {
                throw new ArgumentException("must be a TrayIconState", "value");
            }

            if (!(parameter is bool))
            {
                throw new ArgumentException("must be bool", "parameter");
            }

            var state = (TrayIconState)value;
            bool light = (bool)parameter;
            if (light)
            {
                return g_Icons[(int)state];
            }
            else
            {
                return g_DarkIcons[(int)state];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
