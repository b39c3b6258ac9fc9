/*
 * Dialog window that edits one chart's settings: axis scaling and limits, the graph title, and
 * legend or trace colours and labels. The constructor builds a GraphPropertiesDialogViewModel,
 * enables or disables axis controls by chart key, makes it the DataContext and hands it four
 * callbacks so the view model can refresh this window. Axis limit text boxes are handled in three
 * stages: key-down handlers filter keystrokes, TextChanged handlers parse the text, compare min
 * against max and set per-box error flags, and Return or LostFocus commits a parsed value into
 * AxisSettings, where index 0 is the X axis and 1 is the Y axis. The four error flags are shared
 * by each axis's min and max handlers, which re-validate each other once one side becomes valid.
 * The chart setting's IsValueAdjusted is set true when the dialog opens and false on closing or
 * clean-up.
 */
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.CommonControls;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Module.Analysis.ViewModels;
using Agilent.AriaMx.Module.Analysis.ViewModels.ChartView;

namespace Agilent.AriaMx.Module.Analysis.Views.ChartView
{
    /// <summary>
    /// Interaction logic for GraphPropertiesDialog.xaml
    /// </summary>
    public partial class GraphPropertiesDialog : Window, ICleanable
    {
        /// <summary>
        /// Used to track X-Min textbox value change validity
        /// </summary>
        private bool m_xminError = false;

        /// <summary>
        /// Used to track X-Max textbox value change validity
        /// </summary>
        private bool m_xmaxError = false;

        /// <summary>
        /// Used to track Y-Min textbox value change validity
        /// </summary>
        private bool m_yminError = false;

        /// <summary>
        /// Used to track Y-Max textbox value change validity
        /// </summary>
        private bool m_ymaxError = false;

        /// <summary>
        /// Constructor called when user clicks the GraphProperties button
        /// </summary>
        /// <param name="multiplate"></param>
        /// <param name="analysisMode"></param>
        /// <param name="targetName"></param>
        /// <param name="plateIndex"></param>
        /// <param name="currentChartSetting"></param>
        /// <param name="generalOption"></param>
        /// <param name="showMEAOptions"></param>
        /// <param name="thresholdControlSettings"></param>
        public GraphPropertiesDialog(MultiPlateRunScreenSetModel multiplate, AnalysisMode analysisMode, string targetName, int plateIndex, ChartSetting currentChartSetting, GraphPropertiesPanelOption generalOption, bool showMEAOptions, ThresholdControlSettings thresholdControlSettings = null)
        {
            // InitializeComponent must run first, because it creates the named controls used
            // below, such as ReverseYOn, XAxisManual and LegendOptionPanelContent.
            this.InitializeComponent();

            // Marks the chart setting as being adjusted while the dialog is open; the Closing
            // handler and CleanUp set it back to false.
            currentChartSetting.IsValueAdjusted = true;

            // The view model is built from the constructor arguments; the graph title can be
            // edited only when ShowMEAOptions is false.
            var vm = new GraphPropertiesDialogViewModel()
            {
                MultiPlateRunScreenSetModel = multiplate,
                AnalysisMode = analysisMode,
                TargetName = targetName,
                PlateIndex = plateIndex,
                IsCheckedOptionPanelRadioButton = generalOption,
                ShowMEAOptions = showMEAOptions,
                IsEnabledGraphTitle = !showMEAOptions,
                CurrentChartSettingKey = currentChartSetting.ChartKey,
                ThresholdControlSettings = thresholdControlSettings
            };

            // InitializeSettings runs before the view model is assigned to ViewModel, so the four
            // view callbacks wired in the ViewModel setter are not yet set during this call.
            vm.InitializeSettings();
            // Raw data plots lock both Y reverse radio buttons and the X axis auto/manual choice;
            // melt curves lock only the Y reverse choice; every other chart key leaves all of them
            // enabled.
            switch (currentChartSetting.ChartKey)
            {   
                case ChartSettingKey.RawDataPlot:
                    ReverseYOn.IsEnabled = false;
                    ReverseYOff.IsEnabled = false;
                    XAxisManual.IsEnabled = false;
                    XAxisAutoScale.IsEnabled = false;
                    break;            
                case ChartSettingKey.MeltCurve:
                    ReverseYOn.IsEnabled = false;
                    ReverseYOff.IsEnabled = false;
                    break;
            }
            // Assigning through the private setter makes the view model the DataContext and wires
            // its callbacks to this window's methods.
            this.ViewModel = vm;

            //Reside content by removing 5th row when ever Plot type is not an amplification
            if (ViewModel.PlotType != Plots.AmpPlots && ViewModel.PlotType != Plots.Amplification_Baseline_Corrected)
            {
                LegendOptionPanelContent.RowDefinitions.RemoveAt(4); //These rows are not displaying in the view, but resided the conent , hence removed 5th row.
                // After the removal, index 4 refers to what was the sixth row, which gets a fixed
                // height of 250. The grid therefore needs at least six row definitions before the
                // removal, or one of these indexers throws.
                LegendOptionPanelContent.RowDefinitions[4].Height = new GridLength(250);
            }
            // Fills the axis radio buttons and limit text boxes from the chart setting and builds
            // the legend list.
            this.SetSetting();
        }

        /// <summary>
        /// Gets the ViewModel.
        /// </summary>
        /// <value>The ViewModel.</value>
        [Import]
        public GraphPropertiesDialogViewModel ViewModel
        {
            // Returns null when the DataContext is not a GraphPropertiesDialogViewModel, for
            // example before the constructor assigns it.
            get { return this.DataContext as GraphPropertiesDialogViewModel; }
            private set
            {
                // The four delegates let the view model call back into this window: to refresh the
                // controls from the chart setting, to switch Y auto scale on, to rebuild the
                // legend list and to show a message box.
                this.DataContext = value;
                value.SetViewSettings = this.SetSetting;
                value.SetViewAutoScaleOn = this.SetAutoScaleOn;
                value.PopulateLegendList = this.PopulateLegendList;
                value.ShowMessageBoxFunc = this.ShowMessageBox;
            }
        }

        #region Dependency properties

        /// <summary>
        /// Dependecy property of List of legend information
        /// </summary>
        public static readonly DependencyProperty LegendListProperty = DependencyProperty.Register("LegendList", typeof(IList<LegendListInfo>), typeof(GraphPropertiesDialog));

        /// <summary>
        /// Gets or sets LegendList
        /// </summary>
        public IList<LegendListInfo> LegendList
        {
            // Holds the filtered legend entries built by PopulateLegendList; each rebuild replaces
            // the whole list rather than editing it in place.
            get { return (IList<LegendListInfo>)GetValue(LegendListProperty); }
            set { SetValue(LegendListProperty, value); }
        }

        #endregion Dependency properties

        #region Event handling
        #region Private methods

        /// <summary>
        /// Checks the special character for min value and max value.
        /// </summary>
        /// <param name="txtInput">Text box enterd value as a input.</param>
        private void CheckSpecialChars(TextBox txtInput)
        {
            string txt = txtInput.Text.ToUpper();
            // The key-down filter checks e.Key, which is the same key code with or without Shift,
            // so a shifted digit such as Shift+3 can still insert one of the checked symbols; this
            // key-up pass strips it out.
            if (IsNonAlphaNumeric(txt))
            {
                // Removes the final character of the text, not the symbol wherever it sits; with
                // the caret at the end after typing, that is the character just typed. Empty text
                // never gets here, because it contains no symbol.
                txtInput.Text = txtInput.Text.Remove(txtInput.Text.Length - 1, 1);
                //Update the current cursor position, select to the last position
                txtInput.SelectionStart = txtInput.Text.Length;
            }
        }

        /// <summary>
        /// Checks the alphanumeric character for min value and max value.
        /// </summary>
        /// <param name="checkString">Entered string.</param>
        /// <returns>true if found the special character in the string, otherwise false.</returns>
        public static bool IsNonAlphaNumeric(string checkString)
        {
            // Returns true when the string contains any of the ten symbols !, @, #, $, %, ^, &, *,
            // ( or ). Letters, digits, '.', ',' and '-' give false, so "12#" gives true and "-1.5"
            // gives false. Upper-casing does not change any of these symbols.
            string convertString = checkString.ToUpper();
            return
               convertString.Contains('!')
               || convertString.Contains('@')
               || convertString.Contains('#')
               || convertString.Contains('$')
               || convertString.Contains('%')
               || convertString.Contains('^')
               || convertString.Contains('&')
               || convertString.Contains('*')
               || convertString.Contains('(')
               || convertString.Contains(')');
        }

        /// <summary>
        /// Populates the list of legend.
        /// </summary>
        private void PopulateLegendList()
        {
            // A new list is built on every call and assigned at the end, so bindings see a fresh
            // collection rather than edits to the old one.
            var legendList = new List<LegendListInfo>();

            // Only entries flagged IsSelected are considered. Under Dye colouring, entries are
            // de-duplicated; under All, every selected entry is kept; under any other PlotColorsBy
            // value nothing is added, which leaves an empty list.
            foreach (var list in ViewModel.CurrentChartSetting.LegendList)
            {
                //Add selected legend list items according to plot color option value.
                if (list.IsSelected)
                {

                    // By Dye -----------------------------------------
                    if (ViewModel.PlotColorsBy == PlotColorsBy.Dye)
                    {
                        // Multi-Plate Mode, Add item to the list, if it does not exist yet
                        // Single-Plate Mode, Special treatment if Apply Color to ALL experiments, we only need to work on the current experiment
                        if (ViewModel.AnalysisMode == AnalysisMode.Consolidated || (ViewModel.AnalysisMode == AnalysisMode.Experiment) && !ViewModel.IsApplySameColorsToExperiment)
                        {
                            // Because && binds tighter than ||, this branch covers Consolidated
                            // mode, or Experiment mode without the apply-to-all option. Entries
                            // here are merged by Target alone: selected entries for target A on
                            // plate 0, A on plate 1 and B yield only the first A and B.
                            if (legendList.Any(n => n.SeriesInfo.Target == list.SeriesInfo.Target))
                            {
                                continue;
                            }
                        }

                        // Single-Plate Mode, with Opt, "Apply To ALL",  skip the item that already exist
                        else if ((ViewModel.AnalysisMode == AnalysisMode.Experiment)
                             && ViewModel.IsApplySameColorsToExperiment)
                        {
                            // With apply-to-all in Experiment mode, entries are merged only when
                            // both Target and PlateIndex match, so A on plate 0, A on plate 1 and
                            // B all stay.
                            if (legendList.Any(n => n.SeriesInfo.Target == list.SeriesInfo.Target && n.SeriesInfo.PlateIndex == list.SeriesInfo.PlateIndex))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Any other analysis mode adds nothing under Dye colouring.
                            continue;
                        }
                    }
                    else if (ViewModel.PlotColorsBy != PlotColorsBy.All)
                    {
                        continue;
                    }


                    legendList.Add(list);
                }
            }

            // Setting the dependency property notifies anything bound to LegendList.
            this.LegendList = legendList;
        }

        /// <summary>
        /// Sets the setting.
        /// </summary>
        private void SetSetting()
        {
            // If setting IsChecked here raises XAxisGroup_Checked or YAxisGroup_Checked, those
            // handlers find the radio state already equal to IsAutoLimit and return without
            // changes.
            XAxisManual.IsChecked = !this.ViewModel.CurrentChartSetting.AxisSettings[0].IsAutoLimit;
            YAxisManual.IsChecked = !this.ViewModel.CurrentChartSetting.AxisSettings[1].IsAutoLimit;
            XAxisAutoScale.IsChecked = this.ViewModel.CurrentChartSetting.AxisSettings[0].IsAutoLimit;
            YAxisAutoScale.IsChecked = this.ViewModel.CurrentChartSetting.AxisSettings[1].IsAutoLimit;
            // Limits are shown with at most three decimals in the invariant culture: 12.34567
            // becomes "12.346" and 40.0 becomes "40". The key-down filter allows the same three
            // decimals.
            XMin.Text = this.ViewModel.CurrentChartSetting.AxisSettings[0].Min.ToString("0.###", CultureInfo.InvariantCulture);
            XMax.Text = this.ViewModel.CurrentChartSetting.AxisSettings[0].Max.ToString("0.###", CultureInfo.InvariantCulture);
            YMin.Text = this.ViewModel.CurrentChartSetting.AxisSettings[1].Min.ToString("0.###", CultureInfo.InvariantCulture);
            YMax.Text = this.ViewModel.CurrentChartSetting.AxisSettings[1].Max.ToString("0.###", CultureInfo.InvariantCulture);
            // Text boxes are only greyed here, never turned back to black, so a box on a manual
            // axis keeps whatever colour it already had.
            if (this.ViewModel.CurrentChartSetting.AxisSettings[1].IsAutoLimit)
            {
                YMin.Foreground = System.Windows.Media.Brushes.LightGray;
                YMax.Foreground = System.Windows.Media.Brushes.LightGray;
            }

            // The X boxes are greyed for a logarithmic X axis as well as for auto scale.
            if (this.ViewModel.CurrentChartSetting.AxisSettings[0].IsLogarithmic || this.ViewModel.CurrentChartSetting.AxisSettings[0].IsAutoLimit)
            {
                XMin.Foreground = System.Windows.Media.Brushes.LightGray;
                XMax.Foreground = System.Windows.Media.Brushes.LightGray;
            }

            // Rebuilding the legend here means every refresh through the SetViewSettings callback
            // also refreshes the legend grid.
            PopulateLegendList();
        }

        /// <summary>
        /// Reset the YMin textbox style
        /// </summary>
        private void ResetYMinTextboxStyle()
        {
            // Restores the normal look and clears the error flag, which lets SetYMinValue commit
            // again; the shared error message block is hidden by the caller, not here.
            YMin.Foreground = System.Windows.Media.Brushes.Black;
            YMin.BorderBrush = System.Windows.Media.Brushes.Black;
            m_yminError = false;
        }

        /// <summary>
        /// Reset the YMax textbox style
        /// </summary>
        private void ResetYMaxTextboxStyle()
        {
            // Clears m_ymaxError so SetYMaxValue can commit again.
            YMax.Foreground = System.Windows.Media.Brushes.Black;
            YMax.BorderBrush = System.Windows.Media.Brushes.Black;
            m_ymaxError = false;
        }

        /// <summary>
        /// Reset the Xmin text box style
        /// </summary>
        private void ResetXMinTextboxStyle()
        {
            // Clears m_xminError so SetXMinValue can commit again.
            XMin.Foreground = System.Windows.Media.Brushes.Black;
            XMin.BorderBrush = System.Windows.Media.Brushes.Black;
            m_xminError = false;
        }

        /// <summary>
        /// Reset the Xmax text box style
        /// </summary>
        private void ResetXMaxTextboxStyle()
        {
            // Clears m_xmaxError so SetXMaxValue can commit again.
            XMax.Foreground = System.Windows.Media.Brushes.Black;
            XMax.BorderBrush = System.Windows.Media.Brushes.Black;
            m_xmaxError = false;
        }

        /// <summary>
        /// Sets the automatic scale on.
        /// </summary>
        private void SetAutoScaleOn()
        {
            // Called by the Y auto-scale radio button and by the view model through
            // SetViewAutoScaleOn. It forces the Y axis into auto mode, then takes the Y minimum
            // from the noise cut-off lower margin when the helper reports log noise cut-off on,
            // and from the chart default otherwise; the Y maximum always comes from the default.
            if (!this.ViewModel.CurrentChartSetting.AxisSettings[1].IsAutoLimit)
            {
                this.ViewModel.CurrentChartSetting.AxisSettings[1].IsAutoLimit = true;

            }

            //auto scale Y axis min for amplification curve
            if (NoiseCutoffHelper.CheckLogNoiseCutoffOn(ViewModel.CurrentChartSetting, ViewModel.MultiPlateRunScreenSetModel, ViewModel.ThresholdControlSettings,
                ViewModel.AnalysisMode, ViewModel.PlotType))
            {

                // Find the Start Point, and set it as the new Y-Min
                ViewModel.CurrentChartSetting.AxisSettings[1].Min = NoiseCutoffHelper.GetMinThresLowerMargin(this.ViewModel.MultiPlateRunScreenSetModel, this.ViewModel.ThresholdControlSettings);

            }
            else
            {
                // if Noise Cut-Off is not ON, Y-Min will be at Baseline
                this.ViewModel.CurrentChartSetting.SetDefaultAxisLimits(AxesRange.YMin);
            }

            // Set the Y-Max for all charts
            this.ViewModel.CurrentChartSetting.SetDefaultAxisLimits(AxesRange.YMax);
            // The view model's SetSetting is called only after both new Y limits are written.
            this.ViewModel.SetSetting();


            // Grey marks the Y limit boxes as auto values; YAxisGroup_Checked turns them black
            // again when manual is chosen.
            YMin.Foreground = Brushes.LightGray;
            YMax.Foreground = Brushes.LightGray;
        }
        #endregion Private methods

        #region Dialog options
        #region Graph options

        /// <summary>
        /// Close raises the window's Closing and Closed events.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The title is copied into the chart setting on every text change, so there is no separate
        /// commit step as there is for axis limits.
        /// </summary>
        private void GraphTitleTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.ViewModel.CurrentChartSetting.GraphTitle = GraphTitleTextBox.Text.ToString();
        }
        #endregion Graph options

        #region Axis options
        /// <summary>
        /// Runs when an X scale radio button is checked; it returns early while there is no current
        /// chart setting.
        /// </summary>
        private void XAxisScaleGroup_Checked(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel.CurrentChartSetting == null)
            {
                return;
            }

            if (XLinear.IsChecked == true)
            {
                this.ViewModel.CurrentChartSetting.AxisSettings[0].IsLogarithmic = false;

                // Linear scale turns the boxes black only when manual limits are chosen; under
                // auto scale they stay grey.
                if (!(bool)XAxisAutoScale.IsChecked)
                {
                    XMin.Foreground = Brushes.Black;
                    XMax.Foreground = Brushes.Black;
                }
            }
            else if (XLog.IsChecked == true)
            {
                // Both branches make the X axis logarithmic, whatever the chart key.
                if (this.ViewModel.CurrentChartSetting.ChartKey == ChartSettingKey.StandardCurve)
                {
                    this.ViewModel.CurrentChartSetting.AxisSettings[0].IsLogarithmic = true;
                }
                else
                {
                    this.ViewModel.CurrentChartSetting.AxisSettings[0].IsLogarithmic = true;
                }

                // A logarithmic X axis greys the limit boxes even in manual mode, matching
                // SetSetting.
                XMin.Foreground = Brushes.LightGray;
                XMax.Foreground = Brushes.LightGray;
            }
        }

        private void YAxisScaleGroup_Checked(object sender, RoutedEventArgs e)
        {
            // Only the Y text colours change here; the logarithmic flag of AxisSettings[1] is not
            // touched by this handler.
            if (YLinear.IsChecked == true)
            {
                if (!(bool)YAxisAutoScale.IsChecked)
                {
                    YMin.Foreground = Brushes.Black;
                    YMax.Foreground = Brushes.Black;
                }
            }
            else if (YLog.IsChecked == true)
            {
                // Under a log Y axis the boxes keep their colour while the noise cut-off control
                // is visible, and turn grey otherwise.
                if (!this.ViewModel.IsVisibleYAxisNoiseCutoff)
                {
                    YMin.Foreground = Brushes.LightGray;
                    YMax.Foreground = Brushes.LightGray;
                }
            }
        }

        private void XAxisGroup_Checked(object sender, RoutedEventArgs e)
        {
            // Acts only when the radio state differs from the model's IsAutoLimit. SetSetting
            // below sets the radio buttons again, and the repeated Checked events then see equal
            // values and stop, so this check also keeps the handler from looping.
            if (this.ViewModel.CurrentChartSetting.AxisSettings[0].IsAutoLimit != XAxisAutoScale.IsChecked)
            {
                if (XAxisAutoScale.IsChecked == true)
                {
                    // Choosing auto resets both X limits to the chart defaults, then refreshes
                    // this window and the view model so the text boxes show the new defaults.
                    this.ViewModel.CurrentChartSetting.AxisSettings[0].IsAutoLimit = true;
                    //set graph axis limits
                    this.ViewModel.CurrentChartSetting.SetDefaultAxisLimits(AxesRange.XMin);
                    this.ViewModel.CurrentChartSetting.SetDefaultAxisLimits(AxesRange.XMax);
                    this.SetSetting();
                    this.ViewModel.SetSetting();
                    XMin.Foreground = Brushes.LightGray;
                    XMax.Foreground = Brushes.LightGray;
                }
                else if (XAxisManual.IsChecked == true)
                {
                    // Manual keeps the current limits and only unlocks the boxes; unlike the Y
                    // handler, the view model's SetSetting is not called here.
                    this.ViewModel.CurrentChartSetting.AxisSettings[0].IsAutoLimit = false;
                    XMin.Foreground = Brushes.Black;
                    XMax.Foreground = Brushes.Black;
                }
            }
        }

        private void YAxisGroup_Checked(object sender, RoutedEventArgs e)
        {
            // Same guard as XAxisGroup_Checked, so programmatic changes to the radio buttons cause
            // no second pass.
            if (this.ViewModel.CurrentChartSetting.AxisSettings[1].IsAutoLimit != YAxisAutoScale.IsChecked)
            {
                if (YAxisAutoScale.IsChecked == true)
                {
                    // SetAutoScaleOn sets IsAutoLimit, recomputes both Y limits and greys the
                    // boxes.
                    this.SetAutoScaleOn();
                }
                else if (YAxisManual.IsChecked == true)
                {
                    this.ViewModel.CurrentChartSetting.AxisSettings[1].IsAutoLimit = false;
                    YMin.Foreground = Brushes.Black;
                    YMax.Foreground = Brushes.Black;
                    // The view model is told about the switch to manual straight away.
                    this.ViewModel.SetSetting();
                }
            }
        }

        #region Text box - Key down
        /// <summary>
        /// Return commits the Y maximum at once and marks the key handled so it goes no further;
        /// every other key goes through the shared filter.
        /// </summary>
        void YMax_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.SetYMaxValue();
                e.Handled = true;
                return;
            }

            this.KeyDownEventChecking(sender, e);
        }

        /// <summary>
        /// Same pattern as YMax_KeyDown, for the Y minimum.
        /// </summary>
        void YMin_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.SetYMinValue();
                e.Handled = true;
                return;
            }

            this.KeyDownEventChecking(sender, e);
        }

        /// <summary>
        /// Same pattern as YMax_KeyDown, for the X minimum.
        /// </summary>
        void XMin_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.SetXMinValue();
                e.Handled = true;
                return;
            }

            this.KeyDownEventChecking(sender, e);
        }

        /// <summary>
        /// Same pattern as YMax_KeyDown, for the X maximum.
        /// </summary>
        void XMax_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.SetXMaxValue();
                e.Handled = true;
                return;
            }

            this.KeyDownEventChecking(sender, e);
        }
        #endregion Text box - Key down

        /// <summary>
        /// Decides which keys may change a limit text box by setting e.Handled, which stops the
        /// key's input. Allowed are digits, editing and navigation keys, one decimal point, and a
        /// minus sign only at the start.
        /// </summary>
        private void KeyDownEventChecking(object sender, KeyEventArgs e)
        {
            // The sender is cast directly, so only TextBox senders may use this method.
            var textbox = (TextBox)sender;

            if (e.Key >= Key.D0 && e.Key <= Key.D9 ||
                e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 ||
                e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Back || e.Key == Key.Left || e.Key == Key.Right ||
                e.Key == Key.Home || e.Key == Key.End || e.Key == Key.Tab)
            {
                // At most three digits after the point: with "1.234" and the caret after the
                // point, the fraction "234" is longer than 2, so another digit is blocked, while
                // "1.23" still takes a third digit. Digits before the point and editing keys are
                // never blocked here.
                if (textbox.Text.Contains("."))
                {
                    string[] zInput = textbox.Text.Split('.');
                    var zPoint = textbox.Text.IndexOf('.');
                    // Selected text that would be replaced is not taken into account; only the
                    // current fraction length and caret position decide.
                    if (textbox.SelectionStart > zPoint && zInput[1].Length > 2 &&
                        (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
                    {
                        e.Handled = true;
                    }
                }
            }
            else if (e.Key == Key.Decimal || e.Key == Key.OemPeriod)
            {
                // A second decimal point is refused.
                if (textbox.Text.Contains("."))
                {
                    e.Handled = true;
                }

                // The numpad decimal key is always suppressed and
                // ReplaceInvariantFormatDecimalPoint is called on the text box instead, even when
                // the text already holds a point.
                if (e.Key == Key.Decimal)
                {
                    e.Handled = true;
                    //For Invariant format Decimal Point only
                    textbox.ReplaceInvariantFormatDecimalPoint();
                }
            }
            else if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
                // A minus is accepted only at caret position 0 and only if the text has none yet;
                // ToUpper has no effect on '-'.
                if (textbox.Text.ToUpper().Contains("-") || textbox.SelectionStart > 0)
                {
                    e.Handled = true;
                }
            }
            else
            {
                // All other keys, letters included, are blocked; TextChanged still parses whatever
                // text ends up in the box.
                e.Handled = true;
            }
        }

        private void MinMax_KeyUp(object sender, KeyEventArgs e)
        {
            // Runs after each key is released, removing a symbol that got past the key-down
            // filter.
            var tbMinMax = sender as TextBox;
            CheckSpecialChars(tbMinMax);
        }

        private void XMin_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving a limit box commits its value, as Return does.
            this.SetXMinValue();
        }

        private void XMax_LostFocus(object sender, RoutedEventArgs e)
        {
            this.SetXMaxValue();
        }

        private void YMin_LostFocus(object sender, RoutedEventArgs e)
        {
            this.SetYMinValue();
        }

        private void YMax_LostFocus(object sender, RoutedEventArgs e)
        {
            this.SetYMaxValue();
        }

        /// <summary>
        /// Commits the X minimum text into AxisSettings[0].Min. Nothing is written while
        /// m_xminError is set, so a value that failed the cross-check in XMin_TextChanged, such as
        /// a minimum of 50 against a maximum of 40, never reaches the chart setting.
        /// </summary>
        private void SetXMinValue()
        {
            if (m_xminError)
            {
                return;
            }

            // An empty box is refilled with the current model value instead of being committed.
            if (string.IsNullOrEmpty(XMin.Text))
            {
                XMin.Text = this.ViewModel.CurrentChartSetting.AxisSettings[0].Min.ToString("0.###", CultureInfo.InvariantCulture);
                return;
            }

            double value;
            // NumberStyles.Any with the invariant culture also accepts group separators and
            // exponents, so "1,000" and "1e3" both parse as 1000.
            if (double.TryParse(XMin.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                this.ViewModel.CurrentChartSetting.AxisSettings[0].Min = value;
            }
            else
            {
                // Reached only when the text does not parse; the flag then blocks later commits
                // until a TextChanged pass succeeds.
                this.SetErrorStyle(XMin, ErrorMessageX, LocalizationManager.GetLocalizedString("MinInvalidNumber"));
                m_xminError = true;
            }
        }

        /// <summary>
        /// Same steps as SetXMinValue for AxisSettings[0].Max, guarded by m_xmaxError.
        /// </summary>
        private void SetXMaxValue()
        {
            if (m_xmaxError)
            {
                return;
            }

            if (string.IsNullOrEmpty(XMax.Text))
            {
                XMax.Text = this.ViewModel.CurrentChartSetting.AxisSettings[0].Max.ToString("0.###", CultureInfo.InvariantCulture);
                return;
            }

            double value;
            if (double.TryParse(XMax.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                this.ViewModel.CurrentChartSetting.AxisSettings[0].Max = value;
            }
            else
            {
                this.SetErrorStyle(XMax, ErrorMessageX, LocalizationManager.GetLocalizedString("MaxInvalidNumber"));
                m_xmaxError = true;
            }
        }

        /// <summary>
        /// Same steps as SetXMinValue for AxisSettings[1].Min, guarded by m_yminError.
        /// </summary>
        private void SetYMinValue()
        {
            if (m_yminError)
            {
                return;
            }

            if (string.IsNullOrEmpty(YMin.Text))
            {
                YMin.Text = this.ViewModel.CurrentChartSetting.AxisSettings[1].Min.ToString("0.###", CultureInfo.InvariantCulture);
                return;
            }

            double value;
            if (double.TryParse(YMin.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                this.ViewModel.CurrentChartSetting.AxisSettings[1].Min = value;
            }
            else
            {
                this.SetErrorStyle(YMin, ErrorMessageY, LocalizationManager.GetLocalizedString("MinInvalidNumber"));
                m_yminError = true;
            }
        }

        /// <summary>
        /// Same steps as SetXMinValue for AxisSettings[1].Max, guarded by m_ymaxError.
        /// </summary>
        private void SetYMaxValue()
        {
            if (m_ymaxError)
            {
                return;
            }

            if (string.IsNullOrEmpty(YMax.Text))
            {
                YMax.Text = this.ViewModel.CurrentChartSetting.AxisSettings[1].Max.ToString("0.###", CultureInfo.InvariantCulture);
                return;
            }

            double value;
            if (double.TryParse(YMax.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                this.ViewModel.CurrentChartSetting.AxisSettings[1].Max = value;
            }
            else
            {
                this.SetErrorStyle(YMax, ErrorMessageY, LocalizationManager.GetLocalizedString("MaxInvalidNumber"));
                m_ymaxError = true;
            }
        }

        private void SetErrorStyle(TextBox textBox, TextBlock messageTextBlock, string message)
        {
            // Both limit boxes of one axis share one message block, so the latest error text
            // replaces any earlier one for that axis.
            textBox.Foreground = Brushes.Red;
            textBox.BorderBrush = Brushes.Red;
            messageTextBlock.Visibility = Visibility.Visible;
            messageTextBlock.Text = message;
        }

        /// <summary>
        /// Validates the X minimum on each text change and keeps m_xminError in step with the
        /// result. A parsed minimum must be below the parsed maximum; when the maximum box does not
        /// parse, that comparison is skipped. Partial input such as "-" or an empty box fails to
        /// parse and shows the invalid-number message.
        /// </summary>
        private void XMin_TextChanged(object sender, TextChangedEventArgs e)
        {
            double minValue;
            double maxValue;
            if (double.TryParse(XMin.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out minValue))
            {
                if (double.TryParse(XMax.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out maxValue) && minValue >= maxValue)
                {
                    this.SetErrorStyle(XMin, ErrorMessageX, LocalizationManager.GetLocalizedString("MinSmallerThanMax"));
                    m_xminError = true;
                }
                else if (minValue < System.Math.Round(this.ViewModel.CurrentChartSetting.DefaultXmin, 3) && (this.ViewModel.CurrentChartSetting.ChartKey == ChartSettingKey.MeltCurve))
                {
                    // Melt curves add a lower bound, the default X minimum rounded to three
                    // decimals: with a default of 55.0004 the bound is 55, so 54.9 is rejected and
                    // 55 is accepted.
                    this.SetErrorStyle(XMin, ErrorMessageX, LocalizationManager.GetLocalizedString("MinCannotSmallerThan") + this.ViewModel.CurrentChartSetting.DefaultXmin.ToString("0.###") + ".");
                    m_xminError = true;
                }
                else
                {
                    // A valid minimum clears its own flag and styling; the message block stays
                    // visible only if the maximum still has an error.
                    this.ResetXMinTextboxStyle();
                    if (!m_xmaxError)
                    {
                        ErrorMessageX.Visibility = Visibility.Collapsed;
                        ErrorMessageX.Text = string.Empty;
                    }
                    else
                    {
                        // With max 40 flagged against min 50, changing min to 30 makes max valid
                        // here and commits 40; if max is still invalid, its flag is set again and
                        // the commit returns early. ResetXMinTextboxStyle has already cleared
                        // m_xminError, so XMax_TextChanged does not call back into this method.
                        // The null arguments are fine because neither handler reads its sender or
                        // event arguments.
                        m_xmaxError = false; //This tells the event to Keep calling SetValue for XMax
                        XMax_TextChanged(null, null); //updates XMAX so it does fall between this range - Min,Max
                        SetXMaxValue();  //Call SetXMaxValue to make sure it is set to value in textbox
                    }
                }

                // Commas were accepted as group separators by the parse above and are then
                // stripped, with the caret moved to the end; setting Text raises TextChanged
                // again, which validates the comma-free text.
                if (XMin.Text.Contains(","))
                {
                    XMin.Text = System.Text.RegularExpressions.Regex.Replace(XMin.Text, ",", string.Empty);
                    XMin.CaretIndex = XMin.Text.Length;
                }
            }
            else
            {
                // Unparseable text flags the box, so SetXMinValue will not commit it.
                this.SetErrorStyle(XMin, ErrorMessageX, LocalizationManager.GetLocalizedString("MinInvalidNumber"));
                m_xminError = true;
            }
        }

        /// <summary>
        /// Mirror of XMin_TextChanged for the X maximum: it must exceed the minimum and, for melt
        /// curves, must not exceed the default X maximum rounded to three decimals. On success it
        /// re-validates and commits a flagged minimum.
        /// </summary>
        private void XMax_TextChanged(object sender, TextChangedEventArgs e)
        {
            double minValue;
            double maxValue;
            if (double.TryParse(XMax.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out maxValue))
            {
                if (double.TryParse(XMin.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out minValue) && minValue >= maxValue)
                {
                    this.SetErrorStyle(XMax, ErrorMessageX, LocalizationManager.GetLocalizedString("MaxGreaterThanMin"));
                    m_xmaxError = true;
                }
                else if (maxValue > System.Math.Round(this.ViewModel.CurrentChartSetting.DefaultXmax, 3) && (this.ViewModel.CurrentChartSetting.ChartKey == ChartSettingKey.MeltCurve))
                {
                    this.SetErrorStyle(XMax, ErrorMessageX, LocalizationManager.GetLocalizedString("MaxCannotGreaterThan") + this.ViewModel.CurrentChartSetting.DefaultXmax.ToString("0.###") + ".");
                    m_xmaxError = true;
                }
                else
                {
                    this.ResetXMaxTextboxStyle();
                    if (!m_xminError)
                    {
                        ErrorMessageX.Visibility = Visibility.Collapsed;
                        ErrorMessageX.Text = string.Empty;
                    }
                    else
                    {
                        m_xminError = false; //This tells the event to Keep calling SetXMinValue
                        XMin_TextChanged(null, null); //updates XMIN so it does fall between this range - Min,Max
                        SetXMinValue();  //Call SetXMinValue to make sure it is set to value in textbox
                    }
                }


                if (XMax.Text.Contains(","))
                {
                    XMax.Text = System.Text.RegularExpressions.Regex.Replace(XMax.Text, ",", string.Empty);
                    XMax.CaretIndex = XMax.Text.Length;
                }
            }
            else
            {
                this.SetErrorStyle(XMax, ErrorMessageX, LocalizationManager.GetLocalizedString("MaxInvalidNumber"));
                m_xmaxError = true;
            }
        }

        /// <summary>
        /// Same checks as XMin_TextChanged for the Y minimum, without a melt-curve bound, since the
        /// Y axis has none.
        /// </summary>
        private void YMin_TextChanged(object sender, TextChangedEventArgs e)
        {
            double minValue;
            double maxValue;
            if (double.TryParse(YMin.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out minValue))
            {
                if (double.TryParse(YMax.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out maxValue) && minValue >= maxValue)
                {
                    this.SetErrorStyle(YMin, ErrorMessageY, LocalizationManager.GetLocalizedString("MinSmallerThanMax"));
                    m_yminError = true;
                }
                else
                {
                    this.ResetYMinTextboxStyle();
                    if (!m_ymaxError)
                    {
                        ErrorMessageY.Visibility = Visibility.Collapsed;
                        ErrorMessageY.Text = string.Empty;
                    }
                    else
                    {
                        m_ymaxError = false;  //This tells the event to Keep calling SetYMaxValue
                        YMax_TextChanged(null, null);  //updates YMAX so it does fall between this range - Min,Max
                        SetYMaxValue();  //Call SetYMaxValue to make sure it is set to value in textbox
                    }
                }

                if (YMin.Text.Contains(","))
                {
                    YMin.Text = System.Text.RegularExpressions.Regex.Replace(YMin.Text, ",", string.Empty);
                    YMin.CaretIndex = YMin.Text.Length;
                }
            }
            else
            {

                this.SetErrorStyle(YMin, ErrorMessageY, LocalizationManager.GetLocalizedString("MinInvalidNumber"));
                m_yminError = true;
            }
        }

        /// <summary>
        /// Same checks as XMax_TextChanged for the Y maximum, without a melt-curve bound.
        /// </summary>
        private void YMax_TextChanged(object sender, TextChangedEventArgs e)
        {
            double minValue;
            double maxValue;
            if (double.TryParse(YMax.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out maxValue))
            {
                if (double.TryParse(YMin.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out minValue) && minValue >= maxValue)
                {
                    this.SetErrorStyle(YMax, ErrorMessageY, LocalizationManager.GetLocalizedString("MaxGreaterThanMin"));
                    m_ymaxError = true;
                }
                else
                {
                    this.ResetYMaxTextboxStyle();
                    if (!m_yminError)
                    {
                        ErrorMessageY.Visibility = Visibility.Collapsed;
                        ErrorMessageY.Text = string.Empty;
                    }
                    else
                    {
                        m_yminError = false; //This tells the event to Keep calling SetYMinValue
                        YMin_TextChanged(null, null);  //updates YMIn so it does fall between this range - Min,Max
                        SetYMinValue();  //Call SetYMinValue to make sure it is set to value in textbox
                    }
                }

                if (YMax.Text.Contains(","))
                {
                    YMax.Text = System.Text.RegularExpressions.Regex.Replace(YMax.Text, ",", string.Empty);
                    YMax.CaretIndex = YMax.Text.Length;
                }
            }
            else
            {

                this.SetErrorStyle(YMax, ErrorMessageY, LocalizationManager.GetLocalizedString("MaxInvalidNumber"));
                m_ymaxError = true;
            }
        }
        #endregion Axis options

        #region Legend option

        /// <summary>
        /// Handles the SelectedColorChanged event of the ColorPickerPlot control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Thee instance containing the event data.</param>
        private void ColorPickerPlot_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            // Legend
            if (this.ViewModel.IsCheckedOptionPanelRadioButton == GraphPropertiesPanelOption.LegendOption)
            {
                // Legend panel: the colour goes to the entry selected in PlotLegendDataGrid.
                var selectedItem = PlotLegendDataGrid.SelectedItem as LegendListInfo;
                var plotColorDyeRadioButtonChecked = PlotColorDyeRadioButton.IsChecked.Value;

                // With Dye colouring chosen, every legend entry that shares the selected entry's
                // Target gets the colour and the loop goes on. Otherwise only the first entry
                // whose SeriesInfo equals the selected one is recoloured, after an
                // UpdateLegendColorEvent is published with the selected experiment key and chart
                // key.
                foreach (var list in this.ViewModel.CurrentChartSetting.LegendList)
                {
                    if (plotColorDyeRadioButtonChecked)
                    {
                        if (list.SeriesInfo.Target.Equals(selectedItem.SeriesInfo.Target))
                        {
                            // Color.ToString gives a #AARRGGBB hex string, stored in both the
                            // original and the current colour fields.
                            list.OriginalDataSeriesColor = e.NewValue.ToString();
                            list.DataSeriesColor = e.NewValue.ToString();
                        }
                    }
                    else if (list.SeriesInfo.Equals(selectedItem.SeriesInfo))
                    {
                        // Sending event to publish the experimentkey that the selected experiment trace color is changed on Legend Option. 
                        this.ViewModel.EventAggregator.GetEvent<UpdateLegendColorEvent>().
                        Publish(new KeyValuePair<string, ChartSettingKey>(this.ViewModel.ExperimentService.SelectedExperimentKey, this.ViewModel.CurrentChartSetting.ChartKey));

                        list.OriginalDataSeriesColor = e.NewValue.ToString();
                        list.DataSeriesColor = e.NewValue.ToString();
                        break;
                    }
                }

                // The grid is refreshed so its rows re-read the changed colours.
                PlotLegendDataGrid.Items.Refresh();
            }
            // Color
            else if (this.ViewModel.IsCheckedOptionPanelRadioButton == GraphPropertiesPanelOption.ColorOption)
            {
                // Colour panel: the selected trace row is recoloured, then
                // UpdateExperimentsTracesColor is called on the view model.
                var selectedItem = colorOptionDataGrid.SelectedItem as TracesData;
                selectedItem.DataSeriesColor = e.NewValue.ToString();
                this.ViewModel.UpdateExperimentsTracesColor();
                colorOptionDataGrid.Items.Refresh();
            }
        }

        /// <summary>
        /// Handles the LostFocus event of the PlotLegendDataGridTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void PlotLegendDataGridTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Label edits are shared only under Dye colouring: all three label fields of every
            // entry with the selected entry's Target get the typed text, so one edit renames the
            // whole target. Under any other colouring mode this handler changes nothing.
            var textbox = sender as TextBox;
            var textvalue = textbox.Text;
            var selectedItem = PlotLegendDataGrid.SelectedItem as LegendListInfo;
            if (this.ViewModel.CurrentChartSetting.PlotColorsBy == PlotColorsBy.Dye)
            {
                foreach (var list in this.ViewModel.CurrentChartSetting.LegendList)
                {
                    if (list.SeriesInfo.Target.Equals(selectedItem.SeriesInfo.Target))
                    {
                        list.Label = textvalue;
                        list.Label_NotUseReplicate = textvalue;
                        list.Label_UseReplicate = textvalue;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the LostFocus event of the ColorPickerPlot control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ColorPickerPlot_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the colour picker cancels any pending edit in whichever grid the current
            // panel shows; the colours were already written by SelectedColorChanged.
            if (this.ViewModel.IsCheckedOptionPanelRadioButton == GraphPropertiesPanelOption.LegendOption)
            {
                PlotLegendDataGrid.CancelEdit();
            }
            else if (this.ViewModel.IsCheckedOptionPanelRadioButton == GraphPropertiesPanelOption.ColorOption)
            {
                colorOptionDataGrid.CancelEdit();
            }
        }

        /// <summary>
        /// Handles the MouseDoubleClick event of the TextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }
        #endregion Legend option
        #endregion Dialog options

        #region Window closing
        private void GraphProperties_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Undoes the IsValueAdjusted flag set in the constructor, unless there is no current
            // chart setting.
            if (this.ViewModel.CurrentChartSetting != null)
            {
                this.ViewModel.CurrentChartSetting.IsValueAdjusted = false;
            }
        }
        #endregion Window closing
        #endregion Event handling

        private void GraphProperties_Closed(object sender, EventArgs e)
        {
            // Detaches the SetViewSettings callback so the view model no longer calls SetSetting
            // on this closed window; the as cast yields null for any other DataContext type, which
            // is then ignored.
            if (this.DataContext != null)
            {
                GraphPropertiesDialogViewModel vModel = this.DataContext as GraphPropertiesDialogViewModel;
                if (vModel != null)
                {
                    vModel.SetViewSettings = null;
                }
            }
        }

        public void CleanUp()
        {
            // Resets IsValueAdjusted as on closing and also turns off the view model's axis and
            // legend edit flags; nothing happens when there is no current chart setting.
            if (this.ViewModel.CurrentChartSetting != null)
            {
                this.ViewModel.CurrentChartSetting.IsValueAdjusted = false;
                this.ViewModel.IsEditAxisOption = false;
                this.ViewModel.IsEditLegendOption = false;
                
            }
        }

    }
}
