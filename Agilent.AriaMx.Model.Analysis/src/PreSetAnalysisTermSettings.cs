/*
 * Holds a preset of analysis settings and saves and loads it as XML: flags for new and opened
 * experiments, replicates, smoothing and baseline, a background cycle range, a sigma multiplier
 * and baseline correction cycles per well and optical path. The constructor fills in defaults and
 * builds a baseline correction plate sized from the plate dimensions. ReadXml then overwrites the
 * fields in place and fills that existing plate, so the plate must already exist with the right
 * size. WriteXml and ReadXml share the element names and the Value attribute. DeepCopy pairs a
 * memberwise clone with a fresh baseline plate from GetcopyOfBaselineCorrectionData.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using System.Globalization;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// Holds all PreSet settings, to be saved in xml 
    /// </summary>
    public class PreSetAnalysisTermSettings : IXmlSerializable
    {
        /// <summary>
        /// Element names shared by WriteXml and ReadXml. Renaming one means an older file's element
        /// is only logged as unexpected and its setting keeps the default.
        /// </summary>
        private const string ANALYSIS_CRITERIA = "AnalysisCriteria";
        private const string APPLY_NEW_EXPERIMENTS = "ApplyOnNewExperiments";
        private const string APPLY_OPENED_EXPERIMENTS = "ApplyOnOpenedExperiments";
        private const string USE_REPLICATES = "UseReplicates";


        private const string BACKGROUND_THRESHOLD_START_CYCLE = "BackgroundThresholdStartCycle";
        private const string BACKGROUND_THRESHOLD_END_CYCLE = "BackgroundThresholdEndCycle";
        private const string SIGMA_MULTIPLIER = "SigmaMultiplier";
        private const string BASELINE_CORRECTION_DATA = "BaselineCorrectionData";

        private const string USE_SMOOTHING_SAVITZKY_GOLAY = "UseSavitzkyGolaySmoothing";
        private const string USE_SMOOTHING = "UseSmoothing";
        private const string USE_BASELINE = "UseBaseline";
        private const string SAVITZKY_GOLAY_POINT = "SavitzkyGolayPoint";

        public const string KEY = "Key";
        /// <summary>
        /// Attribute that carries each scalar setting's value on its own element.
        /// </summary>
        public const string VALUE = "Value";

        private bool m_applySetOnNewExperiments;
        private bool m_applySetOnOpenedExperiments;

        private int m_backgroundThresholdStartCycle;
        private int m_backgroundThresholdEndCycle;
        private double m_sigmaMultiplier;
        private bool m_useReplicates;
        /// <summary>
        /// Plate of wells, each holding one baseline correction entry per optical path. ReadXml
        /// fills it in place, and WriteXml emits it in well order and then path order.
        /// </summary>
        private Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>> m_baselineCorrectionData; //data 
        /// <summary>
        /// Holds the plate most recently built by GetcopyOfBaselineCorrectionData. Each call to
        /// that method replaces it, and it stays null until the first call.
        /// </summary>
        private Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>> m_copyOfBaselineCorrectionData; //data 
        private bool m_useSmoothing;
        private bool m_useBaseline;
        private bool m_useSmoothingSavitzkyGolay;
        private int m_savitzky_Golay_Point;

        /// <summary>
        /// Creates empty PreSet Settings
        /// </summary>
        public PreSetAnalysisTermSettings()
        {
            Initialization();
        }

        public bool ApplySetOnNewExperiments
        {
            get { return m_applySetOnNewExperiments; }
            set
            {
                if (value != m_applySetOnNewExperiments)
                {
                    m_applySetOnNewExperiments = value;
                }
            }
        }

        public bool ApplySetOnOpenedExperiments
        {
            get { return m_applySetOnOpenedExperiments; }
            set
            {
                if (value != m_applySetOnOpenedExperiments)
                {
                    m_applySetOnOpenedExperiments = value;
                }
            }
        }

        /// <summary>
        /// whether to use replicates checkbox
        /// </summary>
        public bool UseReplicates
        {
            get { return m_useReplicates; }
            set
            {
                if (value != m_useReplicates)
                {
                    m_useReplicates = value;
                }
            }
        }

        /// <summary>
        /// whether to perform Analysis smoothing
        /// </summary>
        public bool UseSmoothing
        {
            get { return m_useSmoothing; }
            set
            {
                if (value != m_useSmoothing)
                {
                    m_useSmoothing = value;
                }
            }
        }
        /// <summary>
        /// whether to perform Analysis BaseLine
        /// </summary>
        public bool UseBaseline
        {
            get { return m_useBaseline; }
            set
            {
                if (value != m_useBaseline)
                {
                    m_useBaseline = value;
                }
            }
        }

        public int BackgroundThresholdStartCycle
        {
            get
            {
                return m_backgroundThresholdStartCycle;
            }
            set
            {
                if (m_backgroundThresholdStartCycle == value)
                    return;
                m_backgroundThresholdStartCycle = value;
            }
        }

        public int BackgroundThresholdEndCycle
        {
            get
            {
                return m_backgroundThresholdEndCycle;
            }
            set
            {
                if (m_backgroundThresholdEndCycle == value)
                    return;
                m_backgroundThresholdEndCycle = value;
            }
        }

        /// <summary>
        /// Variable to store the term multiplier value for analysis terms
        /// </summary>
        public double SigmaMultiplier
        {
            get
            {
                return m_sigmaMultiplier;
            }
            set
            {
                if (m_sigmaMultiplier == value)
                    return;
                m_sigmaMultiplier = value;
            }
        }
      
        /// <summary>
        /// Baseline correction cycles per well and optical path
        /// </summary>
        public Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>> BaselineCorrectionData
        {
            get
            {
                return m_baselineCorrectionData;
            }
            set
            {
                if (m_baselineCorrectionData == value)
                    return;
                m_baselineCorrectionData = value;
            }
        }
        public Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>> CopyOfBaselineCorrectionData
        {
            get
            {
                return m_copyOfBaselineCorrectionData;
            }
            set
            {
                if (m_copyOfBaselineCorrectionData == value)
                    return;
                m_copyOfBaselineCorrectionData = value;
            }
        }

        /// <summary>
        /// Builds a fresh default plate and copies each source entry's StartCycle and EndCycle into
        /// it, marking the entry IsFromAnalysisTemplate. Adaptive cycles are not copied and keep
        /// the values of a new entry. The loops run over the source's counts, so the source must
        /// have no more wells or paths than a freshly generated plate. The result also becomes
        /// CopyOfBaselineCorrectionData.
        /// </summary>
        public Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>> GetcopyOfBaselineCorrectionData()
        {
            //Deep copy      
            m_copyOfBaselineCorrectionData = GenerateDefaultBaselineCorrectionData();
            
                for (int i = 0; i < m_baselineCorrectionData.ElementCount; i++)// plate
                {
                    for (int j = 0; j < m_baselineCorrectionData[i].OpticalPathCount; j++)// list
                {
                    m_copyOfBaselineCorrectionData[i][j].IsFromAnalysisTemplate = true;
                    m_copyOfBaselineCorrectionData[i][j].EndCycle = m_baselineCorrectionData[i][j].EndCycle;
                    m_copyOfBaselineCorrectionData[i][j].StartCycle = m_baselineCorrectionData[i][j].StartCycle;

                }
            }
            
            return m_copyOfBaselineCorrectionData;
        }
       
        public int SavitzkyGolaySmoothingPoint
        {
            get
            {
                return m_savitzky_Golay_Point;
            }
            set
            {
                if (m_savitzky_Golay_Point == value)
                    return;
                m_savitzky_Golay_Point = value;
            }
        }


        /// <summary>
        /// whether to perform Analysis Savitzky Golay smoothing
        /// </summary>
        public bool SmoothingSavitzkyGolay
        {
            get { return m_useSmoothingSavitzkyGolay; }
            set
            {
                if (value != m_useSmoothingSavitzkyGolay)
                {
                    m_useSmoothingSavitzkyGolay = value;
                }
            }
        }

        /// <summary>
        /// These defaults stay in effect for any setting whose element is absent from the XML,
        /// because ReadXml only assigns fields whose elements it meets. For example, a file without
        /// SigmaMultiplier loads with 10.
        /// </summary>
        private void Initialization()
        {
            m_applySetOnNewExperiments = false;
            m_applySetOnOpenedExperiments = false;
            m_backgroundThresholdStartCycle = 5;
            m_backgroundThresholdEndCycle = 9;
            m_sigmaMultiplier = 10;
            m_useSmoothingSavitzkyGolay = true;
            m_useReplicates = true;
            m_savitzky_Golay_Point = 9;
            m_useSmoothing = true;
            m_useBaseline = false;   
            // DefaultGenerateAction is an instance field initializer, which runs before the
            // constructor body, so it is already set when this runs.
            m_baselineCorrectionData = GenerateDefaultBaselineCorrectionData();

            
        }
        #region IClonable Members
        /// <summary>
        /// Create a copy of this object
        /// </summary>
        public PreSetAnalysisTermSettings DeepCopy()
        {
            // MemberwiseClone copies the scalar settings but leaves both plate fields of the clone
            // pointing at this object's plates. The baseline plate is therefore replaced on the
            // next line. The clone's CopyOfBaselineCorrectionData still refers to this object's
            // earlier copy plate.
            PreSetAnalysisTermSettings copyPreSetSetting = (PreSetAnalysisTermSettings)this.MemberwiseClone();
            // GetcopyOfBaselineCorrectionData also stores the new plate in this object's
            // CopyOfBaselineCorrectionData. Afterwards that property and the clone's
            // BaselineCorrectionData refer to the same plate.
            copyPreSetSetting.BaselineCorrectionData = this.GetcopyOfBaselineCorrectionData();
            return copyPreSetSetting;
        }

        #endregion

        /// <summary>
        /// Uses the load width and height when both are nonzero, otherwise the default width and
        /// height for both. For example, a load height of 8 with a load width of 0 falls back to
        /// the defaults for both dimensions. Each well's optical path list comes from
        /// DefaultGenerateAction.
        /// </summary>
        public Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>> GenerateDefaultBaselineCorrectionData()
        {
            Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>> baselineCorrectionDefaultList = new Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>>();
            var defaultWidth = ModelNew.Generic.Plate.Plate<object>.DefaultPlateWidth;
            var defaultHeight = ModelNew.Generic.Plate.Plate<object>.DefaultPlateHeight;
            if (ModelNew.Generic.Plate.Plate<object>.LoadPlateHeight != 0 &&
                ModelNew.Generic.Plate.Plate<object>.LoadPlateWidth != 0)
            {
                defaultWidth = ModelNew.Generic.Plate.Plate<object>.LoadPlateWidth;
                defaultHeight = ModelNew.Generic.Plate.Plate<object>.LoadPlateHeight;
            }
            baselineCorrectionDefaultList.InitializeDefault(DefaultGenerateAction);
            baselineCorrectionDefaultList.SetWidth(defaultWidth);
            baselineCorrectionDefaultList.SetHeight(defaultHeight);
            return baselineCorrectionDefaultList;
        }

        /// <summary>
        /// Returns true only on the closing AnalysisCriteria tag. In that case it also reads past
        /// the tag, so the caller's reader sits on the next node.
        /// </summary>
        private bool IsAnalysisCriteriaEndElement(XmlReader reader)
        {
            if ((reader.NodeType == XmlNodeType.EndElement) && (reader.LocalName == ANALYSIS_CRITERIA))
            {
                reader.Read();
                return true;
            }
            return false;
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        ///  xml reader
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            try
            {
                // Reads up to the closing AnalysisCriteria tag, and past the closing tag of the
                // surrounding element when there is one. Unknown elements are only logged.
                bool isWrapped = reader.MoveToContent() == XmlNodeType.Element && reader.LocalName != ANALYSIS_CRITERIA;
                // Each pass advances one node, and MoveToContent skips whitespace and comments, so
                // only elements and end tags are examined.
                while (reader.Read())
                {
                    reader.MoveToContent();
                    if (IsAnalysisCriteriaEndElement(reader))
                    {
                        // The closing AnalysisCriteria has already been consumed, so the end tag
                        // of the enclosing element is read too, leaving the reader after this
                        // object's XML.
                        if (isWrapped && reader.MoveToContent() == XmlNodeType.EndElement)
                            reader.ReadEndElement();
                        break;
                    }
                    if (reader.MoveToContent() == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            // Met only when the input is wrapped; the start tag itself carries no
                            // data.
                            case ANALYSIS_CRITERIA:
                                break;

                            case APPLY_NEW_EXPERIMENTS:
                                // reader[VALUE] reads the attribute without moving the reader.
                                // Convert.ToBoolean accepts the True/False text that WriteXml
                                // produces and returns false for a missing attribute. Any other
                                // text throws, which ends the read through the catch below.
                                m_applySetOnNewExperiments = Convert.ToBoolean(reader[VALUE]);
                                break;
                            case APPLY_OPENED_EXPERIMENTS:
                                m_applySetOnOpenedExperiments = Convert.ToBoolean(reader[VALUE]);
                                break;
                            case BACKGROUND_THRESHOLD_START_CYCLE:
                                // Cycles are parsed with the invariant culture to match how
                                // WriteXml formats them; a missing attribute yields 0.
                                m_backgroundThresholdStartCycle = Convert.ToInt32(reader[VALUE], CultureInfo.InvariantCulture);
                                break;
                            case BACKGROUND_THRESHOLD_END_CYCLE:
                                m_backgroundThresholdEndCycle = Convert.ToInt32(reader[VALUE], CultureInfo.InvariantCulture);
                                break;
                            case USE_SMOOTHING:
                                m_useSmoothing = Convert.ToBoolean(reader[VALUE]);
                                break;

                            case USE_BASELINE:
                                m_useBaseline = Convert.ToBoolean(reader[VALUE]);
                                break;
                            case SIGMA_MULTIPLIER:
                                // Parsed with the invariant culture, so text such as 10.5 reads
                                // back the same whatever the machine's decimal separator.
                                m_sigmaMultiplier = Convert.ToDouble(reader[VALUE], CultureInfo.InvariantCulture);
                                break;
                            case USE_SMOOTHING_SAVITZKY_GOLAY:
                                m_useSmoothingSavitzkyGolay = Convert.ToBoolean(reader[VALUE]);
                                break;

                            case SAVITZKY_GOLAY_POINT:
                                m_savitzky_Golay_Point = Convert.ToInt32(reader[VALUE]);
                                break;

                            case USE_REPLICATES:
                                m_useReplicates = Convert.ToBoolean(reader[VALUE]);
                                break;

                            case BASELINE_CORRECTION_DATA:
                                // How many wells and paths are read comes from the existing plate,
                                // not from the XML, so the plate must already match the saved
                                // layout. Each ReadToFollowing searches forward in document order
                                // for the next element of that name.
                                int plate = 0;
                                while (plate < m_baselineCorrectionData.ElementCount)
                                {
                                    OpticalPathList<IAnalysisCriteriaBaselineCorrectionData> baselineCorrectionDataPlate;
                                    baselineCorrectionDataPlate = null;
                                    baselineCorrectionDataPlate = m_baselineCorrectionData[plate];
                                    if (reader.MoveToContent() == XmlNodeType.Element)
                                    {
                                        // Positions the reader on the next well's OpticalPathList.
                                        // If none follows, the reader ends at the end of the input
                                        // and the remaining wells keep their current values.
                                        if (reader.ReadToFollowing("OpticalPathList"))
                                        {
                                            for (int pathIndex = 0; pathIndex < baselineCorrectionDataPlate.ElementCount; pathIndex++)
                                            {
                                                if (reader.MoveToContent() == XmlNodeType.Element)
                                                {
                                                    if (reader.ReadToFollowing("OpticalPath"))
                                                    {
                                                        // The attributes are read while the reader sits on
                                                        // the OpticalPath element, and each value lands on
                                                        // the path index at the same position it was written
                                                        // from.
                                                        baselineCorrectionDataPlate[pathIndex].AdaptiveEndCycle = Convert.ToInt32(reader["AdaptiveEndCycle"], CultureInfo.InvariantCulture);
                                                        baselineCorrectionDataPlate[pathIndex].AdaptiveStartCycle = Convert.ToInt32(reader["AdaptiveStartCycle"], CultureInfo.InvariantCulture);
                                                        baselineCorrectionDataPlate[pathIndex].EndCycle = Convert.ToInt32(reader["EndCycle"], CultureInfo.InvariantCulture);
                                                        baselineCorrectionDataPlate[pathIndex].StartCycle = Convert.ToInt32(reader["StartCycle"], CultureInfo.InvariantCulture);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    plate++;
                                }
                                // After the last path the reader stays on that OpticalPath
                                // element. The outer loop then passes the list end tags, which are
                                // not elements and are ignored.
                                break;
                            default:
                                // Any other element is logged and skipped without stopping the
                                // read.
                                ReadXmlError.LogUnexpectedNode("PreSetAnalysisTermSettings.cs", reader.Name);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A parse failure stops the read at that point and is logged rather than rethrown.
                // Fields already read keep their new values, and the rest keep their previous
                // ones.
                Logger.Log(ex);
            }
        }


        public void WriteXml(XmlWriter writer)
        {
            // Writes its own AnalysisCriteria element inside whatever element the caller has open.
            // When the caller wraps the output this way, ReadXml sees that outer element and
            // treats the input as wrapped.
            writer.WriteStartElement(ANALYSIS_CRITERIA);
            writer.WriteStartElement(APPLY_NEW_EXPERIMENTS);
            // bool.ToString gives True or False, which Convert.ToBoolean reads back.
            writer.WriteAttributeString(VALUE, m_applySetOnNewExperiments.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(APPLY_OPENED_EXPERIMENTS);
            writer.WriteAttributeString(VALUE, m_applySetOnOpenedExperiments.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(BACKGROUND_THRESHOLD_START_CYCLE);
            writer.WriteAttributeString(VALUE, m_backgroundThresholdStartCycle.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(BACKGROUND_THRESHOLD_END_CYCLE);
            writer.WriteAttributeString(VALUE, m_backgroundThresholdEndCycle.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(USE_SMOOTHING);
            writer.WriteAttributeString(VALUE, m_useSmoothing.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(USE_BASELINE);
            writer.WriteAttributeString(VALUE, m_useBaseline.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(SIGMA_MULTIPLIER);
            writer.WriteAttributeString(VALUE, m_sigmaMultiplier.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(USE_SMOOTHING_SAVITZKY_GOLAY);
            writer.WriteAttributeString(VALUE, m_useSmoothingSavitzkyGolay.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(SAVITZKY_GOLAY_POINT);
            writer.WriteAttributeString(VALUE, m_savitzky_Golay_Point.ToString());
            writer.WriteEndElement();


            writer.WriteStartElement(USE_REPLICATES);
            writer.WriteAttributeString(VALUE, m_useReplicates.ToString());
            writer.WriteEndElement();

            // Writes one OpticalPathList per well in plate order and one OpticalPath per path in
            // list order. ReadXml relies on this order alone to put the values back, since no
            // index is written.
            writer.WriteStartElement(BASELINE_CORRECTION_DATA);

            for (int i = 0; i < m_baselineCorrectionData.ElementCount; i++)
            {
                writer.WriteStartElement("OpticalPathList");
                for (int j = 0; j < m_baselineCorrectionData[i].ElementCount; j++)
                {
                    writer.WriteStartElement("OpticalPath");

                    writer.WriteAttributeString("AdaptiveEndCycle", m_baselineCorrectionData[i][j].AdaptiveEndCycle.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("AdaptiveStartCycle", m_baselineCorrectionData[i][j].AdaptiveStartCycle.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("EndCycle", m_baselineCorrectionData[i][j].EndCycle.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("StartCycle", m_baselineCorrectionData[i][j].StartCycle.ToString(CultureInfo.InvariantCulture));

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Closes AnalysisCriteria, which is the end tag that ReadXml stops at.
            writer.WriteEndElement();


        }
        #endregion
        /// <summary>
        /// Returns a new BaselineCorrectionData on each invocation.
        /// </summary>
        private static GenerateAction<IAnalysisCriteriaBaselineCorrectionData> DefaultBaselineCorrectionCycleData =
            () => { return new BaselineCorrectionData(); };
        /// <summary>
        /// Instance field, set by its initializer before any constructor body runs. Each invocation
        /// builds a new optical path list, gives it the per-path generator and sets its length to
        /// the application's default optical path count.
        /// </summary>
        GenerateAction<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>> DefaultGenerateAction =
            () =>
            {
                OpticalPathList<IAnalysisCriteriaBaselineCorrectionData> baselineCorrectionDataWellList =
                    new OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>();

                baselineCorrectionDataWellList.InitializeDefault(DefaultBaselineCorrectionCycleData);
                baselineCorrectionDataWellList.SetElementCount(OpticalPathList<bool>.APP_DEFAULT_PLATE_OPTICAL_PATH_COUNT);

                return baselineCorrectionDataWellList;
            };
    }
}
