/*
 * Wires the Google Calendar source into the client when the plugin is constructed. It builds a
 * read-only timeline type whose timelines are GoogleCalendarTimeline instances and adds that type
 * to the client services. It registers a day view loader backed by the importer. It also registers
 * the activity fetcher, the add-timeline wizard view model factory and the source type, all under
 * the same type name.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Timelines;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarPlugin
    {
        /// <summary>
        /// The type name and the source type name are the same string, so the timeline type and
        /// both registries are keyed alike.
        /// </summary>
        public const string TimelineTypeName = SourceTypeName;
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        const string GoogleCalendarPluginNameTranslationKey = "ManicTime.Plugin.GoogleCalendar.Name";

        public GoogleCalendarPlugin(ITranslator translator,
            IClientCore clientCore,
            GoogleCalendarService googleCalendarService,
            GoogleCalendarImporter googleCalendarImporter,
            IDayViewControlFactory dayViewControlFactory,
            ISourceTypeRegistry sourceTypeRegistry,
            GoogleCalendarActivityFetcher googleCalendarActivityFetcher,
            Func<Wizard.AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel
            )
        {
            // The variable is declared before assignment so the timeline factory lambda can
            // capture the type it is part of; C# rejects using a local inside its own initializer.
            TimelineType timelineType = null;
            timelineType = new TimelineType(
                TimelineTypeName, 
                translator.GetTranslation(GoogleCalendarPluginNameTranslationKey), 
                SourceTypeName,
                timeline => timeline.TimelineType.GetDefaultDisplayName(),
                () => new GoogleCalendarTimeline(timelineType,
                    TimelineTypeName,
                    SourceTypeName,
                    timeline => timeline.TimelineType.GetDefaultDisplayName()),
                timeline => new SingleSourceSimpleRule(timeline.TimelineKey), 
                timeline => new SingleGroupActivity(), 
                timeline => timeline.TimelineType.GetDefaultDisplayName(), 
                timeline => timeline.TimelineType.GetDefaultDisplayName(), 
                () => [], 
                (timeline, visible) =>
                {
                },
                timeline =>
                {
                },
                timeline => TimelineReadAccess.NoRestriction,
                timeline => TimelineWriteAccess.ReadOnly);
            clientCore.Services.AddSingleton<ITimelineType>(timelineType);
            // Each time the loader is registered into a collection, a service provider is built
            // from that collection to resolve the entity factory for the new loader.
            dayViewControlFactory.RegisterTimelineDayViewLoader(timelineType, (_, collection) => collection.AddSingleton<IDayViewLoader>(
                new GoogleCalendarDayViewLoader(collection.BuildServiceProvider().GetService<ITimelineEntityFactory>(), googleCalendarImporter)));
            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, googleCalendarActivityFetcher);
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName, createAddGoogleCalendarTimelineViewModel);
            // The display name is passed as a callback, so it is translated each time it is asked
            // for rather than once here.
            sourceTypeRegistry.RegisterSourceType(new SourceType(TimelineTypeName, () => translator.GetTranslation(GoogleCalendarPluginNameTranslationKey), 5));
        }
    }
}
