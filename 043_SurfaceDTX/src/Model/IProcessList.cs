namespace SurfaceDTX.Model
{
    using System;

    /// <summary>
    /// Provides an interface for accessing changes in processes listed in the operator's scratchpad.
    /// </summary>
    public interface IProcessList : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether the latch is attached or detached.
        /// </summary>
        bool IsDevicePresent { get; }

        /// <summary>
        /// Indicates the Device present state has changed.
        /// </summary>
        event EventHandler<DevicePresentChangedEventArgs> IsDevicePresentChanged;

        /// <summary>
        /// Indicates values being listed has changed.
        /// </summary>
        event EventHandler<ProcessListChangedEventArgs> ListChanged;

        /// <summary>
        /// Start the Process List service. This should be called during initalization.
        /// </summary>
        void Start();
    }
}
