/*
 * Routed event arguments carrying a Cancel flag that closing-event handlers can set.
 */
using System.Windows;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    public class ClosingEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }

        public ClosingEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {

        }
    }
}
