/*
 * Persists support-assistant settings through a shared UnitOfWork: preference rows keyed by enum
 * name, plus proxy settings, account tokens, shipping details and the current warranty, each
 * treated as one record by reading the first row. It also keeps a replace-all warranty list and
 * DSS exclusive-entitlement rows. Most public writes call BeginTransaction, edit or add entities,
 * then call Complete; on an exception they log it, call Rollback, and return false or a default
 * value instead of rethrowing. Sensitive text columns go through EncryptSaString on the way in and
 * DecryptSaString on the way out. DateTime values are stored as Unix timestamps, for warranty data
 * as encrypted decimal text. SaveWarranty calls SaveDSSSubscriptionDetails inside its own open
 * transaction, and that helper opens none of its own.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Saves a key value into the preferences table
        /// </summary>
        /// <param name="preference"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SavePreferenceValue(EPreference preference, string value)
        {
            try
            {
                UnitOfWork.BeginTransaction();

                // The key is the enum member's name from ToString, compared with case-sensitive
                // ordinal string.Equals; a member named Theme, for example, is stored under the
                // key "Theme". If several rows share a key, only the first one found is updated.
                var preferenceValue = UnitOfWork.Preferences.GetAll().FirstOrDefault(x => x.Key.Equals(preference.ToString()));

                if (preferenceValue != null)
                {
                    // The loaded row is changed in place with no explicit update call, and
                    // Complete is what persists it.
                    preferenceValue.Value = value;
                }
                else
                {
                    UnitOfWork.Preferences.Add(new Preferences() { Key = preference.ToString(), Value = value });
                }

                // Complete commits either the update or the insert; if it throws, the catch rolls
                // back and returns false.
                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error("Exception encountered while saving the Preference value : " + exception.Message);
                UnitOfWork.Rollback();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets Proxy Settings from Database
        /// </summary>
        /// <returns></returns>
        public Proxy GetProxy()
        {
            // Default returned when no proxy row exists or reading it fails: an otherwise empty
            // Proxy marked Custom_Proxy.
            Proxy proxy = new Proxy { ProxyOption = EProxyOption.Custom_Proxy };
            try
            {
                UnitOfWork.BeginTransaction();
                var proxySettings = UnitOfWork.ProxySettings.GetAll().FirstOrDefault();
                // The transaction is completed right after the read, so decryption and mapping run
                // outside it. An exception from them still reaches the catch and leaves proxy at
                // its default, because the new object is assigned only once its initializer
                // finishes.
                UnitOfWork.Complete();
                if (proxySettings != null)
                {
                    // IsAuthenticationRequired tests the stored, encrypted UserName column, not
                    // the decrypted value. ProxyType falls back to ConnectionType when empty, and
                    // ProxyOption is derived by GetProxyOption from the same raw columns.
                    proxy = new Proxy()
                    {
                        //Decrypts Proxy Address And UserName And Password
                        ProxyAddress = DecryptSaString(proxySettings.Address),
                        ProxyPort = proxySettings.Port,
                        ConnectionType = proxySettings.ConnectionType,
                        ProxyDomain = proxySettings.DomainName,
                        ProxyUserName = DecryptSaString(proxySettings.UserName),
                        IsAuthenticationRequired = !string.IsNullOrEmpty(proxySettings.UserName),
                        ProxySecretCode = DecryptSaString(proxySettings.Password),
                        ProxyType = string.IsNullOrEmpty(proxySettings.ProxyType) ? proxySettings.ConnectionType : proxySettings.ProxyType,//If proxy type is null assigning connection type for backward compatibility
                        ModifiedTime = proxySettings.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        ProxyOption = GetProxyOption(proxySettings.ProxyType, proxySettings.ConnectionType, proxySettings.Address) //Assigning proxy option by verifying Proxy type,Connection type & Proxy address
                    };
                }
            }
            catch (Exception e)
            {
                Logger.Error("GetProxy : " + e.Message);
                UnitOfWork.Rollback();
            }
            return proxy;
        }

        /// <summary>
        /// Gets the proxy option from the stored proxy values
        /// </summary>
        /// <param name="proxyType"></param>
        /// <param name="connectionType"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        private EProxyOption GetProxyOption(string proxyType, string connectionType, string address)
        {
            //Backward compatiblity 
            if (!string.IsNullOrEmpty(proxyType))
            {
                // A stored ProxyType takes priority; Enum.Parse is case-sensitive here and throws
                // ArgumentException unless the text is an EProxyOption member name or numeric
                // value, which sends GetProxy to its catch.
                return (EProxyOption)Enum.Parse(typeof(EProxyOption), proxyType);
            }
            else if (!string.IsNullOrEmpty(connectionType) || !string.IsNullOrEmpty(address))
            {
                // Fallback when ProxyType is empty: taken when either ConnectionType or the
                // address is non-empty, and in both cases it parses ConnectionType.
                return (EProxyOption)Enum.Parse(typeof(EProxyOption), connectionType);
            }
            else
            {
                // Nothing is stored to parse, so the same Custom_Proxy default that GetProxy
                // starts from is returned.
                return EProxyOption.Custom_Proxy;
            }
        }

        /// <summary>
        /// Saves Proxy Settings To Database
        /// </summary>
        /// <param name="proxy"></param>
        /// <param name="isPasswordEncrypted"></param>
        /// <returns></returns>
        public bool SaveProxyDetails(Proxy proxy, bool isPasswordEncrypted)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Only the first ProxySettings row is read and updated, so once a row exists this
                // method never adds a second one.
                ProxySettings proxySettings = UnitOfWork.ProxySettings.GetAll().FirstOrDefault();
                if (proxySettings != null)
                {
                    // ConnectionType is not written here: an existing row keeps its old value, and
                    // GetProxy reads it only when ProxyType is empty.
                    proxySettings.ProxyType = proxy.ProxyType;
                    proxySettings.Address = EncryptSaString(proxy.ProxyAddress);
                    proxySettings.Port = proxy.ProxyPort;
                    proxySettings.DomainName = proxy.ProxyDomain;
                    proxySettings.UserName = EncryptSaString(proxy.ProxyUserName);
                    // Address and user name are always encrypted, while the password is stored
                    // unchanged when isPasswordEncrypted says the caller already passes encrypted
                    // text.
                    proxySettings.Password = isPasswordEncrypted ? proxy.ProxySecretCode : EncryptSaString(proxy.ProxySecretCode);
                    proxySettings.ModifiedTimeUnixFormat = (DateTime.Now).ToUnixTimeStamp();

                }
                else
                {
                    UnitOfWork.ProxySettings.Add(new ProxySettings()
                    {
                        ProxyType = proxy.ProxyType,
                        Address = EncryptSaString(proxy.ProxyAddress),
                        Port = proxy.ProxyPort,
                        DomainName = proxy.ProxyDomain,
                        UserName = EncryptSaString(proxy.ProxyUserName),
                        Password = isPasswordEncrypted ? proxy.ProxySecretCode : EncryptSaString(proxy.ProxySecretCode),
                        ModifiedTimeUnixFormat = (DateTime.Now).ToUnixTimeStamp(),
                    });
                }
                // The success message is logged before Complete; if Complete throws, the catch
                // logs an error and the method returns false.
                Logger.Info("Proxy details saved successfully");
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("SaveProxyDetails : " + e.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Create/Update encrypted MyAccount related values in the database
        /// </summary>
        /// <param name="tokens">MyAccountToken object containing MyAccount related details</param>
        /// <returns>Boolean</returns>
        public bool SaveTokens(MyAccountToken tokens, bool isencrypted)
        {
            try
            {
                UnitOfWork.BeginTransaction();

                // Only the refresh token honours isencrypted; the access token is always encrypted
                // here, so callers must pass it in plain form.
                var refreshToken = isencrypted ? tokens.RefereshToken : EncryptSaString(tokens.RefereshToken);
                var accessToken = EncryptSaString(tokens.AccessToken);

                var dbToken = UnitOfWork.MyAccount.GetAll().FirstOrDefault();

                if (dbToken != null)
                {
                    // RefreshTokenModifiedTime moves only when the stored refresh token string
                    // differs from the new one. Saving an identical stored string leaves it
                    // unchanged, while ModifiedTimeUnixFormat is still rewritten below.
                    if (dbToken.RefreshToken != refreshToken)
                    {
                        dbToken.RefreshTokenModifiedTime = (DateTime.Now).ToUnixTimeStamp();
                    }

                    dbToken.RefreshToken = refreshToken;
                    dbToken.AccessToken = accessToken;
                    // DateTime.MinValue in tokens.ModifiedTime means no time was supplied, so the
                    // current local time is stored instead.
                    dbToken.ModifiedTimeUnixFormat = tokens.ModifiedTime == DateTime.MinValue ? (DateTime.Now).ToUnixTimeStamp() : tokens.ModifiedTime.ToUnixTimeStamp();
                }
                else
                {
                    // A first save stamps both times with the current time and ignores
                    // tokens.ModifiedTime.
                    UnitOfWork.MyAccount.Add(new MyAccountDetails()
                    {
                        RefreshToken = refreshToken,
                        AccessToken = accessToken,
                        ModifiedTimeUnixFormat = (DateTime.Now).ToUnixTimeStamp(),
                        RefreshTokenModifiedTime = (DateTime.Now).ToUnixTimeStamp()
                    });
                }

                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Exception occurred while saving tokens in database : {0}", exception.Message));
                UnitOfWork.Rollback();
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method deletes MyAccount token in DB.
        /// </summary>
        /// <returns>bool</returns>
        public bool DeleteTokens()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Only the first MyAccount row is removed; with no row, Complete still runs and
                // the method returns true.
                var myAccountDetails = UnitOfWork.MyAccount.GetAll().FirstOrDefault();
                if (myAccountDetails != null)
                {
                    UnitOfWork.MyAccount.Remove(myAccountDetails);
                }
                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Exception occurred while deleting tokens in database : {0}", exception.Message));
                UnitOfWork.Rollback();
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method deletes shipping details
        /// </summary>
        /// <returns></returns>
        public bool DeleteShippingDetails()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Only the first shipping row is removed; an empty table still completes and
                // returns true.
                var dbShippingDetails = UnitOfWork.ShippingDetails.GetAll().FirstOrDefault();
                if (dbShippingDetails != null)
                {
                    UnitOfWork.ShippingDetails.Remove(dbShippingDetails);
                }
                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Exception occurred while deleting shipping details in database : {0}", exception.Message));
                // The inner exception is logged as a second entry; when there is none, the ?.
                // operator yields null and only a newline is logged.
                Logger.Error(Environment.NewLine + exception.InnerException?.ToString());
                UnitOfWork.Rollback();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets Warranty from DB.
        /// Returns Unknown Entitlements
        ///  If the warranty table contains no records.
        /// </summary>
        /// <returns>Warranty</returns>
        public Warranty GetWarranty()
        {
            // Default returned when the warranty table is empty or reading fails: Unknown status
            // and MinValue dates.
            Warranty warranty = new Warranty()
            {
                Status = EWarrantyStatus.Unknown,
                DisplayName = "Unknown Warranty",
                StartDate = DateTime.MinValue,
                ExpiryDate = DateTime.MinValue,
            };
            try
            {
                UnitOfWork.BeginTransaction();
                var warrantyDetails = UnitOfWork.WarrantyDetails.GetAll().FirstOrDefault();
                UnitOfWork.Complete();
                if (warrantyDetails != null)
                {
                    // Each date is decrypted, parsed with Convert.ToInt64 as a Unix timestamp and
                    // converted back, and an empty column gives DateTime.MinValue. Status is
                    // decrypted and parsed with no empty check. Any failure here skips the
                    // assignment, so the catch returns the Unknown default.
                    warranty = new Warranty()
                    {
                        StartDate = !string.IsNullOrEmpty(warrantyDetails.StartDate) ? Convert.ToInt64(DecryptSaString(warrantyDetails.StartDate)).ConvertToSystemDateTimeFromUnixTimeStamp() : DateTime.MinValue,
                        ExpiryDate = !string.IsNullOrEmpty(warrantyDetails.ExpiryDate) ? Convert.ToInt64(DecryptSaString(warrantyDetails.ExpiryDate)).ConvertToSystemDateTimeFromUnixTimeStamp() : DateTime.MinValue,
                        Status = EnumUtility<EWarrantyStatus>.Parse(DecryptSaString(warrantyDetails.Status)),
                        ModifiedDate = warrantyDetails.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        DisplayName = DecryptSaString(warrantyDetails.DisplayName),
                        SubscriptionEnabled = warrantyDetails.SubscriptionEnabled,
                        IsElevated = warrantyDetails.IsElevated
                    };
                }
                return warranty;
            }
            catch (Exception e)
            {
                Logger.Error("Get Warranty : " + e.Message + " ");
                UnitOfWork.Rollback();
            }
            return warranty;
        }

        /// <summary>
        /// Gets Warranty List from DB.
        /// </summary>
        /// <returns>Warranty</returns>
        public List<Warranty> GetWarrantyList()
        {
            // Stays null when the table has no rows or reading fails, so callers get null rather
            // than an empty list.
            List<Warranty> warrantyLst = null;
            try
            {
                UnitOfWork.BeginTransaction();
                var warrantyList = UnitOfWork.WarrantyList.GetAll();
                UnitOfWork.Complete();
                if (warrantyList != null && warrantyList.Any())
                {
                    warrantyLst = new List<Warranty>();
                    foreach (var warranty in warrantyList)
                    {
                        // Unlike GetWarranty, an empty Status gives Unknown and a ModifiedTime of
                        // zero or less gives the current time. RegionId, BUId, ServiceLevelCode
                        // and StatusDescription are copied unencrypted, and IsElevated is not
                        // mapped. If a row fails to convert, the catch returns the list built so
                        // far.
                        warrantyLst.Add(new Warranty()
                        {
                            StartDate = !string.IsNullOrEmpty(warranty.StartDate) ? Convert.ToInt64(DecryptSaString(warranty.StartDate)).ConvertToSystemDateTimeFromUnixTimeStamp() : DateTime.MinValue,
                            ExpiryDate = !string.IsNullOrEmpty(warranty.ExpiryDate) ? Convert.ToInt64(DecryptSaString(warranty.ExpiryDate)).ConvertToSystemDateTimeFromUnixTimeStamp() : DateTime.MinValue,
                            Status = !string.IsNullOrEmpty(warranty.Status) ? EnumUtility<EWarrantyStatus>.Parse(DecryptSaString(warranty.Status)) : EWarrantyStatus.Unknown,
                            ModifiedDate = warranty.ModifiedTime > 0 ? warranty.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() : DateTime.Now,
                            DisplayName = DecryptSaString(warranty.DisplayName),
                            SubscriptionEnabled = warranty.SubscriptionEnabled,
                            RegionId = warranty.RegionId,
                            BUId = warranty.BUId,
                            ServiceLevelCode = warranty.ServiceLevelCode,
                            StatusDescription = warranty.StatusDescription
                        });
                    }

                    return warrantyLst;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Get Warranty List : " + e.Message + " ");
                UnitOfWork.Rollback();
            }
            return warrantyLst;
        }

        /// <summary>
        /// Updates the IsElevated property in Warranty table
        /// </summary>
        /// <param name="isElevated"></param>
        /// <returns></returns>
        public bool UpdateElevatedStatus(bool isElevated)
        {
            // GetWarranty never returns null: with no stored row it returns the Unknown default,
            // so this writes a new row with Unknown status and MinValue dates carrying the flag.
            Warranty warranty = GetWarranty();
            if (warranty != null)
            {
                warranty.IsElevated = isElevated;
            }

            // Passing true makes SaveWarranty overwrite IsElevated on an existing row; every other
            // column is rewritten from the values just read.
            return SaveWarranty(warranty, true);
        }

        /// <summary>
        /// This method save/Update Warranty to DB.
        /// </summary>
        /// <returns>boolean</returns>
        public bool SaveWarranty(Warranty warranty, bool isElevatedFlagUpdateNeeded = false)
        {
            try
            {
                // A null warranty returns false without opening a transaction.
                if (warranty != null)
                {
                    UnitOfWork.BeginTransaction();
                    WarrantyDetails warrantyDetails = UnitOfWork.WarrantyDetails.GetAll().FirstOrDefault();
                    if (warrantyDetails != null)
                    {
                        // Dates are stored as the encrypted decimal text of their Unix timestamps,
                        // the format GetWarranty parses back with Convert.ToInt64.
                        warrantyDetails.StartDate = EncryptSaString(warranty.StartDate.ToUnixTimeStamp().ToString());
                        warrantyDetails.ExpiryDate = EncryptSaString(warranty.ExpiryDate.ToUnixTimeStamp().ToString());
                        warrantyDetails.Status = EncryptSaString(warranty.Status.ToString());
                        warrantyDetails.ModifiedTimeUnixFormat = (DateTime.Now).ToUnixTimeStamp();
                        warrantyDetails.DisplayName = EncryptSaString(warranty.DisplayName);
                        warrantyDetails.SubscriptionEnabled = warranty.SubscriptionEnabled;
                        warrantyDetails.StatusCode = warranty.StatusCode;

                        // On an existing row IsElevated changes only when the caller asks, so a
                        // plain SaveWarranty keeps the stored flag; a new row always takes
                        // warranty.IsElevated.
                        if (isElevatedFlagUpdateNeeded)
                        {
                            warrantyDetails.IsElevated = warranty.IsElevated;
                        }
                    }
                    else
                    {
                        UnitOfWork.WarrantyDetails.Add(new WarrantyDetails()
                        {
                            StartDate = EncryptSaString(warranty.StartDate.ToUnixTimeStamp().ToString()),
                            ExpiryDate = EncryptSaString(warranty.ExpiryDate.ToUnixTimeStamp().ToString()),
                            Status = EncryptSaString(warranty.Status.ToString()),
                            ModifiedTimeUnixFormat = (DateTime.Now).ToUnixTimeStamp(),
                            DisplayName = EncryptSaString(warranty.DisplayName),
                            SubscriptionEnabled = warranty.SubscriptionEnabled,
                            IsElevated = warranty.IsElevated,
                            StatusCode = warranty.StatusCode
                        });
                    }

                    // The first exclusive entitlement whose ServiceLevelCode equals the
                    // DSS_Subscription name is passed on. The value is null when there is no match
                    // or ExclusiveEntitlements is null, and that null makes
                    // SaveDSSSubscriptionDetails remove a stored DSS row.
                    var dssSubscriptionDetails = warranty.ExclusiveEntitlements?.
                        FirstOrDefault(e => e.ServiceLevelCode ==
                        ExclusiveEntitlementType.DSS_Subscription.ToString());

                    // Its bool result is ignored, and it catches its own exceptions, so
                    // SaveWarranty goes on to the CDM step and Complete either way.
                    SaveDSSSubscriptionDetails(dssSubscriptionDetails);

                    var cdmSubscriptionDetails = warranty.ExclusiveEntitlements?.
                        FirstOrDefault(e => e.ServiceLevelCode ==
                        ExclusiveEntitlementType.CDM_Subscription.ToString());

                    // Same lookup for the CDM_Subscription entry, with its result also ignored,
                    // before the single Complete commits the warranty and entitlement changes
                    // together.
                    SaveCDMSubscriptionDetails(cdmSubscriptionDetails);

                    UnitOfWork.Complete();

                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Error("SaveWarranty : " + e.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Saves the DSS user subscription details
        /// </summary>
        /// <param name="dssSubscriptionDetails"></param>
        /// <returns></returns>
        public bool SaveDSSSubscriptionDetails(ExclusiveEntitlementDetail dssSubscriptionDetails)
        {
            try
            {
                // Stored service level codes are encrypted, so each row's code is decrypted before
                // it is compared with the DSS_Subscription name. This method opens no transaction;
                // its changes wait for the caller's Complete.
                var dbDSSSubscriptionDetails = UnitOfWork.ExclusiveEntitlementDetails.GetAll().
                    Where(x => DecryptSaString(x.ServiceLevelCode) == ExclusiveEntitlementType.DSS_Subscription.ToString()).
                    FirstOrDefault();

                // Four cases, by whether a new detail and a stored row exist: neither gives false
                // with no change, and only a stored row is removed and gives false. Only a new
                // detail adds a row, and both together overwrite the stored row; only these last
                // two return true.
                if (dssSubscriptionDetails == null && dbDSSSubscriptionDetails == null)
                {
                    return false;
                }

                if (dssSubscriptionDetails == null && dbDSSSubscriptionDetails != null)
                {
                    UnitOfWork.ExclusiveEntitlementDetails.Remove(dbDSSSubscriptionDetails);
                    return false;
                }

                if (dssSubscriptionDetails != null && dbDSSSubscriptionDetails == null)
                {
                    UnitOfWork.ExclusiveEntitlementDetails.Add(new ExclusiveEntitlementDetails()
                    {
                        Warranty = UnitOfWork.WarrantyDetails.GetAll().FirstOrDefault(),
                        StartDate = EncryptSaString(dssSubscriptionDetails.StartDate.ToUnixTimeStamp().ToString()),
                        EndDate = EncryptSaString(dssSubscriptionDetails.EndDate.ToUnixTimeStamp().ToString()),
                        ServiceLevelCode = EncryptSaString(dssSubscriptionDetails.ServiceLevelCode),
                        DisplayName = EncryptSaString(dssSubscriptionDetails.DisplayName),
                        Status = EncryptSaString(dssSubscriptionDetails.Status)
                    });
                }
                else
                {
                    // Every column, including the warranty link, is overwritten from the new
                    // detail; the service level code is re-encrypted from the incoming value.
                    dbDSSSubscriptionDetails.Warranty = UnitOfWork.WarrantyDetails.GetAll().FirstOrDefault();
                    dbDSSSubscriptionDetails.StartDate = EncryptSaString(dssSubscriptionDetails.StartDate.ToUnixTimeStamp().ToString());
                    dbDSSSubscriptionDetails.EndDate = EncryptSaString(dssSubscriptionDetails.EndDate.ToUnixTimeStamp().ToString());
                    dbDSSSubscriptionDetails.ServiceLevelCode = EncryptSaString(dssSubscriptionDetails.ServiceLevelCode);
                    dbDSSSubscriptionDetails.DisplayName = EncryptSaString(dssSubscriptionDetails.DisplayName);
                    dbDSSSubscriptionDetails.Status = EncryptSaString(dssSubscriptionDetails.Status);
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured during saving DSS Subscription Details : " + e.Message);
                UnitOfWork.Rollback();
            }

            return false;
        }

        /// <summary>
        /// This method save/Update Warranty list to DB.
        /// </summary>
        public void SaveWarrantyList(List<Warranty> warrantyList)
        {
            try
            {
                // A null or empty list returns without touching the table, so this method cannot
                // clear stored entries.
                if (warrantyList != null && warrantyList.Any())
                {
                    UnitOfWork.BeginTransaction();
                    var dbList = UnitOfWork.WarrantyList.GetAll();
                    if (dbList != null && dbList.Any())
                    {
                        // The list is replaced wholesale: all stored rows are removed before the
                        // new ones are added in the same transaction, and on failure Rollback is
                        // called instead of Complete.
                        UnitOfWork.WarrantyList.RemoveRange(dbList);
                    }
                    foreach (var warranty in warrantyList)
                    {
                        // Dates, status and display name are encrypted as in SaveWarranty, while
                        // RegionId, BUId, ServiceLevelCode and StatusDescription are stored as
                        // given, matching what GetWarrantyList reads.
                        UnitOfWork.WarrantyList.Add(new Persistence.IoTEntities.WarrantyList()
                        {
                            StartDate = EncryptSaString(warranty.StartDate.ToUnixTimeStamp().ToString()),
                            ExpiryDate = EncryptSaString(warranty.ExpiryDate.ToUnixTimeStamp().ToString()),
                            Status = EncryptSaString(warranty.Status.ToString()),
                            ModifiedTime = (DateTime.Now).ToUnixTimeStamp(),
                            DisplayName = EncryptSaString(warranty.DisplayName),
                            SubscriptionEnabled = warranty.SubscriptionEnabled,
                            RegionId = warranty.RegionId,
                            BUId = warranty.BUId,
                            ServiceLevelCode = warranty.ServiceLevelCode,
                            StatusDescription = warranty.StatusDescription
                        });
                    }
                    UnitOfWork.Complete();
                }
            }
            catch (Exception e)
            {
                // The method returns nothing, so failures are visible only in this log entry.
                Logger.Error("SaveWarrantyList : " + e.Message);
                UnitOfWork.Rollback();
            }
        }

        /// <summary>
        /// Updates the system image source in Device table
        /// </summary>
        /// <param name="systemImageSrc"></param>
        /// <returns></returns>
        public bool UpdateSystemImageSrc(string systemImageSrc)
        {
            try
            {
                // Reads the device record, changes only SystemImageSrc and writes it back, so
                // every other field is saved as read. A null record would throw on the assignment,
                // and the catch returns false.
                var deviceDetails = GetDeviceDetails();
                deviceDetails.SystemImageSrc = systemImageSrc;
                return SaveDeviceDetails(deviceDetails, true);
            }
            catch (Exception ex)
            {
                // This catch calls no Rollback; the method opens no transaction itself and relies
                // on the two calls it makes.
                Logger.Error("Exception in UpdateSystemImageSrc", ex);
                return false;
            }
        }
    }
}
