// Stand-in for the cloud calendars (Microsoft Graph, Exchange EWS FindItem, Google Calendar API v3), serving a JSON data file.
// Run: dotnet run --project stubs/CalendarServer -- data.json --urls http://127.0.0.1:PORT
// Then MICROSOFT_GRAPH_URL=http://127.0.0.1:PORT/v1.0/, EXCHANGE_EWS_URL=http://127.0.0.1:PORT/ews/Exchange.asmx,
// GOOGLE_CALENDAR_URL=http://127.0.0.1:PORT/calendar/v3/. The data file:
// { "microsoft": { "token": "graph bearer token", "login": "EWS login", "password": "EWS password",
//     "timeZone": "mailbox time zone (Windows or IANA id)",
//     "events": [ { "id": "1", "subject": "Standup", "location": "Room 1", "categories": [ "Work" ], "isAllDay": false,
//                   "start": "2026-12-10T09:00:00", "end": "2026-12-10T10:00:00" } ] },   (times in the mailbox's time zone)
//   "google": { "token": "bearer token",
//     "calendars": [ { "id": "work", "summary": "Work", "description": "", "colorId": "9", "backgroundColor": "#7986cb",
//       "foregroundColor": "#1d1d1d", "events": [ { "id": "p1", "summary": "Planning", "location": "HQ", "description": "",
//         "start": { "dateTime": "2026-12-10T10:00:00+01:00" }, "end": { "dateTime": "2026-12-10T11:00:00+01:00" } },
//         { "id": "o1", "summary": "Offsite", "start": { "date": "2026-12-10" }, "end": { "date": "2026-12-11" } } ] } ] } }
// All-day Google dates are taken in this machine's time zone.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

var data = JsonNode.Parse(File.ReadAllText(args[0]));
var microsoft = data["microsoft"];
var google = data["google"];
var app = WebApplication.CreateBuilder(args.Skip(1).ToArray()).Build();

bool HasBearer(HttpRequest request, JsonNode account) =>
    account?["token"] != null && request.Headers.Authorization.ToString() == "Bearer " + (string)account["token"];

DateTimeOffset? ParseInstant(string text) =>
    DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var value) ? value : null;

TimeZoneInfo MailboxZone() => TimeZoneInfo.FindSystemTimeZoneById((string)microsoft["timeZone"] ?? "UTC");

DateTime MicrosoftUtc(JsonNode item, string name) =>
    TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse((string)item[name], CultureInfo.InvariantCulture), MailboxZone());

List<JsonNode> MicrosoftEvents(DateTimeOffset from, DateTimeOffset to) =>
    (microsoft?["events"]?.AsArray() ?? new JsonArray())
    .Where(item => MicrosoftUtc(item, "end") > from.UtcDateTime && MicrosoftUtc(item, "start") < to.UtcDateTime)
    .OrderBy(item => MicrosoftUtc(item, "start")).ToList();

IResult GraphError(int status, string code, string message) =>
    Results.Json(new { error = new { code, message } }, statusCode: status);

// Microsoft Graph: times in UTC, as Graph answers without a Prefer header; all-day events keep their dates.
JsonObject GraphTime(JsonNode item, string name) => new()
{
    ["dateTime"] = ((bool?)item["isAllDay"] == true
        ? DateTime.Parse((string)item[name], CultureInfo.InvariantCulture)
        : MicrosoftUtc(item, name)).ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture),
    ["timeZone"] = "UTC"
};

app.MapGet("/v1.0/me/mailboxSettings", (HttpRequest request) =>
    !HasBearer(request, microsoft)
        ? GraphError(401, "InvalidAuthenticationToken", "Access token is empty or invalid.")
        : Results.Json(new { timeZone = (string)microsoft["timeZone"] }));

app.MapGet("/v1.0/me/calendarView", (HttpRequest request) =>
{
    if (!HasBearer(request, microsoft))
        return GraphError(401, "InvalidAuthenticationToken", "Access token is empty or invalid.");
    var from = ParseInstant(request.Query["startDateTime"]);
    var to = ParseInstant(request.Query["endDateTime"]);
    var top = int.TryParse(request.Query["$top"], out var topValue) ? topValue : 10;
    var skip = int.TryParse(request.Query["$skip"], out var skipValue) ? skipValue : 0;
    var items = MicrosoftEvents(from.Value, to.Value);
    var page = new JsonArray(items.Skip(skip).Take(top).Select(item => (JsonNode)new JsonObject
    {
        ["id"] = (string)item["id"],
        ["subject"] = (string)item["subject"],
        ["isAllDay"] = (bool?)item["isAllDay"] ?? false,
        ["categories"] = item["categories"]?.DeepClone() ?? new JsonArray(),
        ["location"] = new JsonObject { ["displayName"] = (string)item["location"] ?? "" },
        ["start"] = GraphTime(item, "start"),
        ["end"] = GraphTime(item, "end")
    }).ToArray());
    var result = new JsonObject { ["value"] = page };
    if (skip + top < items.Count)
        result["@odata.nextLink"] = $"{request.Scheme}://{request.Host}{request.Path}?startDateTime={Uri.EscapeDataString(request.Query["startDateTime"])}" +
            $"&endDateTime={Uri.EscapeDataString(request.Query["endDateTime"])}&$top={top}&$skip={skip + top}";
    return Results.Json(result);
});

// Exchange EWS: FindItem with a CalendarView on the calendar folder, for the account's login and password (HTTP Basic);
// the items in the shape asked for (IdOnly: their ItemId alone).
app.MapPost("/ews/Exchange.asmx", async (HttpRequest request) =>
{
    var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{microsoft?["login"]}:{microsoft?["password"]}"));
    if (microsoft?["login"] == null || request.Headers.Authorization.ToString() != expected)
        return Results.Text("401 - Unauthorized: Access is denied due to invalid credentials.", statusCode: 401);
    XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
    XNamespace types = "http://schemas.microsoft.com/exchange/services/2006/types";
    XNamespace messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
    var body = XDocument.Parse(await new StreamReader(request.Body).ReadToEndAsync());
    var view = body.Descendants(messages + "CalendarView").FirstOrDefault();
    var idOnly = body.Descendants(types + "BaseShape").FirstOrDefault()?.Value == "IdOnly";
    var from = ParseInstant((string)view?.Attribute("StartDate"));
    var to = ParseInstant((string)view?.Attribute("EndDate"));
    var max = (int?)view.Attribute("MaxEntriesReturned") ?? int.MaxValue;
    var items = MicrosoftEvents(from.Value, to.Value);
    var response = new XElement(soap + "Envelope",
        new XAttribute(XNamespace.Xmlns + "s", soap), new XAttribute(XNamespace.Xmlns + "m", messages), new XAttribute(XNamespace.Xmlns + "t", types),
        new XElement(soap + "Body", new XElement(messages + "FindItemResponse", new XElement(messages + "ResponseMessages",
            new XElement(messages + "FindItemResponseMessage", new XAttribute("ResponseClass", "Success"),
                new XElement(messages + "ResponseCode", "NoError"),
                new XElement(messages + "RootFolder",
                    new XAttribute("TotalItemsInView", items.Count), new XAttribute("IncludesLastItemInRange", items.Count <= max),
                    new XElement(types + "Items", items.Take(max).Select(item => new XElement(types + "CalendarItem",
                        new XElement(types + "ItemId", new XAttribute("Id", (string)item["id"])), idOnly ? null : new[] {
                        new XElement(types + "Subject", (string)item["subject"]),
                        new XElement(types + "Categories", (item["categories"]?.AsArray() ?? new JsonArray()).Select(category => new XElement(types + "String", (string)category))),
                        new XElement(types + "Start", MicrosoftUtc(item, "start").ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)),
                        new XElement(types + "End", MicrosoftUtc(item, "end").ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)),
                        new XElement(types + "IsAllDayEvent", (bool?)item["isAllDay"] == true ? "true" : "false"),
                        new XElement(types + "Location", (string)item["location"] ?? "") })))))))));
    return Results.Text(new XDocument(response).ToString(), "text/xml; charset=utf-8");
});

// Google Calendar API v3.
IResult GoogleError(int status, string message, string reason, string state) =>
    Results.Json(new { error = new { code = status, message, errors = new[] { new { message, domain = "global", reason } }, status = state } }, statusCode: status);

IResult Unauthenticated() =>
    GoogleError(401, "Request had invalid authentication credentials. Expected OAuth 2 access token, login cookie or other valid authentication credential.", "authError", "UNAUTHENTICATED");

DateTimeOffset GoogleInstant(JsonNode time) =>
    time?["dateTime"] != null
        ? DateTimeOffset.Parse((string)time["dateTime"], CultureInfo.InvariantCulture)
        : new DateTimeOffset(DateTime.Parse((string)time?["date"], CultureInfo.InvariantCulture));

JsonNode CalendarEntry(JsonNode calendar)
{
    var entry = calendar.DeepClone().AsObject();
    entry.Remove("events");
    entry["kind"] = "calendar#calendarListEntry";
    return entry;
}

IEnumerable<JsonNode> GoogleCalendars() => google?["calendars"]?.AsArray() ?? new JsonArray();

app.MapGet("/calendar/v3/users/me/calendarList", (HttpRequest request) =>
    !HasBearer(request, google)
        ? Unauthenticated()
        : Results.Json(new JsonObject { ["kind"] = "calendar#calendarList", ["items"] = new JsonArray(GoogleCalendars().Select(CalendarEntry).ToArray()) }));

app.MapGet("/calendar/v3/colors", (HttpRequest request) =>
{
    if (!HasBearer(request, google))
        return Unauthenticated();
    var calendarColors = new JsonObject();
    foreach (var calendar in GoogleCalendars().Where(calendar => calendar["colorId"] != null))
        calendarColors[(string)calendar["colorId"]] = new JsonObject
        {
            ["background"] = (string)calendar["backgroundColor"],
            ["foreground"] = (string)calendar["foregroundColor"] ?? "#1d1d1d"
        };
    return Results.Json(new JsonObject { ["kind"] = "calendar#colors", ["calendar"] = calendarColors, ["event"] = new JsonObject() });
});

app.MapGet("/calendar/v3/calendars/{calendarId}/events", (HttpRequest request, string calendarId) =>
{
    if (!HasBearer(request, google))
        return Unauthenticated();
    var calendar = GoogleCalendars().FirstOrDefault(c => (string)c["id"] == calendarId);
    var from = ParseInstant(request.Query["timeMin"]) ?? DateTimeOffset.MinValue;
    var to = ParseInstant(request.Query["timeMax"]) ?? DateTimeOffset.MaxValue;
    var items = (calendar["events"]?.AsArray() ?? new JsonArray())
        .Where(item => GoogleInstant(item["end"]) > from && GoogleInstant(item["start"]) < to)
        .OrderBy(item => GoogleInstant(item["start"]))
        .Select(item => item.DeepClone()).ToArray();
    return Results.Json(new JsonObject { ["kind"] = "calendar#events", ["summary"] = (string)calendar["summary"], ["items"] = new JsonArray(items) });
});

app.Run();
