namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// This class stores all the drivers's dependency level.
    /// </summary>
    public class DependencyDetails
    {
        /// <summary>
        /// Gets or sets the Requires dependency of the driver.
        /// </summary>
        public string[] Requires { get; set; }

        /// <summary>
        /// Gets or sets the RequiredBy dependency of the driver.
        /// </summary>
        public string[] RequiredBy { get; set; }
    }
}
