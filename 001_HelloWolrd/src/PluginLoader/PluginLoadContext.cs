/*
 * A collectible load context for one module library. What the program already has (PluginInterface,
 * Avalonia, CommunityToolkit) comes from the default context, so the module's IPlugin is the
 * program's; only the module's own dependencies are resolved from beside it.
 */
using System.Reflection;
using System.Runtime.Loader;

namespace HelloWolrd.PluginLoader;

public class PluginLoadContext : AssemblyLoadContext
{
    public PluginLoadContext(string pluginPath) : base(isCollectible: true)
    {
        AssemblyDependencyResolver resolver = new AssemblyDependencyResolver(pluginPath);
        // Raised only for names that the default context could not load.
        Resolving += (context, name) =>
            resolver.ResolveAssemblyToPath(name) is string path ? context.LoadFromAssemblyPath(path) : null;
    }
}
