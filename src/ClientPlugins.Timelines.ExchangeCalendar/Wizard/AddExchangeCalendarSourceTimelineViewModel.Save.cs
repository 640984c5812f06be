using System;
using System.Linq;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel
    {
        private const string DefaultUpdateInterval = "1800";

        private bool SaveTimeline()
        {
            if (!IsAuthSuccess)
            {
                return false;
            }

            var timeline = (ExchangeCalendarTimeline)(State.EditedTimeline
                ?? timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, string.Empty));
            timeline.DisplayName = Title;
            timeline.UpdateInterval = TimeSpan.FromSeconds(int.Parse(UpdateInterval));
            timeline.Color = GetColour();
            timeline.AccessToken = globalCredentials.AccessToken;
            timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(globalCredentials.ValidUntilUtc);
            timeline.SerializedTokenCache = globalCredentials.SerializedTokenCache.Select(b => (int)b).ToArray();
            timeline.SerializedTokenCacheFormat = globalCredentials.SerializedTokenCacheFormat;

            if (State.EditedTimeline == null)
            {
                State.AddTimeline(timeline);
            }
            else
            {
                State.UpdateTimeline(timeline);
            }

            return true;
        }
    }
}
