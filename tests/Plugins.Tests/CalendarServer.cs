using System.Diagnostics;

namespace Plugins.Tests;

/// <summary>Runs stubs/CalendarServer on 127.0.0.1 with the given data and points the program at it.</summary>
public sealed class CalendarServer : IDisposable
{
    private readonly Process _process;

    public CalendarServer(string dataJson)
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Plugins.sln")))
            root = Path.GetDirectoryName(root);
        var server = Directory.GetFiles(Path.Combine(root, "stubs", "CalendarServer", "bin"), "CalendarServer.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        var data = Path.GetTempFileName();
        File.WriteAllText(data, dataJson);

        _process = Process.Start(new ProcessStartInfo("dotnet", [server, data, "--urls", "http://127.0.0.1:0"]) { RedirectStandardOutput = true });
        string line;
        while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains("Now listening on: "))
        {
        }

        var url = line!.Split("Now listening on: ")[1].Trim() + "/";
        Environment.SetEnvironmentVariable("MICROSOFT_GRAPH_URL", url + "v1.0/");
        Environment.SetEnvironmentVariable("EXCHANGE_EWS_URL", url + "ews/Exchange.asmx");
        Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_URL", url + "calendar/v3/");
    }

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
    }
}
