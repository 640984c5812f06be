/*
 * Drives a single-page wizard that creates or edits an Exchange calendar timeline, exposing a
 * bindable title, update interval and connection status to the view. A connection test refreshes
 * the Office 365 token and fetches today's calendar items: success sets IsAuthSuccess, and failure
 * records the exception and shows the status area. When an existing timeline is being edited,
 * OnViewLoaded copies its title, interval and token into the page and the shared credentials, then
 * starts that test. The cancellation token source is shared by TestConnection and OnCancel and is
 * non-null only while a test runs. Moving forward resets an unparsable interval to the default and
 * saves the timeline on the UI dispatcher.
 */
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Common.Core;
using System.Threading.Tasks;
using System;
using System.Windows;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        #region Fields

        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Authentication authentication;
        private readonly Office365Credentials globalCredentials;
        private readonly Office365CalendarService office365CalenderService;
        private readonly IPE pe;
        private readonly GlobalAppSettings globalAppSettings;

        /// <summary>
        /// Starts false and is set true only when an existing timeline is loaded; its negation is
        /// passed as the first argument of RefreshTokenSilentlyAsync.
        /// </summary>
        private bool authWithPopup;

        private DelegateCommand testConnectionCommand;
        private string updateInterval;
        private string title;
        private bool connectionStatusVisible;
        private bool isAuthSuccess;
        private Exception error;
        private string connectionErrorHelpTopic;

        /// <summary>
        /// Created at the start of each connection test and set back to null in its finally block,
        /// so OnCancel can treat non-null as a test in progress.
        /// </summary>
        private System.Threading.CancellationTokenSource cancellationToken;

        #endregion

        #region Properties

        public DelegateCommand TestConnectionCommand
        {
            get
            {
                return testConnectionCommand;
            }
            set
            {
                testConnectionCommand = value;
            }
        }

        public string UpdateInterval
        {
            get { return updateInterval; }
            set
            {
                if (updateInterval == value)
                {
                    return;
                }

                updateInterval = value;
                OnPropertyChanged("UpdateInterval");
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                if (title == value)
                {
                    return;
                }

                title = value;
                OnPropertyChanged("Title");
            }
        }

        public bool ConnectionStatusVisible
        {
            get { return connectionStatusVisible; }
            set
            {
                if (connectionStatusVisible == value)
                {
                    return;
                }

                connectionStatusVisible = value;
                OnPropertyChanged("ConnectionStatusVisible");
            }
        }

        public bool IsAuthSuccess
        {
            get { return isAuthSuccess; }
            set
            {
                if (isAuthSuccess == value)
                {
                    return;
                }

                isAuthSuccess = value;
                OnPropertyChanged("IsAuthSuccess");
            }
        }

        public Exception Error
        {
            get { return error; }
            set
            {
                // Compares references, so assigning a new exception instance always raises a
                // change notification, even if it carries the same message.
                if (ReferenceEquals(error, value))
                {
                    return;
                }

                error = value;
                OnPropertyChanged("Error");
            }
        }

        public string ConnectionErrorHelpTopic
        {
            get
            {
                return connectionErrorHelpTopic;
            }
            set
            {
                if (connectionErrorHelpTopic == value)
                {
                    return;
                }

                connectionErrorHelpTopic = value;
                OnPropertyChanged("ConnectionErrorHelpTopic");
            }
        }
        #endregion

        public AddExchangeCalendarSourceTimelineViewModel(
            ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials,
            Office365Authentication authentication,
            Office365CalendarService office365CalenderService,
            IPE pe,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalCredentials = credentials;
            this.authentication = authentication;
            this.office365CalenderService = office365CalenderService;
            this.pe = pe;
            this.globalAppSettings = globalAppSettings;

            Name = Translation.Current[Strings.ExchangeAux_ExchangeCalendarTimelineName];
            Title = Translation.Current[Strings.ExchangeAux_ExchangeCalendarTimelineName];
            UpdateInterval = DefaultUpdateInterval;
            HelpTopic = WebTopics.HelpAddExchangeTimeline;
            IsAuthSuccess = false;
            // The command is always executable, so the user can rerun the test at any time,
            // including after a failure.
            TestConnectionCommand = new DelegateCommand(TestConnection) { CanExecute = true };
            ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            if (State.EditedTimeline != null)
            {
                if (!string.IsNullOrEmpty(State.EditedTimeline.DisplayName))
                {
                    Title = State.EditedTimeline.DisplayName;
                }
                else
                {
                    Title = Translation.Current[Strings.ExchangeAux_ExchangeCalendarTimelineName];
                }

                // Throws InvalidCastException if the edited timeline is not an
                // ExchangeCalendarTimeline.
                var source = (ExchangeCalendarTimeline)State.EditedTimeline;
                // Stored as whole seconds in text form: an interval of 15 minutes becomes "900".
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
                // Without a stored token, the shared credentials are left as they are instead of
                // being set from this timeline.
                if (source.AccessToken != null)
                {
                    globalCredentials.SetGlobalCredentialsFromTimelineOptions(source);
                }

                authWithPopup = true;

                // TestConnection is async void, so loading continues without waiting for the test
                // to finish.
                TestConnection();
            }
        }

        /// <summary>
        /// Every exception is caught inside, because an async void method gives the caller nothing
        /// to await or observe.
        /// </summary>
        private async void TestConnection()
        {
            Error = null;
            ConnectionStatusVisible = false;

            try
            {
                IsRefreshing = true;
                ShowCancelButton = true;
                this.cancellationToken = new System.Threading.CancellationTokenSource();

                // With ConfigureAwait(false) the rest of this method, including the property
                // setters that raise change notifications, may run on a thread-pool thread.
                await authentication.RefreshTokenSilentlyAsync(!this.authWithPopup, this.cancellationToken.Token).ConfigureAwait(false);
                // Start and end are both today's date; the result is ignored, and the call serves
                // only to prove that the token can read the calendar.
                await office365CalenderService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date);

                IsAuthSuccess = true;
            }
            catch (Exception ex)
            {
                Error = ex;
                ApplicationLog.WriteError(ex);
                IsAuthSuccess = false;
                // The status area becomes visible here only on failure, so it shows the stored
                // Error.
                ConnectionStatusVisible = true;
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                // Clearing the field makes OnCancel do nothing once the test has ended.
                this.cancellationToken = null;
            }
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // Task.Run moves the work off the caller, and Callback then marshals it back to the UI
            // thread, where the bound properties can be changed.
            return Task.Run(Callback);
        }

        private bool Callback()
        {
            // Dispatcher.Invoke blocks the pool thread until CallbackInternal returns and passes
            // its bool back as the task result.
            return Application.Current.Dispatcher.Invoke(CallbackInternal);
        }

        private bool CallbackInternal()
        {
            // Empty or non-numeric text such as "abc" is replaced by the default, while "900" is
            // kept unchanged.
            if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out var interval))
            {
                UpdateInterval = DefaultUpdateInterval;
            }

            // A failed save keeps the wizard on this page and shows the connection status.
            if (!SaveTimeline())
            {
                ConnectionStatusVisible = true;
                return false;
            }

            return true;
        }

        private int GetColour()
        {
            // An edited timeline keeps its existing colour.
            if (State.EditedTimeline != null)
                return ((ExchangeCalendarTimeline)State.EditedTimeline).Color;

            // A new timeline gets the RGB colour built from EmbeddedData entries 10, 11 and 12.
            return ColorHelper.RgbValuesToColor((byte)EmbeddedData.GetInt(10), (byte)EmbeddedData.GetInt(11), (byte)EmbeddedData.GetInt(12));
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // Last page wizard
            return null;
        }

        public override bool IsLastPage
        {
            get
            {
                return true;
            }
        }

        protected override void OnCancel()
        {
            // Acts only while a connection test is running: it cancels and disposes the token
            // source, then closes the wizard with Cancel. Outside a test this override does
            // nothing.
            if (cancellationToken != null)
            {
                cancellationToken.Cancel();
                cancellationToken.Dispose();

                base.OnCloseRequested(MessageButtons.Cancel);
            }
        }
    }
}
