// The start: examples/Host [settings.json], then one command a line on standard input.
using Host;

using var host = new PluginHost(args.FirstOrDefault());
Console.WriteLine("ready");
string line;
while ((line = Console.ReadLine()) != null)
{
    if (!string.IsNullOrWhiteSpace(line))
        Console.WriteLine(host.Execute(line));
}
