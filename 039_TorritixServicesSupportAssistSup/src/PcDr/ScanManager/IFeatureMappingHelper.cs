using Torritix.Services.SupportAssist.DomainModel;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.ScanManager
{
    /// <summary>
    /// This interface defines the contract for Feature Mapping helper
    /// </summary>
    public interface IFeatureMappingHelper
    {
        /// <summary>
        /// Gets the feature list string.
        /// </summary>
        /// <param name="featurePage">The feature page.</param>
        /// <returns>Feature Page List</returns>
        string GetFeatureListString(FeaturePage featurePage);

        /// <summary>
        /// Gets the feature list string.
        /// </summary>
        /// <param name="featurePageList"></param>
        /// <returns>Feature Page List</returns>
        string GetFeatureListString(List<FeaturePage> featurePageList);

        /// <summary>
        /// Gets the feature mapping information.
        /// </summary>
        /// <param name="featurePage">The feature page.</param>
        /// <returns>Feature Mapping Information</returns>
        FeatureMappingInfo GetFeatureMappingInfo(FeaturePage featurePage);

        /// <summary>
        /// Gets the feature mapping information.
        /// </summary>
        /// <param name="featurePageList">The feature page list.</param>
        /// <returns>Feature Mapping Information</returns>
        FeatureMappingInfo GetFeatureMappingInfo(List<FeaturePage> featurePageList);

        /// <summary>
        /// Updates the feature mapping information.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="featurePageList">The feature page list.</param>
        void UpdateFeatureMappingInfo(BaseModel message, List<FeaturePage> featurePageList);

        /// <summary>
        /// Updates the feature mapping information.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="featurePage">The feature page.</param>
        void UpdateFeatureMappingInfo(BaseModel message, FeaturePage featurePage);
    }
}
