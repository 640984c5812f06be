/*
 * Wizard page model that creates a new Google Calendar timeline or edits an existing one. For a
 * new timeline, the authorize command gets OAuth credentials under a freshly generated key and
 * then loads the calendar list. For an existing timeline, loading the view fetches calendars under
 * its stored key, re-checks the calendars it already shows and disables authorization. When the
 * wizard advances, WriteTimeline runs on the UI dispatcher and builds or updates the timeline from
 * the title and the checked calendars. The cancellation token source is shared between Authorize
 * and OnCancel, and the Error and visibility properties drive the page's status display.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel
        : Finkit.ManicTime.Client.Views.WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly GoogleCalendarService googleCalendarService;
        private DelegateCommand authorizeCommand;
        private string title;
        private bool connectionStatusVisible;
        private System.Exception error;
        private GoogleCalendarListItem[] calendarList;
        private bool calendarListVisible;
        private string connectionErrorHelpTopic;
        /// <summary>
        /// Generated once per page instance. It is the key credentials are requested and calendars
        /// listed under, and it becomes the new timeline's TimelineKey, so the saved timeline
        /// matches the credentials obtained here.
        /// </summary>
        private readonly string timelineKey = System.Guid.NewGuid().ToString();
        private Google.Apis.Auth.OAuth2.UserCredential credential;
        /// <summary>
        /// Non-null only while authorization is running; OnCancel relies on this to tell whether
        /// there is anything to cancel.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public DelegateCommand AuthorizeCommand
        {
            get => authorizeCommand;
            private set => authorizeCommand = value;
        }

        public string Title
        {
            get => title;
            set
            {
                if (title == value) return;
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public bool ConnectionStatusVisible
        {
            get => connectionStatusVisible;
            set
            {
                if (connectionStatusVisible == value) return;
                connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
                // ConnectionSuccessful has no setter of its own, so bindings are told to re-read
                // it whenever the status area is shown or hidden.
                OnPropertyChanged(nameof(ConnectionSuccessful));
            }
        }

        public System.Exception Error
        {
            get => error;
            set
            {
                if (ReferenceEquals(error, value)) return;
                error = value;
                OnPropertyChanged(nameof(Error));
                // Each assignment of a different exception also reports it through the window
                // host, so setting Error is how this page shows failures.
                ViewHelper.ShowError(WindowHost, error);
            }
        }

        public GoogleCalendarListItem[] CalendarList
        {
            get => calendarList;
            set
            {
                if (calendarList == value) return;
                calendarList = value;
                OnPropertyChanged(nameof(CalendarList));
            }
        }

        public bool CalendarListVisible
        {
            get => calendarListVisible;
            set
            {
                if (calendarListVisible == value) return;
                calendarListVisible = value;
                OnPropertyChanged(nameof(CalendarListVisible));
            }
        }

        public string ConnectionErrorHelpTopic
        {
            get => connectionErrorHelpTopic;
            set
            {
                if (connectionErrorHelpTopic == value) return;
                connectionErrorHelpTopic = value;
                OnPropertyChanged(nameof(ConnectionErrorHelpTopic));
            }
        }

        /// <summary>
        /// An edited timeline counts as connected without a credential on this page, because it
        /// already carries its own key.
        /// </summary>
        public bool ConnectionSuccessful => (State.EditedTimeline != null || credential != null) && Error == null;

        public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
        {
            this.timelineFactory = timelineFactory;
            this.googleCalendarService = googleCalendarService;
            Name = Translation.Current["PageAddGoogleCalendarTimeline"];
            Title = Translation.Current["PageAddGoogleCalendarTimeline"];
            HelpTopic = WebTopics.HelpAddGoogleTimeline;
            AuthorizeCommand = new DelegateCommand(Authorize);
            ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
        }

        /// <summary>
        /// The method is async void, so exceptions from loading calendars are caught here and
        /// routed to Error instead of escaping.
        /// </summary>
        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            var isNew = State.EditedTimeline == null;
            if (!isNew)
            {
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName)
                    ? Translation.Current["EditGoogleTimelinePageDefaultTimelineName"]
                    : State.EditedTimeline.DisplayName;
                try
                {
                    await LoadCalendars();
                }
                catch (System.Exception e)
                {
                    Error = e;
                }
            }
            // Authorization is offered only for new timelines; an edited timeline keeps its
            // existing key.
            AuthorizeCommand.CanExecute = isNew;
        }

        private async void Authorize()
        {
            try
            {
                IsRefreshing = true;
                ShowCancelButton = true;
                cancellationTokenSource = new CancellationTokenSource();
                // Credential is assigned only after the service call completes. If it is
                // cancelled, credential keeps its previous value, which is null on a first
                // attempt, and the calendar load below is skipped.
                await OnAuthorize(cancellationTokenSource.Token);
            }
            catch (System.OperationCanceledException) { }
            catch (System.Exception e)
            {
                credential = null;
                Error = e;
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                // Cleared so that a later Cancel no longer cancels authorization and closes the
                // wizard.
                cancellationTokenSource = null;
            }

            try
            {
                if (credential != null)
                    await LoadCalendars();
            }
            catch (System.Exception e)
            {
                Error = e;
            }
            // Credential is a plain field with no change notification, and ConnectionStatusVisible
            // may already be true, so this notification is raised explicitly.
            OnPropertyChanged(nameof(ConnectionSuccessful));
            ConnectionStatusVisible = true;
        }

        private async System.Threading.Tasks.Task<bool> OnAuthorize(CancellationToken token)
        {
            // A null result means no credential was obtained. The field is the real output that
            // Authorize and WriteTimeline read.
            credential = await googleCalendarService.GetCredentialsAsync(timelineKey, token);
            return credential != null;
        }

        private async System.Threading.Tasks.Task LoadCalendars()
        {
            // Casting a null EditedTimeline yields null, which selects the new-timeline branch
            // that uses this page's own key.
            var editedTimeline = (GoogleCalendarTimeline)State.EditedTimeline;
            if (editedTimeline == null) CalendarList = await googleCalendarService.GetCalendarList(timelineKey);
            else
            {
                CalendarList = await googleCalendarService.GetCalendarList(editedTimeline.TimelineKey);
                if (editedTimeline.CalendarsToShow != null)
                {
                    // Restores the saved selection: only calendars whose Id appears in
                    // CalendarsToShow are checked, and the others keep the IsChecked value they
                    // arrived with.
                    EnumerableHelper.Each(CalendarList,
                        z =>
                        {
                            if (editedTimeline.CalendarsToShow.Contains(z.Id)) z.IsChecked = true;
                        });
                }
            }
            CalendarListVisible = true;
        }

        public override async System.Threading.Tasks.Task<bool> CanMoveToNextPage()
        {
            // WriteTimeline updates bound properties and the wizard state, so it runs through the
            // application dispatcher. Starting it on another task lets the caller await the result
            // instead of blocking while Invoke waits.
            return await Task.Factory.StartNew(
                () => Application.Current.Dispatcher.Invoke<bool>(WriteTimeline));
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // This is a single-page wizard, so there is no following page.
            return null;
        }

        public override bool IsLastPage => true;

        protected override void OnCancel()
        {
            // Cancel acts only while authorization is running. It cancels the token, disposes the
            // source and asks the wizard to close with Cancel.
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
                OnCloseRequested(MessageButtons.Cancel);
            }
        }

        private bool WriteTimeline()
        {
            // The status area is hidden while saving and shown again only if validation fails
            // below.
            ConnectionStatusVisible = false;
            GoogleCalendarTimeline timeline;
            if (State.EditedTimeline == null)
            {
                // A new timeline without credentials simply refuses to advance, without setting an
                // error.
                if (credential == null) return false;
                timeline = (GoogleCalendarTimeline)timelineFactory.Create(GoogleCalendarPlugin.TimelineTypeName, string.Empty);
                timeline.SourceAddress = string.Empty;
                timeline.SourceTypeName = GoogleCalendarPlugin.SourceTypeName;
                timeline.TimelineKey = timelineKey;
            }
            else timeline = (GoogleCalendarTimeline)State.EditedTimeline;

            timeline.DisplayName = string.IsNullOrEmpty(Title)
                ? Translation.Current["NameYourNewTimeline"]
                : Title;
            // This fixed 30-minute interval is also written onto edited timelines, replacing
            // whatever they had.
            timeline.UpdateInterval = System.TimeSpan.FromMinutes(30);
            var calendarsToShowItems = CalendarList.Where(z => z.IsChecked).ToArray();
            if (!calendarsToShowItems.Any())
            {
                // The message is the text "PleaseSelectCalendar" itself. Setting Error displays
                // it, and showing the status area makes ConnectionSuccessful read false.
                Error = new System.ArgumentException("PleaseSelectCalendar");
                ConnectionStatusVisible = true;
                return false;
            }
            timeline.CalendarsToShow = calendarsToShowItems.Select(z => z.Id).ToArray();
            // A new timeline is added to the wizard state, while an edited one is updated in place
            // under its existing key.
            if (State.EditedTimeline == null) State.AddTimeline(timeline);
            else State.UpdateTimeline(timeline);
            return true;
        }
    }
}
