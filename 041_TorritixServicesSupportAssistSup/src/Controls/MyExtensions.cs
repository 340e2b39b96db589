using mshtml;
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Controls
{
    /// <summary>
    /// Extension class for the web browser which helps with zooming.
    /// </summary>
    public static class MyExtensions
    {
        /// <summary>
        /// Sets the zoom.
        /// </summary>
        /// <param name="WebBrowser1">The web browser1.</param>
        /// <param name="Zoom">The zoom.</param>
        public static void SetZoom(this System.Windows.Controls.WebBrowser WebBrowser1, double Zoom)
        {
            IHTMLDocument2 doc = WebBrowser1.Document as IHTMLDocument2;

            // Before a page has loaded, Document is null and the call does nothing.
            if (doc != null && doc.parentWindow != null)
            {
                // The zoom is formatted with the invariant culture so the script always gets a dot
                // as decimal separator. For example, 1.25 stays "1.25" and never becomes "1,25",
                // which JScript would misread.
                doc.parentWindow.execScript(@"if( document.body !== null && document.body !== 'undefined' &&  document.body.style !== null && document.body.style !== 'undefined'){document.body.style.zoom=" + Zoom.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + ";}", "JScript");
            }
        }
    }
}
