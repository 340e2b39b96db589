/*
 * Reads and writes the locally stored device record, the primary and secondary customer contacts,
 * the account tokens and profile id, and checks the alert table for a pending skipped case, all
 * through the shared UnitOfWork. Most public methods follow one pattern: BeginTransaction, query
 * or change a repository, Complete, and on any exception log the message, call Rollback and return
 * a default or partly built value instead of throwing. The device and account tables are read as
 * single-row tables through FirstOrDefault, while contact rows are told apart by their Type text.
 * SaveDeviceDetails also caches the resulting service tag in ApplicationConstant.ServiceTagFromDB,
 * SaveContactDetails ends by calling SaveAddressDetails, and token fields pass through
 * EncryptSaString and DecryptSaString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Saves the device details to DB, updating the existing record or adding a new one.
        /// </summary>
        public bool SaveDeviceDetails(DeviceDetails deviceDetails, bool isSystemImageSrcUpdateNeeded = false)
        {
            try
            {
                // serviceTag is the value cached in ApplicationConstant.ServiceTagFromDB after a
                // successful save; in the update path it holds the trimmed stored tag unless a
                // valid scanned tag replaces it.
                string serviceTag = string.Empty;
                // A null argument skips the transaction entirely and falls through to return false
                // without logging anything.
                if (deviceDetails != null)
                {
                    UnitOfWork.BeginTransaction();
                    // The device table is handled as a single-row table: only the first row is
                    // read and updated, and any further rows are left untouched.
                    Persistence.IoTEntities.DeviceDetails deviceDetailDB = UnitOfWork.DeviceDetails.GetAll().FirstOrDefault();
                    // The update path merges incoming values into the stored row; the else branch
                    // inserts a new row only when the table is empty.
                    if (deviceDetailDB != null)
                    {
                        // Starting from the stored tag means a missing or wrongly sized scanned
                        // tag leaves the stored value in place.
                        serviceTag = deviceDetailDB.ServiceTag?.Trim();
                        //First time after installation, service tag in CME is six characters
                        if (deviceDetails.ServiceTag != null)
                        {
                            string scannedServiceTag = deviceDetails.ServiceTag.Trim();
                            // Only a trimmed scanned tag of exactly seven characters replaces the
                            // stored one. Example: stored "ABC1234" and scanned " XYZ9876 " trims
                            // to seven characters and wins; scanned "XYZ987" has six, so "ABC1234"
                            // is kept.
                            if (!string.IsNullOrEmpty(scannedServiceTag) && scannedServiceTag.Length == 7)
                            {
                                serviceTag = scannedServiceTag;
                            }
                        }

                        // For this and the string fields that follow, a null or empty incoming
                        // value keeps what is stored, so a partial scan cannot blank out earlier
                        // data; any non-empty value overwrites.
                        deviceDetailDB.ExpressServiceCode = string.IsNullOrEmpty(deviceDetails.ExpressServiceCode) ? deviceDetailDB.ExpressServiceCode : deviceDetails.ExpressServiceCode;
                        deviceDetailDB.OperatingSystem = string.IsNullOrEmpty(deviceDetails.OperatingSystem) ? deviceDetailDB.OperatingSystem : deviceDetails.OperatingSystem;
                        deviceDetailDB.ServiceTag = serviceTag;
                        deviceDetailDB.Model = string.IsNullOrEmpty(deviceDetails.Model) ? deviceDetailDB.Model : deviceDetails.Model;
                        deviceDetailDB.Type = string.IsNullOrEmpty(deviceDetails.Type) ? deviceDetailDB.Type : deviceDetails.Type;
                        deviceDetailDB.Country = string.IsNullOrEmpty(deviceDetails.Country) ? deviceDetailDB.Country : deviceDetails.Country;
                        deviceDetailDB.Company = string.IsNullOrEmpty(deviceDetails.Company) ? deviceDetailDB.Company : deviceDetails.Company;
                        deviceDetailDB.DeviceName = string.IsNullOrEmpty(deviceDetails.Name) ? deviceDetailDB.DeviceName : deviceDetails.Name;
                        deviceDetailDB.ClientType = string.IsNullOrEmpty(deviceDetails.ClientType) ? deviceDetailDB.ClientType : deviceDetails.ClientType;
                        deviceDetailDB.IPAddress = string.IsNullOrEmpty(deviceDetails.IPAddress) ? deviceDetailDB.IPAddress : deviceDetails.IPAddress;
                        deviceDetailDB.SystemType = string.IsNullOrEmpty(deviceDetails.SystemType) ? deviceDetailDB.SystemType : deviceDetails.SystemType;
                        deviceDetailDB.Processor = string.IsNullOrEmpty(deviceDetails.Processor) ? deviceDetailDB.Processor : deviceDetails.Processor;
                        deviceDetailDB.SystemRam = string.IsNullOrEmpty(deviceDetails.SystemRam) ? deviceDetailDB.SystemRam : deviceDetails.SystemRam;
                        deviceDetailDB.SystemId = string.IsNullOrEmpty(deviceDetails.SystemId) ? deviceDetailDB.SystemId : deviceDetails.SystemId;
                        deviceDetailDB.Platform = string.IsNullOrEmpty(deviceDetails.Platform) ? deviceDetailDB.Platform : deviceDetails.Platform;
                        // Dates are not merged like the strings: the incoming date is converted to
                        // a Unix timestamp and stored unconditionally.
                        deviceDetailDB.ManufacturingDateUnixFormat = deviceDetails.ManufacturingDate.ToUnixTimeStamp();
                        deviceDetailDB.Version = string.IsNullOrEmpty(deviceDetails.Version) ? deviceDetailDB.Version : deviceDetails.Version;
                        deviceDetailDB.ServicePack = string.IsNullOrEmpty(deviceDetails.ServicePack) ? deviceDetailDB.ServicePack : deviceDetails.ServicePack;
                        deviceDetailDB.EditionID = string.IsNullOrEmpty(deviceDetails.EditionID) ? deviceDetailDB.EditionID : deviceDetails.EditionID;
                        deviceDetailDB.OSArchitecture = string.IsNullOrEmpty(deviceDetails.OSArchitecture) ? deviceDetailDB.OSArchitecture : deviceDetails.OSArchitecture;
                        // InstallID falls back twice: the incoming value if non-empty, else the
                        // stored one, and only if that is null a GUID is derived from the incoming
                        // service tag rather than from the local serviceTag. An empty stored
                        // InstallID is kept, since ?? reacts only to null.
                        deviceDetailDB.InstallID = (string.IsNullOrEmpty(deviceDetails.InstallID) ? deviceDetailDB.InstallID : deviceDetails.InstallID) ?? CreateGuid.GenerateSipHashGuidForServiceTag(deviceDetails.ServiceTag);

                        //update SystemImageSrc only if requested by Customer on Torritix.SA UI - Calling this only for DESKTOPS and/or C9X-Only
                        if (isSystemImageSrcUpdateNeeded)
                            deviceDetailDB.SystemImageSrc = deviceDetails.SystemImageSrc;
                        
                        deviceDetailDB.ManufacturerCode = string.IsNullOrEmpty(deviceDetails.ManufacturerCode) ? deviceDetailDB.ManufacturerCode : deviceDetails.ManufacturerCode;
                        deviceDetailDB.SerialNumber = string.IsNullOrEmpty(deviceDetails.SerialNumber) ? deviceDetailDB.SerialNumber : deviceDetails.SerialNumber;
                        // Both boot times are replaced on every save, following the same rule as
                        // ManufacturingDate above.
                        deviceDetailDB.FirstBootDate = deviceDetails.FirstBootDate.ToUnixTimeStamp();
                        deviceDetailDB.lastBootUpTime = deviceDetails.lastBootUpTime.ToUnixTimeStamp();
                        deviceDetailDB.osVersion = string.IsNullOrEmpty(deviceDetails.osVersion) ? deviceDetailDB.osVersion : deviceDetails.osVersion;
                        deviceDetailDB.TimeZone = string.IsNullOrEmpty(deviceDetails.TimeZone) ? deviceDetailDB.TimeZone : deviceDetails.TimeZone;
                        deviceDetailDB.osSPVersion = string.IsNullOrEmpty(deviceDetails.osSPVersion) ? deviceDetailDB.osSPVersion : deviceDetails.osSPVersion;
                        deviceDetailDB.biosVersion = string.IsNullOrEmpty(deviceDetails.biosVersion) ? deviceDetailDB.biosVersion : deviceDetails.biosVersion;
                        deviceDetailDB.diskSize = string.IsNullOrEmpty(deviceDetails.diskSize) ? deviceDetailDB.diskSize : deviceDetails.diskSize;
                    }
                    else
                    {
                        // On first insert the incoming tag is cached untrimmed and without the
                        // seven-character check applied in the update path.
                        serviceTag = deviceDetails.ServiceTag;
                        // GetDeviceDetailsInstance copies every field directly, including
                        // SystemImageSrc regardless of isSystemImageSrcUpdateNeeded, and generates
                        // an InstallID from the service tag only when none is supplied.
                        UnitOfWork.DeviceDetails.Add(GetDeviceDetailsInstance(deviceDetails));
                    }
                    // The cached tag is set only after Complete returns, so a failing commit
                    // leaves ApplicationConstant.ServiceTagFromDB at its previous value.
                    UnitOfWork.Complete();
                    ApplicationConstant.ServiceTagFromDB = serviceTag;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during the Saving the Device details : " + ex.Message);
                // Rollback discards the field changes or insert begun above; the method then
                // reports failure through the false below.
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Get the Constructed Device details instance to Save in DataBase
        /// </summary>
        /// <param name="deviceDetails"></param>
        /// <returns></returns>
        private Persistence.IoTEntities.DeviceDetails GetDeviceDetailsInstance(DeviceDetails deviceDetails)
        {
            //Declare and intialize the instance
            return new Persistence.IoTEntities.DeviceDetails
            {
                ExpressServiceCode = deviceDetails.ExpressServiceCode,
                OperatingSystem = deviceDetails.OperatingSystem,
                Company = deviceDetails.Company,
                Country = deviceDetails.Country,
                ServiceTag = deviceDetails.ServiceTag,
                Model = deviceDetails.Model,
                Type = deviceDetails.Type,
                DeviceName = deviceDetails.Name,
                ClientType = deviceDetails.ClientType,
                IPAddress = deviceDetails.IPAddress,
                SystemType = deviceDetails.SystemType,
                Processor = deviceDetails.Processor,
                SystemRam = deviceDetails.SystemRam,
                SystemId = deviceDetails.SystemId,
                Platform = deviceDetails.Platform,
                ManufacturingDateUnixFormat = deviceDetails.ManufacturingDate.ToUnixTimeStamp(),
                Version = deviceDetails.Version,
                ServicePack = deviceDetails.ServicePack,
                EditionID = deviceDetails.EditionID,
                OSArchitecture = deviceDetails.OSArchitecture,
                InstallID = deviceDetails.InstallID ?? CreateGuid.GenerateSipHashGuidForServiceTag(deviceDetails.ServiceTag),
                SystemImageSrc = deviceDetails.SystemImageSrc,
                ManufacturerCode = deviceDetails.ManufacturerCode,
                SerialNumber = deviceDetails.SerialNumber,
                FirstBootDate = deviceDetails.FirstBootDate.ToUnixTimeStamp(),
                lastBootUpTime = deviceDetails.lastBootUpTime.ToUnixTimeStamp(),
                osVersion = deviceDetails.osVersion,
                TimeZone = deviceDetails.TimeZone,
                osSPVersion = deviceDetails.osSPVersion,
                biosVersion = deviceDetails.biosVersion,
                diskSize = deviceDetails.diskSize
            };
        }

        /// <summary>
        /// To save / update primary and secondary contact details 
        /// </summary>
        /// <param name="primaryContact">contains primary contact values</param>
        /// <param name="secondaryContact">contains 2nd contact values</param>
        /// <returns></returns>
        public bool SaveContactDetails(CustomerContact primaryContact, CustomerContact secondaryContact)
        {
            try
            {
                // The transaction starts even when both contacts are null, because a null
                // secondary still means any stored secondary row is removed further down.
                UnitOfWork.BeginTransaction();
                if (primaryContact != null)
                {
                    // Rows are matched on a Type column holding the enum name, so one primary and
                    // one secondary row are expected; FirstOrDefault takes the first if more
                    // exist.
                    Persistence.IoTEntities.ContactDetails contactdb = this.UnitOfWork.ContactDetails.GetAll().Where(x => x.Type.Equals(EContactType.Primary.ToString())).FirstOrDefault();

                    if (contactdb != null)
                    {
                        // The primary update copies every field as given, so null or empty values
                        // clear stored data, unlike the merge used for device details.
                        contactdb.FirstName = primaryContact.FirstName;
                        contactdb.LastName = primaryContact.LastName;
                        contactdb.PrimaryEmail = primaryContact.Email;
                        contactdb.AlternateEmail = primaryContact.AltrenateEmail;
                        contactdb.PrimaryPhone = primaryContact.PrimaryNumber;
                        contactdb.AlternatePhone = primaryContact.AltrenatePhoneNumber;
                        contactdb.PreferedMethod = primaryContact.PreferedContactMethod;
                        contactdb.PreferedContactTime = primaryContact.PreferedContactTimeFrame;
                        // A primary contact without an address stores a null time zone; the
                        // address step below is skipped for it.
                        contactdb.TimeZone = primaryContact.ShippingAddress?.TimeZone;
                        // The modification time is the local DateTime.Now stored as a Unix
                        // timestamp, the same for every contact write below.
                        contactdb.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                    }
                    else
                    {
                        // The inserted row takes its Type from primaryContact.ContactType; the
                        // lookup above finds it again on a later save only if that value is
                        // Primary.
                        this.UnitOfWork.ContactDetails.Add(
                            new Persistence.IoTEntities.ContactDetails
                            {
                                Type = primaryContact.ContactType.ToString(),
                                FirstName = primaryContact.FirstName,
                                LastName = primaryContact.LastName,
                                PrimaryEmail = primaryContact.Email,
                                AlternateEmail = primaryContact.AltrenateEmail,
                                PrimaryPhone = primaryContact.PrimaryNumber,
                                AlternatePhone = primaryContact.AltrenatePhoneNumber,
                                PreferedMethod = primaryContact.PreferedContactMethod,
                                PreferedContactTime = primaryContact.PreferedContactTimeFrame,
                                TimeZone = primaryContact.ShippingAddress?.TimeZone,
                                ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp()
                            });
                    }
                }

                if (secondaryContact != null)
                {
                    Persistence.IoTEntities.ContactDetails contactdb = UnitOfWork.ContactDetails.GetAll().Where(x => x.Type.Equals(EContactType.Secondary.ToString())).FirstOrDefault();
                    if (contactdb != null)
                    {
                        if (!string.IsNullOrEmpty(secondaryContact.FirstName))
                        {
                            contactdb.FirstName = secondaryContact.FirstName;
                            contactdb.LastName = secondaryContact.LastName;
                            contactdb.PrimaryEmail = secondaryContact.Email;
                            contactdb.AlternateEmail = secondaryContact.AltrenateEmail;
                            contactdb.PrimaryPhone = secondaryContact.PrimaryNumber;
                            contactdb.AlternatePhone = secondaryContact.AltrenatePhoneNumber;
                            contactdb.PreferedMethod = secondaryContact.PreferedContactMethod;
                            contactdb.PreferedContactTime = secondaryContact.PreferedContactTimeFrame;
                            // Secondary rows store an empty time zone rather than null, since only
                            // the primary contact carries the shipping address time zone.
                            contactdb.TimeZone = "";
                            contactdb.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                        }
                        else
                        {
                            //Profile of secondary contact doesnt have first name and address. This is sending from the UI if user has not entered.
                            //On this situation delete 2nd contact
                            UnitOfWork.ContactDetails.Remove(contactdb);
                        }
                    }
                    else
                    {
                        // For an existing row an empty first name causes deletion, but with no row
                        // present the secondary profile is inserted as given, whatever its first
                        // name.
                        UnitOfWork.ContactDetails.Add(
                        new Persistence.IoTEntities.ContactDetails
                        {
                            Type = secondaryContact.ContactType.ToString(),
                            FirstName = secondaryContact.FirstName,
                            LastName = secondaryContact.LastName,
                            PrimaryEmail = secondaryContact.Email,
                            AlternateEmail = secondaryContact.AltrenateEmail,
                            PrimaryPhone = secondaryContact.PrimaryNumber,
                            AlternatePhone = secondaryContact.AltrenatePhoneNumber,
                            PreferedMethod = secondaryContact.PreferedContactMethod,
                            PreferedContactTime = secondaryContact.PreferedContactTimeFrame,
                            TimeZone = "",
                            ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp()
                        });
                    }
                }
                else
                {
                    // A null secondary contact also removes any stored secondary row, so callers
                    // must pass the current secondary on every save to keep it.
                    Persistence.IoTEntities.ContactDetails contactdb = UnitOfWork.ContactDetails.GetAll().Where(x => x.Type.Equals(EContactType.Secondary.ToString())).FirstOrDefault();
                    if (contactdb != null)
                    {
                        //Profile of secondary contact doesnt have first name and address. This is sending from the UI if user has not entered.
                        //On this situation delete 2nd contact
                        UnitOfWork.ContactDetails.Remove(contactdb);
                    }
                }

                // Contact inserts, updates and removals are committed together here, before the
                // address step runs.
                UnitOfWork.Complete();

                // The return value comes from the address step: without a primary contact or its
                // ShippingAddress the method returns false, even after the contact rows above have
                // been committed.
                if (primaryContact != null && primaryContact.ShippingAddress != null)
                {
                    // The company name travels with the address rather than the contact row;
                    // GetContactDetails reads it back from the shipping row.
                    return SaveAddressDetails(primaryContact.ShippingAddress, primaryContact.CompanyName);
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("An exception has been encountered while saving contact details: {0}", ex.Message));
                UnitOfWork.Rollback();
                return false;
            }
        }

        /// <summary>
        /// To get contact details
        /// </summary>
        /// <returns></returns>
        public List<CustomerContact> GetContactDetails()
        {
            // Both stay null unless their rows are found; the list built at the end depends on
            // which are set, including after an exception part way through.
            CustomerContact primaryContact = null;
            CustomerContact secondaryContact = null;
            try
            {
                // The three reads share one transaction, which is completed before any mapping
                // into domain objects runs.
                UnitOfWork.BeginTransaction();

                var getPrimaryContactDB = UnitOfWork.ContactDetails.GetAll().Where(x => x.Type.Equals(EContactType.Primary.ToString())).FirstOrDefault();
                // The address comes from the first shipping row without reference to any contact,
                // and it is attached only to the primary contact.
                var getShippingAddressDB = UnitOfWork.ShippingDetails.GetAll().FirstOrDefault();
                var getSecondaryContactDB = UnitOfWork.ContactDetails.GetAll().Where(x => x.Type.Equals(EContactType.Secondary.ToString())).FirstOrDefault();

                UnitOfWork.Complete();

                if (getPrimaryContactDB != null)
                {
                    primaryContact = new CustomerContact()
                    {
                        ContactType = DomainModel.EnumUtility<EContactType>.Parse(getPrimaryContactDB.Type),
                        FirstName = getPrimaryContactDB.FirstName,
                        LastName = getPrimaryContactDB.LastName,
                        Email = getPrimaryContactDB.PrimaryEmail,
                        AltrenateEmail = getPrimaryContactDB.AlternateEmail,
                        PrimaryNumber = getPrimaryContactDB.PrimaryPhone,
                        AltrenatePhoneNumber = getPrimaryContactDB.AlternatePhone,
                        PreferedContactMethod = getPrimaryContactDB.PreferedMethod,
                        PreferedContactTimeFrame = getPrimaryContactDB.PreferedContactTime
                    };

                    if (getShippingAddressDB != null)
                    {
                        primaryContact.ShippingAddress = new Address();
                        primaryContact.ShippingAddress.AddressLine1 = getShippingAddressDB.Address1;
                        primaryContact.ShippingAddress.AddressLine2 = getShippingAddressDB.Address2;
                        primaryContact.ShippingAddress.AddressLine3 = getShippingAddressDB.Address3;
                        primaryContact.ShippingAddress.City = getShippingAddressDB.City;
                        // CompanyName is set on the contact, not the address, matching how
                        // SaveContactDetails passes it to SaveAddressDetails separately.
                        primaryContact.CompanyName = getShippingAddressDB.CompanyName;
                        primaryContact.ShippingAddress.Country = getShippingAddressDB.CountryCode;
                        primaryContact.ShippingAddress.StateCode = getShippingAddressDB.StateCode;
                        primaryContact.ShippingAddress.StateDecsription = getShippingAddressDB.StateDescription;
                        primaryContact.ShippingAddress.ZipOrPostalCode = getShippingAddressDB.Zip;
                        primaryContact.ShippingAddress.Cnpj = getShippingAddressDB.Cnpj;
                        primaryContact.ShippingAddress.Ie = getShippingAddressDB.Ie;
                        // The address time zone is read from the primary contact row, because
                        // SaveContactDetails stores ShippingAddress.TimeZone there and not in the
                        // shipping row.
                        primaryContact.ShippingAddress.TimeZone = getPrimaryContactDB.TimeZone;
                    }
                }

                if (getSecondaryContactDB != null)
                {
                    // Secondary contacts are returned without any ShippingAddress.
                    secondaryContact = new CustomerContact()
                    {
                        ContactType = DomainModel.EnumUtility<EContactType>.Parse(getSecondaryContactDB.Type),
                        FirstName = getSecondaryContactDB.FirstName,
                        LastName = getSecondaryContactDB.LastName,
                        Email = getSecondaryContactDB.PrimaryEmail,
                        AltrenateEmail = getSecondaryContactDB.AlternateEmail,
                        PrimaryNumber = getSecondaryContactDB.PrimaryPhone,
                        AltrenatePhoneNumber = getSecondaryContactDB.AlternatePhone,
                        PreferedContactMethod = getSecondaryContactDB.PreferedMethod,
                        PreferedContactTimeFrame = getSecondaryContactDB.PreferedContactTime
                    };
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("An exception has been encountered while getting contact details: {0}", ex.Message));
                UnitOfWork.Rollback();
            }

            // The result holds primary then secondary, only the primary, or null. A secondary
            // found without a primary is dropped: with only a Secondary row stored, the method
            // returns null.
            if (primaryContact != null && secondaryContact != null)
            {
                return new List<CustomerContact> { primaryContact, secondaryContact };
            }
            else if (primaryContact != null)
            {
                return new List<CustomerContact> { primaryContact };
            }
            return null;
        }

        /// <summary>
        /// To get tokens - profile id
        /// </summary>
        /// <returns></returns>        
        public MyAccountToken GetTokens()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // With no row or an empty stored refresh token this empty instance is returned,
                // not null; null comes back only after an exception.
                var myAccountToken = new MyAccountToken();
                var myaccountTokenQuery = UnitOfWork.MyAccount.GetAll().FirstOrDefault();
                UnitOfWork.Complete();

                // The check is made on the stored, encrypted refresh token, before any decryption.
                if ((myaccountTokenQuery != null) && (!string.IsNullOrEmpty(myaccountTokenQuery.RefreshToken)))
                {
                    // The three text values are stored encrypted and pass through DecryptSaString;
                    // the modified time is stored as a Unix timestamp and converted back.
                    myAccountToken = new MyAccountToken()
                    {
                        RefereshToken = DecryptSaString(myaccountTokenQuery.RefreshToken),
                        AccessToken = DecryptSaString(myaccountTokenQuery.AccessToken),
                        ModifiedTime =
                            myaccountTokenQuery.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        ProfileId = DecryptSaString(myaccountTokenQuery.ProfileId),
                        IsTdAccount = myaccountTokenQuery.IsTDAccount
                    };

                    // Cleanup runs only when all three stored values are non-empty yet each
                    // decrypted value is null. Example: refresh, access and profile id all stored
                    // and all null after decryption, so the tokens are deleted; if only one fails,
                    // the tokens stay and are returned with that field null.
                    if (!string.IsNullOrEmpty(myaccountTokenQuery.RefreshToken)
                        && myAccountToken.RefereshToken == null
                        && !string.IsNullOrEmpty(myaccountTokenQuery.AccessToken)
                        && myAccountToken.AccessToken == null
                        && !string.IsNullOrEmpty(myaccountTokenQuery.ProfileId)
                        && myAccountToken.ProfileId == null)
                    {
                        // DeleteTokens and SaveAppSettingValue run after this method's Complete,
                        // outside its transaction; the object returned below still carries the
                        // null decrypted values.
                        DeleteTokens();
                        // The EAppSetting.Saced value is reset to an empty string together with
                        // the token deletion.
                        SaveAppSettingValue(EAppSetting.Saced, string.Empty, false);
                    }
                }

                return myAccountToken;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("An exception has been encountered while getting tokens: {0}", ex.Message));
                UnitOfWork.Rollback();
            }
            return null;
        }

        /// <summary>
        /// Get Profile id
        /// </summary>
        /// <returns></returns>
        public string GetProfileId()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // An empty string is the result when no MyAccount row exists; an exception also
                // yields empty, so callers cannot tell the two cases apart.
                string profileId = string.Empty;
                var myaccountTokenQuery = UnitOfWork.MyAccount.GetAll().FirstOrDefault();
                UnitOfWork.Complete();

                if (myaccountTokenQuery != null)
                {
                    // An empty stored profile id is only logged; it is still passed to
                    // DecryptSaString and that result is returned.
                    if (string.IsNullOrEmpty(myaccountTokenQuery.ProfileId))
                    {
                        Logger.Info("Profide Id is null/empty");
                    }
                    profileId = DecryptSaString(myaccountTokenQuery.ProfileId);
                }
                else
                {
                    Logger.Info("MyAccount details are null, hence unable to get ProfileId");
                }
                return profileId;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("An exception has been encountered while getting profile id: {0}", ex.Message));
                UnitOfWork.Rollback();
            }
            return string.Empty;
        }

        /// <summary>
        /// Save the profile id
        /// </summary>
        /// <returns></returns>        
        public bool SaveProfileId(string profileId)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                var myaccountTokenQuery = UnitOfWork.MyAccount.GetAll().FirstOrDefault();
                // With no MyAccount row nothing is written, yet the method still returns true;
                // only an exception produces false.
                if (myaccountTokenQuery != null)
                {
                    // The profile id is written encrypted, matching the DecryptSaString calls in
                    // GetTokens and GetProfileId.
                    myaccountTokenQuery.ProfileId = EncryptSaString(profileId);
                }
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("An exception has been encountered while saving profile id: {0}", ex.Message));
                UnitOfWork.Rollback();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the basic details of the machine.
        /// </summary>
        /// <returns>DeviceDetails.</returns>
        public DeviceDetails GetDeviceDetails()
        {
            //Instance to be returned
            DeviceDetails deviceDetails = new DeviceDetails();
            // deviceDetails is created before the try, so callers receive an empty instance, never
            // null, when no row exists or reading fails.
            try
            {
                //Get the installed version of SA Client
                string installedVersion = GetInstalledVersion();

                //We will be saving Hardware ID / identification information in preferences
                string identificationInformation = GetPreferenceValue(EPreference.HardwareID);

                // The installed version and hardware identification are read before this
                // transaction from their own sources, not from the device table.
                UnitOfWork.BeginTransaction();

                // The ?. guards a null from GetAll; deviceDetailsDB then stays null and the empty
                // instance is returned.
                var deviceDetailsDB = UnitOfWork.DeviceDetails.GetAll()?.FirstOrDefault();

                UnitOfWork.Complete();

                if (deviceDetailsDB != null)
                {
                    deviceDetails.ExpressServiceCode = deviceDetailsDB.ExpressServiceCode;
                    deviceDetails.OperatingSystem = deviceDetailsDB.OperatingSystem;
                    deviceDetails.Model = deviceDetailsDB.Model;
                    // Trimmed on read as in SaveDeviceDetails, so padding in the stored tag never
                    // reaches callers.
                    deviceDetails.ServiceTag = deviceDetailsDB.ServiceTag?.Trim();
                    deviceDetails.Type = deviceDetailsDB.Type;
                    deviceDetails.Name = deviceDetailsDB.DeviceName;
                    deviceDetails.IPAddress = deviceDetailsDB.IPAddress;
                    deviceDetails.ClientType = deviceDetailsDB.ClientType;
                    deviceDetails.SystemType = deviceDetailsDB.SystemType;
                    deviceDetails.Processor = deviceDetailsDB.Processor;
                    deviceDetails.SystemRam = deviceDetailsDB.SystemRam;
                    deviceDetails.SystemId = deviceDetailsDB.SystemId;
                    deviceDetails.Platform = deviceDetailsDB.Platform;
                    // Unix timestamps written by SaveDeviceDetails are converted back to DateTime
                    // here and for the two boot dates below.
                    deviceDetails.ManufacturingDate = deviceDetailsDB.ManufacturingDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp();
                    deviceDetails.Country = deviceDetailsDB.Country;
                    deviceDetails.Company = deviceDetailsDB.Company;
                    // Version reports the value from GetInstalledVersion, not the Version column
                    // that SaveDeviceDetails writes.
                    deviceDetails.Version = installedVersion;
                    deviceDetails.ServicePack = deviceDetailsDB.ServicePack;
                    // IdentificationInformation has no column in the device table; it is filled
                    // from the HardwareID preference read above.
                    deviceDetails.IdentificationInformation = identificationInformation;
                    deviceDetails.InstallID = deviceDetailsDB.InstallID;
                    deviceDetails.SystemImageSrc = deviceDetailsDB.SystemImageSrc;
                    deviceDetails.EditionID = deviceDetailsDB.EditionID;
                    deviceDetails.OSArchitecture = deviceDetailsDB.OSArchitecture;
                    deviceDetails.ManufacturerCode = deviceDetailsDB.ManufacturerCode;
                    deviceDetails.SerialNumber = deviceDetailsDB.SerialNumber;
                    deviceDetails.FirstBootDate = deviceDetailsDB.FirstBootDate.ConvertToSystemDateTimeFromUnixTimeStamp();
                    deviceDetails.lastBootUpTime = deviceDetailsDB.lastBootUpTime.ConvertToSystemDateTimeFromUnixTimeStamp();
                    deviceDetails.osVersion = deviceDetailsDB.osVersion;
                    deviceDetails.TimeZone = deviceDetailsDB.TimeZone;
                    deviceDetails.osSPVersion = deviceDetailsDB.osSPVersion;
                    deviceDetails.biosVersion = deviceDetailsDB.biosVersion;
                    deviceDetails.diskSize = deviceDetailsDB.diskSize;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the Device Details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return deviceDetails;
        }

        /// <summary>
        /// Check if case is already available or not
        /// </summary>
        /// <returns></returns>
        public bool IsCaseExist()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Alert status is stored as text and parsed into EAlertStatus; rows with a null or
                // empty status are filtered out before parsing.
                var query = UnitOfWork.AlertDetails.GetAll().Where(
                    x =>
                        !string.IsNullOrEmpty(x.AlertStatus) &&
                        DomainModel.EnumUtility<EAlertStatus>.Parse(x.AlertStatus) == EAlertStatus.Active);

                // A skipped alert counts only when ShowSkip is true; skipped alerts with ShowSkip
                // false are ignored.
                var skipQuery = UnitOfWork.AlertDetails.GetAll().Where(
                    x =>
                        !string.IsNullOrEmpty(x.AlertStatus)
                        && DomainModel.EnumUtility<EAlertStatus>.Parse(x.AlertStatus) == EAlertStatus.Skip
                        && x.ShowSkip == true);

                UnitOfWork.Complete();

                // An active alert takes precedence: if any exists the method returns false even
                // when flagged skip alerts are present too.
                if (query != null && query.Any())
                {
                    return false;
                }

                // True results only from no active alert plus at least one skip alert with
                // ShowSkip set. Example: one Skip alert with ShowSkip true and no Active gives
                // true; adding one Active alert gives false.
                if (skipQuery != null && skipQuery.Any())
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the Device Details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            // Reached when neither query matched or after an exception, so a failure is reported
            // the same as no case.
            return false;
        }
    }
}
