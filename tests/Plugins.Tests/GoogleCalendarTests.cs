using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Host;
using System.Reflection;
using Xunit;

namespace Plugins.Tests;

public class GoogleCalendarTests
{
    // times in this machine's zone
    private static readonly string Data = """
        { "google": { "token": "good", "calendars": [
          { "id": "work", "summary": "Work", "colorId": "9", "backgroundColor": "#7986cb", "events": [
            { "id": "p1", "summary": "Planning", "location": "HQ", "start": { "dateTime": "2026-12-10T10:00:00Z" }, "end": { "dateTime": "2026-12-10T11:00:00Z" } },
            { "id": "o1", "summary": "Offsite", "start": { "date": "2026-12-10" }, "end": { "date": "2026-12-11" } } ] },
          { "id": "home", "summary": "Home", "colorId": "9", "backgroundColor": "#00aa00", "events": [
            { "id": "d1", "summary": "Dentist", "start": { "dateTime": "2026-12-10T16:00:00Z" }, "end": { "dateTime": "2026-12-10T16:30:00Z" } } ] } ] } }
        """.Replace("Z\"", new DateTime(2026, 12, 10, 12, 0, 0, DateTimeKind.Local).ToString("zzz") + "\"");

    private const string Offsite = "2026-12-10 00:00 2026-12-11 00:00 Offsite | Work #7986CB";
    private const string Planning = "2026-12-10 10:00 2026-12-10 11:00 Planning <small><i>(HQ)</i></small> | Work #7986CB";
    private const string Dentist = "2026-12-10 16:00 2026-12-10 16:30 Dentist | Home #00AA00";

    [Theory]
    [InlineData("work\",\"home", "2026-12-10 2026-12-11", Offsite + "\n" + Planning + "\n" + Dentist)]
    [InlineData("work", "2026-12-10T10:30 2026-12-10T12:00",
        "2026-12-10 10:30 2026-12-10 12:00 Offsite | Work #7986CB\n2026-12-10 10:30 2026-12-10 11:00 Planning <small><i>(HQ)</i></small> | Work #7986CB")]
    public void Day_view_shows_the_events_of_the_chosen_calendars_within_the_range(string calendars, string range, string expected)
    {
        using var server = new CalendarServer(Data);
        using var host = new PluginHost(Setup("good", calendars, out var timeline));

        Assert.Equal(expected, host.Execute($"dayview {timeline} {range}").ReplaceLineEndings("\n"));
    }

    [Fact]
    public void Fetch_enumerates_the_events_day_by_day()
    {
        using var server = new CalendarServer(Data);
        using var host = new PluginHost(Setup("good", "work\",\"home", out var timeline));

        Assert.Equal(Offsite + "\n" + Dentist + "\n" + Planning, host.Execute($"fetch {timeline} 2026-12-09 2026-12-10").ReplaceLineEndings("\n"));
    }

    [Theory]
    [InlineData("dayview {0} 2026-12-10 2026-12-11")]
    [InlineData("fetch {0} 2026-12-10 2026-12-10")]
    public void Token_the_server_does_not_know_prints_its_refusal(string command)
    {
        using var server = new CalendarServer(Data);
        using var host = new PluginHost(Setup("unknown", "work", out var timeline));

        Assert.Equal("error: The service calendar has thrown an exception. HttpStatusCode is Unauthorized. Request had invalid authentication credentials. "
            + "Expected OAuth 2 access token, login cookie or other valid authentication credential.", host.Execute(string.Format(command, timeline)));
    }

    [Fact]
    public async Task Add_timeline_page_saves_a_Google_Calendar_timeline_of_the_checked_calendars()
    {
        var settings = Setup("good", "work", out _);
        using var host = new PluginHost(settings);
        var page = ExchangeCalendarTests.Page<AddGoogleCalendarTimelineViewModel>(host, "ManicTime/GoogleCalendar");
        var tokens = Path.Combine(Path.GetDirectoryName(settings), "content", "Google.Apis.Auth.OAuth2.Responses.TokenResponse-");
        File.Copy(tokens + "key", tokens + typeof(AddGoogleCalendarTimelineViewModel).GetField("timelineKey", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page));
        await (Task<bool>)ExchangeCalendarTests.Call(page, "OnAuthorize", CancellationToken.None);
        page.CalendarList = [new() { Id = "work", IsChecked = true }, new() { Id = "home" }];
        page.ConnectionStatusVisible = true;
        var changed = new List<string>();
        page.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        Assert.True((bool)ExchangeCalendarTests.Call(page, "WriteTimeline"));
        Assert.Contains("ConnectionStatusVisible", changed);
        var timeline = (GoogleCalendarTimeline)Assert.Single(page.State.AddedTimelines);
        Assert.Equal("ManicTime/GoogleCalendar", timeline.TypeName);
        Assert.Equal(["work"], timeline.CalendarsToShow);
    }

    /// <summary>Writes the settings, the token file that sign-in stores for timeline key "key", and the timeline; returns the settings file.</summary>
    private static string Setup(string token, string calendars, out string timeline)
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var issued = DateTime.UtcNow.ToString("o");
        Directory.CreateDirectory(Path.Combine(dir, "content"));
        File.WriteAllText(Path.Combine(dir, "content", "Google.Apis.Auth.OAuth2.Responses.TokenResponse-key"),
            $$"""{"access_token":"{{token}}","token_type":"Bearer","expires_in":3599,"Issued":"{{issued}}","IssuedUtc":"{{issued}}"}""");
        timeline = Path.Combine(dir, "timeline.json");
        File.WriteAllText(timeline, $$$"""{"TimelineType":"ManicTime/GoogleCalendar","TimelineKey":"key","Properties":{"CalendarsToShow":["{{{calendars}}}"]}}""");
        File.WriteAllText(Path.Combine(dir, "settings.json"), $$"""{"DataDir":"{{dir}}","ContentDir":"{{Path.Combine(dir, "content")}}"}""");
        return Path.Combine(dir, "settings.json");
    }
}
