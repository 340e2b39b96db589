using Microsoft.Win32;

namespace Torritix.Services.SupportAssist.SupportAssistDeployment.Utility
{
    /// <summary>
    /// The machine checks and file, registry and process work the deployment steps rest on.
    /// </summary>
    public interface IUtilityWrapper
    {
        bool IsWindows10InSMode();

        bool IsAppxInstalled();

        bool IsRequiredSpaceAvailable();

        bool IsSAAgentInstalled();

        bool IsInstanceRunning();

        bool CheckAdminPrivilegesForCurrentUser();

        bool CheckIfCommercialInstalled();

        bool IsValidVersion();

        string Platform();

        bool CreateDirectory(string path);

        bool DeleteDirectory(string path);

        bool CopyFolderContents(string sourcePath, string destinationPath);

        void CopyFile(string sourceFile, string destinationFile, string secondDestinationFile);

        void CleanProcess();

        bool StartProcess(string folderPath, string fileName, string arguments);

        bool AddRegistryKeyValue(string valueName, string value);

        bool AddRegistryKeyValue(RegistryKey registryKey, string valueName, string value, RegistryValueKind valueKind);
    }
}
