namespace Torritix.Services.SupportAssist.Repository
{
    /// <summary>
    /// Reads and writes the agent's values in the Windows registry. A value named without a RegistryEnum
    /// belongs to the agent's own key.
    /// </summary>
    public interface IRepository
    {
        /// <summary>
        /// Gets or sets whether the system runs Windows 10 in S mode
        /// </summary>
        bool IsWin10S { get; set; }

        /// <summary>
        /// Gets the value name under the key that registryKey stands for, converted to T
        /// </summary>
        T GetValue<T>(RegistryEnum registryKey, string name);

        /// <summary>
        /// Sets the value name of the agent's own key
        /// </summary>
        void SetValue<T>(string name, T value);

        /// <summary>
        /// Sets the value name under the key that registryKey stands for
        /// </summary>
        void SetValue<T>(RegistryEnum registryKey, string name, T value);

        /// <summary>
        /// Gets the folder where the DDV collector archives its files
        /// </summary>
        string GetDDVArchiveDirectory();

        /// <summary>
        /// Gets the folder where the DDV collector is installed
        /// </summary>
        string GetDDVInstallDirectory();
    }
}
