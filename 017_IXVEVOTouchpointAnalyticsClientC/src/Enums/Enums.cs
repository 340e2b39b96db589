namespace IXVEVO.TouchpointAnalyticsClient.Commons.Enums
{
    /// <summary>
    /// What of the server certificate is compared with the pin list.
    /// </summary>
    public enum ValidationStrategy
    {
        ValidateCertData,
        ValidatePubKey,
        ValidateThumbprint
    }

    /// <summary>
    /// The two pin lists.
    /// </summary>
    public enum CollectionSet
    {
        RootPinset,
        LeafPinset
    }

    public enum FileTypeEnum
    {
        Config,
        Mru
    }

    /// <summary>
    /// Result of a file write; SmartSupportConfigDownloader tests Success as the zero value.
    /// </summary>
    public enum FileOperationEnum
    {
        Success = 0,
        EmptyOrInvalidData,
        Unknown,
        UnauthorizedAccessException,
        GenericException
    }

    /// <summary>
    /// Keys of the command-line values handed to the token parser.
    /// </summary>
    public enum InputAgrsTypeEnum
    {
        JwtToken,
        ParentProcessName
    }

    public enum StringValueCaseTypeEnum
    {
        None,
        ToLower,
        ToUpper
    }

    /// <summary>
    /// Where a device value is read from.
    /// </summary>
    public enum DataSourceMethod
    {
        SmBios,
        Wmi
    }
}
