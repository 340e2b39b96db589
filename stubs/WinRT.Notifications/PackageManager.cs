// Stand-in for the Windows Runtime package query (Windows.Management.Deployment.PackageManager,
// Windows.ApplicationModel.Package). There is no package store here: the packages installed for the
// user are the family names listed one a line in the file named by WINRT_PACKAGES (none when unset).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Windows.ApplicationModel
{
    public sealed partial class PackageId
    {
        internal PackageId(string familyName)
        {
            FamilyName = familyName;
        }

        public string FamilyName { get; }
    }

    public sealed partial class Package
    {
        internal Package(string familyName)
        {
            Id = new PackageId(familyName);
        }

        public PackageId Id { get; }
    }
}

namespace Windows.Management.Deployment
{
    using Windows.ApplicationModel;

    public sealed partial class PackageManager
    {
        /// <summary>The packages of the user; an empty SID means the current user (the only one here).</summary>
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            string path = Environment.GetEnvironmentVariable("WINRT_PACKAGES");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return Enumerable.Empty<Package>();
            return File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0).Select(l => new Package(l)).ToList();
        }
    }
}
