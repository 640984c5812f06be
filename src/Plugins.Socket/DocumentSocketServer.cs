using Finkit.ManicTime.Shared;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.IO;
using System.Timers;
using WebSocketSharp.Server;
using Timer = System.Timers.Timer;

namespace Plugins.Socket;

public class BrowserMessage
{
    public string ProcessName { get; set; }
    public int? ProcessId { get; set; }
    public string Title { get; set; }
    public bool? IsPrivate { get; set; }
    public string Url { get; set; }
    public string DocumentType { get; set; }
    public string Document { get; set; }
    public string DocumentName { get; set; }
    public string DocumentGroup { get; set; }
}

public partial class DocumentSocketServer
{
    public static LruCache<int?, BrowserMessage> DocumentCacheById { get; private set; }
    public static LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }
    int _clientId;

    public static Dictionary<string, string> _mapProcessNames = new Dictionary<string, string>()
    {
        { "msedge", "msedge" },
        { "chrome", "msedge" },
        { "brave", "msedge" },
        { "opera", "msedge" },
        { "firefox", "msedge" },
    };
    
    WebSocketServer _server;
    public DocumentSocketServer()
    {
        _clientId = 0;

        var expiration = TimeSpan.FromMinutes(10);

        DocumentCacheById = new LruCache<int?, BrowserMessage>(null, expiration);
        DocumentCacheByProcessName = new LruCache<string, BrowserMessage>(null, expiration);

        var timer = new Timer
        {
            AutoReset = true,
            Interval = 1 * 60 * 1000
        };

        timer.Elapsed += OnTimerElapsed;
        timer.Start();

        StartServer();
    }
    

    public static DocumentInfo GetDocument(string? processName, int? processId)
    {
        var browserMessage = FindBrowserMessage(processName, processId);

        if (browserMessage == null) return null;

        return GetDocument(browserMessage);
    }

    private static DocumentInfo GetDocument(BrowserMessage browserMessage)
    {
        if (browserMessage.DocumentType == null)
        {
            return GetDocumentFromUrl(browserMessage);
        }
        
        var documentType = browserMessage.DocumentType;
        var documentName = browserMessage.DocumentName; 
        if(documentName == null)
        {
            documentName = GetDocumentName(browserMessage.Document, documentType);
        }

        if(documentName == null)
            return null;

        var documentGroupName = browserMessage.DocumentGroup;
        if(documentGroupName == null)
        {
            documentGroupName = GetDocumentGroupName(documentName, documentType);
        }

        return new DocumentInfo
        {
            DocumentGroupName = documentGroupName,
            DocumentName = documentName,
            DocumentType = documentType,
            Title = browserMessage.Title
        };
    }

    private static DocumentInfo GetDocumentFromUrl(BrowserMessage browserMessage)
    {
        browserMessage.Document = browserMessage.Url;
        browserMessage.DocumentType = "RepositoryProvider";
        return GetDocument(browserMessage);
    }

    private static string GetDocumentName(string path, string documentType)
    {
        if (documentType != "DocumentPath")
            return path;
        var uri = Finkit.ManicTime.Shared.Helpers.UriParserHelper.TryParse(path);
        if (uri == null)
            return null;
        return uri.ToString();
    }

    private static string GetDocumentGroupName(string documentName, string documentType)
    {
        if(documentType != "RepositoryProvider")
        {
            if (documentType != "FilePath")
                return documentName;
            return Path.GetFileName(documentName);
        }
        var uri = Finkit.ManicTime.Shared.Helpers.UriParserHelper.TryParse(documentName);
        if (uri == null)
            return null;
        return uri.Host;
    }

    public static bool? IsPrivate(string? processName, int? processId)
    {
        var browserMessage = FindBrowserMessage(processName, processId);

        if (browserMessage == null)
        {
            return null;
        }

        return browserMessage.IsPrivate;
    }
    
    private static BrowserMessage FindBrowserMessage(string? processName, int? processId)
    {
        var browserMessage = DocumentCacheById.GetValueOrDefault(processId);
        if (browserMessage == null && processName != null)
        {
            browserMessage =
                DocumentCacheByProcessName.GetValueOrDefault(
                    _mapProcessNames.GetValueOrDefault(processName.ToLower())?.ToLower() ?? processName.ToLower());
        }

        return browserMessage;
    }
    
    private void OnTimerElapsed(object? sender, ElapsedEventArgs e)
    {
        StartServer();
    }
}
