using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Plugins.Groups;
using Host;
using Xunit;

namespace Plugins.Tests;

public class OutlookCalendarTests
{
    [Theory]
    [InlineData(null, "Calendar")]
    [InlineData("Work; Travel", "Work")]
    [InlineData("Holiday", "Calendar")]
    public void Appointment_goes_to_its_first_known_category_or_the_calendar(string categories, string expected)
    {
        var groups = new OutlookGroups { new Group { DisplayName = "Travel" }, new Group { DisplayName = "Work" } };
        groups.SetDefaultGroup(new Group { DisplayName = "Calendar" });

        Assert.Equal(expected, groups.GetGroup(categories).DisplayName);
    }

    [Theory]
    [InlineData(1, "E74856")]
    [InlineData(26, null)]
    public void Outlook_category_colour_maps_to_a_colour(int outlookColor, string expected)
    {
        if (expected == null)
            Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(outlookColor));
        else
            Assert.Equal(unchecked((int)0xFF000000) | Convert.ToInt32(expected, 16), OutlookGroups.MapOutlookColorToColor(outlookColor));
    }

    [Fact]
    public void Day_view_and_fetch_end_in_the_error_that_Outlook_is_not_available()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var timeline = Path.Combine(dir, "timeline.json");
        File.WriteAllText(timeline, "{\"TimelineType\":\"ManicTime/OutlookCalendar\",\"Properties\":{\"OutlookCalendars\":[{\"Name\":\"Calendar\"}]}}");
        File.WriteAllText(Path.Combine(dir, "settings.json"), $"{{\"DataDir\":\"{dir}\"}}");
        using var host = new PluginHost(Path.Combine(dir, "settings.json"));

        Assert.Equal("error: Value cannot be null. (Parameter 'type')", host.Execute($"dayview {timeline} 2025-03-10 2025-03-11"));
        Assert.Equal("error: Value cannot be null. (Parameter 'type')", host.Execute($"fetch {timeline} 2025-03-10 2025-03-10"));
    }

    [Fact]
    public async Task Add_timeline_page_saves_the_checked_calendar_into_a_source_timeline_that_day_view_and_fetch_read()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(dir, "settings.json"), $"{{\"DataDir\":\"{dir}\"}}");
        using var host = new PluginHost(Path.Combine(dir, "settings.json"));
        var page = ExchangeCalendarTests.Page<AddOutlookCalendarSourceTimelineViewModel>(host, "ManicTime/OutlookCalendar");
        page.OnViewLoaded(false);
        Assert.NotNull(page.Error); // Outlook cannot be reached here; its folders:
        page.CalendarList = [new() { OutlookCalendarFolder = new() { Name = "Calendar", Id = "c1" }, IsChecked = true }, new() { OutlookCalendarFolder = new() { Name = "Holidays", Id = "h1" } }];
        page.UseCategories = false;

        Assert.True(await page.CanMoveToNextPage());
        var timeline = Assert.IsType<OutlookCalendarSourceTimeline>(Assert.Single(page.State.AddedTimelines));
        Assert.Equal(["Calendar c1"], timeline.OutlookCalendars.Select(c => $"{c.Name} {c.OutlookCalendarId}"));
        Assert.False(timeline.UseCategories);
        var file = ExchangeCalendarTests.Write(timeline, dir);
        Assert.Equal("error: Value cannot be null. (Parameter 'type')", host.Execute($"dayview {file} 2025-03-10 2025-03-11"));
        Assert.Equal("error: Value cannot be null. (Parameter 'type')", host.Execute($"fetch {file} 2025-03-10 2025-03-10"));
    }
}
