/*
 * Derives a document group and document name for a tracked window by matching its process name and
 * window title against tab-separated regex rules read from a local file and a common file. The
 * parsed rules are cached in memory until the local file's watcher raises Changed, which clears
 * the cache so the next call reparses both files. GetDocument checks a per-application result
 * cache first, then tries the rules in order and returns the first result with a non-empty group
 * name. It may replace the document name with a jump-list recent file. All rule and cache access
 * is serialized on one lock.
 */
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Plugins.CustomTitle;

/// <summary>
/// Attribute arguments ask the host not to cache documents; this class keeps its own cache in
/// RecentFileCache.
/// </summary>
[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.None, CallOrder = 11)]
public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable {
    private readonly object _lock = new();
    private readonly string _commonRulesDir;
    private readonly JumpListRecentFileRetriever? _jumpListRecentFileRetriever;
    private readonly string _localRulesDir;
    private readonly RecentFileCache _recentFileCache;

    private string? _localRuleFilePath;
    private string? _commonRulesFilePath;
    private WindowRule[]? _cachedRules;

    private CustomTitleFileWatcher? _fileWatcher;

    /// <summary>
    /// The first read of this path also starts the file watcher; the field is assigned before
    /// StartFileWatcher runs, because StartFileWatcher reads this property again and would
    /// otherwise re-enter this branch.
    /// </summary>
    private string LocalRulesFilePath {
        get {
            if (_localRuleFilePath is null) {
                _localRuleFilePath = GetLocalRulesFilePath();
                StartFileWatcher();
            }

            return _localRuleFilePath;
        }
    }

    private string CommonRulesFilePath =>
        _commonRulesFilePath ??= GetCommonRulesFilePath();

    /// <summary>
    /// Local rules come before common rules, so a local rule for the same process is tried first;
    /// WindowRule has no Equals override, so Union keeps every rule from both files.
    /// </summary>
    private WindowRule[]? Rules => _cachedRules ??= GetRulesFromFile(LocalRulesFilePath).Union(GetRulesFromFile(CommonRulesFilePath)).ToArray();

    public string GetCommonRulesFilePath() {
        return Path.Combine(_commonRulesDir, AppCommon.FileNames.RuleFilename);
    }

    public string GetLocalRulesFilePath() {
        return Path.Combine(_localRulesDir, AppCommon.FileNames.BoxFileName);
    }

    public CustomTitleRetreiver(
        string commonRulesDir,
        string localRulesDir,
        JumpListRecentFileRetriever? jumpListRecentFileRetriever)
    {
        _commonRulesDir = commonRulesDir;
        _localRulesDir = localRulesDir;
        _jumpListRecentFileRetriever = jumpListRecentFileRetriever;
        _recentFileCache = new RecentFileCache();
    }

    /// <summary>
    /// Returns null when no rule for the process yields a non-empty group name.
    /// </summary>
    public DocumentInfo? GetDocument(ApplicationInfo application) {
        lock (_lock) {
            if (Rules is null) {
                return null;
            }

            var documentInfoFromCache = _recentFileCache.GetOrClearFromCache(application);

            if (documentInfoFromCache is not null) {
                return documentInfoFromCache;
            }

            // Process names are compared case-insensitively; a rule that fails to produce a group
            // name falls through to the next rule.
            foreach (var rule in Rules.Where(rule => string.Equals(application.ProcessName, rule.ProcessName, StringComparison.OrdinalIgnoreCase)))
            {
                string documentGroupName = "";
                string documentName = "";

                // With a replacement, the group name is the whole title after substitution, e.g.
                // title "Plan.txt - Notepad", pattern "(.*) - Notepad", replacement "$1" gives
                // "Plan.txt"; if the pattern does not match, the rule is skipped.
                if (rule.TitleReplacement is not null) {
                    if (!ApplyRule(application.WindowTitle, rule.WindowTitlePattern!,
                            rule.TitleReplacement, out var documentGroupNameFromRule))
                        continue;

                    documentGroupName = documentGroupNameFromRule ?? "";
                }
                else {
                    var match = Regex.Match(application.WindowTitle, rule.WindowTitlePattern!);
                    // Without a replacement, the first non-empty trimmed capture group wins, e.g.
                    // pattern "^(.*?) - (.*)$" on " - Editor" skips the empty group 1 and takes
                    // "Editor".
                    if (match.Success && match.Groups.Count >= 2) {
                        for (var g = 1; g < match.Groups.Count; g++) {
                            documentGroupName = match.Groups[g].ToString().Trim();
                            if (!string.IsNullOrEmpty(documentGroupName))
                                break;
                        }
                    }
                }

                // A document pattern that has a replacement but does not match skips the whole
                // rule, even if a group name was found.
                if (rule.DocumentPattern is not null) {
                    if (rule.DocumentReplacement is not null) {
                        if (!ApplyRule(application.WindowTitle, rule.DocumentPattern, rule.DocumentReplacement,
                                out var documentNameFromRule)) continue;
                        documentName = documentNameFromRule ?? "";
                    }
                    else {
                        var match = Regex.Match(application.WindowTitle, rule.DocumentPattern);
                        if (match.Success && match.Groups.Count >= 2) {
                            for (var g = 1; g < match.Groups.Count; g++) {
                                documentName = match.Groups[g].ToString().Trim();
                                if (!string.IsNullOrEmpty(documentName))
                                    break;
                            }
                        }
                    }
                }
                else {
                    // With no document pattern, the document name is the same as the group name.
                    documentName = documentGroupName;
                }

                if (!string.IsNullOrEmpty(documentGroupName)) {
                    DocumentInfo? documentInfo = null;
                    // ProcessId is assumed to be present whenever the jump-list retriever is
                    // enabled.
                    if (_jumpListRecentFileRetriever?.IsEnabled ?? false) {
                        var (recentFile, exceededRetry) =
                            _jumpListRecentFileRetriever.GetRecentFilePathDocument(documentGroupName,
                                application.ProcessId!.Value);

                        documentInfo = new DocumentInfo {
                            DocumentGroupName = documentGroupName,
                            DocumentName = recentFile ?? documentName,
                            DocumentType = "Box",
                        };

                        // Jump-list results are cached only after the retriever reports that its
                        // retries are used up, and then only if a file was found or the cache's
                        // retry check passes; otherwise the next call asks again.
                        if (exceededRetry) {
                            if (recentFile is not null ||
                                _recentFileCache.CheckJumpListFileRetryExceeded(true))
                            {
                                _recentFileCache.Cache(application, documentInfo);
                            }
                        }
                    }
                    else {
                        documentInfo = new DocumentInfo {
                            DocumentGroupName = documentGroupName,
                            DocumentName = documentName,
                            DocumentType = "Box",
                        };
                        // Results without jump-list lookup are always cached.
                        _recentFileCache.Cache(application, documentInfo);
                    }

                    return documentInfo;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Counts matches through the evaluator so a non-matching pattern can be told apart from a
    /// replacement that leaves the text unchanged; on no match, result is the original title.
    /// match.Result expands $1-style references in replaceFormat.
    /// </summary>
    private bool ApplyRule(string windowTitle, string pattern, string replaceFormat, out string? result) {
        var replacementCount = 0;

        result = Regex.Replace(windowTitle, pattern, match => {
            replacementCount++;
            return match.Result(replaceFormat);
        });

        return replacementCount > 0;
    }

    public void Dispose() {
        lock (_lock) {
            StopFileWatcher();
        }
    }

    private void StartFileWatcher() {
        try {
            StopFileWatcher();
            _fileWatcher = new CustomTitleFileWatcher(LocalRulesFilePath);
            _fileWatcher.Changed += OnFileWatcherChanged;
            _fileWatcher.Start();
        }
        catch (Exception ex) {
            ApplicationLog.WriteError(ex);
        }
    }

    private void StopFileWatcher() {
        if (_fileWatcher is not null) {
            _fileWatcher.Changed -= OnFileWatcherChanged;
            _fileWatcher.Stop();
            _fileWatcher = null;
        }
    }

    /// <summary>
    /// Runs on the watcher's callback, so it takes the same lock GetDocument uses before dropping
    /// the cached rules.
    /// </summary>
    private void OnFileWatcherChanged(object? sender, EventArgs e) {
        lock (_lock) {
            _cachedRules = null;
        }
    }

    /// <summary>
    /// A missing file leaves contents empty and yields no rules; any exception is logged and also
    /// yields an empty array. Each kept line must not start with "#" and must contain a tab after
    /// its first character, so fields 0 and 1 always exist. Fields are process name, title pattern,
    /// document pattern, title replacement and document replacement; for example, "notepad\t(.*) -
    /// Notepad" sets only the first two.
    /// </summary>
    private static WindowRule[] GetRulesFromFile(string filePath) {
        try {
            var contents = "";
            IOHelper.PerformIOActionWithRetry(() => {
                if (File.Exists(filePath)) {
                    contents = File.ReadAllText(filePath, Encoding.UTF8);
                }
            });

            return contents
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Where(line => !line.StartsWith("#") && line.IndexOfAny(new[] { '\t' }) > 0)
                .Select(line => {
                    var split = line.Split('\t', StringSplitOptions.None);
                    return new WindowRule {
                        ProcessName = split[0].Trim(),
                        WindowTitlePattern = split[1].Trim(),
                        DocumentPattern = GetTrimmedField(split, 2),
                        TitleReplacement = GetTrimmedField(split, 3),
                        DocumentReplacement = GetTrimmedField(split, 4)
                    };
                }).ToArray();
        }
        catch (Exception ex) {
            ApplicationLog.WriteError(ex);
            return new WindowRule[0];
        }
    }

    /// <summary>
    /// Returns null for an index past the end or a blank field, so optional columns read as "not
    /// set" rather than as an empty pattern.
    /// </summary>
    internal static string? GetTrimmedField(string[] arr, int idx) {
        if (arr.Length <= idx)
            return null;
        var s = arr[idx];
        if (s?.Trim() is not { Length: > 0 } split)
            return null;
        return split;
    }

    private class WindowRule {
        public string? ProcessName { get; set; }
        public string? WindowTitlePattern { get; set; }
        public string? DocumentPattern { get; set; }
        public string? TitleReplacement { get; set; }
        public string? DocumentReplacement { get; set; }
    }
}
