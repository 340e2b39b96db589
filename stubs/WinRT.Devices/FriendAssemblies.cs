// Lets the other Windows Runtime stand-ins (WinRT.AppService) hand out the operations of Foundation.cs.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("WinRT.AppService")]
