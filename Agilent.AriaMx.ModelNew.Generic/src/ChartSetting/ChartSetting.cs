/*
 * Holds the user-adjustable appearance of one chart: title, font size, legend, grid lines,
 * colours, plot style, the two axis settings and the legend entries. It raises change
 * notifications for data binding. The chart kind in ChartKey sets the default values and which
 * sections can be edited. Axis objects and legend items report their own changes, and this class
 * passes them on as its own notifications or as LegendItemChanged. That passing-on is switched off
 * while defaults are being applied. WriteXml and ReadXml store the settings under a single
 * ChartSetting element. Dispose removes every subscription this object made.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using System.Collections.Generic;
using System.Xml.Linq;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.ModelNew.Generic.ChartSetting
{
    /// <summary>
    /// This class deal with the data associated with the chart setting. The model binding TestControlViewModel 
    /// is by two way binding mechanism of WPF platform.
    /// </summary>
    public class ChartSetting : NotificationObject, IXmlSerializable, IDisposable
    {
        #region PrivateConstants
        /// <summary>
        /// Passed as the source name whenever ReadXml logs a parse error or an unexpected node.
        /// </summary>
        private const string CHART_SETTING_CS = "ChartSetting.cs";
        /// <summary>
        /// Name of the root element; ReadXml ignores its input unless the first content element has
        /// this name.
        /// </summary>
        private const string CHART_SETTING = "ChartSetting";
        private const string CHART_KEY = "ChartKey";
        /// <summary>
        /// The two axis names given to the ChartAxisSetting constructors; index 0 is X and index 1
        /// is Y.
        /// </summary>
        public const string X_AXIS = "X Axis";
        public const string Y_AXIS = "Y Axis";
        /// <summary>
        /// From here on, each value is both the property name used in change notifications and the
        /// XML element name, so it must match the property it stands for; GRAPH_TITLE is written as
        /// an attribute, not an element.
        /// </summary>
        public const string GRAPH_TITLE = "GraphTitle";
        public const string FONT_SIZES = "FontSizes";
        public const string SHOW_LEGEND = "ShowLegend";
        public const string LEGEND_POSITION = "LegendPosition";
        public const string SHOW_PLOT_MARKERS = "ShowPlotMarkers";
        public const string IS_PLOT_STYLE = "IsPlotStyle";
        public const string GRID_LINE_TYPE = "GridLineType";
        private const string AXIS_SETTINGS = "AxisSettings";
        private const string AXIS_SETTING = "AxisSetting";
        private const string LEGEND_LISTS = "LegendLists";


        // Other constants.
        public const string SHOW_GRID_LINES = "ShowGridLinesType";
        public const string BACKGROUND_COLOR = "BackgroundColor";
        public const string GRID_LINE_COLOR = "GridLineColor";
        private const string IS_RESET = "IsReset";
        private const string IS_RESTORE_DEFAULT = "IsRestoreDefault";
        public const string LEGEND_LIST = "LegendList";
        public const string PLOT_LOCATION_SETTING = "PlotLocationSetting";
        public const string PLOT_COLORS_BY = "PlotColorsBy";

        #endregion

        #region PrivateVariables
        private string m_graphTitle;
        private int m_fontSizes;
        private AnchorStyles m_legendPosition;
        private bool m_showLegend;
        private ShowGridLines m_showGridLines;
        private GridLineType m_gridLineType;
        private bool m_showPlotMarkers;
        private bool m_isPlotStyle;
        /// <summary>
        /// ChartSetting_PropertyChanged passes axis notifications on only while this is true; it is
        /// false until DefaultChartSetting first sets it.
        /// </summary>
        private bool m_isChartUpdate; // The flag will be set to false if user use automation to set chart axis parameters.

        private string m_backgroundColor;
        private string m_gridLineColor;

        private bool m_isRestoreDefault;
        /// <summary>
        /// Every item in this collection is subscribed to LegendListItem_PropertyChanged; the
        /// LegendList setter and LegendList_CollectionChanged keep the subscriptions matched to the
        /// contents.
        /// </summary>
        private ObservableCollection<LegendListInfo> m_legendList;
        private PlotColorsBy m_plotColorsBy;
        private PlotLocationInfo m_plotLocationList;
        #endregion

        #region Constructors
        // Model binding WizardTestControlViewModel thru TestControlView manually setting instance variable DataContext.
        public ChartSetting( ChartSettingKey chartKey )
        {
            // The list must exist before DefaultChartSetting runs, because that method loops over
            // it; assigning through the property also attaches the collection handler.
            LegendList = new ObservableCollection<LegendListInfo>();

            PlotLocationSetting = new PlotLocationInfo();

            // Refactor duplicated axis setting implementation of Xmin, Xmax, Ymin, Ymax.
            AxisSettings = new ReadOnlyCollection<ChartAxisSetting>( new List<ChartAxisSetting> { new ChartAxisSetting( X_AXIS ), new ChartAxisSetting( Y_AXIS ) });
            // Axis changes are routed through ChartSetting_PropertyChanged, which raises them on
            // this object under the axis name; Dispose removes both subscriptions.
            AxisSettings[ 0 ].PropertyChanged += ChartSetting_PropertyChanged;
            AxisSettings[ 1 ].PropertyChanged += ChartSetting_PropertyChanged;

            // Set before the defaults are applied, because the title, grid lines, logarithmic X
            // axis and Y auto-limit all depend on the chart kind.
            ChartKey = chartKey;
            // The Default* limit properties are still 0 here, so every axis starts with Min = 0
            // and Max = 0 until a caller sets the defaults and calls SetDefaultAxisLimits.
            DefaultChartSetting();
            // Runs after the defaults so it can override them; for MeltCurve and DifferencePlot,
            // ShowPlotMarkers ends up false even though DefaultChartSetting set it to true.
            EnableSections();
        }
        #endregion

        #region BindingProperties

        #region ChangedHandlers

        /// <summary>
        /// Carries the changed legend item's series info, label and colour to subscribers.
        /// </summary>
        public delegate void LegendListItemPropertyChangedHandler(object sender, LegendListItemProeprtyChangedEventArgs args);

        /// <summary>
        /// Raised only by LegendListItem_PropertyChanged, for a selected item, on chart kinds that
        /// do not just refresh LegendList.
        /// </summary>
        public event LegendListItemPropertyChangedHandler LegendItemChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Only the constructor and ReadXml change this.
        /// </summary>
        public ChartSettingKey ChartKey
        {
            get; private set;
        }

        /// <summary>
        /// The four limit properties read and write the axis objects directly; any notification
        /// comes from the axis and is raised under its AxisName, not under "Xmin" and the rest.
        /// </summary>
        public double Xmin
        {
            get { return this.AxisSettings[ 0 ].Min; }
            set { this.AxisSettings[ 0 ].Min = value; }
        }

        public double Xmax
        {
            get { return this.AxisSettings[ 0 ].Max; }
            set { this.AxisSettings[ 0 ].Max = value; }
        }

        public double Ymin
        {
            get { return this.AxisSettings[ 1 ].Min; }
            set { this.AxisSettings[ 1 ].Min = value; }
        }

        public double Ymax
        {
            get { return this.AxisSettings[ 1 ].Max; }
            set { this.AxisSettings[ 1 ].Max = value; }
        }

        /// <summary>
        /// Read only by SetDefaultAxisLimits, which copies one of them into the matching axis
        /// limit.
        /// </summary>
        public double DefaultXmin { get; set; }
        public double DefaultXmax { get; set; }
        public double DefaultYmin { get; set; }
        public double DefaultYmax { get; set; }

        /// <summary>
        /// EnablePlotMarker and EnableXLabel are set only in EnableSections.
        /// </summary>
        public bool EnablePlotMarker { get; private set; }

        public bool EnableStyle { get; set; }

        public bool EnableXLabel { get; private set; }

        public string GraphTitle
        {
            get { return m_graphTitle; }
            set
            {
                // Every notifying setter here uses this equality guard, so assigning the current
                // value raises no notification.
                if (m_graphTitle == value) return;
                m_graphTitle = value;
                RaisePropertyChanged( GRAPH_TITLE );
            }
        }

        public int FontSizes
        {
            get { return m_fontSizes; }
            set
            {
                if (m_fontSizes == value) return;
                m_fontSizes = value;
                RaisePropertyChanged( FONT_SIZES );
            }
        }

        public Boolean ShowLegend
        {
            get { return m_showLegend; }
            set
            {
                if (m_showLegend == value) return;
                m_showLegend = value;
                RaisePropertyChanged( SHOW_LEGEND );
            }
        }

        /// <summary>
        /// Computed inverse of ShowLegend with no notification of its own; the ShowLegend setter
        /// raises only ShowLegend.
        /// </summary>
        public Boolean HideLegend
        {
            get { return !m_showLegend; }
        }

        public AnchorStyles LegendPosition
        {
            get { return m_legendPosition; }
            set
            {
                if (m_legendPosition == value) return;
                m_legendPosition = value;
                RaisePropertyChanged( LEGEND_POSITION );
            }
        }

        public ShowGridLines ShowGridLinesType
        {
            get { return m_showGridLines; }
            set
            {
                if (m_showGridLines == value) return;
                m_showGridLines = value;
                RaisePropertyChanged( SHOW_GRID_LINES );
            }
        }

        public GridLineType GridLineType
        {
            get { return m_gridLineType; }
            set
            {
                if (m_gridLineType == value) return;
                m_gridLineType = value;
                RaisePropertyChanged( GRID_LINE_TYPE );
            }
        }

        public Boolean ShowPlotMarkers
        {
            get { return m_showPlotMarkers; }
            set
            {
                if (m_showPlotMarkers == value) return;
                m_showPlotMarkers = value;
                RaisePropertyChanged( SHOW_PLOT_MARKERS );
            }
        }

        public ObservableCollection<LegendListInfo> LegendList
        {
            get { return m_legendList; }
            set
            {
                // Assigning the same instance again returns early, so handlers are never attached
                // twice.
                if (m_legendList == value) return;
                // To unregister CollectionChanged and PropertyChanged handler for previous instance of
                // m_legendList.
                if (m_legendList != null)
                {
                    m_legendList.CollectionChanged -= LegendList_CollectionChanged;
                    foreach (var item in m_legendList)
                    {
                        item.PropertyChanged -= LegendListItem_PropertyChanged;
                    }
                }

                m_legendList = value;
                // The value must not be null, because it is enumerated without a check; each item
                // already in it is subscribed here, and later additions are subscribed through
                // CollectionChanged.
                foreach (var item in value)
                {
                    item.PropertyChanged += LegendListItem_PropertyChanged;
                }
                value.CollectionChanged += LegendList_CollectionChanged;
                RaisePropertyChanged( LEGEND_LIST );
            }
        }

        public PlotLocationInfo PlotLocationSetting
        {
            get { return m_plotLocationList; }
            set
            {
                if (m_plotLocationList == value) return;
                m_plotLocationList = value;
                RaisePropertyChanged( PLOT_LOCATION_SETTING );
            }
        }

        /// <summary>
        /// Computed inverse of ShowPlotMarkers; it raises no notification of its own.
        /// </summary>
        public Boolean HidePlotMarkers
        {
            get { return !m_showPlotMarkers; }
        }

        public Boolean IsPlotStyle
        {
            get { return m_isPlotStyle; }
            set
            {
                if (m_isPlotStyle == value) return;
                m_isPlotStyle = value;
                RaisePropertyChanged( IS_PLOT_STYLE );
            }
        }

        public string BackgroundColor
        {
            get { return m_backgroundColor; }
            set
            {
                if (m_backgroundColor == value) return;
                m_backgroundColor = value;
                RaisePropertyChanged( BACKGROUND_COLOR );
            }
        }

        public string GridLineColor
        {
            get { return m_gridLineColor; }
            set
            {
                if (m_gridLineColor == value) return;
                m_gridLineColor = value;
                RaisePropertyChanged( GRID_LINE_COLOR );
            }
        }

        /// <summary>
        /// Computed inverse of IsPlotStyle; it raises no notification of its own.
        /// </summary>
        public Boolean IsBarStyle
        {
            get { return !m_isPlotStyle; }
        }
        #endregion

        #region Private Properties

        // Refactor duplicated axis setting implementation of Xmin, Xmax, Ymin, Ymax.
        public ReadOnlyCollection<ChartAxisSetting> AxisSettings { get; private set; }

        #endregion

        #endregion

        #region PublicProperties

        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        public double DefaultManualXmin { get; set; }
        public double DefaultManualXmax { get; set; }
        public double DefaultManualYmin { get; set; }
        public double DefaultManualYmax { get; set; }

        /// <summary>
        /// This flag to determine if it's now processing chart setting reset function.
        /// </summary>
        public Boolean IsReset { get; set; }

        /// <summary>
        /// This field to determine if it's now processing restore default chart setting function.
        /// </summary>
        public Boolean IsRestoreDefault
        {
            get { return m_isRestoreDefault; }
            set
            {
                // Set to true at the end of DefaultChartSetting; nothing in this class sets it
                // back to false.
                if (m_isRestoreDefault == value) return;
                m_isRestoreDefault = value;
                RaisePropertyChanged( IS_RESTORE_DEFAULT );
            }
        }

        /// <summary>
        /// This flag determines if current chart's value is altered.
        /// </summary>
        public Boolean IsValueAdjusted { get; set; }

        // Analysis setting right locker strategy.
        public Boolean IsAnalysisSettingLocked { get; set; }

        public PlotColorsBy PlotColorsBy
        {
            get { return m_plotColorsBy; }
            set
            {
                if (m_plotColorsBy == value) return;
                m_plotColorsBy = value;
                RaisePropertyChanged( PLOT_COLORS_BY );
            }
        }

        #endregion

        #region PublicMethods

        /// <summary>
        /// Returns the built-in title for the current ChartKey.
        /// </summary>
        public string DefaultGraphTitle()
        {
            string title = string.Empty;
            switch (ChartKey)
            {
                case ChartSettingKey.AmplificationPlot:
                    title = "Amplification Plots";
                    break;
                case ChartSettingKey.MeltCurve:
                    title = "Melt Curve - Raw/Derivative Curve";
                    break;
                case ChartSettingKey.DifferencePlot:
                    title = "Melt Curve - Difference Plots";
                    break;
                case ChartSettingKey.StandardCurve:
                    title = "Standard Curve";
                    break;
                case ChartSettingKey.RelativeChart:
                    title = "Relative Quantity";
                    break;
                case ChartSettingKey.DualScatterPlot:
                    title = "Allele Determination";
                    break;
                case ChartSettingKey.RawDataPlot:
                    // A raw data plot keeps whatever title it already has; during construction
                    // that is null, because nothing has set GraphTitle yet.
                    title = GraphTitle;
                    break;
                case ChartSettingKey.PopulationDitributionChart:
                    title = "Population Distribution";
                    break;
                // Chart kinds not listed, such as ZygosityChart, get an empty title.
                default:
                    break;
            }
            return title;
        }

        // Chart setting strategy.
        public void DefaultChartSetting()
        {
            // While IsReset is true, LegendListItem_PropertyChanged ignores the label and colour
            // writes made in the legend loop below.
            this.IsReset = true;

            GraphTitle = DefaultGraphTitle();
            FontSizes = 10;
            ShowLegend = false;
            LegendPosition = AnchorStyles.Top;
            // Only the relative quantity chart shows grid lines on both axes by default; every
            // other kind hides them.
            ShowGridLinesType = ChartKey == ChartSettingKey.RelativeChart ? ShowGridLines.ShowBothAxis : ShowGridLines.Hide;
            // The chained assignment runs from right to left, so forwarding is switched on before
            // IsPlotStyle and ShowPlotMarkers are set.
            ShowPlotMarkers = IsPlotStyle = m_isChartUpdate = true;
            GridLineType = GridLineType.Dashed;
            BackgroundColor = "#FFFFFFFF";
            GridLineColor = "#C0C0C0";

            // Turned off so the auto-limit writes below are not passed on as axis notifications.
            m_isChartUpdate = false; // To prevent firing TsmChartSettingView_PropertyChanged event handlers.

            // Default is auto setting.
            AxisSettings[ 0 ].IsAutoLimit = true;            
            // The population distribution chart uses manual Y limits by default; every other kind
            // uses automatic limits on both axes.
            if (this.ChartKey == ChartSettingKey.PopulationDitributionChart)
            {
                AxisSettings[ 1 ].IsAutoLimit = false;
            }
            else
            {
                AxisSettings[ 1 ].IsAutoLimit = true;
            }
            // Each call writes one default limit and sets m_isChartUpdate back to true when it
            // returns, so forwarding is already on again after these calls.
            SetDefaultAxisLimits(AxesRange.XMin);
            SetDefaultAxisLimits(AxesRange.XMax);
            SetDefaultAxisLimits(AxesRange.YMin);
            SetDefaultAxisLimits(AxesRange.YMax);

            m_isChartUpdate = true;

            // The X axis is logarithmic only for the standard curve; from here on, axis changes
            // are passed on again.
            AxisSettings[ 0 ].IsLogarithmic = ( ChartKey == ChartSettingKey.StandardCurve );
            AxisSettings[ 0 ].IsReversed = false;

            AxisSettings[ 1 ].IsLogarithmic = false;
            AxisSettings[ 1 ].IsReversed = false;
            AxisSettings[ 1 ].IsYAxisNoiseCutoff = false;

            this.PlotColorsBy = PlotColorsBy.All;

            // Reset legend.
            foreach (LegendListInfo li in this.LegendList)
            {
                // A label equal to its replicate variant counts as replicate mode and is reset to
                // that mode's default. This must happen before the two variants are overwritten
                // below, or the comparison would use the new defaults.
                if (li.Label == li.Label_UseReplicate)
                {
                    li.Label = li.DefaultLabel_UseReplicate;
                }
                else
                {
                    li.Label = li.DefaultLabel_NotUseReplicate;
                }
                li.Label_NotUseReplicate = li.DefaultLabel_NotUseReplicate;
                li.Label_UseReplicate = li.DefaultLabel_UseReplicate;
                li.DataSeriesColor = li.DefaultDataSeriesColor;
                // The original colour is reset together with the current colour, so both match the
                // default afterwards.
                li.OriginalDataSeriesColor = li.DefaultDataSeriesColor;
            }
            // One LegendList notification replaces the per-item notifications that IsReset
            // suppressed.
            this.RaisePropertyChanged( () => LegendList );
            this.IsRestoreDefault = true;
            this.IsReset = false;
        }

        // Implement IXmlSerializable Interface
        // Serializer: WriteXml
        // De-Serializer: ReadXml

        // Serializer
        public void WriteXml(XmlWriter writer)
        {
            // Child elements are written in a fixed order, but ReadXml matches them by name, so
            // the order is not required when reading.
            writer.WriteStartElement(CHART_SETTING);
            
            writer.WriteAttributeString(CHART_KEY, this.ChartKey.ToString());
            // A null title is left out of the output, because XmlWriter writes no attribute for a
            // null value; ReadXml then reads null for it.
            writer.WriteAttributeString(GRAPH_TITLE, GraphTitle);

            writer.WriteStartElement(FONT_SIZES);
            writer.WriteValue(FontSizes);
            writer.WriteEndElement();

            writer.WriteStartElement(SHOW_LEGEND);
            writer.WriteValue(ShowLegend);
            writer.WriteEndElement();

            writer.WriteStartElement(LEGEND_POSITION);
            writer.WriteValue(LegendPosition.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(IS_PLOT_STYLE);
            writer.WriteValue(IsPlotStyle);
            writer.WriteEndElement();

            writer.WriteStartElement(SHOW_PLOT_MARKERS);
            writer.WriteValue(ShowPlotMarkers);
            writer.WriteEndElement();

            // Background Color and Grid Line Color.
            writer.WriteStartElement(BACKGROUND_COLOR);
            writer.WriteValue(BackgroundColor);
            writer.WriteEndElement();

            writer.WriteStartElement(SHOW_GRID_LINES);
            writer.WriteValue(ShowGridLinesType.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(GRID_LINE_COLOR);
            writer.WriteValue(GridLineColor);
            writer.WriteEndElement();

            writer.WriteStartElement(GRID_LINE_TYPE);
            writer.WriteValue(GridLineType.ToString());
            writer.WriteEndElement();

            // The plot location object writes its own element inside this one; ReadXml passes the
            // element named PlotLocationSetting back to it.
            PlotLocationSetting.WriteXml(writer);
            
            // Refactor duplicated axis setting implementation of Xmin, Xmax, Ymin, Ymax.
            writer.WriteStartElement(AXIS_SETTINGS);

            // Axes are written in index order, X then Y; ReadXml assigns them back by position,
            // not by name.
            foreach (var axisSetting in AxisSettings)
            {
                axisSetting.WriteXml(writer);
            }
            
            writer.WriteEndElement();


            // Legend for melt curve and difference plot are not configurable.
            if (this.ChartKey != ChartSettingKey.MeltCurve && this.ChartKey != ChartSettingKey.DifferencePlot)
            {
                // No LegendLists element is written for an empty list, for melt curves or for
                // difference plots, so reading such output leaves the legend list as it was.
                if (LegendList != null && LegendList.Count != 0)
                {
                    writer.WriteStartElement(LEGEND_LISTS);
                    foreach (var item in LegendList)
                    {
                        item.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                }
            }

            writer.WriteStartElement(PLOT_COLORS_BY);
            // Written from the backing field as the enum member name, which ReadXml parses back
            // with Enum.Parse.
            writer.WriteValue(this.m_plotColorsBy.ToString());
            writer.WriteEndElement();
            
            writer.WriteEndElement();
        }

        // Deserializer
        public void ReadXml(XmlReader reader)
        {
            // Input that does not start with a ChartSetting element is ignored, and every setting
            // keeps its current value.
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == CHART_SETTING)
            {
                string chartKey = reader[ CHART_KEY ];
                if( !string.IsNullOrEmpty( chartKey ) )
                {
                    // The key is read before the title, so DefaultGraphTitle below uses the chart
                    // kind just read; an unknown name throws from Enum.Parse.
                    ChartKey = ( ChartSettingKey )Enum.Parse( typeof( ChartSettingKey ), reader[ CHART_KEY ] );
                }

                // Only an attribute that is present but empty falls back to the default title; a
                // missing attribute reads as null and is assigned as is.
                if (reader[GRAPH_TITLE] == string.Empty)
                {
                    GraphTitle = DefaultGraphTitle();
                }
                else
                {
                    GraphTitle = reader[GRAPH_TITLE];
                }

                // The subtree reader stops at the end of this element, so the loop cannot run into
                // sibling content; it is closed after the loop.
                XmlReader subTree = reader.ReadSubtree();

                while (subTree.Read())
                {
                    // Text nodes, whitespace and end tags are skipped here; only element names are
                    // switched on.
                    if (subTree.MoveToContent() == XmlNodeType.Element)
                    {
                        switch (subTree.LocalName)
                        {
                            // The subtree's first node is the root element itself, which needs no
                            // handling.
                            case CHART_SETTING:
                                break;
                            // Font sizes.
                            case FONT_SIZES:
                                // Steps from the element into its text node so that Value holds
                                // the content.
                                subTree.Read();
                                // Parsed straight into the backing field, so no notification is
                                // raised; on failure TryParse leaves the field at 0 (false for the
                                // bool cases below) and the error is logged.
                                if (!int.TryParse(subTree.Value, out m_fontSizes))
                                {
                                    ReadXmlError.LogParseError( CHART_SETTING_CS, FONT_SIZES );
                                }
                                break;
                            case SHOW_LEGEND:
                                subTree.Read();
                                if (!Boolean.TryParse(subTree.Value, out m_showLegend))
                                {
                                    ReadXmlError.LogParseError( CHART_SETTING_CS, SHOW_LEGEND );
                                }
                                break;
                            case LEGEND_POSITION:
                                subTree.Read();
                                // Unlike the cases around it, this one goes through the property
                                // and raises a notification; a name not in AnchorStyles throws
                                // instead of being logged.
                                LegendPosition = ( AnchorStyles )Enum.Parse( typeof( AnchorStyles ), subTree.Value );
                                break;
                            case IS_PLOT_STYLE:
                                subTree.Read();
                                if (!Boolean.TryParse(subTree.Value, out m_isPlotStyle))
                                {
                                    ReadXmlError.LogParseError( CHART_SETTING_CS, IS_PLOT_STYLE );
                                }
                                break;
                            case SHOW_PLOT_MARKERS:
                                subTree.Read();
                                if (!Boolean.TryParse(subTree.Value, out m_showPlotMarkers))
                                {
                                    ReadXmlError.LogParseError( CHART_SETTING_CS, SHOW_PLOT_MARKERS );
                                }
                                break;

                            case BACKGROUND_COLOR:
                                // For an empty element the reader stays on it, and Value is an
                                // empty string, so the default colour below applies, the same one
                                // DefaultChartSetting uses.
                                if (!subTree.IsEmptyElement) subTree.Read();
                                m_backgroundColor = subTree.Value;
                                if (m_backgroundColor == string.Empty)
                                {
                                    m_backgroundColor = "#FFFFFFFF";
                                }
                                break;

                            case SHOW_GRID_LINES:
                                subTree.Read();
                                // Written to the field without a notification; an unknown name
                                // throws from Enum.Parse.
                                m_showGridLines = (ShowGridLines)Enum.Parse(typeof(ShowGridLines), subTree.Value);
                                break;

                            case GRID_LINE_COLOR:
                                if (!subTree.IsEmptyElement) subTree.Read();
                                m_gridLineColor = subTree.Value;
                                if (m_gridLineColor == string.Empty)
                                {
                                    m_gridLineColor = "#C0C0C0";
                                }
                                break;

                            case GRID_LINE_TYPE:
                                subTree.Read();
                                // Only the two exact names are accepted; any other text leaves the
                                // current line type unchanged, and nothing is logged.
                                if (subTree.Value == "Solid")
                                {
                                    m_gridLineType = GridLineType.Solid;
                                }
                                else if (subTree.Value == "Dashed")
                                {
                                    m_gridLineType = GridLineType.Dashed;
                                }

                                break;

                            case PLOT_LOCATION_SETTING:
                                PlotLocationSetting.ReadXml(subTree);
                                break;

                            // Refactor duplicated axis setting implementation of Xmin, Xmax, Ymin, Ymax.
                            case AXIS_SETTINGS:
                                // The first AxisSetting child goes to the X axis and the next
                                // sibling to the Y axis; further AxisSetting elements are not read
                                // here.
                                if( !subTree.IsEmptyElement && subTree.ReadToDescendant( AXIS_SETTING ) )
                                {
                                    AxisSettings[ 0 ].ReadXml( subTree );

                                    if( subTree.ReadToNextSibling( AXIS_SETTING ) )
                                    {
                                        AxisSettings[ 1 ].ReadXml( subTree );
                                    }
                                }
                                break;

                            case LEGEND_LISTS:
                                // Each LegendList element becomes a new item; ReadToNextSibling
                                // then moves on from wherever LegendListInfo.ReadXml leaves the
                                // reader.
                                if (!subTree.IsEmptyElement && subTree.ReadToDescendant(LEGEND_LIST))
                                {
                                    do
                                    {
                                        var data = new LegendListInfo();
                                        data.ReadXml( subTree );
                                        // Items are appended to the current list, which is not
                                        // cleared first; the collection handler subscribes each
                                        // one as it is added.
                                        LegendList.Add(data);
                                    }
                                    while (subTree.ReadToNextSibling(LEGEND_LIST));
                                }
                                break;
                            case PLOT_COLORS_BY:
                                subTree.Read();
                                m_plotColorsBy = ( PlotColorsBy )Enum.Parse( typeof( PlotColorsBy ), subTree.Value );
                                break;
                            default:
                                // Unknown element names are logged and skipped.
                                ReadXmlError.LogUnexpectedNode( CHART_SETTING_CS, subTree.Name );
                                break;
                        }
                    }
                }
                // Closing the subtree moves the outer reader to the end of the ChartSetting
                // element.
                subTree.Close();
            }
        }

        #endregion


        #region PrivateMethods

        /// <summary>
        /// Turns on the editable sections for the chart kind: plot markers are enabled by default,
        /// and style and X label are disabled by default. Only the constructor calls it, so a
        /// ChartKey read later by ReadXml does not change these flags.
        /// </summary>
        private void EnableSections()
        {
            EnablePlotMarker = true;
            EnableStyle = false;
            EnableXLabel = false;

            switch (ChartKey)
            {
                case ChartSettingKey.StandardCurve:
                    EnablePlotMarker = false;
                    break;
                case ChartSettingKey.MeltCurve:
                case ChartSettingKey.DifferencePlot:
                    // These kinds leave plot markers enabled but switch them off.
                    ShowPlotMarkers = false;
                    break;
                case ChartSettingKey.ZygosityChart:
                    EnablePlotMarker = false;
                    break;
                case ChartSettingKey.RelativeChart:
                    // Only the relative quantity chart allows the style choice, which matches the
                    // one non-default case in DefaultChartSetting.
                    EnableStyle = true;
                    EnablePlotMarker = false;
                    break;
                case ChartSettingKey.DualScatterPlot:
                    EnablePlotMarker = false;
                    break;
                default:
                    break;
                    
            }
        }

        /// <summary>
        /// Copies one stored default limit into its axis, with forwarding switched off so the write
        /// is not raised as an axis notification. For example, with DefaultYmax = 100, calling it
        /// with AxesRange.YMax sets the Y axis Max to 100. A value not in the switch writes
        /// nothing.
        /// </summary>
        public void SetDefaultAxisLimits(AxesRange range)
        {
            m_isChartUpdate = false;
            switch (range)
            {
                case AxesRange.XMin:
                    this.AxisSettings[ 0 ].Min = DefaultXmin;
                    break;
                case AxesRange.XMax:
                    this.AxisSettings[ 0 ].Max = DefaultXmax;
                    break;
                case AxesRange.YMin:
                    this.AxisSettings[ 1 ].Min = DefaultYmin;
                    break;
                case AxesRange.YMax:
                    this.AxisSettings[ 1 ].Max = DefaultYmax;
                    break;
            }
            // Leaves forwarding on no matter what it was before the call.
            m_isChartUpdate = true;
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Returns null, as IXmlSerializable expects; the XML format is defined only by WriteXml
        /// and ReadXml.
        /// </summary>
        public XmlSchema GetSchema()
        {
            // Support serializer and deserializer
            return null;
        }

        /// <summary>
        /// Any notification from either axis is raised again on this object under the axis name,
        /// whichever axis property changed. It is dropped while m_isChartUpdate is false.
        /// </summary>
        void ChartSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var chartAxisSetting = sender as ChartAxisSetting;

            if (chartAxisSetting != null && this.m_isChartUpdate)
            {
                RaisePropertyChanged( chartAxisSetting.AxisName );
            }
        }

        /// <summary>
        /// Keeps item subscriptions in step with the collection, detaching removed items and
        /// attaching added ones; for a Reset such as Clear, OldItems is null, so nothing is
        /// detached here.
        /// </summary>
        void LegendList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (System.ComponentModel.INotifyPropertyChanged item in e.OldItems)
                {
                    item.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(LegendListItem_PropertyChanged);
                }
            }
            if (e.NewItems != null)
            {
                foreach (System.ComponentModel.INotifyPropertyChanged item in e.NewItems)
                {
                    item.PropertyChanged += LegendListItem_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Reacts only to Label and DataSeriesColor, and does nothing while IsReset is true.
        /// </summary>
        void LegendListItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // We would like to monitor DataSeriesColor and Label property changes.
            if (e.PropertyName == "DataSeriesColor" || e.PropertyName == "Label" )
            {
                // This condition check to prevent To fire event when reset would go thru.
                if (!IsReset)
                {
                    // At first, LegendListItemPropertyChangedHandler
                    // (referred as &#0034;Handler&#0034; in following text) was only used by ResultPlateController and
                    // TestControlWizardController to update DesignView. To fulfill requirement by new-coming DualScatterPlot
                    // and CurveView(i.e. StandardCurve), following statements explain the design decision of who would the
                    // Handler be responsible for.
                    //
                    // Handler is no longer responsible for monitoring legend changes to update Design View. The original
                    // implementation of legend modification was done at TestControlViewModel.cs in Model assembly.
                    // Respective legend modification generates its colored PRImer instance at TestControlViewModel is the most
                    // simple implementation. This design decision is made for following reason:
                    // 1. MongoDB (serializer/deserializer) only supports immutable class. TestControl class derives
                    // ViewModels, i.e. TestControlViewModel class, which contains various meta-data such as file name saving
                    // the TestControl instance. If collaboratively requires two classes(such as TestControlViewModel and
                    // ImmutableTestControl), this simple implementation would become messy, or we may introduce some
                    // controller to handle the work-load back.
                    // 2. For DualScatterPlot and CurveView(i.e. StandardCurve), we plan to achieve the similar approach as
                    // that of result side's ResultPlateController, which will become more easy to pick up such event
                    // directly instead of re-route it by TestControl class.
                    // 3. While above mentioned design decision is done, we can reduce the class dependency. A more clear and
                    // simple class design, and less amount of source code design.

                    // In order to handle automation property update of legend list's label under DualScatterPlot, following
                    // statements explain the necessity of Handler.
                    //
                    // PrimaryResultView would bind PrimaryResultViewModel.cs to fit legend in automation scenario (while
                    // linked with property of LegendList's label and legend color changes).
                    // Hence, we check the following.
                    if (ChartKey == ChartSettingKey.StandardCurve || ChartKey == ChartSettingKey.DualScatterPlot || ChartKey == ChartSettingKey.RelativeChart ||
                        ChartKey == ChartSettingKey.PopulationDitributionChart)
                    {
                        // For these chart kinds, a change is only reported as a LegendList
                        // notification, and LegendItemChanged is not raised.
                        this.RaisePropertyChanged( () => LegendList );
                        return;
                    }

                    // For Legend property changes by automation's expectation.
                    var changedLegend = sender as LegendListInfo;
                    // For all other chart kinds, only a selected item raises LegendItemChanged,
                    // and only when there are subscribers.
                    if (changedLegend != null && changedLegend.IsSelected && this.LegendItemChanged != null)
                    {
                        // Sync up changes from automation client script with TestControlViewModel's LegendList and view.
                        LegendItemChanged(sender,
                            new LegendListItemProeprtyChangedEventArgs(changedLegend.SeriesInfo,
                            changedLegend.Label,
                            // For automation set color support. In section of 
                            // .../5.3 Sync up changes from client script to TestControl Control of 
                            // Automation API Spec document.
                            changedLegend.DataSeriesColor));
                    }
                }
            }
        }
        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Removes every handler this object attached, then clears the legend list.
        /// </summary>
        public void Dispose()
        {
            if ( LegendList != null )
            {
                LegendList.CollectionChanged -= LegendList_CollectionChanged;
                foreach ( var item in LegendList )
                {
                    item.PropertyChanged -= LegendListItem_PropertyChanged;
                }
                
                // Handlers are detached item by item first, because the collection handler is
                // already gone and a Clear gives it no old items anyway.
                LegendList.Clear();
            }

            // Refactor duplicated axis setting implementation of Xmin, Xmax, Ymin, Ymax.
            if( AxisSettings != null && AxisSettings.Count >= 2 )
            {
                // The guard on Count keeps index 1 valid; the constructor always creates exactly
                // two axes.
                AxisSettings[ 0 ].PropertyChanged -= ChartSetting_PropertyChanged;
                AxisSettings[ 1 ].PropertyChanged -= ChartSetting_PropertyChanged;
            }
        }

        #endregion
    }
}
