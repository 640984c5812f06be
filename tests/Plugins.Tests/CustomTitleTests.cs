using System.Text;
using Host;
using OpenMcdf;
using Xunit;

namespace Plugins.Tests;

public class CustomTitleTests
{
    private const string Todo = "document {\"ProcessName\":\"notepad\",\"ProcessId\":7,\"WindowTitle\":\"todo.txt - Notepad\"}";

    [Theory]
    [InlineData("notepad\t^(.*) - Notepad$", "todo.txt - Notepad", "todo.txt", "todo.txt")]
    [InlineData("NotePad\t^(.*) - Notepad$\t^(.*)\\.txt - Notepad$\t\t$1 notes", "todo.txt - Notepad", "todo.txt", "todo notes")]
    [InlineData("notepad\t^(.*) - (.*) - Notepad$\t\t$2", "todo.txt - work - Notepad", "work", "work")]
    [InlineData("notepad\t^(.*) - Notepad$", "Untitled", null, null)]
    [InlineData("calc\t^(.*) - Notepad$", "todo.txt - Notepad", null, null)]
    public void Window_title_gives_box_document_by_the_rules(string rules, string title, string? group, string? name)
    {
        using var host = NewHost(NewDir(), rules);

        Assert.Equal(group == null ? "no document" : Box(name, group),
            host.Execute($"document {{\"ProcessName\":\"notepad\",\"ProcessId\":7,\"WindowTitle\":\"{title}\"}}"));
    }

    [Fact]
    public void First_start_writes_the_default_rules_file()
    {
        var dir = NewDir();
        using var host = NewHost(dir);

        Assert.StartsWith("# Custom title rules", File.ReadAllText(Path.Combine(dir, "content", "CustomTitle.txt")));
        Assert.Equal("no document", host.Execute(Todo));
    }

    [Theory]
    [InlineData(false, "todo.txt")]
    [InlineData(true, "new")]
    public void Old_rules_file_moves_unless_the_new_one_is_customised(bool newFileCustomised, string expected)
    {
        var dir = NewDir();
        Directory.CreateDirectory(Path.Combine(dir, "Plugins", "CustomTitle"));
        Directory.CreateDirectory(Path.Combine(dir, "content"));
        File.WriteAllText(Path.Combine(dir, "Plugins", "CustomTitle", "CustomTitle.txt"), "notepad\t^(.*) - Notepad$");
        if (newFileCustomised)
            File.WriteAllText(Path.Combine(dir, "content", "CustomTitle.txt"), "notepad\t^(.*) - Notepad$\t\tnew");

        using var host = NewHost(dir);

        Assert.Equal(Box(expected, expected), host.Execute(Todo));
        Assert.Equal(newFileCustomised, File.Exists(Path.Combine(dir, "Plugins", "CustomTitle", "CustomTitle.txt")));
    }

    [Fact]
    public void Edited_rules_file_is_read_again()
    {
        var dir = NewDir();
        using var host = NewHost(dir, "notepad\t^(.*) - Notepad$");
        Assert.Equal(Box("todo.txt", "todo.txt"), host.Execute(Todo));

        File.WriteAllText(Path.Combine(dir, "content", "CustomTitle.txt"), "notepad\t^(.*) - Notepad$\t\tNotes");

        // other windows each time: a window keeps its document for a while
        var answer = "";
        for (var i = 0; i < 50 && !answer.Contains("Notes"); i++)
        {
            Thread.Sleep(100);
            answer = host.Execute($"document {{\"ProcessName\":\"notepad\",\"ProcessId\":{i},\"WindowTitle\":\"plan{i}.txt - Notepad\"}}");
        }

        Assert.Equal(Box("Notes", "Notes"), answer);
    }

    [Theory]
    [InlineData(true, "/srv/work/todo.txt")]
    [InlineData(false, "todo.txt")]
    public void Jump_list_gives_the_full_path_when_enabled(bool enable, string expected)
    {
        var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        var dir = NewDir();
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        try
        {
            var folder = Path.Combine(dir, "Microsoft", "Windows", "Recent", "AutomaticDestinations");
            Directory.CreateDirectory(folder);
            var now = DateTime.Now;
            WriteJumpList(Path.Combine(folder, "a1b2c3d4e5f60718.automaticDestinations-ms"),
                ("/srv/old/todo.txt", now.AddDays(-2)), ("/srv/work/todo.txt", now.AddMinutes(-1)), ("/srv/work/old-todo.txt", now));
            // a jump list of an application id that is skipped
            WriteJumpList(Path.Combine(folder, "272702e5a7f842d7.automaticDestinations-ms"), ("/srv/skipped/todo.txt", now));

            using var host = NewHost(dir, "notepad\t^(.*) - Notepad$", enable);

            Assert.Equal(Box(expected, "todo.txt"), host.Execute(Todo));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
        }
    }

    private static string Box(string name, string group) =>
        $"{{\"DocumentName\":\"{name}\",\"DocumentGroupName\":\"{group}\",\"DocumentType\":\"Box\",\"Title\":null}}";

    private static string NewDir() => Directory.CreateTempSubdirectory().FullName;

    private static PluginHost NewHost(string dir, string rules = null, bool enable = false)
    {
        if (rules != null)
        {
            Directory.CreateDirectory(Path.Combine(dir, "content"));
            File.WriteAllText(Path.Combine(dir, "content", "CustomTitle.txt"), rules);
        }

        var settings = Path.Combine(dir, "settings.json");
        File.WriteAllText(settings, $"{{\"DataDir\":\"{dir}\",\"ContentDir\":\"{Path.Combine(dir, "content")}\",\"customtitle.enable\":{(enable ? "true" : "false")}}}");
        return new PluginHost(settings);
    }

    /// <summary>Writes a jump list: a compound file whose DestList stream (version 4) holds the paths with their times.</summary>
    private static void WriteJumpList(string file, params (string Path, DateTime Time)[] entries)
    {
        using var root = RootStorage.Create(file);
        using var writer = new BinaryWriter(root.CreateStream("DestList"));
        writer.Write(4);
        writer.Write(entries.Length);
        writer.Write(new byte[24]);
        foreach (var (path, time) in entries)
        {
            writer.Write(new byte[0x64]);
            writer.Write(time.ToFileTime());
            writer.Write(new byte[0x14]);
            writer.Write((ushort)path.Length);
            writer.Write(Encoding.Unicode.GetBytes(path));
            writer.Write(0);
        }
    }
}
