/*
 * Persists network proxy configuration with FluentNHibernate: connection and proxy type, address
 * and port, domain, user name, password and modification timestamps. Each property is a plain
 * mapped column with no relationships, so one row holds one whole configuration.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class ProxySettings : ISupportAssistIoTEntity
    {
        /// <summary>
        /// All members are virtual so NHibernate can build runtime proxies of the class. A
        /// non-virtual public member would make proxy validation fail when the session factory is
        /// configured.
        /// </summary>
        public virtual int Id { get; protected set; }
        public virtual string ConnectionType { get; set; }
        public virtual string ProxyType { get; set; }
        public virtual string Address { get; set; }
        /// <summary>
        /// Port is a plain int with no range check here, so any value, including 0 or a negative
        /// one, is stored as given.
        /// </summary>
        public virtual int Port { get; set; }
        public virtual string DomainName { get; set; }
        public virtual string UserName { get; set; }
        public virtual string Password { get; set; }
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }
    }

    /// <summary>
    /// The map class for the ProxySettings class
    /// </summary>
    public class ProxySettingsMap : ClassMap<ProxySettings>
    {
        public ProxySettingsMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.ConnectionType);
            this.Map(x => x.ProxyType);
            this.Map(x => x.Address);
            this.Map(x => x.Port);
            this.Map(x => x.DomainName);
            this.Map(x => x.UserName);
            this.Map(x => x.Password);
            this.Map(x => x.ModifiedTime);
            this.Map(x => x.ModifiedTimeUnixFormat);
        }
    }
}
