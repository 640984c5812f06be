/*
 * Timeline subtype that stores its settings in the base class's Properties under string keys: the
 * list of chosen calendars and whether categories are used. Both getters write a default back
 * through their setter when nothing is stored yet, so the default becomes stored state rather than
 * a value recomputed on every read.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar;
public class OutlookCalendarTimeline : Timeline
{
    public List<OutlookCalendar> OutlookCalendars
    {
        get
        {
            var outlookCalendars = GetPropertyValueOrDefault<List<OutlookCalendar>>("OutlookCalendars");
            if (outlookCalendars == null)
            {
                // Assigning through the setter stores this new list under the key, so calendars
                // later added to the returned list stay attached to the timeline.
                outlookCalendars = OutlookCalendars = new List<OutlookCalendar>();
            }
            return outlookCalendars;
        }
        set { Properties["OutlookCalendars"] = value; }
    }

    public bool UseCategories
    {
        get
        {
            // This key starts in lowercase and must match the setter's key exactly.
            var useCategories = GetPropertyValueOrDefault<bool?>("useCategories");

            if (useCategories == null)
            {
                UseCategories = true;
                return true;
            }

            return useCategories.Value;
        }
        set => Properties["useCategories"] = value;
    }

    public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName,
        Func<Timeline, string> getDefaultDisplayName)
        : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
    {
    }
}
