/*
 * Fetches calendar items and the calendar time zone through DataAccessApi, renewing the shared
 * Office 365 credentials first when needed. Both public methods call VerifyAccessToken before
 * reading the access token, so each request uses the token as it stands after any renewal. When a
 * timeline is passed, the renewed token, expiry, token cache and cache format are copied onto it.
 * The timeline is then saved immediately, and its timestamp is updated from the saved copy.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Timelines;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365CalendarService
    {
        private readonly Office365Authentication _authentication;
        /// <summary>
        /// Requests and the timeline copy both read token values from this object after the renewal
        /// step, not from any value returned by the authentication calls.
        /// </summary>
        private readonly Office365Credentials _globCredentials;
        private readonly TimelinesMessageClient _timelinesMessageClient;
        private readonly DataAccessApi _dataAccessApi;

        public Office365CalendarService(Office365Credentials globCredentials, Office365Authentication authentication, TimelinesMessageClient timelinesMessageClient, DataAccessApi dataAccessApi)
        {
            _globCredentials = globCredentials;
            _authentication = authentication;
            _timelinesMessageClient = timelinesMessageClient;
            _dataAccessApi = dataAccessApi;
        }

        public async Task<CalendarItem[]> GetCalendarItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
        {
            // This must finish before AccessToken is read on the next line; otherwise a token that
            // expires soon could be sent.
            await VerifyAccessToken(timeline).ConfigureAwait(false);

            return await _dataAccessApi.GetCalendarItems(_globCredentials.AccessToken, from, to).ConfigureAwait(false);
        }

        public async Task<Office365TimeZone> GetTimezoneSetting(ExchangeCalendarTimeline timeline = null)
        {
            await VerifyAccessToken(timeline).ConfigureAwait(false);

            return await _dataAccessApi.GetCalendarTimeZoneSetting(_globCredentials.AccessToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Renewal happens when ValidUntilUtc falls less than two minutes after now. For example,
        /// if it is 10:00 and the token is valid until 10:01, then 10:01 is before 10:02, so the
        /// token is renewed.
        /// </summary>
        private async Task VerifyAccessToken(ExchangeCalendarTimeline timeline, CancellationToken cancellationToken = default)
        {
            // If token is still valid, don't refresh token
            if (_globCredentials.ValidUntilUtc.CompareTo(DateTime.UtcNow.Add(TimeSpan.FromMinutes(2))) < 0)
            {
                // With no serialized token cache, a silent refresh cannot be attempted, so full
                // authentication runs instead.
                if (_globCredentials.SerializedTokenCache is not { })
                {
                    await _authentication.AuthenticateAsync(cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    await _authentication.RefreshTokenSilentlyAsync(false, cancellationToken).ConfigureAwait(false);
                }

                // Without a timeline, the renewed token stays only in the shared credentials.
                if (timeline is not null)
                {
                    // Save current refresh token and valid time
                    SaveAuthenticationResultInTimeline(timeline);
                }
            }
        }

        private void SaveAuthenticationResultInTimeline(ExchangeCalendarTimeline timeline)
        {
            timeline.AccessToken = _globCredentials.AccessToken;
            timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_globCredentials.ValidUntilUtc);
            // The byte cache is stored as one int per byte; for example, byte 200 becomes 200.
            timeline.SerializedTokenCache = _globCredentials.SerializedTokenCache.Select(b => (int)b).ToArray();
            timeline.SerializedTokenCacheFormat = _globCredentials.SerializedTokenCacheFormat;

            // Save timeline outside of transaction.
            // Timeline's timestamp was changed and would conflict if we had saved timeline as part of regular timeline saving.
            var savedTimeline = _timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result;
            // Later saves of this same timeline object then carry the timestamp returned by the
            // store.
            timeline.Timestamp = savedTimeline.Timestamp;
        }
    }
}
