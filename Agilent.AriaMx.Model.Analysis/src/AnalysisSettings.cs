/*
 * Holds a plate's analysis configuration: analysis criteria, chart settings, threshold
 * fluorescence records and HRM calibration data. It keeps the criteria in step with the plate
 * setup by handling the protocol's element-changed events. ReadXml scans the stream for criteria,
 * chart settings and threshold collections, and merges threshold records into the current
 * collection while dropping those the comparer judges equal. WriteXml writes the criteria, an
 * empty chart-settings element and the distinct threshold records. Dispose and Reset both release
 * the children, but Reset puts a new empty collection and new chart settings in their place so the
 * object stays usable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Agilent.AriaMx.ModelNew;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Model.Analysis
{
    public class AnalysisSettings : MajorScreenModel, IXmlSerializable, IDisposable
    {
        public const string ANALYSIS_FILENAME = "Analysis.xml";
        public const string THRESHOLD_DATA = "ThresholdData";
        const string ANALYSIS_CRITERIA = "AnalysisCriteria";
        private const string CHART_SETTINGS = "ChartSettings";
        public const string THRESHOLD_DATA_COLLECTION = "ThresholdDataCollection";
        public const string ANALYSIS_SETTINGS_KEY = "AnalysisSettings";

        private PlateSetupScreenModel m_plateSetupScreenModel;
        public HRMCalibrationPlateData HRMCalibrationData { get; set; }
        private ObservableCollection<ThresholdFluorescenceControlData> m_thresholdFluorescenceDataCollection;

        public AnalysisSettings()
            : base()
        {
            AnalysisCriteria = new AnalysisCriteria();

            m_thresholdFluorescenceDataCollection = new ObservableCollection<ThresholdFluorescenceControlData>();

            ChartSettings = new ChartSettingCollection();
        }

        /// <summary>
        /// The handler is detached from the old protocol before the new model is attached, so a
        /// replaced plate setup no longer drives this instance and the handler is not attached
        /// twice; assigning null only detaches.
        /// </summary>
        public PlateSetupScreenModel PlateSetupScreenModel
        {
            get
            {
                return m_plateSetupScreenModel;
            }
            set
            {
                if (m_plateSetupScreenModel != null && m_plateSetupScreenModel.PlateProtocol != null)
                {
                    m_plateSetupScreenModel.PlateProtocol.ElementChanged -= new EventHandler<ElementChangedEventArgs>(PlateProtocol_ElementChanged);
                }
                m_plateSetupScreenModel = value;
                if (m_plateSetupScreenModel != null)
                {
                    // A non-null model must have a non-null PlateProtocol here.
                    m_plateSetupScreenModel.PlateProtocol.ElementChanged += new EventHandler<ElementChangedEventArgs>(PlateProtocol_ElementChanged);
                }
            }
        }

        public IAnalysisCriteria AnalysisCriteria { get; private set; }

        public ChartSettingCollection ChartSettings { get; private set; }

        public ObservableCollection<ThresholdFluorescenceControlData> ThresholdFluorescenceDataCollection
        {
            get
            {
                return m_thresholdFluorescenceDataCollection;
            }
            set
            {
                // Replacing the collection changes which one ReadXml merges into and WriteXml
                // writes from.
                if (m_thresholdFluorescenceDataCollection != value)
                    m_thresholdFluorescenceDataCollection = value;
            }
        }

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            ThresholdFluorescenceControlDataComparer comparer = null;
            ThresholdFluorescenceControlData thresholdControlData = null;
            // Every node in the stream is visited; the default case does not consume the element,
            // so child elements of an unknown element are also visited and logged if unknown.
            while (reader.Read())
            {
                if (reader.MoveToContent() == XmlNodeType.Element)
                {
                    #region

                    switch (reader.LocalName)
                    {
                        case ANALYSIS_CRITERIA:
                            {
                                ((AnalysisCriteria)AnalysisCriteria).ReadXml(reader);
                            }
                            break;
                        case CHART_SETTINGS:
                            {
                                ChartSettings.ReadXml(reader);
                                // After the chart settings are read, threshold records are also
                                // looked for in the subtree at the reader's current position.
                                ThresholdDataCollectionSwitchCase(reader, comparer, thresholdControlData);
                            }
                            break;
                        case THRESHOLD_DATA_COLLECTION:
                            ThresholdDataCollectionSwitchCase(reader, comparer, thresholdControlData);
                            break;
                        default:
                            {
                                ReadXmlError.LogUnexpectedNode("AnalysisSettings.cs", reader.Name);
                            }
                            break;

                    }
                    #endregion
                }
            }
        }

        public void ThresholdDataCollectionSwitchCase(XmlReader reader, ThresholdFluorescenceControlDataComparer comparer, ThresholdFluorescenceControlData thresholdControlData)
        {
            // The subtree reader is confined to the current element; closing it at the end moves
            // the outer reader to the end of that element so the outer loop continues after it.
            XmlReader subReader = reader.ReadSubtree();
            subReader.Read();
            // An empty element or one with no ThresholdData descendant leaves the collection
            // unchanged.
            if (!subReader.IsEmptyElement && subReader.ReadToDescendant(THRESHOLD_DATA))
            {
                comparer = new ThresholdFluorescenceControlDataComparer();
                do
                {
                    thresholdControlData = new ThresholdFluorescenceControlData();
                    thresholdControlData.ReadXml(subReader);
                    // Records are merged rather than replaced, so reading the same data twice adds
                    // nothing; when the comparer finds a match, the record already in the
                    // collection is kept.
                    if (!m_thresholdFluorescenceDataCollection.Contains(thresholdControlData, comparer))
                    {
                        m_thresholdFluorescenceDataCollection.Add(thresholdControlData);
                    }
                }
                while (subReader.ReadToNextSibling(THRESHOLD_DATA));
            }
            subReader.Close();
        }

        /// <summary>
        /// No wrapping element is written here; the caller supplies it, and the chart settings
        /// element is always empty, so chart contents are not saved by this method.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            ((AnalysisCriteria)AnalysisCriteria).WriteXml(writer);

            writer.WriteStartElement(CHART_SETTINGS);
            writer.WriteFullEndElement();
            writer.WriteStartElement(THRESHOLD_DATA_COLLECTION);

            // Distinct keeps the first of each group the comparer judges equal, in collection
            // order.
            IEnumerable<ThresholdFluorescenceControlData> distinctItems =
                m_thresholdFluorescenceDataCollection.Distinct(new ThresholdFluorescenceControlDataComparer());
            foreach (ThresholdFluorescenceControlData thresholdControlData in distinctItems)
            {
                thresholdControlData.WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (AnalysisCriteria != null)
                {
                    AnalysisCriteria.Dispose();
                    AnalysisCriteria = null;
                }
                if (m_thresholdFluorescenceDataCollection != null)
                {
                    m_thresholdFluorescenceDataCollection.Clear();
                    m_thresholdFluorescenceDataCollection = null;
                }

                if (ChartSettings != null)
                {
                    ChartSettings.Dispose();
                    ChartSettings = null;
                }

                // Going through the property setter detaches the element-changed handler from the
                // plate protocol.
                PlateSetupScreenModel = null;
            }
        }

        /// <summary>
        /// The criteria are reset in place, but the collection and chart settings are replaced, so
        /// code holding the old collection will not see later reads; the plate setup subscription
        /// is kept.
        /// </summary>
        public void Reset()
        {
            if (AnalysisCriteria != null)
            {
                AnalysisCriteria.Reset();
            }

            if (m_thresholdFluorescenceDataCollection != null)
            {
                m_thresholdFluorescenceDataCollection.Clear();

                m_thresholdFluorescenceDataCollection = null;
            }

            if (ChartSettings != null)
            {
                ChartSettings.CleanUpChartSettings();
                ChartSettings = null;
            }

            m_thresholdFluorescenceDataCollection = new ObservableCollection<ThresholdFluorescenceControlData>();

            ChartSettings = new ChartSettingCollection();

        }

        /// <summary>
        /// A grid resize regenerates baseline correction data from the protocol's current width and
        /// height and the resize's start indices and new size. A well change rechecks the filter
        /// set only when the well change was caused by an optical path change that was itself
        /// caused by a change of assigned dye name.
        /// </summary>
        void PlateProtocol_ElementChanged(object sender, ElementChangedEventArgs e)
        {
            if (e is GridSizeChangedEventArgs)
            {
                GridSizeChangedEventArgs gseArgs = e as GridSizeChangedEventArgs;
                AnalysisCriteria.RegenerateBaselineCorrectionData(PlateSetupScreenModel.PlateProtocol.Width,
                                PlateSetupScreenModel.PlateProtocol.Height, gseArgs.StartWidthIndex, gseArgs.StartHeightIndex, gseArgs.NewWidth, gseArgs.NewHeight);

            }

            else if (e is ItemChangedEventArgs<IPlateProtocolWell>)
            {
                ItemChangedEventArgs<IPlateProtocolWell> wellChangeEvent = (ItemChangedEventArgs<IPlateProtocolWell>)e;

                // The exact-type comparison means a subclass of the optical path change args does
                // not match.
                if (wellChangeEvent != null && wellChangeEvent.CauseEventArgs.GetType().Equals(typeof(ItemChangedEventArgs<IPlateProtocolOpticalPath>)))
                {
                    AssignedDyeNameChangedEventArgs dyeArg = ((ItemChangedEventArgs<IPlateProtocolOpticalPath>)wellChangeEvent.CauseEventArgs).CauseEventArgs as AssignedDyeNameChangedEventArgs;
                    if (dyeArg != null)
                    {
                        AnalysisCriteria.CheckFilterSetInPlateSetup(PlateSetupScreenModel.PlateProtocol, false);
                    }

                }
            }
        }

        #endregion
    }
}
