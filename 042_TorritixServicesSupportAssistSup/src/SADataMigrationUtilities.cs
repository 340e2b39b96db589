/*
 * Turns pre-check and compatibility results into the header message of a UI response, and turns
 * image files into data URIs. Each response method picks a single entry from an error list by
 * priority and display status, then writes that entry's error type and category into the same
 * response object it returns. The Check helpers read one success flag from a result section. The
 * image path runs from ImageToBase64String to GetImageInBytes to ImageToByteArray. The static
 * logger is the only shared state.
 */
namespace Torritix.Services.SupportAssist.SupportAssistUtilities
{
    using System.Drawing;
    using DomainModel;
    using Logger;
    using System;
    using System.IO;
    using System.Linq;
    using SAEnums = UtilityFiles;

    public static class SADataMigrationUtilities
    {
        /// <summary>
        /// Used only by GetImageInBytes, to record image load or encode failures.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SADataMigrationUtilities));

        /// <summary>
        /// Changes and returns the response it was given, and PreCheckErrorList must be set because
        /// OrderBy throws on null. Example: for entries (Battery, 2, NonProcessed),
        /// (OperatingSystem, 1, Actual) and (NetworkConnection, 3, NonProcessed), the Actual entry
        /// is filtered out, so Battery is picked.
        /// </summary>
        public static BaseModel SendResponseToUI(BaseModel response,PreCheckDetails _preCheckDetails)
        {
            // Picks the lowest PriorityNo among problems still NonProcessed (as the handlers file them); ties keep list order
            // because OrderBy is stable.
            var preCheckerror = _preCheckDetails.PreCheckErrorList.OrderBy(i => i.PriorityNo).Where(k => k.DisplayStatus == ECDMDisplayStatus.NonProcessed).FirstOrDefault();
            if (preCheckerror != null)
            {
                // Status is false whenever a pending problem is found, even when its category has
                // no case below, in which case only ErrorType is written.
                response.MessageHeader.Status = false;
                response.MessageHeader.Message.Add(ECDMReqMsg.ErrorType.ToString(), preCheckerror.ErrorType.ToString());
                // ErrorCategory is already an ECDMErrorCategory, so the ToString and Parse round
                // trip gives back the same value.
                switch (Enum.Parse(typeof(ECDMErrorCategory), preCheckerror.ErrorCategory.ToString(), true))
                {
                    case ECDMErrorCategory.OperatingSystem:
                        response.MessageHeader.Message[SAEnums.EErrorDetails.Category.ToString()] = ECDMErrorCategory.OperatingSystem.ToString();
                        break;

                    case ECDMErrorCategory.Battery:
                        response.MessageHeader.Message[SAEnums.EErrorDetails.Category.ToString()] = ECDMErrorCategory.Battery.ToString();
                        break;

                    case ECDMErrorCategory.NetworkConnection:
                        response.MessageHeader.Message[SAEnums.EErrorDetails.Category.ToString()] = ECDMErrorCategory.NetworkConnection.ToString();
                        break;

                    case ECDMErrorCategory.PublicNetwork:
                        response.MessageHeader.Message[SAEnums.EErrorDetails.Category.ToString()] = ECDMErrorCategory.PublicNetwork.ToString();
                        break;

                    case ECDMErrorCategory.Locale:
                        response.MessageHeader.Message[SAEnums.EErrorDetails.Category.ToString()] = ECDMErrorCategory.Locale.ToString();
                        break;

                    case ECDMErrorCategory.ApplicationDetails:
                        response.MessageHeader.Message[SAEnums.EErrorDetails.Category.ToString()] = ECDMErrorCategory.ApplicationDetails.ToString();
                        // Only this category adds a Details entry: the whole ApplicationsList
                        // object is stored under it.
                        response.MessageHeader.Message[SAEnums.EErrorDetails.Details.ToString()] = _preCheckDetails.ApplicationsList;
                        break;

                    case ECDMErrorCategory.Firewall:
                        response.MessageHeader.Message[SAEnums.EErrorDetails.Category.ToString()] = ECDMErrorCategory.Firewall.ToString();
                        break;
                }

            }
            else
            {
                // With no pending problem, the status comes straight from IsPreCheckSuccess, which
                // is true unless it has been set otherwise.
                response.MessageHeader.Status = _preCheckDetails.IsPreCheckSuccess;
            }

            return response;
        }

        /// <summary>
        /// Unlike the pre-check path, this never touches Status. Only LocaleMismatch (sent as a
        /// Warning) and UserProfileMismatch (sent as an Error) write anything; any other category
        /// returns the response unchanged.
        /// </summary>
        public static BaseModel SendCompatibilityResponseToUI(BaseModel response, CompatibilityStatusDetails _compatibilityStatusDetails)
        {
            // Same selection rule as pre-checks: lowest PriorityNo among entries still Actual (not yet shown).
            var CompatibilityError = _compatibilityStatusDetails.CompatibilityErrorList.OrderBy(i => i.PriorityNo).Where(k => k.DisplayStatus == ECDMDisplayStatus.Actual).FirstOrDefault();
            if (CompatibilityError != null)
            {

                // Enum.Parse with ignoreCase accepts "localemismatch" as LocaleMismatch, but it
                // throws for a string that names no ECDMErrorCategory member and for null.
                switch (Enum.Parse(typeof(ECDMErrorCategory), CompatibilityError.ErrorCategory, true))
                {
                    case ECDMErrorCategory.LocaleMismatch:
                        response.MessageHeader.Message[ECDMReqMsg.ErrorType.ToString()] = Torritix.Services.SupportAssist.UtilityFiles.EErrorType.Warning
                            .ToString();
                        response.MessageHeader.Message[SAEnums.EErrorDetails.Category.ToString()] = ECDMErrorCategory.LocaleMismatch.ToString();
                        break;
                    case ECDMErrorCategory.UserProfileMismatch:
                        response.MessageHeader.Message[ECDMReqMsg.ErrorType.ToString()] = Torritix.Services.SupportAssist.UtilityFiles.EErrorType.Error
                            .ToString();
                        response.MessageHeader.Message[SAEnums.EErrorDetails.Category.ToString()] = ECDMErrorCategory.UserProfileMismatch.ToString();
                        // Both display names are sent so the screen can show the old and the new
                        // profile side by side.
                        response.MessageHeader.Message[ECDMReqMsg.OldPCProfile.ToString()] = CompatibilityError.OldPCUserDisplayName;
                        response.MessageHeader.Message[ECDMReqMsg.NewPCProfile.ToString()] = CompatibilityError.NewPCUserDisplayName;
                        break;

                }
            }
            return response;
        }

        /// <summary>
        /// Each Check helper returns the section's Success flag, and a null section gives false, so
        /// a missing section reads the same as a failed one.
        /// </summary>
        public static bool CheckForNetworkError(PreCheckResultCDM preCheckResultCDM)
        {
            if (preCheckResultCDM.Network == null)
                return false;

            return preCheckResultCDM.Network.Success;
        }

        public static bool CheckForBatteryError(PreCheckResultCDM preCheckResultCDM)
        {
            if (preCheckResultCDM.Battery == null)
                return false;

            return preCheckResultCDM.Battery.Success;
        }

        public static bool CheckForCriticalAppsOpen(PreCheckResultCDM preCheckResultCDM)
        {
            if (preCheckResultCDM.Applications == null)
                return false;

            return preCheckResultCDM.Applications.Success;
        }

        public static bool CheckForOSError(PreCheckResultCDM preCheckResultCDM)
        {
            if (preCheckResultCDM.OS == null)
                return false;

            return preCheckResultCDM.OS.Success;
        }

        public static bool CheckForLocaleError(PreCheckResultCDM preCheckResultCDM)
        {
            if (preCheckResultCDM.Locale == null)
                return false;

            return preCheckResultCDM.Locale.Success;
        }

        /// <summary>
        /// Same rule as the pre-check helpers, but it reads the status property of the
        /// compatibility section.
        /// </summary>
        public static bool CheckProfileCompatibility(CompatibilityMigrationResponseCDM compatibilityMigrationResponseCDM)
        {
            if (compatibilityMigrationResponseCDM.ProfileCompatibility == null)
                return false;

            return compatibilityMigrationResponseCDM.ProfileCompatibility.ProfileCompatibilityStatus;
        }

        public static bool CheckLocaleCompatibility(CompatibilityMigrationResponseCDM compatibilityMigrationResponseCDM)
        {
            if (compatibilityMigrationResponseCDM.LocaleCompatibility == null)
                return false;

            return compatibilityMigrationResponseCDM.LocaleCompatibility.LocaleCompatibilityStatus;
        }

        public static bool CheckForFireWallOpen(PreCheckResultCDM preCheckResultCDM)
        {
            if (preCheckResultCDM.Firewall == null)
                return false;

            return preCheckResultCDM.Firewall.Success;
        }

        /// <summary>
        /// Builds "data:image/&lt;extension&gt;;base64,&lt;bytes&gt;". Any failure while loading or
        /// encoding is logged and gives an empty string, so callers test for empty instead of
        /// catching exceptions.
        /// </summary>
        public static string GetImageInBytes(string imagePath, string imageExtension)
        {
            string binaryData = string.Empty;
            try
            {
                byte[] imageArray;
                binaryData = string.Empty;
                // Disposing the image releases the file that Image.FromFile keeps open.
                using (Image image = Image.FromFile(imagePath))
                {
                    imageArray = ImageToByteArray(image);
                    binaryData = "data:image/" + imageExtension + ";base64," + Convert.ToBase64String(imageArray);
                }
            }
            catch (Exception exception)
            {
                Logger.Error((string.Format("Error in Image Bytes -- {0} ", exception.Message)));
                // Resets the result so that a failure partway through never returns a partial URI.
                binaryData = string.Empty;
            }
            return binaryData;
        }
        private static byte[] ImageToByteArray(Image imageIn)
        {
            using (var ms = new MemoryStream())
            {
                // Saving in RawFormat keeps the format the file was loaded in, so the bytes match
                // the MIME subtype taken from the extension whenever that extension is accurate.
                imageIn.Save(ms, imageIn.RawFormat);
                return ms.ToArray();
            }
        }

        public static string ImageToBase64String(string path)
        {
            // Example: "C:\img\logo.png" gives ".png", then "png", then
            // "data:image/png;base64,...". A path with no extension gives
            // "data:image/;base64,...".
            string imageExtension = Path.GetExtension(path).Replace(".", "");
            return GetImageInBytes(path, imageExtension);
        }
    }
}
