namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Modal class to get the details of Contact/Shipping Address ComboBox
    /// </summary>
    public class ComboBoxValues
    {
        /// <summary>
        /// Nothing here stops two entries in a list from sharing a Code.
        /// </summary>
        public string Code { get; set; }

        public string Description { get; set; }
    }
}
