/*
 * Supplies a script string through a serializable script provider that holds the source given to
 * it.
 */
using System;
using reaver;

namespace Melrodex.Reaver
{
    using Microsoft.FSharp.Core;

    public static class ScriptProvider
    {
        [Serializable]
        public class ScriptProviderImpl : IScriptProvider
        {
            internal string scriptSource;

        public ScriptProviderImpl(string scriptSource) { this.scriptSource = scriptSource; }

        /// <summary>
        /// Returns the stored source as is, with no parsing or checking.
        /// </summary>
        public override string script() => scriptSource;
        }
    }
}
