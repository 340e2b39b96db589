/// <summary>
/// Holds the weaver version strings as compile-time constants.
/// </summary>
class ProcessedByFody
{
    // The version of Fody which processed this assembly.
    internal const string FodyVersion = @"1.0.0.0";
    // The version of Costura which processed this assembly.
    internal const string Costura = @"1.6.2.0";
}
