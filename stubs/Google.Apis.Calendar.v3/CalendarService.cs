// Stand-in for Google.Apis.Calendar.v3: the calendar service, its calendar list, colours and events requests, and their data.
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        public CalendarService(Initializer initializer) : base(initializer)
        {
            CalendarList = new CalendarListResource(this);
            Colors = new ColorsResource(this);
            Events = new EventsResource(this);
        }

        public override string Name => "calendar";

        public override string BaseUri =>
            Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_URL") is { Length: > 0 } address ? address : "https://www.googleapis.com/calendar/v3/";

        public override string BasePath => "calendar/v3/";

        public override IList<string> Features => new string[0];

        public CalendarListResource CalendarList { get; }

        public ColorsResource Colors { get; }

        public EventsResource Events { get; }
    }

    public class CalendarRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        readonly string restPath;

        public CalendarRequest(IClientService service, string restPath) : base(service)
        {
            this.restPath = restPath;
            InitParameters();
        }

        public override string MethodName => restPath;

        public override string HttpMethod => "GET";

        public override string RestPath => restPath;

        protected void AddParameter(string name, string type) =>
            RequestParameters.Add(name, new Parameter { Name = name, IsRequired = type == "path", ParameterType = type });
    }

    public class CalendarListResource(IClientService service)
    {
        public CalendarRequest<Data.CalendarList> List() => new(service, "users/me/calendarList");
    }

    public class ColorsResource(IClientService service)
    {
        public CalendarRequest<Data.Colors> Get() => new(service, "colors");
    }

    public class EventsResource(IClientService service)
    {
        public ListRequest List(string calendarId) => new(service, calendarId);

        public class ListRequest : CalendarRequest<Data.Events>
        {
            public ListRequest(IClientService service, string calendarId) : base(service, "calendars/{calendarId}/events") => CalendarId = calendarId;

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public string CalendarId { get; }

            [RequestParameter("timeMin", RequestParameterType.Query)]
            public DateTime? TimeMin { get; set; }

            [RequestParameter("timeMax", RequestParameterType.Query)]
            public DateTime? TimeMax { get; set; }

            [RequestParameter("singleEvents", RequestParameterType.Query)]
            public bool? SingleEvents { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public string PageToken { get; set; }

            protected override void InitParameters()
            {
                base.InitParameters();
                AddParameter("calendarId", "path");
                AddParameter("timeMin", "query");
                AddParameter("timeMax", "query");
                AddParameter("singleEvents", "query");
                AddParameter("pageToken", "query");
            }
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class CalendarList
    {
        [JsonProperty("items")] public IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("summary")] public string Summary { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("colorId")] public string ColorId { get; set; }
        [JsonProperty("backgroundColor")] public string BackgroundColor { get; set; }
    }

    public class Colors
    {
        [JsonProperty("calendar")] public IDictionary<string, ColorDefinition> Calendar { get; set; }
    }

    public class ColorDefinition
    {
        [JsonProperty("background")] public string Background { get; set; }
    }

    public class Events
    {
        [JsonProperty("items")] public IList<Event> Items { get; set; }
        [JsonProperty("nextPageToken")] public string NextPageToken { get; set; }
    }

    public class Event
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("summary")] public string Summary { get; set; }
        [JsonProperty("location")] public string Location { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("start")] public EventDateTime Start { get; set; }
        [JsonProperty("end")] public EventDateTime End { get; set; }
    }

    public class EventDateTime
    {
        [JsonProperty("date")] public string Date { get; set; }
        [JsonProperty("dateTime")] public DateTimeOffset? DateTime { get; set; }
    }
}
