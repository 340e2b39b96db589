/*
 * Finds monitor plugins in assemblies, turns them into Monitor objects, and reads which monitors
 * the configuration marks as available. LoadAssembliesFromDll goes through the exported classes of
 * a file. It keeps each class that implements a closed IServiceMonitorModule, can be created as a
 * Provider, and is a module over MonitorDataClass sequences. It pairs each one with a data class
 * key and a statistic summary. ExtractStatistics reflects over the data class's properties and
 * feeds them to a StatisticCreator, which produces one StatisticGroup. GetProvidersAvailableValue
 * flattens the configured monitor groups into a map from monitor name to availability.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Monitoring;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using IXVEVO.TouchpointAnalyticsClient.Commons.Statistic;
using IXVEVO.TouchpointAnalyticsClient.Commons.Statistic.Attribute;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using IXVEVO.TouchpointAnalyticsClient.Service.Monitors.Statistic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Service.Monitors
{
    /// <summary>
    /// Loads V1 Monitors
    /// </summary>
    sealed internal class MonitorsGroupV1Loader : DynamicTypeLoader<Monitor>
    {
        #region Fields

        /// <summary>
        /// Log4net logger
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MonitorsGroupV1Loader));

        /// <summary>
        /// Event Log writer
        /// </summary>
        private static readonly IEventLog _logManager = EventLogManager.GetEventLogWrapper(typeof(MonitorsGroupV1Loader));

        #endregion

        #region Methods

        /// <summary>
        /// Returns an empty list if the file's types can't be listed. An exception while handling
        /// one type is swallowed, so that type is dropped and the rest still load.
        /// </summary>
        protected override List<Monitor> LoadAssembliesFromDll(string fileName)
        {
            List<Monitor> monitorList = new List<Monitor>();
            try
            {
                foreach (var type in GetAssemblyExportedTypes(fileName))
                {
                    // Abstract types can't be created by Activator, so they are skipped before any
                    // checks.
                    if ((type.Attributes & TypeAttributes.Abstract) != TypeAttributes.Abstract)
                    {
                        try
                        {
                            if (IsTypeOfInterest(type))
                            {
                                //check if provider implements IServiceMonitorModule
                                Provider provider;
                                IServiceMonitorModule<IEnumerable<MonitorDataClass>> module;
                                // The type needs a public parameterless constructor. A class whose
                                // module interface has some other generic argument passes
                                // IsTypeOfInterest but fails the second cast, so it is dropped
                                // without logging.
                                if ((provider = Activator.CreateInstance(type) as Provider) != null && (module = provider as IServiceMonitorModule<IEnumerable<MonitorDataClass>>) != null)
                                {
                                    DataClassKey dcKey;
                                    // A key string set on the provider wins. Otherwise the
                                    // DataClassKey attribute on the data class type is used. If
                                    // there is neither, dcKey is null and the Monitor gets a null
                                    // key.
                                    if (!string.IsNullOrWhiteSpace(provider.DataClassKey))
                                    {
                                        dcKey = new DataClassKey(provider.DataClassKey);
                                    }
                                    else
                                    {
                                        dcKey = provider.DataClassType?.GetCustomAttribute<DataClassKey>();
                                    }

                                    // If DataClassType is null or not a MonitorDataClass,
                                    // ExtractStatistics returns no groups, so the summary is built
                                    // from an empty list.
                                    var m = new Monitor(provider, module, provider.DataClassType, dcKey?.value)
                                    {
                                        Summary = new Commons.Statistic.StatisticSummary(ExtractStatistics(provider.DataClassType))
                                    };
                                    monitorList.Add(m);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception's full text, stack trace included, goes to both log4net and the
                // Windows event log.
                string msg =
                    $"Failed loading types from file {fileName}: {ex}";
                LOG.ErrorFormat(msg);
                _logManager.LogWindowsEventError(msg, WindowsEventCodes.ERROR_LOAD_TYPES);
            }
            return monitorList;
        }

        /// <summary>
        /// Creates a dictionary with key the name of the monitor and as value <b>false</b> or <b>true</b>
        /// which shows if the monitor is available or not.
        /// </summary>
        public override ConcurrentDictionary<string, bool> GetProvidersAvailableValue()
        {
            // Keys are monitor names in lowercase. A name listed in several groups keeps the
            // availability of the last group read. For example, group A (available true) lists
            // "Cpu" and group B (available false) lists "cpu", so "cpu" maps to false.
            ConcurrentDictionary<string, bool> retDictionary = new ConcurrentDictionary<string, bool>();
            
            //Loads monitor names
            var tokenMonitorGroups = _taConfig.Value.ReadList<JObject>("monitorGroups");
            // If "monitorGroups" is missing, the result is an empty dictionary.
            foreach (var jTokenGroup in tokenMonitorGroups ?? Enumerable.Empty<JObject>())
            {
                // get monitors in a monitorGroup
                List<string> monitors = jTokenGroup.SelectJToken<List<string>>("monitors");
                // A group with no monitors adds nothing, so its "available" value is never read.
                if (monitors != null && monitors.Count > 0)
                {
                    bool availability = jTokenGroup.SelectJToken<bool>("available");

                    foreach (var monitorInMonitorsGroupList in monitors)
                    {
                        // Null, empty and whitespace-only entries are skipped after lowercasing.
                        string monitorInMonitorsGroup = monitorInMonitorsGroupList?.ToLower();
                        // make sure the monitor name is valid
                        if (!string.IsNullOrWhiteSpace(monitorInMonitorsGroup))
                        {
                            retDictionary[monitorInMonitorsGroup] = availability;
                        }
                    }
                }
            }

            return retDictionary;
        }

        /// <summary>
        /// Public entry point that hands the work to the base class loader, which calls
        /// LoadAssembliesFromDll.
        /// </summary>
        public List<Monitor> LoadMonitors()
        {
            return InternalLoadAssembly();
        }

        private List<StatisticGroup> ExtractStatistics(Type dcType)
        {
            StatisticCreator sc = new StatisticCreator();
            List<StatisticGroup> retGroups = new List<StatisticGroup>();
            IEnumerable<PropertyInfo> properties = new List<PropertyInfo>();
            IEnumerable<Attribute> attributes = null;
            List<StatisticsAttribute> baseAttributes = null;

            // Stops early for types outside the MonitorDataClass hierarchy. A null type also fails
            // this check.
            if (!typeof(MonitorDataClass).IsAssignableFrom(dcType))
            {
                return retGroups;
            }

            // Properties declared on interfaces are collected separately from the class's own
            // properties. A property declared both on an interface and on the class therefore
            // appears twice, once for each PropertyInfo.
            var interfaces = dcType.GetInterfaces();
            foreach (var inter in interfaces ?? Enumerable.Empty<Type>())
            {
                // Each pass adds the interface's properties to the list, so every interface
                // contributes to the concatenation below.
                ((List<PropertyInfo>)properties).AddRange(inter.GetProperties());
            }

            properties = ((List<PropertyInfo>)properties).Concat(dcType.GetProperties());
            foreach (var prop in properties ?? Enumerable.Empty<PropertyInfo>())
            {
                // DateTime and Instance are never turned into statistics.
                if (prop.Name.Equals("DateTime") || prop.Name.Equals("Instance"))
                {
                    continue;
                }

                attributes = prop.GetCustomAttributes();
                baseAttributes = new List<StatisticsAttribute>();

                foreach (var attr in attributes ?? Enumerable.Empty<Attribute>())
                {
                    // Only attributes whose direct base class is StatisticsAttribute are kept. An
                    // attribute that derives from a subclass of StatisticsAttribute is ignored.
                    if (attr.GetType().BaseType==typeof(StatisticsAttribute))
                    {
                        baseAttributes.Add((StatisticsAttribute)attr);
                    }
                }

                // A GroupBy property is registered under its JSON key with an empty attribute
                // array, so any other statistics attributes on it are not passed on.
                bool hasGroupBy = baseAttributes.Any(stsAttr => stsAttr.GetType() == typeof(GroupBy));
                StatisticsAttribute[] sAttributes = new StatisticsAttribute[] { };
                if (!hasGroupBy)
                {
                    sAttributes = baseAttributes.ToArray();

                    // With a JsonProperty attribute, the property is registered under its JSON
                    // name. Without one, it is added by its PropertyInfo alone.
                    var jsonPropertyAttribute = prop.GetCustomAttribute<JsonPropertyAttribute>();
                    if (jsonPropertyAttribute != null)
                    {

                        //Use SamplePointsActual to force SamplePoints to render
                        string jsonKey = GetJsonPropertyKey(prop, attributes);
							 sc.AddProperty(jsonKey, prop, sAttributes, prop.Name.Equals("SamplePointsActual") );
                        
                    }
                    else
                    {
                        sc.AddProperty(prop, sAttributes);
                    }
                }
                else
                {
                    string jsonKey = GetJsonPropertyKey(prop, attributes);
                    sc.AddProperty(jsonKey, prop, sAttributes, false);
                }
            }

            // Exactly one group is returned, even if no property was added.
            retGroups.Add(sc.StatisticGroup);
            return retGroups;
        }

        /// <summary>
        /// Takes the PropertyName of the first JsonPropertyAttribute. If that name is null or
        /// empty, it falls back to the CLR name, so [JsonProperty] with no name on "Count" gives
        /// "Count".
        /// </summary>
        private string GetJsonPropertyKey(PropertyInfo prop, IEnumerable<Attribute> attrs)
        {
            string strReturn = string.Empty;
            foreach (var attr in attrs ?? Enumerable.Empty<Attribute>())
            {
                if (attr is JsonPropertyAttribute)
                {
                    strReturn = (attr as JsonPropertyAttribute).PropertyName;
                    break;
                }
            }

            if (string.IsNullOrEmpty(strReturn))
            {
                strReturn = prop.Name;
            }

            return strReturn;
        }

        /// <summary>
        /// An open generic interface is not assignable from a closed type, so the first test does
        /// not match closed forms of IServiceMonitorModule. The match comes from comparing each
        /// implemented interface's generic definition, and any argument type qualifies.
        /// </summary>
        private bool IsTypeOfInterest(Type type)
        {
            if (!type.IsClass) return false;

            Type typeOFInterest = typeof(IServiceMonitorModule<>);
            return typeOFInterest.IsAssignableFrom(type) || type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeOFInterest);
        }
        #endregion
    }
}
