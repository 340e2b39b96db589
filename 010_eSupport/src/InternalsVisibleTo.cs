using System.Runtime.CompilerServices;

// The tests drive the ISO generator and the package installer, which are internal, without their dialogs.
[assembly: InternalsVisibleTo("010_eSupport.Tests")]
