using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Entity which when meant to store the value of PcdrScanHardwareTestsDetails
    /// </summary>
    [Serializable]
    public class PcdrScanHardwareTestsDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// PcdrScanHardwareTestsDetails ID
        /// </summary>
        public virtual long Id { get; protected set; }

        /// <summary>
        ///  PcdrScanHardwareTestsDetails - NameOfTheTest
        /// </summary>
        public virtual string TestName { get; set; }

        /// <summary>
        /// PcdrScanHardwareTestsDetails - TestResult of the Test
        /// </summary>
        public virtual string TestResult { get; set; }


        /// <summary>
        /// PcdrScanHardwareTestsDetails - ErrorCode of the Test
        /// </summary>
        public virtual string ErrorCode { get; set; }


        /// <summary>
        /// PcdrScanHardwareDetail - property of type PcdrScanHardwareDetails
        /// </summary>
        public virtual PcdrScanHardwareDetails PcdrScanHardwareDetail { get; set; }

    }

    /// <summary>
    /// Mapping class to map the fields in entity to the database schema
    /// </summary>
    public class PcdrScanHardwareTestsDetailsMap : ClassMap<PcdrScanHardwareTestsDetails>
    {
        /// <summary>
        /// One row per individual test run against a hardware device, child of
        /// PcdrScanHardwareDetails.
        /// </summary>
        public PcdrScanHardwareTestsDetailsMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.TestName);
            this.Map(x => x.TestResult);
            this.Map(x => x.ErrorCode);
            // Eager many-to-one to the parent device row. Only the child holds the link, so the
            // parent keeps no collection of its tests.
            this.References(x => x.PcdrScanHardwareDetail).Not.LazyLoad();

        }
    }
}
