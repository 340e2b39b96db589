namespace SurfaceDTX.Model
{
    /// <summary>
    /// Represents the Latch Status flags
    /// </summary>
    public enum LatchStatusType
    {
        /// <summary>
        /// flag unset.
        /// </summary>
        LatchStatusInvalid = 0,

        /// <summary>
        /// latch is closed.
        /// </summary>
        LatchStatusClosed = 1,

        /// <summary>
        /// latch is opened.
        /// </summary>
        LatchStatusOpened,

        /// <summary>
        /// latch is in the reserved state.
        /// </summary>
        LatchStatusReserved,

        /// <summary>
        /// deprecated.
        /// </summary>
        LatchStatusCooling_DEPRECATED,

        /// <summary>
        /// latch device is not present.
        /// </summary>
        LatchStatusNotPresent,

        /// <summary>
        /// not used.
        /// </summary>
        Reserved,

        /// <summary>
        /// The Latch did not open within the designated time frame.
        /// </summary>
        LatchStatusFailedToUnlock,

        /// <summary>
        /// Latch failed to remain unlocked
        /// </summary>
        LatchStatusFailedToRemainUnlocked,

        /// <summary>
        /// Latch failed to lock
        /// </summary>
        LatchStatusFailedToLock,

        /// <summary>
        /// Expected latch status did not match the observed latch status.
        /// </summary>
        LatchStatusMismatched,

        /// <summary>
        /// Maximum value of the latch states
        /// </summary>
        MaximumValue
    }
}
