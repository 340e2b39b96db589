/*
 * Multi-value converter that turns a visual state and the current Visibility into a Visibility.
 * Two comma-separated lists of state names, set as properties, drive the result. Each setter
 * parses its text into state values whenever the text changes, and Convert consults only the
 * parsed lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SurfaceDTX.ViewModel;

namespace SurfaceDTX.Utility
{
    /// <summary>
    /// Converts from SurfaceDTX Visual State into Visiblity
    /// </summary>
    /// <remarks>
    /// When visual state is in the VisibleStates property it converts to visible.
    /// When the visual state is NoStateStates it sets to current Visiblity, but when not it sets to Hidden
    /// </remarks>
    internal class VisualStateToVisibility : ConverterBase<VisualStateToVisibility>, IMultiValueConverter
    {
        private string m_visibleStates;
        private string m_noChangeStates;

        public VisualStateToVisibility()
        {
            // The constructor fills both lists, so Convert has non-null lists even when markup
            // sets neither property; Tray, for example, is absent from this default, so it
            // converts to Hidden.
            VisibleStates = "SlidingOut,NotificationAttached,NotificationReadyToDetach,NotificationDetachTimeout," +
                            "BatteryLow,BatteryCritical,BatteryCriticalClose,BatteryCriticalTerminate," +
                            "DetachProcessList,NotificationFailedUnlatch,NotificationFailedLatch," +
                            "NotificationFailedToStayUnlatched,NotificationFailedGeneral,NotificationLowTbBattery";
            NoChangeStates = "";
        }

        public string VisibleStates
        {
            get
            {
                return m_visibleStates;
            }
            set
            {
                // The text is parsed again only when it differs, and each parse builds a new list;
                // Enum.Parse throws for any piece that is not a member name, including the empty
                // piece left by a trailing comma.
                if (m_visibleStates != value)
                {
                    string[] commaSerperatedStates = value.Split(',');
                    VisibleStateList = new List<SurfaceDTXVisualState>();
                    foreach (string state in commaSerperatedStates)
                    {
                        VisibleStateList.Add((SurfaceDTXVisualState)Enum.Parse(typeof(SurfaceDTXVisualState), state));
                    }
                    m_visibleStates = value;
                }
            }
        }

        private List<SurfaceDTXVisualState> VisibleStateList { get; set; }

        public string NoChangeStates
        {
            get
            {
                return m_noChangeStates;
            }
            set
            {
                if (m_noChangeStates != value)
                {
                    NoChangeStateList = new List<SurfaceDTXVisualState>();
                    // Null or empty text yields an empty list, so no state keeps the current
                    // visibility.
                    if (!string.IsNullOrEmpty(value))
                    {
                        string[] commaSerperatedStates = value.Split(',');
                        foreach (string state in commaSerperatedStates)
                        {
                            NoChangeStateList.Add((SurfaceDTXVisualState)Enum.Parse(typeof(SurfaceDTXVisualState), state));
                        }
                    }
                    m_noChangeStates = value;
                }
            }
        }

        private List<SurfaceDTXVisualState> NoChangeStateList { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Exactly two values are required: the state first, then the current visibility, which
            // no-change states return unchanged.
            if (values == null || values.Length != 2)
            {
                throw new ArgumentException("must have 2 elements a SurfaceDTXVisualState and a visibility");
            }

            if (!(values[0] is SurfaceDTXVisualState))
            {
                throw new ArgumentException("SurfaceDTXVisualState must be the type of ", "values[0]");
            }

            if (!(values[1] is Visibility))
            {
                throw new ArgumentException("Visibility must be the type of ", "values[1]");
            }

            // A state in both lists converts to Visible because the visible list is checked first;
            // a state in neither list becomes Hidden, not Collapsed.
            return VisibleStateList.Contains((SurfaceDTXVisualState)values[0]) ? Visibility.Visible :
                NoChangeStateList.Contains((SurfaceDTXVisualState)values[0]) ? (Visibility)values[1] : Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
