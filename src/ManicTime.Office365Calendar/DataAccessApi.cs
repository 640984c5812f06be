using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ManicTime.Office365Calendar.Models;
using Newtonsoft.Json.Linq;

namespace ManicTime.Office365Calendar
{
    public class DataAccessApi
    {
        private static readonly HttpClient httpClient = new HttpClient();

        private static Uri BaseAddress => new Uri(Environment.GetEnvironmentVariable("MICROSOFT_GRAPH_URL") is { Length: > 0 } address
            ? address
            : "https://graph.microsoft.com/v1.0/");

        public async Task<CalendarItem[]> GetCalendarItems(string accessToken, DateTime from, DateTime to)
        {
            var items = new List<CalendarItem>();
            var address = $"me/calendarView?startDateTime={FormatTime(from)}&endDateTime={FormatTime(to)}";
            while (address != null)
            {
                var page = await Get(accessToken, address).ConfigureAwait(false);
                items.AddRange(page["value"].ToObject<CalendarItem[]>());
                address = (string)page["@odata.nextLink"];
            }

            return items.ToArray();
        }

        public async Task<Office365TimeZone> GetCalendarTimeZoneSetting(string accessToken)
        {
            return (await Get(accessToken, "me/mailboxSettings").ConfigureAwait(false)).ToObject<Office365TimeZone>();
        }

        private static string FormatTime(DateTime time)
        {
            return Uri.EscapeDataString(time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
        }

        private static async Task<JObject> Get(string accessToken, string address)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(BaseAddress, address));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            using var response = await httpClient.SendAsync(request).ConfigureAwait(false);
            var body = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"Microsoft Graph: {(int)response.StatusCode} {body["error"]?["code"]}: {body["error"]?["message"]}");

            return body;
        }
    }
}
