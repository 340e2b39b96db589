using System;
using reaver;
using reaver_indicators;

namespace Melrodex.Reaver
{
    using dsext = DataStore.Extensions;
    using Microsoft.FSharp.Core;

    public static class ScriptProvider
    {
        /// <summary>
        /// Marked serializable so the provider can be passed to the add-on host along with the
        /// script text it holds.
        /// </summary>
        [Serializable]
        public class ScriptProviderImpl : IScriptProvider
        {
            internal string scriptSource;
        }
    }
}
