using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Entity which when meant to store the troubleshooting steps
    /// for an application crash or BSoD alert
    /// </summary>
    [Serializable]
    public class AppCrashTroubleshootingSteps : ISupportAssistIoTEntity
    {
        /// <summary>
        /// Row ID
        /// </summary>
        public virtual long Id { get; protected set; }

        /// <summary>
        /// Property of type AppCrashBsodDetails
        /// </summary>
        public virtual AppCrashBsodDetails AppCrashBsod { get; set; }

        /// <summary>
        /// Tip message of the step
        /// </summary>
        public virtual string TipMessage { get; set; }


        /// <summary>
        /// Task type of the step
        /// </summary>
        public virtual string TaskType { get; set; }

        /// <summary>
        /// Parameters of the step
        /// </summary>
        public virtual string Parameters { get; set; }

    }

    /// <summary>
    /// Mapping class to map the fields in entity to the database schema
    /// </summary>
    public class AppCrashTroubleshootingStepsMap : ClassMap<AppCrashTroubleshootingSteps>
    {
        /// <summary>
        /// One row per troubleshooting step, with no order column. Step order is not preserved by
        /// this mapping.
        /// </summary>
        public AppCrashTroubleshootingStepsMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.TipMessage);
            this.Map(x => x.TaskType);
            this.Map(x => x.Parameters);
            // AppCrashBsodDetails is referenced eagerly. Its mapping decides which table the
            // foreign key points to.
            this.References(x => x.AppCrashBsod).Not.LazyLoad();
        }
    }
}
