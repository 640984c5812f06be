// Stand-in for ManicTime's timeline registries and entity factory: what plug-ins register, kept for the host to use.
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Microsoft.Extensions.DependencyInjection;

namespace Finkit.ManicTime.Plugins
{
    public class PluginRegistry : ITimelineTypeRegistry, ISourceTypeRegistry, IDayViewControlFactory, IClientCore, ITimelineEntityFactory, ITimelineFactory
    {
        private readonly Dictionary<string, Func<Timeline>> _timelineFactories = new();
        private readonly Dictionary<string, TimelineType> _timelineTypes = new();
        private readonly Dictionary<string, Func<Activity>> _activityFactories = new();
        private readonly Dictionary<string, IDayViewLoader> _dayViewLoaders = new();
        private readonly Dictionary<string, Action<ITimelineType, IServiceCollection>> _dayViewServices = new();
        private readonly Dictionary<string, IActivityFetcher> _activityFetchers = new();
        private long _lastGroupId;

        public IServiceCollection Services { get; } = new ServiceCollection();
        public Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>> AddTimelineViewModelFactories { get; } = new();

        public void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> createTimeline) => _timelineFactories.TryAdd(timelineTypeName, createTimeline);

        public void RegisterTimeline(TimelineType timelineType) => _timelineTypes[timelineType.Name] = timelineType;

        public void RegisterTimelineEntityFactory(string timelineTypeName, Func<Activity> createActivity) => _activityFactories[timelineTypeName] = createActivity;

        public void RegisterSourceType(SourceType sourceType)
        {
        }

        public void RegisterAddTimelineViewModelFactory(string timelineTypeName, Func<WizardModel<TimelineEditorWizardState>> createViewModel) =>
            AddTimelineViewModelFactories[timelineTypeName] = createViewModel;

        public void RegisterDayViewLoader(string timelineTypeName, IDayViewLoader loader) => _dayViewLoaders[timelineTypeName] = loader;

        public void RegisterActivityFetcher(string timelineTypeName, IActivityFetcher fetcher) => _activityFetchers[timelineTypeName] = fetcher;

        public void RegisterTimelineDayViewLoader(ITimelineType timelineType, Action<ITimelineType, IServiceCollection> configureServices) =>
            _dayViewServices[timelineType.Name] = configureServices;

        /// <summary>Creates a timeline of the type by the factory that was registered for it, or by its timeline type.</summary>
        public Timeline Create(string timelineTypeName, string displayName)
        {
            var create = _timelineFactories.GetValueOrDefault(timelineTypeName) ?? GetTimelineType(timelineTypeName)?.CreateTimeline
                ?? throw new ArgumentException("No timeline type " + timelineTypeName);
            var timeline = create();
            timeline.DisplayName = displayName;
            return timeline;
        }

        public T Create<T>(Timeline timeline) where T : class
        {
            object entity = typeof(T) != typeof(Activity) ? Activator.CreateInstance<T>()
                : _activityFactories.TryGetValue(timeline.TypeName, out var createActivity) ? createActivity()
                : timeline.TimelineType?.CreateActivity?.Invoke(timeline) ?? new Activity();
            if (entity is Group group)
                group.GroupId = Interlocked.Increment(ref _lastGroupId);
            return (T)entity;
        }

        public IDayViewLoader GetDayViewLoader(string timelineTypeName)
        {
            if (_dayViewLoaders.TryGetValue(timelineTypeName, out var loader) || !_dayViewServices.TryGetValue(timelineTypeName, out var configureServices))
                return loader;
            var services = new ServiceCollection();
            services.AddSingleton<ITimelineEntityFactory>(this);
            configureServices(GetTimelineType(timelineTypeName), services);
            return services.BuildServiceProvider().GetService<IDayViewLoader>();
        }

        public IActivityFetcher GetActivityFetcher(string timelineTypeName) => _activityFetchers.GetValueOrDefault(timelineTypeName);

        private TimelineType GetTimelineType(string timelineTypeName) =>
            _timelineTypes.GetValueOrDefault(timelineTypeName) ?? Services
                .Where(s => s.ServiceType == typeof(ITimelineType)).Select(s => s.ImplementationInstance).OfType<TimelineType>()
                .FirstOrDefault(t => t.Name == timelineTypeName);
    }
}
