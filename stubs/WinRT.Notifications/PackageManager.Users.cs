// Stand-in for the Windows Runtime package queries by family name and the users of a package
// (Windows.Management.Deployment.PackageManager.FindPackages/FindUsers, PackageUserInformation), over the
// package list of PackageManager.cs. The list holds family names only ("Name_PublisherId"), so the full name
// is built with a neutral 0.0.0.0 version, and the stand-in keeps no per-user install records: FindUsers
// lists nobody.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Windows.ApplicationModel
{
    public sealed partial class PackageId
    {
        /// <summary>"Name_Version_Architecture_ResourceId_PublisherId".</summary>
        public string FullName
        {
            get
            {
                int split = FamilyName.LastIndexOf('_');
                return split < 0 ? FamilyName + "_0.0.0.0_neutral__" : FamilyName.Substring(0, split) + "_0.0.0.0_neutral__" + FamilyName.Substring(split + 1);
            }
        }
    }
}

namespace Windows.Management.Deployment
{
    using Windows.ApplicationModel;

    public enum PackageInstallState
    {
        Installed = 2
    }

    public sealed class PackageUserInformation
    {
        public string UserSecurityId { get; internal set; }

        public PackageInstallState InstallState { get; internal set; }
    }

    public sealed partial class PackageManager
    {
        /// <summary>The listed packages of that family.</summary>
        public IEnumerable<Package> FindPackages(string packageFamilyName)
        {
            return FindPackagesForUser(string.Empty).Where(p => string.Equals(p.Id.FamilyName, packageFamilyName, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>The users the package is installed for: none known here.</summary>
        public IEnumerable<PackageUserInformation> FindUsers(string packageFullName)
        {
            return Enumerable.Empty<PackageUserInformation>();
        }
    }
}
