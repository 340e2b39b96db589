namespace SurfaceDTX.Model
{
    using System;

    /// <summary>
    /// The Event Args class for when the detach state of the hardware has changed.
    /// </summary>
    public class DetachStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the new Detach State
        /// </summary>
        public DetachStateType DetachState { get; set; }
    }
}
