namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;

    /// <summary>
    /// Provide device test details
    /// </summary>
    public class DeviceTestDetails
    {
        /// <summary>
        /// Gets or sets the device category
        /// </summary>
        public string Component
        {
            // Component holds the device category.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the tests result status for each category.
        /// </summary>
        public string Result
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Tests result status for each category.
        /// </summary>
        public string ResultKey
        {
            // ResultKey pairs with Result as a key alongside the display text.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Tests Error details for each category
        /// </summary>
        public List<TestErrorDetails> SummarizedTestErrorDetails
        {
            // May be null when a component had no failures.
            get;
            set;
        }
    }

    /// <summary>
    /// Provide test error details
    /// </summary>
    public class TestErrorDetails
    {
        /// <summary>
        /// Gets or sets the tests that failed
        /// </summary>
        public string Test
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the failure error code.
        /// </summary>
        public string ErrorCode
        {
            // Error code kept as text.
            get;
            set;
        }
    }
}
