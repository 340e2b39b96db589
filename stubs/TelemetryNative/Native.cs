// Stand-in for the native C++ "Common" and telemetry libraries that the SWIG bindings of parts 027
// and 028 call (the DLLs are not in the commit). Native objects are plain managed objects reached
// through GCHandle pointers; strings cross as UTF-16 buffers that DeleteArrayMemory frees.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace TelemetryNative
{
    /// <summary>Pointer table: every IntPtr handed to the bindings is a GCHandle.</summary>
    public static class H
    {
        public static IntPtr New(object o) => o == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(o));

        /// <summary>A pointer into an object owned by another one: the bindings never delete it.</summary>
        public static IntPtr Borrow(object o) => o == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(o, GCHandleType.Weak));

        public static object Get(IntPtr p) => p == IntPtr.Zero ? null : GCHandle.FromIntPtr(p).Target;
        public static object Get(HandleRef p) => Get(p.Handle);
        public static T Get<T>(HandleRef p) where T : class => (T)Get(p.Handle);

        public static void Free(HandleRef p) => Free(p.Handle);
        public static void Free(IntPtr p) { if (p != IntPtr.Zero) GCHandle.FromIntPtr(p).Free(); }

        public static IntPtr Str(object s) => s == null ? IntPtr.Zero : Marshal.StringToHGlobalUni((string)s);
        public static void FreeStr(IntPtr p) { if (p != IntPtr.Zero) Marshal.FreeHGlobal(p); }

        /// <summary>The copy a by-value native return hands out: containers and records are cloned.</summary>
        public static object Copy(object o)
        {
            switch (o)
            {
                case Rec r: return r.Clone();
                case IDictionary d:
                    var m = (IDictionary)Activator.CreateInstance(o.GetType());
                    foreach (DictionaryEntry e in d) m.Add(e.Key, Copy(e.Value));
                    return m;
                case IList l:
                    var n = (IList)Activator.CreateInstance(o.GetType());
                    foreach (var x in l) n.Add(Copy(x));
                    return n;
                default: return o;
            }
        }

        public static IntPtr NewCopy(object o) => New(Copy(o));
        public static IntPtr NewCopy(HandleRef p) => New(Copy(Get(p)));

        /// <summary>
        /// Runs a managed override (SWIG director) with temporary pointers to its arguments; a pointer
        /// it returns is read (copied) before those are freed.
        /// </summary>
        public static object Call(Delegate d, params object[] args)
        {
            var ptrs = new object[args.Length];
            for (int i = 0; i < args.Length; i++) ptrs[i] = New(args[i]);
            try { var r = d.DynamicInvoke(ptrs); return r is IntPtr p ? Copy(Get(p)) : r; }
            catch (System.Reflection.TargetInvocationException e) { throw e.InnerException; }
            finally { foreach (IntPtr p in ptrs) Free(p); }
        }
    }

    /// <summary>std::map with string keys: ordinal order, as the native map sorts.</summary>
    public class StrMap<V> : SortedDictionary<string, V>
    {
        public StrMap() : base(StringComparer.Ordinal) { }
    }

    /// <summary>A native optional. Immutable, so copies may share it.</summary>
    public sealed class Opt
    {
        public static readonly Opt None = new Opt(null, false);
        public readonly object Value;
        public readonly bool Present;
        Opt(object value, bool present) { Value = value; Present = present; }
        public static Opt Of(object v) => new Opt(v, true);

        /// <summary>An optional argument: a null wrapper reads as none.</summary>
        public static Opt Arg(HandleRef p) => (Opt)H.Get(p) ?? None;
        public object Or(object fallback) => Present ? Value : fallback;
    }

    /// <summary>A native record or struct: named fields in declaration order.</summary>
    public sealed class Rec
    {
        public readonly string Kind;
        readonly List<KeyValuePair<string, object>> fields = new List<KeyValuePair<string, object>>();

        public Rec(string kind, params object[] namesAndValues)
        {
            Kind = kind;
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2) this[(string)namesAndValues[i]] = namesAndValues[i + 1];
        }

        public IEnumerable<KeyValuePair<string, object>> Fields => fields;

        public object this[string name]
        {
            get { foreach (var f in fields) if (f.Key == name) return f.Value; return null; }
            set
            {
                int i = fields.FindIndex(f => f.Key == name);
                if (i < 0) fields.Add(new KeyValuePair<string, object>(name, value));
                else fields[i] = new KeyValuePair<string, object>(name, value);
            }
        }

        public Rec Clone()
        {
            var r = new Rec(Kind);
            foreach (var f in fields) r[f.Key] = H.Copy(f.Value);
            return r;
        }

        public static ulong NowMs() => (ulong)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
    }

    /// <summary>The JSON text a record is stored and uploaded as.</summary>
    public static class Json
    {
        public static string Write(object o)
        {
            var sb = new StringBuilder();
            Write(sb, o);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object o)
        {
            switch (o)
            {
                case null: sb.Append("null"); break;
                case Opt opt: Write(sb, opt.Present ? opt.Value : null); break;
                case string s: Str(sb, s); break;
                case bool b: sb.Append(b ? "true" : "false"); break;
                case Rec r:
                    sb.Append('{');
                    Str(sb, "type"); sb.Append(':'); Str(sb, r.Kind);
                    foreach (var f in r.Fields) { sb.Append(','); Str(sb, f.Key); sb.Append(':'); Write(sb, f.Value); }
                    sb.Append('}');
                    break;
                case IDictionary d:
                    sb.Append('{');
                    bool first = true;
                    foreach (DictionaryEntry e in d)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        Str(sb, Convert.ToString(e.Key, CultureInfo.InvariantCulture)); sb.Append(':'); Write(sb, e.Value);
                    }
                    sb.Append('}');
                    break;
                case List<byte> bytes: Str(sb, Convert.ToBase64String(bytes.ToArray())); break;
                case byte[] raw: Str(sb, Convert.ToBase64String(raw)); break;
                case IList l:
                    sb.Append('[');
                    for (int i = 0; i < l.Count; i++) { if (i > 0) sb.Append(','); Write(sb, l[i]); }
                    sb.Append(']');
                    break;
                case IFormattable n: sb.Append(n.ToString(null, CultureInfo.InvariantCulture)); break;
                default: Str(sb, o.ToString()); break;
            }
        }

        static void Str(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.AppendFormat("\\u{0:x4}", (int)c);
                else sb.Append(c);
            }
            sb.Append('"');
        }
    }
}
