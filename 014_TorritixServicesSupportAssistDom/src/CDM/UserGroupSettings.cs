using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.DomainModel.CDM
{
    /// <summary>
    /// One group of user settings offered for migration, with its sub-settings; Selected tells
    /// whether the user picked it.
    /// </summary>
    public class UserGroupSettings
    {
        public bool Selected { get; set; }

        public List<UserSubSettings> SubSettings { get; set; }
    }

    /// <summary>
    /// One setting inside a group.
    /// </summary>
    public class UserSubSettings
    {
        public bool Selected { get; set; }
    }
}
