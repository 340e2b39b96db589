/*
 * Builds a table of per-deployer models keyed by lower-cased name, from the installer's deployer
 * list and the "nonTechpulseDeployer-v1" configuration object. The indexer and the
 * disabled-provider query both answer from this table. GetDeployersKeyValue builds it lazily. It
 * takes the names given to the constructor, or the installer's Deployers value when none were
 * given, splits them on commas, and keeps only names that GetDeployerData found in the
 * configuration. The indexer reads the table as it stands. GetDisabledProviders first rebuilds it
 * if it already exists, then returns the providers disabled by every deployer that lists any.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.NonTechpulse.Model;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    public sealed class NonTechpulseDeployerHelper
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(NonTechpulseDeployerHelper));

        private readonly LazyFunc<TaConfigurationFile> _taConfig;
        /// <summary>
        /// Not readonly because GetDisabledProviders swaps in a refreshed instance; the indexer
        /// then uses whichever instance is current.
        /// </summary>
        private LazyFunc<ConcurrentDictionary<string, NonTechpulseDeployerModel>> _deployerValuesLazy;

        /// <summary>
        /// Chains with one empty name, which joins to an empty string, so the table falls back to
        /// the installer's deployers.
        /// </summary>
        public NonTechpulseDeployerHelper()
            : this(string.Empty)
        {
        }

        private readonly string _deployer = string.Empty;

        /// <summary>
        /// Several names are joined with commas and split again when the table is built, e.g. ("A",
        /// "b") becomes "A,b" and then keys "a" and "b"; a null array gives the installer fallback.
        /// </summary>
        public NonTechpulseDeployerHelper(params string[] deployer)
        {
            _taConfig = new LazyFunc<TaConfigurationFile>(() => TaConfigurationFile.Instance);
            _deployer = string.Join(",", deployer ?? new string[0]);
            _deployerValuesLazy = new LazyFunc<ConcurrentDictionary<string, NonTechpulseDeployerModel>>(() => GetDeployersKeyValue());
        }

        public NonTechpulseDeployerModel this[string deployerName]
        {
            get
            {
                // Blank names throw, while an unknown name returns null.
                if (string.IsNullOrWhiteSpace(deployerName))
                {
                    throw new ArgumentNullException("'deployerName' value cannot be Null/Empty");
                }
                NonTechpulseDeployerModel val = null;
                // Keys are stored lower-cased, so the name is lowered here; it is not trimmed, so
                // " abc" misses the key "abc".
                if (_deployerValuesLazy.Value.TryGetValue(deployerName.ToLower(), out val) && val != null)
                {
                    return val;
                }
                return null;
            }
        }

        public List<string> GetDisabledProviders()
        {
            List<string> _disabledProvider = new List<string>();
            bool _providersSeen = false;
            try
            {
                // Only a table that has already been built is refreshed through Refresh, so its
                // deployer and configuration reads happen again; an unbuilt table is built by
                // Value below.
                if (_deployerValuesLazy.IsValueCreated)
                {
                    _deployerValuesLazy = _deployerValuesLazy.Refresh();
                }
                foreach (KeyValuePair<string, NonTechpulseDeployerModel> kvPair in _deployerValuesLazy.Value)
                {
                    if (kvPair.Value != null)
                    {
                        // A null list counts as empty.
                        List<string> _dProviders = (kvPair.Value.DisabledProviders ?? new string[0]).ToList();
                        LOG.Debug("Disabled providers found for deployer, [" + kvPair.Key + "] :: [" + ((_dProviders.Count() > 0) ? string.Join(", ", _dProviders) : "No Disabled Provider(s) found.") + "]");
                        // Deployers with no disabled providers are skipped rather than
                        // intersected, so they cannot empty the result. E.g. A [x,y], B none, C
                        // [y,z]: A seeds [x,y], B is skipped, and C intersects to [y].
                        if (_dProviders.Count() > 0)
                        {
                            if (_providersSeen)
                            {
                                _disabledProvider = _disabledProvider.Intersect<string>(_dProviders).ToList();
                                continue;
                            }
                            _disabledProvider = _dProviders;
                            _providersSeen = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged at debug level, and whatever was collected before the failure
                // is still returned.
                LOG.Debug(string.Format("Error :: {0}", ex));
            }
            finally
            {
                string trace = ((_disabledProvider?.Count > 0) ? ("Disabled provider(s) for Non-Techpulse :: [" + string.Join(", ", _disabledProvider) + "]") : "No Disabled provider(s)");
                LOG.Debug(trace);
            }
            return _disabledProvider ?? new List<string>();
        }

        private ConcurrentDictionary<string, NonTechpulseDeployerModel> GetDeployersKeyValue()
        {
            ConcurrentDictionary<string, NonTechpulseDeployerModel> _columnKeyValuePair = new ConcurrentDictionary<string, NonTechpulseDeployerModel>();
            try
            {
                // Names given to the constructor take priority over the installer's value.
                string _deployersReadFromRegistry = _deployer;
                if (string.IsNullOrWhiteSpace(_deployer))
                {
                    _deployersReadFromRegistry = TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils.TaInstallerUtils.Deployers;
                }
                _deployersReadFromRegistry = (_deployersReadFromRegistry ?? string.Empty).Trim();
                if (string.IsNullOrWhiteSpace(_deployersReadFromRegistry))
                {
                    LOG.Debug("Deployer value can't be Null/Empty");
                    return _columnKeyValuePair;
                }
                LOG.Debug("Deployer(s) Found :: [" + _deployersReadFromRegistry + "]");
                Dictionary<string, NonTechpulseDeployerModel> _deployerData = GetDeployerData();
                // With no configured deployer data nothing can match, so the empty table is
                // returned early.
                if (_deployerData == null || _deployerData.Count == 0)
                {
                    return _columnKeyValuePair;
                }
                // Splits on commas; a null split result iterates as empty.
                IEnumerable<string> _deployerArray = (_deployersReadFromRegistry).AsEnumerableToLower(new char[]
                {
                    ','
                }) ?? Enumerable.Empty<string>();

                foreach (var _deployerName in _deployerArray)
                {
                    try
                    {
                        // Each name is trimmed and lowered again to match GetDeployerData's keys;
                        // blank entries, as in "a,,b", are skipped, and names missing from the
                        // configuration are dropped silently.
                        string _key = _deployerName?.Trim()?.ToLower() ?? string.Empty;
                        if (string.IsNullOrWhiteSpace(_key))
                        {
                            continue;
                        }
                        NonTechpulseDeployerModel _value;
                        if (_deployerData.TryGetValue(_key, out _value))
                        {
                            _columnKeyValuePair[_key] = _value;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            // After a failure, the entries added so far are kept.
            return _columnKeyValuePair;
        }

        private Dictionary<string, NonTechpulseDeployerModel> GetDeployerData()
        {
            Dictionary<string, NonTechpulseDeployerModel> _deployerModelLst = new Dictionary<string, NonTechpulseDeployerModel>();
            // A missing configuration object is replaced by an empty object so the loop runs zero
            // times; each child of the JSON object is one deployer entry.
            foreach (JToken _jtoken in (_taConfig.Value.ReadObject("nonTechpulseDeployer-v1") ?? new object()).ConvertToJObject()?.Children() ?? Enumerable.Empty<JToken>())
            {
                try
                {
                    JProperty _property = _jtoken.ToObject<JProperty>();
                    if (_property == null) { continue; }
                    // Names are trimmed and lowered, so " ABC " and "abc" collide and the later
                    // entry wins.
                    string _key = _property.Name?.Trim()?.ToLower() ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(_key)) { continue; }
                    // A value that yields null still gets a default model, so that deployer
                    // remains present; Name is overwritten with the normalized key.
                    NonTechpulseDeployerModel _deployerModel = _property?.Value?.ConvertFromObject<NonTechpulseDeployerModel>(true) ?? new NonTechpulseDeployerModel();
                    _deployerModel.Name = _key;
                    _deployerModelLst[_key] = _deployerModel;
                }
                catch (Exception _exp)
                {
                    // A bad entry is logged and skipped without stopping the rest.
                    LOG.Debug(string.Format("Error :: {0}", _exp));
                }
            }
            return _deployerModelLst;
        }
    }
}
