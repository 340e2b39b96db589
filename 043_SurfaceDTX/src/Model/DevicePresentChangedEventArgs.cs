namespace SurfaceDTX.Model
{
    using System;

    /// <summary>
    /// Used when the DTXDevice raises the event indicating that the device was connected or disconnected.
    /// </summary>
    public class DevicePresentChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether or not the device is present
        /// </summary>
        public bool Present { get; set; }
    }
}
