/*
 * Loads assemblies that the default load context cannot find from resources embedded in the
 * executing assembly, once Attach has hooked ResolveAssembly to its Resolving event.
 * ResolveAssembly first checks a cache of names already known to be missing, then reuses a
 * matching loaded assembly, and only then reads the resource. Resources ending in ".compressed"
 * are inflated into memory before Assembly.Load. Misses are cached under the simple name, guarded
 * by a lock.
 */
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;
namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, which is read and written from resolve callbacks that may run on
        /// several threads.
        /// </summary>
        private static object nullCacheLock = new object();
        /// <summary>
        /// Simple names that could not be resolved; only the presence of a key matters, and the
        /// shown code never removes one.
        /// </summary>
        private static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Maps the lowercase key built by GetAssemblyResourceName to a manifest resource name;
        /// symbolNames works the same way, and with no entries every symbol lookup misses.
        /// </summary>
        private static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        private static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        static AssemblyLoader()
        {
            // A request for "ZstdSharp" lowercases to "zstdsharp" and hits; one with culture
            // "fr-FR" becomes "fr-fr.zstdsharp" and misses.
            assemblyNames.Add("zstdsharp", "costura.zstdsharp.dll.compressed");
        }

        /// <summary>
        /// Null maps to the empty string, so a null culture and a neutral culture compare as equal.
        /// </summary>
        private static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return string.Empty;
            }
            return culture.Name;
        }

        /// <summary>
        /// Matches on simple name and culture only, ignoring version; a match held by any other
        /// kind of load context is skipped and the scan continues.
        /// </summary>
        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();

                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    var loadContext = System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(assembly);

                    // This code cannot unload dlls in the default Assembly Load context
                    if (loadContext == System.Runtime.Loader.AssemblyLoadContext.Default)
                        return assembly;

                    // We are running in an AssemblyLoadContext that can unload dlls
                    if ("System.Runtime.Loader.IndividualAssemblyLoadContext" == loadContext.GetType().FullName)
                        return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// For example, "Foo" with culture "fr-FR" gives "fr-fr.foo", and "Foo" with no culture
        /// gives "foo".
        /// </summary>
        private static string GetAssemblyResourceName(AssemblyName requestedAssemblyName)
        {
            var name = requestedAssemblyName.Name.ToLowerInvariant();

            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                name = (CultureToString(requestedAssemblyName.CultureInfo) + "." + name).ToLowerInvariant();
            }

            return name;
        }

        private static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Inflates the whole resource into a MemoryStream rewound to 0; the using blocks dispose
        /// the resource and inflater, and the caller owns the returned stream.
        /// </summary>
        private static Stream LoadStream(string fullName)
        {
            var currentAssembly = Assembly.GetExecutingAssembly();

            if (fullName.EndsWith(".compressed"))
            {
                using (var gzipStream = currentAssembly.GetManifestResourceStream(fullName))
                using (var deflateStream = new DeflateStream(gzipStream, CompressionMode.Decompress))
                {
                    var memoryStream = new MemoryStream();
                    CopyTo(deflateStream, memoryStream);
                    memoryStream.Position = 0;
                    return memoryStream;
                }
            }

            // GetManifestResourceStream returns null when no resource has this name.
            return currentAssembly.GetManifestResourceStream(fullName);
        }

        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null; //Will be null when there is no symbol file for example
        }

        private static byte[] ReadStream(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// A missing assembly resource gives null, but a missing symbol resource only means the
        /// assembly loads without symbols.
        /// </summary>
        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var resourceName = GetAssemblyResourceName(requestedAssemblyName);

            byte[] assemblyBytes;
            using (var assemblyStream = LoadStream(assemblyNames, resourceName))
            {
                if (assemblyStream == null)
                {
                    return null;
                }

                assemblyBytes = ReadStream(assemblyStream);
            }

            using (var pdbStream = LoadStream(symbolNames, resourceName))
            {
                if (pdbStream != null)
                {
                    var pdbBytes = ReadStream(pdbStream);
                    return Assembly.Load(assemblyBytes, pdbBytes);
                }
            }

            return Assembly.Load(assemblyBytes);
        }

        /// <summary>
        /// A name in nullCache returns null at once, so the Retargetable fallback below runs only
        /// on the first miss for that name. The lock is released between check and write, so two
        /// threads may both miss; the indexer assignment tolerates the duplicate where Add would
        /// throw.
        /// </summary>
        public static Assembly ResolveAssembly(AssemblyLoadContext assemblyLoadContext, AssemblyName assemblyName)
        {
            var simpleName = assemblyName.Name;

            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(simpleName))
                {
                    return null;
                }
            }

            Assembly existingAssembly = ReadExistingAssembly(assemblyName);

            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            existingAssembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, assemblyName);

            if (existingAssembly == null)
            {
                lock (nullCacheLock)
                {
                    nullCache[simpleName] = true;
                }
                if ((assemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    return Assembly.Load(assemblyName);
                }
            }

            return existingAssembly;
        }

        /// <summary>
        /// 0 until the first Attach call, then 1 for good.
        /// </summary>
        private static int isAttached;

        public static void Attach(bool subscribe)
        {
            // Only the first call passes; if it had subscribe false, later calls with true still
            // return here and never subscribe.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
                return;

            if (subscribe)
            {
                AssemblyLoadContext.Default.Resolving += ResolveAssembly;
            }
        }
    }
}
