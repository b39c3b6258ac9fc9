/*
 * Holds display settings for analysis charts in a three-level map, keyed first by analysis mode,
 * then by a mode-specific sub key, then by chart key, plus a separate map of multi-experiment
 * trace settings keyed by plot. Lookups go through GetChartSetting, which adds a default
 * ChartSetting on first access, so lookups never return null but do grow the map. AddChartSetting
 * never replaces an entry, and the copy methods and the ReadXml merge rely on that. ReadXml stages
 * the flat ChartSettings section, loads the mode-keyed and trace sections, then merges the staged
 * settings into the Experiment view; WriteXml writes the same three sections in that order.
 */
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// After Dispose the two setting maps are null, so any later lookup, add or copy throws
    /// NullReferenceException, while CleanUpChartSettings checks for null first.
    /// </summary>
    public class ChartSettingCollection: IXmlSerializable, IDisposable
    {
        #region Constants
        //for logging purpose
        private const string CHART_SETTING_COLLECTION_CS = "ChartSettingCollection.cs";

        /// <summary>
        /// Element names of the flat layout: one ChartSettings element with ChartSetting children,
        /// each stored under the key the setting reports after reading itself.
        /// </summary>
        private const string CHART_SETTINGS             = "ChartSettings";
        private const string CHART_SETTING              = "ChartSetting";

        /// <summary>
        /// Element and attribute names of the mode-keyed layout: each AnalysisChartSetting carries
        /// the mode, chart key and sub key as attributes and wraps one ChartSetting.
        /// </summary>
        private const string ANALYSIS_CHART_SETTINGS    = "AnalysisChartSettings";
        private const string ANALYSIS_CHART_SETTING     = "AnalysisChartSetting";
        private const string ANALYSIS_MODE              = "AnalysisMode";
        private const string CHART_SETTING_KEY          = "ChartSettingKey";
        private const string SUB_KEY                    = "SubKey";

        /// <summary>
        /// Trace settings section, with one child per plot named in the Plot attribute; the last
        /// two names mark sibling sections where ReadXml stops reading.
        /// </summary>
        private const string MULTI_EXPERIMENTS_TRACES_SETTINGS = "MultiExperimentsTracesSettings";
        private const string MULTI_EXPERIMENTS_TRACES_SETTING = "MultiExperimentsTracesSetting";
        private const string PLOT                       = "Plot";
        private const string THRESHOLD_DATA_COLLECTION = "ThresholdDataCollection";
        private const string ANALYSIS_SCREEN_SETTINGS = "AnalysisScreenSettings";

        #endregion

        #region Member variables

        /// <summary>
        /// Staging map for settings read from the flat ChartSettings element: ReadXml merges it
        /// into the Experiment view and clears it, and WriteXml writes whatever it holds under that
        /// element.
        /// </summary>
        private IDictionary<ChartSettingKey, ChartSetting> m_tempSettingCollection;
        /// <summary>
        /// AnalysisMode: Experiment etc.
        /// 
        /// subKey: 
        /// If AnalysisMode is Experiment, subKey is ""
        /// If AnalysisMode is Data, subKey is Plate index
        /// If AnalysisMode is Target, subKey is Target name
        /// </summary>
        private IDictionary<AnalysisMode, IDictionary<string, IDictionary<ChartSettingKey, ChartSetting>>> m_chartSettingCollection;

        /// <summary>
        /// Trace settings per plot, created on first request by GetMultiExperimentsTracesSetting
        /// and replaced as a whole when ReadXml meets their section.
        /// </summary>
        private IDictionary<Plots, MultiExperimentsTracesSetting> m_multiExperimentsTracesSetting;

        #endregion

        #region Constructor

        /// <summary>
        /// All three maps start empty; entries appear only through lookups, adds or ReadXml.
        /// </summary>
        public ChartSettingCollection()
        {
            m_tempSettingCollection = new Dictionary<ChartSettingKey, ChartSetting>();
            m_chartSettingCollection = new Dictionary<AnalysisMode, IDictionary<string, IDictionary<ChartSettingKey, ChartSetting>>>();
            m_multiExperimentsTracesSetting = new Dictionary<Plots, MultiExperimentsTracesSetting>();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Experiment-wide setting for a chart, stored under the empty sub key and created with
        /// defaults if absent.
        /// </summary>
        public ChartSetting this[ChartSettingKey settingKey]
        {
            get
            {
                return GetChartSetting(AnalysisMode.Experiment, string.Empty, settingKey);
            }
        }

        /// <summary>
        /// The plate index becomes the sub key as text, so plate 2 is stored under Data and "2",
        /// the same string WriteXml emits as SubKey.
        /// </summary>
        public ChartSetting this[ChartSettingKey settingKey, int plateIndex]
        {
            get
            {
                return GetChartSetting(AnalysisMode.Data, plateIndex.ToString(), settingKey);
            }
        }

        /// <summary>
        /// A null target name reaches an inner dictionary as a null key and throws
        /// ArgumentNullException.
        /// </summary>
        public ChartSetting this[ChartSettingKey settingKey, string targetName]
        {
            get
            {
                return GetChartSetting(AnalysisMode.Target, targetName, settingKey);
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Pushes one value into the setting for the given chart key under every mode and sub key
        /// that already has it; sub keys without that key are skipped, not created. Only the name
        /// "IsLogarithmic" is acted on, setting the flag on the axis at index 1, and the value must
        /// be a boxed bool or the cast throws InvalidCastException.
        /// </summary>
        public void ApplyToAllChartSettings(ChartSettingKey chartSettingKey, string property, object value)
        {
            foreach (KeyValuePair<AnalysisMode, IDictionary<string, IDictionary<ChartSettingKey, ChartSetting>>> dict in m_chartSettingCollection)
            {
                for (int index = 0; index < dict.Value.Count; index++)
                {
                    IDictionary<ChartSettingKey, ChartSetting> settings = dict.Value.ElementAt(index).Value;
                    // An inner dictionary holds at most one entry per key, so this sequence has
                    // zero or one element.
                    IEnumerable<ChartSetting> chartSettings = settings.Where(n => n.Key == chartSettingKey).Select(n => n.Value);
                    for (int index1 = 0; index1 < chartSettings.Count(); index1++)
                    {
                        if (property == "IsLogarithmic")
                        {
                            chartSettings.ElementAt(index1).AxisSettings[1].IsLogarithmic = (bool)value;
                        }
                    }
                }
            } 
        }

        /// <summary>
        /// Sets the colour grouping on the amplification, baseline-corrected amplification and
        /// melt-curve settings of one view, creating any of the three that are missing. The sub key
        /// follows the indexers: empty for Experiment, the plate index text for Data, the target
        /// name for Target, and empty for any other mode.
        /// </summary>
        public void SetAmpMeltCurvePlotColorsBy(PlotColorsBy plotColorsBy, AnalysisMode AnalysisMode, int PlateIndex = 0, string TargetName = null)
        {
            // 1. set based parameters

            List<Tuple<ChartSettingKey, Plots>> plotColorsByChartSettingKeyPlot = new List<Tuple<ChartSettingKey, Plots>>{
                new Tuple<ChartSettingKey, Plots>(ChartSettingKey.AmplificationPlot, Plots.AmpPlots),
                new Tuple<ChartSettingKey, Plots>(ChartSettingKey.Amplification_Baseline_Corrected, Plots.Amplification_Baseline_Corrected),
                new Tuple<ChartSettingKey, Plots>(ChartSettingKey.MeltCurve, Plots.Melt_DerivativeCurve)
            };

            // 1.1 get subkey

            string subKey = string.Empty;
            if (AnalysisMode == AnalysisMode.Data)
            {
                subKey = PlateIndex.ToString();
            }
            else if (AnalysisMode == AnalysisMode.Target)
            {
                subKey = TargetName;
            }

            // 2. get ChartSettingKeys for the given subKey and parse

            ChartSetting tempSetting = null;
            foreach (Tuple<ChartSettingKey, Plots> t in plotColorsByChartSettingKeyPlot)
            {
                // GetChartSetting never returns null, so the result is used without a check.
                tempSetting = GetChartSetting(AnalysisMode, subKey, t.Item1);
                
                // 2.1 if the PlotColorsBy value is different, set to new plotColorsBy value

                if (tempSetting.PlotColorsBy != plotColorsBy)
                {
                    tempSetting.PlotColorsBy = plotColorsBy;
                }
            }
        }

        /// <summary>
        /// Unlike GetChartSetting, this check adds nothing when the path is missing; a null subKey
        /// throws once the mode level exists.
        /// </summary>
        public bool ContainsChartSetting(AnalysisMode analysisMode, string subKey, ChartSettingKey settingKey)
        {
            return m_chartSettingCollection.ContainsKey(analysisMode) &&
                m_chartSettingCollection[analysisMode].ContainsKey(subKey) &&
                m_chartSettingCollection[analysisMode][subKey].ContainsKey(settingKey);
        }

        /// <summary>
        /// Returns the stored setting, first adding a new ChartSetting built for settingKey when
        /// any level of the path is missing. Because nothing is replaced, the object returned is
        /// the one held in the map, and edits to it persist.
        /// </summary>
        public ChartSetting GetChartSetting(AnalysisMode analysisMode, string subKey, ChartSettingKey settingKey)
        {
            if (!(m_chartSettingCollection.ContainsKey(analysisMode) &&
                m_chartSettingCollection[analysisMode].ContainsKey(subKey) &&
                m_chartSettingCollection[analysisMode][subKey].ContainsKey(settingKey)))
            {
                AddChartSetting(analysisMode, subKey, settingKey, new ChartSetting(settingKey));
            }

            return m_chartSettingCollection[analysisMode][subKey][settingKey];
        }

        /// <summary>
        /// Add chart setting to the setting collection.
        /// If setting already exists, do nothing.
        /// </summary>
        /// <param name="analysisMode"></param>
        /// <param name="subKey"></param>
        /// <param name="settingKey"></param>
        /// <param name="chartSetting"></param>
        /// <returns>Return true if a new chart setting was added;
        /// return false if a new chart setting was not added.</returns>
        public bool AddChartSetting(AnalysisMode analysisMode, string subKey, 
            ChartSettingKey settingKey, ChartSetting chartSetting)
        {
            // Intermediate levels are created on demand, so the first add under a new mode or sub
            // key succeeds.
            if (!m_chartSettingCollection.ContainsKey(analysisMode))
            {
                m_chartSettingCollection.Add(
                    analysisMode, new Dictionary<string, IDictionary<ChartSettingKey, ChartSetting>>());
            }

            if (!m_chartSettingCollection[analysisMode].ContainsKey(subKey))
            {
                m_chartSettingCollection[analysisMode].Add(
                    subKey, new Dictionary<ChartSettingKey, ChartSetting>());
            }

            // An existing entry is kept and the passed object is not stored, so a caller that
            // wants to replace a setting must remove it first.
            if (!m_chartSettingCollection[analysisMode][subKey].ContainsKey(settingKey))
            {
                m_chartSettingCollection[analysisMode][subKey].Add(settingKey, chartSetting);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes one chart entry; the sub key and mode levels stay even when emptied, and
        /// WriteXml then writes nothing for them.
        /// </summary>
        public void RemoveChartSetting(AnalysisMode analysisMode, string subKey,
           ChartSettingKey settingKey)
        {
            if (m_chartSettingCollection.ContainsKey(analysisMode) &&
                m_chartSettingCollection[analysisMode].ContainsKey(subKey) &&
                m_chartSettingCollection[analysisMode][subKey].ContainsKey(settingKey))
            {
                m_chartSettingCollection[analysisMode][subKey].Remove(settingKey);
            }
        }

        /// <summary>
        /// Drops all chart settings of one sub key, such as one plate or target, at once; a missing
        /// path is ignored.
        /// </summary>
        public void RemoveChartSetting(AnalysisMode analysisMode, string subKey)
        {
            if (m_chartSettingCollection.ContainsKey(analysisMode) &&
                m_chartSettingCollection[analysisMode].ContainsKey(subKey))
            {
                m_chartSettingCollection[analysisMode].Remove(subKey);
            }
        }

        /// <summary>
        /// Adds each setting to the destination under the same mode, sub key and chart key. The
        /// destination stores the same ChartSetting objects, so later edits show in both
        /// collections, and entries the destination already has are kept.
        /// </summary>
        public void CopyChartSettings(ChartSettingCollection destinationSettingCollection)
        {
            if (destinationSettingCollection == null)
            {
                throw new ArgumentNullException("The destinationSettingCollection cannot be null.");
            }

            //AnalysisMode                                      Eg. Experiment
            foreach (AnalysisMode analysisModeKey in m_chartSettingCollection.Keys)
            {
                //Subkey                                        Eg. For Experiment: String.empty
                foreach (string subKeyKey in m_chartSettingCollection[analysisModeKey].Keys)
                {
                    //ChartSetting KEY/Plot                     Eg. Amplification, Cq Results...
                    foreach (ChartSettingKey plot in m_chartSettingCollection[analysisModeKey][subKeyKey].Keys)
                    {
                        destinationSettingCollection.AddChartSetting(
                            analysisModeKey, subKeyKey, plot,
                            m_chartSettingCollection[analysisModeKey][subKeyKey][plot]);
                    }
                }
            }
        }

        /// <summary>
        /// Folds every Data sub key of this collection into one plate index of the destination.
        /// Since the first entry per chart key is kept, when several plates here hold the same key,
        /// the plate enumerated first supplies the shared ChartSetting. Returns without change when
        /// there is no Data mode.
        /// </summary>
        public void CopyChartSettings(ChartSettingCollection destinationSettingCollection, int plateIndex)
        {
            if (destinationSettingCollection == null)
            {
                throw new ArgumentNullException("The destinationSettingCollection cannot be null.");
            }

            if (!m_chartSettingCollection.ContainsKey(AnalysisMode.Data))
            {
                return;
            }

            foreach (string subKeyKey in m_chartSettingCollection[AnalysisMode.Data].Keys)
            {
                foreach (ChartSettingKey plot in m_chartSettingCollection[AnalysisMode.Data][subKeyKey].Keys)
                {
                    destinationSettingCollection.AddChartSetting(
                        AnalysisMode.Data, plateIndex.ToString(), plot,
                        m_chartSettingCollection[AnalysisMode.Data][subKeyKey][plot]);
                }
            }
        }

        /// <summary>
        /// Creates an empty trace setting for a plot on first request; the same object is returned
        /// by later calls and written by WriteXml.
        /// </summary>
        public MultiExperimentsTracesSetting GetMultiExperimentsTracesSetting(Plots key)
        {
            if (!m_multiExperimentsTracesSetting.ContainsKey(key))
            {
                m_multiExperimentsTracesSetting.Add(key, new MultiExperimentsTracesSetting());
            }

            return m_multiExperimentsTracesSetting[key];
        }

        /// <summary>
        /// Empties the staging and mode-keyed maps but keeps the trace settings; the null checks
        /// let it run after Dispose has cleared the fields.
        /// </summary>
        public void CleanUpChartSettings()
        {
            if (m_tempSettingCollection != null)
            {
                m_tempSettingCollection.Clear();
            }

            if (m_chartSettingCollection != null)
            {
                m_chartSettingCollection.Clear();
            }
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the three sections from where the reader stands, each through its own subtree
        /// reader. Closing a subtree reader leaves the outer reader on that section's end tag, so
        /// the outer loop carries on with the next node.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            //Perform a more robust xml reading to go to the element if the XmlReader
            //is not at the staring node
            if (reader.MoveToContent() != XmlNodeType.Element)
            {
                // If no ChartSettings element follows, the reader ends at the end of input, the
                // loop below is skipped and only the empty merge runs.
                reader.ReadToFollowing(CHART_SETTINGS);
            }

            if (reader.MoveToContent() == XmlNodeType.Element)
            {
                // After each node the outer reader advances until it sits on
                // ThresholdDataCollection or AnalysisScreenSettings, which is left for the caller,
                // or until the input ends; every node visited passes the switch, and unknown names
                // are logged.
                do
                {
                    switch (reader.LocalName)
                    {
                        // These names also end the loop through its exit condition; listing them
                        // here keeps them out of the log when the reader starts on one.
                        case THRESHOLD_DATA_COLLECTION:
                        case ANALYSIS_SCREEN_SETTINGS:
                            break;

                        /// For AM3, AM4
                        case CHART_SETTINGS:
                            // Each ChartSetting read here is kept under its key, and the merge at
                            // the end adds it to the Experiment view.
                            m_tempSettingCollection = new Dictionary<ChartSettingKey, ChartSetting>();
                            // The subtree reader is confined to this element; its first Read moves
                            // onto the ChartSettings element itself.
                            XmlReader settingsReader = reader.ReadSubtree();
                            settingsReader.Read();

                            do
                            {
                                if (settingsReader.MoveToContent() == XmlNodeType.Element)
                                {
                                    switch (settingsReader.LocalName)
                                    {
                                        case CHART_SETTING:
                                            // The key is unknown until the setting reads itself,
                                            // so it starts as None and is stored under the
                                            // ChartKey it ends up with; a later ChartSetting with
                                            // the same key replaces an earlier one.
                                            ChartSetting chartSetting = new ChartSetting(ChartSettingKey.None);
                                            chartSetting.ReadXml(settingsReader);
                                            m_tempSettingCollection[chartSetting.ChartKey] = chartSetting;
                                            break;
                                    }
                                }
                            }
                            while (settingsReader.Read());

                            settingsReader.Close();
                            break;

                        /// For AM5
                        case ANALYSIS_CHART_SETTINGS:
                            // This replaces the whole mode-keyed map, so settings the collection
                            // held before, including defaults added by lookups, are discarded.
                            m_chartSettingCollection = new Dictionary<AnalysisMode,
                                IDictionary<string, IDictionary<ChartSettingKey, ChartSetting>>>();
                            XmlReader analysisSettingsReader = reader.ReadSubtree();
                            // The first Read lands on the AnalysisChartSettings element; the
                            // loop's Read then steps into its children.
                            analysisSettingsReader.Read();
                            while (analysisSettingsReader.Read())
                            {
                                if (analysisSettingsReader.MoveToContent() == XmlNodeType.Element)
                                {
                                    switch (analysisSettingsReader.LocalName)
                                    {
                                        case ANALYSIS_CHART_SETTING:
                                            // Enum.Parse throws if the attribute is missing or
                                            // names no member, which aborts the whole read; a
                                            // missing SubKey attribute yields null, which then
                                            // fails as a dictionary key.
                                            AnalysisMode analysisMode = (AnalysisMode)Enum.Parse(
                                                typeof(AnalysisMode), analysisSettingsReader[ANALYSIS_MODE]);
                                            ChartSettingKey chartSettingKey = (ChartSettingKey)Enum.Parse(
                                                typeof(ChartSettingKey), analysisSettingsReader[CHART_SETTING_KEY]);
                                            string subKey = analysisSettingsReader[SUB_KEY];

                                            // A self-closing entry adds nothing; otherwise the
                                            // first ChartSetting descendant is read into the
                                            // setting found or created for this mode, sub key and
                                            // chart key.
                                            if (!analysisSettingsReader.IsEmptyElement)
                                            {
                                                if (analysisSettingsReader.ReadToDescendant(CHART_SETTING))
                                                {
                                                    GetChartSetting(analysisMode,
                                                        subKey,
                                                        chartSettingKey)
                                                        .ReadXml(analysisSettingsReader);
                                                    //Need to ensure all keys are having horizontal and auto spec line lists
                                                    //In xml file legend is seen in Amplification Curve and Amp Base Corrected
                                                    CopyLegendList(analysisMode, subKey, chartSettingKey);

                                                }
                                            }
                                            break;

                                        default:
                                            //Ignore unidentified nodes
                                            ReadXmlError.LogUnexpectedNode(CHART_SETTING_COLLECTION_CS, analysisSettingsReader.Name);
                                            break;
                                    };
                                }
                            }

                            analysisSettingsReader.Close();
                            break;

                        case MULTI_EXPERIMENTS_TRACES_SETTINGS:
                            XmlReader multiExperimentReader = reader.ReadSubtree();
                            multiExperimentReader.Read();

                            // Replaced before reading so earlier trace settings do not mix with
                            // the file's.
                            m_multiExperimentsTracesSetting = new Dictionary<Plots, MultiExperimentsTracesSetting>();
                            if (!multiExperimentReader.IsEmptyElement)
                            {
                                if (multiExperimentReader.ReadToDescendant(MULTI_EXPERIMENTS_TRACES_SETTING))
                                {
                                    do
                                    {
                                        Plots plotKey = (Plots)Enum.Parse(typeof(Plots),
                                            multiExperimentReader[PLOT]);
                                        // Add throws ArgumentException if two entries name the
                                        // same Plot.
                                        m_multiExperimentsTracesSetting.Add(plotKey,
                                            new MultiExperimentsTracesSetting());
                                        m_multiExperimentsTracesSetting[plotKey].ReadXml(
                                            multiExperimentReader);
                                    } while (multiExperimentReader.ReadToNextSibling(
                                        MULTI_EXPERIMENTS_TRACES_SETTING));
                                }
                            }

                            multiExperimentReader.Close();
                            break;

                        default:
                            //Ignore unidentified nodes
                            ReadXmlError.LogUnexpectedNode(CHART_SETTING_COLLECTION_CS, reader.Name);
                            break;
                    }
                }
                //For AMII we need to stay read till "ThresholdDataCollection" appears 
                while (!(reader.LocalName == THRESHOLD_DATA_COLLECTION) && !(reader.LocalName == ANALYSIS_SCREEN_SETTINGS) && reader.Read());
            }

            //Merge the old chart settings so that upgraded experiments load:
            foreach (ChartSettingKey chartSettingKey in m_tempSettingCollection.Keys)
            {
                // Nothing is replaced here, so for a key present in both layouts the Experiment
                // entry from AnalysisChartSettings wins. For example, a file with a flat
                // AmplificationPlot and an Experiment AmplificationPlot entry keeps the latter; a
                // file with only the flat one gets it under Experiment and the empty sub key.
                AddChartSetting(AnalysisMode.Experiment, string.Empty,
                    chartSettingKey, m_tempSettingCollection[chartSettingKey]);
            }
            // Cleared after the merge, so the staging map is empty again once ReadXml returns.
            m_tempSettingCollection.Clear();
        }

        /// <summary>
        /// Writes the sections in the order ReadXml accepts: first the staging map under
        /// ChartSettings, then one AnalysisChartSetting per mode, sub key and chart key, then one
        /// trace entry per plot. WriteFullEndElement writes explicit end tags even for empty
        /// sections, so the reader sees them as elements that are not self-closing and have no
        /// children.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            //Write old chart settings first so that if this save experiment file is
            //opened with older versions k of the software, they can read the chart settings
            //from the experiment file.
            writer.WriteStartElement(CHART_SETTINGS);
            foreach (ChartSetting chartSetting in m_tempSettingCollection.Values)
            {
                chartSetting.WriteXml(writer);
            }
            writer.WriteFullEndElement();

            //Write based on analysis mode.
            writer.WriteStartElement(ANALYSIS_CHART_SETTINGS);
            foreach (AnalysisMode analysisMode in m_chartSettingCollection.Keys)
            {
                foreach (string subKey in m_chartSettingCollection[analysisMode].Keys)
                {
                    foreach (ChartSettingKey chartSettingKey in m_chartSettingCollection[analysisMode][subKey].Keys)
                    {
                        writer.WriteStartElement(ANALYSIS_CHART_SETTING);
                        writer.WriteAttributeString(ANALYSIS_MODE, analysisMode.ToString());
                        writer.WriteAttributeString(CHART_SETTING_KEY, chartSettingKey.ToString());
                        // SubKey is written even when empty, so Experiment entries read back with
                        // the empty string and land in the slot the single-key indexer uses.
                        writer.WriteAttributeString(SUB_KEY, subKey);
                        m_chartSettingCollection[analysisMode][subKey][chartSettingKey].WriteXml(writer);
                        writer.WriteFullEndElement();
                    }
                }
            }
            writer.WriteFullEndElement();

            writer.WriteStartElement(MULTI_EXPERIMENTS_TRACES_SETTINGS);
            // A Dictionary enumerates Keys and Values in matching order, so ElementAt(i) on each
            // yields the same pair.
            for (int i = 0; i < m_multiExperimentsTracesSetting.Count; i++)
            {
                writer.WriteStartElement(MULTI_EXPERIMENTS_TRACES_SETTING);
                writer.WriteAttributeString(PLOT,
                    m_multiExperimentsTracesSetting.Keys.ElementAt(i).ToString());
                m_multiExperimentsTracesSetting.Values.ElementAt(i).WriteXml(writer);
                writer.WriteFullEndElement();
            }

            writer.WriteFullEndElement();
        }

        #endregion
        #region CopytLegend to all setting keys

        /// <summary>
        /// Acts only for AmplificationPlot: its legend entries replace those of the
        /// baseline-corrected amplification and melt-curve settings in the same mode and sub key,
        /// as the same LegendListInfo objects rather than copies. Targets absent at the time of the
        /// call are skipped, so during ReadXml only those read before AmplificationPlot are
        /// updated. The mode, the sub key and the AmplificationPlot entry must already exist, or an
        /// indexer throws KeyNotFoundException.
        /// </summary>
        public void CopyLegendList(AnalysisMode analysisMode, string subKey, ChartSettingKey chartSettingKey)
        {
            if (chartSettingKey == ChartSettingKey.AmplificationPlot)
            {
                if ((m_chartSettingCollection[analysisMode][subKey].ContainsKey(ChartSettingKey.Amplification_Baseline_Corrected)) &&
                    (m_chartSettingCollection[analysisMode][subKey][ChartSettingKey.AmplificationPlot].LegendList != null))
                {
                    if ((m_chartSettingCollection[analysisMode][subKey][ChartSettingKey.Amplification_Baseline_Corrected].LegendList.Count > 0)
                        || (m_chartSettingCollection[analysisMode][subKey][ChartSettingKey.Amplification_Baseline_Corrected].LegendList != null))
                    {
                        m_chartSettingCollection[analysisMode][subKey][ChartSettingKey.Amplification_Baseline_Corrected].LegendList.Clear();
                    }
                    foreach (LegendListInfo legendListInfo in m_chartSettingCollection[analysisMode][subKey][ChartSettingKey.AmplificationPlot].LegendList)
                    {
                        m_chartSettingCollection[analysisMode][subKey][ChartSettingKey.Amplification_Baseline_Corrected].LegendList.Add(legendListInfo);
                    }
                }
                if ((m_chartSettingCollection[analysisMode][subKey].ContainsKey(ChartSettingKey.MeltCurve)) &&
                    (m_chartSettingCollection[analysisMode][subKey].ContainsKey(ChartSettingKey.AmplificationPlot)) &&
                    (m_chartSettingCollection[analysisMode][subKey][ChartSettingKey.AmplificationPlot].LegendList != null))
                {
                    if ((m_chartSettingCollection[analysisMode][subKey][ChartSettingKey.MeltCurve].LegendList.Count> 0)
                        || (m_chartSettingCollection[analysisMode][subKey][ChartSettingKey.MeltCurve].LegendList != null))
                    {
                        m_chartSettingCollection[analysisMode][subKey][ChartSettingKey.MeltCurve].LegendList.Clear();
                    }
                    foreach (LegendListInfo legendListInfo in m_chartSettingCollection[analysisMode][subKey][ChartSettingKey.AmplificationPlot].LegendList)
                    {
                        m_chartSettingCollection[analysisMode][subKey][ChartSettingKey.MeltCurve].LegendList.Add(legendListInfo);
                    }
                }
            }
        }

        #endregion CopytLegend to all setting keys

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Manage memory here and not in the background thread since this method runs on UI thread.
        /// </summary>
        /// <param name="disposing"></param>
        protected void Dispose(bool disposing)
        {
            // Only the staging and mode-keyed maps are cleared and set to null; the trace settings
            // map is left as it is.
            if (disposing)
            {
                if (m_tempSettingCollection != null)
                {
                    m_tempSettingCollection.Clear();
                    m_tempSettingCollection = null;
                }
                if (m_chartSettingCollection != null)
                {
                    m_chartSettingCollection.Clear();
                    m_chartSettingCollection = null;
                }
            }
        }
        #endregion
    }
}
