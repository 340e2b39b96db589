namespace SurfaceDTX.Model
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The EventArgs class for the event indicationg that the system has processes running preventing the detachment of the DTX
    /// </summary>
    public class ProcessListChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the list of preventing processes
        /// </summary>
        public List<uint> ProcessList { get; set; }
    }
}
