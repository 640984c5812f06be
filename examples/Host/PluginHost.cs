// Does ManicTime's part with the plug-ins: builds the container, runs every IServiceConfigurator,
// creates every [Plugin] class, and answers one command a line.
using System.Reflection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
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

    /// <param name="settingsFile">JSON: the GlobalAppSettings values, with DataDir and ContentDir.</param>
    public PluginHost(string settingsFile = null)
    {
        var settings = settingsFile == null ? new JObject() : JObject.Parse(File.ReadAllText(settingsFile));
        var dataDir = (string)settings["DataDir"] ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ManicTime");
        settings["DataDir"] = dataDir;
        _context = new PluginContext
        {
            AssemblyDir = Path.GetDirectoryName(typeof(PluginHost).Assembly.Location),
            ContentDir = (string)settings["ContentDir"] ?? Path.Combine(dataDir, "Plugins", "Content")
        };

        var types = PluginTypes();
        var services = new ServiceCollection();
        foreach (var type in types.Where(t => typeof(IServiceConfigurator).IsAssignableFrom(t) && !t.IsAbstract))
            ((IServiceConfigurator)CreateConfigurator(type)).ConfigureServices(services);

        var builder = new ContainerBuilder();
        builder.Populate(services);
        builder.RegisterInstance(new GlobalAppSettings(settings));
        var pluginTypes = types.Where(t => t.GetCustomAttribute<PluginAttribute>() != null).ToArray();
        foreach (var type in pluginTypes)
            builder.RegisterType(type).SingleInstance();
        _container = builder.Build();
        _plugins = pluginTypes.Select(_container.Resolve).ToList();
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
                _ => "unknown command: " + parts[0]
            };
        }
        catch (Exception ex)
        {
            return "error: " + ex.Message;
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
