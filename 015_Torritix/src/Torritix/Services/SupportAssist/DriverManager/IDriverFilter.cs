using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// Both methods take the list and return nothing, so any outcome is recorded in the passed list
    /// or its items. The e-support variant applies only the grey filter.
    /// </summary>
    public interface IDriverFilter
    {
        /// <summary>
        /// Determines the Driver Filter category from the DriverDetails
        /// </summary>
        /// <param name="request">List of driver details</param>
        /// <param name="eDriverFilterCategory">filter category</param>
        void DetermineDriverFilterCategory(List<DriverDetails> request, EDriverFilterCategory eDriverFilterCategory);

        /// <summary>
        /// For e-support we only apply Grey filter(mandatory)
        /// </summary>
        /// <param name="request">List of driver details</param>
        void DetermineGreyDriverFilterCategoryForESupport(List<DriverDetails> request);
    }
}
