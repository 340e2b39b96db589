/*
 * Defines the validated incoming init settings as a sealed, serializable class of fourteen
 * JsonSetting fields covering context, locale, proxy details, upload and download flags, three
 * notification levels, entitlement and daily sync time. The constructor fills every field, and the
 * public properties only read them. Equality checks the first four fields inline and then calls
 * EqualRemainingSettings for the other ten. Ordering tests context, then locale, and hands the
 * rest to Init.CompareAllSettings or its comparer-taking variant. Hashing is fully delegated to
 * Init.GetSettingsHashCode, so any change to the field list must be made in these helpers as well.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace SydeVel
{
    public static partial class MessageTypeHelpers
    {
        public static partial class Validated
        {
            public static partial class Incoming
            {
                public static partial class Init
                {
                    /// <summary>
                    /// Compares the ten fields from proxyUrl to dailySyncTime with each
                    /// JsonSetting's own Equals and stops at the first mismatch. For example, if
                    /// upload differs, download and the later fields are never checked. Both
                    /// arguments and left's fields must be non-null, because Equals is called on
                    /// them directly. unitVar is not read.
                    /// </summary>
                    internal static bool EqualRemainingSettings(Settings left, Settings right, Unit unitVar)
                    {
                        return left.proxyUrl.Equals(right.proxyUrl)
                            && left.proxyUser.Equals(right.proxyUser)
                            && left.proxyPassword.Equals(right.proxyPassword)
                            && left.upload.Equals(right.upload)
                            && left.download.Equals(right.download)
                            && left.notificationLow.Equals(right.notificationLow)
                            && left.notificationMedium.Equals(right.notificationMedium)
                            && left.notificationHigh.Equals(right.notificationHigh)
                            && left.entitlement.Equals(right.entitlement)
                            && left.dailySyncTime.Equals(right.dailySyncTime);
                    }

                    /// <summary>
                    /// Because the fields are internal, code in this assembly can set them after
                    /// construction; everything else only gets read access through the properties.
                    /// </summary>
                    [Serializable]
                    public sealed class Settings : IEquatable<Settings>, IStructuralEquatable, IComparable<Settings>, IComparable, IStructuralComparable
                    {
                        /// <summary>
                        /// context and locale are the first and second keys in both CompareTo
                        /// overloads, so they decide ordering before any other field.
                        /// </summary>
                        internal JsonHelper.JsonSetting<string> context;
                        internal JsonHelper.JsonSetting<string> locale;
                        internal JsonHelper.JsonSetting<MessageProxyType> proxyType;
                        internal JsonHelper.JsonSetting<int> proxyPort;
                        /// <summary>
                        /// Filled from the constructor parameter proxyURL and exposed as ProxyURL;
                        /// only the field name uses the lower-case spelling.
                        /// </summary>
                        internal JsonHelper.JsonSetting<string> proxyUrl;
                        internal JsonHelper.JsonSetting<string> proxyUser;
                        internal JsonHelper.JsonSetting<string> proxyPassword;
                        internal JsonHelper.JsonSetting<bool> upload;
                        internal JsonHelper.JsonSetting<bool> download;
                        internal JsonHelper.JsonSetting<bool> notificationLow;
                        internal JsonHelper.JsonSetting<bool> notificationMedium;
                        internal JsonHelper.JsonSetting<bool> notificationHigh;
                        internal JsonHelper.JsonSetting<string> entitlement;
                        internal JsonHelper.JsonSetting<string> dailySyncTime;

                        public JsonHelper.JsonSetting<string> Context { get { return context; } }
                        public JsonHelper.JsonSetting<string> Locale { get { return locale; } }
                        public JsonHelper.JsonSetting<MessageProxyType> ProxyType { get { return proxyType; } }
                        public JsonHelper.JsonSetting<int> ProxyPort { get { return proxyPort; } }
                        public JsonHelper.JsonSetting<string> ProxyURL { get { return proxyUrl; } }
                        public JsonHelper.JsonSetting<string> ProxyUser { get { return proxyUser; } }
                        public JsonHelper.JsonSetting<string> ProxyPassword { get { return proxyPassword; } }
                        public JsonHelper.JsonSetting<bool> Upload { get { return upload; } }
                        public JsonHelper.JsonSetting<bool> Download { get { return download; } }
                        public JsonHelper.JsonSetting<bool> NotificationLow { get { return notificationLow; } }
                        public JsonHelper.JsonSetting<bool> NotificationMedium { get { return notificationMedium; } }
                        public JsonHelper.JsonSetting<bool> NotificationHigh { get { return notificationHigh; } }
                        public JsonHelper.JsonSetting<string> Entitlement { get { return entitlement; } }
                        public JsonHelper.JsonSetting<string> DailySyncTime { get { return dailySyncTime; } }

                        public Settings(
                            JsonHelper.JsonSetting<string> context,
                            JsonHelper.JsonSetting<string> locale,
                            JsonHelper.JsonSetting<MessageProxyType> proxyType,
                            JsonHelper.JsonSetting<int> proxyPort,
                            JsonHelper.JsonSetting<string> proxyURL,
                            JsonHelper.JsonSetting<string> proxyUser,
                            JsonHelper.JsonSetting<string> proxyPassword,
                            JsonHelper.JsonSetting<bool> upload,
                            JsonHelper.JsonSetting<bool> download,
                            JsonHelper.JsonSetting<bool> notificationLow,
                            JsonHelper.JsonSetting<bool> notificationMedium,
                            JsonHelper.JsonSetting<bool> notificationHigh,
                            JsonHelper.JsonSetting<string> entitlement,
                            JsonHelper.JsonSetting<string> dailySyncTime)
                        {
                            this.context = context;
                            this.locale = locale;
                            this.proxyType = proxyType;
                            this.proxyPort = proxyPort;
                            // The casing differs between parameter and field, so a rename has to
                            // keep this mapping intact.
                            this.proxyUrl = proxyURL;
                            this.proxyUser = proxyUser;
                            this.proxyPassword = proxyPassword;
                            this.upload = upload;
                            this.download = download;
                            this.notificationLow = notificationLow;
                            this.notificationMedium = notificationMedium;
                            this.notificationHigh = notificationHigh;
                            this.entitlement = entitlement;
                            this.dailySyncTime = dailySyncTime;
                        }

                        /// <summary>
                        /// F#'s "%+A" format prints the object in structured form with its field
                        /// values. PrintFormatToString builds a function from the format, which is
                        /// then invoked with this instance.
                        /// </summary>
                        public override string ToString()
                        {
                            var format = new PrintfFormat<FSharpFunc<Settings, string>, Unit, string, string, Settings>("%+A");
                            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Settings, string>>(format).Invoke(this);
                        }

                        /// <summary>
                        /// A null argument returns 1, so any instance sorts after null. Otherwise
                        /// context is compared, then locale, each using F#'s GenericComparer, and
                        /// the first nonzero result is returned. Only when both are equal does
                        /// Init.CompareAllSettings decide.
                        /// </summary>
                        public int CompareTo(Settings obj)
                        {
                            if (obj == null)
                            {
                                return 1;
                            }
                            IComparer comparer = LanguagePrimitives.GenericComparer;
                            int result = context.CompareTo((object)obj.context, comparer);
                            if (result != 0)
                            {
                                return result;
                            }
                            result = locale.CompareTo((object)obj.locale, comparer);
                            if (result != 0)
                            {
                                return result;
                            }
                            return Init.CompareAllSettings(this, obj, null);
                        }

                        /// <summary>
                        /// The direct cast throws InvalidCastException for an object of another
                        /// type. A null argument casts to null and so yields 1 through the typed
                        /// overload.
                        /// </summary>
                        public int CompareTo(object obj)
                        {
                            return CompareTo((Settings)obj);
                        }

                        /// <summary>
                        /// Follows the same order and null rule as CompareTo(Settings), but passes
                        /// the caller's comparer to each step instead of GenericComparer.
                        /// </summary>
                        public int CompareTo(object obj, IComparer comp)
                        {
                            Settings other = (Settings)obj;
                            if (other == null)
                            {
                                return 1;
                            }
                            int result = context.CompareTo((object)other.context, comp);
                            if (result != 0)
                            {
                                return result;
                            }
                            result = locale.CompareTo((object)other.locale, comp);
                            if (result != 0)
                            {
                                return result;
                            }
                            return Init.CompareAllSettingsWithComparer(comp, this, other, null);
                        }

                        /// <summary>
                        /// The hash is computed entirely by Init.GetSettingsHashCode using the
                        /// given comparer.
                        /// </summary>
                        public int GetHashCode(IEqualityComparer comp)
                        {
                            return Init.GetSettingsHashCode(comp, this, null);
                        }

                        /// <summary>
                        /// Uses F#'s GenericEqualityComparer, so the parameterless hash matches the
                        /// comparer-based one under the default comparer.
                        /// </summary>
                        public override int GetHashCode()
                        {
                            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
                        }

                        /// <summary>
                        /// Returns false for null or a non-Settings object. Otherwise it compares
                        /// context with the supplied comparer and, only if that matches, calls
                        /// Init.EqualsAllSettings.
                        /// </summary>
                        public bool Equals(object obj, IEqualityComparer comp)
                        {
                            Settings other = obj as Settings;
                            if (other == null)
                            {
                                return false;
                            }
                            return context.Equals((object)other.context, comp)
                                && Init.EqualsAllSettings(this, other, comp, null);
                        }

                        /// <summary>
                        /// Uses each field's own Equals with no external comparer, checking
                        /// context, locale, proxyType and proxyPort in order before the remaining
                        /// ten. It short-circuits at the first difference, and a null argument
                        /// gives false.
                        /// </summary>
                        public bool Equals(Settings obj)
                        {
                            if (obj == null)
                            {
                                return false;
                            }
                            return context.Equals(obj.context)
                                && locale.Equals(obj.locale)
                                && proxyType.Equals(obj.proxyType)
                                && proxyPort.Equals(obj.proxyPort)
                                && Init.EqualRemainingSettings(this, obj, null);
                        }

                        /// <summary>
                        /// The as-cast makes a non-Settings argument return false instead of
                        /// throwing, unlike CompareTo(object).
                        /// </summary>
                        public override bool Equals(object obj)
                        {
                            Settings other = obj as Settings;
                            if (other != null)
                            {
                                return Equals(other);
                            }
                            return false;
                        }
                    }
                }
            }
        }
    }
}
