using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.AutoDeskInventor;

/// <summary>
/// Registers the Autodesk Inventor document retriever implementation.
/// </summary>
public class AutoDeskInventorPluginServiceConfigurator : IServiceConfigurator
{
    /// <inheritdoc/>
    public void ConfigureServices(IServiceCollection services)
    {
        // A single InventorRetriever instance serves every IDocumentRetreiver request for the
        // container's lifetime.
        services.AddSingleton<IDocumentRetreiver, InventorRetriever>();
    }
}
