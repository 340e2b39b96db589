namespace Torritix.Services.SupportAssist.CommonUtilities
{
    /// <summary>
    /// Iterface defining method/properties to be implemented by a key provider
    /// </summary>
    public interface IKeyProvider
    {
        /// <summary>
        /// Gets the current time of the server
        /// </summary>
        string CurrentTime { get; set; }

        /// <summary>
        /// Gets a combination of hash of property constant values. Method prototype depicts 
        /// implementation by a constructor but it can be a Get method too
        /// </summary>
        byte[] Key { get; set; }

        /// <summary>
        /// Read-only, unlike Key and CurrentTime, so implementations fix it rather than callers.
        /// </summary>
        int KeySize { get; }
    }
}
