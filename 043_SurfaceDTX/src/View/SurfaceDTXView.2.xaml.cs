namespace SurfaceDTX.View
{
    /// <summary>
    /// This class holds constant values regarding the access and rendering aspects of the notification window.
    /// </summary>
    public static class SurfaceDTXViewConstants
    {
        /// <summary>
        /// The width of our notification area.
        /// </summary>
        public const double WindowWidth = 360;

        /// <summary>
        /// The height of our notification area.
        /// </summary>
        public const double WindowHeight = 511;
        
        /// <summary>
        /// The width of our notification area's list box.
        /// </summary>
        public const double ListBoxWidth = 345;
    }
}
