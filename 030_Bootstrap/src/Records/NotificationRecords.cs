/*
 * Defines the notification records the service hands to its client, one immutable serializable
 * shape per contract version, plus Notifications, which carries one sequence of each. The first
 * two versions share one field set, and the last two share a larger one with toast texts, status,
 * level and rank. They remain separate types, so a sequence of one version cannot hold another
 * version's records. Every constructor stores its arguments as given, with no checks or defaults.
 */
using System;
using System.Collections.Generic;
using AddOn.Interfaces.V1;

/// <summary>The loaded notifications as the service reports them to its client.</summary>
namespace NotificationRecords
{
    public enum ToolboxNotificationType
    {
        /// <summary>
        /// Custom is the only member and has value 0, so a default or zero-initialised
        /// ToolboxNotificationType is Custom.
        /// </summary>
        Custom = 0
    }

    [Serializable]
    public sealed class TorritixNotificationV1
    {
        /// <summary>
        /// Arguments are positional and several adjacent ones are strings, so html, title,
        /// shortText and category must be passed in that order. triggerTime keeps whatever
        /// DateTimeKind the caller gives.
        /// </summary>
        public TorritixNotificationV1(string id, int version, string html, string title, string shortText, string category, DateTime triggerTime, NotificationCriticalityV1 criticality)
        {
            Id = id; Version = version; Html = html; Title = title; ShortText = shortText; Category = category; TriggerTime = triggerTime; Criticality = criticality;
        }

        public string Id { get; }
        public int Version { get; }
        public string Html { get; }
        public string Title { get; }
        public string ShortText { get; }
        public string Category { get; }
        public DateTime TriggerTime { get; }
        public NotificationCriticalityV1 Criticality { get; }
    }

    [Serializable]
    public sealed class TorritixNotificationV2
    {
        /// <summary>
        /// Same fields, in the same order, as TorritixNotificationV1.
        /// </summary>
        public TorritixNotificationV2(string id, int version, string html, string title, string shortText, string category, DateTime triggerTime, NotificationCriticalityV1 criticality)
        {
            Id = id; Version = version; Html = html; Title = title; ShortText = shortText; Category = category; TriggerTime = triggerTime; Criticality = criticality;
        }

        public string Id { get; }
        public int Version { get; }
        public string Html { get; }
        public string Title { get; }
        public string ShortText { get; }
        public string Category { get; }
        public DateTime TriggerTime { get; }
        public NotificationCriticalityV1 Criticality { get; }
    }

    [Serializable]
    public sealed class CustomToolboxNotificationV3
    {
        /// <summary>
        /// Thirteen positional arguments; html comes sixth, after title, and is stored in the
        /// property named HTML. The strings toastDescription, toastTitle, title, html and status
        /// sit side by side, so swapping two of them still compiles.
        /// </summary>
        public CustomToolboxNotificationV3(string id, int version, string toastDescription, string toastTitle, string title, string html, string status, DateTime displayDate,
            ToolboxNotificationType type, string level, string category, string shortDescription, int rank)
        {
            Id = id; Version = version; ToastDescription = toastDescription; ToastTitle = toastTitle; Title = title; HTML = html; Status = status; DisplayDate = displayDate;
            Type = type; Level = level; Category = category; ShortDescription = shortDescription; Rank = rank;
        }

        /// <summary>
        /// Id and Version are stored as given; nothing here checks that an Id is unique within a
        /// sequence.
        /// </summary>
        public string Id { get; }
        public int Version { get; }
        public string ToastDescription { get; }
        public string ToastTitle { get; }
        public string Title { get; }
        public string HTML { get; }
        public string Status { get; }
        public DateTime DisplayDate { get; }
        public ToolboxNotificationType Type { get; }
        public string Level { get; }
        public string Category { get; }
        public string ShortDescription { get; }
        public int Rank { get; }
    }

    [Serializable]
    public sealed class CustomToolboxNotificationV4
    {
        /// <summary>
        /// Same fields, in the same order, as CustomToolboxNotificationV3.
        /// </summary>
        public CustomToolboxNotificationV4(string id, int version, string toastDescription, string toastTitle, string title, string html, string status, DateTime displayDate,
            ToolboxNotificationType type, string level, string category, string shortDescription, int rank)
        {
            Id = id; Version = version; ToastDescription = toastDescription; ToastTitle = toastTitle; Title = title; HTML = html; Status = status; DisplayDate = displayDate;
            Type = type; Level = level; Category = category; ShortDescription = shortDescription; Rank = rank;
        }

        public string Id { get; }
        public int Version { get; }
        public string ToastDescription { get; }
        public string ToastTitle { get; }
        public string Title { get; }
        public string HTML { get; }
        public string Status { get; }
        public DateTime DisplayDate { get; }
        public ToolboxNotificationType Type { get; }
        public string Level { get; }
        public string Category { get; }
        public string ShortDescription { get; }
        public int Rank { get; }
    }

    [Serializable]
    public sealed class Notifications
    {
        /// <summary>
        /// The four sequences are kept as passed, not copied. A lazy sequence is enumerated again
        /// each time its property is read, and a null argument stays null.
        /// </summary>
        public Notifications(IEnumerable<TorritixNotificationV1> v1, IEnumerable<TorritixNotificationV2> v2, IEnumerable<CustomToolboxNotificationV3> v3, IEnumerable<CustomToolboxNotificationV4> v4)
        {
            V1 = v1; V2 = v2; V3 = v3; V4 = v4;
        }

        public IEnumerable<TorritixNotificationV1> V1 { get; }
        public IEnumerable<TorritixNotificationV2> V2 { get; }
        public IEnumerable<CustomToolboxNotificationV3> V3 { get; }
        public IEnumerable<CustomToolboxNotificationV4> V4 { get; }
    }
}
