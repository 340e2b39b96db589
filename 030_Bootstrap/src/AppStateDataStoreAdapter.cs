using AddOn.Interfaces;
using AddOn.Interfaces.V1;
using datastore;
using datastore_atomic;
using datastore_sc;
using ImplAppStateDataStore = Melrodex.Data.AppStateDataStore;

using System;
using FTWAppHost;
using ApplicationAbstractions;
using FTWAppHost.Impl;
using Melrodex.Serialization;
using datastore.constants;
using WickTarget;
using Melrodex.AddOn;

public static class AppStateDataStoreAdapter {
    /// <summary>
    /// Marked serializable so the adapter and the state store it wraps can be handed across to the
    /// add-on host.
    /// </summary>
    [Serializable]
    public class AppStateAdapter : IAppStateDataStoreAdapterV1
    {
        internal datastore.AppStateDataStore appState;

    }
}
