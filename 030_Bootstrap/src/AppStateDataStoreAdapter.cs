/*
 * Wraps an app state data store in a serializable object that implements the V1 adapter interface.
 */
using AddOn.Interfaces;
using AddOn.Interfaces.V1;
using datastore;

using System;

public static partial class AppStateDataStoreAdapter {
    [Serializable]
    public partial class AppStateAdapter : IAppStateDataStoreAdapterV1
    {
        internal datastore.AppStateDataStore appState;

    }
}
