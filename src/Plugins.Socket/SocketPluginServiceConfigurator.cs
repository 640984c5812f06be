using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.Socket;

public class SocketPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        //add SocketDocumentRetreiver as the IDocumentRetreiver to get the document from the web socket server
        services.AddSingleton<IDocumentRetreiver>(new SocketDocumentRetreiver());

        //add SocketStatusProvider as the IApplicationStatusProvider to get the private status from the web socket server
        services.AddSingleton<IApplicationStatusProvider, SocketStatusProvider>();
    }
}
