namespace SurfaceDTX.Model
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Output of a driver event that carries no data (the process list's changed notification): one byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NoOutArgs
    {
    }
}
