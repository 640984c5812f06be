using Finkit.ManicTime.Shared;
using JumpList;
using JumpList.Automatic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Plugins.CustomTitle;

public partial class JumpListRecentFileRetriever
{
    /// <summary>
    /// Defines how long of the files to keep when sorting by timestamp.  Jump lists usually only keep the last
    /// 30 or so.
    /// </summary>
    readonly TimeSpan _recentFileThreshold = TimeSpan.FromDays(1);

    /// <summary>
    /// How long we can trust values from the cache
    /// </summary>
    readonly TimeSpan _cachedValueTrustedFor = TimeSpan.FromHours(1);

    /// <summary>
    /// The Appids we skip.  Appids can be found at http://www.forensicswiki.org/wiki/List_of_Jump_List_IDs
    /// </summary>
    readonly string[] _appIds = { "9b9cdc69c1c24e2b", "272702e5a7f842d7" };
    /// <summary>
    /// Key: The AppId of the jump list.
    /// </summary>
    readonly Dictionary<string, AutomaticDestinationWithTimestamp> _cache;
    readonly LruCache<int, string> _window2AppIdCache;
    readonly object _lock;
    bool _codePageEncodingsRegistered;
    public bool IsEnabled
    {
        get;
        private set;
    }

    public void SetIsEnabled(bool enabled)
    {
        IsEnabled = enabled;
        if (enabled)
            RegisterCodePageEncodings();
    }

    private (string AppName, string Filename, DateTimeOffset? Timestamp) FindInList(string filename)
    {
        PopulateCache();
        return FindRecentFile(filename, _cache.Values.ToArray());
    }

    private (string AppName, string Filename, DateTimeOffset? Timestamp) FindCachedFileNameOrAppName(AutomaticDestinationWithTimestamp dest,
                                                                                                        string filename)
    {
        PopulateCache(dest);
        AutomaticDestinationWithTimestamp[] list = [ dest ];
        (string AppName, string Filename, DateTimeOffset? Timestamp) ret = FindRecentFile(filename, list);

        if (!ret.IsNull())
            return ret;
        return FindInList(filename);
    }

    private AutomaticDestinationWithTimestamp GetCachedAutomaticDestinationForWindowHandle(int hwnd)
    {
        string appId = _window2AppIdCache.GetValueOrDefault(hwnd);
        if (appId is null)
            return null;
        return _cache.GetValueOrDefault(appId);
    }

    /// <summary>
    /// When you open a document from a jump list, the recent jump list inside the application will create an entry
    /// based on the document created in the recent list for that document type.  It, however, will not contain the
    /// full path.  This function attempts to extract out a proper path name from file types where we can read from
    /// documents stored in the jump lists.
    /// </summary>
    /// <param name="filename">The filename of the document.  This can be pretty much anything - the filename, the
    /// filename + the application name, or the full path.</param>
    /// <param name="destinations">The jump lists to search.</param>
    /// <returns>The AppId and the full filename we found, as well as the timestamp in the destination.  The timestamp is important
    /// for handling multiple documents with the same name, where we want to find the last one the user had open.</returns>
    private (string AppName, string Filename, DateTimeOffset? Timestamp) FindRecentFile(string filename, params AutomaticDestinationWithTimestamp[] destinations)
    {
        IEnumerable<Pair<AutoDestList, string>> documentItems = destinations
                                                            .SelectMany(x => x.AutomaticDestination.DestListEntries.Select(l => new Pair<AutoDestList, string>(l, x.AutomaticDestination.AppId.AppId)))
                                                            .Where(d => d.First.Path.Contains(filename, StringComparison.InvariantCultureIgnoreCase));

        var timeInfo = documentItems.Select(d =>
        {
            try
            {
                return new Quadruple<string, string, DateTimeOffset, string>(d.First.Path, // full path name
                                                        Path.GetFileName(d.First.Path), // file name portion of full path name
                                                        d.First.LastModified, // timestamp stored in jump list for this file
                                                        d.Second); // AppId of the jump list
            }
            catch (Exception)
            {
                return null;
            }
        }).Where(x => x != null);

        Quadruple<string, string, DateTimeOffset, string> bestMatch = timeInfo.OrderByDescending(t => t.Third).ToArray()
                                    .FirstOrDefault(x => IsDirectChildPath(x.Second, filename));
        return (bestMatch?.Fourth, bestMatch?.First, bestMatch?.Third);

    }

    /// <summary>
    /// Loads the jump lists that changed since they were cached and removes outdated ones from the cache.
    /// </summary>
    void PopulateCache(AutomaticDestinationWithTimestamp dest = null)
    {
        JumpListFile[] files = GetRecentFileInformation(dest?.AutomaticDestination.SourceFile);
        foreach (JumpListFile file in files)
        {
            AutomaticDestinationWithTimestamp cached = _cache.GetValueOrDefault(file.AppId);
            if (cached != null && !(file.LastWriteTime > cached.Timestamp))
                continue;

            AutomaticDestination jumpList = JumpList.JumpList.LoadAutoJumplist(file.FilePath);
            _cache[file.AppId] = new AutomaticDestinationWithTimestamp(jumpList, file.LastWriteTime);
        }

        string[] outdated = _cache.Values.Where(IsOutdated).Select(x => x.AutomaticDestination.AppId.AppId).ToArray();
        foreach (string appId in outdated)
            _cache.Remove(appId);
    }

    /// <summary>
    /// Determines if two files are the same - matches either the full path name or the filename portion only.
    /// </summary>
    internal static bool IsDirectChildPath(string fileName, string searchText)
    {
        if (string.IsNullOrEmpty(fileName))
            return false;

        if (!fileName.StartsWith(searchText, StringComparison.InvariantCultureIgnoreCase))
            return false;

        string remainder = fileName.Substring(searchText.Length);
        if (remainder.StartsWith(".") && remainder.LastIndexOf('.') == remainder.IndexOf('.'))
            return true;

        return remainder == String.Empty;
    }




    /// <summary>
    /// Determine the last modified time for the jump list item.
    /// </summary>
    internal class JumpListFile
    {
        /// <summary>
        /// The file name of the jump list file, for example:
        /// C:\Users\username\AppData\Roaming\Microsoft\Windows\Recent\AutomaticDestinations\272702e5a7f842d7.automaticDestinations-ms
        /// </summary>
        public string FilePath
        {
            get;
        }

        public string AppId
        {
            get;
        }

        /// <summary>
        /// The last modified time.  This is used to optimize out jump lists that we don't need to reload, and almost
        /// all desktop workers won't hit that.  We'll always load the jump list at least once, but remember it.
        /// </summary>
        public DateTime LastWriteTime
        {
            get;
        }

        public JumpListFile(string filePath, string appId, DateTime lastWriteTime)
        {
            FilePath = filePath;
            AppId = appId;
            LastWriteTime = lastWriteTime;
        }

        /// <summary>
        /// Creates the information for a jump list file name.
        /// </summary>
        public static JumpListFile Create(string jumpFile, DateTime lastModified)
        {
            string appId = Path.GetFileNameWithoutExtension(jumpFile);
            return new JumpListFile(jumpFile, appId, lastModified);
        }
    }

    /// <summary>
    /// Registers the code page encodings once.
    /// </summary>
    void RegisterCodePageEncodings()
    {
        lock (_lock)
        {
            if (_codePageEncodingsRegistered)
                return;

            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            _codePageEncodingsRegistered = true;
        }
    }

    public JumpListRecentFileRetriever()
    {
        _cache = [];
        _window2AppIdCache = new LruCache<int, string>(maximumItemsInCache: 10, maximumTimeToStoreInCache: TimeSpan.FromHours(1));

        _lock = new object();



    }

    private bool IsOutdated(AutomaticDestinationWithTimestamp dest)
    {
        return dest.Timestamp < (DateTime.Today.Subtract(_recentFileThreshold));
    }

    private bool IsValidFileMatchOrNotFileOnly(JumpListFile info)
    {
        if (info.LastWriteTime <= DateTime.Today.Subtract(_recentFileThreshold))
            return false;

        return !_appIds.Contains(info.AppId);
    }
}
