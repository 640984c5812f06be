// Stand-in for ManicTime's translations, help topics and resource keys: English texts of the keys the plug-ins ask for.
namespace Finkit.ManicTime.Plugins
{
    public interface ITranslator
    {
        string GetTranslation(string key);
    }

    /// <summary>The English text of a key, or the key itself when there is none.</summary>
    public class Translator : ITranslator
    {
        private static readonly Dictionary<string, string> Texts = new()
        {
            ["ManicTime.Plugin.ExchangeCalendar.Name"] = "Microsoft 365 Calendar",
            ["ManicTime.Plugin.ExchangeCalendar.Description"] = "Shows the events of a Microsoft 365 calendar.",
            ["ManicTime.Plugin.GoogleCalendar.Name"] = "Google Calendar",
            ["ManicTime.Plugin.OutlookCalendar.Name"] = "Outlook Calendar",
            ["Timelines.AllCategories"] = "All categories",
            ["Timelines.OtherCategories"] = "Other categories",
            ["ManicTime.General.NoCategory"] = "No category",
            ["ExchangeAux_ExchangeCalendarTimelineName"] = "Microsoft 365 Calendar",
            ["PageAddGoogleCalendarTimeline"] = "Add Google Calendar timeline",
            ["EditGoogleTimelinePageDefaultTimelineName"] = "Google Calendar",
            ["NameYourNewTimeline"] = "New timeline"
        };

        public string GetTranslation(string key) => Texts.GetValueOrDefault(key, key);
    }
}

namespace Finkit.ManicTime.Common
{
    public static class ResourceConstants
    {
        public const string PluginNameExchangeCalendar = "ManicTime.Plugin.ExchangeCalendar.Name";
        public const string PluginExchangeCalendarDescription = "ManicTime.Plugin.ExchangeCalendar.Description";
    }

    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "timelines/microsoft-365-calendar";
        public const string HelpAddGoogleTimeline = "timelines/google-calendar";
        public const string AuthenticationIssues = "timelines/authentication-issues";
    }
}

namespace Finkit.ManicTime.Common.Localization
{
    using Finkit.ManicTime.Plugins;

    public class Translation
    {
        private readonly Translator _translator = new();

        public static Translation Current { get; } = new();

        public string this[string key] => _translator.GetTranslation(key);
    }

    public static class Strings
    {
        public const string ExchangeAux_ExchangeCalendarTimelineName = "ExchangeAux_ExchangeCalendarTimelineName";
    }
}
