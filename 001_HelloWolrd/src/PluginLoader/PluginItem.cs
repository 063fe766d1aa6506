/*
 * Describes one module library. The constructor loads it in its own PluginLoadContext, reads name,
 * description, GUID and version from its single IPlugin type, then requests unloading and drops
 * the instance. Normalize renames the file after its GUID and version, and createNew loads the
 * module again when no instance is held and asks it for a window.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Messaging;
using PluginInterface;

namespace HelloWolrd.PluginLoader;

public class PluginItem
{
    private IPlugin? _plugin;

    /// <summary>
    /// Tracks the last load context without keeping it alive; createNew reloads when it is no
    /// longer alive or no instance is held.
    /// </summary>
    private WeakReference? _pluginWeakReference;

    public string Name { get; set; }
    public string Description { get; set; }
    public string Path { get; set; }
    public Guid GUID { get; set; }
    public Version Version { get; set; }
    public bool ToDelete { get; set; }

    public bool Normalize()
    {
        bool succeeded = true;
        try
        {
            string target = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path)!, GUID + "_" + Version + ".dll");
            if (target != Path){
                // If the move throws, for example because the target already exists, Path stays
                // unchanged and false is returned.
                File.Move(Path, target);
                Path= target;
            }
        }
        catch 
        {
            succeeded = false;
        }

        return succeeded;
    }
    
    public PluginItem(String path)
    {
        Path = path;
        loadPlugin();
        // When the library has no IPlugin type or more than one, _plugin stays null and this line
        // throws.
        Name = _plugin!.Name;
        Description = _plugin.Description;
        GUID = _plugin.Guid;
        Version = _plugin.Version;
        // The instance is dropped so the unloaded context can be collected.
        _plugin = null;
    }

    void loadPlugin()
    {
        PluginLoadContext context = new PluginLoadContext(Path);
        _pluginWeakReference = new WeakReference(context);

        Type[]? plugins = (from type in context.LoadFromAssemblyPath(Path).GetTypes()
            where typeof(IPlugin).IsAssignableFrom(type)
            select type).ToArray();

        if (plugins.Length ==1)
            _plugin = Activator.CreateInstance(plugins[0]) as IPlugin;
        
        // Unloading is only requested here; the context is collected after references such as
        // _plugin are released.
        context.Unload();

    }

    public Window? createNew(IMessenger localMessenger, IMessenger globalMessenger)
    {
        Window? window = null;
        
        if (_plugin == null || !_pluginWeakReference!.IsAlive)
        {
            loadPlugin();
        }
        // Returns null when no module instance is held.
        if (_plugin != null)
        {
            window = _plugin.Factory(localMessenger, globalMessenger);
        }

        return window;
    }
}
