/*
 * Code-behind for the thermal profile editor that gives its view model the means to act on the
 * screen and turns mouse and scroll events into view model updates. Assigning a non-null ViewModel
 * hands it delegates for scrolling, opening the ramp mode and touchdown dialogs, and showing
 * messages. The MEF-imported EventAggregator setter subscribes a one-shot handler that clears most
 * of those delegates when this view's model key is published. The dialog methods copy segment or
 * plateau values into a modal window and write the confirmed results back. Scroll handlers copy
 * the scroll viewer's offset and overflow state into the view model.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.ThermalProfile.Event;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using System.ComponentModel.Composition;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    /// <summary>
    /// Interaction logic for ThermalProfileControlView.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ThermalProfileControlView
    {
        /// <summary>
        /// Parses the plateau's minimum and maximum time step strings into whole seconds for the
        /// touchdown dialog.
        /// </summary>
        private readonly TimeStepToStringConverter m_converter = new TimeStepToStringConverter();
        private IEventAggregator m_eventAggregator;
        /// <summary>
        /// Held so that the subscribed handler can unsubscribe itself after its first matching
        /// event.
        /// </summary>
        private SubscriptionToken m_unsubscribeEventAggregatorToken;
        public ThermalProfileControlView()
        {
            InitializeComponent();
            HelpProvider.SetState(Pages.ThermalProfilePage);

            // Resolved here so the ramp mode dialog can read the selected experiment key when it
            // publishes UpdateDataCollectionEvent.
            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
        }

        /// <summary>
        /// Set-only property filled by MEF; the setter's subscription is its only effect besides
        /// storing the aggregator.
        /// </summary>
        [Import]
        public IEventAggregator EventAggregator
        {
            set
            {
                m_eventAggregator = value;
                // Runs on the UI thread, keeps a strong reference to the handler, and is filtered
                // to payloads equal to this view's ViewModel.Key. The handler drops the delegates
                // that point back at this view, then unsubscribes itself and clears the token, so
                // it runs at most once.
                m_unsubscribeEventAggregatorToken = m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Subscribe(n =>
                {
                    if (ViewModel != null)
                    {
                        ViewModel.ShowErrorMessageAction = null;
                        ViewModel.ShowMessageBoxAction = null;
                        ViewModel.ScrollThermalProfileAction = null;
                        ViewModel.WheelScrollThermalProfileAction = null;
                        ViewModel.OpenRampModeDialogBox = null;
                        ViewModel.OpenTouchdownSettingsDialogBox = null;
                        ViewModel.ShowAddRemoveMeltSegmentWarningMessage = null;
                        ViewModel.ShowChangeMeltSegmentWarningMessage = null;
                    }
                    m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeEventAggregatorToken);
                    m_unsubscribeEventAggregatorToken = null;
                },
                          ThreadOption.UIThread,
                          true,
                          n => ViewModel != null && n == ViewModel.Key);
            }
        }

        /// <summary>
        /// The view model lives in DataContext; the getter returns null when DataContext is unset
        /// or of another type.
        /// </summary>
        public ThermalProfileControlViewModel ViewModel
        {
            get { return DataContext as ThermalProfileControlViewModel; }
            set
            {
                // The value must not be null: DataContext is assigned first and the next line
                // dereferences value, so null leaves DataContext null and then throws.
                DataContext = value;
                // The view model calls back into this view to scroll, open its dialogs and show
                // its messages; the handler of UnsubscribeEventAggregatorEvents clears these.
                value.ScrollThermalProfileAction = AutoScrollThermalProfile;
                value.ScrollThermalProfileViewAction = ScrollThermalProfileListAtIndex;
                value.WheelScrollThermalProfileAction = OnWheelScrollThermalProfile;
                value.OpenRampModeDialogBox = OpenRampModeDialogBox;
                value.OpenTouchdownSettingsDialogBox = OpenTouchdownSettingsDialogBox;
                value.ShowErrorMessageAction = this.ShowErrorMessageBox;
                value.ShowMessageBoxAction = ShowMessageBox;
                value.ShowAddRemoveMeltSegmentWarningMessage = (message, caption, button, icon) => ExtensionsMethod.ShowMessageBox(this, message, caption, button, icon);
                // Both melt segment warnings share one delegate and so show the same kind of box.
                value.ShowChangeMeltSegmentWarningMessage = value.ShowAddRemoveMeltSegmentWarningMessage;
            }
        }

        public IExperimentService ExperimentService { get; set; }

        /// <summary>
        /// Returns false without showing anything when there is no context menu segment or it has
        /// no ramp mode view model; otherwise returns the dialog's Result.
        /// </summary>
        private bool OpenRampModeDialogBox()
        {
            if (ViewModel.ContextMenuSegment == null || ViewModel.ContextMenuSegment.RampModeSettingViewModel == null)
            {
                return false;
            }
            RampModeSettingView window = new RampModeSettingView();
            window.RampModeSettingViewModel = ViewModel.ContextMenuSegment.RampModeSettingViewModel;
            double previousResolution = ViewModel.ContextMenuSegment.Resolution;
            // An exact match with 0.2 selects the 0.2 option; any other resolution, including 0,
            // selects the 0.5 option.
            if (ViewModel.ContextMenuSegment.Resolution == 0.2)
            {
                window.RampModeSettingViewModel.Is02ResolutionSelected = true;
                window.RampModeSettingViewModel.Is05ResolutionSelected = false;
            }
            else
            {
                window.RampModeSettingViewModel.Is05ResolutionSelected = true;
                window.RampModeSettingViewModel.Is02ResolutionSelected = false;
            }
            window.RampModeSettingViewModel.SoakTime = ViewModel.ContextMenuSegment.SoakTime;
            window.Owner = Application.Current.MainWindow;
            // Blocks until the modal window closes.
            window.ShowDialog();
            bool result = window.Result;
            // The change warning is shown only on a confirmed dialog that moves away from 0.2: 0.2
            // to 0.5 warns, while 0.5 to 0.2 or a cancelled dialog does not.
            if (result && previousResolution.Equals(0.2))
            {
                if (!window.RampModeSettingViewModel.Resolution.Equals(previousResolution))
                {
                    ViewModel.ShowChangeMeltSegmentMessage(previousResolution);
                }
            }
            // Published whether or not the dialog was confirmed.
            m_eventAggregator.GetEvent<UpdateDataCollectionEvent>().Publish(ExperimentService.SelectedExperimentKey);
            window.Owner = null;
            return result;
        }

        /// <summary>
        /// Scrolls to an absolute offset rather than by a relative amount: a wheel delta of 120
        /// asks for offset -1200 and -120 asks for 1200. A selected segment that is new blocks the
        /// scroll. ViewModel must be set or the first check throws.
        /// </summary>
        public void WheelScrollThermalProfile(MouseWheelEventArgs e)
        {
            var model = ViewModel;
            if (model.SelectedSegment != null && !model.SelectedSegment.IsNewSegment)
            {
                TPScrollViewer.ScrollToHorizontalOffset(e.Delta * -10);
            }

            if (model.SelectedSegment == null)
            {
                TPScrollViewer.ScrollToHorizontalOffset(e.Delta * -10);
            }
        }

        /// <summary>
        /// Needs a context menu segment to proceed but edits LastSelectedPlateau; returns false
        /// with no dialog if either is null, otherwise returns the dialog's Result.
        /// </summary>
        private bool OpenTouchdownSettingsDialogBox()
        {
            if (ViewModel.ContextMenuSegment == null)
            {
                return false;
            }

            if (ViewModel.LastSelectedPlateau != null)
            {
                if (ViewModel.LastSelectedPlateau.TouchdownSettingsViewModel == null)
                {
                    // Created once and kept on the plateau, so later openings reuse the same
                    // settings object.
                    ViewModel.LastSelectedPlateau.TouchdownSettingsViewModel = new TouchdownSettingsViewModel();
                }

                var window = new TouchdownSettingsView();
                window.TouchdownSettingsViewModel = ViewModel.LastSelectedPlateau.TouchdownSettingsViewModel;

                // An out-of-range temperature step is clamped by sign rather than by nearness:
                // with bounds 0.5 to 3, a step of 0.0 or 7 becomes 3 while -1 becomes 0.5.
                if (ViewModel.LastSelectedPlateau.TemperatureStep < ViewModel.LastSelectedPlateau.MinTemperatureStep ||
                    ViewModel.LastSelectedPlateau.TemperatureStep > ViewModel.LastSelectedPlateau.MaxTemperatureStep)
                {
                    if (ViewModel.LastSelectedPlateau.TemperatureStep >= 0.0)
                    {
                        window.TouchdownSettingsViewModel.TemperatureStep =
                            ViewModel.LastSelectedPlateau.MaxTemperatureStep;
                    }
                    else
                    {
                        window.TouchdownSettingsViewModel.TemperatureStep =
                            ViewModel.LastSelectedPlateau.MinTemperatureStep;
                    }
                }
                else
                {
                    window.TouchdownSettingsViewModel.TemperatureStep = ViewModel.LastSelectedPlateau.TemperatureStep;
                }


                // The strings are trimmed of trailing whitespace and parsed with en-US culture so
                // the parse does not depend on the user's locale; the cast needs ConvertBack to
                // return a boxed int.
                var time = m_converter.ConvertBack(ViewModel.LastSelectedPlateau.StringMaxTimeStep.TrimEnd(), typeof(string),
                    null, new CultureInfo("en-US"));
                int dMaxTime = (int)time;
                time = m_converter.ConvertBack(ViewModel.LastSelectedPlateau.StringMinTimeStep.TrimEnd(), typeof(string),
                    null, new CultureInfo("en-US"));
                int dMinTime = (int)time;

                // Same sign-based clamping as the temperature step: a non-negative time step
                // outside the bounds becomes the maximum, a negative one becomes the minimum.
                if (ViewModel.LastSelectedPlateau.TimeStep < dMinTime ||
                    ViewModel.LastSelectedPlateau.TimeStep > dMaxTime)
                {
                    if (ViewModel.LastSelectedPlateau.TimeStep >= 0)
                    {
                        window.TouchdownSettingsViewModel.TimeStep = dMaxTime;
                    }
                    else
                    {
                        window.TouchdownSettingsViewModel.TimeStep = dMinTime;
                    }
                }
                else
                {
                    window.TouchdownSettingsViewModel.TimeStep = ViewModel.LastSelectedPlateau.TimeStep;
                }

                window.TouchdownSettingsViewModel.PlateauTemperature =
                    ViewModel.LastSelectedPlateau.RightTemperature;
                window.TouchdownSettingsViewModel.CyclesRequested =
                    ViewModel.LastSelectedPlateau.ParentSegment.NumberOfCyclesRequested;
                window.TouchdownSettingsViewModel.PlateauTime = ViewModel.LastSelectedPlateau.DurationInSeconds;
                window.TouchdownSettingsViewModel.IsCollectDataEnabled =
                    ViewModel.LastSelectedPlateau.PlateauDataMarkerViewModel.IsEnabled;
                // Called after every input above is set, since the bounds it computes are read
                // back from the dialog on confirm.
                window.TouchdownSettingsViewModel.CalculateMinMaxValues();

                window.Owner = Application.Current.MainWindow;
                window.ShowDialog();
                bool result = window.Result;
                // On confirm, the step values and the bounds the dialog computed are written back
                // to the plateau, and validation runs last so it sees all of them; on cancel the
                // plateau's own properties are not touched.
                if (result)
                {
                    ViewModel.LastSelectedPlateau.TemperatureStep =
                        window.TouchdownSettingsViewModel.TemperatureStep;
                    ViewModel.LastSelectedPlateau.TimeStep = window.TouchdownSettingsViewModel.TimeStep;
                    ViewModel.LastSelectedPlateau.StringMinTimeStep =
                        window.TouchdownSettingsViewModel.MinTimeStep;
                    ViewModel.LastSelectedPlateau.StringMaxTimeStep =
                        window.TouchdownSettingsViewModel.MaxTimeStep;
                    ViewModel.LastSelectedPlateau.MinTemperatureStep =
                        window.TouchdownSettingsViewModel.MinTemperatureStep;
                    ViewModel.LastSelectedPlateau.MaxTemperatureStep =
                        window.TouchdownSettingsViewModel.MaxTemperatureStep;
                    ViewModel.LastSelectedPlateau.TimeSpanMinTimeStep =
                        window.TouchdownSettingsViewModel.TimeSpanMinTimeStep;
                    ViewModel.LastSelectedPlateau.TimeSpanMaxTimeStep =
                        window.TouchdownSettingsViewModel.TimeSpanMaxTimeStep;
                    ViewModel.LastSelectedPlateau.ValidateTouchdownSettings();
                }
                window.Owner = null;
                return result;
            }
            // Reached when there is a context menu segment but no plateau has been selected.
            return false;
        }

        /// <summary>
        /// Hovering either add image shows both the left and right add arrows together.
        /// </summary>
        private void AddSegment_MouseEnter(object sender, MouseEventArgs e)
        {
            ViewModel.IsAddLeftSegmentShown = true;
            ViewModel.IsAddRightSegmentShown = true;
        }

        private void AddSegment_MouseLeave(object sender, MouseEventArgs e)
        {
            ViewModel.IsAddLeftSegmentShown = false;
            ViewModel.IsAddRightSegmentShown = false;
        }

        /// <summary>
        /// The clicked image's Name picks the side the preview segment is added on; any other name
        /// only takes focus and hides the arrows.
        /// </summary>
        private void AddSegment_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var add = sender as Image;
            if (add != null)
            {
                add.Focusable = true; //need to set focus to Image so that MainWin keydown handler doesn't think focus is still on segment which would allow user to move around segments with keys
                add.Focus();

                ViewModel.IsAddLeftSegmentShown = false;
                ViewModel.IsAddRightSegmentShown = false;
                switch (add.Name)
                {
                    case "AddLeft":
                        ViewModel.AddSegmentPreview(ViewModel.SelectedSegment, AddSegmentDirection.Left);
                        break;
                    case "AddRight":
                        ViewModel.AddSegmentPreview(ViewModel.SelectedSegment, AddSegmentDirection.Right);
                        break;
                }
            }
        }

        private void ShowMessageBox(string caption, string message, MessageBoxCustomButton button, MessageBoxCustomIcon icon)
        {
            ExtensionsMethod.ShowMessageBox(this, caption, message, button, icon);
        }

        /// <summary>
        /// Direction values other than Left and Right leave the scroll position unchanged.
        /// </summary>
        private void AutoScrollThermalProfile(AddSegmentDirection direction)
        {
            if (direction == AddSegmentDirection.Left)
            {
                TPScrollViewer.ScrollToLeftEnd();
            }
            else if (direction == AddSegmentDirection.Right)
            {
                TPScrollViewer.ScrollToRightEnd();
            }
        }

        /// <summary>
        /// The value is applied directly as the horizontal offset, not mapped from an item
        /// position.
        /// </summary>
        private void ScrollThermalProfileListAtIndex(double index)
        {
            TPScrollViewer.ScrollToHorizontalOffset(index);
        }

        private void OnWheelScrollThermalProfile(MouseWheelEventArgs e)
        {
            WheelScrollThermalProfile(e);
        }

        /// <summary>
        /// Only while the empty segment grid is visible: the sender's tooltip text names the
        /// segment type, each type can be picked once while its selection flag is false, and its
        /// badge shows its 1-based pick order. Picking RT and then Melt shows 1 and 2 and leaves
        /// the list as RT, Melt. The sender must be a Grid with a tooltip or this throws.
        /// </summary>
        private void NewSegment_MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            if (EmptySegmentGrid.Visibility == Visibility.Visible)
            {
                string eSource = (sender as Grid).ToolTip.ToString();
                if (eSource.Equals(LocalizationManager.RT) && ViewModel.IsRtStepGridSelectionVisible == false)
                {
                    RtStepGridSelectionText.Text = (ViewModel.ThermalProfileList.Count + 1).ToString();
                    ViewModel.IsRtStepGridSelectionVisible = true;
                    ViewModel.ThermalProfileList.Add(eSource);
                }
                else if (eSource.Equals(LocalizationManager.UDG) && ViewModel.IsUDGGridSelectionVisible == false)
                {
                    UDGGridSelectionText.Text = (ViewModel.ThermalProfileList.Count + 1).ToString();
                    ViewModel.IsUDGGridSelectionVisible = true;
                    ViewModel.ThermalProfileList.Add(eSource);
                }
                else if (eSource.Equals(LocalizationManager.HotStart) && ViewModel.IsPreAmpGridSelectionVisible == false)
                {
                    PreAmpGridSelectionText.Text = (ViewModel.ThermalProfileList.Count + 1).ToString();
                    ViewModel.IsPreAmpGridSelectionVisible = true;
                    ViewModel.ThermalProfileList.Add(eSource);
                }
                else if (eSource.Equals(LocalizationManager.Amp2Step) && ViewModel.IsAmp2StepGridSelectionVisible == false)
                {
                    Amp2StepGridSelectionText.Text = (ViewModel.ThermalProfileList.Count + 1).ToString();
                    ViewModel.IsAmp2StepGridSelectionVisible = true;
                    ViewModel.ThermalProfileList.Add(eSource);
                }
                else if (eSource.Equals(LocalizationManager.Amp3Step) && ViewModel.IsAmp3StepGridSelectionVisible == false)
                {
                    Amp3StepGridSelectionText.Text = (ViewModel.ThermalProfileList.Count + 1).ToString();
                    ViewModel.IsAmp3StepGridSelectionVisible = true;
                    ViewModel.ThermalProfileList.Add(eSource);
                }
                else if (eSource.Equals(LocalizationManager.Melt) && ViewModel.IsMeltGridSelectionVisible == false)
                {
                    MeltGridSelectionText.Text = (ViewModel.ThermalProfileList.Count + 1).ToString();
                    ViewModel.IsMeltGridSelectionVisible = true;
                    ViewModel.ThermalProfileList.Add(eSource);
                }
            }
        }

        /// <summary>
        /// Content that is not a SegmentViewModel sets both the context menu segment and the
        /// selected segment to null.
        /// </summary>
        private void TPContextMenu_PreviewMouseRightButtonDown(object sender, RoutedEventArgs e)
        {
            var details = sender as ContentPresenter;
            ViewModel.ContextMenuSegment = details.Content as SegmentViewModel;
            ViewModel.SelectedSegment = details.Content as SegmentViewModel;
        }

        /// <summary>
        /// LayoutUpdated fires after every layout pass, so this keeps the view model's offset
        /// current even when no scroll event is raised.
        /// </summary>
        private void TPScrollViewer_LayoutUpdated(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.ScrollViewerHorizontalOffset = TPScrollViewer.HorizontalOffset;

            }
        }

        private void TPScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }
            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 600.5 becomes
            // 600 and 601.5 becomes 602.
            int extentHeight = Convert.ToInt32(e.ExtentHeight);
            int extentWidth = Convert.ToInt32(e.ExtentWidth);
            int viewPortHeight = Convert.ToInt32(e.ViewportHeight);
            int viewPortWidth = Convert.ToInt32(e.ViewportWidth);

            // Updates whose rounded viewport width is exactly 43 or 28 change nothing, not even
            // the scroll bar flag.
            if (viewPortWidth == 43 || viewPortWidth == 28)
                return;

            // Overflow in either direction counts, so an extent width of 900 in a 600 wide
            // viewport shows the scroll bar and half-opaque background even when the height fits.
            if (extentHeight > viewPortHeight || extentWidth > viewPortWidth)
            {
                ViewModel.ScrollBarVisible = true;
                SegmentsGrid.Background.Opacity = 0.5;
            }
            else
            {
                ViewModel.ScrollBarVisible = false;
                SegmentsGrid.Background.Opacity = 0;
            }

            // The offset is copied here only while a segment is selected, so that segment can
            // update itself for the new position.
            if (ViewModel.SelectedSegment != null)
            {
                ViewModel.ScrollViewerHorizontalOffset = e.HorizontalOffset;
                ViewModel.SelectedSegment.HandleSelectedSegment();
            }
        }

        /// <summary>
        /// Closes the menu as soon as it opens when the view model does not allow it.
        /// </summary>
        private void TPContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            TPContextMenu.IsOpen = ViewModel.AllowShowContextMenu;
        }

        /// <summary>
        /// Scrolls by the wheel delta as pixels, so a delta of 120 moves 120 to the left; marking
        /// the event handled keeps an outer scroll viewer from also scrolling.
        /// </summary>
        private void ListViewScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scroll = (ScrollViewer)sender;
            scroll.ScrollToHorizontalOffset(scroll.HorizontalOffset - e.Delta);
            e.Handled = true;
        }
    }
}
