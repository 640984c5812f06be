/*
 * Turns the calendars and events returned by the calendar service into activities grouped by
 * calendar, for one requested time range. GetEvents waits on the service call and creates one
 * group per calendar from the supplied factory. It filters each calendar's events against the
 * range, using the day start shift from the global settings. It then builds one activity per kept
 * event, clipped to the range and linked to that calendar's group.
 */
using System;
using System.Linq;
using System.Net;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarImporter
    {
        readonly GoogleCalendarService googleCalendarService;
        readonly GlobalAppSettings globalAppSettings;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
        {
            this.googleCalendarService = googleCalendarService;
            this.globalAppSettings = globalAppSettings;
        }

        public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
        {
            // .Result blocks the calling thread until the service task completes, and a failed
            // task throws here. The LINQ chain is lazy, so the group and activity factories run
            // only when ToArray enumerates it.
            return googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result.SelectMany(calendar =>
            {
                var group = createGroup();
                group.Color = calendar.Color;
                group.DisplayName = calendar.Title;
                group.SourceId = calendar.Id;
                // The shift is read from a fresh settings snapshot once per calendar. It moves
                // from and to onto their shifted day starts before the comparisons below.
                var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();
                group.DisplayKey = group.DisplayName;

                return calendar.CalendarEvents.Where(calendarEvent =>
                {
                    // All-day events are always kept. A timed event starting at or before the
                    // shifted start of from is kept. Otherwise, one ending at or after the shifted
                    // start of to is dropped, and the rest are kept.
                    if (!calendarEvent.IsAllDay)
                    {
                        var startTime = calendarEvent.StartTime;
                        if (DateTimeHelper.FromUnshiftedDateTime(startTime.DateTime) <= from.AsStartDate((TimeSpan)dayStartShift))
                            return true;

                        var endTime = calendarEvent.EndTime;
                        if (DateTimeHelper.FromUnshiftedDateTime(endTime.DateTime) >= to.AsStartDate((TimeSpan)dayStartShift))
                            return false;
                    }
                    return true;
                }).Select(calendarEvent =>
                {
                    var activity = createActivity();
                    // The source id ties the event to its calendar's group, joined by the shared
                    // separator constant.
                    activity.SourceId = $"{group.GroupId}{Constants.SourceIdSeparator}{calendarEvent.Id}";
                    // Summary and location are HTML-encoded before the location is appended inside
                    // small italic markup, so markup characters in event text show as text in the
                    // display name.
                    activity.DisplayName = WebUtility.HtmlEncode(calendarEvent.Summary) + (string.IsNullOrEmpty(calendarEvent.Location) ? "" : " <small><i>(" + WebUtility.HtmlEncode(calendarEvent.Location) + ")</i></small>");
                    activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(calendarEvent.Description);
                    activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(calendarEvent.Description);
                    // All-day events span the whole requested range and are marked active. Timed
                    // events are clipped to the range: with from 09:00 and to 18:00, an event from
                    // 08:30 to 10:00 becomes 09:00 to 10:00.
                    if (calendarEvent.IsAllDay)
                    {
                        activity.StartTime = new DateTimeOffset(from);
                        activity.EndTime = new DateTimeOffset(to);
                        activity.IsActive = true;
                    }
                    else
                    {
                        activity.StartTime = new DateTimeOffset(from > calendarEvent.StartTime.DateTime ? from : calendarEvent.StartTime.DateTime);
                        activity.EndTime = new DateTimeOffset(to < calendarEvent.EndTime.DateTime ? to : calendarEvent.EndTime.DateTime);
                    }
                    activity.Group = group;
                    return activity;
                });
            }).ToArray();
        }
    }
}
