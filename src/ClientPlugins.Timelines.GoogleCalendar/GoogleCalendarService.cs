/*
 * Reads a user's Google calendars and events with read-only access, authorizing each call through
 * an OAuth credential cached in a file store keyed by timeline. Each public call builds a fresh
 * CalendarService from that credential and disposes it after the request, while GoogleApiService
 * does the fetching. Calendar colors are loaded lazily on the first event request and kept in
 * CalendarColors for later ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using ManicTime.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarService(string keyPath)
{
    /// <summary>
    /// With the second argument true, keyPath is used as the full folder path for stored tokens
    /// rather than a folder under the user's application data.
    /// </summary>
    private readonly FileDataStore _fileDataStore = new(keyPath, true);

    private readonly string _clientSecret = "<GOOGLE_CLIENT_SECRET>";

    private readonly string _clientId = "<GOOGLE_CLIENT_ID>";

    /// <summary>
    /// Stays null until the first GetCalendarEvents call fills it; setting it back to null makes
    /// the next event call fetch colors again.
    /// </summary>
    public IDictionary<string, ColorDefinition> CalendarColors { get; set; }

    public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
    {
        try
        {
            var secrets = new ClientSecrets
            {
                ClientId = _clientId,
                ClientSecret = _clientSecret
            };

            var scopes = new[] { CalendarService.Scope.CalendarReadonly };

            // The timeline key is the user name the token is stored under, so each timeline keeps
            // its own authorization.
            return await GoogleWebAuthorizationBroker.AuthorizeAsync(
                clientSecrets: secrets,
                scopes: scopes,
                user: timelineKey,
                taskCancellationToken: cancellationToken,
                dataStore: _fileDataStore, codeReceiver: null).ConfigureAwait(false);
        }
        catch (System.ArgumentException)
        {
            // An ArgumentException is treated as a stored key file that does not match the client
            // id and secret, and is replaced by a message asking the user to delete that file.
            throw new System.Exception("ALERT!!! Google Calendar Key Caused Artifact\n\nThe Google Calendar key file is incompatible with the user secrets given.\n\nPlease remove the file at:\n\n   data/storage.settings.plugin.google-calendar.key.json\n\nBefore attempting to connect your google calendar.");
        }
    }

    public async Task<CalendarEventGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
    {
        // On the first call this authorizes and builds a separate service just for colors, before
        // the one used for events.
        if (CalendarColors == null) await GetCalendarColorsAsync(timelineKey);

        using var calendarService = await CreateCalendarServiceAsync(timelineKey).ConfigureAwait(false);
        return await GoogleApiService.GetCalendarEventsAsync(calendarService, from, to, calendarIds, CalendarColors).ConfigureAwait(false);
    }

    public async Task<ClientPlugins.Timelines.GoogleCalendar.Wizard.GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
    {
        using var service = await CreateCalendarServiceAsync(timelineKey).ConfigureAwait(false);
        var list = await GoogleApiService.GetCalendarListAsync(service);

        // Every entry starts unchecked, leaving selection to the caller.
        return list.Items.Select(CalendarListEntryToGoogleCalendarListItem).ToArray();
    }

    private async Task GetCalendarColorsAsync(string timelineKey)
    {
        using var service = await CreateCalendarServiceAsync(timelineKey).ConfigureAwait(false);
        CalendarColors = await GoogleApiService.GetColorsAsync(service);
    }

    private async Task<CalendarService> CreateCalendarServiceAsync(string timelineKey)
    {
        // No cancellation token is passed, so callers cannot cancel authorization started here.
        var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);

        return new CalendarService(new BaseClientService.Initializer
        {
            HttpClientInitializer = credential,
            ApplicationName = "ManicTimeClient",
        });
    }

    private System.Windows.Media.Color IntToColor(int x)
    {
        // The int is read as packed ARGB; for example the value 0xFF3366CC gives A 255, R 51, G
        // 102 and B 204, which are copied into a WPF color.
        var color = System.Drawing.Color.FromArgb(x);
        return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
    }

    private ClientPlugins.Timelines.GoogleCalendar.Wizard.GoogleCalendarListItem CalendarListEntryToGoogleCalendarListItem(CalendarListEntry cle)
    {
        // The calendar's background color is turned into an int by ColorHelper.ToArgb, then into a
        // WPF color for the brush.
        return new ClientPlugins.Timelines.GoogleCalendar.Wizard.GoogleCalendarListItem
        {
            IsChecked = false,
            Summary = cle.Summary,
            Id = cle.Id,
            Description = cle.Description,
            BackgroundColor = new System.Windows.Media.SolidColorBrush(IntToColor(Finkit.ManicTime.Shared.Helpers.ColorHelper.ToArgb(cle.BackgroundColor)))
        };
    }
}
