/*
 * Wires the calendar timeline into the host's registries when the plugin is constructed. Every
 * registration is keyed by the same TimelineTypeName, so timeline creation, its entities, the
 * add-timeline view model, the source type, the day view loader and the activity fetcher all
 * resolve together.
 */
using System;
using Finkit.ManicTime.Client.ActivityTimelines;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	[Plugin]
	public class ExchangeCalendarPlugin
	{
		public ExchangeCalendarPlugin(
			ITranslator translator,
			ITimelineTypeRegistry timelineTypeRegistry,
			ISourceTypeRegistry sourceTypeRegistry,
			PluginContext pluginContext,
			ExchangeCalendarDayViewLoader loader,
			Func<AddExchangeCalendarSourceTimelineViewModel> createAddExchangeCalendarSourceTimelineViewModel,
			ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher)
		{
			TimelineType timelineType = null;
			
			timelineTypeRegistry.RegisterTimelineFactory(
				ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
				() => new ExchangeCalendarTimeline(
					timelineType,
					ExchangeCalendarLoaderPluginConstants.SourceTypeName,
					ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
					x => x.TimelineType.GetDefaultDisplayName()));

			timelineType = new TimelineType(pluginContext.Spec, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => translator.GetTranslation(ResourceConstants.PluginNameExchangeCalendar)).WithAllowMultipleInstances(true);

			timelineTypeRegistry.RegisterTimeline(timelineType);
				
			// Each entity on this timeline is created as a SingleGroupActivity, which matches the
			// importer placing every event in one group.
			timelineTypeRegistry.RegisterTimelineEntityFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new SingleGroupActivity());
			
			sourceTypeRegistry.RegisterAddTimelineViewModelFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, createAddExchangeCalendarSourceTimelineViewModel);
			
			sourceTypeRegistry.RegisterSourceType(new SourceType(
				ExchangeCalendarLoaderPluginConstants.TimelineTypeName, 
				() => translator.GetTranslation(ResourceConstants.PluginNameExchangeCalendar), 4).WithHelpTopic(WebTopics.HelpAddExchangeTimeline).WithIcon32Path("ClientPlugins.ExchangeCalendar.Source32.png").WithGetDescription(() => translator.GetTranslation(ResourceConstants.PluginExchangeCalendarDescription)));

			sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, loader);
			
			sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, exchangeCalendarActivityFetcher);
		}
	}
}
