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
            return googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result.SelectMany(a =>
            {
                var group = createGroup();
                group.Color = a.Color;
                group.DisplayName = a.Title;
                group.SourceId = a.Id;
                var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();
                group.DisplayKey = group.DisplayName;

                return a.CalendarEvents.Where(a2 =>
                {
                    if (!a2.IsAllDay)
                    {
                        var startTime = a2.StartTime;
                        if (DateTimeHelper.FromUnshiftedDateTime(startTime.DateTime) <= from.AsStartDate((TimeSpan)dayStartShift))
                            return true;

                        var endTime = a2.EndTime;
                        if (DateTimeHelper.FromUnshiftedDateTime(endTime.DateTime) >= to.AsStartDate((TimeSpan)dayStartShift))
                            return false;
                    }
                    return true;
                }).Select(a2 =>
                {
                    var activity = createActivity();
                    activity.SourceId = $"{group.GroupId}{Constants.SourceIdSeparator}{a2.Id}";
                    activity.DisplayName = WebUtility.HtmlEncode(a2.Summary) + (string.IsNullOrEmpty(a2.Location) ? "" : " <small><i>(" + WebUtility.HtmlEncode(a2.Location) + ")</i></small>");
                    activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(a2.Description);
                    activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(a2.Description);
                    if (a2.IsAllDay)
                    {
                        activity.StartTime = new DateTimeOffset(from);
                        activity.EndTime = new DateTimeOffset(to);
                        activity.IsActive = true;
                    }
                    else
                    {
                        activity.StartTime = new DateTimeOffset(from > a2.StartTime.DateTime ? from : a2.StartTime.DateTime);
                        activity.EndTime = new DateTimeOffset(to < a2.EndTime.DateTime ? to : a2.EndTime.DateTime);
                    }
                    activity.Group = group;
                    return activity;
                });
            }).ToArray();
        }
    }
}
