// Stand-in for the vendor update SDK (Torritix.Obviria.Update): the package, progress, proxy and result types
// that the driver manager (part 015) exchanges with the update client. Only the members it uses.
using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Update
{
    /// <summary>Who calls the update service: application type, its version and whether a proxy may be used.</summary>
    public class ApplicationInfo
    {
        public ApplicationInfo(string applicationType, string version, bool isProxyAllowed)
        {
            ApplicationType = applicationType;
            Version = version;
            IsProxyAllowed = isProxyAllowed;
        }

        public string ApplicationType { get; }
        public string Version { get; }
        public bool IsProxyAllowed { get; }
    }

    public enum Criticality
    {
        Recommended,
        Urgent,
        Optional,
        Critical
    }

    public enum HashAlgorithm
    {
        None,
        MD5,
        SHA1,
        SHA256,
        SHA512
    }

    /// <summary>Stages an operation of the update service passes through.</summary>
    public enum ProgressStage
    {
        Verifying,
        Downloading,
        Downloaded,
        Restoring,
        Applying,
        Installing,
        Restarting
    }

    public enum ApplyResultCode
    {
        Success = 0,
        RebootRequired = 1,
        Cancellation = 2,
        PreconditionFailure = 3,
        PrerequisiteUpdateFailures = 4,
        VerificationFailure = 5,
        ArgumentError = 6,
        InternalServiceError = 7,
        Failure = 8,
        FileError = 9,
        NotApplicable = 10,
        ExecutionFailure = 11
    }

    /// <summary>A component type code (e.g. "BIOS"); compares and converts as its text.</summary>
    public sealed class ComponentTypeValue : IEquatable<ComponentTypeValue>
    {
        private readonly string value;

        public ComponentTypeValue(string value)
        {
            this.value = value ?? string.Empty;
        }

        public bool Equals(ComponentTypeValue other) => !(other is null) && string.Equals(value, other.value, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => Equals(obj as ComponentTypeValue);
        public override int GetHashCode() => value.ToUpperInvariant().GetHashCode();
        public override string ToString() => value;
        public static implicit operator string(ComponentTypeValue typeValue) => typeValue?.value;
        public static bool operator ==(ComponentTypeValue a, ComponentTypeValue b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ComponentTypeValue a, ComponentTypeValue b) => !(a == b);
    }

    public sealed class ComponentType
    {
        public static readonly ComponentType Bios = Create(new ComponentTypeValue("BIOS"), "BIOS");
        public static readonly ComponentType Driver = Create(new ComponentTypeValue("DRVR"), "Driver");
        public static readonly ComponentType Firmware = Create(new ComponentTypeValue("FRMW"), "Firmware");

        private ComponentType(ComponentTypeValue value, string name)
        {
            Value = value;
            Name = name;
        }

        public ComponentTypeValue Value { get; }
        public string Name { get; }

        public static ComponentType Create(ComponentTypeValue value, string name) => new ComponentType(value, name);
    }

    /// <summary>A category code (e.g. "AU" for audio); compares and converts as its text.</summary>
    public sealed class CategoryValue : IEquatable<CategoryValue>
    {
        private readonly string value;

        public CategoryValue(string value)
        {
            this.value = value ?? string.Empty;
        }

        public bool Equals(CategoryValue other) => !(other is null) && string.Equals(value, other.value, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => Equals(obj as CategoryValue);
        public override int GetHashCode() => value.ToUpperInvariant().GetHashCode();
        public override string ToString() => value;
        public static implicit operator string(CategoryValue categoryValue) => categoryValue?.value;
        public static bool operator ==(CategoryValue a, CategoryValue b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(CategoryValue a, CategoryValue b) => !(a == b);
    }

    public sealed class Category
    {
        private Category(CategoryValue value, string name)
        {
            Value = value;
            Name = name;
        }

        public CategoryValue Value { get; }
        public string Name { get; }

        public static Category Create(CategoryValue value, string name) => new Category(value, name);
    }

    /// <summary>Packages (by identifier) a package requires, that require it, and the roots of its chain.</summary>
    public class UpdateDependency
    {
        public UpdateDependency(List<Guid> requires, List<Guid> requiredBy, List<Guid> roots)
        {
            Requires = requires;
            RequiredBy = requiredBy;
            Roots = roots;
        }

        public List<Guid> Requires { get; }
        public List<Guid> RequiredBy { get; }
        public List<Guid> Roots { get; }
    }

    public class ISVCertification
    {
    }

    /// <summary>One update package of the catalog.</summary>
    public class TorritixUpdatePackageInfo
    {
        public TorritixUpdatePackageInfo(Guid identifier, string releaseId, string name, string vendorVersion, string torritixVersion,
            string releaseDate, Criticality criticality, ComponentType componentType, Category category, bool isInventoryComponent,
            bool isIsvLocked, Uri downloadUri, string file, long fileSize, string hashValue, HashAlgorithm hashAlgorithm, string description,
            UpdateDependency dependencies, bool hasDependency, bool isDependency, bool isDockUpdate, bool isRebootRequiredToContinue,
            Uri importantInfoUrl, string componentIdMatchingInventory, string inventoryVersion, List<string> sharedModules,
            List<ISVCertification> isvCertifications, Guid? pluginId)
        {
            Identifier = identifier;
            ReleaseId = releaseId;
            Name = name;
            VendorVersion = vendorVersion;
            TorritixVersion = torritixVersion;
            ReleaseDate = releaseDate;
            Criticality = criticality;
            ComponentType = componentType;
            Category = category;
            IsInventoryComponent = isInventoryComponent;
            IsIsvLocked = isIsvLocked;
            DownloadUri = downloadUri;
            File = file;
            FileSize = fileSize;
            HashValue = hashValue;
            HashAlgorithm = hashAlgorithm;
            Description = description;
            Dependencies = dependencies;
            HasDependency = hasDependency;
            IsDependency = isDependency;
            IsDockUpdate = isDockUpdate;
            IsRebootRequiredToContinue = isRebootRequiredToContinue;
            ImportantInfoUrl = importantInfoUrl;
            ComponentIdMatchingInventory = componentIdMatchingInventory;
            InventoryVersion = inventoryVersion;
            SharedModules = sharedModules;
            IsvCertifications = isvCertifications;
            PluginId = pluginId;
        }

        public Guid Identifier { get; }
        public string ReleaseId { get; }
        public string Name { get; }
        public string VendorVersion { get; }
        public string TorritixVersion { get; }
        public string ReleaseDate { get; }
        public Criticality Criticality { get; }
        public ComponentType ComponentType { get; }
        public Category Category { get; }
        public bool IsInventoryComponent { get; }
        public bool IsIsvLocked { get; }
        public Uri DownloadUri { get; }
        public string File { get; }
        public long FileSize { get; }
        public string HashValue { get; }
        public HashAlgorithm HashAlgorithm { get; }
        public string Description { get; }
        public UpdateDependency Dependencies { get; }
        public bool HasDependency { get; }
        public bool IsDependency { get; }
        public bool IsDockUpdate { get; }
        public bool IsRebootRequiredToContinue { get; }
        public Uri ImportantInfoUrl { get; }
        public string ComponentIdMatchingInventory { get; }
        public string InventoryVersion { get; }
        public List<string> SharedModules { get; }
        public List<ISVCertification> IsvCertifications { get; }
        public Guid? PluginId { get; }

        /// <summary>Position in the catalog's install order.</summary>
        public int SortOrder { get; set; }
    }

    public class ApplicableUpdatesData
    {
        public List<TorritixUpdatePackageInfo> PdkUpdates { get; set; } = new List<TorritixUpdatePackageInfo>();
    }

    public class IsTorritixCatalogSupportedResult
    {
        public bool IsTorritixCatalogSupported { get; set; }
    }

    /// <summary>A snapshot of the running operation. Completion and StageCompletion are fractions (0..1).</summary>
    public class OperationProgress
    {
        public ProgressStage Stage { get; set; }
        public string ItemName { get; set; }
        public int CurrentItem { get; set; }
        public int TotalItem { get; set; }
        public double Completion { get; set; }
        public double StageCompletion { get; set; }
        public long BytesDownloaded { get; set; }
        public long TotalBytesToDownload { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsCanceled { get; set; }
        public bool IsCancellationRequested { get; set; }
        public bool IsFaulted { get; set; }

        internal OperationProgress Copy() => (OperationProgress)MemberwiseClone();
    }

    public class ProxyCredential
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
    }

    public class ProxyInfo
    {
        public Uri Address { get; set; }
        public ProxyCredential Credential { get; set; }
    }

    public class UpdateComponentApplyResult
    {
        public ApplyResultCode Code { get; set; }
        public TorritixUpdatePackageInfo UpdateComponent { get; set; }
    }

    public class UpdatesApplyResult
    {
        public List<UpdateComponentApplyResult> UpdateComponentApplyResultList { get; set; } = new List<UpdateComponentApplyResult>();
    }

    /// <summary>Where each downloaded package was saved (package identifier to file path).</summary>
    public class UpdatesDownloadResult
    {
        public Dictionary<Guid, string> DownloadedFiles { get; set; } = new Dictionary<Guid, string>();
    }

    /// <summary>The operation was cancelled through CancelCurrentOperation.</summary>
    public class UpdateOperationCancellationException : Exception
    {
        public UpdateOperationCancellationException() : base("The update operation was cancelled.")
        {
        }
    }
}
