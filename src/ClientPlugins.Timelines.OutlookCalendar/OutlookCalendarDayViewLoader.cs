/*
 * Loads Outlook calendar events for day-view timelines on a background work item and reports them
 * through a callback. Each timeline is cast to OutlookCalendarTimeline, and its calendars and
 * category flag are passed to OutlookCalendarImporter.GetEvents. That call receives the requested
 * local range, the configured day-start shift and factories that create groups and activities for
 * the timeline. Results are delivered one timeline at a time, so the callback can run several
 * times for a single BeginLoad call.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
  public class OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings) : IDayViewLoader
  {
    private readonly ITimelineEntityFactory timelineEntityFactory = timelineEntityFactory;
    private readonly GlobalAppSettings GlobalAppSettings = globalAppSettings;

    public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
      Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
    {
      // BeginLoad returns at once, and every onLoadComplete call runs on the queued work item
      // rather than on the caller's thread.
      ThreadHelper.QueueUserWorkItem(() =>
      {
        try
        {
          foreach (var timeline in timelinesWithTimestamps.Keys)
          {
            try
            {
              // A timeline of any other type throws InvalidCastException here, and the catch below
              // reports it with a null result.
              var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;

              // The day-start shift is read from a fresh settings snapshot for each timeline, and
              // the result pairs the events with an empty folder list.
              onLoadComplete(new[] { timeline }.ToDictionary<Timeline, Timeline, DayViewLoadResult>(a => a, a => new DayViewLoadResult(
                OutlookCalendarImporter.GetEvents(
                  outlookCalendarTimeline.OutlookCalendars,
                  outlookCalendarTimeline.UseCategories,
                  () => timelineEntityFactory.Create<Group>(outlookCalendarTimeline),
                  () => timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Activities.Activity>(outlookCalendarTimeline),
                  fromLocalTime,
                  toLocalTime,
                  (TimeSpan)GlobalAppSettings.GetSnapshot().GetDayStartShift()
                ),
                Array.Empty<Folder>(), 
                null
               )
              ), null);
            }
            catch(Exception ex)
            {
              ApplicationLog.WriteError(ex);
              onLoadComplete(new[] { timeline }.ToDictionary<Timeline, Timeline, DayViewLoadResult>(a => a, a => null), ex);
            }
          }
        }
        catch (Exception ex)
        {
          ApplicationLog.WriteError(ex);
          // This handler runs only when a failure escapes the per-timeline handler, such as an
          // exception thrown by the callback. It reports every key with null, including timelines
          // already reported.
          onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary<Timeline, Timeline, DayViewLoadResult>(a => a, a => null), ex);
        }
      });
    }

  }
}
