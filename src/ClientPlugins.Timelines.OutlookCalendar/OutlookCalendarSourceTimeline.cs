using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar;

/// <summary>The source timeline of an Outlook calendar whose categories are shown as timelines.</summary>
public class OutlookCalendarSourceTimeline : OutlookCalendarTimeline
{
    public const string SourceTimelineTypeName = "ManicTime/OutlookCalendarSource";

    public OutlookCalendarSourceTimeline(TimelineType timelineType, Func<Timeline, SimpleFactory<SingleGroupActivity>> getActivityFactory,
        OutlookCalendarSourceGroupingRules groupingRules)
        : base(timelineType, SourceTimelineTypeName, OutlookCalendarPlugin.SourceTypeName, a => a.TimelineType.GetDefaultDisplayName())
    {
        GetActivityFactory = getActivityFactory;
        GroupingRules = groupingRules;
    }

    public Func<Timeline, SimpleFactory<SingleGroupActivity>> GetActivityFactory { get; }

    public OutlookCalendarSourceGroupingRules GroupingRules { get; }
}
