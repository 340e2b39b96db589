using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace SurfaceDTX.Utility
{
    /// <summary>
    /// A version of textblock with custom AutomationPeer
    /// </summary>
    internal class PoliteTextBlock : TextBlock
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new PoliteTextBlockAutomationPeer(this);
        }
    }

    /// <summary>
    /// sCustom Automation Peer for TextBlock
    /// </summary>
    internal class PoliteTextBlockAutomationPeer : TextBlockAutomationPeer
    {
        public PoliteTextBlockAutomationPeer(TextBlock owner) : base(owner)
        {
        }

        // Determine if this particular control should show up
        // in the control view of automation. Control views are
        // defined as a hierarchical view of the UI that is used
        // to meaningfully consume the UI. The content view on the
        // other hand is used to generate a complete UI tree.
        protected override bool IsControlElementCore()
        {
            // Only visible text blocks appear in the control view, so text in hidden panels is not
            // announced.
            return Owner.Visibility == Visibility.Visible;
        }

        // This method returns the AutomationControlType
        // that maps to the ControlType property for the
        // framework element supporting this automation peer.
        // Exposing UIA programmatic names as first-class
        // properties of each ContentControl subclass
        // (e.g. Button.ControlType=ControlType.Button;) would be
        // a nice improvement of the UIA infrastructure.
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Text;
        }

        // This method returns the name of the control
        // used for identification purposes only.
        // Programmatically this control is identified
        // by its control type.
        protected override string GetClassNameCore()
        {
            return Owner.GetType().Name;
        }

        protected override string GetNameCore()
        {
            // The accessible name is the text itself, so a screen reader reads the message when
            // the element is focused or found.
            return ((PoliteTextBlock)Owner).Text;
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            // While the text block is not visible it reports no children, so hidden status text
            // stays out of the automation tree.
            if (Owner.Visibility != Visibility.Visible)
            {
                return new List<AutomationPeer>();
            }
            return base.GetChildrenCore();
        }
    }
}
