/*
 * Timeline subtype that stores a group color and the names of calendars to show as entries in the
 * base class's Properties dictionary, read back through GetPropertyValueOrDefault.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        public int GroupColor
        {
            get { return GetPropertyValueOrDefault<int>("GroupColor"); }
            set { Properties["GroupColor"] = value; }
        }

        public string[] CalendarsToShow
        {
            get { return GetPropertyValueOrDefault<string[]>("CalendarsToShow"); }
            set { Properties["CalendarsToShow"] = value; }
        }

        /// <summary>
        /// Passes every argument unchanged to the base Timeline constructor and sets no further
        /// state.
        /// </summary>
        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
