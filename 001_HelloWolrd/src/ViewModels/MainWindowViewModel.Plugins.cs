/*
 * Keeps the list of module libraries found in a per-user plugin folder and the commands that act
 * on it. On construction and after each import, ScanForPlugins first deletes the files named in
 * the pending-delete list, then wraps each new .dll in a PluginItem (which renames the file to its
 * id and version) and moves every item that has a newer version with the same GUID out of the list
 * into toDeleteList. Delete only moves the selected item into that list, and OnClose appends those
 * paths to the pending-delete file, so the files are removed at the next start. Launch opens the
 * selected module's window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using HelloWolrd.PluginLoader;
using PluginInterface.Messages;
using PluginInterface.ViewModels;

namespace HelloWolrd.ViewModels;

public partial class MainWindowViewModel : BaseViewModel
{
    /// <summary>
    /// Lives under the user's local application data and is created by the first scan if it is
    /// missing.
    /// </summary>
    private string pluginFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HelloWorld", "Plugins");
    [ObservableProperty]
    ObservableCollection<PluginItem> plugins;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(DeleteFileCommand))]
    [NotifyCanExecuteChangedFor(nameof(LaunchCommand))]
    PluginItem? selectedPlugin;
    
    /// <summary>
    /// Items removed from the list whose files still exist on disk; they are written out only by
    /// OnClose.
    /// </summary>
    List<PluginItem> toDeleteList;
    String deleteFile;

    public MainWindowViewModel()
    {
        plugins = new ObservableCollection<PluginItem>();
        toDeleteList = new List<PluginItem>();
        // Same path that OnClose appends to, so entries queued in one session are deleted at the
        // next start.
        deleteFile = Path.Combine(pluginFolder,"toDelete.txt");
        ScanForPlugins();
    }

    protected void ScanForPlugins()
    {
        if (!Directory.Exists(pluginFolder))
        {
            Directory.CreateDirectory(pluginFolder);
        }

        try
        {
            // The list file is deleted after the files it names; any exception ends this step
            // silently, keeps the list for the next start, and the scan goes on.
            if (File.Exists(deleteFile))
            {
                string[] files = File.ReadAllLines(deleteFile);
                foreach (string file in files)
                    File.Delete(file);
                File.Delete(deleteFile);
            }
        }
        catch (Exception e) { }

        String[] pluginPaths = Directory.GetFiles(pluginFolder, "*.dll");
        foreach (String plugin in pluginPaths)
        {
            // Paths already in the list or queued for deletion are skipped. Because Normalize
            // renames a file to its GUID_Version.dll name, a later rescan finds that new path and
            // does not load it again. A library that holds no module is skipped too.
            if (Plugins.Count(p => p.Path == plugin) == 0 && toDeleteList.Count(p => p.Path == plugin) == 0)
            {
                try
                {
                    PluginItem pluginItem = new PluginItem(plugin);
                    pluginItem.Normalize();
                    Plugins.Add(pluginItem);
                }
                catch (Exception e) { }
            }
        }
        // The query is copied with ToList because items are removed from Plugins inside the loop.
        // With versions 1.0 and 2.0 of one GUID, 1.0 is removed and queued for deletion; two equal
        // versions are both kept.
        foreach (var item in Plugins.Where(t=>!t.ToDelete).ToList())
            if (Plugins.Count(p => item.GUID == p.GUID && ! p.ToDelete && p.Version > item.Version)>0)
            {
                Plugins.Remove(item);
                toDeleteList.Add(item);
            }

        // Repeated collections let the unloaded load contexts from scanning be reclaimed, which
        // also lets createNew later see their weak references as dead.
        for(int i = 0; i < 20; i++){
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }

    [RelayCommand(CanExecute = nameof(CanExecuteLaunch))]
    public async void Launch(object item)
    {
        if (CanExecuteLaunch(null))
        {
            // Each launch gets a new WeakReferenceMessenger as the local messenger and
            // UpperManagement as the global one.
            SelectedPlugin!.createNew(new WeakReferenceMessenger(), UpperManagement).Show();
            DeleteFileCommand.NotifyCanExecuteChanged();
        }
    }
    public bool CanExecuteLaunch(object? item)
    {
        return SelectedPlugin != null ;
    }

    [RelayCommand(CanExecute = nameof(IsApplication))]
    public async void OpenFile(object item)
    {
            String[]? filenames = await Messenger.Send<FileOpenMessage>(new FileOpenMessage());
        
        if (filenames != null)
        {
            foreach (String filename in filenames) {
                string target = Path.Combine(pluginFolder, Path.GetFileName(filename));
                // A file of the same name already in the folder is overwritten; one that cannot be,
                // such as the chosen file itself, is left as it is.
                try
                {
                    File.Copy(filename, target, true);
                }
                catch (IOException e) { }
            }
        }

        ScanForPlugins();
    }

    [RelayCommand(CanExecute = nameof(CanDeleteFile))]
    public async Task DeleteFile(object item)
    {
        // https://stackoverflow.com/questions/1329760/how-can-i-delete-a-file-in-a-directory-which-is-locked-by-another-process-witho
        if (SelectedPlugin != null)
        {
            // The file stays on disk; it is only queued for deletion at the next start.
            toDeleteList.Add(SelectedPlugin);
            Plugins.Remove(SelectedPlugin);
        }
        // Setting the generated property raises CanExecuteChanged for both the delete and the
        // launch command.
        SelectedPlugin = null;
    }
    
    
    private bool CanDeleteFile(Object item)
    {
        return SelectedPlugin !=null;
    }

    public void OnClose()
    {
        String[] deleted = (from p in toDeleteList select p.Path).ToArray();

        if (deleted.Length>0)
            File.AppendAllLines(deleteFile, deleted);
    }
}
