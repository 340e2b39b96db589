using System;

namespace Torritix.Services.SupportAssist.DomainModel.Excalibur
{
    /// <summary>
    /// Binary-serializable, including its nested ExcaliburUserSelectedSettings.
    /// </summary>
    [Serializable]
    public class ExcaliburInitializationResponse
    {
        /// <summary>
        /// Stays null until it is assigned; readers must check before use.
        /// </summary>
        public ExcaliburUserSelectedSettings ExcaliburUserSelectedSettings { get; set; }
    }

    /// <summary>
    /// The classs will be hold the params to generate images
    /// </summary>
    [Serializable]
    public  class ExcaliburUserSelectedSettings
    {
        /// <summary>
        /// The property is used to set the job Id
        /// </summary>
        public string JobID { get; set; }

        /// <summary>
        /// The property is used to set the required space information
        /// </summary>
        public string RequiredDriveInfo { get; set; }

        /// <summary>
        /// The property is used set the status of the supportcontrol
        /// </summary>
        public bool ExcaliburStatus { get; set; }

        /// <summary>
        /// The property is used to overwrite the checkbox status with true, based on this property
        /// </summary>
        public bool IsAllOptionsEnabled { get; set; }

        /// <summary>
        /// The property is used to set the Hard disk space availability
        /// </summary>
        public bool HardDriveSpaceStatus { get; set; }

        /// <summary>
        /// The property is used to set the component info like diskimage, configuration image, profile & data migration
        /// </summary>
        public string Component { get; set; }

        /// <summary>
        /// The propoerty is used to set the status of service
        /// </summary>
        public bool ServiceStatus { get; set; }

        /// <summary>
        /// The property is used to set the Recommended Space Available or not. Based on the property show and hide the radio button
        /// </summary>
        public bool RequiredSpaceAvailable { get; set; }

        /// <summary>
        /// the property is set the hardware failure
        /// </summary>
        public bool HardwareFailureStatus { get; set; }

        /// <summary>
        /// The propert is used to set the Required space
        /// </summary>
        public string RequiredSpace { get; set; }

        /// <summary>
        /// The property is used to set the back existence
        /// </summary>
        public bool HasBackupExists { get; set; }

        /// <summary>
        /// The property is used to check whether the system image repair option is available or not
        /// </summary>
        public bool SystemRepairOption { get; set; }
        
        /// <summary>
        /// The property is used to set the user inputed space
        /// </summary>
        public string UserOptedSpace { get; set; }

        /// <summary>
        /// The property is used to set the Minimum space
        /// </summary>
        public string MinimumSpace { get; set; }

        /// <summary>
        /// The property is set, if the Minimum space is enabled or not
        /// </summary>
        public bool MinimumSpaceEnabled { get; set; }


        /// <summary>
        /// The property is used to set the Recommended space
        /// </summary>
        public string RecommendedSpace { get; set; }

        /// <summary>
        /// The property is set, if the recommended space is enabled or not
        /// </summary>
        public bool RecommendedSpaceEnabled { get; set; }

        /// <summary>
        /// The property is used to set the Maximum space to be used
        /// </summary>
        public string MaximumSpace { get; set; }

        /// <summary>
        /// The property is set, if the maximum space is enabled or not
        /// </summary>
        public bool MaximumSpaceEnabled { get; set; }

    }

    /// <summary>
    /// This class will hold the user selected params to save ImageRestore options
    /// </summary>
    public class ExcaliburSaveSettings
    {
        /// <summary>
        /// This property is used to save the required option either for user or ourself
        /// </summary>
        public bool SystemRepairOption { get; set; }

        /// <summary>
        /// This property is used to set the space user entered
        /// </summary>
        public string UserOptedSpace { get; set; }
    }
}
