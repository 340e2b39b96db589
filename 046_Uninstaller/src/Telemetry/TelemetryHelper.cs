/*
 * Holds one process-wide telemetry client in static fields and the calls that push records through
 * it. InitializeTelemetry must run first. It decides whether telemetry is enabled: not in factory
 * mode, and only once OOBE is complete. It then builds SQLite-backed providers under the
 * build-specific ProgramData folder and creates the client. The push methods and initialization
 * run their work through SafeExecuteIfEnabled, so they do nothing while telemetry is disabled and
 * log errors instead of throwing. ShutdownTelemetry stops the client and clears the shared fields.
 */
using Common;
using NLog;
using System;
using System.IO;
using Telemetry;
using Uninstaller.Util;

namespace Uninstaller.Telemetry
{
    internal static class TelemetryHelper
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private static ITelemetry _telemetry;
        private static IUploadProvider _telemetryUploadProvider;
        private static IConfiguration _telemetryConfig;
        /// <summary>
        /// Defaults to false, so every push is a no-op until InitializeTelemetry has enabled
        /// telemetry.
        /// </summary>
        private static bool _enabled;

        public static void PushUninstallRecord(TelemetryEvent evt, string details)
        {
            Log.Debug("PushUninstallRecord: {0}", evt.Value);

            SafeExecuteIfEnabled(() =>
            {
                using (InstallUninstall record =
                       new InstallUninstall("uninstall", evt.Value, optionalString.makeOptional(details)))
                {
                    // The null check covers an enabled helper whose client creation failed inside
                    // InitializeTelemetry, leaving _telemetry unset.
                    _telemetry?.pushRecord(record);
                }
            });
        }

        public static void PushExceptionRecord(Exception e, string details)
        {
            Log.Debug("PushExceptionRecord");

            SafeExecuteIfEnabled(() =>
            {
                // The stack trace is split into one vector entry per line before it is attached to
                // the exception record.
                using (String_Vector sv = new String_Vector(e.StackTrace.Split('\n')))
                using (ExceptionRecord er = new ExceptionRecord(e.Message, optionalString.makeOptional(e.Source), sv,
                           optionalString.makeOptional("process_uninstaller"),
                           optionalString.makeOptional(details)))
                {
                    _telemetry?.pushRecord(er);
                }
            });
        }

        public static void InitializeTelemetry(bool isFactory = false)
        {
            Log.Trace("InitializeTelemetry");

            // _enabled must be set before the block below, because SafeExecuteIfEnabled skips the
            // whole setup while it is false.
            InitTelemetryEnabled(isFactory);
            
            SafeExecuteIfEnabled(() =>
            {
                string bdidTelemetryPath = PathHelper.GetProgramDataMelvatoBdidDir();
                TelemetryDotNetShared.enableLogging(bdidTelemetryPath);
                string datastore = Path.Combine(bdidTelemetryPath, "datastore", "telemetry.db");

                Log.Info("Telemetry logging dir = '{0}', datastore = '{1}'", bdidTelemetryPath, datastore);

                // The same database provider is passed as both of the last two createTelemetry
                // arguments.
                var databaseProvider =
                    SQLiteDatabaseAndRecordBufferProvider.create(datastore, optionalString.none());

                var globalDataProvider = DefaultGlobalDataProvider.create(databaseProvider);
                var outOfBandProvider = OutOfBandProvider.create(new EmptyOutOfBandParameterProvider(), databaseProvider, globalDataProvider);

                _telemetryConfig = new TelemetryConfig();
                _telemetryUploadProvider = new FirehoseUploadProvider();

                _telemetry = TelemetryDotNetShared.createTelemetry(
                    _telemetryConfig,
                    outOfBandProvider,
                    globalDataProvider,
                    _telemetryUploadProvider,
                    databaseProvider,
                    databaseProvider);
            });
        }

        public static void ShutdownTelemetry()
        {
            if (!_enabled)
            {
                // We did not turn telemetry on so there is nothing to stop/shutdown/etc.
                return;
            }

            try
            {
                // If setup failed, _telemetry is null and the resulting exception is swallowed by
                // the catch below, leaving the fields as they were.
                _telemetry.shutdown();

                _telemetry = null;
                _telemetryUploadProvider = null;
                _telemetryConfig?.Dispose();
                _telemetryConfig = null;
            }
            catch (Exception)
            {
                // Any exception is ignored at this point
            }
        }

        /// <summary>
        /// This is the single gate for all telemetry work: it returns silently when disabled, and
        /// it logs any exception with the delegate's method name.
        /// </summary>
        private static void SafeExecuteIfEnabled(Action method)
        {
            if (!_enabled)
            {
                return;
            }

            try
            {
                method();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error executing method {0}", method.Method.Name);
            }
        }

        /// <summary>
        /// Supplies an empty out-of-band parameter map to OutOfBandProvider.create.
        /// </summary>
        internal class EmptyOutOfBandParameterProvider : IOutOfBandProductParameterProvider
        {
            public override Common.MapStringString parameters()
            {
                return new MapStringString();
            }
        }

        private static void InitTelemetryEnabled(bool isFactory)
        {
            try
            {
                // If this check throws, _enabled keeps its previous value, which is false on a
                // first call.
                _enabled = !isFactory && OobeHelper.IsOobeComplete();
                Log.Info("Telemetry enabled status : {0}", _enabled);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error determining if telemetry should be enabled");
            }
        }
    }
}
