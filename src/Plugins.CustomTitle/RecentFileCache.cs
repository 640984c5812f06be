/*
 * Holds at most one remembered document for one window and counts failed jump list lookups. A
 * cached document is returned only while it is up to date, has the same window handle and matches
 * the application; otherwise it is dropped and the count is reset.
 */
using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

public class RecentFileCache
{
    WindowDocumentCache? _cache;
    public int _retryCount;

    public void Cache(ApplicationInfo applicationInfo, DocumentInfo documentInfo)
    {
        _cache = new WindowDocumentCache(applicationInfo, documentInfo, DocumentCacheOption.Temporal);
    }

    public DocumentInfo? GetOrClearFromCache(ApplicationInfo applicationInfo)
    {
        if (_cache == null)
            return null;

        if (_cache.IsCacheValidFor(applicationInfo))
            return _cache.Document;

        _cache = null;
        _retryCount = 0;
        return null;
    }

    public bool CheckJumpListFileRetryExceeded(bool incrementCounter = true)
    {
        if (incrementCounter)
        {
            _cache = null;
            _retryCount++;
        }

        // Each incrementing call clears the cache and adds one, so the eighth call since the last
        // reset is the first to return true.
        return _retryCount > 7;
    }

    internal class WindowDocumentCache : DocumentCache
    {
        public IntPtr WindowHandle { get; set; }

        public WindowDocumentCache(ApplicationInfo app, DocumentInfo info, DocumentCacheOption option)
            : base(app, info, option)
        {
            WindowHandle = app.WindowHandle;
        }

        public bool IsCacheValidFor(ApplicationInfo appInfo)
        {
            // Requiring the same window handle keeps one window's document from being returned for
            // another window.
            return IsUpToDate() && appInfo.WindowHandle.Equals(WindowHandle) && base.IsMatch(appInfo);
        }


    }
}
