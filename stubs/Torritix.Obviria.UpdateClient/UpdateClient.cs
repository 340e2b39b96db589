// Stand-in for the vendor update SDK's client (Torritix.Obviria.UpdateClient) and the local update service it
// talks to. The service is a folder named by the environment variable OBVIRIA_UPDATE_SERVICE:
//   catalog.json  {"Supported": true, "Updates": [{package}, ...]}: the catalog for this machine (fields as
//                 CatalogPackage below)
//   downloads/    where packages are downloaded, one folder per package identifier
//   applied.json  the packages applied so far, with the extended parameters of the apply call
// A scan lists the catalog's packages not applied yet; a download fetches each package's DownloadUri over HTTP
// (through the given proxy when the application allows one) and checks its hash; applying downloads, then records
// each verified package in applied.json (no installer is run). One operation runs at a time; without the variable
// or its folder the service is unreachable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update;
using HashAlgorithm = Torritix.Obviria.Update.HashAlgorithm;

namespace Torritix.Obviria.UpdateClient
{
    public class UpdateClient : IDisposable
    {
        private readonly ApplicationInfo applicationInfo;

        public UpdateClient(ApplicationInfo applicationInfo)
        {
            this.applicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
        }

        /// <summary>The last progress of the running (or last) operation; null when none ran.</summary>
        public OperationProgress GetCurrentOperationProgress()
        {
            UpdateService.Connect();
            return UpdateService.LastProgress;
        }

        public Task<IsTorritixCatalogSupportedResult> IsTorritixCatalogSupportedAsync(CancellationToken cancellationToken, IProgress<OperationProgress> progress, ProxyInfo proxyInfo)
        {
            UpdateService service = UpdateService.Connect();
            return Task.Run(() => new IsTorritixCatalogSupportedResult { IsTorritixCatalogSupported = service.ReadCatalog().Supported });
        }

        /// <summary>The catalog's packages not applied yet; only those named in identifiers when it is given.</summary>
        public Task<ApplicableUpdatesData> GetApplicableUpdatesDataAsync(CancellationToken cancellationToken, IProgress<OperationProgress> progress, IEnumerable<Guid> identifiers, ProxyInfo proxyInfo)
        {
            UpdateService service = UpdateService.Connect();
            return Task.Run(() => service.Run(progress, operation => service.Scan(operation, identifiers)));
        }

        public Task<UpdatesDownloadResult> DownloadUpdatesAsync(List<TorritixUpdatePackageInfo> updates, CancellationToken cancellationToken, IProgress<OperationProgress> progress, ProxyInfo proxyInfo)
        {
            UpdateService service = UpdateService.Connect();
            ProxyInfo proxy = applicationInfo.IsProxyAllowed ? proxyInfo : null;
            return Task.Run(() => service.Run(progress, operation =>
            {
                UpdatesDownloadResult result = new UpdatesDownloadResult();
                try
                {
                    foreach (KeyValuePair<TorritixUpdatePackageInfo, string> downloaded in service.Download(operation, updates, proxy, 1.0))
                    {
                        if (downloaded.Value != null)
                            result.DownloadedFiles[downloaded.Key.Identifier] = downloaded.Value;
                    }
                    operation.Report(p => { p.IsCompleted = true; p.Completion = 1; });
                }
                catch (UpdateOperationCancellationException)
                {
                    // Cancelled: nothing counts as downloaded.
                }
                return result;
            }));
        }

        /// <summary>
        /// Downloads and verifies the packages, then applies the verified ones; once cancelled, the packages not
        /// applied yet answer Cancellation. restartAfterApply and logFolder
        /// are taken for the service's own restart and logs, which this stand-in does not have.
        /// </summary>
        public Task<UpdatesApplyResult> ApplyUpdatesAsync(List<TorritixUpdatePackageInfo> updates, CancellationToken cancellationToken, bool restartAfterApply,
            IProgress<OperationProgress> progress, ProxyInfo proxyInfo, string logFolder, Dictionary<string, object> extendedParameters)
        {
            UpdateService service = UpdateService.Connect();
            ProxyInfo proxy = applicationInfo.IsProxyAllowed ? proxyInfo : null;
            return Task.Run(() => service.Run(progress, operation => service.Apply(operation, updates, proxy, extendedParameters)));
        }

        public void CancelCurrentOperation()
        {
            UpdateService.Connect();
            UpdateService.Cancel();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A package as catalog.json lists it.</summary>
    internal sealed class CatalogPackage
    {
        public Guid Identifier { get; set; }
        public string ReleaseId { get; set; }
        public string Name { get; set; }
        public string VendorVersion { get; set; }
        public string TorritixVersion { get; set; }
        public string ReleaseDate { get; set; }
        public Criticality Criticality { get; set; }
        public string ComponentType { get; set; }
        public string ComponentTypeName { get; set; }
        public string Category { get; set; }
        public string CategoryName { get; set; }
        public bool IsInventoryComponent { get; set; } = true;
        public string DownloadUri { get; set; }
        public string File { get; set; }
        public long FileSize { get; set; }
        public string HashValue { get; set; }
        public HashAlgorithm HashAlgorithm { get; set; }
        public string Description { get; set; }
        public bool IsRebootRequiredToContinue { get; set; }
        public List<Guid> Requires { get; set; }
        public List<Guid> RequiredBy { get; set; }
        public List<Guid> Roots { get; set; }

        public TorritixUpdatePackageInfo ToPackage(int sortOrder)
        {
            UpdateDependency dependency = Requires == null && RequiredBy == null && Roots == null ? null : new UpdateDependency(Requires, RequiredBy, Roots);
            return new TorritixUpdatePackageInfo(Identifier, ReleaseId, Name, VendorVersion, TorritixVersion, ReleaseDate, Criticality,
                Update.ComponentType.Create(new ComponentTypeValue(ComponentType), ComponentTypeName),
                Update.Category.Create(new CategoryValue(Category), CategoryName), IsInventoryComponent, false,
                string.IsNullOrEmpty(DownloadUri) ? null : new Uri(DownloadUri), File, FileSize, HashValue, HashAlgorithm, Description,
                dependency, Requires != null && Requires.Count > 0, RequiredBy != null && RequiredBy.Count > 0, false,
                IsRebootRequiredToContinue, null, ReleaseId, null, null, new List<ISVCertification>(), null)
            { SortOrder = sortOrder };
        }
    }

    internal sealed class Catalog
    {
        public bool Supported { get; set; }
        public List<CatalogPackage> Updates { get; set; } = new List<CatalogPackage>();
    }

    internal sealed class AppliedPackage
    {
        public Guid Identifier { get; set; }
        public string ReleaseId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public Dictionary<string, object> ExtendedParameters { get; set; }
        public DateTime Applied { get; set; }
    }

    /// <summary>One running operation: its progress, delivered to the caller in order, and its cancel flag.</summary>
    internal sealed class Operation
    {
        private readonly IProgress<OperationProgress> sink;
        private readonly OperationProgress snapshot = new OperationProgress();

        public Operation(IProgress<OperationProgress> sink)
        {
            this.sink = sink;
        }

        public volatile bool CancellationRequested;

        public void Report(Action<OperationProgress> change)
        {
            OperationProgress next;
            lock (snapshot)
            {
                change(snapshot);
                snapshot.IsCancellationRequested |= CancellationRequested;
                next = snapshot.Copy();
            }
            UpdateService.LastProgress = next;
            Deliver(next);
        }

        /// <summary>Each progress reaches the caller's handlers before the next is sent, as over the service's channel.</summary>
        private void Deliver(OperationProgress progress)
        {
            if (sink == null)
                return;
            Progress<OperationProgress> posted = sink as Progress<OperationProgress>;
            if (posted == null)
            {
                sink.Report(progress);
                return;
            }
            using (ManualResetEventSlim handled = new ManualResetEventSlim())
            {
                EventHandler<OperationProgress> mark = (sender, value) =>
                {
                    if (ReferenceEquals(value, progress))
                        handled.Set();
                };
                posted.ProgressChanged += mark;
                ((IProgress<OperationProgress>)posted).Report(progress);
                handled.Wait(TimeSpan.FromSeconds(5));
                posted.ProgressChanged -= mark;
            }
        }

        public void ThrowIfCancelled()
        {
            if (!CancellationRequested)
                return;
            Report(p => { p.IsCanceled = true; p.IsCompleted = true; });
            throw new UpdateOperationCancellationException();
        }
    }

    internal sealed class UpdateService
    {
        public const string LocationVariable = "OBVIRIA_UPDATE_SERVICE";
        private static readonly object Gate = new object();
        private static Operation running;
        private static OperationProgress lastProgress;
        private readonly string folder;

        private UpdateService(string folder)
        {
            this.folder = folder;
        }

        public static OperationProgress LastProgress
        {
            get { lock (Gate) return lastProgress?.Copy(); }
            set { lock (Gate) lastProgress = value; }
        }

        public static UpdateService Connect()
        {
            string folder = Environment.GetEnvironmentVariable(LocationVariable);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                throw new UnexpectedCommunicationException("The update service is not running.");
            return new UpdateService(folder);
        }

        public static void Cancel()
        {
            lock (Gate)
            {
                if (running != null)
                    running.CancellationRequested = true;
            }
        }

        public T Run<T>(IProgress<OperationProgress> progress, Func<Operation, T> work)
        {
            Operation operation = new Operation(progress);
            lock (Gate)
            {
                if (running != null)
                    throw new InvalidOperationException("The update service is busy with another operation.");
                running = operation;
                lastProgress = new OperationProgress();
            }
            try
            {
                return work(operation);
            }
            finally
            {
                lock (Gate)
                    running = null;
            }
        }

        public Catalog ReadCatalog()
        {
            string path = Path.Combine(folder, "catalog.json");
            return File.Exists(path) ? JsonConvert.DeserializeObject<Catalog>(File.ReadAllText(path)) ?? new Catalog() : new Catalog();
        }

        private List<AppliedPackage> ReadApplied()
        {
            string path = Path.Combine(folder, "applied.json");
            return File.Exists(path) ? JsonConvert.DeserializeObject<List<AppliedPackage>>(File.ReadAllText(path)) ?? new List<AppliedPackage>() : new List<AppliedPackage>();
        }

        public ApplicableUpdatesData Scan(Operation operation, IEnumerable<Guid> identifiers)
        {
            Catalog catalog = ReadCatalog();
            HashSet<string> applied = new HashSet<string>(ReadApplied().Select(a => a.ReleaseId));
            List<CatalogPackage> packages = catalog.Updates.Where(u => identifiers == null || identifiers.Contains(u.Identifier)).ToList();
            ApplicableUpdatesData data = new ApplicableUpdatesData();
            for (int i = 0; i < packages.Count; i++)
            {
                operation.ThrowIfCancelled();
                int item = i + 1;
                operation.Report(p =>
                {
                    p.Stage = ProgressStage.Verifying;
                    p.ItemName = "Scanning Updates";
                    p.CurrentItem = item;
                    p.TotalItem = packages.Count;
                    p.Completion = p.StageCompletion = (double)item / packages.Count;
                });
                if (!applied.Contains(packages[i].ReleaseId))
                    data.PdkUpdates.Add(packages[i].ToPackage(i));
            }
            operation.Report(p => { p.IsCompleted = true; p.Completion = 1; });
            return data;
        }

        /// <summary>
        /// Downloads the packages in order; each maps to its verified file, or to null when the download or the
        /// hash check failed. share is the part of the operation's completion the downloads take.
        /// </summary>
        public List<KeyValuePair<TorritixUpdatePackageInfo, string>> Download(Operation operation, List<TorritixUpdatePackageInfo> updates, ProxyInfo proxy, double share)
        {
            List<KeyValuePair<TorritixUpdatePackageInfo, string>> files = new List<KeyValuePair<TorritixUpdatePackageInfo, string>>();
            long total = updates.Sum(u => Math.Max(u.FileSize, 0));
            long done = 0;
            for (int i = 0; i < updates.Count; i++)
            {
                TorritixUpdatePackageInfo package = updates[i];
                int item = i + 1;
                Action<long> report = bytes => operation.Report(p =>
                {
                    p.Stage = ProgressStage.Downloading;
                    p.ItemName = package.Name;
                    p.IsFaulted = false;
                    p.CurrentItem = item;
                    p.TotalItem = updates.Count;
                    p.BytesDownloaded = bytes;
                    p.TotalBytesToDownload = total;
                    p.StageCompletion = total > 0 ? Math.Min(1.0, (double)(done + bytes) / total) : 1;
                    p.Completion = p.StageCompletion * share;
                });
                report(0);
                string path = null;
                try
                {
                    path = Fetch(operation, package, proxy, report);
                }
                catch (UpdateOperationCancellationException)
                {
                    throw;
                }
                catch (Exception)
                {
                    path = null;
                }
                if (path != null && !HashMatches(path, package))
                {
                    File.Delete(path);
                    path = null;
                }
                if (path == null)
                    operation.Report(p => { p.Stage = ProgressStage.Downloading; p.ItemName = package.Name; p.IsFaulted = true; });
                done += Math.Max(package.FileSize, 0);
                files.Add(new KeyValuePair<TorritixUpdatePackageInfo, string>(package, path));
            }
            operation.Report(p =>
            {
                p.Stage = ProgressStage.Downloaded;
                p.ItemName = "Downloading Updates";
                p.IsFaulted = false;
                p.StageCompletion = 1;
                p.Completion = share;
            });
            return files;
        }

        public UpdatesApplyResult Apply(Operation operation, List<TorritixUpdatePackageInfo> updates, ProxyInfo proxy, Dictionary<string, object> extendedParameters)
        {
            UpdatesApplyResult result = new UpdatesApplyResult();
            try
            {
                ApplyDownloaded(operation, Download(operation, updates, proxy, 0.5), extendedParameters, result);
            }
            catch (UpdateOperationCancellationException)
            {
                foreach (TorritixUpdatePackageInfo package in updates.Where(u => !result.UpdateComponentApplyResultList.Any(r => r.UpdateComponent == u)))
                    result.UpdateComponentApplyResultList.Add(new UpdateComponentApplyResult { Code = ApplyResultCode.Cancellation, UpdateComponent = package });
            }
            return result;
        }

        private void ApplyDownloaded(Operation operation, List<KeyValuePair<TorritixUpdatePackageInfo, string>> files, Dictionary<string, object> extendedParameters, UpdatesApplyResult result)
        {
            List<AppliedPackage> applied = ReadApplied();
            int item = 0;
            foreach (KeyValuePair<TorritixUpdatePackageInfo, string> file in files)
            {
                operation.ThrowIfCancelled();
                TorritixUpdatePackageInfo package = file.Key;
                if (file.Value == null)
                {
                    result.UpdateComponentApplyResultList.Add(new UpdateComponentApplyResult { Code = ApplyResultCode.FileError, UpdateComponent = package });
                    continue;
                }
                item++;
                int current = item;
                operation.Report(p =>
                {
                    p.Stage = ProgressStage.Applying;
                    p.ItemName = package.Name;
                    p.IsFaulted = false;
                    p.CurrentItem = current;
                    p.TotalItem = files.Count;
                    p.StageCompletion = (double)current / files.Count;
                    p.Completion = 0.5 + p.StageCompletion / 2;
                });
                applied.Add(new AppliedPackage
                {
                    Identifier = package.Identifier,
                    ReleaseId = package.ReleaseId,
                    Name = package.Name,
                    Path = file.Value,
                    ExtendedParameters = extendedParameters,
                    Applied = DateTime.UtcNow
                });
                File.WriteAllText(Path.Combine(folder, "applied.json"), JsonConvert.SerializeObject(applied, Formatting.Indented));
                result.UpdateComponentApplyResultList.Add(new UpdateComponentApplyResult
                {
                    Code = package.IsRebootRequiredToContinue ? ApplyResultCode.RebootRequired : ApplyResultCode.Success,
                    UpdateComponent = package
                });
            }
            operation.Report(p => { p.IsCompleted = true; p.Completion = 1; });
        }

        private string PackageFolder(TorritixUpdatePackageInfo package)
        {
            return Path.Combine(folder, "downloads", package.Identifier.ToString("N"));
        }

        private static string FileName(TorritixUpdatePackageInfo package)
        {
            return Path.GetFileName((package.File ?? package.DownloadUri.AbsolutePath).Replace('\\', '/').Split('/').Last());
        }

        private string Fetch(Operation operation, TorritixUpdatePackageInfo package, ProxyInfo proxy, Action<long> report)
        {
            string target = Path.Combine(PackageFolder(package), FileName(package));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(package.DownloadUri);
            request.Proxy = proxy?.Address == null ? null : new WebProxy(proxy.Address)
            {
                Credentials = proxy.Credential == null ? null : new NetworkCredential(proxy.Credential.UserName, proxy.Credential.Password, proxy.Credential.Domain)
            };
            try
            {
                using (WebResponse response = request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(target))
                {
                    byte[] buffer = new byte[64 * 1024];
                    long received = 0;
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        operation.ThrowIfCancelled();
                        output.Write(buffer, 0, read);
                        received += read;
                        report(received);
                    }
                }
                return target;
            }
            catch (Exception)
            {
                File.Delete(target);
                throw;
            }
        }

        /// <summary>A package is verified only against the hash its catalog entry gives; none given fails.</summary>
        private static bool HashMatches(string path, TorritixUpdatePackageInfo package)
        {
            System.Security.Cryptography.HashAlgorithm algorithm;
            switch (package.HashAlgorithm)
            {
                case HashAlgorithm.MD5: algorithm = System.Security.Cryptography.MD5.Create(); break;
                case HashAlgorithm.SHA1: algorithm = System.Security.Cryptography.SHA1.Create(); break;
                case HashAlgorithm.SHA256: algorithm = System.Security.Cryptography.SHA256.Create(); break;
                case HashAlgorithm.SHA512: algorithm = System.Security.Cryptography.SHA512.Create(); break;
                default: return false;
            }
            using (algorithm)
            using (FileStream input = File.OpenRead(path))
            {
                string hash = BitConverter.ToString(algorithm.ComputeHash(input)).Replace("-", "");
                return !string.IsNullOrEmpty(package.HashValue) && string.Equals(hash, package.HashValue, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
