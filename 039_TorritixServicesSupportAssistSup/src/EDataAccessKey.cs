namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// For the keys used in data access
    /// </summary>
    public enum EDataAccessKey
    {
        /// <summary>
        /// Keys for a data access entry: table, key, value and whether to encrypt it.
        /// </summary>
        TableName,
        Key,
        Value,
        isEncrypt
    }
}
