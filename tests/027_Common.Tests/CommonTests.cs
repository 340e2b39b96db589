/*
 * Exercises the Common wrapper types by creating values and reading them back through the same
 * wrappers. Optional containers must round-trip strings, integers, time spans and time points,
 * with fixed rules for units and ownership. Map types must act as key-ordered dictionaries that
 * raise the usual .NET exceptions. Language constants must be found by code, by index and through
 * the user default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Xunit;

public class OptionalTests
{
    [Fact]
    public void OptionalsRoundTripTheirValues()
    {
        Assert.Equal("grüße", optionalString.makeOptional("grüße").get());
        Assert.False(optionalString.none().isPresent());
        Assert.False(new optionalBool().isPresent());
        Assert.Equal(-5, optionalInt.makeOptional(-5).get());
        Assert.Equal(long.MinValue, optionalInt64.makeOptional(long.MinValue).get());
        Assert.Equal(uint.MaxValue, optionalUint32.makeOptional(uint.MaxValue).get());
        // 15007000 ticks is 1500.7 ms; expecting exactly 1500 ms means the sub-millisecond part is
        // dropped, not rounded (rounding would give 1501).
        Assert.Equal(TimeSpan.FromMilliseconds(1500), optionalChronoMilliseconds.makeOptional(TimeSpan.FromTicks(15007000)).get());

        var at = new DateTime(2024, 2, 29, 13, 5, 7, 250, DateTimeKind.Utc);
        var back = optionalChronoTimePoint.makeOptional(at).get();
        // A UTC input comes back with Kind Local but as the same instant, so callers must compare
        // through ToUniversalTime.
        Assert.Equal(DateTimeKind.Local, back.Kind);
        Assert.Equal(at, back.ToUniversalTime());
        // The system-clock variant is given local time and must also hand back the same instant.
        Assert.Equal(at, optionalChronoSystemClockTimePoint.makeOptional(at.ToLocalTime()).get().ToUniversalTime());
    }

    [Fact]
    public void OptionalMapsHoldTheirOwnCopy()
    {
        var map = new MapStringString();
        map.Add("model", "X1");
        var opt = optionalMapStringString.makeOptional(map);
        // Changing the source map after makeOptional must not reach the stored value, and adding
        // to the map returned by get must not write back, so the optional is expected to copy on
        // the way in and on the way out.
        map["model"] = "changed";
        var copy = opt.get();
        copy.Add("os", "10");
        Assert.Equal(new[] { "model" }, opt.get().Keys.ToArray());
        Assert.Equal("X1", opt.get()["model"]);

        var seconds = new MapStringChronoSeconds();
        seconds.Add("Click", TimeSpan.FromSeconds(90.9));
        // 90.9 s is expected back as 90 s: only whole seconds are kept, and the fraction is
        // dropped.
        Assert.Equal(TimeSpan.FromSeconds(90), optionalMapStringSeconds.makeOptional(seconds).get()["Click"]);
    }
}

public class MapTests
{
    [Fact]
    public void StringMapWorksAsADictionary()
    {
        var map = new MapStringString();
        map.Add("b", "2");
        map["a"] = "1";
        map.Add(new KeyValuePair<string, string>("c", "3"));
        Assert.Equal(3, map.Count);
        // Entries were added as b, a, c, yet enumeration yields a, b, c, so the map enumerates in
        // key order rather than insertion order.
        Assert.Equal(new[] { "a", "b", "c" }, map.Select(kv => kv.Key).ToArray());
        Assert.True(map.TryGetValue("b", out var b) && b == "2");
        Assert.False(map.TryGetValue("z", out _));
        Assert.True(map.Remove("b"));
        Assert.False(map.ContainsKey("b"));
        Assert.Equal(new[] { "1", "3" }, map.Values.ToArray());
        // The copy constructor must give an independent map: clearing the source leaves the copy's
        // 2 entries.
        var copy = new MapStringString(map);
        map.Clear();
        Assert.True(map.empty());
        Assert.Equal(2, copy.Count);
    }

    [Fact]
    public void MapErrorsComeBackAsExceptions()
    {
        var map = new MapStringString();
        map.Add("k", "v");
        // A duplicate Add surfaces as ArgumentException, and a missing indexer key as
        // KeyNotFoundException, as with a .NET Dictionary.
        Assert.Throws<ArgumentException>(() => map.Add("k", "w"));
        Assert.Throws<KeyNotFoundException>(() => map["missing"]);
        Assert.Equal("v", map["k"]);
        var seconds = new MapStringChronoSeconds();
        Assert.Throws<KeyNotFoundException>(() => seconds["missing"]);
    }

    [Fact]
    public void PairLookupsOfAMissingKeyAnswerFalse()
    {
        var seconds = new MapStringChronoSeconds();
        seconds.Add("Click", TimeSpan.FromSeconds(5));
        // The pair forms of Contains and Remove with an absent key return false instead of
        // throwing, even on an empty map.
        Assert.False(seconds.Contains(new KeyValuePair<string, TimeSpan>("missing", TimeSpan.FromSeconds(5))));
        Assert.False(seconds.Remove(new KeyValuePair<string, TimeSpan>("missing", TimeSpan.FromSeconds(5))));
        Assert.True(seconds.Contains(new KeyValuePair<string, TimeSpan>("Click", TimeSpan.FromSeconds(5))));

        var strings = new MapStringString();
        Assert.False(strings.Contains(new KeyValuePair<string, string>("missing", "v")));
        var batches = new MapUint32VectorUint8();
        Assert.False(batches.Remove(new KeyValuePair<uint, VectorUint8>(7, new VectorUint8())));
    }

    [Fact]
    public void UploadBatchMapHoldsByteVectors()
    {
        var batch = new MapUint32VectorUint8();
        batch.Add(7, new VectorUint8(new byte[] { 1, 2, 3 }));
        batch.Add(3, new VectorUint8(new byte[] { 9 }));
        // Added as 7 then 3, the keys come back as 3, 7, again in key order.
        Assert.Equal(new uint[] { 3, 7 }, batch.Keys.ToArray());
        Assert.Equal(new byte[] { 1, 2, 3 }, batch[7].ToArray());
        // Unlike the optional map, the indexer is expected to hand out the stored vector itself,
        // so Add through it grows the entry from 3 to 4 bytes.
        batch[7].Add(4);
        Assert.Equal(4, batch[7].Count);
        Assert.Throws<KeyNotFoundException>(() => batch[1]);
    }
}

public class LanguageTests
{
    [Fact]
    public void LanguagesAreFoundByCodeAndTheUserDefaultSticks()
    {
        var zh = Language.getConstantByString("zh-cn");
        Assert.Equal(Language.Language_ENUM.zh_cn_VAL, zh.enumValue());
        Assert.Equal("zh-cn", zh.stringValue());
        // With true the upper-case code finds nothing (Language_UNDEFINED); with false it matches,
        // so the flag decides whether case matters.
        Assert.Equal(Language.Language_ENUM.Language_UNDEFINED, Language.getConstantByString("ZH-CN", true).enumValue());
        Assert.Equal(Language.Language_ENUM.zh_cn_VAL, Language.getConstantByString("ZH-CN", false).enumValue());
        // 27 constants indexed from 0, so index 26 is the last one and holds pt-pt.
        Assert.Equal(27u, Language.constantCount());
        Assert.Equal("pt-pt", Language.getConstantByIndex(26).stringValue());
        // An unknown code passed to the constructor throws ArgumentException rather than yielding
        // an undefined value.
        Assert.Throws<ArgumentException>(() => new Language("xx"));

        // The user default is set through a static call and must then be what USER_DEFAULT
        // returns.
        Language.setUserDefaultLang(Language.de());
        Assert.Equal(Language.Language_ENUM.de_VAL, Language.getDefaultLang(Language.DefaultType.USER_DEFAULT).enumValue());

        // LanguageList counts with a uint size and reads back with a zero-based get.
        var list = new LanguageList();
        list.add(Language.fr());
        Assert.Equal(1u, list.size());
        Assert.Equal("fr", list.get(0).stringValue());
    }
}
