/*
 * Wires the Outlook calendar timelines into the host. The constructor registers one day-view
 * loader and one activity fetcher under both the timeline type name and the source timeline type
 * name, then adds the wizard factory and the source type entry. The two attributed factory methods
 * build the plain timeline and the category-grouped source timeline.
 */
using ManicTime;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarPlugin
    {
        /// <summary>
        /// Translation key shared by the source type entry and the source timeline type's display
        /// name.
        /// </summary>
        private const string NameTranslationId = "ManicTime.Plugin.OutlookCalendar.Name";
        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";

        public OutlookCalendarPlugin(ISourceTypeRegistry sourceTypeRegistry, OutlookCalendarDayViewLoader loader, OutlookCalendarActivityFetcher outlookCalendarActivityFetcher,
            ITranslator translator, Func<Wizard.AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel)
        {
            // The same loader and fetcher serve both type names, so each registration pair must be
            // changed together.
            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, loader);
            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, outlookCalendarActivityFetcher);
            sourceTypeRegistry.RegisterDayViewLoader(OutlookCalendarSourceTimeline.SourceTimelineTypeName, loader);
            sourceTypeRegistry.RegisterActivityFetcher(OutlookCalendarSourceTimeline.SourceTimelineTypeName, outlookCalendarActivityFetcher);
            // The wizard factory is registered only under TimelineTypeName.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName, createAddOutlookCalendarSourceTimelineViewModel);
            // The name is passed as a delegate, so the translation is looked up each time it is
            // read.
            sourceTypeRegistry.RegisterSourceType(new SourceType(TimelineTypeName, () => translator.GetTranslation(NameTranslationId), 6));
        }

        /// <summary>
        /// Creates an instance of OutlookCalendarTimeline
        /// </summary>
        [TimelineRegistration]
        private OutlookCalendarTimeline CreateOutlookCalendarTimeline(TimelineType timelineType)
        {
            return new OutlookCalendarTimeline(timelineType, OutlookCalendarPlugin.TimelineTypeName, SourceTypeName,
                a => a.TimelineType.GetDefaultDisplayName());
        }

        /// <summary>
        /// Creates an instance of OutlookCalendarSourceTimeline,
        /// which is a source timeline for categories as timelines.
        /// </summary>
        [TimelineRegistration]
        private OutlookCalendarSourceTimeline CreateOutlookCalendarSourceTimeline(ITranslator translator)
        {
            // Display name and color are delegates read on demand.
            var sourceTimelineType = new TimelineType { Icon = Shared.images.OutlookCalendarIcon, IsUserCreatable = true };
            sourceTimelineType.GetDefaultDisplayName = () => translator.GetTranslation(NameTranslationId);
            sourceTimelineType.GetDefaultStaticColor = () => Shared.Colors.OutlookCalendarColor;

            // The three category labels are translated once here, while the factory yields a new
            // SingleGroupActivity per call.
            return new OutlookCalendarSourceTimeline(sourceTimelineType,
                timeline => new SimpleFactory<SingleGroupActivity>(() => new SingleGroupActivity()),
                new OutlookCalendarSourceGroupingRules(translator.GetTranslation("Timelines.AllCategories"),
                    translator.GetTranslation("Timelines.OtherCategories"),
                    translator.GetTranslation("ManicTime.General.NoCategory")));
        }
    }
}
