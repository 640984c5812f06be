/*
 * Registers BluebeamRevuRetriever as the single shared IDocumentRetreiver in the dependency
 * injection container when plugin services are configured.
 */
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.BluebeamRevu;

public class BluebeamRevuPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IDocumentRetreiver, BluebeamRevuRetriever>();
    }
}
