// Stand-in for ManicTime's document cache, IO retry helper and tuples that the custom title plug-in calls.
using System.IO;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    /// <summary>A document remembered for a window while its process and title stay; a temporal one for a short time only.</summary>
    public class DocumentCache
    {
        private static readonly TimeSpan TemporalTimeout = TimeSpan.FromSeconds(10);
        private readonly ApplicationInfo _application;
        private readonly DocumentCacheOption _option;
        private readonly DateTime _created = DateTime.UtcNow;

        public DocumentCache(ApplicationInfo application, DocumentInfo document, DocumentCacheOption option)
        {
            _application = application;
            _option = option;
            Document = document;
        }

        public DocumentInfo Document { get; }

        public bool IsUpToDate() => _option != DocumentCacheOption.Temporal || DateTime.UtcNow - _created < TemporalTimeout;

        public bool IsMatch(ApplicationInfo application) =>
            string.Equals(application.ProcessName, _application.ProcessName, StringComparison.OrdinalIgnoreCase)
            && application.ProcessId == _application.ProcessId
            && application.WindowTitle == _application.WindowTitle;
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class IOHelper
    {
        /// <summary>Runs the action, again after a short wait while the file is in use, at most three times.</summary>
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < 3)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}

namespace Finkit.ManicTime.Shared
{
    public class Pair<TFirst, TSecond>(TFirst first, TSecond second)
    {
        public TFirst First { get; } = first;
        public TSecond Second { get; } = second;
    }

    public class Quadruple<TFirst, TSecond, TThird, TFourth>(TFirst first, TSecond second, TThird third, TFourth fourth)
    {
        public TFirst First { get; } = first;
        public TSecond Second { get; } = second;
        public TThird Third { get; } = third;
        public TFourth Fourth { get; } = fourth;
    }
}
