namespace SurfaceDTX.Model
{
    /// <summary>
    /// Detach state reported by the latch driver (DetachStateChangedOutArgs.NewState) and kept by MockLatch as text.
    /// Numbered in the order the view model's switch handles them, then Cancel and the end marker.
    /// </summary>
    public enum DetachStateType
    {
        DetachStateDetached = 0,
        DetachStateAttachedNone,
        DetachStateButtonPress,
        DetachStateAttachedRz,
        DetachStateAttachedBd,
        DetachStateAttachedOr,
        DetachStateAttachedUr,
        DetachStateAttachedZOr,
        DetachStateButtonPressNotFeasible,
        DetachStateCancel,
        DetachStateMaximum
    }
}
