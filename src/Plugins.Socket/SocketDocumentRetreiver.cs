using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

public class SocketDocumentRetreiver : IDocumentRetreiver
{
    private DocumentSocketServer _documentSocketServer;
    
    public SocketDocumentRetreiver()
    {
        _documentSocketServer = new DocumentSocketServer();
    }
    
    public DocumentInfo GetDocument(ApplicationInfo application)
    {
        return DocumentSocketServer.GetDocument(application.ProcessName, application.ProcessId);
    }
}
