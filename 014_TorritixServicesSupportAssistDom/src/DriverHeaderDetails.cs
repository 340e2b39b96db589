/*
 * Holds the text and enabled states for the driver screen: labels and states for a primary and a
 * secondary button, plus four headers and one subheader.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    public class DriverHeaderDetails
    {
        public string DriverPrimaryButtonLabel { get; set; }
        public string DriverSecondaryButtonLabel { get; set; }
        /// <summary>
        /// These two flags pair with the two button label properties above.
        /// </summary>
        public bool DriverPrimaryButtonState { get; set; }
        public bool DriverSecondaryButtonState { get; set; }
        public string DriverHeader1 { get; set; }
        public string DriverSubHeader1 { get; set; }
        public string DriverHeader2 { get; set; }
        public string DriverHeader3 { get; set; }
        public string DriverHeader4 { get; set; }
    }
}
