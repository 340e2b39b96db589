/*
 * Keeps the settings for each top-level container and caches the handler held in each container
 * type's static field. Configure records which selector and root-name rule a top-level static
 * class uses. GetHandler looks up the nearest configured enclosing type at the moment it runs, so
 * Configure affects only handlers created after it. FindHandler reads a container's ConfigHandler
 * field, which also runs that type's static initializer. The static ResetAll, Export and Import
 * pass their work to that handler.
 */
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Configuration.Transform;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Torritix.Obviria.Configuration
{
	public static class ConfigManager
	{
		#region Beginning point

		private sealed class ConfigHandlerInfo
		{
			public ConfigSelector ConfigSelector { get; }
			public bool SkipRootHandlerName { get; }

			public ConfigHandlerInfo(ConfigSelector configSelector, bool skipRootHandlerName)
			{
				ConfigSelector = configSelector;
				SkipRootHandlerName = skipRootHandlerName;
			}
		}

		#endregion

		#region Data storage

		/// <summary>
		/// Written by Configure and read by GetHandler; keyed by top-level container types.
		/// </summary>
		private static readonly Dictionary<System.Type, ConfigHandlerInfo> _TypeToConfigHandlerInfoMap = new Dictionary<System.Type, ConfigHandlerInfo>();
		/// <summary>
		/// Results are cached, including null for a type without a handler field.
		/// </summary>
		private static readonly ConcurrentDictionary<System.Type, ConfigHandler> _TypeToConfigHandlerMap = new ConcurrentDictionary<System.Type, ConfigHandler>();

		#endregion

		#region Static methods

		internal static ConfigHandler FindHandler(System.Type containerType)
		{
			// SingleOrDefault throws when a type declares more than one ConfigHandler field.
			return _TypeToConfigHandlerMap.GetOrAdd(containerType, key => (ConfigHandler)key.GetTypeInfo().DeclaredFields.SingleOrDefault(field => field.FieldType == typeof(ConfigHandler))?.GetValue(null));
		}

		#endregion

		#region Public methods

		public static ConfigHandler GetHandler(System.Type containerType, string nameOverride = null)
		{
			// Walks outward from the container through its declaring types; the first configured
			// type supplies the selector and the root-name rule.
			for (var type = containerType; ; type = type.DeclaringType)
			{
				if (_TypeToConfigHandlerInfoMap.TryGetValue(type, out var configHandlerInfo))
				{
					return new ConfigHandler(containerType, nameOverride, configHandlerInfo.SkipRootHandlerName, configHandlerInfo.ConfigSelector);
				}

				if (type.DeclaringType == null)
					break;
			}

			// With no configured ancestor, the handler gets skip-root keys and a selector over a
			// single InMemoryStorage.
			return new ConfigHandler(containerType, nameOverride, true, new FirstReadLastWriteSelector(new InMemoryStorage()));
		}

		public static void Configure(System.Type topContainerType, ConfigSelector configSelector, bool skipRootHanlderName = true)
		{
			var topContainerTypeInfo = topContainerType.GetTypeInfo();

			// Abstract together with sealed is how reflection shows a static class; configuring
			// the same type again replaces its earlier settings.
			if (topContainerTypeInfo.IsAbstract && topContainerTypeInfo.IsSealed && !topContainerType.IsNested)
			{
				_TypeToConfigHandlerInfoMap[topContainerType] = new ConfigHandlerInfo(configSelector, skipRootHanlderName);
			}
			else
			{
				throw new ArgumentException("Top container type must be a not nested static class");
			}
		}

		public static void ResetAll(System.Type containerType, bool recursively = true)
		{
			FindHandler(containerType).ResetAll(recursively);
		}

		public static void Export(System.Type containerType, ConfigExporter configExporter, bool recursively = true)
		{
			FindHandler(containerType).Export(configExporter, recursively);
		}

		public static void Import(System.Type containerType, ConfigImporter configImporter, bool recursively = true)
		{
			FindHandler(containerType).Import(configImporter, recursively);
		}

		#endregion
	}
}
