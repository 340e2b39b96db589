using System;
using System.Collections.Generic;
using System.Linq;
using AddOn;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using NLog;
using PhobosInterface;
using Phobos;
using datastore;
using Bootstrap;
using Common.Utilities.FSharp;

/// <summary>
/// Thin wrappers that apply an operation to each key of a sequence against the given appstate
/// store.
/// </summary>
public static class AppStateDatastore
{
    /// <summary>
    /// Inserts each key/value pair into the appstate
    /// </summary>
    public static void requestAppStateAddEntry(IEnumerable<Tuple<string, string>> keyValPairs, AppStateDataStore appState)
    {
        // Pairs are inserted in sequence order, and insert results are ignored, so a failed insert
        // goes unreported; a later duplicate key is inserted after an earlier one.
        Logger.Log.Info("Requesting appstate entry addition");

        foreach (var pair in keyValPairs)
        {
            appState.insert(pair.Item1, pair.Item2);
        }
    }

    /// <summary>
    /// Removes each key from the appstate
    /// </summary>
    public static void requestAppStateRemoveEntry(IEnumerable<string> keysToRemove, AppStateDataStore appState)
    {
        Logger.Log.Info("Requesting appstate entry removal");

        foreach (var key in keysToRemove)
        {
            appState.remove(key);
        }
    }

    /// <summary>
    /// Queries for presence of the input key iteratively through the sequence
    /// </summary>
    /// <returns>The input keys, each paired with an optional value, as though this were a map operation</returns>
    public static IEnumerable<Tuple<string, FSharpOption<string>>> requestAppStateQueryEntry(IEnumerable<string> keysToQuery, AppStateDataStore appState)
    {
        // The query runs lazily: contains and data are called only when the result is enumerated,
        // and again on every re-enumeration, so it reflects the store at that time rather than at
        // call time.
        return keysToQuery.Select(key =>
        {
            if (appState.contains(key))
            {
                return new Tuple<string, FSharpOption<string>>(key, FSharpOption<string>.Some(appState.data(key)));
            }
            // A key that is not present is paired with None, which is null in C#, rather than
            // being dropped, so the output keeps the same length and order as the input.
            return new Tuple<string, FSharpOption<string>>(key, null);
        });
    }
}
