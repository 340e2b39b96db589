/*
 * Works out the language and culture used for localization and caches the result in the
 * LanguageDetails property. Both Get methods return the cached value when it is set. Otherwise
 * they accept a language only if SupportedLanguages lists it, falling back to "en", and let
 * GetCulture choose a culture from the current UI culture and DefaultCultureLookup. Errors are
 * logged and turned into a null result.
 */
#region Namespace
using Torritix.Services.SupportAssist.DiagnosticDataProvider;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Globalization;
using System.Linq;
using Unity;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
#endregion

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Provides localization support
    /// </summary>
    public class LanguageProvider : ILanguageProvider
    {
        #region Private Member Variable
        /// <summary>
        /// Instance variable for handling the Logger Functionality
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(LanguageProvider));

        #endregion

        #region Property

        /// <summary>
        /// Set by the Unity container through property injection after construction.
        /// </summary>
        [Dependency]
        public IDiagnosticExecution DiagnosticExecution { get; set; }

        /// <summary>
        /// Shared cache for both Get methods. Because it is publicly settable, a value set from
        /// outside is returned as is, and resetting it to null makes the next call compute it
        /// again.
        /// </summary>
        public LanguageDetails LanguageDetails { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Retrieves pc dr language details
        /// </summary>
        /// <returns>A LanguageDetails object</returns>
        public LanguageDetails GetPcDrLanguageDetails()
        {
            try
            {
                var culture = string.Empty;
                var language = string.Empty;

                // Once cached, the same object comes back on every later call, even if the UI
                // culture has changed since.
                if (LanguageDetails != null)
                {
                    return LanguageDetails;
                }

                // For a value such as "fr-CA", "CA" becomes the culture, and "fr" is kept only if
                // SupportedLanguages lists it; otherwise "en" is used.
                if (!string.IsNullOrEmpty(language) && language.Contains("-"))
                {
                    culture = language.Split('-').Length > 1 ? language.Split('-')[1] : culture;
                    language = ApplicationConstant.SupportedLanguages.Contains(language.Split('-')[0]) ? language.Split('-')[0] : "en";
                }
                else
                {
                    // Without a hyphen the whole value must be in SupportedLanguages or "en" is
                    // used, and the culture is left for GetCulture to pick.
                    language = ApplicationConstant.SupportedLanguages.Contains(language) ? language : "en";
                }

                // GetCulture throws when DefaultCultureLookup has no entry for the language; the
                // catch then logs the error and null is returned.
                LanguageDetails = new LanguageDetails { Language = language, Culture = string.IsNullOrEmpty(culture) ? GetCulture(language) : culture };

                return LanguageDetails;

            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Error encountered while determining the language details:{0}", exception));
            }

            // Reached only after an exception, so callers must be ready for null.
            return null;
        }

        /// <summary>
        /// Retrieves the language details
        /// </summary>
        /// <returns>A LanguageDetails object</returns>
        public LanguageDetails GetLanguageDetails()
        {
            try
            {
                var culture = string.Empty;
                var language = string.Empty;

                // Uses the same cache as GetPcDrLanguageDetails, so whichever method runs first
                // fixes the result for both.
                if (string.IsNullOrEmpty(language) && LanguageDetails != null)
                {
                    return LanguageDetails;
                }

                if (!string.IsNullOrEmpty(language) && language.Contains("-"))
                {
                    culture = language.Split('-').Length > 1 ? language.Split('-')[1] : culture;
                    language = ApplicationConstant.SupportedLanguages.Contains(language.Split('-')[0]) ? language.Split('-')[0] : "en";
                }
                else
                {
                    language = ApplicationConstant.SupportedLanguages.Contains(language) ? language : "en";
                }

                LanguageDetails = new LanguageDetails { Language = language, Culture = string.IsNullOrEmpty(culture) ? GetCulture(language) : culture };

                return LanguageDetails;

            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Error encountered while determining the language details:{0}", exception));
            }

            return null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the culture based on the language.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <returns>Culture as string.</returns>
        public string GetCulture(string language)
        {
            // Takes the region part of the UI culture; "en-US" gives "US", and a culture name
            // without a hyphen gives an empty string.
            var uiCultureParts = Convert.ToString(CultureInfo.CurrentUICulture).Split('-');
            var uiCulture = uiCultureParts.Length > 1 ? uiCultureParts[1] : string.Empty;
            var description = ApplicationConstant.DefaultCultureLookup.Where(x => x.Language.Equals(language));
            var cultures = description as LanguageDetails[] ?? description.ToArray();
            // Language matching uses string.Equals, which is ordinal and case-sensitive. If the UI
            // region is one of the cultures listed for the language, it wins; otherwise the first
            // listed culture is returned. Example: language "en" under UI culture "en-GB" gives
            // "GB" only when the lookup holds an "en" entry with culture "GB".
            if (!cultures.Any(languageDetail => languageDetail.Culture == uiCulture))
                return cultures[0].Culture;

            return uiCulture;
        }

        #endregion
    }
}
