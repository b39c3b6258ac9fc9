/*
 * Hosts an analysis chart with an image overlay, a tooltip popup and a message line, tied to one
 * ChartSetting and to events for the experiment that was selected when the control was built. The
 * constructor resolves the event aggregator and experiment service, captures that experiment key
 * and subscribes to three aggregator events filtered by it. An image-generation event switches the
 * control into image mode and remembers that it did so, and a finish-import event whose title
 * matches this chart switches it back. Disabling the control also enters image mode, and enabling
 * it leaves image mode. CleanUp releases the chart setting, while a separate unsubscribe event,
 * published with the same key, drops the aggregator subscriptions.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Interaction logic for AnalysisChartControl.xaml
    /// </summary>
    public partial class AnalysisChartControl : UserControl, ICleanable
    {
        private const float SLIDE_WIDTH = 720F;

        /// <summary>
        /// Raised by RefreshUI after the background binding has been refreshed; the sender is this
        /// control.
        /// </summary>
        public event EventHandler UpdateUI;

        /// <summary>
        /// NaN marks a bound as not set; these two fields change only through setters that require
        /// AllowManualXAxisRange.
        /// </summary>
        private double manuallySetMinX = double.NaN;// manually set Min X axis range
        private double manuallySetMaxX = double.NaN;// manually set max X axis range

        public double ManuallySetXAxisMin
        {
            get { return manuallySetMinX; }
            set
            {
                // The check runs before any comparison, so assigning even the current value throws
                // while the flag is false; set AllowManualXAxisRange first.
                if (!AllowManualXAxisRange)
                {
                    throw new System.Exception("Operation not valid if AllowManualXAxisRange flag is not set.");
                }

                if (manuallySetMinX != value)
                {
                    manuallySetMinX = value;
                }
            }
        }

        public double ManuallySetXAxisMax
        {
            get { return manuallySetMaxX; }
            set
            {
                if (!AllowManualXAxisRange)
                {
                    throw new System.Exception("Operation not valid if AllowManualXAxisRange flag is not set.");
                }

                if (manuallySetMaxX != value)
                {
                    manuallySetMaxX = value;
                }
            }
        }

        /// <summary>
        /// Gates only the two manual X-axis setters; their getters work whether or not it is set.
        /// </summary>
        public bool AllowManualXAxisRange { get; set; }

        private bool canZoom;
        public bool CanZoom
        {
            get
            {
                return canZoom;
            }
            set
            {
                canZoom = value;
            }
        }

        /// <summary>
        /// Static, so one zoom state is shared by every instance of this control in the process.
        /// </summary>
        private static bool isZoomed;
        public static bool IsZoomed
        {
            get
            {
                return isZoomed;
            }
            set
            {
                isZoomed = value;
            }
        }

        /// <summary>
        /// Static like isZoomed: setting it on one chart changes it for all charts.
        /// </summary>
        private static bool zoomMode;
        public static bool ZoomMode
        {
            get
            {
                return zoomMode;
            }
            set
            {
                zoomMode = value;
            }
        }

        private bool isMultipleChart;
        public bool IsMultipleChart
        {
            get
            {
                return isMultipleChart;
            }
            set
            {
                isMultipleChart = value;
            }
        }

        /// <summary>
        /// Registered without metadata, so it defaults to default(ChartSettingKey) and has no
        /// change callback; GetTitle reads CurrentChartSetting.ChartKey, not this property.
        /// </summary>
        public static readonly DependencyProperty ChartTypeProperty =
            DependencyProperty.Register("ChartType", typeof(ChartSettingKey), typeof(AnalysisChartControl));

        public ChartSettingKey ChartType
        {
            get { return (ChartSettingKey)this.GetValue(ChartTypeProperty); }
            set { this.SetValue(ChartTypeProperty, value); }
        }

        private double marginFractionX;
        public double MarginFractionX
        {
            set
            {
                marginFractionX = value;
            }
            get { return marginFractionX; }
        }

        private double marginFractionY;
        public double MarginFractionY
        {
            set
            {
                marginFractionY = value;
            }
            get { return marginFractionY; }
        }


        /// <summary>
        /// Experiment key read once in the constructor; every subscription filter compares against
        /// it, so later changes to the selected experiment do not affect this control.
        /// </summary>
        private string Key;

        public AnalysisChartControl()
        {
            InitializeComponent();

            ChartMessage = string.Empty; // necessary on init to prevent an Ignorable Null Binding error.

            // MEF fills property imports only after the constructor returns, so the services are
            // resolved here through the ServiceLocator; a later import may replace them.
            if (EventAggregator == null)
            {
                EventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            }

            if (ExperimentService == null)
            {
                ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            }

            Key = ExperimentService.SelectedExperimentKey;

            InitializeAggregateEvents();
        }

        private bool m_generateImage;
        private SubscriptionToken m_generatePlotImageToken;
        private SubscriptionToken m_finishImportToken;
        private SubscriptionToken m_unsubscribeEventAggregatorToken;
        
        /// <summary>
        /// Each subscription passes true for keepSubscriberReferenceAlive, so the aggregator holds
        /// this control strongly until UnsubscribeEventAggregatorEvents removes the subscriptions.
        /// </summary>
        private void InitializeAggregateEvents()
        {
            m_generatePlotImageToken = EventAggregator.GetEvent<GenerateImageEvent>().Subscribe(n =>
            {
                // m_generateImage records that image mode was entered by this event rather than by
                // disabling, so only that case is undone by the finish-import handler.
                if (!ImageMode)
                {
                    m_generateImage = true;
                    ImageMode = true;
                }
                GenerateImage();
            }, ThreadOption.UIThread, true, n => n.Key == Key);

            m_finishImportToken = EventAggregator.GetEvent<FinishImportEvent>().Subscribe(n =>
            {
                if (m_generateImage)
                {
                    ImageMode = false;
                }
            }, ThreadOption.UIThread, true, n => n.Key == Key && n.Value == GetTitle());

            m_unsubscribeEventAggregatorToken =
                EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Subscribe(n =>
                {
                    // Runs synchronously on the publisher's thread; the payload is the experiment
                    // key string itself.
                    UnsubscribeEventAggregatorEvents();
                }, ThreadOption.PublisherThread, true, n => n == Key);
        }
        
        /// <summary>
        /// Each token is nulled after it is released, so a second call does nothing.
        /// </summary>
        private void UnsubscribeEventAggregatorEvents()
        {
            if (EventAggregator != null)
            {
                if (m_generatePlotImageToken != null)
                {
                    EventAggregator.GetEvent<GenerateImageEvent>().Unsubscribe(m_generatePlotImageToken);
                    m_generatePlotImageToken = null;
                }

                if (m_finishImportToken != null)
                {
                    EventAggregator.GetEvent<FinishImportEvent>().Unsubscribe(m_finishImportToken);
                    m_finishImportToken = null;
                }

                if (m_unsubscribeEventAggregatorToken != null)
                {
                    EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeEventAggregatorToken);
                    m_unsubscribeEventAggregatorToken = null;
                }
            }
        }


        public virtual void RefreshUI()
        {
            // Pushes the current binding source value for Background into chartUserControl; if no
            // binding is set there is nothing to refresh.
            if (chartUserControl.GetBindingExpression(BackgroundProperty) != null)
            {
                chartUserControl.GetBindingExpression(BackgroundProperty).UpdateTarget();
            }

            if (UpdateUI != null) // just in case no one subscribed
            {
                UpdateUI(this, new EventArgs());
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Maps the setting's ChartKey to a localized title, for example MeltCurve gives
        /// LocalizationManager.MeltCurveRawDerivative; a null setting or an unlisted key gives an
        /// empty string.
        /// </summary>
        private string GetTitle()
        {
            var chartTitle = string.Empty;

            if (CurrentChartSetting == null)
            {
                return chartTitle;
            }

            switch (CurrentChartSetting.ChartKey)
            {
                case ChartSettingKey.AmplificationPlot:
                    chartTitle = LocalizationManager.AmplificationPlots;
                    break;
                case ChartSettingKey.DifferencePlot:
                    chartTitle = LocalizationManager.MeltCurveDifferentPlots;
                    break;
                case ChartSettingKey.MeltCurve:
                    chartTitle = LocalizationManager.MeltCurveRawDerivative;
                    break;
                case ChartSettingKey.StandardCurve:
                    chartTitle = LocalizationManager.StandardCurve;
                    break;
                case ChartSettingKey.RelativeChart:
                    chartTitle = LocalizationManager.RelativeQuantity;
                    break;
                case ChartSettingKey.DualScatterPlot:
                    chartTitle = LocalizationManager.AlleleDetermination;
                    break;
            };
            return chartTitle;
        }

        private void GenerateImage()
        {
        }

        private void analysisisChart_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }

        private void chartSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void analysisisChart_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }

        private bool imageMode;
        public bool ImageMode
        {
            // The setter acts on every assignment, even if the value is unchanged, so setting true
            // twice captures twice; false hides the overlay and clears its Source.
            set
            {
                imageMode = value;

                if (imageMode)
                {
                    CaptureImage();

                    chartImage.Visibility = Visibility.Visible;
                }
                else
                {
                    chartImage.Visibility = Visibility.Collapsed;
                    chartImage.Source = null;
                }
            }
            get
            {
                return imageMode;
            }
        }

        public void CaptureImage()
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ZoomIn();
            Focus();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Disabling shows the captured image in place of the chart, and enabling hides it; the
            // guards avoid a repeated capture or clear.
            if (e.Property.Name.Equals("IsEnabled"))
            {
                if (IsEnabled)
                {
                    if (ImageMode)
                    {
                        ImageMode = false;
                    }
                }
                else
                {
                    if (!ImageMode)
                    {
                        ImageMode = true;
                    }
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Returns null after CleanUp, which drops the reference to the chart.
        /// </summary>
        public C1.WPF.C1Chart.C1Chart Chart
        {
            get { return analysisisChart; }
        }

        public System.Windows.Controls.Primitives.Popup ChartToolTip
        {
            get { return chartToolTip; }
        }

        #region ChartSetting

        public ChartSetting CurrentChartSetting
        {
            get { return chartSetting; }
            // Moves the PropertyChanged handler from the old setting to the new one, so at most
            // one setting is listened to; null is accepted and simply detaches.
            private set
            {
                if (chartSetting != null)
                {
                    chartSetting.PropertyChanged -= chartSetting_PropertyChanged;
                }
                chartSetting = value;
                if (chartSetting != null)
                {
                    chartSetting.PropertyChanged += chartSetting_PropertyChanged;
                }
            }
        }

        private ChartSetting chartSetting;

        /// <summary>
        /// This setting and action should be done by the container.
        /// </summary>
        internal void InitializeChartSetting(ChartSettingKey chartKey, AnalysisMode analysisMode, AnalysisScreenModel analysisScreenModel, int plateIndex, string targetName)
        {
            // A null screen model leaves the current setting unchanged. Experiment mode looks the
            // setting up by plate index, Target mode by target name, and Consolidated and any
            // other mode by chart key alone.
            if (analysisScreenModel != null)
            {
                switch (analysisMode)
                {
                    case AnalysisMode.Experiment:
                        {
                            CurrentChartSetting = analysisScreenModel.ChartSettings[chartKey, plateIndex];
                            break;
                        }

                    case AnalysisMode.Target:
                        {
                            CurrentChartSetting = analysisScreenModel.ChartSettings[chartKey, targetName];
                            break;
                        }
                    case AnalysisMode.Consolidated:
                        {
                            CurrentChartSetting = analysisScreenModel.ChartSettings[chartKey];
                            break;
                        }
                    default:
                        {
                            CurrentChartSetting = analysisScreenModel.ChartSettings[chartKey];
                            break;
                        }
                }
            }
        }

        #endregion ChartSettings

        public string ToolTipText
        {
            // Reads and writes the TextBlock directly, so it must be used on the control's
            // dispatcher thread, unlike ChartMessage.
            set { chartToolTipText.Text = value; }
            get { return chartToolTipText.Text; }
        }

        public string ChartMessage
        {
            set
            {
                // The update is queued with BeginInvoke, so it can be set from any thread, but a
                // get right after a set returns the old text.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    chartMessage.Text = value == null ? string.Empty : value.Trim();
                    // The test uses the untrimmed value, so null or "" falls back to
                    // GetChartMessage, while "   " is trimmed to an empty text without the
                    // fallback.
                    if(string.IsNullOrEmpty(value))
                    {
                        chartMessage.Text = GetChartMessage();
                    }
                }));
            }
            get { return chartMessage.Text; }
        }

        private string GetChartMessage()
        {
            return string.Empty;
        }

        /// <summary>
        /// Public setters let MEF composition replace the aggregator that the constructor resolved.
        /// </summary>
        [Import]
        public IEventAggregator EventAggregator { get; set; }
        
        [Import]
        public IExperimentService ExperimentService { get; set; }

        /// <summary>
        /// Detaches from the chart setting and drops the chart reference; aggregator subscriptions
        /// are not touched and are released only through the unsubscribe event.
        /// </summary>
        public void CleanUp()
        {
            if (chartSetting != null)
            {
                chartSetting.PropertyChanged -= chartSetting_PropertyChanged;
                chartSetting = null;
            }

            if (analysisisChart != null)
            {
                analysisisChart = null;
            }
        }

        public void ZoomOut()
        {
        }

        public void ZoomIn()
        {
        }

        private void analysisisChart_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }

        private void analysisisChart_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }

        public void ZoomInEnd()
        {
        }
    }
}
