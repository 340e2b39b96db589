/*
 * Resolves assemblies the runtime cannot find by serving them from deflate-compressed manifest
 * resources embedded in the executing assembly. Attach hooks ResolveAssembly onto the current
 * AppDomain's AssemblyResolve event. Each request first checks assemblies already loaded in the
 * domain by name and culture. If none matches, it looks up the lowercased, culture-prefixed name
 * in the resource map and decompresses that resource into memory. Names no resource can satisfy
 * are remembered in a lock-guarded cache, so later requests for them return null at once.
 */
namespace Costura
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;

    static class AssemblyLoader
    {
        /// <summary>
        /// Guards only nullCache, because the resolve event can be raised on several threads at
        /// once; the name maps are filled in the static constructor and only read afterwards.
        /// </summary>
        readonly static object nullCacheLock = new object();
        /// <summary>
        /// Keys are full display names as given in ResolveEventArgs.Name; the value is always true,
        /// and only the key's presence matters.
        /// </summary>
        readonly static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        readonly static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Nothing is added to this map here, so symbol lookups find no entry and Assembly.Load is
        /// called without symbol data.
        /// </summary>
        readonly static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Keys must be lowercase, since ReadFromEmbeddedResources lowercases the requested name
        /// before the lookup.
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("libcommondotnetshared", "costura.libcommondotnetshared.dll.compressed");
            assemblyNames.Add("libtelemetrydotnetshared", "costura.libtelemetrydotnetshared.dll.compressed");
            assemblyNames.Add("microsoft.win32.taskscheduler", "costura.microsoft.win32.taskscheduler.dll.compressed");
            assemblyNames.Add("nlog", "costura.nlog.dll.compressed");
        }
        /// <summary>
        /// A null culture maps to the empty string, so it compares equal to the invariant culture,
        /// whose Name is also empty.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var assemblyName = new AssemblyName(e.Name);

            // Returning an already loaded assembly avoids loading a second copy from resources;
            // version is not compared, so any loaded version satisfies the request.
            var existingAssembly = ReadExistingAssembly(assemblyName);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, assemblyName);
            if (assembly == null)
            {
                // The miss is cached before the Retargetable fallback, so a repeat request for the
                // same name returns null without calling Assembly.Load again.
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }
                if (assemblyName.Flags == AssemblyNameFlags.Retargetable)
                {
                    assembly = Assembly.Load(assemblyName);
                }
            }
            return assembly;
        }
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var assemblyName = assembly.GetName();
                // Simple name and culture name are compared case-insensitively; version and public
                // key token are ignored.
                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }
            return null;
        }
        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var name = requestedAssemblyName.Name.ToLowerInvariant();
            // Example: "NLog, Culture=de" becomes the key "de.nlog", while a neutral-culture
            // request gives just "nlog".
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                name = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, name);
            }

            byte[] assemblyData;
            using (var assemblyStream = LoadStream(assemblyNames, name))
            {
                if (assemblyStream == null)
                {
                    return null;
                }
                assemblyData = ReadStream(assemblyStream);
            }

            using (var symbolsStream = LoadStream(symbolNames, name))
            {
                if (symbolsStream != null)
                {
                    var symbolData = ReadStream(symbolsStream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;

            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        private static byte[] ReadStream(Stream stream)
        {
            // The length is known up front because compressed resources come back as a
            // MemoryStream.
            var data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);
            return data;
        }

        static Stream LoadStream(string fullname)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            // Compressed resources are inflated fully into memory before the manifest stream is
            // disposed; other names return the manifest stream itself.
            if (fullname.EndsWith(".compressed"))
            {
                using (var stream = executingAssembly.GetManifestResourceStream(fullname))
                using (var compressStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    CopyTo(compressStream, memStream);
                    // Rewinds so that ReadStream starts from the first decompressed byte.
                    memStream.Position = 0;
                    return memStream;
                }
            }

            return executingAssembly.GetManifestResourceStream(fullname);
        }

        static void CopyTo(Stream source, Stream destination)
        {
            byte[] buffer = new byte[81920];
            int read;
            // Read returns 0 only at the end of the stream, which ends the copy.
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        static int isAttached;

        public static void Attach()
        {
            // Exchange sets the flag and returns its previous value, so only the first caller
            // subscribes the handler and later calls return at once.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }

}
