using System;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.DomainModel.ErrorCode
{
    /// <summary>
    /// Binary-serializable. Details() is a method, not a property, so it is not serialized as a
    /// field.
    /// </summary>
    [Serializable]
    public class ErrorInfo
    {
        /// <summary>
        /// Error code as string
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Description on error
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// holds error code with the detailed information.
        /// </summary>
        /// <returns></returns>
        public string Details()
        {
            // Trim removes only the outer whitespace. With an empty Description, "E1" gives "E1
            // :", and with both parts empty the result is ":". A null part acts as an empty one,
            // so this never throws.
            return (Code + " : " + Description).Trim();
        }
    }

    /// <summary>
    /// Dash board error info list
    /// </summary>
    [Serializable]
    public class ErrorInfoList
    {
        /// <summary>
        /// Collection of error info
        /// </summary>
        public List<ErrorInfo> ErrorList { get; set; } = new List<ErrorInfo>();
    }
}
