/*
 * Turns calendar items for a date range into activities that all share one group. The public
 * GetEvents picks the source. If the timeline's properties hold both a stored password and a
 * login, it queries the legacy web service using the decrypted password. Otherwise it requires an
 * access token and fetches the items and the mailbox time zone from the Office 365 service. Both
 * paths ask for one extra day on each side, and the private overloads then filter or clip each
 * item back to the from..to range. All-day items become inactive activities covering the whole
 * range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Exchange365WS;
using Finkit.ManicTime.Common;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;
using Groups = Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public static class ExchangeCalendarImporter
	{
		public static Activity[] GetEvents(ExchangeCalendarTimeline timeline, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, Office365CalendarService office365CalenderService, Func<string, string> decryptPassword, TimeSpan dayStartShift)
		{
			// legacy
			if (timeline.Properties.TryGetValue(nameof(Office365Credentials), out var passwordProperty))
			{
				if (timeline.Properties.TryGetValue(nameof(Office365Credentials.Login), out var loginProperty))
				{
					// The window is widened by a day each side so that items crossing the range
					// edges are still returned; the overload below drops or clips whatever falls
					// outside.
					var items = ExchangeCalendarService.GetCalendarItems((string)loginProperty, decryptPassword((string)passwordProperty), from.AddDays(-1), to.AddDays(1));
					return GetEvents(getNewActivity, getNewGroup, items.ToArray(), from, to, dayStartShift);
				}
			}

			// This is reached only when no complete legacy credentials are stored, so a timeline
			// with neither credentials nor a token fails here.
			if (timeline.AccessToken == null)
				throw new Exception("No login access token");

			// .Result blocks on both service tasks, and a failure surfaces as an
			// AggregateException wrapping the service's exception.
			var calendarItems = office365CalenderService.GetCalendarItems(from.AddDays(-1), to.AddDays(1), timeline).Result;
			var timezoneSetting = office365CalenderService.GetTimezoneSetting(timeline).Result;
			return GetEvents(getNewActivity, getNewGroup, calendarItems, from, to, dayStartShift, timezoneSetting);
		}

		static Activity[] GetEvents(Func<Activity> getNewActivity, Func<Group> getNewGroup, CalendarItem[] calendarItems,
			DateTime from, DateTime to, TimeSpan dayStartShift, Office365TimeZone timezoneSetting)
		{
			var events = new List<Activity>();

			var group = getNewGroup();
			group.DisplayName = "Microsoft Calendar";
			group.DisplayKey = group.DisplayName;
			group.Color = ColorHelper.RgbValuesToColor(140, 202, 63);
			group.SourceId = "Microsoft Calendar";

			// Throws TimeZoneNotFoundException if the id returned by the service is not a system
			// time zone id.
			var timezone = TimeZoneInfo.FindSystemTimeZoneById(timezoneSetting.TimeZone);
			
			foreach (CalendarItem item in calendarItems)
			{
				// An all-day item is kept only when it starts exactly at the shifted start of
				// 'from', so the widened fetch does not add neighbouring days' all-day events.
				if (item.IsAllDay && item.Start.DateTime != from.GetShiftedTime(dayStartShift))
					continue;
				
				var calendarItemStartEnd =
					CalendarItemService.GetTimes(item, timezone, from.GetShiftedTime(dayStartShift),
						to.GetShiftedTime(dayStartShift));
				
				// A null result means the timed item falls outside the shifted range. All-day
				// items go on even when the result is null, because their times come from 'from'
				// and 'to' instead.
				if (!item.IsAllDay && calendarItemStartEnd == null)
					continue;

				var newEvent = getNewActivity();
				newEvent.SourceId = item.Id;
				// For example, subject "Sync", location "Room 1" and categories Red and Blue give
				// "Sync (Room 1) [Red, Blue]". An empty location or an empty category list adds
				// nothing.
				newEvent.DisplayName =
					item.Subject 
					+ (string.IsNullOrEmpty(item.Location?.DisplayName)
						? ""
						: " (" + item.Location.DisplayName + ")")
					+ (item.Categories != null && item.Categories.Count > 0
						? " [" + string.Join(", ", item.Categories) + "]"
						: "");
				var itemSubject = item.Subject;

				if (item.IsAllDay)
				{
					// All-day items span the whole requested range and are marked inactive.
					newEvent.StartTime = from;
					newEvent.EndTime = to;
					newEvent.IsActive = false;
				}
				else
				{
					newEvent.StartTime = calendarItemStartEnd.StartTime;
					newEvent.EndTime = calendarItemStartEnd.EndTime;
				}
				newEvent.Group = group;
				
				newEvent.TooltipDescription = newEvent.DisplayName.GetPluginTooltipDescription(itemSubject);
				newEvent.DetailsDescription = newEvent.DisplayName.GetPluginDetailsDescription(itemSubject);

				events.Add(newEvent);
			}
			return events.ToArray();
		}

		/// <summary>
		/// This is the legacy overload. Item times are converted with ToLocalTime, which uses the
		/// machine's zone rather than a mailbox setting, and timed items are compared against the
		/// unshifted from and to.
		/// </summary>
		static Activity[] GetEvents(Func<Activity> getNewActivity, Func<Group> getNewGroup, Exchange365WS.CalendarItemType[] calendarItems,
			DateTime from, DateTime to, TimeSpan dayStartShift)
		{
			var events = new List<Activity>();

			var group = getNewGroup();
			group.DisplayName = "Microsoft Calendar";
			group.DisplayKey = group.DisplayName;
			group.Color = ColorHelper.RgbValuesToColor(140, 202, 63);
			group.SourceId = "Microsoft Calendar";

			foreach (CalendarItemType item in calendarItems)
			{
				if (item.IsAllDayEvent && item.Start.ToLocalTime() != from.GetShiftedTime(dayStartShift))
					continue;
				// An item is skipped if it ends at or before 'from' or starts at or after 'to'.
				// For example, with from at 09:00, an item from 08:00 to 09:00 is dropped.
				if (!item.IsAllDayEvent && (item.End.ToLocalTime() <= from || item.Start.ToLocalTime() >= to))
					continue;

				var newEvent = getNewActivity();
				newEvent.SourceId = item.ItemId.Id;
				newEvent.DisplayName =
					item.Subject
					+ (string.IsNullOrEmpty(item.Location)
						? ""
						: " (" + item.Location + ")")
					+ (item.Categories == null || item.Categories.Length == 0
						? ""
						: " [" + string.Join(", ", item.Categories) + "]");
				var itemSubject = item.Subject;

				if (item.IsAllDayEvent)
				{
					newEvent.StartTime = from;
					newEvent.EndTime = to;
					newEvent.IsActive = false;
				}
				else
				{
					// Timed items are clipped to the range. For example, with a range of 09:00 to
					// 17:00, an item from 08:30 to 10:00 becomes 09:00 to 10:00.
					newEvent.StartTime = from > item.Start.ToLocalTime() ? from : item.Start.ToLocalTime();
					newEvent.EndTime = to < item.End.ToLocalTime() ? to : item.End.ToLocalTime();
				}
				newEvent.Group = group;

				newEvent.TooltipDescription = newEvent.DisplayName.GetPluginTooltipDescription(itemSubject);
				newEvent.DetailsDescription = newEvent.DisplayName.GetPluginDetailsDescription(itemSubject);

				events.Add(newEvent);
			}
			return events.ToArray();
		}
	}
}
