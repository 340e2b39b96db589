using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes
{
    /// <summary>
    /// The key of the data class a type collects, e.g. [DataClassKey("7.2")].
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class DataClassKey : Attribute
    {
        public string value;

        public DataClassKey(string value)
        {
            this.value = value;
        }

        public override string ToString()
        {
            return value;
        }
    }
}
