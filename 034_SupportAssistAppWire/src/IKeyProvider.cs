namespace SupportAssistAppWire
{
    /// <summary>
    /// This interface provides Symmetric Key utilies 
    /// </summary>
    public interface IKeyProvider
    {
        /// <summary>
        /// Key size
        /// </summary>
        int KeySize { get; }

        /// <summary>
        /// Symmtric Key
        /// </summary>
        byte[] Key { get; set; }

        /// <summary>
        /// Time value kept with the key, held as a string.
        /// </summary>
        string CurrentTime { get; set; }
    }
}
