/*
 * Resolves assemblies the runtime cannot find by serving them from deflate-compressed manifest
 * resources embedded in the executing assembly. Attach hooks ResolveAssembly to
 * AppDomain.AssemblyResolve at most once. Each resolve request first checks a negative cache of
 * names that already failed, then the assemblies already loaded in the domain, then the static
 * resource tables filled by the static constructor. When a symbol resource exists for the same
 * name, it is loaded along with the assembly. Names that cannot be found are recorded so later
 * requests for them return null at once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Threading;

#pragma warning disable 0436
namespace Costura
{
    static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, because ResolveAssembly can be invoked from several threads at once.
        /// </summary>
        static object nullCacheLock = new object();
        /// <summary>
        /// Keys are the full requested display names (name, version, culture, token), not the
        /// lowercase lookup keys; the value is always true, so only the key's presence matters.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Maps a lowercase simple assembly name to the manifest resource holding its compressed
        /// image. A satellite assembly would appear here under its culture-prefixed key (see
        /// GetAssemblyResourceName).
        /// </summary>
        private static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Uses the same keys as assemblyNames, but only some assemblies have an entry;
        /// newtonsoft.json has none, so it is loaded without symbols.
        /// </summary>
        private static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Fills both tables before first use. Dictionary.Add throws on a duplicate key, so each
        /// name may be added only once per table.
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("communitytoolkit.mvvm", "costura.communitytoolkit.mvvm.dll.compressed");
            symbolNames.Add("communitytoolkit.mvvm", "costura.communitytoolkit.mvvm.pdb.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            symbolNames.Add("costura", "costura.costura.pdb.compressed");
            assemblyNames.Add("microsoft.bcl.asyncinterfaces", "costura.microsoft.bcl.asyncinterfaces.dll.compressed");
            assemblyNames.Add("microsoft.xaml.behaviors", "costura.microsoft.xaml.behaviors.dll.compressed");
            symbolNames.Add("microsoft.xaml.behaviors", "costura.microsoft.xaml.behaviors.pdb.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("restsharp", "costura.restsharp.dll.compressed");
            assemblyNames.Add("restsharp.serializers.newtonsoftjson", "costura.restsharp.serializers.newtonsoftjson.dll.compressed");
            assemblyNames.Add("system.buffers", "costura.system.buffers.dll.compressed");
            assemblyNames.Add("system.componentmodel.annotations", "costura.system.componentmodel.annotations.dll.compressed");
            assemblyNames.Add("system.memory", "costura.system.memory.dll.compressed");
            assemblyNames.Add("system.numerics.vectors", "costura.system.numerics.vectors.dll.compressed");
            assemblyNames.Add("system.text.encodings.web", "costura.system.text.encodings.web.dll.compressed");
            assemblyNames.Add("system.text.json", "costura.system.text.json.dll.compressed");
        }

        /// <summary>
        /// Maps null to "" so that a missing culture and the invariant culture, whose Name is "",
        /// compare equal in ReadExistingAssembly.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();
                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }
        /// <summary>
        /// Builds the lookup key: the lowercase simple name, prefixed with the culture name for a
        /// non-neutral culture. For example, "Foo.resources" with culture fr-FR becomes
        /// "fr-fr.foo.resources".
        /// </summary>
        static string GetAssemblyResourceName(AssemblyName requestedAssemblyName)
        {
            var resourceName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                resourceName = (CultureToString(requestedAssemblyName.CultureInfo) + "." + resourceName).ToLowerInvariant();
            }
            return resourceName;
        }

        /// <summary>
        /// Copies in 81920-byte chunks until Read reports 0 bytes, which marks the end of the
        /// source.
        /// </summary>
        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Resource names ending in ".compressed" are inflated completely into memory before the
        /// resource and deflate streams are disposed. Other names return the raw resource stream,
        /// which is null when no such resource exists.
        /// </summary>
        static Stream LoadStream(string fullName)
        {
            var currentAssembly = Assembly.GetExecutingAssembly();

            if (fullName.EndsWith(".compressed"))
            {
                using (var stream = currentAssembly.GetManifestResourceStream(fullName))
                using (var compressStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    // Not wrapped in using, because it is returned; the caller owns and disposes
                    // it.
                    var memStream = new MemoryStream();
                    CopyTo(compressStream, memStream);
                    // Rewinds to the start, because the copy left the position at the end.
                    memStream.Position = 0;
                    return memStream;
                }
            }

            return currentAssembly.GetManifestResourceStream(fullName);
        }

        /// <summary>
        /// Returns null when the name has no entry, so callers can tell "not embedded" apart from a
        /// load.
        /// </summary>
        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        /// <summary>
        /// Sizes the buffer from stream.Length, so the stream must report its length, as the
        /// MemoryStream built by LoadStream does.
        /// </summary>
        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        /// <summary>
        /// The parameters shadow the static tables of the same names. Returns null when no assembly
        /// resource matches the key.
        /// </summary>
        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var resourceName = GetAssemblyResourceName(requestedAssemblyName);
            byte[] assemblyBytes;
            // A using block accepts a null stream; the check inside returns before anything is
            // read.
            using (var stream = LoadStream(assemblyNames, resourceName))
            {
                if (stream == null)
                {
                    return null;
                }

                assemblyBytes = ReadStream(stream);
            }
            using (var stream = LoadStream(symbolNames, resourceName))
            {
                if (stream != null)
                {
                    var symbolBytes = ReadStream(stream);
                    // Loads the image together with its symbols, so debugging info is available
                    // for the embedded assembly.
                    return Assembly.Load(assemblyBytes, symbolBytes);
                }
            }

            return Assembly.Load(assemblyBytes);
        }

        /// <summary>
        /// The cache check and the cache store take the lock separately. Two threads missing the
        /// same name can therefore both search, and the repeated store is harmless.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            var name = e.Name;
            var requestedAssemblyName = new AssemblyName(name);

            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(name))
                {
                    return null;
                }
            }

            // Already loaded assemblies win, so an embedded copy is not loaded a second time for
            // the same name and culture.
            var foundAssembly = ReadExistingAssembly(requestedAssemblyName);
            if (foundAssembly != null)
            {
                return foundAssembly;
            }

            foundAssembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);

            if (foundAssembly == null)
            {
                lock (nullCacheLock)
                {
                    // Uses the indexer rather than Add, so recording a name that another thread
                    // already stored does not throw.
                    nullCache[name] = true;
                }

                // The name is already cached as failed at this point. A later request for it
                // returns null even if the Load below succeeds.
                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    // This is needed to load retargetable assemblies
                    foundAssembly = Assembly.Load(requestedAssemblyName);
                }
            }

            return foundAssembly;
        }

        /// <summary>
        /// 0 until the first Attach call, then 1 for the rest of the process.
        /// </summary>
        static int isAttached;

        /// <summary>
        /// Interlocked.Exchange lets only the first call continue. If that first call passed
        /// subscribe false, later calls return early and the handler is never added.
        /// </summary>
        public static void Attach(bool subscribe)
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            if (subscribe)
            {
                AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
            }
        }
    }
}
#pragma warning restore 0436
