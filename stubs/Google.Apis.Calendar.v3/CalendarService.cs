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

        public virtual CalendarListResource CalendarList { get; }

        public virtual ColorsResource Colors { get; }

        public virtual EventsResource Events { get; }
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
        public virtual CalendarRequest<Data.CalendarList> List() => new(service, "users/me/calendarList");
    }

    public class ColorsResource(IClientService service)
    {
        public virtual CalendarRequest<Data.Colors> Get() => new(service, "colors");
    }

    public class EventsResource(IClientService service)
    {
        public virtual ListRequest List(string calendarId) => new(service, calendarId);

        public class ListRequest : CalendarRequest<Data.Events>
        {
            public ListRequest(IClientService service, string calendarId) : base(service, "calendars/{calendarId}/events") => CalendarId = calendarId;

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public virtual string CalendarId { get; }

            [RequestParameter("timeMin", RequestParameterType.Query)]
            public virtual DateTime? TimeMin { get; set; }

            [RequestParameter("timeMax", RequestParameterType.Query)]
            public virtual DateTime? TimeMax { get; set; }

            [RequestParameter("singleEvents", RequestParameterType.Query)]
            public virtual bool? SingleEvents { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }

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
        [JsonProperty("items")] public virtual IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("summary")] public virtual string Summary { get; set; }
        [JsonProperty("description")] public virtual string Description { get; set; }
        [JsonProperty("colorId")] public virtual string ColorId { get; set; }
        [JsonProperty("backgroundColor")] public virtual string BackgroundColor { get; set; }
    }

    public class Colors
    {
        [JsonProperty("calendar")] public virtual IDictionary<string, ColorDefinition> Calendar { get; set; }
    }

    public class ColorDefinition
    {
        [JsonProperty("background")] public virtual string Background { get; set; }
    }

    public class Events
    {
        [JsonProperty("items")] public virtual IList<Event> Items { get; set; }
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
    }

    public class Event
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("summary")] public virtual string Summary { get; set; }
        [JsonProperty("location")] public virtual string Location { get; set; }
        [JsonProperty("description")] public virtual string Description { get; set; }
        [JsonProperty("start")] public virtual EventDateTime Start { get; set; }
        [JsonProperty("end")] public virtual EventDateTime End { get; set; }
    }

    public class EventDateTime
    {
        [JsonProperty("date")] public virtual string Date { get; set; }
        [JsonProperty("dateTime")] public virtual DateTimeOffset? DateTime { get; set; }
    }
}
