using System.Runtime.CompilerServices;

// Part 015's WinTrustHelperWrapper uses the WinTrust types of this library.
[assembly: InternalsVisibleTo("015_Torritix")]
