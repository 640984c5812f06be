using System.Net;
using Finkit.ManicTime.Shared.Logging;
using WebSocketSharp.Server;

namespace Plugins.Socket;

public partial class DocumentSocketServer
{
    // browser extensions look for the server on these ports
    private const int FirstPort = 42870;
    private const int LastPort = 42879;

    private void StartServer()
    {
        if (_server?.IsListening == true)
            return;

        for (var port = FirstPort; port <= LastPort; port++)
        {
            try
            {
                var server = new WebSocketServer(IPAddress.Loopback, port, false);
                server.AddWebSocketService<DocumentExtension>("/manictime-document/");
                server.Start();
                _server = server;
                return;
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteInfo("Document socket server cannot listen on port {0}: {1}", port, ex.Message);
            }
        }

        ApplicationLog.WriteError($"Document socket server found no free port in {FirstPort}-{LastPort}");
    }
}
