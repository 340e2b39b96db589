/*
 * Turns proxy GUID strings into concrete URLs, picking each URL to fit the client's environment.
 * getProxyResources gathers environment facts as records of capability, property and value: build
 * id, region, language and culture codes, variant, app-state data, client-determined entries and
 * device-tree values. resolveProxyGuidBatchAsync flattens those records and resolves every GUID
 * against them. For one GUID, the base URL from the wick proxy.base.url setting is joined with
 * "<guid>.xml" and that XML is fetched through the configured network proxy. The first match
 * element whose locale and sysinfo rules all hold is chosen, falling back to the top-level url,
 * and its {key} placeholders are filled in. A missing setting, an unparsable GUID, a network error
 * or an error while matching gives None, and the batch keeps only the GUIDs that resolved.
 */
using datastore;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using reaver;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

public static partial class ProxyGuidResolver
{
/// <summary>
/// Exposes the MaybeBuilder instance held in Bootstrap.MaybeHolder; each read returns that held
/// instance rather than building a new one.
/// </summary>
public static FSharpx.Option.MaybeBuilder maybe
{
get
{
return Bootstrap.MaybeHolder.Maybe;
}
}

/// <summary>
/// One step of matching a device property against a pending key mapping. The pair holds the entries
/// still waiting for a match (Item1) and the values captured so far (Item2). A match moves the
/// entry out of the pending list, and a captured value is added when the property has one.
/// </summary>
public static Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>> capturePropertyValue(IDeviceProperty property, ProxyGuidRecords.ProxyGuidStruct keyMap, IEnumerable<ProxyGuidRecords.ProxyGuidStruct> keyToKeyMapping, IEnumerable<ProxyGuidRecords.ProxyGuidStruct> keyToValueMapping)
{
FSharpOption<string> mapKey = keyMap.keyOrValue;
// A mapping with no key can never match, so both lists come back unchanged.
if (mapKey == null)
{
return new Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>>(keyToKeyMapping, keyToValueMapping);
}
string key = mapKey.Value;
Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>> result;
// Keys are compared case-insensitively. For example, a property key "Model" matches a mapping
// whose keyOrValue is "model".
if (string.Equals(property.key().ToLowerInvariant(), key.ToLowerInvariant()))
{
// Only the first value of the property is used; any later values are ignored.
FSharpOption<IValue> firstValue = SeqModule.TryHead<IValue>(property.values());
if (firstValue == null)
{
Logger.Log.Debug("Key: {0} found, but did not contain a value", new object[]
{
keyMap.keyOrValue
});
// The key was found but has nothing to capture. Every pending entry structurally equal to keyMap
// is dropped, duplicates included, so it is not tried again, and no value is recorded.
IEnumerable<ProxyGuidRecords.ProxyGuidStruct> falseValues = SeqModule.Filter<ProxyGuidRecords.ProxyGuidStruct>(new ExcludeMissingKeyFilter(keyMap), keyToKeyMapping);
result = new Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>>(falseValues, keyToValueMapping);
}
else
{
IValue itemFromAppState = firstValue.Value;
// Keeps the mapping's capability and property but swaps its keyOrValue for the property's
// localized value. For example, (cap, prop, "model") with value "X1" becomes (cap, prop, "X1").
ProxyGuidRecords.ProxyGuidStruct item = new ProxyGuidRecords.ProxyGuidStruct(keyMap.capability, keyMap.property, FSharpOption<string>.Some(itemFromAppState.localizedString()));
// The new record goes in front of the captured list. SeqModule.Append and Filter return lazy
// sequences, so each step adds a layer that is evaluated when the result is enumerated.
IEnumerable<ProxyGuidRecords.ProxyGuidStruct> newConfig = SeqModule.Append<ProxyGuidRecords.ProxyGuidStruct>(FSharpList<ProxyGuidRecords.ProxyGuidStruct>.Cons(item, FSharpList<ProxyGuidRecords.ProxyGuidStruct>.Empty), keyToValueMapping);
IEnumerable<ProxyGuidRecords.ProxyGuidStruct> trueValues = SeqModule.Filter<ProxyGuidRecords.ProxyGuidStruct>(new ExcludeMatchedKeyFilter(keyMap), keyToKeyMapping);
result = new Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>>(trueValues, newConfig);
}
}
else
{
// Keys differ, so nothing changes for this mapping.
result = new Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>>(keyToKeyMapping, keyToValueMapping);
}
return result;
}

/// <summary>
/// Runs one device property against every pending mapping, threading the (pending, captured) pair
/// through ComparePropertyFold.
/// </summary>
public static Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>> compareProperty(IDeviceProperty property, IEnumerable<ProxyGuidRecords.ProxyGuidStruct> keyToKeyMapping, IEnumerable<ProxyGuidRecords.ProxyGuidStruct> keyToValueMapping)
{
ComparePropertyFold folder = new ComparePropertyFold(property);
// The fold walks the pending list as it was on entry. Entries removed along the way are still
// visited, but the accumulator carries the shrinking list.
return SeqModule.Fold<ProxyGuidRecords.ProxyGuidStruct, Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>>>(folder, new Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>>(keyToKeyMapping, keyToValueMapping), keyToKeyMapping);
}

/// <summary>
/// Resolves one app-state request. With no data store, or no key in the request, the result is
/// None. Otherwise DataStoreLookup decides whether the key exists.
/// </summary>
public static FSharpOption<ProxyGuidRecords.ProxyGuidStruct> handleAppStateRequest(FSharpOption<AppStateDataStore> appState, ProxyGuidRecords.ProxyGuidStruct request)
{
RequestLookupBinder binder = new RequestLookupBinder(request);
return OptionModule.Bind<AppStateDataStore, ProxyGuidRecords.ProxyGuidStruct>(binder, appState);
}

/// <summary>
/// Builds a ProxyGuidResources whose records carry the current environment's values. Each field
/// keeps the capability and property of the matching template field in proxyGuidResources and gets
/// a freshly read value.
/// </summary>
public static ProxyGuidRecords.ProxyGuidResources getProxyResources(IReaver reaver, FSharpOption<AppStateDataStore> appState, ProxyGuidRecords.ProxyGuidResources proxyGuidResources)
{
Logger.Log.Trace("getProxyResources");
// The build id comes from reaver's version, the region from RegionInfo.CurrentRegion, and language
// and variant from reaver's locale.
ProxyGuidRecords.ProxyGuidStruct xbuildid = new ProxyGuidRecords.ProxyGuidStruct(proxyGuidResources.buildId.capability, proxyGuidResources.buildId.property, FSharpOption<string>.Some(reaver.version().@get().buildId.ToString()));
ProxyGuidRecords.ProxyGuidStruct xregion = new ProxyGuidRecords.ProxyGuidStruct(proxyGuidResources.country.capability, proxyGuidResources.country.property, FSharpOption<string>.Some(RegionInfo.CurrentRegion.TwoLetterISORegionName));
ProxyGuidRecords.ProxyGuidStruct xlanguage = new ProxyGuidRecords.ProxyGuidStruct(proxyGuidResources.language.capability, proxyGuidResources.language.property, FSharpOption<string>.Some(reaver.locale().language()));
ProxyGuidRecords.ProxyGuidStruct xcountry = new ProxyGuidRecords.ProxyGuidStruct(proxyGuidResources.oSLanguageCode.capability, proxyGuidResources.oSLanguageCode.property, FSharpOption<string>.Some(CultureInfo.CurrentCulture.TwoLetterISOLanguageName));
// The CultureInfo.CurrentCulture LCID is stored as decimal text, for example "1033" for en-US.
ProxyGuidRecords.ProxyGuidStruct xlcid = new ProxyGuidRecords.ProxyGuidStruct(proxyGuidResources.settingsCountry.capability, proxyGuidResources.settingsCountry.property, FSharpOption<string>.Some(CultureInfo.CurrentCulture.LCID.ToString()));
ProxyGuidRecords.ProxyGuidStruct xvariant = new ProxyGuidRecords.ProxyGuidStruct(proxyGuidResources.variant.capability, proxyGuidResources.variant.property, FSharpOption<string>.Some(reaver.locale().variant()));
ProxyGuidRecords.ProxyGuidStruct xlocale = new ProxyGuidRecords.ProxyGuidStruct(proxyGuidResources.variantName.capability, proxyGuidResources.variantName.property, FSharpOption<string>.Some(reaver.locale().variant()));
AppStateRequestHandler requestHandler = new AppStateRequestHandler(appState);
// Choose keeps only the app-state requests that produced a value; unknown keys or a missing store
// drop the entry.
IEnumerable<ProxyGuidRecords.ProxyGuidStruct> xAppState = SeqModule.Choose<ProxyGuidRecords.ProxyGuidStruct, ProxyGuidRecords.ProxyGuidStruct>(requestHandler, proxyGuidResources.appstateMap);
// Client-determined entries pass through unchanged, without lookup.
IEnumerable<ProxyGuidRecords.ProxyGuidStruct> xEnvVar = proxyGuidResources.clientDeterminedMap;
FSharpOption<IDevice> devTree;
// Converts reaver's optional device tree into an F# option so the branch below can test it.
optionalDevice optionalTree = reaver.deviceTree();
if (optionalTree.isPresent())
{
devTree = FSharpOption<IDevice>.Some(optionalTree.@get());
}
else
{
devTree = null;
}
IEnumerable<ProxyGuidRecords.ProxyGuidStruct> xDevice;
if (devTree == null)
{
Logger.Log.Debug("Device tree is not present, failed to retrieve proxy guid values");
// Without a device tree no device values are captured; the rest of the resources are still
// returned.
xDevice = SeqModule.Empty<ProxyGuidRecords.ProxyGuidStruct>();
}
else
{
IDevice tree = devTree.Value;
// Starts with an empty captured list and keeps only Item2, the captured values. Mappings left
// unmatched in Item1 are discarded.
Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>> deviceValues = getDeviceTreeValues(tree, proxyGuidResources.deviceTreeMap, SeqModule.Empty<ProxyGuidRecords.ProxyGuidStruct>());
xDevice = deviceValues.Item2;
}
// Arguments are positional and follow the order in which the template fields were read above.
return new ProxyGuidRecords.ProxyGuidResources(xbuildid, xregion, xlanguage, xcountry, xlcid, xvariant, xlocale, xAppState, xEnvVar, xDevice);
}

/// <summary>
/// Turns a proxy string into "&lt;baseUrl&gt;/&lt;guid&gt;.xml". Returns None, with an error
/// logged, when the GUID does not parse or the URL cannot be built.
/// </summary>
public static FSharpOption<Uri> createProxyUrl(Uri baseUrl, string guid)
{
ProxyUrlBuilder urlBuilder = new ProxyUrlBuilder(baseUrl);
Guid parsedGuid;
Tuple<bool, Guid> parsed = new Tuple<bool, Guid>(Guid.TryParse(guid.Replace("proxy://", ""), out parsedGuid), parsedGuid);
// The parse flag and parsed value go through someHelper before ProxyUrlBuilder is bound to them.
FSharpOption<Uri> proxyUrl = OptionModule.Bind<Guid, Uri>(urlBuilder, someHelper<Guid>(parsed.Item1, parsed.Item2));
if (proxyUrl == null)
{
Logger.Log.Error("Failed to parse proxy string");
return null;
}
return FSharpOption<Uri>.Some(proxyUrl.Value);
}

/// <summary>
/// Used as the catch branch of the network request. Any failure is logged at debug level and turned
/// into an async that yields None, so the caller sees a missing document instead of an exception.
/// </summary>
internal static FSharpAsync<FSharpOption<string>> ProxyXmlFailureFallback(Exception exception)
{
Logger.Log.Debug(exception, "Failed to retrieve proxy xml from network");
FSharpOption<string> value = null;
return AsyncPrimitives.MakeAsync<FSharpOption<string>>(new ProxyXmlResultAsync(value));
}

/// <summary>
/// Returns a cold async that does nothing until it runs. When run, it fetches the proxy XML as a
/// string and maps every exception to None through ProxyXmlTryWithAsync.
/// </summary>
public static FSharpAsync<FSharpOption<string>> makeProxyGuidRequest(Uri destUrl, NetworkProxy.ProxySettings networkProxySettings)
{
return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpOption<string>>(new ProxyXmlRequestAsync(destUrl, networkProxySettings));
}

/// <summary>
/// Reads the proxy base URL from the "wick" section, setting "proxy.base.url". An absent setting
/// gives None without logging; a value that new Uri rejects, such as a relative path, is caught and
/// logged, and also gives None.
/// </summary>
public static FSharpOption<Uri> getBaseUrl(IReaver reaver)
{
FSharpOption<Uri> result;
try
{
StringToUriConverter toUri = new StringToUriConverter();
Common.optionalString baseUrlSetting = reaver.setting("wick", "proxy.base.url");
FSharpOption<string> setting;
if (baseUrlSetting.isPresent())
{
setting = FSharpOption<string>.Some(baseUrlSetting.@get());
}
else
{
setting = null;
}
result = OptionModule.Map<string, Uri>(toUri, setting);
}
catch (Exception exception)
{
Logger.Log.Debug(exception, "Failed to retrieve proxy base URL");
result = null;
}
return result;
}

/// <summary>
/// True when any environment record without a capability has a property equal to the locale's type
/// attribute and a value equal to its value attribute. Comparisons are ordinal and case-sensitive,
/// e.g. type="language" value="en" matches (None, "language", "en").
/// </summary>
public static bool validateLocale(XmlElement testLocale, IEnumerable<ProxyGuidRecords.ProxyGuidStruct> comparedValues)
{
LocaleMatchPredicate predicate = new LocaleMatchPredicate(testLocale);
return SeqModule.Exists<ProxyGuidRecords.ProxyGuidStruct>(predicate, comparedValues);
}

/// <summary>
/// True when any record with a capability matches the element's capability, property and value
/// attributes exactly. A missing capability or property attribute makes GetNonOptionalValue throw
/// once the earlier checks pass.
/// </summary>
public static bool validateSysinfo(XmlElement testSysinfo, IEnumerable<ProxyGuidRecords.ProxyGuidStruct> comparedValues)
{
SysinfoMatchPredicate predicate = new SysinfoMatchPredicate(testSysinfo);
return SeqModule.Exists<ProxyGuidRecords.ProxyGuidStruct>(predicate, comparedValues);
}

/// <summary>
/// A match element holds only if every locale child and every sysinfo child is satisfied by some
/// record. A match with no such children holds vacuously and so acts as a catch-all.
/// </summary>
public static bool validateMatch(XmlElement testMatch, IEnumerable<ProxyGuidRecords.ProxyGuidStruct> comparedValues)
{
XmlElement[] source = XmlRuntime.ConvertArray<XmlElement>(testMatch, "locale", new Func<XmlElement, XmlElement>(new LocaleElementSelector().Invoke));
LocaleValidationFolder folder = new LocaleValidationFolder(comparedValues);
// Folds from true; any failing child forces false, and later children are still evaluated. For
// example, with locale results true, false, true the fold ends false.
bool validatedLangRecords = SeqModule.Fold<XmlElement, bool>(folder, true, source);
source = XmlRuntime.ConvertArray<XmlElement>(testMatch, "sysinfo", new Func<XmlElement, XmlElement>(new SysinfoElementSelector().Invoke));
SysinfoValidationFolder folder2 = new SysinfoValidationFolder(comparedValues);
bool validatedSysinfo = SeqModule.Fold<XmlElement, bool>(folder2, true, source);
bool result;
// Both groups must pass; a failed locale group overrides a passing sysinfo group.
if (validatedLangRecords)
{
result = validatedSysinfo;
}
else
{
result = false;
}
return result;
}

/// <summary>
/// Picks the url element to use from the proxy document. The first match in document order that
/// validates wins, with no scoring between candidates; if none does, the document's top-level url
/// child is used.
/// </summary>
public static FSharpOption<XmlElement> findMatch(XmlElement proxyXML, IEnumerable<ProxyGuidRecords.ProxyGuidStruct> comparedValues)
{
FSharpOption<XmlElement> result;
try
{
XmlElement[] conpatabilityList = XmlRuntime.ConvertArray<XmlElement>(proxyXML, "match", new Func<XmlElement, XmlElement>(new MatchElementSelector().Invoke));
MatchValidationPredicate predicate = new MatchValidationPredicate(comparedValues);
FSharpOption<XmlElement> bestWeight = SeqModule.TryFind<XmlElement>(predicate, conpatabilityList);
if (bestWeight == null)
{
// No match validated, so the top-level url is the default.
result = FSharpOption<XmlElement>.Some(XmlRuntime.GetChild(proxyXML, "url"));
}
else
{
XmlElement match = bestWeight.Value;
result = FSharpOption<XmlElement>.Some(XmlRuntime.GetChild(match, "url"));
}
}
catch (Exception exception)
{
// Any exception while validating or reading url children, including a missing attribute or child,
// is logged and becomes None.
Logger.Log.Debug(exception, "Failed to find a match");
result = null;
}
return result;
}

/// <summary>
/// Applies one substitute element to the URL built so far. A None input stays None, so once one
/// substitution fails the rest of the fold cannot revive the URL.
/// </summary>
public static FSharpOption<string> validateSub(XmlElement subToMake, IEnumerable<ProxyGuidRecords.ProxyGuidStruct> comparedValues, FSharpOption<string> url)
{
FSharpOption<string> result;
if (url == null)
{
result = null;
}
else
{
string oldValue = url.Value;
FSharpOption<string> keyAttribute = XmlRuntime.TryGetAttribute(subToMake, "key");
// The placeholder is the key attribute in braces, for example key="lang" gives "{lang}". The key
// attribute is required.
string match = "{" + TextRuntime.GetNonOptionalValue<string>("Attribute key", TextRuntime.ConvertString(keyAttribute), keyAttribute) + "}";
FSharpOption<XmlElement> localeElement = XmlRuntime.ConvertOptional<XmlElement>(subToMake, "locale", new Func<XmlElement, XmlElement>(new SubLocaleElementSelector().Invoke));
FSharpOption<XmlElement> sysinfoElement = XmlRuntime.ConvertOptional<XmlElement>(subToMake, "sysinfo", new Func<XmlElement, XmlElement>(new SubSysinfoElementSelector().Invoke));
FSharpOption<ProxyGuidRecords.ProxyGuidStruct> itemType;
// When both locale and sysinfo children are present, locale wins and sysinfo is not consulted.
if (localeElement != null)
{
XmlElement locale = localeElement.Value;
// Takes the first record with no capability whose property equals the locale type. Its value is
// not compared here.
itemType = SeqModule.TryFind<ProxyGuidRecords.ProxyGuidStruct>(new LocaleAttributeMatcher(locale), comparedValues);
}
else
{
if (sysinfoElement != null)
{
XmlElement sysinfo = sysinfoElement.Value;
// Takes the first record whose capability and property both equal the sysinfo attributes.
itemType = SeqModule.TryFind<ProxyGuidRecords.ProxyGuidStruct>(new SysinfoAttributeMatcher(sysinfo), comparedValues);
}
else
{
// Neither child is present, so there is no record to look up and the whole URL becomes None.
Logger.Log.Debug("Encountered a substitution element that does not contain locale or sysinfo");
result = null;
return result;
}
}
// The old URL, the placeholder and the record found, or None, are handed to handleSubResult, which
// gives the step's result.
result = handleSubResult(oldValue, match, itemType);
}
return result;
}

/// <summary>
/// Produces the final URL text from a url element. It starts from the required value attribute and
/// applies each substitute child in document order.
/// </summary>
public static FSharpOption<string> performSubs(XmlElement urlXML, IEnumerable<ProxyGuidRecords.ProxyGuidStruct> comparedValues)
{
XmlElement[] substPresent = XmlRuntime.ConvertArray<XmlElement>(urlXML, "substitute", new Func<XmlElement, XmlElement>(new SubstituteElementSelector().Invoke));
FSharpFunc<FSharpOption<string>, FSharpFunc<XmlElement, FSharpOption<string>>> folder = new SubstitutionFolder(comparedValues);
FSharpOption<string> valueAttribute = XmlRuntime.TryGetAttribute(urlXML, "value");
string baseValue = TextRuntime.GetNonOptionalValue<string>("Attribute value", TextRuntime.ConvertString(valueAttribute), valueAttribute);
return SeqModule.Fold<XmlElement, FSharpOption<string>>(folder, FSharpOption<string>.Some(baseValue), substPresent);
}

/// <summary>
/// Resolves one GUID to a (proxyGuid, url) pair. The base URL lookup, the blocking network fetch
/// and the matching all run inside this call, before any async is returned.
/// </summary>
public static FSharpAsync<FSharpOption<Tuple<string, string>>> resolveProxyGuidAsync(string proxyGuid, IEnumerable<ProxyGuidRecords.ProxyGuidStruct> resources, IReaver reaver, FSharpOption<AppStateDataStore> appState)
{
Logger.Log.Trace("resolveProxyGuid");
FSharpOption<Tuple<string, string>> result;
// The chain is: base URL, then the proxy XML URL, then the fetch, then the match, then
// substitution. Any None along the way ends in None.
FSharpOption<string> url = OptionModule.Bind<Uri, string>(new ProxyUrlResolver(proxyGuid, resources, appState), getBaseUrl(reaver));
if (url == null)
{
Logger.Log.Info("Failed to resolve: {0}", new object[]
{
proxyGuid
});
result = null;
}
else
{
string content = url.Value;
// The pair keeps the caller's original string, prefix included, alongside the resolved URL.
result = FSharpOption<Tuple<string, string>>.Some(new Tuple<string, string>(proxyGuid, content));
}
FSharpOption<Tuple<string, string>> source = result;
// The returned async only hands back the result that is already computed, so awaiting it does no
// further work.
return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpOption<Tuple<string, string>>>(new ResolvedProxyAsync(source));
}

/// <summary>
/// Returns a cold async. When run, it flattens the resources once and resolves every GUID through
/// Async.Parallel, whose array keeps input order. It then keeps only the GUIDs that resolved; an
/// empty list gives an empty result.
/// </summary>
public static FSharpAsync<IEnumerable<Tuple<string, string>>> resolveProxyGuidBatchAsync(ProxyGuidRecords.ProxyGuidResources proxyGuidResources, FSharpList<string> guidsToResolve, IReaver reaver, FSharpOption<AppStateDataStore> appState)
{
return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<IEnumerable<Tuple<string, string>>>(new BatchProxyGuidResolution(proxyGuidResources, guidsToResolve, reaver, appState));
}

/// <summary>
/// Filter predicate keeping entries that are not structurally equal to keyMap, so every copy of the
/// mapping is removed.
/// </summary>
internal sealed class ExcludeMissingKeyFilter : FSharpFunc<ProxyGuidRecords.ProxyGuidStruct, bool>
{
public ProxyGuidRecords.ProxyGuidStruct keyMap;

internal ExcludeMissingKeyFilter(ProxyGuidRecords.ProxyGuidStruct keyMap)
{
this.keyMap = keyMap;
}

public override bool Invoke(ProxyGuidRecords.ProxyGuidStruct x)
{
return !x.Equals(keyMap, LanguagePrimitives.GenericEqualityComparer);
}
}

/// <summary>
/// Same exclusion as ExcludeMissingKeyFilter, used on the branch where a value was captured.
/// </summary>
internal sealed class ExcludeMatchedKeyFilter : FSharpFunc<ProxyGuidRecords.ProxyGuidStruct, bool>
{
public ProxyGuidRecords.ProxyGuidStruct keyMap;

internal ExcludeMatchedKeyFilter(ProxyGuidRecords.ProxyGuidStruct keyMap)
{
this.keyMap = keyMap;
}

public override bool Invoke(ProxyGuidRecords.ProxyGuidStruct x)
{
return !x.Equals(keyMap, LanguagePrimitives.GenericEqualityComparer);
}
}

internal sealed partial class ComparePropertyFold : OptimizedClosures.FSharpFunc<Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>>, ProxyGuidRecords.ProxyGuidStruct, Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>>>
{
/// <summary>
/// The device property that each fold step compares pending mappings against.
/// </summary>
public IDeviceProperty property;

internal ComparePropertyFold(IDeviceProperty property)
{
this.property = property;
}
}

internal sealed partial class PropertyCaptureStep : OptimizedClosures.FSharpFunc<Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>>, IDeviceProperty, Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>>>
{
internal PropertyCaptureStep()
{
}
}

internal sealed partial class DeviceCaptureStep : OptimizedClosures.FSharpFunc<Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>>, IDevice, Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>>>
{
internal DeviceCaptureStep()
{
}
}

/// <summary>
/// Looks a key up in a loaded app-state store. A hit yields the request's capability and property
/// with the stored data as the value; a miss is logged and yields None.
/// </summary>
internal sealed class DataStoreLookup : FSharpFunc<string, FSharpOption<ProxyGuidRecords.ProxyGuidStruct>>
{
public ProxyGuidRecords.ProxyGuidStruct request;
public AppStateDataStore dataStore;

internal DataStoreLookup(ProxyGuidRecords.ProxyGuidStruct request, AppStateDataStore dataStore)
{
this.request = request;
this.dataStore = dataStore;
}

public override FSharpOption<ProxyGuidRecords.ProxyGuidStruct> Invoke(string keyVal)
{
if (dataStore.contains(keyVal))
{
// The record's keyOrValue changes meaning here: on input it is the store key, on output the stored
// value. For example, (app, theme, "ui.theme") becomes (app, theme, "dark").
return FSharpOption<ProxyGuidRecords.ProxyGuidStruct>.Some(new ProxyGuidRecords.ProxyGuidStruct(request.capability, request.property, FSharpOption<string>.Some(dataStore.data(keyVal))));
}
Logger.Log.Debug("Failed to retrieve: {0}", new object[]
{
request.keyOrValue
});
return null;
}
}

internal sealed class RequestLookupBinder : FSharpFunc<AppStateDataStore, FSharpOption<ProxyGuidRecords.ProxyGuidStruct>>
{
public ProxyGuidRecords.ProxyGuidStruct request;

internal RequestLookupBinder(ProxyGuidRecords.ProxyGuidStruct request)
{
this.request = request;
}

public override FSharpOption<ProxyGuidRecords.ProxyGuidStruct> Invoke(AppStateDataStore dataStore)
{
// A request without a key yields None without logging, because Bind skips DataStoreLookup.
return OptionModule.Bind<string, ProxyGuidRecords.ProxyGuidStruct>(new DataStoreLookup(request, dataStore), request.keyOrValue);
}
}

/// <summary>
/// Adapts handleAppStateRequest to a one-argument function so SeqModule.Choose can apply it to each
/// app-state template.
/// </summary>
internal sealed class AppStateRequestHandler : FSharpFunc<ProxyGuidRecords.ProxyGuidStruct, FSharpOption<ProxyGuidRecords.ProxyGuidStruct>>
{
public FSharpOption<AppStateDataStore> appState;

internal AppStateRequestHandler(FSharpOption<AppStateDataStore> appState)
{
this.appState = appState;
}

public override FSharpOption<ProxyGuidRecords.ProxyGuidStruct> Invoke(ProxyGuidRecords.ProxyGuidStruct appStateRequest)
{
return ProxyGuidResolver.handleAppStateRequest(appState, appStateRequest);
}
}

internal sealed class ProxyUrlBuilder : FSharpFunc<Guid, FSharpOption<Uri>>
{
public Uri baseUrl;

internal ProxyUrlBuilder(Uri baseUrl)
{
this.baseUrl = baseUrl;
}

public override FSharpOption<Uri> Invoke(Guid proxyGuid)
{
Uri proxyUrl;
Tuple<bool, Uri> created = new Tuple<bool, Uri>(Uri.TryCreate(baseUrl, proxyGuid.ToString() + ".xml", out proxyUrl), proxyUrl);
return ProxyGuidResolver.someHelper<Uri>(created.Item1, created.Item2);
}
}

internal sealed class HttpClientStringFetch : FSharpFunc<Unit, FSharpAsync<FSharpOption<string>>>
{
public Uri destUrl;
public NetworkProxy.ProxySettings networkProxySettings;

internal HttpClientStringFetch(Uri destUrl, NetworkProxy.ProxySettings networkProxySettings)
{
this.destUrl = destUrl;
this.networkProxySettings = networkProxySettings;
}

public override FSharpAsync<FSharpOption<string>> Invoke(Unit unitVar)
{
// The proxy settings are always passed as Some, so the HTTP client is always given explicit
// settings.
return NetworkProxy.getHttpClientString(destUrl, FSharpOption<NetworkProxy.ProxySettings>.Some(networkProxySettings), Logger.Log);
}
}

internal sealed class ProxyXmlErrorHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<FSharpOption<string>>>>
{
internal ProxyXmlErrorHandler()
{
}

/// <summary>
/// Returning Some means every exception type is handled, so none escapes the request async.
/// </summary>
public override FSharpOption<FSharpAsync<FSharpOption<string>>> Invoke(Exception exception)
{
return FSharpOption<FSharpAsync<FSharpOption<string>>>.Some(ProxyGuidResolver.ProxyXmlFailureFallback(exception));
}
}

internal sealed class ProxyXmlTryWithAsync : FSharpFunc<AsyncActivation<FSharpOption<string>>, AsyncReturn>
{
public FSharpAsync<FSharpOption<string>> computation;

internal ProxyXmlTryWithAsync(FSharpAsync<FSharpOption<string>> computation)
{
this.computation = computation;
}

public override AsyncReturn Invoke(AsyncActivation<FSharpOption<string>> ctxt)
{
// Runs the fetch with ProxyXmlErrorHandler as its catch branch.
return AsyncPrimitives.TryWith<FSharpOption<string>>(ctxt, computation, new ProxyXmlErrorHandler());
}
}

internal sealed class ProxyXmlRequestAsync : FSharpFunc<Unit, FSharpAsync<FSharpOption<string>>>
{
public Uri destUrl;
public NetworkProxy.ProxySettings networkProxySettings;

internal ProxyXmlRequestAsync(Uri destUrl, NetworkProxy.ProxySettings networkProxySettings)
{
this.destUrl = destUrl;
this.networkProxySettings = networkProxySettings;
}

public override FSharpAsync<FSharpOption<string>> Invoke(Unit unitVar)
{
// The fetch is wrapped in Delay so that it starts, and can fail, inside the try-with rather than
// while the async is being built.
FSharpAsync<FSharpOption<string>> request = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpOption<string>>(new HttpClientStringFetch(destUrl, networkProxySettings));
return AsyncPrimitives.MakeAsync<FSharpOption<string>>(new ProxyXmlTryWithAsync(request));
}
}

internal sealed class ProxyXmlResultAsync : FSharpFunc<AsyncActivation<FSharpOption<string>>, AsyncReturn>
{
public FSharpOption<string> value;

internal ProxyXmlResultAsync(FSharpOption<string> value)
{
this.value = value;
}

public override AsyncReturn Invoke(AsyncActivation<FSharpOption<string>> ctxt)
{
// Completes immediately with the stored value; this async does no I/O.
return ctxt.OnSuccess(value);
}
}

internal sealed class StringToUriConverter : FSharpFunc<string, Uri>
{
internal StringToUriConverter()
{
}

public override Uri Invoke(string value)
{
// new Uri requires an absolute, well-formed URI and throws otherwise; getBaseUrl catches that.
return new Uri(value);
}
}

internal sealed class LocaleMatchPredicate : FSharpFunc<ProxyGuidRecords.ProxyGuidStruct, bool>
{
public XmlElement testLocale;

internal LocaleMatchPredicate(XmlElement testLocale)
{
this.testLocale = testLocale;
}

public override bool Invoke(ProxyGuidRecords.ProxyGuidStruct value)
{
FSharpOption<string> capability = value.capability;
FSharpOption<string> property = value.property;
FSharpOption<string> keyOrValue = value.keyOrValue;
FSharpOption<string> localeValue = TextRuntime.ConvertString(XmlRuntime.TryGetAttribute(testLocale, "value"));
// Locale rules only consider records with no capability. This keeps them apart from sysinfo
// records, which must have one.
if (capability == null && property != null && keyOrValue != null && localeValue != null)
{
FSharpOption<string> typeAttribute = XmlRuntime.TryGetAttribute(testLocale, "type");
if (string.Equals(TextRuntime.GetNonOptionalValue<string>("Attribute type", TextRuntime.ConvertString(typeAttribute), typeAttribute), property.Value))
{
return string.Equals(keyOrValue.Value, localeValue.Value);
}
}
return false;
}
}

internal sealed class SysinfoMatchPredicate : FSharpFunc<ProxyGuidRecords.ProxyGuidStruct, bool>
{
public XmlElement testSysinfo;

internal SysinfoMatchPredicate(XmlElement testSysinfo)
{
this.testSysinfo = testSysinfo;
}

public override bool Invoke(ProxyGuidRecords.ProxyGuidStruct value)
{
FSharpOption<string> capability = value.capability;
FSharpOption<string> property = value.property;
FSharpOption<string> keyOrValue = value.keyOrValue;
FSharpOption<string> sysinfoValue = TextRuntime.ConvertString(XmlRuntime.TryGetAttribute(testSysinfo, "value"));
// Sysinfo rules only consider records that carry a capability, property and value, and only when
// the element has a value attribute.
if (capability != null && property != null && keyOrValue != null && sysinfoValue != null)
{
FSharpOption<string> capabilityAttribute = XmlRuntime.TryGetAttribute(testSysinfo, "capability");
if (string.Equals(capability.Value, TextRuntime.GetNonOptionalValue<string>("Attribute capability", TextRuntime.ConvertString(capabilityAttribute), capabilityAttribute)))
{
FSharpOption<string> propertyAttribute = XmlRuntime.TryGetAttribute(testSysinfo, "property");
if (string.Equals(property.Value, TextRuntime.GetNonOptionalValue<string>("Attribute property", TextRuntime.ConvertString(propertyAttribute), propertyAttribute)))
{
return string.Equals(keyOrValue.Value, sysinfoValue.Value);
}
}
}
return false;
}
}

/// <summary>
/// Identity converter needed by ConvertArray to return the raw locale elements; the other element
/// selectors below do the same for their element names.
/// </summary>
internal sealed class LocaleElementSelector
{
public LocaleElementSelector()
{
}

internal XmlElement Invoke(XmlElement t)
{
return t;
}
}

internal sealed class LocaleValidationFolder : OptimizedClosures.FSharpFunc<bool, XmlElement, bool>
{
public IEnumerable<ProxyGuidRecords.ProxyGuidStruct> comparedValues;

internal LocaleValidationFolder(IEnumerable<ProxyGuidRecords.ProxyGuidStruct> comparedValues)
{
this.comparedValues = comparedValues;
}

/// <summary>
/// Keeps the running result only when this locale validates, so a single failure makes the fold
/// false for good.
/// </summary>
public override bool Invoke(bool prevState, XmlElement nextLocale)
{
if (ProxyGuidResolver.validateLocale(nextLocale, comparedValues))
{
return prevState;
}
return false;
}
}

internal sealed class SysinfoElementSelector
{
public SysinfoElementSelector()
{
}

internal XmlElement Invoke(XmlElement t)
{
return t;
}
}

internal sealed class SysinfoValidationFolder : OptimizedClosures.FSharpFunc<bool, XmlElement, bool>
{
public IEnumerable<ProxyGuidRecords.ProxyGuidStruct> comparedValues;

internal SysinfoValidationFolder(IEnumerable<ProxyGuidRecords.ProxyGuidStruct> comparedValues)
{
this.comparedValues = comparedValues;
}

/// <summary>
/// Same all-must-hold rule as LocaleValidationFolder, applied to sysinfo children.
/// </summary>
public override bool Invoke(bool prevState, XmlElement nextSysinfo)
{
if (ProxyGuidResolver.validateSysinfo(nextSysinfo, comparedValues))
{
return prevState;
}
return false;
}
}

internal sealed class MatchElementSelector
{
public MatchElementSelector()
{
}

internal XmlElement Invoke(XmlElement t)
{
return t;
}
}

internal sealed class MatchValidationPredicate : FSharpFunc<XmlElement, bool>
{
public IEnumerable<ProxyGuidRecords.ProxyGuidStruct> comparedValues;

internal MatchValidationPredicate(IEnumerable<ProxyGuidRecords.ProxyGuidStruct> comparedValues)
{
this.comparedValues = comparedValues;
}

/// <summary>
/// Lets TryFind in findMatch test each match element with validateMatch.
/// </summary>
public override bool Invoke(XmlElement testMatch)
{
return ProxyGuidResolver.validateMatch(testMatch, comparedValues);
}
}

internal sealed class SubLocaleElementSelector
{
public SubLocaleElementSelector()
{
}

internal XmlElement Invoke(XmlElement t)
{
return t;
}
}

internal sealed class SubSysinfoElementSelector
{
public SubSysinfoElementSelector()
{
}

internal XmlElement Invoke(XmlElement t)
{
return t;
}
}

internal sealed class LocaleAttributeMatcher : FSharpFunc<ProxyGuidRecords.ProxyGuidStruct, bool>
{
public XmlElement locale;

internal LocaleAttributeMatcher(XmlElement locale)
{
this.locale = locale;
}

public override bool Invoke(ProxyGuidRecords.ProxyGuidStruct value)
{
FSharpOption<string> capability = value.capability;
FSharpOption<string> property = value.property;
// Matches on the type attribute alone; the record's value is not checked, so the record is found
// whatever value it holds.
if (capability == null && property != null)
{
FSharpOption<string> typeAttribute = XmlRuntime.TryGetAttribute(locale, "type");
if (string.Equals(property.Value, TextRuntime.GetNonOptionalValue<string>("Attribute type", TextRuntime.ConvertString(typeAttribute), typeAttribute)))
{
return true;
}
}
return false;
}
}

internal sealed class SysinfoAttributeMatcher : FSharpFunc<ProxyGuidRecords.ProxyGuidStruct, bool>
{
public XmlElement sysinfo;

internal SysinfoAttributeMatcher(XmlElement sysinfo)
{
this.sysinfo = sysinfo;
}

public override bool Invoke(ProxyGuidRecords.ProxyGuidStruct value)
{
FSharpOption<string> capability = value.capability;
FSharpOption<string> property = value.property;
// Matches on capability and property attributes alone; the value attribute is not checked.
if (capability != null && property != null)
{
FSharpOption<string> capabilityAttribute = XmlRuntime.TryGetAttribute(sysinfo, "capability");
if (string.Equals(capability.Value, TextRuntime.GetNonOptionalValue<string>("Attribute capability", TextRuntime.ConvertString(capabilityAttribute), capabilityAttribute)))
{
FSharpOption<string> propertyAttribute = XmlRuntime.TryGetAttribute(sysinfo, "property");
if (string.Equals(property.Value, TextRuntime.GetNonOptionalValue<string>("Attribute property", TextRuntime.ConvertString(propertyAttribute), propertyAttribute)))
{
return true;
}
}
}
return false;
}
}

internal sealed class SubstituteElementSelector
{
public SubstituteElementSelector()
{
}

internal XmlElement Invoke(XmlElement t)
{
return t;
}
}

internal sealed class SubstitutionFolder : OptimizedClosures.FSharpFunc<FSharpOption<string>, XmlElement, FSharpOption<string>>
{
public IEnumerable<ProxyGuidRecords.ProxyGuidStruct> comparedValues;

internal SubstitutionFolder(IEnumerable<ProxyGuidRecords.ProxyGuidStruct> comparedValues)
{
this.comparedValues = comparedValues;
}

/// <summary>
/// Threads the URL option through validateSub for each substitute element.
/// </summary>
public override FSharpOption<string> Invoke(FSharpOption<string> prevUrlOption, XmlElement nextSub)
{
return ProxyGuidResolver.validateSub(nextSub, comparedValues, prevUrlOption);
}
}

internal sealed class SubstitutionsPerformer : FSharpFunc<XmlElement, FSharpOption<string>>
{
public IEnumerable<ProxyGuidRecords.ProxyGuidStruct> resources;

internal SubstitutionsPerformer(IEnumerable<ProxyGuidRecords.ProxyGuidStruct> resources)
{
this.resources = resources;
}

public override FSharpOption<string> Invoke(XmlElement urlElement)
{
// Runs performSubs on the url element that findMatch selected.
return ProxyGuidResolver.performSubs(urlElement, resources);
}
}

internal sealed class ProxyMatchResolver : FSharpFunc<string, FSharpOption<string>>
{
public IEnumerable<ProxyGuidRecords.ProxyGuidStruct> resources;

internal ProxyMatchResolver(IEnumerable<ProxyGuidRecords.ProxyGuidStruct> resources)
{
this.resources = resources;
}

public override FSharpOption<string> Invoke(string proxyXml)
{
// Parses the downloaded text as XML. A parse failure is not caught here, unlike failures inside
// findMatch.
XmlElement proxyDocument = XmlElement.Create(new StringReader(proxyXml));
return OptionModule.Bind<XmlElement, string>(new SubstitutionsPerformer(resources), ProxyGuidResolver.findMatch(proxyDocument, resources));
}
}

internal sealed class ProxyUrlFetcher : FSharpFunc<Uri, FSharpOption<string>>
{
public IEnumerable<ProxyGuidRecords.ProxyGuidStruct> resources;
public FSharpOption<AppStateDataStore> appState;

internal ProxyUrlFetcher(IEnumerable<ProxyGuidRecords.ProxyGuidStruct> resources, FSharpOption<AppStateDataStore> appState)
{
this.resources = resources;
this.appState = appState;
}

public override FSharpOption<string> Invoke(Uri proxyUrl)
{
// Proxy settings are read from app state on every fetch.
NetworkProxy.ProxySettings proxySettings = NetworkProxyHelper.getProxySettings(appState);
ProxyMatchResolver matchResolver = new ProxyMatchResolver(resources);
FSharpAsync<FSharpOption<string>> request = ProxyGuidResolver.makeProxyGuidRequest(proxyUrl, proxySettings);
// RunSynchronously blocks the calling thread until the download finishes. A None document skips
// matching entirely.
return OptionModule.Bind<string, string>(matchResolver, FSharpAsync.RunSynchronously<FSharpOption<string>>(request, null, null));
}
}

internal sealed class ProxyUrlResolver : FSharpFunc<Uri, FSharpOption<string>>
{
public string proxyGuid;
public IEnumerable<ProxyGuidRecords.ProxyGuidStruct> resources;
public FSharpOption<AppStateDataStore> appState;

internal ProxyUrlResolver(string proxyGuid, IEnumerable<ProxyGuidRecords.ProxyGuidStruct> resources, FSharpOption<AppStateDataStore> appState)
{
this.proxyGuid = proxyGuid;
this.resources = resources;
this.appState = appState;
}

public override FSharpOption<string> Invoke(Uri baseUrl)
{
// Builds the proxy XML URL from the base URL and GUID, then fetches and resolves it; either step
// failing gives None.
return OptionModule.Bind<Uri, string>(new ProxyUrlFetcher(resources, appState), ProxyGuidResolver.createProxyUrl(baseUrl, proxyGuid));
}
}

internal sealed class ResolvedProxyResultAsync : FSharpFunc<AsyncActivation<FSharpOption<Tuple<string, string>>>, AsyncReturn>
{
public FSharpOption<Tuple<string, string>> resolveProxyGuid;

internal ResolvedProxyResultAsync(FSharpOption<Tuple<string, string>> resolveProxyGuid)
{
this.resolveProxyGuid = resolveProxyGuid;
}

public override AsyncReturn Invoke(AsyncActivation<FSharpOption<Tuple<string, string>>> ctxt)
{
// Completes at once with the already-resolved pair, or with None.
return ctxt.OnSuccess(resolveProxyGuid);
}
}

internal sealed class ResolvedProxyAsync : FSharpFunc<Unit, FSharpAsync<FSharpOption<Tuple<string, string>>>>
{
public FSharpOption<Tuple<string, string>> resolveProxyGuid;

internal ResolvedProxyAsync(FSharpOption<Tuple<string, string>> resolveProxyGuid)
{
this.resolveProxyGuid = resolveProxyGuid;
}

public override FSharpAsync<FSharpOption<Tuple<string, string>>> Invoke(Unit unitVar)
{
// Wraps the precomputed result so that each run of the delayed async reports the same value.
return AsyncPrimitives.MakeAsync<FSharpOption<Tuple<string, string>>>(new ResolvedProxyResultAsync(resolveProxyGuid));
}
}

internal sealed class BatchProxyGuidMapper : FSharpFunc<string, FSharpAsync<FSharpOption<Tuple<string, string>>>>
{
public IReaver reaver;
public FSharpOption<AppStateDataStore> appState;
public IEnumerable<ProxyGuidRecords.ProxyGuidStruct> flatProxyGuidResources;

internal BatchProxyGuidMapper(IReaver reaver, FSharpOption<AppStateDataStore> appState, IEnumerable<ProxyGuidRecords.ProxyGuidStruct> flatProxyGuidResources)
{
this.reaver = reaver;
this.appState = appState;
this.flatProxyGuidResources = flatProxyGuidResources;
}

public override FSharpAsync<FSharpOption<Tuple<string, string>>> Invoke(string rawProxy)
{
// Every GUID in a batch is resolved against the same flattened resource list and app state.
return ProxyGuidResolver.resolveProxyGuidAsync(rawProxy, flatProxyGuidResources, this.reaver, appState);
}
}

internal sealed class OptionPassThrough : FSharpFunc<FSharpOption<Tuple<string, string>>, FSharpOption<Tuple<string, string>>>
{
internal OptionPassThrough()
{
}

public override FSharpOption<Tuple<string, string>> Invoke(FSharpOption<Tuple<string, string>> x)
{
// Identity chooser: Choose keeps the Some values and drops the None ones.
return x;
}
}

internal sealed class BatchResultAsync : FSharpFunc<AsyncActivation<IEnumerable<Tuple<string, string>>>, AsyncReturn>
{
public IEnumerable<Tuple<string, string>> value;

internal BatchResultAsync(IEnumerable<Tuple<string, string>> value)
{
this.value = value;
}

public override AsyncReturn Invoke(AsyncActivation<IEnumerable<Tuple<string, string>>> ctxt)
{
return ctxt.OnSuccess(value);
}
}

internal sealed class BatchResultCollector : FSharpFunc<FSharpOption<Tuple<string, string>>[], FSharpAsync<IEnumerable<Tuple<string, string>>>>
{
internal BatchResultCollector()
{
}

public override FSharpAsync<IEnumerable<Tuple<string, string>>> Invoke(FSharpOption<Tuple<string, string>>[] results)
{
// Drops the GUIDs that failed, keeping the rest in request order. The sequence is lazy and is
// evaluated when the caller enumerates it.
IEnumerable<Tuple<string, string>> resolved = SeqModule.Choose<FSharpOption<Tuple<string, string>>, Tuple<string, string>>(new OptionPassThrough(), results);
return AsyncPrimitives.MakeAsync<IEnumerable<Tuple<string, string>>>(new BatchResultAsync(resolved));
}
}

internal sealed class BatchBindAsync : FSharpFunc<AsyncActivation<IEnumerable<Tuple<string, string>>>, AsyncReturn>
{
public FSharpAsync<FSharpOption<Tuple<string, string>>[]> computation;
public FSharpFunc<FSharpOption<Tuple<string, string>>[], FSharpAsync<IEnumerable<Tuple<string, string>>>> binder;

internal BatchBindAsync(FSharpAsync<FSharpOption<Tuple<string, string>>[]> computation, FSharpFunc<FSharpOption<Tuple<string, string>>[], FSharpAsync<IEnumerable<Tuple<string, string>>>> binder)
{
this.computation = computation;
this.binder = binder;
}

public override AsyncReturn Invoke(AsyncActivation<IEnumerable<Tuple<string, string>>> ctxt)
{
// Waits for the parallel array and then continues with BatchResultCollector.
return AsyncPrimitives.Bind<IEnumerable<Tuple<string, string>>, FSharpOption<Tuple<string, string>>[]>(ctxt, computation, binder);
}
}

internal sealed class BatchProxyGuidResolution : FSharpFunc<Unit, FSharpAsync<IEnumerable<Tuple<string, string>>>>
{
public ProxyGuidRecords.ProxyGuidResources proxyGuidResources;
public FSharpList<string> guidsToResolve;
public IReaver reaver;
public FSharpOption<AppStateDataStore> appState;

internal BatchProxyGuidResolution(ProxyGuidRecords.ProxyGuidResources proxyGuidResources, FSharpList<string> guidsToResolve, IReaver reaver, FSharpOption<AppStateDataStore> appState)
{
this.proxyGuidResources = proxyGuidResources;
this.guidsToResolve = guidsToResolve;
this.reaver = reaver;
this.appState = appState;
}

public override FSharpAsync<IEnumerable<Tuple<string, string>>> Invoke(Unit unitVar)
{
// Resources are flattened each time this delayed async runs, so environment values gathered
// beforehand are shared by all GUIDs in the batch.
IEnumerable<ProxyGuidRecords.ProxyGuidStruct> flatResources = ProxyGuidResolver.flattenProxyGuidResources(proxyGuidResources);
// Maps each GUID to its own resolution async and combines them with Async.Parallel, which waits
// for all of them and returns the results in the same order as the input.
FSharpAsync<FSharpOption<Tuple<string, string>>[]> parallelResolution = FSharpAsync.Parallel<FSharpOption<Tuple<string, string>>>(SeqModule.Map<string, FSharpAsync<FSharpOption<Tuple<string, string>>>>(new BatchProxyGuidMapper(this.reaver, appState, flatResources), guidsToResolve));
FSharpFunc<FSharpOption<Tuple<string, string>>[], FSharpAsync<IEnumerable<Tuple<string, string>>>> collectResults = new BatchResultCollector();
return AsyncPrimitives.MakeAsync<IEnumerable<Tuple<string, string>>>(new BatchBindAsync(parallelResolution, collectResults));
}
}
}
