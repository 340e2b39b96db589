// Stand-in for Windows.Storage (ApplicationData, StorageFolder, StorageFile, FileIO) over the file system. The
// local folder of the current package (Package.Current, WinRT.Notifications) is laid out as on Windows:
// <local application data>\Packages\<family name>\LocalState, written with backslashes (run with MONO_IOMAP=all).
using System.IO;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Foundation;

namespace Windows.Storage
{
    public interface IStorageItem
    {
        string Path { get; }
    }

    public sealed class ApplicationData
    {
        private ApplicationData()
        {
        }

        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder =>
            new StorageFolder(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)
                + @"\Packages\" + Package.Current.Id.FamilyName + @"\LocalState");
    }

    public sealed class StorageFolder : IStorageItem
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>The file or folder of that name in this folder; null when there is none.</summary>
        public IAsyncOperation<IStorageItem> TryGetItemAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            IStorageItem item = File.Exists(path) ? new StorageFile(path) : Directory.Exists(path) ? new StorageFolder(path) : (IStorageItem)null;
            return Operations.Completed(item);
        }

        /// <summary>The file of that name in this folder; fails with FileNotFoundException when there is none.</summary>
        public IAsyncOperation<StorageFile> GetFileAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            var operation = new AsyncOperation<StorageFile>();
            if (File.Exists(path))
                operation.Source.SetResult(new StorageFile(path));
            else
                operation.Source.SetException(new FileNotFoundException("No such file in the folder.", path));
            return operation;
        }
    }

    public sealed class StorageFile : IStorageItem
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public static class FileIO
    {
        public static IAsyncOperation<string> ReadTextAsync(StorageFile file)
        {
            var operation = new AsyncOperation<string>();
            Task.Run(() =>
            {
                try
                {
                    operation.Source.SetResult(File.ReadAllText(file.Path));
                }
                catch (IOException e)
                {
                    operation.Source.SetException(e);
                }
            });
            return operation;
        }
    }
}
