/*
 * Defines a collectible assembly load context whose Load override returns null, so dependencies
 * resolve through the default context. It also holds a helper that loads an assembly into a new
 * context, unloads it and hands back a weak reference for checking when the context is collected.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace CyteNix.Data
{
    public class HostAssemblyLoadContext : AssemblyLoadContext
    {
        private AssemblyDependencyResolver _resolver;

        public HostAssemblyLoadContext(string pluginPath) : base(isCollectible: true)
        {
            _resolver = new AssemblyDependencyResolver(pluginPath);
        }

        protected override Assembly Load(AssemblyName name)
        {
            return null;
        }
    }


    class Program
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ExecuteAndUnload(string assemblyPath, out WeakReference alcWeakRef)
        {
            // Create the unloadable HostAssemblyLoadContext 
            var alc = new HostAssemblyLoadContext(assemblyPath);
            alcWeakRef = new WeakReference(alc);
            // Load the assembly into it
            alc.LoadFromAssemblyPath(assemblyPath);
            // Unload the context
            alc.Unload();
        }
    }

}
