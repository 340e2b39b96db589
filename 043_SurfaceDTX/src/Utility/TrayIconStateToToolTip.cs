/*
 * Value converter that maps a tray icon state to tooltip text. The static constructor builds the
 * text for every state once, and Convert reads it back by index. Each tooltip fills the localized
 * format with the resource string named after its state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using SurfaceDTX.Resources;
using SurfaceDTX.ViewModel;

namespace SurfaceDTX.Utility
{
    public class TrayIconStateToToolTip : IValueConverter
    {
        static private string[] g_ToolTips;

        static TrayIconStateToToolTip()
        {
            string[] names = Enum.GetNames(typeof(TrayIconState));
            string format = Localized.TrayIconTextFormat;
            g_ToolTips = new string[names.Length];
            int i = 0;
            foreach (string name in names)
            {
                string tooltip =
                    string.Format(CultureInfo.CurrentCulture, format, Localized.ResourceManager.GetString(name));
                // Text longer than 63 characters is cut to its first 62 plus an ellipsis, so an
                // 80-character tooltip becomes 63. Enum.GetNames orders names by value, so slot i
                // matches (int)state when the values run upward from 0.
                g_ToolTips[i++] = tooltip != null && tooltip.Length > 63 ? tooltip.Remove(62) + "…"  // Tooltip L3 max length is 63
                                       : tooltip;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(value is TrayIconState))
            {
                throw new ArgumentException("must not be A non-null TrayIconState", "value");
            }
            var state = (TrayIconState)value;
            return g_ToolTips[(int)state];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
