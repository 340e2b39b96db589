using Microsoft.FSharp.Core;

public static partial class ResultBuilder
{
    internal sealed partial class DelayClosure<T>
    {
        // F# Delay: the delayed function runs when the builder invokes the closure.
        public override T Invoke(Unit unitVar)
        {
            return funcToDelay.Invoke(unitVar);
        }
    }
}
