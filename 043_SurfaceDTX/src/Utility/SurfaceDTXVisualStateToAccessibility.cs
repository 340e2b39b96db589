/*
 * Multi-value converter that builds accessible text from a visual state and a base battery title.
 * It requires exactly two inputs, a state first and a string second. It then picks a message for
 * the state from the localized resources and appends a fixed product label on a new line. States
 * without a message of their own return only that label, a state outside the handled cases throws,
 * and conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SurfaceDTX.Resources;
using SurfaceDTX.ViewModel;

namespace SurfaceDTX.Utility
{
    internal class SurfaceDTXVisualStateToAccessibility : ConverterBase<SurfaceDTXVisualStateToAccessibility>, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The required count is read from g_expectedArgs, which is set to 2 at the bottom of
            // the class.
            if (values.Length != g_expectedArgs)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Arguments length needs to be {0} not {1} ", g_expectedArgs, values.Length), "values");
            }

            if (!(values[0] is SurfaceDTXVisualState))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "SurfaceDTXVisualState must be the type of first item not {0} ", values[0].GetType()), "values");
            }

            if (!(values[1] is string))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "BaseBatteryTitle must be the type of second item not {0} ", values[1].GetType()), "values");
            }

            var state = (SurfaceDTXVisualState)values[0];
            var baseBatteryTitle = (string)values[1];
            string title = "";
            // The four battery states put the passed base title above their help text; the
            // process-list state ignores that title and uses the experience title instead.
            switch (state)
            {
                // Parts are joined by a newline and a space, so a low-battery state gives the base
                // title, then a line that starts with a space and holds the low-battery help text.
                case SurfaceDTXVisualState.BatteryLow:
                    title = string.Format(CultureInfo.InstalledUICulture, "{0}\n {1}", baseBatteryTitle, Localized.HelpPanelLow_Text);
                    break;
                case SurfaceDTXVisualState.BatteryCritical:
                    title = string.Format(CultureInfo.InstalledUICulture, "{0}\n {1}", baseBatteryTitle, Localized.HelpPanelCritical_Text);
                    break;
                case SurfaceDTXVisualState.BatteryCriticalClose:
                    title = string.Format(CultureInfo.InstalledUICulture, "{0}\n {1}", baseBatteryTitle, Localized.HelpPanelCriticalClose_Text);
                    break;
                case SurfaceDTXVisualState.BatteryCriticalTerminate:
                    title = string.Format(CultureInfo.InstalledUICulture, "{0}\n {1}", baseBatteryTitle, Localized.HelpPanelCriticalTerminate_Text);
                    break;
                case SurfaceDTXVisualState.DetachProcessList:
                    title = string.Format(CultureInfo.InstalledUICulture, "{0}\n {1}", Localized.ExperienceTitle_Text, Localized.HelpPanel_Text);
                    break;
                case SurfaceDTXVisualState.NotificationAttached:
                    title = string.Format(CultureInfo.InstalledUICulture, "{0}", Localized.AttachStatus_Attached_Text);
                    break;
                case SurfaceDTXVisualState.NotificationReadyToDetach:
                    title = string.Format(CultureInfo.InstalledUICulture, "{0}", Localized.AttachStatus_Unlached_Text);
                    break;
                // Each failure state pairs its own failure text with the same three support-link
                // parts, separated by spaces.
                case SurfaceDTXVisualState.NotificationFailedUnlatch:
                    title = string.Format(CultureInfo.InstalledUICulture, "{0}\n {1} {2} {3}", Localized.FailedUnlatch, Localized.SupportLinkPrefix, Localized.SupportLinkBody, Localized.SupportLinkSuffix);
                    break;
                case SurfaceDTXVisualState.NotificationFailedLatch:
                    title = string.Format(CultureInfo.InstalledUICulture, "{0}\n {1} {2} {3}", Localized.FailedLatch, Localized.SupportLinkPrefix, Localized.SupportLinkBody, Localized.SupportLinkSuffix);
                    break;
                case SurfaceDTXVisualState.NotificationFailedToStayUnlatched:
                    title = string.Format(CultureInfo.InstalledUICulture, "{0}\n {1} {2} {3}", Localized.FailedToStayUnlatched, Localized.SupportLinkPrefix, Localized.SupportLinkBody, Localized.SupportLinkSuffix);
                    break;
                case SurfaceDTXVisualState.NotificationFailedGeneral:
                    title = string.Format(CultureInfo.InstalledUICulture, "{0}\n {1} {2} {3}", Localized.FailedGeneral, Localized.SupportLinkPrefix, Localized.SupportLinkBody, Localized.SupportLinkSuffix);
                    break;
                case SurfaceDTXVisualState.NotificationLowTbBattery:
                    title = string.Format(CultureInfo.InstalledUICulture, "{0}\n {1}", Localized.LowTbBatteryTitle, Localized.LowTbBatteryMessage);
                    break;
                // These states leave title empty, so the result is a newline, a space and the
                // label alone.
                case SurfaceDTXVisualState.Tray:
                case SurfaceDTXVisualState.SlidingOut:
                case SurfaceDTXVisualState.NotificationDetachTimeout:
                    break;
                // Reached for enum values outside the listed cases, such as an integer cast to the
                // enum that matches no named member.
                default:
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "SurfaceDTXVisualState must be the type of {0}", values[0].GetType()));
            }
            // Formatted with the installed UI culture, like the messages above, not with the
            // binding's culture argument.
            return string.Format(CultureInfo.InstalledUICulture, "{0}\n {1}", title, "Surface DTX");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Static and shared by every instance; Convert compares the input count with it.
        /// </summary>
        static int g_expectedArgs = 2;
    }
}
