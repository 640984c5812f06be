/*
 * Supplies calendar activities for a timeline over a range of local dates. Enumerate hands a
 * callback to DayEnumeratorHelpers.EnumerateByDays, and that callback turns the integer date range
 * into shifted start and end times. FetchFromService then walks those times one day at a time. For
 * each day it calls ExchangeCalendarImporter.GetEvents with factories that create Group and
 * Activity entities tied to the timeline. The timeline's credentials are applied once, before the
 * first day is fetched.
 */
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers.Dates;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    using LegacyApi;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media.TextFormatting;

    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly IPE pe;
        private readonly GlobalAppSettings globalAppSettings;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService calendarService;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory,
                                               Office365Credentials credentials,
                                               Office365CalendarService office365CalenderService,
                                               IPE pe,
                                               GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.credentials = credentials;
            this.calendarService = office365CalenderService;
            this.pe = pe;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
        {
            return DayEnumeratorHelpers.EnumerateByDays(
                    dayStartShift =>
                    {
                        var startDateTime = DateTimeHelpers.LocalDateToLocalDateTime(startDate, dayStartShift);
                        // The end is built from endDate + 1 rather than endDate because the day
                        // loop in FetchFromService stops strictly before endTime.
                        var endDateTime = DateTimeHelpers.LocalDateToLocalDateTime(endDate + 1, dayStartShift);

                        return FetchFromService(timeline, startDateTime, endDateTime, dayStartShift);
                    });
        }

        private IEnumerable<Activity> FetchFromService(Timeline timeline, DateTimeOffset startTime, DateTimeOffset endTime, TimeSpan dayStartShift)
        {
            var activities = new List<Activity>();
            // The cast throws InvalidCastException for any timeline that is not an
            // ExchangeCalendarTimeline.
            var exchangeTimeline = (ExchangeCalendarTimeline)timeline;
            // Credentials are set only when the timeline carries an access token; otherwise no
            // credential call is made before fetching.
            if (exchangeTimeline.AccessToken != null)
                credentials.SetGlobalCredentialsFromTimelineOptions(exchangeTimeline);
            // The offsets are dropped and the loop steps one day at a time, so a range from D
            // 00:00 to D+2 00:00 makes two GetEvents calls, D to D+1 and D+1 to D+2.
            for (var day = startTime.DateTime; day < endTime.DateTime; day = day.AddDays(1))
                activities.AddRange(ExchangeCalendarImporter.GetEvents(exchangeTimeline, () => timelineEntityFactory.Create<Group>(timeline),
                    () => timelineEntityFactory.Create<Activity>(timeline), day, day.AddDays(1), calendarService, pe.Decrypt, dayStartShift));

            // The per-day batches are appended in day order and then sorted by EndTime across the
            // whole range.
            return activities.OrderBy(a => a.EndTime);
        }

    }
}
