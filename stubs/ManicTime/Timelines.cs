// Stand-in for ManicTime's timeline types: timelines, their entities, the registries and loaders that plug-ins hand over.
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class Timeline
    {
        private readonly Func<Timeline, string> _getDefaultDisplayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            _getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }
        public string TypeName { get; }
        public string SourceTypeName { get; set; }
        public string SourceAddress { get; set; }
        public string TimelineKey { get; set; }
        public string DisplayName { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public long Timestamp { get; set; }
        public Dictionary<string, object> Properties { get; } = new();

        /// <summary>The property converted to T; values read from JSON are converted as JSON.</summary>
        public T GetPropertyValueOrDefault<T>(string name)
        {
            if (!Properties.TryGetValue(name, out var value) || value == null)
                return default;
            return value is T typed ? typed : JToken.FromObject(value).ToObject<T>();
        }
    }

    public interface ITimelineType
    {
        string Name { get; }
    }

    public class TimelineType : ITimelineType
    {
        public TimelineType()
        {
        }

        public TimelineType(PluginSpec spec, string name, Func<string> getDefaultDisplayName)
        {
            Name = name;
            GetDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType(string name, string displayName, string sourceTypeName, Func<Timeline, string> getDisplayName,
            Func<Timeline> createTimeline, Func<Timeline, SingleSourceSimpleRule> createGroupingRule, Func<Timeline, Activity> createActivity,
            Func<Timeline, string> getGroupDisplayName, Func<Timeline, string> getDescription, Func<IEnumerable<Folder>> getFolders,
            Action<Timeline, bool> setVisible, Action<Timeline> onDeleted,
            Func<Timeline, TimelineReadAccess> getReadAccess, Func<Timeline, TimelineWriteAccess> getWriteAccess)
        {
            Name = name;
            GetDefaultDisplayName = () => displayName;
            CreateTimeline = createTimeline;
            CreateActivity = createActivity;
        }

        public string Name { get; set; }
        public Func<string> GetDefaultDisplayName { get; set; }
        public Func<int> GetDefaultStaticColor { get; set; }
        public byte[] Icon { get; set; }
        public bool IsUserCreatable { get; set; }
        public Func<Timeline> CreateTimeline { get; }
        public Func<Timeline, Activity> CreateActivity { get; }

        public TimelineType WithAllowMultipleInstances(bool allowMultipleInstances) => this;
    }

    public enum TimelineReadAccess
    {
        NoRestriction
    }

    public enum TimelineWriteAccess
    {
        ReadOnly
    }

    public interface ITimelineFactory
    {
        Timeline Create(string timelineTypeName, string displayName);
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    using Finkit.ManicTime.Plugins.Groups;

    public class Activity
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public bool IsActive { get; set; } = true;
        public string TooltipDescription { get; set; }
        public string DetailsDescription { get; set; }
        public Group Group { get; set; }
    }

    /// <summary>An activity that belongs to one group.</summary>
    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public long GroupId { get; set; }
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string DisplayKey { get; set; }
        public int Color { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Finkit.ManicTime.Plugins
{
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : class;
    }

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);
        void RegisterAddTimelineViewModelFactory(string timelineTypeName, Func<WizardModel<TimelineEditorWizardState>> createViewModel);
        void RegisterDayViewLoader(string timelineTypeName, IDayViewLoader loader);
        void RegisterActivityFetcher(string timelineTypeName, IActivityFetcher fetcher);
    }

    public class SourceType
    {
        public SourceType(string name, Func<string> getDisplayName, int order)
        {
        }

        public SourceType WithHelpTopic(string helpTopic) => this;

        public SourceType WithIcon32Path(string icon32Path) => this;

        public SourceType WithGetDescription(Func<string> getDescription) => this;
    }

    /// <summary>The host's services, to which plug-ins add their own.</summary>
    public interface IClientCore
    {
        IServiceCollection Services { get; }
    }

    public class SimpleFactory<T>
    {
        public SimpleFactory(Func<T> create)
        {
        }
    }

    /// <summary>Groups a timeline's activities by its single source.</summary>
    public class SingleSourceSimpleRule
    {
        public SingleSourceSimpleRule(string sourceKey)
        {
        }
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    public interface ITimelineTypeRegistry
    {
        void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> createTimeline);
        void RegisterTimeline(TimelineType timelineType);
        void RegisterTimelineEntityFactory(string timelineTypeName, Func<Activity> createActivity);
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }

    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Folder[] folders, Exception error)
        {
            Activities = activities;
            Error = error;
        }

        public Activity[] Activities { get; }
        public Exception Error { get; }
    }

    /// <summary>Takes the services of a timeline type's day view; the day view's loader is the IDayViewLoader they hold.</summary>
    public interface IDayViewControlFactory
    {
        void RegisterTimelineDayViewLoader(ITimelineType timelineType, Action<ITimelineType, IServiceCollection> configureServices);
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    public enum DefaultNodeBehavior
    {
        Collapsed,
        Expanded
    }

    public interface IActivityFetcher
    {
        /// <param name="startDate">First day, as a day number (DateOnly.DayNumber).</param>
        /// <param name="endDate">Last day, included.</param>
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior);
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    /// <summary>Saves timelines in the host; here the saved timeline is kept in memory.</summary>
    public class TimelinesMessageClient
    {
        public Task<Timeline> SaveTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            timeline.Timestamp++;
            return Task.FromResult(timeline);
        }
    }
}

namespace Finkit.ManicTime.Shared.Plugins
{
    /// <summary>Marks a method of a [Plugin] class that creates a timeline; the host calls it to create timelines of that type.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class TimelineRegistrationAttribute : Attribute
    {
    }
}
