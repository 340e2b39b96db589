/*
 * Keeps enumeration data in the appstate datastore under three fixed keys: the payload as Base64
 * text, an optional system-information GUID, and a TTL in Unix seconds. storeEnumerationCache
 * writes them and reports start and outcome through the supplied telemetry function.
 * checkEnumerationCacheValid reads them back, using loadEnumerationTTL to turn the stored seconds
 * into a UTC DateTime that it compares with the current time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common;
using Common.Utilities.FSharp;
using datastore;
using Microsoft.FSharp.Core;
using NLog;
using PhobosTelemetry;
using static PhobosTelemetry.TelemetryHelper;

namespace Phobos
{
    //Cache Enumeration Value in local datastore to retrieve later for enumeration purposes.
    public static class EnumerationDataCache
    {
        /// <summary>
        /// Writer and readers share these keys, so renaming one leaves values stored under the old
        /// name unreachable.
        /// </summary>
        public const string enumerationDataKey = "phobos.enumeration.data.cache";
        public const string enumerationTTLKey = "phobos.enumeration.data.ttl";
        public const string enumerationGUIDKey = "phobos.enumeration.data.guid";

        /// <summary>
        /// Forwards to the logger named core in Phobos.StartupCode; AppStateBootstrap also logs
        /// through this property.
        /// </summary>
        public static NLog.Logger Log => StartupCode.EnumerationDataCache.CoreLogger;

        /// <summary>
        /// guid and enumerationCacheTTL are optional; with no TTL no TTL key is left, so
        /// checkEnumerationCacheValid reports false until a later store supplies one.
        /// </summary>
        public static void storeEnumerationCache(FSharpOption<Guid> guid,
                                                 VectorUint8 cacheData,
                                                 datastore.AppStateDataStore appState,
                                                 long? enumerationCacheTTL,
                                                 FSharpFunc<TelemetryMsgs, Unit> telemetrySend)
        {
            Log.Trace("storeEnumerationCache");

            //Always clear existing enumeration values
            appState.remove(enumerationTTLKey);
            // Clearing first means a failed insert below leaves no stale payload, GUID or TTL
            // behind, so old metadata never pairs with missing data.
            appState.remove(enumerationDataKey);
            appState.remove(enumerationGUIDKey);
            
            //Start
            telemetrySend.Invoke(TelemetryMsgs.NewPushClientEvent(new Tuple<string, FSharpOption<string>, FSharpOption<string>>("start_store_enumeration_cache", null, null)));

            //cacheData persist local
            byte[] cacheDataByte = new byte[cacheData.Count];
            // The vector is copied into an array of its Count so it can be Base64-encoded; an
            // empty vector stores an empty string.
            cacheData.CopyTo(cacheDataByte);
            var result = appState.insert(enumerationDataKey, Convert.ToBase64String(cacheDataByte));

            Log.Info("Enumeration cached result: {0}", result);

            //Result
            telemetrySend.Invoke(TelemetryMsgs.NewPushClientEvent(new Tuple<string, FSharpOption<string>, FSharpOption<string>>(result ? "complete_store_enumeration_cache" : "failure_store_enumeration_cache", null, null)));
            
            // GUID and TTL are written only after the payload insert succeeds; on failure the
            // method returns with all three keys cleared.
            if (result)
            {
                //Handle TTL caching as well only if the data was succesfully cached
                var enumerationCacheTTLOpt = OptionModule.OfNullable(enumerationCacheTTL);
                if (enumerationCacheTTLOpt != null)
                {
                    
                    long enumerationCacheTTLValue = enumerationCacheTTLOpt.Value;
                    
                    //Handle SystemInformationGuid caching 
                    if (guid != null)
                    {
                        var sysInfoGuid = guid.Value;
                        // This insert result is only logged, so a failure here does not stop the
                        // TTL write.
                        var result2 = appState.insert(enumerationGUIDKey, sysInfoGuid.ToString());

                        Log.Info("Appstate database updated with enumeration guid: {0}, result: {1}",
                                 sysInfoGuid,
                                 result2);
                    }
                    else
                    {
                        Log.Warn("System information GUID not present");
                    }


                    //Handle TTL caching
                    var result3 = appState.insert(enumerationTTLKey, enumerationCacheTTLValue.ToString(CultureInfo.InvariantCulture));

                    // The TTL was written with the invariant culture so its digits carry no
                    // culture-specific formatting when loadEnumerationTTL parses them.
                    Log.Info("Appstate database updated with enumeration TTL: {0}, result: {1}",
                             enumerationCacheTTLValue,
                             result3);
                }
                else
                {
                    // The TTL key was already removed at the start, so this repeats that step and
                    // the cache stays invalid.
                    var result2 = appState.remove(enumerationTTLKey);

                    Log.Info("CacheEnumerationMetadata contained no TTL value to set, cleared old appstate value, result: {0}",
                             result2);
                }
            }
        }

        /// <summary>
        /// Returns the stored TTL as a UTC DateTime, or None when the text parses as neither a
        /// signed nor an unsigned integer.
        /// </summary>
        public static FSharpOption<DateTime> loadEnumerationTTL(datastore.AppStateDataStore appState)
        {
            Log.Trace("loadEnumerationTTL");

            var ttlString = appState.data(enumerationTTLKey);
            //try as signed
            var maybeIntVal = StringUtil.tryParseInt(ttlString);
            // Example: stored text 86400 gives 86,400,000 milliseconds, one day after the epoch; a
            // negative value gives a time before the epoch.
            if (maybeIntVal != null)
            {
                //convert seconds to milliseconds and then add them to the epoch (January 1st, 1970, midnight, UTC)
                var absoluteSecs = maybeIntVal.Value * 1000L;
                var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(absoluteSecs);
                return FSharpOption<DateTime>.Some(dt);
            }
            else
            {
                //can't convert as signed, try as unsigned
                var maybeUintVal = StringUtil.tryParseUInt(ttlString);

                // Reached only when the signed parse fails; accepted text is converted as above.
                if (maybeUintVal != null)
                {
                    //convert seconds to milliseconds and then add them to the epoch (January 1st, 1970, midnight, UTC)
                    long absoluteSecs = maybeUintVal.Value * 1000L;
                    var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(absoluteSecs);
                    return FSharpOption<DateTime>.Some(dt);
                }
            }

            //unable to parse
            Log.Warn("Could not parse enumeration cache TTL value of '{0}'", ttlString);
            // None here makes checkEnumerationCacheValid treat the cache as invalid.
            return null;
        }

        /// <summary>
        /// True only when payload and TTL keys both exist, the TTL parses and it has not passed;
        /// the GUID key plays no part.
        /// </summary>
        public static bool checkEnumerationCacheValid(datastore.AppStateDataStore appState)
        {
            Log.Trace("checkEnumerationCacheValid");   

            var enumDataExists = appState.contains(enumerationDataKey);
            var enumTTLExists = appState.contains(enumerationTTLKey);
            Log.Info("Enumeration available state for data: {0}, and TTL: {1}", enumDataExists, enumTTLExists);
            if(enumDataExists && enumTTLExists)
            {
                var cacheTTLOption = loadEnumerationTTL(appState);
                //only valid if time in ttl has not passed
                if(cacheTTLOption == null)
                {
                    return false;
                }
                var cacheTTL = cacheTTLOption.Value;
                //take cacheTTL and compare to local UTC time
                var localUTCTime = DateTime.Now.ToUniversalTime();

                //verify that the TTL has not expired
                var isValid = !(DateUtil.DateTime.compareDateTimes(cacheTTL, localUTCTime) is FSharpChoice<Unit, Unit, Unit>.Choice2Of3);

                // Only a Choice2Of3 comparison counts as expired; the log messages read it as the
                // TTL being earlier than the current UTC time.
                if (isValid)
                {
                    Log.Info("Determined TTL is still valid as the time hasn't yet expired ({0} (UTC) >= {1} (UTC))",
                            cacheTTL,
                            localUTCTime);
                    return true;
                }
                else
                {
                    Log.Info("Determined TTL is invalid as the time has expired ({0} (UTC) < {1} (UTC))",
                            cacheTTL,
                            localUTCTime);
                    return false;
                }
            }
            Log.Info("Enumeration cache determined to not be valid since some information is missing from appstate");
            return false;
        }

        /// <summary>
        /// Wraps GuidUtil.Guid.TryParseToOption as an F# function value, for use where a function
        /// from string to optional Guid is expected.
        /// </summary>
        [Serializable]
        internal sealed class GuidParser : FSharpFunc<string, FSharpOption<Guid>>
        {
            public override FSharpOption<Guid> Invoke(string str)
            {
                return GuidUtil.Guid.TryParseToOption(str);
            }
        }
    }   
}

namespace Phobos.StartupCode
{
    /// <summary>
    /// The static field creates the core logger once and shares it with every Log access.
    /// </summary>
    internal static class EnumerationDataCache
    {
        internal static readonly NLog.Logger CoreLogger = LogManager.GetLogger("core");
    }
}
