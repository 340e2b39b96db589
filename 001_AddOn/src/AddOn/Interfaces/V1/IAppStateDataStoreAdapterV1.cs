/*
 * Declares a store of string values keyed by string, whose lookup returns an F# option instead of
 * null.
 */
using Microsoft.FSharp.Core;

namespace AddOn.Interfaces.V1
{
    public interface IAppStateDataStoreAdapterV1
    {
        void AddEntry(string key, string value);
        FSharpOption<string> RequestEntry(string key);
        void RemoveEntry(string key);
    }
}
