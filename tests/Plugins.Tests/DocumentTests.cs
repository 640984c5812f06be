using System.Net.WebSockets;
using System.Text;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugins.Tests;

public class DocumentTests
{
    [Fact]
    public async Task Browser_document_and_private_status_come_from_the_socket()
    {
        using var host = new PluginHost();
        const string edge = "{\"ProcessName\":\"msedge\",\"ProcessId\":4242}";

        await AssertAnswer(host, "{\"ProcessName\":\"msedge\",\"ProcessId\":4242,\"Title\":\"Docs\",\"Url\":\"https://example.org/a/b\",\"IsPrivate\":false}",
            "document " + edge, "{\"DocumentName\":\"https://example.org/a/b\",\"DocumentGroupName\":\"example.org\",\"DocumentType\":\"RepositoryProvider\",\"Title\":\"Docs\"}");
        Assert.Equal("Active", host.Execute("status " + edge));

        await AssertAnswer(host, "{\"ProcessName\":\"msedge\",\"ProcessId\":4242,\"Url\":\"https://example.org/private\",\"IsPrivate\":true}",
            "status " + edge, "PrivateBrowsing");

        Assert.Equal("no document", host.Execute("document {\"ProcessName\":\"notepad\",\"ProcessId\":4243}"));
        Assert.Equal("no status", host.Execute("status {\"ProcessName\":\"notepad\",\"ProcessId\":4243}"));
    }

    [Theory]
    [InlineData("{\"ProcessName\":\"MSEdge\",\"DocumentType\":\"FilePath\",\"Document\":\"/srv/a/b.txt\"}", "chrome",
        "{\"DocumentName\":\"/srv/a/b.txt\",\"DocumentGroupName\":\"b.txt\",\"DocumentType\":\"FilePath\",\"Title\":null}")]
    [InlineData("{\"ProcessName\":\"opera\",\"ProcessId\":5001,\"DocumentType\":\"Mail\",\"Document\":\"inbox\",\"DocumentGroup\":\"mail\"}", "opera",
        "{\"DocumentName\":\"inbox\",\"DocumentGroupName\":\"mail\",\"DocumentType\":\"Mail\",\"Title\":null}")]
    [InlineData("{\"ProcessName\":\"brave\",\"ProcessId\":5002,\"DocumentType\":\"DocumentPath\",\"Document\":\"file:///srv/a/b.txt\"}", "brave",
        "{\"DocumentName\":\"file:///srv/a/b.txt\",\"DocumentGroupName\":\"file:///srv/a/b.txt\",\"DocumentType\":\"DocumentPath\",\"Title\":null}")]
    public async Task Browser_message_rules(string message, string processName, string expected)
    {
        using var host = new PluginHost();

        // a message without a process id is found by the browser's mapped process name
        var processId = message.Contains("ProcessId") ? message.Split("\"ProcessId\":")[1].Split(',')[0] : "1";
        await AssertAnswer(host, message, $"document {{\"ProcessName\":\"{processName}\",\"ProcessId\":{processId}}}", expected);
    }

    [Fact]
    public void Bluebeam_document_is_the_newest_reg_bk_entry_of_the_window_title()
    {
        var dataHome = Directory.CreateTempSubdirectory().FullName;
        var previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        try
        {
            var bk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bluebeam Software\\20", "reg.bk");
            Directory.CreateDirectory(Path.GetDirectoryName(bk));
            using (var writer = new BinaryWriter(File.Create(bk), Encoding.UTF8))
            {
                writer.Write(0L);
                writer.Write(4u);
                writer.Write(0u);
                foreach (var (folder, file, ticks) in new[] { ("/old", "Plan.pdf", 1L), ("/new", "Plan.pdf", 2L), ("/other", "Site.pdf", 3L), ("/four", "Plan4.pdf", 4L) })
                {
                    writer.Write(0L);
                    writer.Write(false);
                    writer.Write(folder);
                    writer.Write(file);
                    writer.Write(ticks);
                    writer.Write(1);
                    writer.Write("");
                    writer.Write("user");
                }
            }

            using var host = new PluginHost();
            Assert.Equal("{\"DocumentName\":\"/new/Plan.pdf\",\"DocumentGroupName\":\"Plan.pdf\",\"DocumentType\":\"Bluebeam Revu document\",\"Title\":null}",
                host.Execute("document {\"ProcessName\":\"Revu.exe\",\"WindowTitle\":\"Plan - Revu 20\",\"ProductMajorPart\":20}"));
            Assert.Equal("{\"DocumentName\":\"/four/Plan4.pdf\",\"DocumentGroupName\":\"Plan4.pdf\",\"DocumentType\":\"Bluebeam Revu document\",\"Title\":null}",
                host.Execute("document {\"ProcessName\":\"Revu.exe\",\"WindowTitle\":\"Plan4 - Revu 20\",\"ProductMajorPart\":20}"));
            Assert.Equal("no document", host.Execute("document {\"ProcessName\":\"Revu.exe\",\"WindowTitle\":\"Revu 20\",\"ProductMajorPart\":20}"));
            Assert.Equal("no document", host.Execute("document {\"ProcessName\":\"Revu.exe\",\"WindowTitle\":\"Plan - Revu 20\"}"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
        }
    }

    [Theory]
    [InlineData("visio.exe")]
    [InlineData("winproj")]
    [InlineData("Inventor")]
    public void Com_application_not_running_gives_no_document(string processName)
    {
        using var host = new PluginHost();

        Assert.Equal("no document", host.Execute($"document {{\"ProcessName\":\"{processName}\",\"WindowTitle\":\"Drawing1\"}}"));
    }

    private static async Task AssertAnswer(PluginHost host, string message, string command, string expected)
    {
        // websocket-sharp drops a message that comes while it still opens the session: send again until one is taken
        for (var i = 0; i < 10 && host.Execute(command) != expected; i++)
        {
            using var socket = new ClientWebSocket();
            await socket.ConnectAsync(new Uri("ws://127.0.0.1:42870/manictime-document/"), CancellationToken.None);
            await Task.Delay(100 * i);
            await socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
            await Task.Delay(300);
            try
            {
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
            catch (WebSocketException)
            {
                // the server gave up the session
            }
        }

        Assert.Equal(expected, host.Execute(command));
    }
}
