/*
 * Builds Result computations: Bind stops at the first Error and otherwise passes the success value
 * on to the rest of the computation. TryWith sends exceptions from a body to a handler, and
 * TryFinally runs a compensation after the body whether it returns or throws. Using is built from
 * these: it wraps the body and the disposal of a resource in closures and passes both to
 * TryFinally, so the resource is disposed on either outcome. Delay wraps a body function in a
 * closure object.
 */
using Microsoft.FSharp.Core;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class ResultBuilder
{
    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public class Builder
    {
        public FSharpResult<V, E> Bind<T, E, V>(FSharpResult<T, E> result, FSharpFunc<T, FSharpResult<V, E>> rest)
        {
            // For example, Bind(Error "x", f) returns Error "x" without calling f, while Bind(Ok
            // 3, f) returns f(3); the error is rebuilt only because the success type changes from
            // T to V.
            if (result.IsError)
            {
                return FSharpResult<V, E>.NewError(result.ErrorValue);
            }
            return rest.Invoke(result.ResultValue);
        }

        public FSharpResult<a, e> TryWith<a, e>(FSharpFunc<Unit, FSharpResult<a, e>> body, FSharpFunc<Exception, FSharpResult<a, e>> handler)
        {
            try
            {
                return body.Invoke(null);
            }
            catch (Exception ex)
            {
                // Throws of non-Exception objects arrive wrapped in RuntimeWrappedException, and
                // unwrapping them means the handler sees the thrown object itself rather than the
                // wrapper.
                object ex2 = ((ex is RuntimeWrappedException) ? ((RuntimeWrappedException)ex).WrappedException : ex);
                Exception error = (Exception)ex2;
                return handler.Invoke(error);
            }
        }

        /// <summary>
        /// The function is only stored in the closure here, not called.
        /// </summary>
        public FSharpFunc<Unit, T> Delay<T>(FSharpFunc<Unit, T> funcToDelay)
        {
            return new DelayClosure<T>(funcToDelay);
        }

        public FSharpResult<a, e> TryFinally<a, e>(FSharpFunc<Unit, FSharpResult<a, e>> body, FSharpFunc<Unit, Unit> compensation)
        {
            try
            {
                return body.Invoke(null);
            }
            finally
            {
                // This runs even when the body throws, which lets Using dispose its resource on
                // both paths.
                compensation.Invoke(null);
            }
        }

        public FSharpResult<a2, e> Using<a, a2, e>(a disposable, FSharpFunc<a, FSharpResult<a2, e>> body)
            where a : class, IDisposable
        {
            // When TryFinally invokes this closure with unit, it calls body with the stored
            // resource.
            FSharpFunc<Unit, FSharpResult<a2, e>> body2 = new UsingBodyClosure<a2, e, a>(disposable, body);
            return TryFinally(body2, new UsingDisposeClosure<a>(disposable));
        }
    }

    [Serializable]
    internal sealed partial class DelayClosure<T> : FSharpFunc<Unit, T>
    {
        public FSharpFunc<Unit, T> funcToDelay;

        [DebuggerNonUserCode]
        internal DelayClosure(FSharpFunc<Unit, T> funcToDelay)
        {
            this.funcToDelay = funcToDelay;
        }
    }

    [Serializable]
    internal sealed class UsingBodyClosure<a2, e, a> : FSharpFunc<Unit, FSharpResult<a2, e>>
        where a : class, IDisposable
    {
        public a disposable;

        public FSharpFunc<a, FSharpResult<a2, e>> body;

        [DebuggerNonUserCode]
        internal UsingBodyClosure(a disposable, FSharpFunc<a, FSharpResult<a2, e>> body)
        {
            this.disposable = disposable;
            this.body = body;
        }

        public override FSharpResult<a2, e> Invoke(Unit unitVar0)
        {
            return body.Invoke(disposable);
        }
    }

    [Serializable]
    internal sealed class UsingDisposeClosure<a> : FSharpFunc<Unit, Unit>
        where a : class, IDisposable
    {
        public a disposable;

        [DebuggerNonUserCode]
        internal UsingDisposeClosure(a disposable)
        {
            this.disposable = disposable;
        }

        public override Unit Invoke(Unit unitVar0)
        {
            // Skipping Dispose for null lets Using accept a null resource without a
            // NullReferenceException during cleanup.
            if (disposable != null)
            {
                disposable.Dispose();
            }
            return null;
        }
    }
}
