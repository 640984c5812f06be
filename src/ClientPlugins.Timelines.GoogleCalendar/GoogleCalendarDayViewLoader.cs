/*
 * Loads Google Calendar events for day view timelines on a background work item and reports each
 * timeline separately through the completion callback. BeginLoad returns at once. For every
 * timeline it passes the timeline's key, calendar list and the requested range to the importer. It
 * then invokes onLoadComplete with a one-entry dictionary holding either the loaded result, or a
 * null result plus the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        readonly ITimelineEntityFactory timelineEntityFactory;
        readonly GoogleCalendarImporter googleCalendarImporter;

        public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // The work runs on a pool thread, so onLoadComplete is called from that thread rather
            // than from the caller's.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        // A failure on one timeline, including a failed cast when the timeline is
                        // not a GoogleCalendarTimeline, is reported for that timeline alone, and
                        // the loop moves on to the next one.
                        try
                        {
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t, t =>
                            {
                                // Folders are always empty for this source; events come back as
                                // activities grouped per calendar, with null as the third
                                // argument.
                                return new DayViewLoadResult(
                                    googleCalendarImporter.GetEvents(
                                        ((GoogleCalendarTimeline)t).TimelineKey,
                                        () => timelineEntityFactory.Create<Group>(timeline),
                                        () => timelineEntityFactory.Create<Activity>(timeline),
                                        ((GoogleCalendarTimeline)t).CalendarsToShow,
                                        fromLocalTime, toLocalTime),
                                    new Folder[0],
                                    null);
                            }), null);
                        }
                        catch (Exception ex)
                        {
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => (DayViewLoadResult)null), ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached when an exception escapes the per-timeline handling; every key is
                    // then reported with a null result and that same exception.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null), ex);
                }
            });
        }
    }
}
