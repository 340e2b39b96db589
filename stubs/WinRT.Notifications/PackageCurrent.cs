// Stand-in for Windows.ApplicationModel.Package.Current, the package of the running process. A process here has a
// package identity only when the environment variable WINRT_CURRENT_PACKAGE names its family name; without it,
// as for an unpackaged Windows process, asking for the current package throws.
using System;

namespace Windows.ApplicationModel
{
    public sealed partial class Package
    {
        public static Package Current
        {
            get
            {
                string familyName = Environment.GetEnvironmentVariable("WINRT_CURRENT_PACKAGE");
                if (string.IsNullOrEmpty(familyName))
                    throw new InvalidOperationException("The process has no package identity.");
                return new Package(familyName);
            }
        }
    }
}
