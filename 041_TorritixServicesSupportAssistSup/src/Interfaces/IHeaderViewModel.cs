namespace Torritix.Services.SupportAssist.SupportAssistUI.Interfaces
{
    /// <summary>
    /// IHeaderViewModel methods and properties will be defined here
    /// </summary>
    public interface IHeaderViewModel
    {
        /// <summary>
        /// UserName of Logged in User
        /// </summary>
        string UserName { get; set; }

        /// <summary>
        /// Indicates whether the user logged in to my account
        /// </summary>
        bool IsLoggedIn { get; set; }

        /// <summary>
        /// It holds icon visibility
        /// </summary>
        string IconVisibility { get; set; }

        /// <summary>
        /// Lets the header view model call into the page, for example to show login changes.
        /// </summary>
        ICustomWindow ICustomWindow { get; set; }
    }
}
