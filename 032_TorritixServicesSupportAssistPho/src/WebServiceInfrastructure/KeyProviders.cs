namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// The eTorritix API key of the asset service.
    /// </summary>
    public interface IETorritixApiKeyProvider
    {
        string GetAssetETorritixApiKey();
    }

    /// <summary>
    /// The SupportAssist key the asset service is called with.
    /// </summary>
    public interface IFileUpoloadKeyProvider
    {
        string GetAssetGeneratedKey();
    }

    /// <summary>
    /// Reads the key from the API-key store.
    /// </summary>
    public class ETorritixApiKeyProvider : IETorritixApiKeyProvider
    {
        public string GetAssetETorritixApiKey()
        {
            return TorritixServerAccessProvider.Instance.AssetETorritixApiKey;
        }
    }

    /// <summary>
    /// Reads the key from the API-key store.
    /// </summary>
    public class FileUploadKeyProvider : IFileUpoloadKeyProvider
    {
        public string GetAssetGeneratedKey()
        {
            return TorritixServerAccessProvider.Instance.AssetGeneratedKey;
        }
    }
}
