using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace SurfaceDTX.Utility
{
    /// <summary>
    /// A version of menu with custom AutomationPeer
    /// </summary>
    internal class PoliteMenu : Menu
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new PoliteMenuAutomationPeer(this);
        }
    }

    /// <summary>
    /// sCustom Automation Peer for Menu
    /// </summary>
    internal class PoliteMenuAutomationPeer : MenuAutomationPeer
    {
        public PoliteMenuAutomationPeer(Menu owner) : base(owner)
        {
        }

        // Determine if this particular control should show up
        // in the control view of automation. Control views are
        // defined as a hierarchical view of the UI that is used
        // to meaningfully consume the UI. The content view on the
        // other hand is used to generate a complete UI tree.
        protected override bool IsControlElementCore()
        {
            // Hidden or collapsed menus drop out of the control view, so only the visible menu is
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
            // Reported as a list rather than a menu, which changes how screen readers announce it.
            return AutomationControlType.List;
        }

        // This method returns the name of the control
        // used for identification purposes only.
        // Programmatically this control is identified
        // by its control type.
        protected override string GetClassNameCore()
        {
            return Owner.GetType().Name;
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            // While the menu is not visible it reports no children, so screen readers cannot reach
            // items of a hidden menu.
            if (Owner.Visibility != Visibility.Visible)
            {
                return new List<AutomationPeer>();
            }
            return base.GetChildrenCore();
        }
    }
}
