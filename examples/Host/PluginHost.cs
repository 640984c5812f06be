// Does ManicTime's part with the plug-ins: builds the container, runs every IServiceConfigurator,
// creates every [Plugin] class, and answers one command a line.
using System.Reflection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Host;

public sealed class PluginHost : IDisposable
{
    private readonly IContainer _container;
    private readonly PluginContext _context;
    private readonly List<object> _plugins;
    private readonly PluginRegistry _registry = new();

    /// <summary>The container with the plug-ins' services and the registries, as the host's screens resolve them.</summary>
    public ILifetimeScope Container => _container;

    /// <param name="settingsFile">JSON: the GlobalAppSettings values, with DataDir and ContentDir.</param>
    public PluginHost(string settingsFile = null)
    {
        var settings = settingsFile == null ? new JObject() : JObject.Parse(File.ReadAllText(settingsFile));
        var dataDir = (string)settings["DataDir"] ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ManicTime");
        settings["DataDir"] = dataDir;
        _context = new PluginContext
        {
            AssemblyDir = Path.GetDirectoryName(typeof(PluginHost).Assembly.Location),
            ContentDir = (string)settings["ContentDir"] ?? Path.Combine(dataDir, "Plugins", "Content"),
            Spec = new PluginSpec()
        };

        var types = PluginTypes();
        var services = new ServiceCollection();
        foreach (var type in types.Where(t => typeof(IServiceConfigurator).IsAssignableFrom(t) && !t.IsAbstract))
            ((IServiceConfigurator)CreateConfigurator(type)).ConfigureServices(services);

        var builder = new ContainerBuilder();
        builder.Populate(services);
        builder.RegisterInstance(new GlobalAppSettings(settings));
        builder.RegisterInstance(_context);
        builder.RegisterInstance(_registry).AsSelf().AsImplementedInterfaces();
        builder.RegisterType<Translator>().As<ITranslator>().SingleInstance();
        builder.RegisterType<PasswordEncryption>().As<IPE>().SingleInstance();
        builder.RegisterType<TimelinesMessageClient>().SingleInstance();
        var pluginTypes = types.Where(t => t.GetCustomAttribute<PluginAttribute>() != null).ToArray();
        foreach (var type in pluginTypes)
            builder.RegisterType(type).SingleInstance();
        _container = builder.Build();
        _plugins = pluginTypes.Select(_container.Resolve).ToList();
        foreach (var plugin in _plugins)
            RegisterTimelineMethods(plugin);
    }

    public string Execute(string line)
    {
        var parts = line.Trim().Split(' ', 2);
        var argument = parts.Length > 1 ? parts[1] : "";
        try
        {
            return parts[0] switch
            {
                "document" => Document(JsonConvert.DeserializeObject<ApplicationInfo>(argument)),
                "status" => Status(JsonConvert.DeserializeObject<ActiveProcess>(argument)),
                "dayview" => DayView(argument.Split(' ')),
                "fetch" => Fetch(argument.Split(' ')),
                _ => "unknown command: " + parts[0]
            };
        }
        catch (Exception ex)
        {
            return "error: " + ErrorMessage(ex);
        }
    }

    /// <summary>dayview timeline.json from to: the activities of the timeline's day view loader.</summary>
    private string DayView(string[] arguments)
    {
        var timeline = ReadTimeline(arguments[0]);
        var loader = _registry.GetDayViewLoader(timeline.TypeName) ?? throw new ArgumentException("No day view loader for " + timeline.TypeName);
        var loaded = new TaskCompletionSource<string>();
        loader.BeginLoad(new Dictionary<Timeline, object> { [timeline] = timeline.Timestamp }, DateTime.Parse(arguments[1]), DateTime.Parse(arguments[2]),
            (results, exception) =>
            {
                var error = exception ?? results.GetValueOrDefault(timeline)?.Error;
                loaded.TrySetResult(error != null ? "error: " + ErrorMessage(error) : Print(results[timeline].Activities));
            });
        return loaded.Task.Result;
    }

    /// <summary>fetch timeline.json startDate endDate: the activities of the timeline's activity fetcher.</summary>
    private string Fetch(string[] arguments)
    {
        var timeline = ReadTimeline(arguments[0]);
        var fetcher = _registry.GetActivityFetcher(timeline.TypeName) ?? throw new ArgumentException("No activity fetcher for " + timeline.TypeName);
        return Print(fetcher.Enumerate(timeline, DateOnly.Parse(arguments[1]).DayNumber, DateOnly.Parse(arguments[2]).DayNumber, null, DefaultNodeBehavior.Collapsed));
    }

    /// <summary>A timeline file: {TimelineType, TimelineKey, DisplayName, Properties: {name: value}}.</summary>
    private Timeline ReadTimeline(string file)
    {
        var json = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(file), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        var timeline = _registry.Create((string)json["TimelineType"], (string)json["DisplayName"]);
        timeline.TimelineKey = (string)json["TimelineKey"];
        foreach (var property in (JObject)json["Properties"] ?? new JObject())
            timeline.Properties[property.Key] = property.Value is JValue value ? value.Value : property.Value;
        return timeline;
    }

    private static string Print(IEnumerable<Activity> activities)
    {
        var lines = activities.Select(a => $"{a.StartTime:yyyy-MM-dd HH:mm} {a.EndTime:yyyy-MM-dd HH:mm} {a.DisplayName} | {a.Group?.DisplayName} #{a.Group?.Color & 0xFFFFFF:X6}").ToList();
        return lines.Count == 0 ? "no activities" : string.Join(Environment.NewLine, lines);
    }

    private static string ErrorMessage(Exception exception) => ((exception as AggregateException)?.GetBaseException() ?? exception).Message;

    /// <summary>Registers the timeline factory of each [TimelineRegistration] method of a plug-in, by the type name of the timeline it creates.</summary>
    private void RegisterTimelineMethods(object plugin)
    {
        var methods = plugin.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(m => m.GetCustomAttribute<TimelineRegistrationAttribute>() != null);
        foreach (var method in methods)
        {
            var timelineType = new TimelineType();
            Timeline Create() => (Timeline)method.Invoke(plugin, method.GetParameters()
                .Select(p => p.ParameterType == typeof(TimelineType) ? timelineType : _container.Resolve(p.ParameterType)).ToArray());
            timelineType.Name = Create().TypeName;
            _registry.RegisterTimelineFactory(timelineType.Name, Create);
        }
    }

    private string Document(ApplicationInfo application)
    {
        var retrievers = _container.Resolve<IEnumerable<IDocumentRetreiver>>()
            .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0);
        foreach (var retriever in retrievers)
        {
            var document = retriever.GetDocument(application);
            if (document != null)
                return JsonConvert.SerializeObject(document);
        }

        return "no document";
    }

    private string Status(ActiveProcess process)
    {
        var providers = _container.Resolve<IEnumerable<IApplicationStatusProvider>>()
            .OrderByDescending(p => p.GetType().GetCustomAttribute<ApplicationStatusProviderAttribute>()?.ApplicationStatusPriority);
        foreach (var provider in providers)
        {
            var status = provider.GetApplicationStatus(process, 0);
            if (status != null)
                return status.ToString();
        }

        return "no status";
    }

    private object CreateConfigurator(Type type)
    {
        var parameters = type.GetConstructors()[0].GetParameters();
        return parameters.Length == 0 ? Activator.CreateInstance(type) : Activator.CreateInstance(type, _context);
    }

    private static Type[] PluginTypes()
    {
        try
        {
            return typeof(Plugins.Socket.DocumentSocketServer).Assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            // the WPF views cannot be loaded where WPF is not
            return ex.Types.Where(t => t != null).ToArray();
        }
    }

    public void Dispose() => _container.Dispose();
}
