/*
 * Loads a second assembly from a manifest resource of the executing assembly whose name equals
 * that assembly's own name, decoding the bytes with PayloadDecoder.DecodePayload. The loaded
 * assembly then answers ResourceResolve events. The static constructor runs the load once, and
 * RegisterResourceResolver must be called before the lookup takes part in resolution.
 */
using System.Reflection;
using System.IO;
using System;
namespace DataCodec {
    internal class EmbeddedAssemblyLoader {
        /// <summary>
        /// If no manifest resource carries the assembly's own name, the loop finds nothing and
        /// embeddedAssembly stays null.
        /// </summary>
        private static readonly Assembly embeddedAssembly; static EmbeddedAssemblyLoader() { if (embeddedAssembly is null) { Assembly executingAssembly = Assembly.GetExecutingAssembly(); var assemblyName = executingAssembly.GetName().Name; foreach (var resourceName in executingAssembly.GetManifestResourceNames()) { if (assemblyName == resourceName) { Stream resourceStream = executingAssembly.GetManifestResourceStream(assemblyName); var assemblyData = PayloadDecoder.DecodePayload(resourceStream); embeddedAssembly = Assembly.Load(assemblyData); break; } } } }
        public EmbeddedAssemblyLoader() { }

        /// <summary>
        /// ResolveResource returns the loaded assembly only when one of its manifest resource names
        /// equals args.Name exactly. It returns null when nothing matches or when no assembly was
        /// loaded.
        /// </summary>
        internal static void RegisterResourceResolver() { AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(ResolveResource); } private static Assembly ResolveResource(Object sender, ResolveEventArgs args) { if (embeddedAssembly is object) { foreach (var resourceName in embeddedAssembly.GetManifestResourceNames()) { if (resourceName == args.Name) { return embeddedAssembly; } } return null; } else { return embeddedAssembly; } }
    }
}
