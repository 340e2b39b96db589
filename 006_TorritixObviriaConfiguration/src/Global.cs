using System.Diagnostics.CodeAnalysis;

[assembly: SuppressMessage ("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
