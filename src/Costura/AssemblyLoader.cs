/*
 * Resolves assemblies that the runtime cannot find by loading them from resources embedded in the
 * executing assembly. After Attach has subscribed ResolveAssembly to AppDomain.AssemblyResolve,
 * each failed bind first consults a cache of names that already failed. It then reuses a loaded
 * assembly whose simple name and culture match. Otherwise it turns the requested name into a
 * lookup key and maps that key, through the tables filled by the static constructor, to a resource
 * name. The resource is inflated with Deflate and passed to Assembly.Load, together with symbol
 * bytes when a matching symbol entry exists. Names that cannot be resolved are remembered, so they
 * are not searched again.
 */
namespace Costura
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Reflection;
    using System.Threading;
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, because AssemblyResolve can be raised on several threads at once.
        /// </summary>
        private static object nullCacheLock = new object();
        /// <summary>
        /// Holds the full requested display names, as given in ResolveEventArgs.Name, that found no
        /// embedded resource. Only the presence of a key matters; the stored bool is not read.
        /// </summary>
        private static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Maps a lookup key to a manifest resource name. A key is the lower-cased simple name,
        /// with a culture prefix added for satellite assemblies, exactly as built by
        /// GetAssemblyResourceName.
        /// </summary>
        private static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Maps the same lookup keys to embedded symbol resources. Only the "costura" and
        /// "datamodels" keys have an entry, so only those two are loaded with symbols.
        /// </summary>
        private static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        static AssemblyLoader()
        {
            assemblyNames.Add("bouncycastle.cryptography", "costura.bouncycastle.cryptography.dll.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            symbolNames.Add("costura", "costura.costura.pdb.compressed");
            assemblyNames.Add("datamodels", "costura.datamodels.dll.compressed");
            symbolNames.Add("datamodels", "costura.datamodels.pdb.compressed");
            assemblyNames.Add("devexpress.charts.v26.1.core", "costura.devexpress.charts.v26.1.core.dll.compressed");
            assemblyNames.Add("devexpress.codeparser.v26.1", "costura.devexpress.codeparser.v26.1.dll.compressed");
            assemblyNames.Add("devexpress.data.desktop.v26.1", "costura.devexpress.data.desktop.v26.1.dll.compressed");
            assemblyNames.Add("devexpress.data.v26.1", "costura.devexpress.data.v26.1.dll.compressed");
            assemblyNames.Add("devexpress.dataaccess.v26.1", "costura.devexpress.dataaccess.v26.1.dll.compressed");
            assemblyNames.Add("devexpress.datavisualization.v26.1.core", "costura.devexpress.datavisualization.v26.1.core.dll.compressed");
            assemblyNames.Add("devexpress.docs.v26.1", "costura.devexpress.docs.v26.1.dll.compressed");
            assemblyNames.Add("devexpress.drawing.v26.1", "costura.devexpress.drawing.v26.1.dll.compressed");
            assemblyNames.Add("devexpress.office.v26.1.core", "costura.devexpress.office.v26.1.core.dll.compressed");
            assemblyNames.Add("devexpress.pdf.v26.1.core", "costura.devexpress.pdf.v26.1.core.dll.compressed");
            assemblyNames.Add("devexpress.pdf.v26.1.drawing", "costura.devexpress.pdf.v26.1.drawing.dll.compressed");
            assemblyNames.Add("devexpress.printing.v26.1.core", "costura.devexpress.printing.v26.1.core.dll.compressed");
            assemblyNames.Add("devexpress.richedit.v26.1.core", "costura.devexpress.richedit.v26.1.core.dll.compressed");
            assemblyNames.Add("devexpress.sparkline.v26.1.core", "costura.devexpress.sparkline.v26.1.core.dll.compressed");
            assemblyNames.Add("devexpress.spreadsheet.v26.1.core", "costura.devexpress.spreadsheet.v26.1.core.dll.compressed");
            assemblyNames.Add("devexpress.treemap.v26.1.core", "costura.devexpress.treemap.v26.1.core.dll.compressed");
            assemblyNames.Add("devexpress.utils.v26.1", "costura.devexpress.utils.v26.1.dll.compressed");
            assemblyNames.Add("devexpress.xpo.v26.1", "costura.devexpress.xpo.v26.1.dll.compressed");
            assemblyNames.Add("devexpress.xtrabars.v26.1", "costura.devexpress.xtrabars.v26.1.dll.compressed");
            assemblyNames.Add("devexpress.xtracharts.v26.1", "costura.devexpress.xtracharts.v26.1.dll.compressed");
            assemblyNames.Add("devexpress.xtraeditors.v26.1", "costura.devexpress.xtraeditors.v26.1.dll.compressed");
            assemblyNames.Add("devexpress.xtralayout.v26.1", "costura.devexpress.xtralayout.v26.1.dll.compressed");
            assemblyNames.Add("devexpress.xtrapdfviewer.v26.1", "costura.devexpress.xtrapdfviewer.v26.1.dll.compressed");
            assemblyNames.Add("devexpress.xtratreelist.v26.1", "costura.devexpress.xtratreelist.v26.1.dll.compressed");
            assemblyNames.Add("devexpress.xtratreemap.v26.1", "costura.devexpress.xtratreemap.v26.1.dll.compressed");
            assemblyNames.Add("microsoft.bcl.asyncinterfaces", "costura.microsoft.bcl.asyncinterfaces.dll.compressed");
            assemblyNames.Add("microsoft.extensions.configuration.abstractions", "costura.microsoft.extensions.configuration.abstractions.dll.compressed");
            assemblyNames.Add("microsoft.extensions.configuration", "costura.microsoft.extensions.configuration.dll.compressed");
            assemblyNames.Add("microsoft.extensions.configuration.fileextensions", "costura.microsoft.extensions.configuration.fileextensions.dll.compressed");
            assemblyNames.Add("microsoft.extensions.configuration.json", "costura.microsoft.extensions.configuration.json.dll.compressed");
            assemblyNames.Add("microsoft.extensions.fileproviders.abstractions", "costura.microsoft.extensions.fileproviders.abstractions.dll.compressed");
            assemblyNames.Add("microsoft.extensions.fileproviders.physical", "costura.microsoft.extensions.fileproviders.physical.dll.compressed");
            assemblyNames.Add("microsoft.extensions.filesystemglobbing", "costura.microsoft.extensions.filesystemglobbing.dll.compressed");
            assemblyNames.Add("microsoft.extensions.primitives", "costura.microsoft.extensions.primitives.dll.compressed");
            assemblyNames.Add("system.buffers", "costura.system.buffers.dll.compressed");
            assemblyNames.Add("system.io.pipelines", "costura.system.io.pipelines.dll.compressed");
            assemblyNames.Add("system.memory", "costura.system.memory.dll.compressed");
            assemblyNames.Add("system.numerics.vectors", "costura.system.numerics.vectors.dll.compressed");
            assemblyNames.Add("system.runtime.compilerservices.unsafe", "costura.system.runtime.compilerservices.unsafe.dll.compressed");
            assemblyNames.Add("system.text.encodings.web", "costura.system.text.encodings.web.dll.compressed");
            assemblyNames.Add("system.text.json", "costura.system.text.json.dll.compressed");
            assemblyNames.Add("system.threading.tasks.extensions", "costura.system.threading.tasks.extensions.dll.compressed");
        }

        /// <summary>
        /// Returns an empty string for a null culture. The invariant culture's Name is also empty,
        /// so a neutral assembly and a request without a culture compare as equal.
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
        /// Scans the assemblies already loaded in the AppDomain for one whose simple name and
        /// culture match the request, ignoring case. Version and public key token are not compared,
        /// so a request for version 2.0 can return a loaded 1.0 with the same name. Returns null
        /// when there is no match.
        /// </summary>
        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            Assembly[] assemblies = currentDomain.GetAssemblies();

            foreach (Assembly assembly in assemblies)
            {
                AssemblyName referencedAssemblyName = assembly.GetName();

                if (string.Equals(referencedAssemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(CultureToString(referencedAssemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the lookup key used by the resource tables. "System.Memory" with no culture gives
        /// "system.memory". A satellite "Foo.resources" with culture fr-FR gives
        /// "fr-fr.foo.resources".
        /// </summary>
        private static string GetAssemblyResourceName(AssemblyName requestedAssemblyName)
        {
            string fullName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                fullName = (CultureToString(requestedAssemblyName.CultureInfo) + "." + fullName).ToLowerInvariant();
            }

            return fullName;
        }

        /// <summary>
        /// Copies in 81920-byte chunks until Read returns 0, which marks the end of the source
        /// stream.
        /// </summary>
        private static void CopyTo(Stream source, Stream destination)
        {
            byte[] buffer = new byte[81920];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// A name ending in ".compressed" is inflated completely into memory, and the result is
        /// rewound to position 0 so that the caller reads it from the start. The resource and
        /// Deflate streams are disposed when the using blocks end, while the returned MemoryStream
        /// stays open and belongs to the caller. Other names return the raw manifest stream. Every
        /// entry in the two tables ends in ".compressed".
        /// </summary>
        private static Stream LoadStream(string fullName)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            if (fullName.EndsWith(".compressed"))
            {
                using (Stream compressedStream = executingAssembly.GetManifestResourceStream(fullName))
                using (DeflateStream deflateStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                {
                    MemoryStream memoryStream = new MemoryStream();
                    CopyTo(deflateStream, memoryStream);
                    memoryStream.Position = 0;
                    return memoryStream;
                }
            }

            return executingAssembly.GetManifestResourceStream(fullName);
        }

        /// <summary>
        /// Returns null when the key has no entry in the given table. Callers rely on this null to
        /// mean "not embedded".
        /// </summary>
        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }
            return null;
        }

        /// <summary>
        /// Reads the stream from its current position to the end into a byte array. LoadStream has
        /// already rewound it to position 0.
        /// </summary>
        private static byte[] ReadStream(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Returns null when there is no assembly entry for the key, and the caller caches that
        /// result as a failure. When a symbol entry also exists, the assembly and its symbols are
        /// loaded together. Otherwise only the assembly bytes are loaded.
        /// </summary>
        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            string fullName = GetAssemblyResourceName(requestedAssemblyName);

            byte[] assemblyData;
            using (Stream assemblyStream = LoadStream(assemblyNames, fullName))
            {
                if (assemblyStream == null)
                {
                    return null;
                }

                assemblyData = ReadStream(assemblyStream);
            }

            using (Stream pdbStream = LoadStream(symbolNames, fullName))
            {
                if (pdbStream != null)
                {
                    byte[] pdbData = ReadStream(pdbStream);
                    return Assembly.Load(assemblyData, pdbData);
                }
            }

            return Assembly.Load(assemblyData);
        }
        /// <summary>
        /// Handler for AppDomain.AssemblyResolve. The steps run in order: the failure cache, then
        /// assemblies already loaded, then embedded resources, and finally a plain load for
        /// retargetable names. Returning null tells the runtime that the name could not be resolved
        /// here.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            string name = e.Name;
            AssemblyName requestedAssemblyName = new AssemblyName(name);
            // The lock covers only reads and writes of the cache. The searching and loading below
            // run outside it.
            lock (nullCacheLock)
            {
                // The cache key is the exact requested string, so requests that differ only in
                // version or token are cached separately.
                if (nullCache.ContainsKey(name))
                {
                    return null;
                }
            }

            Assembly existingAssembly = ReadExistingAssembly(requestedAssemblyName);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            Assembly loadedAssembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            if (loadedAssembly == null)
            {
                lock (nullCacheLock)
                {
                    // The name is cached before the retargetable attempt below. Later calls for
                    // this exact name therefore return null at the check above without trying
                    // again.
                    nullCache[name] = true;
                }
                // Only retargetable references fall back to a normal Assembly.Load by name. Other
                // failures return null.
                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    loadedAssembly = Assembly.Load(requestedAssemblyName);
                }
            }

            return loadedAssembly;
        }
        /// <summary>
        /// An int rather than a bool, because Interlocked.Exchange needs an int field. 1 means
        /// Attach has already run.
        /// </summary>
        private static int isAttached;

        /// <summary>
        /// Only the first call has any effect. The flag is set even when subscribe is false, so a
        /// later Attach(true) does not add the handler.
        /// </summary>
        public static void Attach(bool subscribe)
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }
            if (subscribe)
            {
                AppDomain currentDomain = AppDomain.CurrentDomain;
                currentDomain.AssemblyResolve += ResolveAssembly;
            }
        }
    }
}
