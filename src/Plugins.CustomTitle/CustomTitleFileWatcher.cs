/*
 * Raises Changed when the file at the given path is created, changed, deleted or renamed, or when
 * a folder rename moves the file's folder. Start builds two FileSystemWatcher instances rooted one
 * level above the file's folder, and Stop disposes them; both steps run under one lock.
 */
using Finkit.ManicTime.Shared.Logging;
using System;
using System.IO;
using System.Threading;

namespace Plugins.CustomTitle;

public class CustomTitleFileWatcher
{
    /// <summary>
    /// Start calls Stop while already holding this lock, which works because Monitor locks are
    /// reentrant.
    /// </summary>
    private readonly object _lockObject = new();
    /// <summary>
    /// Starts as a private no-op delegate that nothing can remove, so OnChanged never needs a null
    /// check.
    /// </summary>
    private EventHandler _changed = (_, _) => { };
    private FileSystemWatcher? _folderWatcher;
    private FileSystemWatcher? _parentFolderWatcher;
    private readonly string _path;
    private readonly string _currentFileName;
    private readonly string _currentFolder;
    private readonly string _parentFolder;

    public CustomTitleFileWatcher(string path)
    {
        _path = path;
        _currentFileName = Path.GetFileName(path);
        _currentFolder = Path.GetDirectoryName(path);
        _parentFolder = Path.GetDirectoryName(_currentFolder);
    }

    public event EventHandler Changed
    {
        // Lock-free subscribe: retries until no other thread replaced _changed between the read
        // and the swap, so concurrent adds are not lost.
        add
        {
            EventHandler prevHandler;
            EventHandler newHandler;
            do
            {
                prevHandler = _changed;
                newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
            } while (Interlocked.CompareExchange(ref _changed, newHandler, prevHandler) != prevHandler);
        }
        remove
        {
            EventHandler prevHandler;
            EventHandler newHandler;
            do
            {
                prevHandler = _changed;
                newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
            } while (Interlocked.CompareExchange(ref _changed, newHandler, prevHandler) != prevHandler);
        }
    }

    public void Start()
    {
        lock (_lockObject)
        {
            // Disposes watchers from any earlier Start, so repeated calls never stack
            // subscriptions.
            Stop();
            try
            {
                // With the file name as filter and subdirectories included, this reports every
                // same-named file under the root; Folder_Changed narrows that to the exact path.
                _folderWatcher = new FileSystemWatcher(_parentFolder, _currentFileName);
                _parentFolderWatcher = new FileSystemWatcher(_parentFolder);

                _folderWatcher.Renamed += Folder_Changed;
                _folderWatcher.Created += Folder_Changed;
                _folderWatcher.Changed += Folder_Changed;
                _folderWatcher.Deleted += Folder_Changed;

                _parentFolderWatcher.IncludeSubdirectories = true;
                _parentFolderWatcher.EnableRaisingEvents = true;

                _folderWatcher.IncludeSubdirectories = true;
                _folderWatcher.EnableRaisingEvents = true;

                _parentFolderWatcher.Renamed += OnRenamed;
            }
            catch (Exception ex)
            {
                // Errors are logged, not thrown, and any watcher created before the failure stays
                // in place.
                ApplicationLog.WriteError(ex);
            }
        }
    }

    public void Stop()
    {
        lock (_lockObject)
        {
            if (_folderWatcher is not null)
            {
                _folderWatcher.EnableRaisingEvents = false;
                _folderWatcher.Changed -= Folder_Changed;
                _folderWatcher.Deleted -= Folder_Changed;
                _folderWatcher.Renamed -= Folder_Changed;
                _folderWatcher.Created -= Folder_Changed;
                _folderWatcher.Dispose();
                _folderWatcher = null;
            }

            if (_parentFolderWatcher is not null)
            {
                _parentFolderWatcher.EnableRaisingEvents = false;
                _parentFolderWatcher.Renamed -= OnRenamed;
                _parentFolderWatcher.Dispose();
                _parentFolderWatcher = null;
            }
        }
    }

    private void Folder_Changed(object sender, FileSystemEventArgs e)
    {
        lock (_lockObject)
        {
            // A null watcher means Stop has run, so late events are dropped. The path match
            // ignores case, so C:\A\t.txt matches c:\a\T.TXT.
            if (_folderWatcher is not null)
                if (string.Compare(e.FullPath, _path, StringComparison.OrdinalIgnoreCase) == 0)
                    OnChanged();
        }
    }

    private void OnRenamed(object sender, RenamedEventArgs e)
    {
        // Matches the watched folder being renamed away when its new path holds the file, another
        // folder being renamed to the watched folder's path when the file exists there, or the
        // file itself being renamed away.
        if ((string.Compare(e.OldFullPath, _currentFolder, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, _currentFileName))) ||
            (string.Compare(e.FullPath, _currentFolder, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, _currentFileName))) ||
             (string.Compare(e.OldFullPath, _path, StringComparison.OrdinalIgnoreCase) == 0))
        {
            OnChanged();
        }
    }

    private void OnChanged()
    {
        _changed(this, EventArgs.Empty);
    }
}
