using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;

namespace ManicTime.GoogleCalendar
{
    public static class GoogleApiService
    {
        public static async Task<CalendarEventGroup[]> GetCalendarEventsAsync(CalendarService service, DateTime from, DateTime to,
            string[] calendarIds, IDictionary<string, ColorDefinition> calendarColors)
        {
            var calendars = (await GetCalendarListAsync(service).ConfigureAwait(false)).Items;
            var groups = new List<CalendarEventGroup>();
            foreach (var calendar in calendars.Where(c => calendarIds.Contains(c.Id)))
            {
                var calendarEvents = new List<CalendarEvent>();
                string pageToken = null;
                do
                {
                    var request = service.Events.List(calendar.Id);
                    request.TimeMin = from;
                    request.TimeMax = to;
                    request.SingleEvents = true;
                    request.PageToken = pageToken;
                    var events = await request.ExecuteAsync().ConfigureAwait(false);
                    calendarEvents.AddRange(events.Items.Select(ToCalendarEvent));
                    pageToken = events.NextPageToken;
                } while (pageToken != null);

                groups.Add(new CalendarEventGroup
                {
                    Id = calendar.Id,
                    Title = calendar.Summary,
                    Color = ColorHelper.ToArgb(calendar.BackgroundColor ?? (calendar.ColorId != null && calendarColors.TryGetValue(calendar.ColorId, out var color)
                        ? color.Background
                        : null)),
                    CalendarEvents = calendarEvents.ToArray()
                });
            }

            return groups.ToArray();
        }

        public static Task<CalendarList> GetCalendarListAsync(CalendarService service)
        {
            return service.CalendarList.List().ExecuteAsync();
        }

        public static async Task<IDictionary<string, ColorDefinition>> GetColorsAsync(CalendarService service)
        {
            return (await service.Colors.Get().ExecuteAsync().ConfigureAwait(false)).Calendar;
        }

        private static CalendarEvent ToCalendarEvent(Event item)
        {
            return new CalendarEvent
            {
                Id = item.Id,
                Summary = item.Summary,
                Location = item.Location,
                Description = item.Description,
                IsAllDay = item.Start.DateTime == null,
                StartTime = ToLocalTime(item.Start),
                EndTime = ToLocalTime(item.End)
            };
        }

        private static DateTimeOffset ToLocalTime(EventDateTime time)
        {
            return time.DateTime?.ToLocalTime() ?? new DateTimeOffset(DateTime.Parse(time.Date, CultureInfo.InvariantCulture));
        }
    }
}
