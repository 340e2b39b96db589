/*
 * Tests the static helpers of SADataMigrationUtilities. SendResponseToUI takes the pending
 * pre-check error with the lowest PriorityNo and writes its ErrorType and Category, plus the
 * application list for the application category. With no error pending, it writes only the overall
 * Status. SendCompatibilityResponseToUI does the same for Actual compatibility problems: a locale
 * mismatch is reported as a Warning, and a profile mismatch as an Error with both profile names.
 * The Check predicates return a section's Success and return false when that section is missing.
 * ImageToBase64String turns an image file into a data URI, or into an empty string when the file
 * cannot be read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace SupportAssistUtilities.Tests
{
    public class DataMigrationTests
    {
        /// <summary>
        /// Each call gets a fresh response with an empty message dictionary, so only what the
        /// helper writes is in it.
        /// </summary>
        private static BaseModel NewResponse() =>
            new BaseModel { MetaData = new MetaData(), MessageHeader = new MessageHeader { Message = new Dictionary<string, object>() } };

        // Filed the way the pre-check handler files them: categories of its own, NonProcessed.
        private static PreCheckErrorList PreCheckError(ECDMErrorCategory category, int priority, ECDMDisplayStatus status = ECDMDisplayStatus.NonProcessed) =>
            new PreCheckErrorList { ErrorCategory = category, DisplayStatus = status, PriorityNo = priority, ErrorType = EErrorType.Error };

        [Fact]
        public void SendResponseToUI_WritesTheMostUrgentPendingPreCheckError()
        {
            // Priority 1 is already PROCESSED, so the pending errors have priorities 3 and 2, and
            // priority 2 (ApplicationDetails) is expected to win.
            var details = new PreCheckDetails
            {
                IsPreCheckSuccess = false,
                ApplicationsList = new List<string> { "Outlook" },
                PreCheckErrorList = new List<PreCheckErrorList>
                {
                    PreCheckError(ECDMErrorCategory.OperatingSystem, 1, ECDMDisplayStatus.PROCESSED),
                    PreCheckError(ECDMErrorCategory.NetworkConnection, 3),
                    PreCheckError(ECDMErrorCategory.ApplicationDetails, 2),
                }
            };

            var message = SADataMigrationUtilities.SendResponseToUI(NewResponse(), details).MessageHeader;

            // Status is expected to be false here, where the pre-check failed and an error is
            // pending.
            Assert.False(message.Status);
            Assert.Equal("Error", message.Message["ErrorType"]);
            Assert.Equal("ApplicationDetails", message.Message["Category"]);
            // Assert.Same checks that Details is the same list instance as ApplicationsList, not a
            // copy.
            Assert.Same(details.ApplicationsList, message.Message["Details"]);
        }

        [Theory]
        [InlineData(ECDMErrorCategory.OperatingSystem)]
        [InlineData(ECDMErrorCategory.NetworkConnection)]
        [InlineData(ECDMErrorCategory.PublicNetwork)]
        public void SendResponseToUI_NamesEachCategoryTheHandlerFiles(ECDMErrorCategory category)
        {
            // A single pending error of the given category, with IsPreCheckSuccess left at its
            // default.
            var details = new PreCheckDetails { PreCheckErrorList = new List<PreCheckErrorList> { PreCheckError(category, 1) } };

            var message = SADataMigrationUtilities.SendResponseToUI(NewResponse(), details).MessageHeader;

            Assert.Equal(category.ToString(), message.Message["Category"]);
            // For these three categories, no Details entry is written.
            Assert.False(message.Message.ContainsKey("Details"));
        }

        [Fact]
        public void SendResponseToUI_WithEveryErrorShown_ReportsTheOverallResult()
        {
            // The only error has already been shown, so nothing is left to report except the
            // overall result.
            var details = new PreCheckDetails
            {
                IsPreCheckSuccess = true,
                PreCheckErrorList = new List<PreCheckErrorList> { PreCheckError(ECDMErrorCategory.Firewall, 1, ECDMDisplayStatus.PROCESSED) }
            };

            var message = SADataMigrationUtilities.SendResponseToUI(NewResponse(), details).MessageHeader;

            Assert.True(message.Status);
            // Besides Status, nothing is written: no ErrorType, Category or Details.
            Assert.Empty(message.Message);
        }

        [Fact]
        public void SendCompatibilityResponseToUI_WritesTheMostUrgentProblemNotYetShown()
        {
            // Filed the way the compatibility handler files them: names as text, status Actual.
            var locale = new CompatibilityErrorList { ErrorCategory = "LocaleMismatch", PriorityNo = 1, DisplayStatus = ECDMDisplayStatus.Actual };
            var profile = new CompatibilityErrorList
            {
                ErrorCategory = "UserProfileMismatch", PriorityNo = 2, DisplayStatus = ECDMDisplayStatus.Actual,
                OldPCUserDisplayName = "Ada", NewPCUserDisplayName = "Ada L."
            };
            // The profile problem comes first in the list, yet the locale problem is expected
            // first, so PriorityNo decides and list order does not.
            var details = new CompatibilityStatusDetails { CompatibilityErrorList = new List<CompatibilityErrorList> { profile, locale } };

            var first = SADataMigrationUtilities.SendCompatibilityResponseToUI(NewResponse(), details).MessageHeader.Message;
            Assert.Equal("Warning", first["ErrorType"]);
            Assert.Equal("LocaleMismatch", first["Category"]);

            // Marking the locale problem PROCESSED makes the profile mismatch, priority 2, the
            // next one reported.
            locale.DisplayStatus = ECDMDisplayStatus.PROCESSED;
            var second = SADataMigrationUtilities.SendCompatibilityResponseToUI(NewResponse(), details).MessageHeader.Message;
            Assert.Equal("Error", second["ErrorType"]);
            Assert.Equal("UserProfileMismatch", second["Category"]);
            Assert.Equal("Ada", second["OldPCProfile"]);
            Assert.Equal("Ada L.", second["NewPCProfile"]);
        }

        [Fact]
        public void Predicates_GiveTheSectionsSuccess_AndFalseForAMissingSection()
        {
            // Every section succeeds except Firewall, which lets the firewall predicate be checked
            // for false.
            var passed = new PreCheckResultCDM
            {
                Network = new NetworkPreCheckCDM { Success = true },
                Battery = new PreCheckStatusCDM { Success = true },
                Applications = new ApplicationsPreCheckCDM { Success = true },
                OS = new PreCheckStatusCDM { Success = true },
                Locale = new PreCheckStatusCDM { Success = true },
                Firewall = new PreCheckStatusCDM { Success = false },
            };
            // Every section is null, so each predicate must return false and not throw.
            var missing = new PreCheckResultCDM();

            Func<PreCheckResultCDM, bool>[] checks =
            {
                SADataMigrationUtilities.CheckForNetworkError, SADataMigrationUtilities.CheckForBatteryError,
                SADataMigrationUtilities.CheckForCriticalAppsOpen, SADataMigrationUtilities.CheckForOSError,
                SADataMigrationUtilities.CheckForLocaleError,
            };
            foreach (var check in checks)
            {
                Assert.True(check(passed));
                Assert.False(check(missing));
            }
            // The firewall predicate returns the Firewall section's Success, which is false here.
            Assert.False(SADataMigrationUtilities.CheckForFireWallOpen(passed));

            var compatibility = new CompatibilityMigrationResponseCDM
            {
                ProfileCompatibility = new ProfileCompatibility { ProfileCompatibilityStatus = true },
                LocaleCompatibility = new LocaleCompatibility { LocaleCompatibilityStatus = false },
            };
            Assert.True(SADataMigrationUtilities.CheckProfileCompatibility(compatibility));
            Assert.False(SADataMigrationUtilities.CheckLocaleCompatibility(compatibility));
            // A response without a ProfileCompatibility section gives false.
            Assert.False(SADataMigrationUtilities.CheckProfileCompatibility(new CompatibilityMigrationResponseCDM()));
        }

        [Fact]
        public void ImageToBase64String_GivesADataUriOfTheFile_OrEmptyWhenItCannotBeRead()
        {
            string directory = Path.Combine(Path.GetTempPath(), "img-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                string path = Path.Combine(directory, "profile.png");
                // A small 3x2 PNG with one red pixel is enough to check that the image survives
                // the round trip.
                using (var bitmap = new Bitmap(3, 2))
                {
                    bitmap.SetPixel(1, 1, Color.Red);
                    bitmap.Save(path, ImageFormat.Png);
                }

                string uri = SADataMigrationUtilities.ImageToBase64String(path);

                const string prefix = "data:image/png;base64,";
                Assert.StartsWith(prefix, uri);
                // Decoding everything after the prefix and reloading it as an image proves the
                // whole file was encoded.
                using (var image = Image.FromStream(new MemoryStream(Convert.FromBase64String(uri.Substring(prefix.Length)))))
                {
                    Assert.Equal(new Size(3, 2), image.Size);
                }
                // A missing file gives an empty string, not an exception.
                Assert.Equal(string.Empty, SADataMigrationUtilities.ImageToBase64String(Path.Combine(directory, "missing.png")));
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }
    }
}
