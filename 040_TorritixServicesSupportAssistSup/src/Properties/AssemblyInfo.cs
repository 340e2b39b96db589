using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("SupportAssistInstaller")]
[assembly: AssemblyVersion("1.0.0.0")]
// MainWindow names its single-instance mutex after this GUID.
[assembly: Guid("5f1b7e4a-2c39-4d0e-9a61-8b2f0c7d3e15")]
