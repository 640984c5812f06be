using System;
using System.IO;
using System.Linq;

namespace Plugins.CustomTitle;

public partial class JumpListRecentFileRetriever
{
    /// <summary>
    /// Finds the full path of a document in the jump lists, first in the one that held the document of this window before.
    /// </summary>
    /// <returns>The full path or null, and whether this answer may be kept: a path found with a recent timestamp, or
    /// none found (a try that counts towards the retries).</returns>
    public (string Filename, bool ExceededRetry) GetRecentFilePathDocument(string filename, int hwnd)
    {
        lock (_lock)
        {
            AutomaticDestinationWithTimestamp dest = GetCachedAutomaticDestinationForWindowHandle(hwnd);
            (string AppName, string Filename, DateTimeOffset? Timestamp) found =
                dest is null ? FindInList(filename) : FindCachedFileNameOrAppName(dest, filename);
            if (found.IsNull())
                return (null, true);

            _window2AppIdCache[hwnd] = found.AppName;
            return (found.Filename, DateTimeOffset.Now - found.Timestamp <= _cachedValueTrustedFor);
        }
    }

    /// <summary>
    /// Lists the jump list files (the one given, or all automatic destinations of the user) worth loading.
    /// </summary>
    JumpListFile[] GetRecentFileInformation(string sourceFile)
    {
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                     "Microsoft", "Windows", "Recent", "AutomaticDestinations");
        string[] jumpFiles = sourceFile is not null ? [sourceFile]
            : Directory.Exists(folder) ? Directory.GetFiles(folder, "*.automaticDestinations-ms") : [];

        return jumpFiles.Select(f => JumpListFile.Create(f, File.GetLastWriteTime(f)))
                        .Where(IsValidFileMatchOrNotFileOnly)
                        .ToArray();
    }
}

internal static class RecentFileExtensions
{
    public static bool IsNull(this (string AppName, string Filename, DateTimeOffset? Timestamp) recentFile)
    {
        return recentFile.Filename is null;
    }
}
