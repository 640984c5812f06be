/*
 * Loads calendar activities for the day view on a queued work item and reports them through a
 * callback. BeginLoad walks every timeline key and applies each timeline's credentials when it has
 * an access token. It fetches events for the whole fromLocalTime to toLocalTime span in one
 * GetEvents call, using the current day-start shift, and stores them as a DayViewLoadResult with
 * no folders. onLoadComplete is invoked once, with the results map and any exception.
 */
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers.Dates;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.TextFormatting;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService calendarService;
        private readonly IPE pe;
        private readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory,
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

        public void BeginLoad(
            Dictionary<Timeline, object> timelinesWithTimestamps,
            DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(() =>
            {
                // Every timeline starts with a null result. If a fetch throws partway through,
                // timelines not yet reached stay null, while earlier ones keep their results.
                var results = timelinesWithTimestamps.Keys
                    .ToDictionary(a => a, a => (DayViewLoadResult)null);

                Exception exception = null;
                try
                {
                    var timelines = timelinesWithTimestamps.Keys.ToList();                  

                    foreach (Timeline timeline in timelines)
                    {
                        // A timeline that is not an ExchangeCalendarTimeline makes this cast
                        // throw, which is caught below and ends the loop for all remaining
                        // timelines.
                        var exchangeTimeline = (ExchangeCalendarTimeline)timeline;
                        if (exchangeTimeline.AccessToken != null)
                            credentials.SetGlobalCredentialsFromTimelineOptions(exchangeTimeline);
                        // Unlike the activity fetcher, this makes a single call for the full range
                        // rather than one call per day. The day-start shift is read from a fresh
                        // settings snapshot for each timeline.
                        var activities = ExchangeCalendarImporter.GetEvents(exchangeTimeline, () => timelineEntityFactory.Create<Group>(timeline),
                            () => timelineEntityFactory.Create<Activity>(timeline), fromLocalTime, toLocalTime, calendarService, pe.Decrypt,
                            (TimeSpan)globalAppSettings.GetSnapshot().GetDayStartShift());
                        results[timeline] = new DayViewLoadResult(
                            activities,
                            new Finkit.ManicTime.Plugins.Folders.Folder[0],
                            null
                        );
                    }
                }
                catch (Exception ex)
                {
                    // The first failure stops the loop. The exception is not rethrown; it is
                    // handed to onLoadComplete together with any partial results.
                    exception = ex;
                }

                // This runs inside the queued work item in both the success and failure cases, so
                // the callback is not invoked on the thread that called BeginLoad.
                onLoadComplete(results, exception);
            });
        }
    }
}
