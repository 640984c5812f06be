/*
 * Yields Google Calendar events as timeline activities, one day at a time from the last requested
 * day back to the first. Each day's events come from the importer for that day's shifted start and
 * end, then are returned latest end time first. The day start shift is read once per enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Time;
using Finkit.ManicTime.Common;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;
        private readonly GlobalAppSettings globalAppSettings;

        public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
        {
            // The cast throws if the timeline is another type, but only once enumeration begins,
            // since this is an iterator.
            var calendarsTimeline = (GoogleCalendarTimeline)timeline;
            DayStartShift dayStartShift = globalAppSettings.GetSnapshot(null, false).GetDayStartShift();
            // Walks backwards, e.g. startDate 3 and endDate 5 give days 5, 4, 3; startDate after
            // endDate yields nothing.
            for (var date = endDate; date >= startDate; date--)
            {
                // The factories create groups and activities tied to this timeline.
                var activities = googleCalendarImporter.GetEvents(calendarsTimeline.TimelineKey, () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline), calendarsTimeline.CalendarsToShow, WindowsDayStartShiftHelper.AsStartDateTime(date, (TimeSpan)dayStartShift), WindowsDayStartShiftHelper.AsEndDateTime(date, (TimeSpan)dayStartShift));

                foreach (var activity in activities.OrderByDescending(a => a.EndTime))
                    yield return activity;
            }
        }
    }
}
