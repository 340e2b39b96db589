/*
 * Binds the ConfigValue<T> properties of a static container class to string keys, and sends their
 * reads and writes through a ConfigSelector. The constructor collects those properties. It then
 * walks the chain formed by the handlers of the enclosing types plus this handler, and gives each
 * handler its key prefixes the first time it is seen. Get and Set join this handler's prefix with
 * the calling property's name and pass the key to the selector. Export and Import walk this
 * handler and, when recursion is requested, the nested handlers found lazily through
 * ConfigManager.FindHandler. Scopes are matched by container type name in both directions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Transform;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ObjectExtension;

namespace Torritix.Obviria.Configuration
{
	public sealed class ConfigHandler
	{
		/// <summary>
		/// The string form serves string.Join and the char form serves StringBuilder.Append, so
		/// both must hold the same backslash.
		/// </summary>
		internal const string STRING_KEY_DELIMITER = @"\";
		internal const char CHAR_KEY_DELIMITER = '\\';

		private readonly System.Type _ContainerType;
		private readonly string _NameOverride;
		/// <summary>
		/// _UnabridgedBaseKey always includes the root name and appears in error messages; _BaseKey
		/// drops the root name when skipRootHanlderName is set, and it is the prefix of every
		/// selector key.
		/// </summary>
		private string _UnabridgedBaseKey;
		private string _BaseKey;
		private readonly List<IConfigProperty> _PropertyList;
		private readonly ConfigSelector _ConfigSelector;
		private Dictionary<string, IConfigProperty> _PropertyMap;
		private List<ConfigHandler> _NestedHandlerList;
		private Dictionary<string, ConfigHandler> _NestedHandlerMap;

		/// <summary>
		/// Built on first use and keyed by property name for the lookups in ImportTree.
		/// </summary>
		private Dictionary<string, IConfigProperty> PropertyMap { get { return _PropertyMap ?? (_PropertyMap = _PropertyList.ToDictionary(item => item.Name, item => item)); } }
		/// <summary>
		/// Nested types for which FindHandler yields null are dropped, so only nested containers
		/// that have their own handler take part in recursion.
		/// </summary>
		private List<ConfigHandler> NestedHandlerList { get { return _NestedHandlerList ?? (_NestedHandlerList = _ContainerType.GetTypeInfo().DeclaredNestedTypes.Select(typeInfo => typeInfo.AsType()).Select(ConfigManager.FindHandler).Where(handler => handler != null).ToList()); } }
		/// <summary>
		/// Keyed by the container type name, which is also the scope name that ExportTree writes,
		/// so exported groups map back to the same handler on import; a name override does not
		/// change this key.
		/// </summary>
		private Dictionary<string, ConfigHandler> NestedHandlerMap { get { return _NestedHandlerMap ?? (_NestedHandlerMap = NestedHandlerList.ToDictionary(item => item._ContainerType.Name, item => item)); } }

		internal ConfigHandler(System.Type containerType, string nameOverride, bool skipRootHanlderName, ConfigSelector configSelector)
		{
			_ContainerType = containerType;
			_NameOverride = nameOverride;

			_PropertyList = containerType.GetTypeInfo().DeclaredProperties
				.Select(propertyInfo =>
				{
					var propertyType = typeof(ConfigProperty<>);
					var memberType = propertyInfo.PropertyType;
					var memberTypeInfo = memberType.GetTypeInfo();

					// Only properties typed ConfigValue<T> become ConfigProperty<T>; any other
					// declared property maps to null and is filtered out below.
					if (memberTypeInfo.IsGenericType && memberType.GetGenericTypeDefinition() == typeof(ConfigValue<>))
					{
						var genericType = memberType.GenericTypeArguments[0];
						var type = propertyType.MakeGenericType(genericType);
						return (IConfigProperty)System.Activator.CreateInstance(type, new object[] { propertyInfo });
					}

					return null;
				})
				.Where(configProperty => configProperty != null)
				.ToList();

			// The enclosing types' handlers follow this one, and Reverse puts this handler last,
			// so the first element is the one treated as root.
			var handlerAndDeclaringHandlerList = Enumerable.Repeat(this, 1).Concat(containerType.DeclaringTypes().Select(ConfigManager.FindHandler)).Reverse();

			using (var enumerator = handlerAndDeclaringHandlerList.GetEnumerator())
			{
				var sbUnabridgedKey = new StringBuilder();
				var sbAbridgedKey = new StringBuilder();

				// Example with Root containing Inner and skipRootHanlderName true: Root gets
				// unabridged key \Root and an empty base key, and Inner gets \Root\Inner and
				// \Inner.
				if (enumerator.MoveNext())
				{
					var parentHandler = enumerator.Current;
					var parentName = parentHandler._NameOverride ?? parentHandler._ContainerType.Name;

					sbUnabridgedKey.Append(CHAR_KEY_DELIMITER).Append(parentName);

					// Keys are filled only while still null, so a handler whose keys are already
					// set keeps them.
					if (parentHandler._UnabridgedBaseKey == null)
						parentHandler._UnabridgedBaseKey = sbUnabridgedKey.ToString();

					// Only the root's name can be left out of the abridged key; every later level
					// is always appended.
					if (!skipRootHanlderName)
						sbAbridgedKey.Append(CHAR_KEY_DELIMITER).Append(parentName);

					if (parentHandler._BaseKey == null)
						parentHandler._BaseKey = sbAbridgedKey.ToString();

					while (enumerator.MoveNext())
					{
						var childHandler = enumerator.Current;
						var childName = childHandler._NameOverride ?? childHandler._ContainerType.Name;

						sbUnabridgedKey.Append(CHAR_KEY_DELIMITER).Append(childName);

						if (childHandler._UnabridgedBaseKey == null)
							childHandler._UnabridgedBaseKey = sbUnabridgedKey.ToString();

						sbAbridgedKey.Append(CHAR_KEY_DELIMITER).Append(childName);

						if (childHandler._BaseKey == null)
							childHandler._BaseKey = sbAbridgedKey.ToString();
					}
				}
			}

			_ConfigSelector = configSelector;
		}

		/// <summary>
		/// The default is wrapped in a closure so both overloads share the lazy path;
		/// CallerMemberName makes the calling property's name the last key part.
		/// </summary>
		public ConfigValue<T> Get<T>(T defaultValue, [CallerMemberName] string propertyName = null)
		{
			return Get(() => defaultValue, propertyName);
		}

		public ConfigValue<T> Get<T>(System.Func<T> getDefaultValue, [CallerMemberName] string propertyName = null)
		{
			var fullKey = GetFullKey(propertyName);
			return _ConfigSelector.Get(fullKey, getDefaultValue);
		}

		public void Set<T>(ConfigValue<T> value, [CallerMemberName] string propertyName = null)
		{
			var fullKey = GetFullKey(propertyName);
			_ConfigSelector.Set(fullKey, value);
		}

		/// <summary>
		/// Each property goes back to ConfigValue&lt;T&gt;.Default; with recursively set, every
		/// nested handler is reset recursively as well.
		/// </summary>
		public void ResetAll(bool recursively)
		{
			_PropertyList.Execute(property => property.Reset());

			if (recursively)
			{
				NestedHandlerList.Execute(handler => handler.ResetAll(true));
			}
		}

		/// <summary>
		/// Finish runs even when the tree export throws, so the exporter can close what Start
		/// opened.
		/// </summary>
		public void Export(ConfigExporter configExporter, bool recursively)
		{
			configExporter.Start();

			try
			{
				ExportTree(configExporter, recursively);
			}
			finally
			{
				configExporter.Finish();
			}
		}

		/// <summary>
		/// The first item must be a scope, and its name is not compared with this handler; the
		/// items after it are imported into this handler until the matching end scope or the end of
		/// input.
		/// </summary>
		public void Import(ConfigImporter configImporter, bool recursively)
		{
			var firstImportItem = configImporter.Read();

			if (firstImportItem is ScopeItem)
			{
				ImportTree(configImporter.Read(), configImporter, recursively);
			}
			else
			{
				throw new InvalidFormatException(string.Format("ScopeItem was expected for '{0}' handler", _UnabridgedBaseKey));
			}
		}

		private void ExportTree(ConfigExporter configExporter, bool recursively)
		{
			// The scope name is the container type name, never the override, which matches the
			// NestedHandlerMap key used on import.
			var scopeName = _ContainerType.Name;

			configExporter.EnterScope(scopeName);

			try
			{
				_PropertyList.Execute(property => {
					var configValue = property.GetValue();
					// Values from the default factory or from a reset (IsDefault true) are not
					// exported; stored values (false) and values assigned by implicit conversion
					// (null) are exported.
					if (configValue.IsDefault != true)
					{
						configExporter.Add(property.Name, property.GetPropertyType(), configValue.Value);
					}
				});

				if (recursively)
				{
					NestedHandlerList.Execute(handler => handler.ExportTree(configExporter, true));
				}
			}
			finally
			{
				// ExitScope runs even on failure, which keeps EnterScope and ExitScope calls
				// paired.
				configExporter.ExitScope(scopeName);
			}
		}

		private void ImportTree(ImportItem importItem, ConfigImporter configImporter, bool recursively)
		{
			// Consumes items until the Ending scope that closes this handler's scope, or until
			// Read returns null.
			do
			{
				switch (importItem)
				{
				case ScopeItem scopeItem:
					switch (scopeItem.Occurence)
					{
					case ScopeOccurence.Beginning:
						// When the import is not recursive, a nested scope is skipped whole, down to
						// its own end, and this loop goes on with this handler's properties.
						if (recursively)
						{
							if (NestedHandlerMap.TryGetValue(scopeItem.Name, out var nestedHandler))
							{
								// The nested handler reads through its own Ending scope and
								// returns, and this loop then goes on with the next item of the
								// current scope.
								nestedHandler.ImportTree(configImporter.Read(), configImporter, true);
							}
							else
							{
								throw new InvalidFormatException(string.Format("Unable to find '{0}' sub-handler in '{1}' handler", scopeItem.Name, _UnabridgedBaseKey));
							}
						}
						else
						{
							// Example: after Begin A, the items Begin B, End B, End A move depth
							// 1, 2, 1, 0, and skipping stops right after A's end. A null read ends
							// the whole import.
							for (var depth = 1; depth > 0; )
							{
								var skippedItem = configImporter.Read();
								if (skippedItem == null)
									return;
								if (skippedItem is ScopeItem skippedScopeItem)
									depth += (skippedScopeItem.Occurence == ScopeOccurence.Beginning) ? 1 : -1;
							}
						}
						break;

					case ScopeOccurence.Ending:
						return;

					default:
						throw new System.ArgumentOutOfRangeException("Occurence");
					}
					break;

				case PropertyItem propertyItem:
					// An unknown property name throws instead of being ignored.
					if (PropertyMap.TryGetValue(propertyItem.Name, out var configProperty))
					{
						configProperty.SetValue(propertyItem.Value);
					}
					else
					{
						throw new InvalidFormatException(string.Format("Unable to find '{0}' property in '{1}' handler", propertyItem.Name, _UnabridgedBaseKey));
					}
					break;

				default:
					throw new System.InvalidOperationException(string.Format("Unexpected '{0}' import item", importItem.GetType().Name));
				}

				importItem = configImporter.Read();

			} while (importItem != null);
		}

		/// <summary>
		/// Example: base key \Inner and property Timeout give \Inner\Timeout; with an empty root
		/// base key, a root property gives \Timeout.
		/// </summary>
		private string GetFullKey(string lastKeyPart)
		{
			return string.Join(STRING_KEY_DELIMITER, _BaseKey, lastKeyPart);
		}
	}
}
