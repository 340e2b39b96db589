/*
 * Telemetry library configuration for the uninstaller. It sets zero-second thresholds for storing
 * cached records, uploading cached records and uploading the database. It allows 3 upload failure
 * retries and a 15-second upload timeout, and it does not store throttled records.
 */
using System;
using Common;
using Telemetry;

namespace Uninstaller.Telemetry
{
    internal class TelemetryConfig : IConfiguration
    {
        public override optionalChronoMilliseconds storeCachedThresholdTime()
        {
            return optionalChronoMilliseconds.makeOptional(TimeSpan.FromSeconds(0));
        }

        public override optionalChronoMilliseconds uploadCachedThresholdTime()
        {
            return optionalChronoMilliseconds.makeOptional(TimeSpan.FromSeconds(0));
        }

        public override optionalChronoMilliseconds uploadDatabaseThresholdTime()
        {
            return optionalChronoMilliseconds.makeOptional(TimeSpan.FromSeconds(0));
        }

        public override uint uploadFailureRetryCount()
        {
            const uint retryCount = 3;
            return retryCount;
        }

        public override optionalChronoMilliseconds uploadTimeout()
        {
            return optionalChronoMilliseconds.makeOptional(TimeSpan.FromSeconds(15));
        }

        public override bool storeThrottledRecords()
        {
            return false;
        }
    }
}
