// Stand-in for the PINVOKE class of the native "Common" library (part 027's SWIG module): the
// entry points the bindings call, over managed values kept in memory (see Native.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using TelemetryNative;

namespace Common
{
    public static class CommonDotNet
    {
        /// <summary>A native error, queued for the binding to throw after the call returns.</summary>
        public class SWIGPendingException
        {
            [ThreadStatic] static Exception pending;
            public static bool Pending => pending != null;
            public static void Set(Exception e) => pending = e;
            public static Exception Retrieve() { var e = pending; pending = null; return e; }
        }

        static T Try<T>(Func<T> f)
        {
            try { return f(); }
            catch (Exception e) { SWIGPendingException.Set(e); return default(T); }
        }

        static void Try(Action f)
        {
            try { f(); }
            catch (Exception e) { SWIGPendingException.Set(e); }
        }

        public static void DeleteArrayMemory(HandleRef m) => H.FreeStr(m.Handle);

        // Optionals: a pointer to an immutable Opt.
        static IntPtr Some(object v) => H.New(Opt.Of(v));
        static IntPtr None() => H.New(Opt.None);
        static bool IsPresent(HandleRef p) => Opt.Arg(p).Present;
        static T Value<T>(HandleRef p) => (T)Opt.Arg(p).Value;
        static IntPtr MakeCopyOf(HandleRef map) => Some(H.Copy(H.Get(map)));

        public static IntPtr new_optionalBool() => None();
        public static IntPtr optionalBool_none() => None();
        public static IntPtr optionalBool_makeOptional(bool v) => Some(v);
        public static bool optionalBool_isPresent(HandleRef p) => IsPresent(p);
        public static bool optionalBool_get(HandleRef p) => Value<bool>(p);
        public static void delete_optionalBool(HandleRef p) => H.Free(p);

        public static IntPtr new_optionalInt() => None();
        public static IntPtr optionalInt_none() => None();
        public static IntPtr optionalInt_makeOptional(int v) => Some(v);
        public static bool optionalInt_isPresent(HandleRef p) => IsPresent(p);
        public static int optionalInt_get(HandleRef p) => Value<int>(p);
        public static void delete_optionalInt(HandleRef p) => H.Free(p);

        public static IntPtr new_optionalInt64() => None();
        public static IntPtr optionalInt64_none() => None();
        public static IntPtr optionalInt64_makeOptional(long v) => Some(v);
        public static bool optionalInt64_isPresent(HandleRef p) => IsPresent(p);
        public static long optionalInt64_get(HandleRef p) => Value<long>(p);
        public static void delete_optionalInt64(HandleRef p) => H.Free(p);

        public static IntPtr new_optionalUint32() => None();
        public static IntPtr optionalUint32_none() => None();
        public static IntPtr optionalUint32_makeOptional(uint v) => Some(v);
        public static bool optionalUint32_isPresent(HandleRef p) => IsPresent(p);
        public static uint optionalUint32_get(HandleRef p) => Value<uint>(p);
        public static void delete_optionalUint32(HandleRef p) => H.Free(p);

        public static IntPtr new_optionalString() => None();
        public static IntPtr optionalString_none() => None();
        public static IntPtr optionalString_makeOptional(string v) => Some(v);
        public static bool optionalString_isPresent(HandleRef p) => IsPresent(p);
        public static IntPtr optionalString_get(HandleRef p) => H.Str(Value<string>(p));
        public static void delete_optionalString(HandleRef p) => H.Free(p);

        // Durations and time points cross as whole milliseconds (since 1970 for time points).
        public static IntPtr new_optionalChronoMilliseconds() => None();
        public static IntPtr optionalChronoMilliseconds_none() => None();
        public static IntPtr optionalChronoMilliseconds_makeOptional(ulong ms) => Some(ms);
        public static bool optionalChronoMilliseconds_isPresent(HandleRef p) => IsPresent(p);
        public static ulong optionalChronoMilliseconds_get(HandleRef p) => Value<ulong>(p);
        public static void delete_optionalChronoMilliseconds(HandleRef p) => H.Free(p);

        public static IntPtr new_optionalChronoTimePoint() => None();
        public static IntPtr optionalChronoTimePoint_none() => None();
        public static IntPtr optionalChronoTimePoint_makeOptional(ulong ms) => Some(ms);
        public static bool optionalChronoTimePoint_isPresent(HandleRef p) => IsPresent(p);
        public static ulong optionalChronoTimePoint_get(HandleRef p) => Value<ulong>(p);
        public static void delete_optionalChronoTimePoint(HandleRef p) => H.Free(p);

        public static IntPtr new_optionalChronoSystemClockTimePoint() => None();
        public static IntPtr optionalChronoSystemClockTimePoint_none() => None();
        public static IntPtr optionalChronoSystemClockTimePoint_makeOptional(ulong ms) => Some(ms);
        public static bool optionalChronoSystemClockTimePoint_isPresent(HandleRef p) => IsPresent(p);
        public static ulong optionalChronoSystemClockTimePoint_get(HandleRef p) => Value<ulong>(p);
        public static void delete_optionalChronoSystemClockTimePoint(HandleRef p) => H.Free(p);

        public static IntPtr new_optionalMapStringString() => None();
        public static IntPtr optionalMapStringString_none() => None();
        public static IntPtr optionalMapStringString_makeOptional(HandleRef map) => MakeCopyOf(map);
        public static bool optionalMapStringString_isPresent(HandleRef p) => IsPresent(p);
        public static IntPtr optionalMapStringString_get(HandleRef p) => H.NewCopy(Value<StrMap<string>>(p));
        public static void delete_optionalMapStringString(HandleRef p) => H.Free(p);

        public static IntPtr new_optionalMapStringSeconds() => None();
        public static IntPtr optionalMapStringSeconds_none() => None();
        public static IntPtr optionalMapStringSeconds_makeOptional(HandleRef map) => MakeCopyOf(map);
        public static bool optionalMapStringSeconds_isPresent(HandleRef p) => IsPresent(p);
        public static IntPtr optionalMapStringSeconds_get(HandleRef p) => H.NewCopy(Value<StrMap<ulong>>(p));
        public static void delete_optionalMapStringSeconds(HandleRef p) => H.Free(p);

        // Maps: SWIG's std::map wrappers. Add refuses an existing key, a missing key is an error.
        static V Item<K, V>(HandleRef p, K key)
        {
            var m = H.Get<IDictionary<K, V>>(p);
            if (!m.TryGetValue(key, out V v)) throw new KeyNotFoundException("key not found");
            return v;
        }

        static void AddNew<K, V>(HandleRef p, K key, V v)
        {
            var m = H.Get<IDictionary<K, V>>(p);
            if (m.ContainsKey(key)) throw new ArgumentException("key already exists");
            m.Add(key, v);
        }

        static IntPtr Iterator<K, V>(HandleRef p) => H.New(new Queue<K>(H.Get<IDictionary<K, V>>(p).Keys));
        static K NextKey<K>(IntPtr it) => ((Queue<K>)H.Get(it)).Dequeue();

        public static IntPtr new_MapStringString__SWIG_0() => H.New(new StrMap<string>());
        public static IntPtr new_MapStringString__SWIG_1(HandleRef other) => Try(() => H.NewCopy(other));
        public static uint MapStringString_size(HandleRef p) => (uint)H.Get<StrMap<string>>(p).Count;
        public static bool MapStringString_empty(HandleRef p) => H.Get<StrMap<string>>(p).Count == 0;
        public static void MapStringString_Clear(HandleRef p) => H.Get<StrMap<string>>(p).Clear();
        public static IntPtr MapStringString_getitem(HandleRef p, string key) => Try(() => H.Str(Item<string, string>(p, key)));
        public static void MapStringString_setitem(HandleRef p, string key, string x) => H.Get<StrMap<string>>(p)[key] = x;
        public static bool MapStringString_ContainsKey(HandleRef p, string key) => H.Get<StrMap<string>>(p).ContainsKey(key);
        public static void MapStringString_Add(HandleRef p, string key, string val) => Try(() => AddNew(p, key, val));
        public static bool MapStringString_Remove(HandleRef p, string key) => H.Get<StrMap<string>>(p).Remove(key);
        public static IntPtr MapStringString_create_iterator_begin(HandleRef p) => Iterator<string, string>(p);
        public static IntPtr MapStringString_get_next_key(HandleRef p, IntPtr it) => H.Str(NextKey<string>(it));
        public static void MapStringString_destroy_iterator(HandleRef p, IntPtr it) => H.Free(it);
        public static void delete_MapStringString(HandleRef p) => H.Free(p);

        public static IntPtr new_MapStringChronoSeconds__SWIG_0() => H.New(new StrMap<ulong>());
        public static IntPtr new_MapStringChronoSeconds__SWIG_1(HandleRef other) => Try(() => H.NewCopy(other));
        public static uint MapStringChronoSeconds_size(HandleRef p) => (uint)H.Get<StrMap<ulong>>(p).Count;
        public static bool MapStringChronoSeconds_empty(HandleRef p) => H.Get<StrMap<ulong>>(p).Count == 0;
        public static void MapStringChronoSeconds_Clear(HandleRef p) => H.Get<StrMap<ulong>>(p).Clear();
        public static ulong MapStringChronoSeconds_getitem(HandleRef p, string key) => Try(() => Item<string, ulong>(p, key));
        public static void MapStringChronoSeconds_setitem(HandleRef p, string key, ulong seconds) => H.Get<StrMap<ulong>>(p)[key] = seconds;
        public static bool MapStringChronoSeconds_ContainsKey(HandleRef p, string key) => H.Get<StrMap<ulong>>(p).ContainsKey(key);
        public static void MapStringChronoSeconds_Add(HandleRef p, string key, ulong seconds) => Try(() => AddNew(p, key, seconds));
        public static bool MapStringChronoSeconds_Remove(HandleRef p, string key) => H.Get<StrMap<ulong>>(p).Remove(key);
        public static IntPtr MapStringChronoSeconds_create_iterator_begin(HandleRef p) => Iterator<string, ulong>(p);
        public static IntPtr MapStringChronoSeconds_get_next_key(HandleRef p, IntPtr it) => H.Str(NextKey<string>(it));
        public static void MapStringChronoSeconds_destroy_iterator(HandleRef p, IntPtr it) => H.Free(it);
        public static void delete_MapStringChronoSeconds(HandleRef p) => H.Free(p);

        public static IntPtr new_MapUint32VectorUint8__SWIG_0() => H.New(new SortedDictionary<uint, List<byte>>());
        public static IntPtr new_MapUint32VectorUint8__SWIG_1(HandleRef other) => Try(() => H.NewCopy(other));
        public static uint MapUint32VectorUint8_size(HandleRef p) => (uint)H.Get<SortedDictionary<uint, List<byte>>>(p).Count;
        public static bool MapUint32VectorUint8_empty(HandleRef p) => H.Get<SortedDictionary<uint, List<byte>>>(p).Count == 0;
        public static void MapUint32VectorUint8_Clear(HandleRef p) => H.Get<SortedDictionary<uint, List<byte>>>(p).Clear();
        public static IntPtr MapUint32VectorUint8_getitem(HandleRef p, uint key) => Try(() => H.Borrow(Item<uint, List<byte>>(p, key)));
        public static void MapUint32VectorUint8_setitem(HandleRef p, uint key, HandleRef x) => H.Get<SortedDictionary<uint, List<byte>>>(p)[key] = (List<byte>)H.Copy(H.Get(x));
        public static bool MapUint32VectorUint8_ContainsKey(HandleRef p, uint key) => H.Get<SortedDictionary<uint, List<byte>>>(p).ContainsKey(key);
        public static void MapUint32VectorUint8_Add(HandleRef p, uint key, HandleRef val) => Try(() => AddNew(p, key, (List<byte>)H.Copy(H.Get(val))));
        public static bool MapUint32VectorUint8_Remove(HandleRef p, uint key) => H.Get<SortedDictionary<uint, List<byte>>>(p).Remove(key);
        public static IntPtr MapUint32VectorUint8_create_iterator_begin(HandleRef p) => Iterator<uint, List<byte>>(p);
        public static uint MapUint32VectorUint8_get_next_key(HandleRef p, IntPtr it) => NextKey<uint>(it);
        public static void MapUint32VectorUint8_destroy_iterator(HandleRef p, IntPtr it) => H.Free(it);
        public static void delete_MapUint32VectorUint8(HandleRef p) => H.Free(p);

        // Vectors (std::vector<uint8_t>, std::vector<uint32_t>, std::vector<std::wstring>).
        public static IntPtr new_VectorUint8() => H.New(new List<byte>());
        public static uint VectorUint8_size(HandleRef p) => (uint)H.Get<List<byte>>(p).Count;
        public static byte VectorUint8_getitem(HandleRef p, int i) => Try(() => H.Get<List<byte>>(p)[i]);
        public static void VectorUint8_Add(HandleRef p, byte x) => H.Get<List<byte>>(p).Add(x);
        public static void delete_VectorUint8(HandleRef p) => H.Free(p);

        public static IntPtr new_VectorUint32() => H.New(new List<uint>());
        public static uint VectorUint32_size(HandleRef p) => (uint)H.Get<List<uint>>(p).Count;
        public static uint VectorUint32_getitem(HandleRef p, int i) => Try(() => H.Get<List<uint>>(p)[i]);
        public static void VectorUint32_Add(HandleRef p, uint x) => H.Get<List<uint>>(p).Add(x);
        public static void delete_VectorUint32(HandleRef p) => H.Free(p);

        public static IntPtr new_String_Vector() => H.New(new List<string>());
        public static uint String_Vector_size(HandleRef p) => (uint)H.Get<List<string>>(p).Count;
        public static IntPtr String_Vector_getitem(HandleRef p, int i) => Try(() => H.Str(H.Get<List<string>>(p)[i]));
        public static void String_Vector_Add(HandleRef p, string x) => H.Get<List<string>>(p).Add(x);
        public static void delete_String_Vector(HandleRef p) => H.Free(p);

        // std::shared_future<optional<map<string, seconds>>>: get() waits for the value.
        public static IntPtr SharedFutureOptionalMapStringSeconds_get(HandleRef p) => Try(() => H.New(H.Get<System.Threading.Tasks.Task<Opt>>(p).Result));
        public static void delete_SharedFutureOptionalMapStringSeconds(HandleRef p) => H.Free(p);

        // Languages: the constants in enum order, named by their code ("zh-cn" for zh_cn). The user
        // default set here answers the user kinds (USER_DEFAULT, UI_USER_DEFAULT, UI_USER_PREFERRED);
        // the rest come from the cultures of the process.
        static readonly string[] Codes =
        {
            "en", "ar", "cs", "da", "de", "el", "es", "fr", "he", "hu", "it", "ja", "ko", "nl", "pl", "pt", "ru", "sl",
            "sv", "tr", "zh-cn", "zh-tw", "nil", "zh", "nb", "fi", "pt-pt"
        };
        const int Undefined = 27;
        static int? userDefault;

        static IntPtr Lang(int v) => H.New((object)v);
        static int LangOf(HandleRef p) => (int)H.Get(p);
        static int ByString(string value, bool caseMatters)
        {
            int i = Array.FindIndex(Codes, c => string.Equals(c, value, caseMatters ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));
            return i >= 0 ? i : Undefined;
        }

        static int FromCulture(CultureInfo c)
        {
            int i = ByString(c.Name, false);
            return i != Undefined ? i : ByString(c.TwoLetterISOLanguageName, false);
        }

        public static IntPtr new_Language__SWIG_0(int v) => Lang(v);
        public static IntPtr new_Language__SWIG_1() => Lang(Undefined);
        public static IntPtr new_Language__SWIG_2(string value) => Try(() =>
            ByString(value, false) != Undefined ? Lang(ByString(value, false)) : throw new ArgumentException("unknown language '" + value + "'"));
        public static int Language_enumValue(HandleRef p) => LangOf(p);
        public static uint Language_value(HandleRef p) => (uint)LangOf(p);
        public static uint Language_constantCount() => (uint)Codes.Length;
        public static IntPtr Language_getConstantByIndex(uint index) => Lang(index < Codes.Length ? (int)index : Undefined);
        public static IntPtr Language_getConstantByString__SWIG_0(string value, bool caseMatters) => Lang(ByString(value, caseMatters));
        public static IntPtr Language_getConstantByString__SWIG_1(string value) => Lang(ByString(value, true));
        public static IntPtr Language_stringValue(HandleRef p) => H.Str(LangOf(p) < Codes.Length ? Codes[LangOf(p)] : "");
        public static IntPtr Language_toString(HandleRef p) => Language_stringValue(p);
        public static IntPtr Language_getDefaultLang(int type) =>
            Lang(type % 20 == 10 && userDefault.HasValue ? userDefault.Value
                 : FromCulture(type >= 30 ? CultureInfo.CurrentUICulture : CultureInfo.CurrentCulture));
        public static void Language_setUserDefaultLang(HandleRef lang) => Try(() =>
            userDefault = LangOf(lang) < Codes.Length ? LangOf(lang) : throw new ArgumentException("undefined language"));
        public static bool Language_UILanguagesSupported() => true;
        public static void delete_Language(HandleRef p) => H.Free(p);

        public static IntPtr Language_en() => Lang(0);
        public static IntPtr Language_ar() => Lang(1);
        public static IntPtr Language_cs() => Lang(2);
        public static IntPtr Language_da() => Lang(3);
        public static IntPtr Language_de() => Lang(4);
        public static IntPtr Language_el() => Lang(5);
        public static IntPtr Language_es() => Lang(6);
        public static IntPtr Language_fr() => Lang(7);
        public static IntPtr Language_he() => Lang(8);
        public static IntPtr Language_hu() => Lang(9);
        public static IntPtr Language_it() => Lang(10);
        public static IntPtr Language_ja() => Lang(11);
        public static IntPtr Language_ko() => Lang(12);
        public static IntPtr Language_nl() => Lang(13);
        public static IntPtr Language_pl() => Lang(14);
        public static IntPtr Language_pt() => Lang(15);
        public static IntPtr Language_ru() => Lang(16);
        public static IntPtr Language_sl() => Lang(17);
        public static IntPtr Language_sv() => Lang(18);
        public static IntPtr Language_tr() => Lang(19);
        public static IntPtr Language_zh_cn() => Lang(20);
        public static IntPtr Language_zh_tw() => Lang(21);
        public static IntPtr Language_nil() => Lang(22);
        public static IntPtr Language_zh() => Lang(23);
        public static IntPtr Language_nb() => Lang(24);
        public static IntPtr Language_fi() => Lang(25);
        public static IntPtr Language_pt_pt() => Lang(26);

        public static IntPtr new_LanguageList() => H.New(new List<int>());
        public static uint LanguageList_size(HandleRef p) => (uint)H.Get<List<int>>(p).Count;
        public static IntPtr LanguageList_get(HandleRef p, uint idx) => Lang(H.Get<List<int>>(p)[(int)idx]);
        public static void LanguageList_add(HandleRef p, HandleRef lang) => Try(() => H.Get<List<int>>(p).Add(LangOf(lang)));
        public static void delete_LanguageList(HandleRef p) => H.Free(p);
    }
}
