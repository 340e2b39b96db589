/*
 * Sends one fixed usage event per feature (automatic lock, automatic wakeup/login, video
 * pause/resume) to a telemetry service and reports whether sending worked. Each public metrics
 * method builds a small payload and hands it to its own lazily created singleton logger. Each
 * singleton owns one TelemetryLogger, built from its app name, the shared assembly version and the
 * shared app key. All three loggers pass through BaseEventLogger.Log, which turns any failure into
 * a false return instead of an exception.
 */
namespace MetricsDelivery
{
    using System;
    using System.Reflection;
    using Evritra.VantageService.Utilities.TelemetryClient;

    public class MetricsDeliveryClass
    {
        /// <summary>
        /// The payload's result field is fixed at success. The bool returned only says whether the
        /// telemetry call finished and reported true, so false means delivery failed, not that the
        /// lock failed.
        /// </summary>
        public static bool ZeroTouchLockMetrics()
        {
            object data = new
            {
                engagementResult = "success",
                engagementTrigger = Constants.ZeroTouchLockEngagementTrigger,
                engagementContent = Constants.ZeroTouchLockEngagementContent,
            };

            return ZeroTouchLockEventLogger.Instance.ZeroTouchLockEventLog(Constants.ZeroTouchLockEventName, data);
        }

        /// <summary>
        /// Same shape as the lock metric, but with the approach trigger and the wakeup text, sent
        /// through a separate logger and app name.
        /// </summary>
        public static bool ZeroTouchLoginMetrics()
        {
            object data = new
            {
                engagementResult = "success",
                engagementTrigger = Constants.ZeroTouchLoginEngagementTrigger,
                engagementContent = Constants.ZeroTouchLoginEngagementContent,
            };

            return ZeroTouchLoginEventLogger.Instance.ZeroTouchLoginEventLog(Constants.ZeroTouchLoginEventName, data);
        }

        /// <summary>
        /// Same shape again, sent under the video playback app name with its own event name.
        /// </summary>
        public static bool VideoPlayBackMetrics()
        {
            object data = new
            {
                engagementResult = "success",
                engagementTrigger = Constants.VideoPlayBackEngagementTrigger,
                engagementContent = Constants.VideoPlayBackEngagementContent,
            };

            return VideoPlayBackEventLogger.Instance.VideoPlayBackEventLog(Constants.VideoPlayBackEventName, data);
        }
    }

    internal class BaseEventLogger
    {
        /// <summary>
        /// Cached version string. If the assembly yields no version it stays null, so the lookup is
        /// repeated on every read.
        /// </summary>
        private static string _version;
        public static string Version
        {
            get
            {
                if (_version == null)
                {
                    _version = typeof(BaseEventLogger).Assembly?.GetName()?.Version?.ToString();
                }

                // Callers always get a non-null string; when no version is found, the fixed
                // default is returned.
                return _version ?? "0.0.0.0";
            }
        }

        /// <summary>
        /// Shared by all three loggers. Every path ends in a bool: true only when LogEvent
        /// completes and yields true; false on a false result or on any exception.
        /// </summary>
        public virtual bool Log(TelemetryLogger companionTelemetryLogger, string eventName, object data)
        {
            try
            {
                // Reading Result blocks the caller until the event call finishes. A faulted task
                // throws here, typically wrapped in an AggregateException, which the catch below
                // turns into false.
                bool result = companionTelemetryLogger.LogEvent(eventName, data, null).Result;
                if (!result)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }

    internal class ZeroTouchLockEventLogger : BaseEventLogger
    {
        /// <summary>
        /// Used only while creating the instance, so later reads never take the lock.
        /// </summary>
        private static readonly object g_lockObj = new object();
        private static ZeroTouchLockEventLogger g_eventLogger;
        /// <summary>
        /// Set once in the private constructor. Version is read at that moment, so it is fixed by
        /// the first access to Instance.
        /// </summary>
        private readonly TelemetryLogger _zeroTouchLockTelemetryLogger = null;

        private ZeroTouchLockEventLogger()
        {
            _zeroTouchLockTelemetryLogger = new TelemetryLogger(Constants.ZeroTouchLockAPPName, Version, Constants.AppKey);
        }

        public static ZeroTouchLockEventLogger Instance
        {
            get
            {
                // Double-checked creation. The outer check skips locking once the instance exists.
                // The inner check stops a second thread that passed the outer check at the same
                // time from building another instance.
                if (g_eventLogger == null)
                {
                    lock (g_lockObj)
                    {
                        if (g_eventLogger == null)
                        {
                            g_eventLogger = new ZeroTouchLockEventLogger();
                        }
                    }
                }

                return g_eventLogger;
            }
        }

        public bool ZeroTouchLockEventLog(string eventName, object data)
        {
            return Log(_zeroTouchLockTelemetryLogger, eventName, data);
        }
    }

    internal class ZeroTouchLoginEventLogger : BaseEventLogger
    {
        /// <summary>
        /// Separate lock object and instance from the lock logger, so each event kind is created
        /// independently.
        /// </summary>
        private static readonly object g_lockObj = new object();
        private static ZeroTouchLoginEventLogger g_eventLogger;
        private readonly TelemetryLogger _zeroTouchLoginTelemetryLogger = null;

        private ZeroTouchLoginEventLogger()
        {
            _zeroTouchLoginTelemetryLogger = new TelemetryLogger(Constants.ZeroTouchLoginAPPName, Version, Constants.AppKey);
        }

        public static ZeroTouchLoginEventLogger Instance
        {
            get
            {
                // Same double-checked creation as the lock logger.
                if (g_eventLogger == null)
                {
                    lock (g_lockObj)
                    {
                        if (g_eventLogger == null)
                        {
                            g_eventLogger = new ZeroTouchLoginEventLogger();
                        }
                    }
                }

                return g_eventLogger;
            }
        }

        public bool ZeroTouchLoginEventLog(string eventName, object data)
        {
            return Log(_zeroTouchLoginTelemetryLogger, eventName, data);
        }
    }

    internal class VideoPlayBackEventLogger : BaseEventLogger
    {
        /// <summary>
        /// Third independent singleton, following the same pattern.
        /// </summary>
        private static readonly object g_lockObj = new object();
        private static VideoPlayBackEventLogger g_eventLogger;
        private readonly TelemetryLogger _videoPlayBackTelemetryLogger = null;

        private VideoPlayBackEventLogger()
        {
            _videoPlayBackTelemetryLogger = new TelemetryLogger(Constants.VideoPlayBackAPPName, Version, Constants.AppKey);
        }

        public static VideoPlayBackEventLogger Instance
        {
            get
            {
                // Same double-checked creation as the other two loggers.
                if (g_eventLogger == null)
                {
                    lock (g_lockObj)
                    {
                        if (g_eventLogger == null)
                        {
                            g_eventLogger = new VideoPlayBackEventLogger();
                        }
                    }
                }

                return g_eventLogger;
            }
        }

        public bool VideoPlayBackEventLog(string eventName, object data)
        {
            return Log(_videoPlayBackTelemetryLogger, eventName, data);
        }
    }

    /// <summary>
    /// Each event kind has an app name, an event name, a trigger and a content text. The video
    /// playback trigger reuses the not-present value that the lock event also uses.
    /// </summary>
    internal static class Constants
    {
        public const string ZeroTouchLockAPPName = "UserEngagedEvents.ZeroTouchLock";
        public const string ZeroTouchLoginAPPName = "UserEngagedEvents.ZeroTouchLogin";
        public const string VideoPlayBackAPPName = "UserEngagedEvents.ZeroTouchVideoPlayback";
        /// <summary>
        /// The same key is passed to all three TelemetryLogger instances.
        /// </summary>
        public const string AppKey = "YOUR_APP_KEY";
        public const string ZeroTouchLockEventName = "ZeroTouchLock";
        public const string ZeroTouchLoginEventName = "ZeroTouchLogin";
        public const string VideoPlayBackEventName = "VideoPlayBack";
        public const string ZeroTouchLockEngagementTrigger = "UserNotPresenceDetected";
        public const string ZeroTouchLockEngagementContent = "Intelligent Sensing: device lock is triggered";
        public const string ZeroTouchLoginEngagementTrigger = "UserApproachDetected";
        public const string ZeroTouchLoginEngagementContent = "Intelligent Sensing: device wakeup is triggered";
        public const string VideoPlayBackEngagementTrigger = "UserNotPresenceDetected";
        public const string VideoPlayBackEngagementContent = "Intelligent Sensing: Video playback pause/resume is triggered";
    }
}
