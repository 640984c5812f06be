using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private const string NameTranslationId = "ManicTime.Plugin.OutlookCalendar.Name";

        private readonly ITimelineFactory timelineFactory;
        private string title;
        private bool useCategories = true;
        private OutlookCalendarModelItem[] calendarList = [];
        private Exception error;

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        public bool UseCategories
        {
            get { return useCategories; }
            set
            {
                useCategories = value;
                OnPropertyChanged("UseCategories");
            }
        }

        public OutlookCalendarModelItem[] CalendarList
        {
            get { return calendarList; }
            set
            {
                calendarList = value;
                OnPropertyChanged("CalendarList");
            }
        }

        public Exception Error
        {
            get { return error; }
            set
            {
                error = value;
                OnPropertyChanged("Error");
            }
        }

        public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory)
        {
            this.timelineFactory = timelineFactory;
            Name = Translation.Current[NameTranslationId];
            Title = Translation.Current[NameTranslationId];
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            try
            {
                CalendarList = OutlookCalendarImporter.GetAllCalendarFolders()
                    .Select(f => new OutlookCalendarModelItem { OutlookCalendarFolder = f }).ToArray();
            }
            catch (Exception ex)
            {
                Error = ex;
                ApplicationLog.WriteError(ex);
            }

            if (State.EditedTimeline != null)
            {
                var timeline = (OutlookCalendarTimeline)State.EditedTimeline;
                Title = timeline.DisplayName;
                UseCategories = timeline.UseCategories;
                foreach (var item in CalendarList)
                    item.IsChecked = timeline.OutlookCalendars.Any(c => c.OutlookCalendarId == item.OutlookCalendarFolder.Id);
            }
        }

        public override Task<bool> CanMoveToNextPage()
        {
            return Task.FromResult(SaveTimeline());
        }

        private bool SaveTimeline()
        {
            var checkedItems = CalendarList.Where(c => c.IsChecked).ToArray();
            if (!checkedItems.Any())
            {
                Error = new ArgumentException("PleaseSelectCalendar");
                return false;
            }

            var timeline = (OutlookCalendarTimeline)(State.EditedTimeline
                ?? timelineFactory.Create(OutlookCalendarSourceTimeline.SourceTimelineTypeName, string.Empty));
            timeline.DisplayName = Title;
            timeline.OutlookCalendars = checkedItems.Select(c => new OutlookCalendar
            {
                Name = c.OutlookCalendarFolder.Name,
                OutlookCalendarId = c.OutlookCalendarFolder.Id,
                Color = Shared.Colors.OutlookCalendarColor
            }).ToList();
            timeline.UseCategories = UseCategories;

            if (State.EditedTimeline == null)
            {
                State.AddTimeline(timeline);
            }
            else
            {
                State.UpdateTimeline(timeline);
            }

            return true;
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage
        {
            get { return true; }
        }
    }
}
