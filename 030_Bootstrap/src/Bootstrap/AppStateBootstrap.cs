/*
 * The static constructor runs once, before the class is first used, and fills every read-only
 * field: a base datastore path under the app data directory, appstate and event database paths
 * from resolvers bound over PhobosClass.datastorePath, and an appstate store. Each field is an F#
 * option, None when its input is None.
 */
using Common.Utilities.FSharp;
using datastore;
using Microsoft.FSharp.Core;

namespace Bootstrap
{
    //Resolves the datastore paths and creates the appstate datastore on first use.
    internal static class AppStateBootstrap
    {
        internal static readonly FSharpOption<string> DataStorePath;
        internal static readonly FSharpOption<string> ResolvedDataStorePath;
        internal static readonly FSharpOption<string> ResolvedEventDataStorePath;
        internal static readonly FSharpOption<AppStateDataStore> AppStateStore;
        internal static readonly FSharpOption<AppStateDataStore> CreatedAppStateStore;
        internal static int Revision;

        static AppStateBootstrap()
        {
            DataStorePath = PathUtil.Combine(AppPath.appDataDirectory, "datastore");
            ResolvedDataStorePath = OptionModule.Bind<string, string>(new PhobosClass.AppStateDbPathResolver(), PhobosClass.datastorePath);
            ResolvedEventDataStorePath = OptionModule.Bind<string, string>(new PhobosClass.EventDbPathResolver(), PhobosClass.datastorePath);

            Phobos.EnumerationDataCache.Log.Info("Creating appstate datastore...");

            var appStateDbPath = PhobosClass.appStateDbPath;
            // A None appStateDbPath, which is null at runtime, selects the parameterless create
            // overload.
            AppStateDataStore createdStore = appStateDbPath == null
                ? AppStateDataStore.create()
                : AppStateDataStore.create(appStateDbPath.Value);
            CreatedAppStateStore = OptionModule.OfObj(createdStore);

            if (PhobosClass.PendingAppStateDataStore == null)
            {
                Phobos.EnumerationDataCache.Log.Error("Failed to create app datastore");
            }

            // AppStateStore mirrors PhobosClass.PendingAppStateDataStore, while the store built
            // above is held separately in CreatedAppStateStore.
            AppStateStore = PhobosClass.PendingAppStateDataStore;
        }
    }
}
