using System;
using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar
{
    public static class CalendarItemService
    {
        /// <summary>
        /// The item's times in the given (mailbox) time zone, clipped to from..to; null when the item lies outside.
        /// </summary>
        public static CalendarItemTimes GetTimes(CalendarItem item, TimeZoneInfo timezone, DateTime from, DateTime to)
        {
            var startTime = ToTimeZone(item.Start, timezone);
            var endTime = ToTimeZone(item.End, timezone);
            if (endTime <= from || startTime >= to)
                return null;

            return new CalendarItemTimes
            {
                StartTime = startTime < from ? from : startTime,
                EndTime = endTime > to ? to : endTime
            };
        }

        private static DateTime ToTimeZone(CalendarItemTime time, TimeZoneInfo timezone)
        {
            var sourceTimeZone = string.IsNullOrEmpty(time.TimeZone) ? timezone : TimeZoneInfo.FindSystemTimeZoneById(time.TimeZone);
            return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(time.DateTime, DateTimeKind.Unspecified), sourceTimeZone, timezone);
        }
    }

    public class CalendarItemTimes
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
