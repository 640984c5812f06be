/*
 * Builds a jump list file retriever and a custom title retriever from the plugin's assembly and
 * content folders, then registers both as singletons in the host's services.
 */
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.CustomTitle;

public class CustomTitlePluginServiceConfigurator : IServiceConfigurator
{
    private readonly PluginContext _pluginContext;

    public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
    {
        _pluginContext = pluginContext;
    }

    public void ConfigureServices(IServiceCollection services)
    {
        // Created once so the title retriever and the container share the same instance.
        var jumpListRecentFileRetriever = new JumpListRecentFileRetriever();
        var customTitleRetreiver =
            new CustomTitleRetreiver(_pluginContext.AssemblyDir,
                _pluginContext.ContentDir,
                jumpListRecentFileRetriever);
        services.AddSingleton<JumpListRecentFileRetriever>(jumpListRecentFileRetriever);
        services.AddSingleton<CustomTitleRetreiver>(customTitleRetreiver);
        // The same instance is registered under the interface, so resolving IDocumentRetreiver or
        // CustomTitleRetreiver yields one shared object.
        services.AddSingleton<IDocumentRetreiver>(customTitleRetreiver);
    }
}
