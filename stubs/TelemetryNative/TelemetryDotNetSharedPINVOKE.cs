// Stand-in for the PINVOKE class of the native telemetry library (part 028's SWIG module): the
// entry points the bindings call, over the managed engine in Engine.cs. The record field getters,
// the optionals and the deletes are in TelemetryDotNetSharedPINVOKE.Records.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using TelemetryNative;

namespace Telemetry
{
    public static partial class TelemetryDotNetSharedPINVOKE
    {
        /// <summary>A native error, queued for the binding to throw after the call returns.</summary>
        public class SWIGPendingException
        {
            [ThreadStatic] static Exception pending;
            public static bool Pending => pending != null;
            /// <summary>
            /// A second Set before Retrieve silently replaces the earlier exception in this stub,
            /// unlike the class SWIG generates, which throws an ApplicationException reporting that
            /// the earlier pending exception was missed.
            /// </summary>
            public static void Set(Exception e) => pending = e;
            public static Exception Retrieve() { var e = pending; pending = null; return e; }
        }

        static T Try<T>(Func<T> f)
        {
            try { return f(); }
            catch (Exception e) { SWIGPendingException.Set(e); return default(T); }
        }

        static void Try(Action f)
        {
            try { f(); }
            catch (Exception e) { SWIGPendingException.Set(e); }
        }

        static Opt O(HandleRef p) => Opt.Arg(p);
        static object C(HandleRef p) => H.Copy(H.Get(p));
        static ulong Now() => Rec.NowMs();
        static IntPtr R(string kind, params object[] fields) => Try(() => H.New(new Rec(kind, fields)));
        static IntPtr Same(IntPtr p) => p;
        static IntPtr Upcast(IntPtr p) => H.New(H.Get(p));
        static List<byte> Bytes(HandleRef p) => H.Get<List<byte>>(p) ?? new List<byte>();
        static SortedDictionary<uint, List<byte>> Batch(HandleRef p) => H.Get<SortedDictionary<uint, List<byte>>>(p);
        static Engine E(HandleRef p) => H.Get<Engine>(p);
        static void Push(HandleRef p, HandleRef record) => Try(() => E(p).Push(H.Get<Rec>(record)));

        // Records: every field the bindings read back, under the name of its getter.
        public static IntPtr new_Addon(string trackingId, uint addonVersion, int recordType, int determination, HandleRef reason) =>
            R("Addon", "utcTimestamp", Now(), "trackingId", trackingId, "addonVersion", addonVersion, "recordType", recordType, "determination", determination, "reason", O(reason));
        public static IntPtr new_AddonAction(string trackingId, ulong addonVersion, string action, HandleRef details, HandleRef metadata) =>
            R("AddonAction", "utcTimestamp", Now(), "trackingId", trackingId, "addonVersion", addonVersion, "action", action, "details", O(details), "metadata", O(metadata));
        public static IntPtr new_Alert(ulong utcTimestamp, string type, string key, HandleRef values) =>
            R("Alert", "utcTimestamp", utcTimestamp, "type", type, "key", key, "values", C(values));
        public static IntPtr new_ApplicationCrash(ulong utcTimestamp, HandleRef appName, HandleRef appVersion, HandleRef moduleName, HandleRef moduleVersion, HandleRef exceptionCode, HandleRef faultOffset, HandleRef uid) =>
            R("ApplicationCrash", "utcTimestamp", utcTimestamp, "appName", O(appName), "appVersion", O(appVersion), "moduleName", O(moduleName), "moduleVersion", O(moduleVersion), "exceptionCode", O(exceptionCode), "faultOffset", O(faultOffset), "uid", O(uid));
        public static IntPtr new_Build(uint major, uint minor, uint buildId, uint revision, HandleRef customer, HandleRef variant, bool debugBuild) =>
            R("Build", "major", major, "minor", minor, "buildId", buildId, "revision", revision, "customer", O(customer), "variant", O(variant), "debugBuild", debugBuild);
        public static IntPtr new_Click(string objectId, string parentId, HandleRef trackingId, HandleRef addonVersion, string action, HandleRef description, HandleRef metadata) =>
            R("Click", "utcTimestamp", Now(), "objectId", objectId, "parentId", parentId, "trackingId", O(trackingId), "addonVersion", O(addonVersion), "action", action, "description", O(description), "metadata", O(metadata));
        public static IntPtr new_ClientEvent(string component, string evt, HandleRef description, HandleRef details) =>
            R("ClientEvent", "utcTimestamp", Now(), "component", component, "event", evt, "description", O(description), "details", O(details));
        public static IntPtr new_Customer(HandleRef torritix) => R("Customer", "torritix", O(torritix));
        public static IntPtr new_DatabaseThrottleConfiguration() => R("DatabaseThrottleConfiguration", "optETag", Opt.None, "optXMLContent", Opt.None);
        public static IntPtr new_DriverIssue(ulong utcTimestamp, string deviceId, HandleRef driverProblemCode, HandleRef driverVendor, HandleRef driverVersion, HandleRef driverFilename) =>
            R("DriverIssue", "utcTimestamp", utcTimestamp, "deviceId", deviceId, "driverProblemCode", O(driverProblemCode), "driverVendor", O(driverVendor), "driverVersion", O(driverVersion), "driverFilename", O(driverFilename));
        public static IntPtr new_ErrorRecord(string component, HandleRef source, HandleRef code, HandleRef message, HandleRef description, HandleRef details) =>
            R("ErrorRecord", "utcTimestamp", Now(), "component", component, "source", O(source), "code", O(code), "message", O(message), "description", O(description), "details", O(details));
        public static IntPtr new_ExceptionRecord(string message, HandleRef source, HandleRef stackTrace, HandleRef data, HandleRef sourceDetails) =>
            R("ExceptionRecord", "utcTimestamp", Now(), "message", message, "source", O(source), "stackTrace", C(stackTrace) ?? new List<string>(), "data", O(data), "sourceDetails", O(sourceDetails));
        public static IntPtr new_Factory(int channel, HandleRef site, HandleRef server) => R("Factory", "uploadChannel", channel, "Site", O(site), "server", O(server));
        public static IntPtr new_FileArchive(int fileType, HandleRef zipFileNames, byte[] fileContent, uint fileContentSize) =>
            R("FileArchive", "fileType", fileType, "zipFileNames", C(zipFileNames) ?? new List<string>(), "fileContent", new List<byte>((fileContent ?? new byte[0]).Take((int)fileContentSize)));
        public static IntPtr new_Global__SWIG_0(HandleRef build, HandleRef operatingSystem, HandleRef customer, HandleRef systemGuid, HandleRef systemSerial, HandleRef systemModel, HandleRef systemVersion, HandleRef systemFirmwareVersion, HandleRef boardSerial, HandleRef otherAttributes) =>
            R("Global", "utcTimestamp", Now(), "build", O(build), "operatingSystem", O(operatingSystem), "customer", O(customer), "product", Opt.None, "systemGuid", O(systemGuid), "systemSerial", O(systemSerial), "systemModel", O(systemModel), "systemVersion", O(systemVersion), "systemFirmwareVersion", O(systemFirmwareVersion), "boardSerial", O(boardSerial), "otherAttributes", C(otherAttributes) ?? new StrMap<string>());
        public static IntPtr new_Global__SWIG_1(HandleRef global, HandleRef productSpecifics) => Try(() =>
        {
            var g = H.Get<Rec>(global).Clone();
            g["product"] = O(productSpecifics);
            return H.New(g);
        });
        public static IntPtr new_InstallUninstall(string type, string evt, HandleRef description) =>
            R("InstallUninstall", "utcTimestamp", Now(), "type", type, "evt", evt, "description", O(description));
        public static IntPtr new_JsonError(string jsonMessage) => R("JsonError", "utcTimestamp", Now(), "jsonMessage", jsonMessage);
        public static IntPtr new_JsonInitAckSettings(int osLogLevel, HandleRef osLogBackDays, HandleRef proxyType, HandleRef encrypted, HandleRef sendTopSecretDataToCache, HandleRef backupAll, HandleRef restoreAll, HandleRef serviceTagCheck, HandleRef scanPath) =>
            R("JsonInitAckSettings", "utcTimestamp", Now(), "osLogLevel", osLogLevel, "osLogBackDays", O(osLogBackDays), "proxyType", O(proxyType), "encrypted", O(encrypted), "sendTopSecretDataToCache", O(sendTopSecretDataToCache), "backupAll", O(backupAll), "restoreAll", O(restoreAll), "serviceTagCheck", O(serviceTagCheck), "scanPath", O(scanPath));
        public static IntPtr new_OSCrash(ulong utcTimestamp, string reportId, string code, HandleRef parameters, HandleRef dumpPath, HandleRef bsodTimestamp, HandleRef probableCauseDevice, HandleRef probableCauseDriver, HandleRef probableCauseDriverTimestamp, HandleRef probableCauseDriverChecksum, HandleRef currentDriver, HandleRef currentDriverTimestamp, HandleRef currentDriverChecksum, HandleRef currentDriverVersion, HandleRef currentDriverVendor) =>
            R("OSCrash", "utcTimestamp", utcTimestamp, "reportId", reportId, "code", code, "parameters", C(parameters) ?? new List<string>(), "dumpPath", O(dumpPath), "bsodTimestamp", O(bsodTimestamp), "probableCauseDevice", O(probableCauseDevice), "probableCauseDriver", O(probableCauseDriver), "probableCauseDriverTimestamp", O(probableCauseDriverTimestamp), "probableCauseDriverChecksum", O(probableCauseDriverChecksum), "currentDriver", O(currentDriver), "currentDriverTimestamp", O(currentDriverTimestamp), "currentDriverChecksum", O(currentDriverChecksum), "currentDriverVersion", O(currentDriverVersion), "currentDriverVendor", O(currentDriverVendor));
        public static IntPtr new_OSHibernateTime(ulong utcTimestamp, HandleRef suspendTime, HandleRef resumeTime, HandleRef hibernateReadTime, HandleRef hibernateWriteTime) =>
            R("OSHibernateTime", "utcTimestamp", utcTimestamp, "suspendTime", O(suspendTime), "resumeTime", O(resumeTime), "hibernateReadTime", O(hibernateReadTime), "hibernateWriteTime", O(hibernateWriteTime));
        public static IntPtr new_OSShutdownTime(ulong utcTimestamp, HandleRef shutdownTime, HandleRef shutdownNotificationTime, HandleRef servicesTime, HandleRef kernelTime) =>
            R("OSShutdownTime", "utcTimestamp", utcTimestamp, "shutdownTime", O(shutdownTime), "shutdownNotificationTime", O(shutdownNotificationTime), "servicesTime", O(servicesTime), "kernelTime", O(kernelTime));
        public static IntPtr new_OSSleepTime(ulong utcTimestamp, HandleRef suspendTime, HandleRef resumeTime) =>
            R("OSSleepTime", "utcTimestamp", utcTimestamp, "suspendTime", O(suspendTime), "resumeTime", O(resumeTime));
        public static IntPtr new_OSStartupTime(ulong utcTimestamp, HandleRef bootTimeTotal, HandleRef bootTimeToDesktop, HandleRef bootTimeToDesktopToIdle, HandleRef bootNumApps, HandleRef driversTime, HandleRef devicesTime, HandleRef servicesTime) =>
            R("OSStartupTime", "utcTimestamp", utcTimestamp, "bootTimeTotal", O(bootTimeTotal), "bootTimeToDesktop", O(bootTimeToDesktop), "bootTimeToDesktopToIdle", O(bootTimeToDesktopToIdle), "bootNumApps", O(bootNumApps), "driversTime", O(driversTime), "devicesTime", O(devicesTime), "servicesTime", O(servicesTime));
        public static IntPtr new_OSUnexpectedShutdown(ulong utcTimestamp, string reportId, string uid) =>
            R("OSUnexpectedShutdown", "utcTimestamp", utcTimestamp, "reportId", reportId, "uid", uid);
        public static IntPtr new_OutOfBandParameters() =>
            R("OutOfBandParameters", "model", Opt.None, "os", Opt.None, "build", Opt.None, "upload", Opt.None, "guid", Opt.None, "serial", Opt.None);
        public static IntPtr new_Product(HandleRef factory) => R("Product", "factory", O(factory));
        public static IntPtr new_Proxy() => R("Proxy", "Host", Opt.None, "Port", Opt.None, "UserName", Opt.None, "Password", Opt.None);
        public static IntPtr new_Server(HandleRef version, HandleRef operatingSystem, HandleRef group, HandleRef config, HandleRef phase) =>
            R("Server", "version", O(version), "operatingSystem", O(operatingSystem), "group", O(group), "config", O(config), "phase", O(phase));
        public static IntPtr new_Site(HandleRef siteId, HandleRef company, HandleRef address, HandleRef repairActivity, HandleRef repairActivityDetail, HandleRef dongleStatus) =>
            R("Site", "siteId", O(siteId), "company", O(company), "address", O(address), "repairActivity", O(repairActivity), "repairActivityDetail", O(repairActivityDetail), "dongleStatus", O(dongleStatus));
        public static IntPtr new_SystemInformationCollection(HandleRef addonTrackingId, HandleRef addonVersion, HandleRef fileArchives) =>
            R("SystemInformationCollection", "utcTimestamp", Now(), "addonTrackingId", O(addonTrackingId), "addonVersion", O(addonVersion), "fileArchives", C(fileArchives) ?? new List<Rec>());
        public static IntPtr new_Torritix(HandleRef smbiosT208SysId, HandleRef ppid, HandleRef saaVersion) =>
            R("Torritix", "smbiosT208SysId", O(smbiosT208SysId), "ppid", O(ppid), "saaVersion", O(saaVersion));
        public static IntPtr new_View(string objectId, HandleRef trackingId, HandleRef addonVersion, HandleRef parentId) =>
            R("View", "utcTimestamp", Now(), "objectId", objectId, "trackingId", O(trackingId), "addonVersion", O(addonVersion), "parentId", O(parentId));
        public static IntPtr new_Warranty(string awrReturnData, HandleRef endDate, HandleRef shipDate, HandleRef country) =>
            R("Warranty", "utcTimestamp", Now(), "awrReturnData", awrReturnData, "endDate", O(endDate), "shipDate", O(shipDate), "country", O(country));
        public static IntPtr new_Windows(HandleRef releaseVersion, HandleRef buildNumber) =>
            R("Windows", "releaseVersion", O(releaseVersion), "buildNumber", O(buildNumber));

        // Vectors of byte vectors and of file archives.
        static List<List<byte>> VV(HandleRef p) => H.Get<List<List<byte>>>(p);
        public static IntPtr new_VectorVectorUint8__SWIG_0() => H.New(new List<List<byte>>());
        public static IntPtr new_VectorVectorUint8__SWIG_1(HandleRef other) => Try(() => H.NewCopy(other));
        public static IntPtr new_VectorVectorUint8__SWIG_2(int capacity) => Try(() => H.New(new List<List<byte>>(capacity)));
        public static IntPtr VectorVectorUint8_getitemcopy(HandleRef p, int index) => Try(() => H.NewCopy(VV(p)[index]));
        public static IntPtr VectorVectorUint8_getitem(HandleRef p, int index) => Try(() => H.Borrow(VV(p)[index]));
        public static void VectorVectorUint8_setitem(HandleRef p, int index, HandleRef val) => Try(() => VV(p)[index] = (List<byte>)C(val));
        public static void VectorVectorUint8_AddRange(HandleRef p, HandleRef values) => Try(() => VV(p).AddRange((List<List<byte>>)C(values)));
        public static IntPtr VectorVectorUint8_GetRange(HandleRef p, int index, int count) => Try(() => H.NewCopy(VV(p).GetRange(index, count)));
        public static void VectorVectorUint8_Insert(HandleRef p, int index, HandleRef x) => Try(() => VV(p).Insert(index, (List<byte>)C(x)));
        public static void VectorVectorUint8_InsertRange(HandleRef p, int index, HandleRef values) => Try(() => VV(p).InsertRange(index, (List<List<byte>>)C(values)));
        public static void VectorVectorUint8_RemoveAt(HandleRef p, int index) => Try(() => VV(p).RemoveAt(index));
        public static void VectorVectorUint8_RemoveRange(HandleRef p, int index, int count) => Try(() => VV(p).RemoveRange(index, count));
        public static IntPtr VectorVectorUint8_Repeat(HandleRef value, int count) => Try(() => H.New(Enumerable.Range(0, count).Select(i => (List<byte>)C(value)).ToList()));
        public static void VectorVectorUint8_Reverse__SWIG_0(HandleRef p) => VV(p).Reverse();
        public static void VectorVectorUint8_Reverse__SWIG_1(HandleRef p, int index, int count) => Try(() => VV(p).Reverse(index, count));
        public static void VectorVectorUint8_SetRange(HandleRef p, int index, HandleRef values) => Try(() =>
        {
            var v = (List<List<byte>>)C(values);
            if (index < 0 || index + v.Count > VV(p).Count) throw new ArgumentOutOfRangeException("index");
            for (int i = 0; i < v.Count; i++) VV(p)[index + i] = v[i];
        });
        public static void VectorVectorUint8_Clear(HandleRef p) => VV(p).Clear();
        public static void VectorVectorUint8_Add(HandleRef p, HandleRef x) => Try(() => VV(p).Add((List<byte>)C(x)));
        public static uint VectorVectorUint8_size(HandleRef p) => (uint)VV(p).Count;
        public static uint VectorVectorUint8_capacity(HandleRef p) => (uint)VV(p).Capacity;
        public static void VectorVectorUint8_reserve(HandleRef p, uint n) => VV(p).Capacity = Math.Max(VV(p).Capacity, (int)n);

        public static IntPtr new_VectorFileArchive() => H.New(new List<Rec>());
        public static uint VectorFileArchive_size(HandleRef p) => (uint)H.Get<List<Rec>>(p).Count;
        public static IntPtr VectorFileArchive_getitemcopy(HandleRef p, int index) => Try(() => H.NewCopy(H.Get<List<Rec>>(p)[index]));
        public static void VectorFileArchive_Add(HandleRef p, HandleRef x) => H.Get<List<Rec>>(p).Add(H.Get<Rec>(x).Clone());

        // The module: engine creation, logging, shutdown.
        public static IntPtr createTelemetry__SWIG_0(HandleRef configuration, HandleRef outOfBand, HandleRef globalData, HandleRef upload, HandleRef database, HandleRef recordBuffer) =>
            createTelemetry__SWIG_1(configuration, outOfBand, globalData, upload, database, recordBuffer, new HandleRef(null, IntPtr.Zero));
        public static IntPtr createTelemetry__SWIG_1(HandleRef configuration, HandleRef outOfBand, HandleRef globalData, HandleRef upload, HandleRef database, HandleRef recordBuffer, HandleRef throttle) =>
            Try(() => H.New(new Engine(H.Get<Configuration>(configuration), H.Get<GlobalData>(globalData), H.Get<UploadProvider>(upload), H.Get<Store>(database), H.Get<Store>(recordBuffer), H.Get<ThrottleProvider>(throttle))));
        public static void enableLogging(string loggingBaseDir) => Try(() => Log.Enable(loggingBaseDir));
        public static void fullShutdownTelemetry() => Try(() => Engine.ShutdownAll());

        // ITelemetry.
        public static IntPtr ITelemetrySwigImpl_ITelemetry_GetInterfaceCPtr(IntPtr p) => Same(p);
        public static void ITelemetrySwigImpl_shutdown(HandleRef p) => Try(() => E(p).Shutdown());
        public static bool ITelemetrySwigImpl_uploadStoredRecords(HandleRef p) => Try(() => E(p).UploadStoredRecords());
        public static void ITelemetrySwigImpl_createAndPushRecordError(HandleRef p, string component, HandleRef source, HandleRef code, HandleRef message, HandleRef description, HandleRef details) =>
            Try(() => E(p).Push(new Rec("ErrorRecord", "utcTimestamp", Now(), "component", component, "source", O(source), "code", O(code), "message", O(message), "description", O(description), "details", O(details))));
        public static void ITelemetrySwigImpl_pushRecord__SWIG_0(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_1(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_2(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_3(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_4(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_5(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_6(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_7(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_8(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_9(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_10(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_11(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_12(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_13(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_14(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_15(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_16(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_17(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_18(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_19(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_20(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_21(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_22(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_23(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_24(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_25(HandleRef p, HandleRef r) => Push(p, r);
        public static void ITelemetrySwigImpl_pushRecord__SWIG_26(HandleRef p, HandleRef r) => Push(p, r);

        // IConfiguration (director): the native defaults, and the managed overrides connected.
        public static IntPtr new_IConfiguration() => H.New(new Configuration());
        public static void IConfiguration_director_connect(HandleRef p, Delegate d0, Delegate d1, Delegate d2, Delegate d3, Delegate d4, Delegate d5) =>
            new[] { d0, d1, d2, d3, d4, d5 }.CopyTo(H.Get<Configuration>(p).Director, 0);
        public static uint IConfiguration_uploadFailureRetryCount(HandleRef p) => H.Get<Configuration>(p).BaseUploadFailureRetryCount();
        public static IntPtr IConfiguration_uploadTimeout(HandleRef p) => H.New(H.Get<Configuration>(p).BaseUploadTimeout());
        public static bool IConfiguration_storeThrottledRecords(HandleRef p) => H.Get<Configuration>(p).BaseStoreThrottledRecords();
        public static IntPtr IConfiguration_uploadCachedThresholdTime(HandleRef p) => H.New(H.Get<Configuration>(p).BaseUploadCachedThresholdTime());
        public static IntPtr IConfiguration_storeCachedThresholdTime(HandleRef p) => H.New(H.Get<Configuration>(p).BaseStoreCachedThresholdTime());
        public static IntPtr IConfiguration_uploadDatabaseThresholdTime(HandleRef p) => H.New(H.Get<Configuration>(p).BaseUploadDatabaseThresholdTime());

        // The local store: SQLiteDatabaseAndRecordBufferProvider, and any native IDatabaseProvider/IRecordBufferProvider.
        static Store S(HandleRef p) => H.Get<Store>(p);
        static bool StoreBatch(HandleRef p, HandleRef data) => Try(() => S(p).WriteBatchRecordData(H.Get<List<List<byte>>>(data).Select(d => d.ToArray())));
        public static IntPtr SQLiteDatabaseAndRecordBufferProvider_create__SWIG_0(string databaseName, HandleRef optSystemId, bool defaultOptIn) =>
            Try(() => H.New(new SqliteStore(databaseName, O(optSystemId), defaultOptIn)));
        public static IntPtr SQLiteDatabaseAndRecordBufferProvider_create__SWIG_1(string databaseName, HandleRef optSystemId) =>
            SQLiteDatabaseAndRecordBufferProvider_create__SWIG_0(databaseName, optSystemId, true);
        public static IntPtr SQLiteDatabaseAndRecordBufferProvider_create__SWIG_2(string databaseName) =>
            SQLiteDatabaseAndRecordBufferProvider_create__SWIG_0(databaseName, new HandleRef(null, IntPtr.Zero), true);
        public static IntPtr SQLiteDatabaseAndRecordBufferProvider_IDatabaseProvider_GetInterfaceCPtr(IntPtr p) => Same(p);
        public static IntPtr SQLiteDatabaseAndRecordBufferProvider_IRecordBufferProvider_GetInterfaceCPtr(IntPtr p) => Same(p);
        public static bool SQLiteDatabaseAndRecordBufferProvider_storeData(HandleRef p, HandleRef data) => Try(() => S(p).StoreData(Bytes(data).ToArray()));
        public static IntPtr SQLiteDatabaseAndRecordBufferProvider_dataUploadEnabled(HandleRef p) => Try(() => H.New(S(p).DataUploadEnabled()));
        public static bool SQLiteDatabaseAndRecordBufferProvider_setDataUploadEnabled(HandleRef p, bool on) => Try(() => S(p).SetDataUploadEnabled(on));
        public static IntPtr SQLiteDatabaseAndRecordBufferProvider_systemId(HandleRef p) => Try(() => H.New(S(p).SystemId()));
        public static IntPtr SQLiteDatabaseAndRecordBufferProvider_storeThrottledRecordsEnabled(HandleRef p) => Try(() => H.New(S(p).StoreThrottledRecordsEnabled()));
        public static IntPtr SQLiteDatabaseAndRecordBufferProvider_internalLastRecordBufferReadTime(HandleRef p) => Try(() => H.New(S(p).LastRecordBufferReadTime()));
        public static bool SQLiteDatabaseAndRecordBufferProvider_internalStoreThrottledData(HandleRef p, HandleRef data) => Try(() => S(p).StoreThrottledData(Bytes(data).ToArray()));
        public static bool SQLiteDatabaseAndRecordBufferProvider_storeThrottleConfiguration(HandleRef p, string etag, string xml) => Try(() => S(p).StoreThrottleConfiguration(etag, xml));
        public static IntPtr SQLiteDatabaseAndRecordBufferProvider_readThrottleConfiguration(HandleRef p) => Try(() => H.NewCopy(S(p).ReadThrottleConfiguration()));
        public static bool SQLiteDatabaseAndRecordBufferProvider_writeRecordData(HandleRef p, HandleRef data) => Try(() => S(p).WriteRecordData(Bytes(data).ToArray()));
        public static bool SQLiteDatabaseAndRecordBufferProvider_writeBatchRecordData(HandleRef p, HandleRef data) => StoreBatch(p, data);
        public static IntPtr IDatabaseProviderSwigImpl_IDatabaseProvider_GetInterfaceCPtr(IntPtr p) => Same(p);
        public static bool IDatabaseProviderSwigImpl_storeData(HandleRef p, HandleRef data) => SQLiteDatabaseAndRecordBufferProvider_storeData(p, data);
        public static IntPtr IDatabaseProviderSwigImpl_dataUploadEnabled(HandleRef p) => SQLiteDatabaseAndRecordBufferProvider_dataUploadEnabled(p);
        public static bool IDatabaseProviderSwigImpl_setDataUploadEnabled(HandleRef p, bool on) => SQLiteDatabaseAndRecordBufferProvider_setDataUploadEnabled(p, on);
        public static IntPtr IDatabaseProviderSwigImpl_systemId(HandleRef p) => SQLiteDatabaseAndRecordBufferProvider_systemId(p);
        public static IntPtr IDatabaseProviderSwigImpl_storeThrottledRecordsEnabled(HandleRef p) => SQLiteDatabaseAndRecordBufferProvider_storeThrottledRecordsEnabled(p);
        public static IntPtr IDatabaseProviderSwigImpl_internalLastRecordBufferReadTime(HandleRef p) => SQLiteDatabaseAndRecordBufferProvider_internalLastRecordBufferReadTime(p);
        public static IntPtr IRecordBufferProviderSwigImpl_IRecordBufferProvider_GetInterfaceCPtr(IntPtr p) => Same(p);
        public static bool IRecordBufferProviderSwigImpl_writeRecordData(HandleRef p, HandleRef data) => SQLiteDatabaseAndRecordBufferProvider_writeRecordData(p, data);
        public static bool IRecordBufferProviderSwigImpl_writeBatchRecordData(HandleRef p, HandleRef data) => StoreBatch(p, data);

        // Global data.
        public static IntPtr DefaultGlobalDataProvider_create(HandleRef database) => Try(() => H.New(new GlobalData(S(database))));
        public static IntPtr DefaultGlobalDataProvider_IGlobalDataProvider_GetInterfaceCPtr(IntPtr p) => Same(p);
        public static IntPtr DefaultGlobalDataProvider_globalData(HandleRef p) => Try(() => H.New(H.Get<GlobalData>(p).Get()));
        public static IntPtr IGlobalDataProviderSwigImpl_IGlobalDataProvider_GetInterfaceCPtr(IntPtr p) => Same(p);
        public static IntPtr IGlobalDataProviderSwigImpl_globalData(HandleRef p) => DefaultGlobalDataProvider_globalData(p);

        // Out-of-band GET and its parameter provider (director).
        static IntPtr OutOfBand(HandleRef parameters, HandleRef database, HandleRef global, string url, bool alwaysAllow) =>
            Try(() => H.New(new OutOfBand(H.Get<ParameterProvider>(parameters), S(database), H.Get<GlobalData>(global), url, alwaysAllow)));
        static readonly HandleRef NoPtr = new HandleRef(null, IntPtr.Zero);
        public static IntPtr OutOfBandProvider_create__SWIG_0(HandleRef database, HandleRef global, bool alwaysAllow) => OutOfBand(NoPtr, database, global, null, alwaysAllow);
        public static IntPtr OutOfBandProvider_create__SWIG_1(HandleRef database, HandleRef global) => OutOfBand(NoPtr, database, global, null, false);
        public static IntPtr OutOfBandProvider_create__SWIG_2(HandleRef parameters, HandleRef database, HandleRef global, bool alwaysAllow) => OutOfBand(parameters, database, global, null, alwaysAllow);
        public static IntPtr OutOfBandProvider_create__SWIG_3(HandleRef parameters, HandleRef database, HandleRef global) => OutOfBand(parameters, database, global, null, false);
        public static IntPtr OutOfBandProvider_create__SWIG_4(HandleRef parameters, HandleRef database, HandleRef global, string url, bool alwaysAllow) => OutOfBand(parameters, database, global, url, alwaysAllow);
        public static IntPtr OutOfBandProvider_create__SWIG_5(HandleRef parameters, HandleRef database, HandleRef global, string url) => OutOfBand(parameters, database, global, url, false);
        public static IntPtr OutOfBandProvider_IOutOfBandProvider_GetInterfaceCPtr(IntPtr p) => Same(p);
        public static bool OutOfBandProvider_checkGetRequestAllowed(HandleRef p) => Try(() => H.Get<OutOfBand>(p).CheckGetRequestAllowed());
        public static bool OutOfBandProvider_issueGetRequest(HandleRef p) => Try(() => H.Get<OutOfBand>(p).IssueGetRequest());
        public static IntPtr IOutOfBandProviderSwigImpl_IOutOfBandProvider_GetInterfaceCPtr(IntPtr p) => Same(p);
        public static bool IOutOfBandProviderSwigImpl_checkGetRequestAllowed(HandleRef p) => OutOfBandProvider_checkGetRequestAllowed(p);
        public static bool IOutOfBandProviderSwigImpl_issueGetRequest(HandleRef p) => OutOfBandProvider_issueGetRequest(p);
        public static IntPtr new_IOutOfBandProductParameterProvider() => H.New(new ParameterProvider());
        public static void IOutOfBandProductParameterProvider_director_connect(HandleRef p, Delegate d0) => H.Get<ParameterProvider>(p).Director[0] = d0;
        public static IntPtr IOutOfBandProductParameterProvider_parameters(HandleRef p) => H.New(H.Get<ParameterProvider>(p).BaseParameters());

        // Upload providers: the director base and the two HTTP ones.
        static UploadProvider U(HandleRef p) => H.Get<UploadProvider>(p);
        public static IntPtr new_IUploadProvider() => H.New(new UploadProvider());
        public static void IUploadProvider_director_connect(HandleRef p, Delegate d0, Delegate d1, Delegate d2, Delegate d3, Delegate d4, Delegate d5) =>
            new[] { d0, d1, d2, d3, d4, d5 }.CopyTo(U(p).Director, 0);
        public static void IUploadProvider_setProxy(HandleRef p, HandleRef proxy) => Try(() => U(p).DoSetProxy(H.Get<Rec>(proxy)));
        public static bool IUploadProvider_uploadData__SWIG_0(HandleRef p, HandleRef data, HandleRef timeout) => Try(() => U(p).DoUploadData(Bytes(data), O(timeout)));
        public static bool IUploadProvider_uploadData__SWIG_1(HandleRef p, HandleRef data) => Try(() => U(p).DoUploadData(Bytes(data)));
        public static IntPtr IUploadProvider_buildUploadDataBatch(HandleRef p, HandleRef data) => Try(() => H.New(U(p).DoBuildUploadDataBatch(Batch(data))));
        public static IntPtr IUploadProvider_uploadDataBatch__SWIG_0(HandleRef p, HandleRef data, HandleRef timeout) => Try(() => H.New(U(p).DoUploadDataBatch(Batch(data), O(timeout))));
        public static IntPtr IUploadProvider_uploadDataBatch__SWIG_1(HandleRef p, HandleRef data) => Try(() => H.New(U(p).DoUploadDataBatch(Batch(data))));

        // The keys are taken and never used: uploads go to the local stand-in server.
        public static IntPtr new_FirehoseUploadProvider__SWIG_0(string accessKey, string secretKey, string deliveryStream) => H.New(new HttpUploadProvider("firehose/" + deliveryStream));
        public static IntPtr new_FirehoseUploadProvider__SWIG_1() => H.New(new HttpUploadProvider("firehose"));
        public static IntPtr FirehoseUploadProvider_SWIGSmartPtrUpcast(IntPtr p) => Upcast(p);
        public static void FirehoseUploadProvider_setProxy(HandleRef p, HandleRef proxy) => IUploadProvider_setProxy(p, proxy);
        public static bool FirehoseUploadProvider_uploadData__SWIG_0(HandleRef p, HandleRef data, HandleRef timeout) => IUploadProvider_uploadData__SWIG_0(p, data, timeout);
        public static bool FirehoseUploadProvider_uploadData__SWIG_1(HandleRef p, HandleRef data) => IUploadProvider_uploadData__SWIG_1(p, data);
        public static IntPtr FirehoseUploadProvider_buildUploadDataBatch(HandleRef p, HandleRef data) => IUploadProvider_buildUploadDataBatch(p, data);
        public static IntPtr FirehoseUploadProvider_uploadDataBatch__SWIG_0(HandleRef p, HandleRef data, HandleRef timeout) => IUploadProvider_uploadDataBatch__SWIG_0(p, data, timeout);
        public static IntPtr FirehoseUploadProvider_uploadDataBatch__SWIG_1(HandleRef p, HandleRef data) => IUploadProvider_uploadDataBatch__SWIG_1(p, data);
        public static IntPtr new_S3UploadProvider__SWIG_0(string accessKey, string secretKey, string regionName, string bucketName, string keyPrefix) => H.New(new HttpUploadProvider("s3/" + bucketName + "/" + keyPrefix));
        public static IntPtr new_S3UploadProvider__SWIG_1() => H.New(new HttpUploadProvider("s3"));
        public static IntPtr S3UploadProvider_SWIGSmartPtrUpcast(IntPtr p) => Upcast(p);
        public static void S3UploadProvider_setProxy(HandleRef p, HandleRef proxy) => IUploadProvider_setProxy(p, proxy);
        public static bool S3UploadProvider_uploadData__SWIG_0(HandleRef p, HandleRef data, HandleRef timeout) => IUploadProvider_uploadData__SWIG_0(p, data, timeout);
        public static bool S3UploadProvider_uploadData__SWIG_1(HandleRef p, HandleRef data) => IUploadProvider_uploadData__SWIG_1(p, data);
        public static IntPtr S3UploadProvider_buildUploadDataBatch(HandleRef p, HandleRef data) => IUploadProvider_buildUploadDataBatch(p, data);
        public static IntPtr S3UploadProvider_uploadDataBatch__SWIG_0(HandleRef p, HandleRef data, HandleRef timeout) => IUploadProvider_uploadDataBatch__SWIG_0(p, data, timeout);
        public static IntPtr S3UploadProvider_uploadDataBatch__SWIG_1(HandleRef p, HandleRef data) => IUploadProvider_uploadDataBatch__SWIG_1(p, data);

        // Throttle configuration.
        public static IntPtr new_XMLThrottleConfigurationProvider(HandleRef database, string url) => Try(() => H.New(new XmlThrottleProvider(S(database), url)));
        public static IntPtr XMLThrottleConfigurationProvider_SWIGSmartPtrUpcast(IntPtr p) => Upcast(p);
        public static IntPtr XMLThrottleConfigurationProvider_timeWindow(HandleRef p) => IThrottleConfigurationProvider_timeWindow(p);
        public static IntPtr IThrottleConfigurationProvider_timeWindow(HandleRef p) => Try(() => H.New(H.Get<ThrottleProvider>(p).TimeWindow()));
        public static IntPtr new_XMLThrottleConfigurationParser() => H.New(new object());
        public static IntPtr XMLThrottleConfigurationParser_parseConfiguration(HandleRef p, string xml) => H.New(ThrottleProvider.Parse(xml));
        public static IntPtr IConfigurationParserProviderSwigImpl_IConfigurationParserProvider_GetInterfaceCPtr(IntPtr p) => Same(p);
        public static IntPtr IConfigurationParserProviderSwigImpl_parseConfiguration(HandleRef p, string xml) => H.New(new ThrottleProvider(ThrottleProvider.Parse(xml)));
    }
}
