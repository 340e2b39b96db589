using System.Runtime.CompilerServices;

// The service's host (part 037, the other half of the detect service) reads the listening URL and ports and the
// reply headers from this part's resources.
[assembly: InternalsVisibleTo("eSupport.Common.Client.Service")]
