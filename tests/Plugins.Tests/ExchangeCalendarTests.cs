using System.Reflection;
using Autofac;
using ClientPlugins.Timelines.ExchangeCalendar;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Host;
using Newtonsoft.Json;
using Xunit;

namespace Plugins.Tests;

public class ExchangeCalendarTests
{
    private const string Holiday = "2026-12-10 00:00 2026-12-11 00:00 Holiday | Microsoft Calendar #8CCA3F";
    private const string Standup = "2026-12-10 09:00 2026-12-10 10:00 Standup (Room 1) [Work] | Microsoft Calendar #8CCA3F";
    private const string Review = "2026-12-11 14:00 2026-12-11 15:00 Review | Microsoft Calendar #8CCA3F";

    private static readonly string Data = $$"""
        { "microsoft": { "token": "good", "login": "anna@contoso.example", "password": "s3cret", "timeZone": "{{TimeZoneInfo.Local.Id}}", "events": [
          { "id": "1", "subject": "Standup", "location": "Room 1", "categories": [ "Work" ], "start": "2026-12-10T09:00:00", "end": "2026-12-10T10:00:00" },
          { "id": "2", "subject": "Holiday", "isAllDay": true, "start": "2026-12-10T00:00:00", "end": "2026-12-11T00:00:00" },
          { "id": "3", "subject": "Review", "start": "2026-12-11T14:00:00", "end": "2026-12-11T15:00:00" } ] } }
        """;

    [Theory]
    [InlineData("token", "good")]
    [InlineData("legacy", "s3cret")]
    public void Day_view_gives_the_days_events(string kind, string secret)
    {
        using var server = new CalendarServer(Data);
        using var host = NewHost(out var dir);

        Assert.Equal(Lines(Holiday, Standup), host.Execute($"dayview {Timeline(dir, kind, secret)} 2026-12-10 2026-12-11"));
    }

    [Fact]
    public void Fetch_gives_the_events_day_by_day()
    {
        using var server = new CalendarServer(Data);
        using var host = NewHost(out var dir);

        Assert.Equal(Lines(Standup, Holiday, Review), host.Execute($"fetch {Timeline(dir, "token", "good")} 2026-12-10 2026-12-11"));
    }

    [Fact]
    public void All_day_events_show_only_from_their_day_start_and_times_are_clipped()
    {
        using var server = new CalendarServer(Data);
        using var host = NewHost(out var dir);

        Assert.Equal("2026-12-10 09:30 2026-12-10 10:00 Standup (Room 1) [Work] | Microsoft Calendar #8CCA3F",
            host.Execute($"dayview {Timeline(dir, "token", "good")} 2026-12-10T09:30 2026-12-10T12:00"));
    }

    [Theory]
    [InlineData("token", "wrong", "error: Microsoft Graph: 401 InvalidAuthenticationToken: Access token is empty or invalid.")]
    [InlineData("none", "", "error: No login access token")]
    [InlineData("legacy", "wrong", "error: The HTTP request is unauthorized with client authentication scheme 'Basic'. 401 - Unauthorized: Access is denied due to invalid credentials.")]
    public void Refusals_are_reported(string kind, string secret, string expected)
    {
        using var server = new CalendarServer(Data);
        using var host = NewHost(out var dir);

        Assert.Equal(expected, host.Execute($"dayview {Timeline(dir, kind, secret)} 2026-12-10 2026-12-11"));
        Assert.Equal(expected, host.Execute($"fetch {Timeline(dir, kind, secret)} 2026-12-10 2026-12-10"));
    }

    [Fact]
    public void Add_timeline_page_saves_a_timeline_of_the_signed_in_account_and_nothing_before_sign_in()
    {
        using var server = new CalendarServer(Data);
        using var host = NewHost(out var dir);
        var page = Page<AddExchangeCalendarSourceTimelineViewModel>(host, "ManicTime/ExchangeCalendar");
        Assert.False((bool)Call(page, "SaveTimeline"));

        // what sign-in leaves: the account's token
        var signedIn = (ExchangeCalendarTimeline)host.Container.Resolve<PluginRegistry>().Create("ManicTime/ExchangeCalendar", "");
        (signedIn.AccessToken, signedIn.ValidUntilUtc, signedIn.SerializedTokenCache) = ("good", DateTimeOffset.UtcNow.AddHours(1).ToString("o"), [123, 125]);
        host.Container.Resolve<Office365Credentials>().SetGlobalCredentialsFromTimelineOptions(signedIn);
        page.IsAuthSuccess = true;

        Assert.True((bool)Call(page, "SaveTimeline"));
        Assert.Equal(Lines(Holiday, Standup), host.Execute($"dayview {Write(Assert.Single(page.State.AddedTimelines), dir)} 2026-12-10 2026-12-11"));
    }

    /// <summary>A new timeline's add-timeline page, from the factory that the plug-in registered.</summary>
    internal static T Page<T>(PluginHost host, string timelineType) where T : WizardModel<TimelineEditorWizardState>
    {
        var page = (T)host.Container.Resolve<PluginRegistry>().AddTimelineViewModelFactories[timelineType]();
        page.State = new TimelineEditorWizardState();
        return page;
    }

    /// <summary>Runs a page's private method: its sign-in or its save, which only WPF's dispatcher reaches.</summary>
    internal static object Call(object page, string method, params object[] arguments) =>
        page.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, arguments);

    /// <summary>Writes a saved timeline as a timeline file of the host.</summary>
    internal static string Write(Timeline timeline, string dir)
    {
        var file = Path.Combine(dir, "saved.json");
        File.WriteAllText(file, JsonConvert.SerializeObject(new { TimelineType = timeline.TypeName, timeline.TimelineKey, timeline.DisplayName, timeline.Properties }));
        return file;
    }

    private static PluginHost NewHost(out string dir)
    {
        dir = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(dir, "settings.json"), $"{{\"DataDir\":\"{dir}\",\"ContentDir\":\"{dir}\"}}");
        return new PluginHost(Path.Combine(dir, "settings.json"));
    }

    /// <summary>A Microsoft 365 timeline file: with a token valid for an hour, with a legacy login and encrypted password, or with neither.</summary>
    private static string Timeline(string dir, string kind, string secret)
    {
        var properties = kind switch
        {
            "token" => $"\"AccessToken\":\"{secret}\",\"ValidUntilUtc\":\"{DateTimeOffset.UtcNow.AddHours(1):o}\",\"SerializedTokenCache\":[123,125]",
            "legacy" => $"\"Login\":\"anna@contoso.example\",\"Office365Credentials\":\"{new Finkit.ManicTime.Common.Servers.Repositories.PasswordEncryption().Encrypt(secret)}\"",
            _ => ""
        };
        var file = Path.Combine(dir, kind + ".json");
        File.WriteAllText(file, $"{{\"TimelineType\":\"ManicTime/ExchangeCalendar\",\"TimelineKey\":\"m365\",\"DisplayName\":\"Work\",\"Properties\":{{{properties}}}}}");
        return file;
    }

    private static string Lines(params string[] lines) => string.Join(Environment.NewLine, lines);
}
