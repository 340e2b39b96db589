using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2.Helpers
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// True when type derives (at any depth) from a closing of the open generic class, e.g.
        /// BatteryMonitor from Monitor&lt;,,&gt;.
        /// </summary>
        public static bool IsSubClassOfGeneric(Type type, Type genericTypeDefinition)
        {
            for (Type current = type?.BaseType; current != null; current = current.BaseType)
            {
                if (current.IsGenericType && current.GetGenericTypeDefinition() == genericTypeDefinition)
                    return true;
            }
            return false;
        }
    }
}
