/*
 * A non-shared MEF view exported into "ThermalProfileRegion" uses the imported
 * ThermalProfileViewModel as its DataContext and hosts an embedded control view. Once imports are
 * satisfied, it subscribes to five aggregator events, each filtered by the view model's Key. Those
 * events supply print data, PowerPoint and report images, and a teardown request. It then gets a
 * Setup control view model from the factory and hands that one instance to both the page view
 * model and the embedded control view. The run button is hidden while the view is passed for
 * capture and shown again afterwards.
 */
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.PlateRun;
using Microsoft.Practices.Prism.Events;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    [ViewExport(RegionName = "ThermalProfileRegion"), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ThermalProfileView : UserControl, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Tokens returned by Subscribe in OnImportsSatisfied; UnsubscribeEventAggregatorEvents
        /// releases and nulls each one, so a repeated teardown skips them.
        /// </summary>
        private SubscriptionToken m_getPrintDataEventToken;
        private SubscriptionToken m_generateImageToken;
        private SubscriptionToken m_generatePreviewImageToken;
        private SubscriptionToken m_unsubscribeEventAggregatorToken;
        private SubscriptionToken m_getPlotImageToken;

        public ThermalProfileView()
        {
            InitializeComponent();

            HelpProvider.SetState(Pages.ThermalProfilePage);
        }

        /// <summary>
        /// The setter also installs the view's message callbacks: errors go to ShowErrorMessageBox,
        /// and a warning returns true unless the user answers No explicitly. The getter yields null
        /// when DataContext is some other type.
        /// </summary>
        [Import]
        public ThermalProfileViewModel ViewModel
        {
            get
            {
                return DataContext as ThermalProfileViewModel;
            }
            set
            {
                DataContext = value;
                value.ShowErrorMessageAction = this.ShowErrorMessageBox;
                value.ShowWarningMessageAction = message => !IsQuestionAnsweredNo(message);
            }
        }

        /// <summary>
        /// The control view is stored as the content of thermalProfileContainer; the getter returns
        /// null when that content is anything else.
        /// </summary>
        [Import]
        public ThermalProfileControlView ThermalProfileControllerView
        {
            get
            {
                return this.thermalProfileContainer.Content as ThermalProfileControlView;
            }
            set
            {
                this.thermalProfileContainer.Content = value;
            }
        }

        [Import]
        public IEventAggregator EventAggregator { get; set; }

        [Import]
        public ThermalProfileFactory ThermalProfileFactory { get; set; }

        /// <summary>
        /// A WPF context menu sits outside the view's visual tree and does not inherit its
        /// DataContext, so the DataContext is copied here on every change.
        /// </summary>
        private void ThermalProfileSetup_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DefaultContextMenu.DataContext = DataContext;
        }

        /// <summary>
        /// MEF calls this after all imports are set, so EventAggregator, ViewModel,
        /// ThermalProfileFactory and the control view can be used here.
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Handled on the publisher's thread with a strong subscriber reference. The filter
            // requires the event key to equal the view model Key and the inner key to be the
            // ThermalProfile page type.
            m_getPrintDataEventToken = EventAggregator.GetEvent<GetPrintDataEvent>().
                Subscribe(n =>
                {
                    runExperimentButton.Visibility = System.Windows.Visibility.Hidden;
                    var reportPageData = ViewModel.GetDataForPrint(this);
                    // A null result means there is nothing to print, and the requester's callback
                    // is not invoked.
                    if (reportPageData != null)
                    {
                        n.Value.Value(reportPageData);
                    }
                    runExperimentButton.Visibility = System.Windows.Visibility.Visible;
                },
                ThreadOption.PublisherThread,
                true,
                n =>
                {
                    return n.Key == ViewModel.Key && n.Value.Key == Infrastructure.ReportServices.PageType.ThermalProfile;
                });

            // Only requests for the ThermalProfileSetup major screen with this view model's Key
            // are handled.
            m_generateImageToken = EventAggregator.GetEvent<GenerateImageEvent>().
                Subscribe(n =>
                {
                    runExperimentButton.Visibility = System.Windows.Visibility.Hidden;
                    ViewModel.AddToPowerPoint(this);
                    runExperimentButton.Visibility = System.Windows.Visibility.Visible;
                },
                ThreadOption.UIThread,
                true,
                n =>
                {
                    return n.Key == ViewModel.Key && n.MajorScreen == MajorScreen.ThermalProfileSetup;
                });

            m_getPlotImageToken = EventAggregator.GetEvent<GetPlotImageEvent>().
                Subscribe(n =>
                {
                    // Skips the capture unless the control view model reports a change; clearing
                    // the flag afterwards means an unchanged profile is not sent again.
                    if (!ThermalProfileControllerView.ViewModel.IsModified_Report)
                        return;
                    runExperimentButton.Visibility = System.Windows.Visibility.Hidden;
                    ViewModel.SendImageToReport(this, n.Value.Value, n.Value.Key);
                    runExperimentButton.Visibility = System.Windows.Visibility.Visible;
                    ThermalProfileControllerView.ViewModel.IsModified_Report = false;
                },
                ThreadOption.UIThread,
                true,
                n =>
                {
                    // Here the page type is read from Value.Value and Value.Key is passed on, the
                    // reverse of the print event's layout.
                    return n.Key == ViewModel.Key && n.Value.Value == Infrastructure.ReportServices.PageType.ThermalProfile;
                });

            // Matches any major screen except None and performs the same PowerPoint capture as
            // GenerateImageEvent.
            m_generatePreviewImageToken = EventAggregator.GetEvent<GeneratePreviewImageEvent>().
                Subscribe(n =>
                {
                    runExperimentButton.Visibility = System.Windows.Visibility.Hidden;
                    ViewModel.AddToPowerPoint(this);
                    runExperimentButton.Visibility = System.Windows.Visibility.Visible;
                },
                ThreadOption.UIThread,
                true,
                n =>
                {
                    return n.Key == ViewModel.Key && n.Value != MajorScreen.None;
                });

            // The payload is just a key; a match tears down every subscription, including this
            // one.
            m_unsubscribeEventAggregatorToken = EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().
                Subscribe(n =>
                {
                    UnsubscribeEventAggregatorEvents();
                },
               ThreadOption.UIThread,
               true,
               n =>
               {
                   return n == ViewModel.Key;
               });

            // The factory is asked for the Setup kind, and the same instance is shared, so both
            // views observe one control view model.
            var thermalProfileCtrlVM = ThermalProfileFactory.GetThermalProfile(ThermalProfileType.Setup);
            ViewModel.ThermalProfileCtrlViewModel = thermalProfileCtrlVM;
            ThermalProfileControllerView.ViewModel = thermalProfileCtrlVM;
        }

        private void UnsubscribeEventAggregatorEvents()
        {
            // Without an imported aggregator this returns before the view model callbacks are
            // cleared as well.
            if (EventAggregator == null)
                return;

            if (m_getPrintDataEventToken != null)
            {
                EventAggregator.GetEvent<GetPrintDataEvent>().Unsubscribe(m_getPrintDataEventToken);
                m_getPrintDataEventToken = null;
            }

            if (m_generateImageToken != null)
            {
                EventAggregator.GetEvent<GenerateImageEvent>().Unsubscribe(m_generateImageToken);
                m_generateImageToken = null;
            }

            if (m_getPlotImageToken != null)
            {
                EventAggregator.GetEvent<GetPlotImageEvent>().Unsubscribe(m_getPlotImageToken);
                m_getPlotImageToken = null;
            }

            if (m_generatePreviewImageToken != null)
            {
                EventAggregator.GetEvent<GeneratePreviewImageEvent>().Unsubscribe(m_generatePreviewImageToken);
                m_generatePreviewImageToken = null;
            }
            if (m_unsubscribeEventAggregatorToken != null)
            {
                EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeEventAggregatorToken);
                m_unsubscribeEventAggregatorToken = null;
            }
            // Drops the view model's delegates to this view's message box methods.
            UnsubscribeEventsAndDelegates();
        }

        private void UnsubscribeEventsAndDelegates()
        {
            if (ViewModel != null)
            {
                ViewModel.ShowErrorMessageAction = null;
                ViewModel.ShowWarningMessageAction = null;
            }
        }

        /// <summary>
        /// True only for an explicit No; the warning callback negates it, so Yes or any other
        /// result counts as acceptance.
        /// </summary>
        private bool IsQuestionAnsweredNo(string message)
        {
            return (this.ShowMessageBox(message, LocalizationManager.Title, MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Question) == MessageBoxCustomResult.No);
        }
    }
}
