/*
 * Supplies activities for an Outlook calendar timeline by importing its calendar events one day at
 * a time, from the last requested day back to the first. Day boundaries come from the app's
 * day-start shift, and the importer gets factories so the groups and activities it builds belong
 * to this timeline.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Time;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings) : IActivityFetcher
{
  private readonly ITimelineEntityFactory timelineEntityFactory = timelineEntityFactory;
  private readonly GlobalAppSettings GlobalAppSettings = globalAppSettings;

  public IEnumerable<Finkit.ManicTime.Plugins.Activities.Activity> Enumerate(Finkit.ManicTime.Plugins.Timelines.Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
  {
    // Read once per enumeration, so every day in the range uses the same shift.
    var dayStartShift = GlobalAppSettings.GetSnapshot().GetDayStartShift();

    // Both ends are inclusive, and nothing is yielded when endDate is below startDate.
    for (var i = endDate; i >= startDate; i--)
    {
      var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;

      var items = OutlookCalendarImporter.GetEvents(
        outlookCalendarTimeline.OutlookCalendars, 
        outlookCalendarTimeline.UseCategories,
        () => timelineEntityFactory.Create<Group>(outlookCalendarTimeline), 
        () => timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Activities.Activity>(outlookCalendarTimeline), 
        WindowsDayStartShiftHelper.AsStartDateTime(i, (TimeSpan)dayStartShift),
        WindowsDayStartShiftHelper.AsEndDateTime(i, (TimeSpan)dayStartShift), 
        (TimeSpan)dayStartShift
      );

      // Newest end time first within a day, which together with the descending day loop gives
      // reverse order overall.
      foreach (var item in items.OrderByDescending(a => a.EndTime))
      {
        yield return item;
      }
    }
  }
}
