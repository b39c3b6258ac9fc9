/*
 * Drives the main window's title and its loading progress bar from Prism event-aggregator events.
 * An UpdateProgressBarEvent with ShowProgress set shows the bar, takes its Value as the ceiling,
 * resets progress and starts a 50 ms timer. On each tick the timer moves ProgressBarValue a
 * twentieth of the way toward that ceiling. The same event with ShowProgress clear stops the timer
 * and hides the bar. It also publishes file drop as enabled again, clears the service's opening
 * flag and, when Value is 0, clears the selected experiment's undo/redo managers. In compliance
 * mode the title also shows the user and database, and a lost connection raises an information
 * box.
 */
using System;
using System.ComponentModel.Composition;

using Agilent.AriaMx.CommonControls;

using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Infrastructure;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;

using System.Windows;

namespace Agilent.AriaMx
{
    [Export]
    public class AriaMxShellViewModel : NotificationObject
    {
        #region Fields

        /// <summary>
        /// Interval of the easing timer, in milliseconds.
        /// </summary>
        private const int TIMER_UPDATE_MS = 50;
        
        /// <summary>
        /// Divisor of the remaining gap on each tick. A larger number makes the bar approach its
        /// ceiling more slowly.
        /// </summary>
        private const int PROGRESS_FRACTION = 20;

        private bool m_showProgressBar;

        private double m_progressValue = 0;

        /// <summary>
        /// Unfloored running progress. ProgressBarValue only ever receives its floor, so the
        /// fractional part is kept here between ticks.
        /// </summary>
        private double m_progressValueFraction = 0;

        private bool m_progressBarPercentageVisiblity = true;

        private bool m_progressBarVisiblity = true;

        private string m_progressText = LocalizationManager.GetLocalizedString("Loading");

        private string m_title;

        /// <summary>
        /// Ceiling the timer eases toward. It is taken from the event's Value when the bar is shown
        /// and set to 100 when it is hidden. At its initial 0, ticks change nothing.
        /// </summary>
        private double m_maxProgressValue;

        private System.Timers.Timer m_timer = new System.Timers.Timer();

        private IEventAggregator m_eventAggregator;

        /// <summary>
        /// The last database-lost box, kept so a new broken-connection event can see whether one is
        /// already up.
        /// </summary>
        private MessageBoxCustom m_messageBox;
        #endregion

        #region Constructor

        [ImportingConstructor]
        public AriaMxShellViewModel(IEventAggregator eventAggregator, Agilent.AriaMx.Infrastructure.IExperimentService service)
        {
            this.m_eventAggregator = eventAggregator;
            
            Title = LocalizationManager.Title;

            // The main window is closed rather than the application shut down, so that its closing
            // prompts (unsaved experiments, instrument monitoring) can still cancel the exit.
            eventAggregator.GetEvent<CloseApplicationEvent>().Subscribe(
                tag => Application.Current.MainWindow.Close());

            // A true value means indeterminate progress, which hides both the bar and its
            // percentage. A false value shows both again.
            eventAggregator.GetEvent<IndeterministicProgressBarEvent>().Subscribe(
                value =>
                {
                    if (value)
                    {
                        ProgressBarVisiblity = false;
                        ProgressBarPercentageVisiblity = false;
                    }
                    else
                    {
                        ProgressBarVisiblity = true;
                        ProgressBarPercentageVisiblity = true;
                    }
                });

            // Subscribed with ThreadOption.UIThread and a strong reference (the final true), so
            // the handler runs on the UI thread and stays subscribed.
            eventAggregator.GetEvent<UpdateProgressBarEvent>().Subscribe(
                value =>
                {
                    if (value.ShowProgress)
                    {
                        Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            ShowProgressBar = value.ShowProgress;
                            // Once hidden here, bar and percentage stay hidden until a hide event
                            // or an indeterminate=false event turns them back on.
                            if (value.HideProgressPercentageBar)
                            {
                                ProgressBarPercentageVisiblity = false;
                                ProgressBarVisiblity = false;
                            }
                            ProgressBarText = value.Text;
                            // For example, Value 60 makes the bar creep toward 60 and never past
                            // it.
                            m_maxProgressValue = value.Value;

                        }), System.Windows.Threading.DispatcherPriority.Normal);

                    }
                    else
                    {
                        m_maxProgressValue = 100;
                        // Queued at ContextIdle, below Normal, Render and Background. The hide,
                        // the file-drop re-enable and the flag reset therefore wait until
                        // higher-priority queued work is processed, while the undo clearing below
                        // runs straight away.
                        Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            ShowProgressBar = value.ShowProgress;
                            m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(true);
                            service.IsOpeningExperiment = false;
                            ProgressBarPercentageVisiblity = true;
                            ProgressBarVisiblity = true;

                        }), System.Windows.Threading.DispatcherPriority.ContextIdle);

                        // Clear UndoRedoServices
                        if (value.Value == 0)
                        {
                            // Only the selected experiment's managers are cleared. A null result
                            // is skipped, and each entry's Value is cleared in turn.
                            var managers = service.GetUndoRedoManagers(service.SelectedExperimentKey);
                            if (managers != null)
                            {
                                foreach (var actionManager in managers)
                                {
                                    actionManager.Value.Clear();
                                }
                            }
                        }
                   }
               }, ThreadOption.UIThread, true);

            // Subscribe UserChanged event to update title's display name.
            // Only handle it in the multi-user compliance version.
            if (ApplicationConfigurations.InComplianceMode)
            {
                // The user service is resolved when the event fires, not held. A title looks like
                // "Title - user\host\database", or is the plain localized title when there are no
                // user details.
                eventAggregator.GetEvent<UserChangedEvent>().Subscribe(value =>
                {
                    var accessControlService = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IAccessControlService>();
                    if (accessControlService.CurrentUserDetails != null)
                    {
                        var titleDisplayName = string.Format("{0} - {1}\\{2}\\{3}",
                                                LocalizationManager.Title,
                                                accessControlService.CurrentUserDetails.UserName,
                                                accessControlService.DatabaseInfo.Host,
                                                accessControlService.DatabaseInfo.DatabaseName);
                        Title = titleDisplayName;
                    }
                    else
                    {
                        Title = LocalizationManager.Title;
                    }
                });

                // Delivered on a background thread, so showing the box is marshalled onto the UI
                // dispatcher.
                eventAggregator.GetEvent<DatabaseConnectionBrokenEvent>().Subscribe(value =>
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        // A new box is skipped only while the previous one's dialog is the active
                        // window. Otherwise a fresh box replaces the reference.
                        if (m_messageBox != null && m_messageBox.Dialog.IsActive)
                            return;
                        m_messageBox = new MessageBoxCustom(LocalizationManager.DatabaseConnectionLostMessage,
                                                            LocalizationManager.DatabaseConnectionLostCaption,
                                                            MessageBoxCustomButton.OK,
                                                            MessageBoxCustomIcon.Information);

                        // When the main window is itself a MessageDialog, the box is created but
                        // not shown.
                        if (System.Windows.Application.Current.MainWindow.GetType() != typeof(MessageDialog))
                        {
                            m_messageBox.Dialog.Owner = System.Windows.Application.Current.MainWindow;
                            m_messageBox.ShowDialog();
                        }
                    }));
                },
                ThreadOption.BackgroundThread);
            }

            // Wired up but not started here. ShowProgressBar starts and stops it.
            m_timer.Elapsed += Timer_Elapsed;
            m_timer.Interval = TIMER_UPDATE_MS;
        }

        #endregion

        #region Properties

        public bool ShowProgressBar
        {
            get
            {
                return m_showProgressBar;
            }
            set
            {
                // Returning early on an unchanged value keeps a repeated show from resetting
                // progress and restarting the timer.
                if (m_showProgressBar == value)
                    return;

                if (value)
                {
                    // While progress is showing, experiment file drop is published as disabled.
                    // The hide path of UpdateProgressBarEvent publishes it enabled again.
                    m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(false);
                    m_progressValue = 0;
                    m_progressValueFraction = 0;
                    m_timer.Start();
                }
                else
                {
                    m_timer.Stop();
                }

                m_showProgressBar = value;
                RaisePropertyChanged(() => ShowProgressBar);
                // ProgressCircleHeight is derived from this property, so its change is raised too.
                RaisePropertyChanged(() => ProgressCircleHeight);
            }
        }

        public double ProgressCircleHeight
        {
            get
            {
                return ShowProgressBar == true ? 30 : 0;
            }
        }

        public bool ProgressBarPercentageVisiblity
        {
            get
            {
                return m_progressBarPercentageVisiblity;
            }
            set 
            {
                // Raised on every set, even when the value is unchanged.
                m_progressBarPercentageVisiblity = value;
                this.RaisePropertyChanged("ProgressBarPercentageVisiblity");
            }
        }

        public bool ProgressBarVisiblity
        {
            get
            {
                return m_progressBarVisiblity;
            }
            set
            {
                m_progressBarVisiblity = value;
                this.RaisePropertyChanged("ProgressBarVisiblity");
            }
        }

        public double ProgressBarValue
        {
            get
            {
                return m_progressValue;
            }
            set
            {
                m_progressValue = value;
                this.RaisePropertyChanged("ProgressBarValue");
            }
        }

        public string ProgressBarText
        {
            get
            {
                return m_progressText;
            }
            set
            {
                // Null or empty text is ignored, so the previous text (initially "Loading") stays
                // shown.
                if (string.IsNullOrEmpty(value) || m_progressText == value) return;
                m_progressText = value;
                RaisePropertyChanged(() => ProgressBarText);
            }
        }

        public string Title
        {
            get { return m_title; }
            set
            {
                if (m_title != value)
                {
                    m_title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }
        
        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs on each timer tick, e.g. with a ceiling of 100: 0 → 5 (shown 5), 5 → 9.75 (shown
        /// 9), 9.75 → 14.26 (shown 14). The step shrinks as the gap closes, so the bar slows near
        /// the ceiling. Nothing happens once the running value reaches it.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (m_progressValueFraction < m_maxProgressValue)
            {
                m_progressValueFraction += (m_maxProgressValue - m_progressValueFraction) / PROGRESS_FRACTION;
                ProgressBarValue = System.Math.Floor(m_progressValueFraction);
            }
        }

        #endregion
    }
}
