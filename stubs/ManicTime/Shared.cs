// Stand-in for ManicTime's shared helpers: cache, log, URI and string helpers.
using System.Diagnostics;

namespace Finkit.ManicTime.Shared
{
    /// <summary>A cache bounded in size and in the age of its entries; a null key finds nothing.</summary>
    public class LruCache<TKey, TValue>
    {
        private readonly int? _maximumItemsInCache;
        private readonly TimeSpan? _maximumTimeToStoreInCache;
        private readonly LinkedList<(TKey Key, TValue Value, DateTime Stored)> _entries = new();

        public LruCache(int? maximumItemsInCache, TimeSpan? maximumTimeToStoreInCache)
        {
            _maximumItemsInCache = maximumItemsInCache;
            _maximumTimeToStoreInCache = maximumTimeToStoreInCache;
        }

        public TValue this[TKey key]
        {
            get => GetValueOrDefault(key);
            set
            {
                lock (_entries)
                {
                    Remove(key);
                    _entries.AddFirst((key, value, DateTime.UtcNow));
                    while (_entries.Count > _maximumItemsInCache)
                        _entries.RemoveLast();
                }
            }
        }

        public TValue GetValueOrDefault(TKey key)
        {
            if (key == null)
                return default;
            lock (_entries)
            {
                var node = Find(key);
                if (node == null)
                    return default;
                _entries.Remove(node);
                if (DateTime.UtcNow - node.Value.Stored > _maximumTimeToStoreInCache)
                    return default;
                _entries.AddFirst(node);
                return node.Value.Value;
            }
        }

        private void Remove(TKey key)
        {
            var node = Find(key);
            if (node != null)
                _entries.Remove(node);
        }

        private LinkedListNode<(TKey Key, TValue Value, DateTime Stored)> Find(TKey key)
        {
            for (var node = _entries.First; node != null; node = node.Next)
                if (EqualityComparer<TKey>.Default.Equals(node.Value.Key, key))
                    return node;
            return null;
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class UriParserHelper
    {
        public static Uri TryParse(string text)
        {
            return Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri : null;
        }
    }

    public static class StringExtensions
    {
        public static bool IsAnyOfIgnoringCase(this string value, params string[] candidates)
        {
            return candidates.Any(c => string.Equals(value, c, StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace Finkit.ManicTime.Shared.Logging
{
    /// <summary>The host's log: written to standard error.</summary>
    public static class ApplicationLog
    {
        public static void WriteInfo(string message, params object[] args) => Write("INFO", args.Length == 0 ? message : string.Format(message, args));

        public static void WriteError(string message) => Write("ERROR", message);

        public static void WriteError(Exception exception) => Write("ERROR", exception.ToString());

        public static void WriteError(string message, Exception exception) => Write("ERROR", message + ": " + exception);

        private static void Write(string level, string message)
        {
            Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss} {level} {message}");
        }
    }
}
