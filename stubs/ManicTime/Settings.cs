// Stand-in for ManicTime's settings and plug-in context: values come from the host's settings file.
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string key);
    }

    public class GlobalAppSettings
    {
        private readonly Snapshot _snapshot;

        public GlobalAppSettings(JObject values)
        {
            _snapshot = new Snapshot(values);
            Current = this;
        }

        /// <summary>The settings of the host, for its static helpers.</summary>
        internal static GlobalAppSettings Current { get; private set; }

        public IGlobalAppSettingsSnapshot GetSnapshot() => _snapshot;

        public IGlobalAppSettingsSnapshot GetSnapshot(string userName, bool refresh) => _snapshot;

        /// <summary>Calls the action on each change; the settings file is read once, so it does not change.</summary>
        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> onChange) => new Subscription();

        private class Snapshot(JObject values) : IGlobalAppSettingsSnapshot
        {
            public T Get<T>(string key) => values.TryGetValue(key, out var value) ? value.ToObject<T>() : default;
        }

        private class Subscription : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}

namespace Finkit.ManicTime.Shared
{
    using Finkit.ManicTime.Shared.AppSettings;

    public static class GlobalAppSettingsExtensions
    {
        public static string DataDir(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("DataDir");
    }
}

namespace Finkit.ManicTime.Shared.Plugins
{
    /// <summary>Marks a class that the host creates once the container is built.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginContext
    {
        public string AssemblyDir { get; set; }
        public string ContentDir { get; set; }
        public PluginSpec Spec { get; set; }
    }

    /// <summary>Describes the plug-in whose context it is.</summary>
    public class PluginSpec
    {
    }
}
