using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Xml.Serialization;

using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Module.ThermalProfile;
using Agilent.AriaMx.Localization;
using System.ComponentModel.Composition;

namespace Agilent.AriaMx.Module.MainExperiment
{
    #region -- AnalysisTermSettingManager --
    /// <summary>
    /// Analysis Term Setting Manager Class for Pre-Set Functionality
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IAnalysisTermSettingManager))]

    public class AnalysisTermSettingManager : IAnalysisTermSettingManager
    {
        #region Const
        // File Name
        private const string TEMPLATE_LIST_FILENAME = "TemplateList.xml";
        /// <summary>
        /// Prefix written in front of every message that LogErrorMessage sends to the temp log.
        /// </summary>
        private const string ANALYSIS_TERM_SETTING_MANAGER_CS = "AnalysisTermSettingManager.cs";

        #endregion

        #region Properties

        /// <summary>
        /// File config path
        /// </summary>
        private string m_userConfigFullPath;

        /// <summary>
        /// Analysis Term Setting Folder Path
        /// </summary>
        private string m_analysisTermSettingFullPath;

        /// <summary>
        /// Analysis Term Setting Template Collection List Path
        /// </summary>
        private string m_analysisTermSettingTemplateCollectionList;

        /// <summary>
        /// List of exception string messages to display on App Main after exception (during construct of this class)
        /// </summary>
        private List<string> m_exceptionStringDuringConstruct;

        /// <summary>
        /// tempAnalysisTermSetting
        /// </summary>
        private PreSetAnalysisTermSettings m_analysisTermSettingTemplate;

        /// <summary>
        /// tempAnalysisCollection
        /// </summary>
        private AnalysisTermSettingTemplateCollectionList m_tempAnalysisCollection;

        /// <summary>
        /// AnalysisCollectionList that contained a list of AnalysisTermSetting templates
        /// </summary>
        private AnalysisTermSettingTemplateCollectionList m_analysisCollectionList;

        /// <summary>
        /// AnalysisCriteriaTemplate property for selected Analysis Term Setting Template
        /// </summary>
        private PreSetAnalysisTermSettings m_selectedAnalysisTemplate;

        /// <summary>
        /// temporary Analysis Term Setting
        /// </summary>
        private PreSetAnalysisTermSettings m_tempAnalysisTermSetting;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public AnalysisTermSettingManager()
        {
            // Template files live in a folder under the user's profile. The list file is kept
            // separately, under the app data folder built on the next statement.
            AnalysisTermSettingFullPath =
                string.Format("{0}\\{1}",
                            System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile),
                            FileConstants.ANALYSIS_TERM_SETTING_FULL_FOLDER_PATH);

            UserConfigFileFullPath =
                string.Format("{0}\\{1}",
                            System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile),
                            FileConstants.APP_DATA_FOLDER_PATH);

            // The template list file sits in the app data folder, not in the template folder. Only
            // its name is fixed here.
            AnalysisTermSettingTemplateCollectionList = System.IO.Path.Combine(UserConfigFileFullPath, TEMPLATE_LIST_FILENAME);

            // Generate a new error list for this launch.
            // IMPORTANT !!!!! The error list initially contains any catch events that happened during the construct of
            //                 this class. At the time of this class construct, we have no access to the exception dialog. 
            //                 but we need it in the App.xaml.cs to do a MessageBox.Show(..)   when MainWindow is opened.
            ExceptionString = new List<string>();

            // If folder doesn't exist, create folder
            if (!Directory.Exists(AnalysisTermSettingFullPath))
            {
                // This call is outside the try, so a failure to create the folder escapes the
                // constructor and the export fails to compose.
                Directory.CreateDirectory(AnalysisTermSettingFullPath);
            }

            // The outer catch also receives failures that the inner catches do not handle. These
            // include a failed write of the empty list, and any error raised while reading the
            // selected template path.
            try
            {
                if (File.Exists(AnalysisTermSettingTemplateCollectionList))
                {
                    try
                    {
                        // The "as" cast yields null if the file holds some other root type. The
                        // selected-path read further down then throws, and the outer catch handles
                        // it.
                        m_analysisCollectionList =
                            DeserializeFile(AnalysisTermSettingTemplateCollectionList, typeof(AnalysisTermSettingTemplateCollectionList))
                            as AnalysisTermSettingTemplateCollectionList;
                    }
                    catch (Exception exc)
                    {
                        Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n{2} \r\n",
                                                exc.Message, exc.StackTrace.ToString(),
                                                LocalizationManager.ExceptionDeserializeDuringAnalysisTemplateListAppLaunch));

                        ExceptionString.Add(LocalizationManager.ExceptionDeserializeDuringAnalysisTemplateListAppLaunch);

                        // Set to empty list 
                        AnalysisTermSettingTemplateCollectionList list = new AnalysisTermSettingTemplateCollectionList();

                        // An unreadable list file is overwritten with an empty list, so the next
                        // launch finds a file it can read. The user still gets the error from this
                        // launch.
                        SerializeFile(UserConfigFileFullPath, TEMPLATE_LIST_FILENAME, list);
                        m_analysisCollectionList = list;
                    }
                }
                else
                {
                    // Set to empty list 
                    AnalysisTermSettingTemplateCollectionList list = new AnalysisTermSettingTemplateCollectionList();

                    // On a first launch there is no list file, so an empty one is written and kept
                    // in memory.
                    SerializeFile(UserConfigFileFullPath, TEMPLATE_LIST_FILENAME, list);
                    m_analysisCollectionList = list;
                }

                // This refers to the same object as m_analysisCollectionList, not a copy. Clearing
                // the selection below also clears it on AnalysisCollectionList.
                m_tempAnalysisCollection = m_analysisCollectionList;

                // File.Exists returns false for a null or empty path, so a list with no selected
                // template skips loading and leaves the selection null.
                if (File.Exists(m_tempAnalysisCollection.SelectedTemplateFullPath))
                {
                    try
                    {
                        m_selectedAnalysisTemplate =
                        DeserializeFile(m_tempAnalysisCollection.SelectedTemplateFullPath, typeof(PreSetAnalysisTermSettings))
                        as PreSetAnalysisTermSettings;
                    }
                    catch (Exception exc)
                    {
                        Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n{2} \r\n",
                                                exc.Message, exc.StackTrace.ToString(),
                                                LocalizationManager.ExceptionDeserializeSelectedTemplateDuringAppLaunch,
                                                m_tempAnalysisCollection.SelectedTemplateName));

                        // The user sees the message with the template name filled in.
                        ExceptionString.Add(String.Format(LocalizationManager.ExceptionDeserializeSelectedTemplateDuringAppLaunch,
                                                          m_tempAnalysisCollection.SelectedTemplateName));

                        // Set to no selected template
                        m_tempAnalysisCollection.SelectedTemplateName = string.Empty;
                        // The selection is cleared only in memory. The list file on disk still
                        // names the unreadable template until the list is saved again.
                        m_tempAnalysisCollection.SelectedTemplateFullPath = string.Empty;

                        // must set to null
                        m_selectedAnalysisTemplate = null;

                    }


                }
            }
            catch (Exception exc)
            {
                Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n{2} \r\n",
                        exc.Message, exc.StackTrace.ToString(),
                        LocalizationManager.ExceptionSerializeTemplateOrListDuringAppLaunch));

                ExceptionString.Add(LocalizationManager.ExceptionSerializeTemplateOrListDuringAppLaunch);

            }

        }
        #endregion

        #region -- Public Methods --
        /// <summary>
        /// Exception String for AppMain to display on App launch
        /// </summary>
        public List<string> ExceptionString
        {
            // Replacing this list discards the errors collected during construction before the
            // main window can show them.
            get { return m_exceptionStringDuringConstruct; }
            set { m_exceptionStringDuringConstruct = value; }
        }

        /// <summary>
        /// PreSetCollection property
        /// </summary>
        public AnalysisTermSettingTemplateCollectionList AnalysisCollectionList
        {
            get { return m_analysisCollectionList; }

            set { m_analysisCollectionList = value; }

        }

        /// <summary>
        /// AnalysisCriteriaTemplate property for selected Analysis Term Setting Template
        /// </summary>
        public PreSetAnalysisTermSettings SelectedAnalysisCriteriaTemplate
        {
            get { return m_selectedAnalysisTemplate; }

            set { m_selectedAnalysisTemplate = value; }

        }


        /// <summary>
        /// Analysis Term Setting FullPath property
        /// </summary>
        public string AnalysisTermSettingFullPath
        {
            get { return m_analysisTermSettingFullPath; }

            set { m_analysisTermSettingFullPath = value; }
        }

        /// <summary>
        /// Analysis Term Setting Template Collection List property
        /// </summary>
        public string AnalysisTermSettingTemplateCollectionList
        {
            get { return m_analysisTermSettingTemplateCollectionList; }

            set { m_analysisTermSettingTemplateCollectionList = value; }
        }

        /// <summary>
        /// UserConfigFullPath property
        /// </summary>
        public string UserConfigFileFullPath
        {
            get { return m_userConfigFullPath; }

            set { m_userConfigFullPath = value; }

        }

        /// <summary>
        /// Deserialize from File
        /// </summary>
        /// <param name="fileName"> file name</param>
        /// <param name="objectType">(Typeof) serializable object</param>
        /// <returns>(object) Deserialized object</returns>
        public object DeserializeFile(string fileName, Type objectType)
        {
            try
            {
                // FileMode.Open throws when the file is missing, so callers check File.Exists
                // first.
                using (FileStream fstream = new FileStream(fileName, FileMode.Open))
                {
                    XmlSerializer deserializer = new XmlSerializer(objectType);
                    object retObject = deserializer.Deserialize(fstream);

                    return retObject;
                }
            }
            catch (Exception exc)
            {
                Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n",
                                         exc.Message, exc.StackTrace.ToString()));

                // The exception is rethrown after logging. Callers log it again and then decide
                // whether to recover.
                throw exc;
            }
        }

        /// <summary>
        /// GetAnalysisCriteriaTemplate is a method that load the Analysis criteria template deserialize template data into AnalysisCriteriaTemplate property
        /// </summary>
        /// <returns>the deserialize template</returns>
        public PreSetAnalysisTermSettings GetAnalysisCriteriaTemplate()
        {
            // confirm that files exists            
            if (File.Exists(AnalysisTermSettingTemplateCollectionList))
            {
                AnalysisTermSettingTemplateCollectionList modifiedList = AnalysisCollectionList;
                if (File.Exists(modifiedList.SelectedTemplateFullPath))
                {
                    // This returns the template cached at construction or set through
                    // SelectedAnalysisCriteriaTemplate; the file is not read again. Both the list
                    // file and the selected template file must still exist on disk, otherwise null
                    // is returned even when a template is cached.
                    return m_selectedAnalysisTemplate;
                }
            }

            return null;

        }

        /// <summary>
        /// Serialize to a file with given data and serialized object type
        /// </summary>
        /// <param name="directoryPath">directory where file is suppossed to be stored</param>
        /// <param name="fileName">file name</param>
        /// <param name="serializableObject">(Typeof) serializable object</param>
        public void SerializeFile(string directoryPath, string fileName, Object serializableObject)
        {
            try
            {
                // Write content of object back to a file
                using (FileStream fstream = new FileStream(Path.Combine(directoryPath, fileName), FileMode.Create))
                {
                    XmlSerializer serializer = new XmlSerializer(serializableObject.GetType());
                    serializer.Serialize(fstream, serializableObject);
                }
            }
            catch (Exception exc)
            {
                Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n",
                                         exc.Message, exc.StackTrace.ToString()));

                throw exc;
            }
        }

        /// <summary>
        /// applies replicates setting for single plate when adding plates by containing the useReplicates boolean to filter out when animations should be visible
        /// </summary>
        public void ApplyReplicatesSetting(IPlateRunScreenSetModel singlePlate, bool valueFromAnalysisTemplate)
        {
            if (singlePlate != null)
            {
                if (singlePlate.PlateSetupScreenModel != null)
                {
                    if (singlePlate.PlateSetupScreenModel.PlateProtocol != null)
                    {
                        if (singlePlate.AnalysisScreenModel != null)
                        {
                            if (singlePlate.AnalysisScreenModel.AnalysisCriteria != null)
                            {
                                bool useReplicates = false;
                                // Replicates are used only when the protocol has a replicate
                                // index. Otherwise the template value is ignored and replicates
                                // are forced off.
                                if (singlePlate.PlateSetupScreenModel.PlateProtocol.HaveReplicateIndex)
                                {
                                    useReplicates = valueFromAnalysisTemplate;
                                }


                                IAnalysisCriteria analysisCriteria = singlePlate.AnalysisScreenModel.AnalysisCriteria;

                                // The setter is called only when the value changes. The variant
                                // used does not recompute analysis results, so callers that need
                                // fresh results must trigger that themselves.
                                if (analysisCriteria.UseReplicates != useReplicates)
                                {
                                    analysisCriteria.SetUseReplicatesWithoutComputeAnalysisResult(useReplicates);                               
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ApplyTemplateSetting is a method that applies the settings from selected template to all plate data
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">a copy of the multi plate screen set model with deep copy</param>
        /// <param name="analysisTermSettingTemplate">criteria template data about the details of user current analysis criteria setting</param>
        /// <param name="isApply">gets updates to verify that template is applied</param>
        /// <returns>MultiPlateRunScreenSetModel instance that is update by the template settings</returns>
        public MultiPlateRunScreenSetModel ApplyTemplateSetting(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel, PreSetAnalysisTermSettings analysisTermSettingTemplate, ref bool isApply)
        {
            // These variables are declared outside the plate loop, so the cycle limit and the
            // decrement flag carry over from one plate to the next.
            int maxValidCycleNumber = 0;
            bool useCycleInCycling = false;
            bool findingMaxValidCycle = false;

            try
            {

                // start cycle and end cycle are applied to all data
                PreSetAnalysisTermSettings tempSetting = new PreSetAnalysisTermSettings();
                // Cycle clamping works on this copy, so the template held as the selected one
                // keeps its saved start and end cycles.
                tempSetting = analysisTermSettingTemplate.DeepCopy();

                //apply Savitzky Golay settings to multi plate screen model
                if (multiPlateRunScreenSetModel.AnalysisModel.ScreenSettings.ScreenSettings != null)
                {
                    // Smoothing is applied once for the whole model, before the plate loop. This
                    // happens even if no plate passes the null checks.
                    SetMultiPlateSavitzkyGolay(ref multiPlateRunScreenSetModel, analysisTermSettingTemplate, "ApplyTemplateSetting()");
                }

                for (int i = 0; i < multiPlateRunScreenSetModel.PlateCount; i++)
                {
                    //apply user settings to all opened plate run experiments
                    if (multiPlateRunScreenSetModel[i].AnalysisScreenModel != null &&
                                 multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria != null &&
                                multiPlateRunScreenSetModel[i].ThermalProfileSetupScreenModel != null &&
                                multiPlateRunScreenSetModel[i].ThermalProfileSetupScreenModel.ThermalProfileProtocol != null)
                    {

                        // Only baseline correction depends on UseBaseline. The threshold, sigma,
                        // smoothing and replicate values below are copied for every qualifying
                        // plate.
                        if (analysisTermSettingTemplate.UseBaseline)
                        {
                            //calculate and alter tempSetting so that cycle number doesn't go out of bounds for multi plates
                            for (int j1 = 0; j1 < multiPlateRunScreenSetModel[i].ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount; j1++)
                            {
                                if (multiPlateRunScreenSetModel[i].ThermalProfileSetupScreenModel.ThermalProfileProtocol[j1].SegmentType == Agilent.AriaMx.ModelNew.ThermalProfileSetup.SegmentType.Amplification)
                                {
                                    // The first cycling stage found on any plate seeds the limit.
                                    // Every later cycling stage, on this plate or later ones, can
                                    // only lower it.
                                    if (!findingMaxValidCycle)
                                    {
                                        maxValidCycleNumber = multiPlateRunScreenSetModel[i].ThermalProfileSetupScreenModel.ThermalProfileProtocol[j1].NumberOfCyclesRequested;
                                        findingMaxValidCycle = true;
                                    }
                                    // Using ">=" keeps the smallest cycle count among the cycling
                                    // stages seen so far.
                                    if (maxValidCycleNumber >= multiPlateRunScreenSetModel[i].ThermalProfileSetupScreenModel.ThermalProfileProtocol[j1].NumberOfCyclesRequested)
                                    {
                                        maxValidCycleNumber = multiPlateRunScreenSetModel[i].ThermalProfileSetupScreenModel.ThermalProfileProtocol[j1].NumberOfCyclesRequested;
                                        useCycleInCycling = false;
                                    }
                                }
                            }

                            if (!useCycleInCycling)
                            {
                                // One is subtracted whenever a plate seeds or lowers the limit,
                                // so it stays one below the smallest cycle count seen so far.
                                // For example, if plate 0 requests 40 cycles, the limit becomes
                                // 39. If plate 1 then requests 35, the limit becomes 34.
                                maxValidCycleNumber = maxValidCycleNumber - 1;
                                useCycleInCycling = true;
                            }

                            if (tempSetting.BaselineCorrectionData != null)
                            {
                                for (int i1 = 0; i1 < tempSetting.BaselineCorrectionData.ElementCount; i1++)
                                {
                                    for (int j1 = 0; j1 < tempSetting.BaselineCorrectionData[i1].OpticalPathCount; j1++)
                                    {
                                        // Start and end cycles are capped independently, so both
                                        // can end up equal to the limit.
                                        if (tempSetting.BaselineCorrectionData[i1][j1].EndCycle > maxValidCycleNumber)
                                        {
                                            tempSetting.BaselineCorrectionData[i1][j1].EndCycle = maxValidCycleNumber;
                                        }
                                        if (tempSetting.BaselineCorrectionData[i1][j1].StartCycle > maxValidCycleNumber)
                                        {
                                            tempSetting.BaselineCorrectionData[i1][j1].StartCycle = maxValidCycleNumber;
                                        }
                                    }
                                }
                            }

                            // A copy of the clamped data is assigned, so plates never share one
                            // baseline object.
                            multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.BaselineCorrectionData = tempSetting.GetcopyOfBaselineCorrectionData();
                        }

                        // These values are copied straight from the template without any clamping
                        // against the protocol's cycle count.
                        multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdStartCycle = analysisTermSettingTemplate.BackgroundThresholdStartCycle;
                        multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdEndCycle = analysisTermSettingTemplate.BackgroundThresholdEndCycle;
                        multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.SigmaMultiplier = analysisTermSettingTemplate.SigmaMultiplier;
                        multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.UseSmoothing = analysisTermSettingTemplate.UseSmoothing;
                        multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.UseReplicates = analysisTermSettingTemplate.UseReplicates;

                        // This marks the plate so its thresholds are treated as updated when it
                        // loads.
                        multiPlateRunScreenSetModel[i].IsThresholdUpdatedOnLoad = true;

                        // The flag becomes true only if at least one plate passed the null checks.
                        // Otherwise it keeps whatever value the caller passed in.
                        isApply = true;
                    }
                }

                return multiPlateRunScreenSetModel;
            }
            catch (Exception exc)
            {
                Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n",
                                         exc.Message, exc.StackTrace.ToString()));

                throw exc;
            }
        }

        /// <summary>
        /// LoadPreSetAnalysisTermSetting is a method that load the data based on the PreSet setting
        /// </summary>
        /// <param name="multiPlateModel"> ref MultiPlateRunScreenSetModel </param>
        /// <returns> indicate if the preset analysis criteria is takenover or not</returns>
        public bool LoadPreSetAnalysisTermSetting(ref MultiPlateRunScreenSetModel multiPlateModel)
        {
            bool isApply = false;
            try
            {
                // getting the criteria template everytime since user can change at any time
                m_analysisTermSettingTemplate = GetAnalysisCriteriaTemplate();

                if (m_analysisTermSettingTemplate != null)
                {
                    // Opened experiments are changed only when the template allows it. When it
                    // does not, the model is left as it is and false is returned.
                    if (m_analysisTermSettingTemplate.ApplySetOnOpenedExperiments)
                    {
                        if (multiPlateModel != null)
                        {
                            // The model passed by reference is replaced with the returned
                            // instance, which is the same object after it has been updated.
                            multiPlateModel = ApplyTemplateSetting(multiPlateModel, m_analysisTermSettingTemplate, ref isApply);
                        }
                    }

                }

                return isApply;
            }
            catch (Exception exc)
            {
                Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n",
                                         exc.Message, exc.StackTrace.ToString()));

                throw exc;
            }
        }

        /// <summary>
        /// LoadPreSetAnalysisTermSettingNewExperiments is a method that load the data based on the new experiment
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">ref MultiPlateRunScreenSetMode</param>
        public void LoadPreSetAnalysisTermSettingNewExperiment(ref MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            // getting the criteria template everytime since user can change at any time
            m_tempAnalysisTermSetting = GetAnalysisCriteriaTemplate();

            if (m_tempAnalysisTermSetting != null)
            {
                // New experiments are changed only when the template allows it.
                if (m_tempAnalysisTermSetting.ApplySetOnNewExperiments)
                {
                    //apply initial data with default data
                    if (multiPlateRunScreenSetModel.AnalysisModel.ScreenSettings.ScreenSettings != null)
                    {
                        SetMultiPlateSavitzkyGolay(ref multiPlateRunScreenSetModel, m_tempAnalysisTermSetting, "LoadPreSetAnalysisTermSettingNewExperiment()");
                    }

                    // Only plate 0 is updated. The model must hold at least one plate, and its
                    // AnalysisScreenModel must not be null, or this line throws.
                    if (multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria != null)
                    {
                        multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdStartCycle = m_tempAnalysisTermSetting.BackgroundThresholdStartCycle;
                        multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdEndCycle = m_tempAnalysisTermSetting.BackgroundThresholdEndCycle;
                        multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.SigmaMultiplier = m_tempAnalysisTermSetting.SigmaMultiplier;
                        multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.UseSmoothing = m_tempAnalysisTermSetting.UseSmoothing;
                        // Replicates go through ApplyReplicatesSetting, so the protocol's
                        // replicate index can override the template value.
                        ApplyReplicatesSetting(multiPlateRunScreenSetModel[0], m_tempAnalysisTermSetting.UseReplicates);
                    }
                }
            }
        }

        #region apply savitzky Golay settings to multi plate screen model
        /// <summary>
        /// Getting the user setting from the given criteria template data and updates the multi plate screen model
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">MultiPlateRunScreenSetModel from analysis model</param>
        /// <param name="loadedAnalysisTermSetting">PreSetAnalysisTermSetting deserialized from reading a file</param>
        /// <param name="methodName">name of the calling method to log</param>
        private void SetMultiPlateSavitzkyGolay(ref MultiPlateRunScreenSetModel multiPlateRunScreenSetModel, PreSetAnalysisTermSettings loadedAnalysisTermSetting, string methodName)
        {
            // Screen setting keys are built from the curve area name, the delimiter and the
            // setting name. The same key is used for the read below.
            multiPlateRunScreenSetModel.AnalysisModel.ScreenSettings.ScreenSettings[FileConstants.ANALYSIS_CURVE_AREA +
                                                                                    ENG_STR.KeyDelimiter +
                                                                                    ENG_STR.ApplySavitzkyGolaySmoothing]
                                                                                    = loadedAnalysisTermSetting.SmoothingSavitzkyGolay;

            multiPlateRunScreenSetModel.AnalysisModel.ScreenSettings.ScreenSettings[FileConstants.ANALYSIS_CURVE_AREA +
                                                                                    ENG_STR.KeyDelimiter +
                                                                                    ENG_STR.SavitzkyGolayFilterPoints]
                                                                                    = loadedAnalysisTermSetting.SavitzkyGolaySmoothingPoint;


            // Savitzky Golay (Filter the Curve) filter points can be invalid (zero) in App Settings xml if App Settings xml file is old or corrupt

            if ((int)multiPlateRunScreenSetModel.AnalysisModel.ScreenSettings.ScreenSettings[FileConstants.ANALYSIS_CURVE_AREA +
                                                                                   ENG_STR.KeyDelimiter +
                                                                                   ENG_STR.SavitzkyGolayFilterPoints] == 0)
            {
                // A zero point count is replaced with the default in both the screen settings and
                // the selected template.
                multiPlateRunScreenSetModel.AnalysisModel.ScreenSettings.ScreenSettings[FileConstants.ANALYSIS_CURVE_AREA +
                                                                                        ENG_STR.KeyDelimiter +
                                                                                        ENG_STR.SavitzkyGolayFilterPoints] = CommonConstants.DefaultSavitzkyGolayFilterPoints;

                // Callers pass the object returned by GetAnalysisCriteriaTemplate, which is this
                // same template. The write below therefore saves the corrected point count.
                SelectedAnalysisCriteriaTemplate.SavitzkyGolaySmoothingPoint = CommonConstants.DefaultSavitzkyGolayFilterPoints;

                LogErrorMessage("SavitzkyGolaySmoothingPoint cannot be 0. SavitzkyGolaySmoothingPoint is set to default value 9.", methodName);

                //corrects the file data by saving it to the file that was deserialized with the new point count
                string deserializedFile = string.Format("{0}.xml", AnalysisCollectionList.SelectedTemplateName);

                try
                {
                    // A failed save is only logged. The in-memory correction stays, and the file
                    // is corrected again on the next load.
                    SerializeFile(AnalysisTermSettingFullPath, deserializedFile, loadedAnalysisTermSetting);
                }
                catch (Exception exc)
                {
                    LogErrorMessage(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", exc.Message, exc.StackTrace.ToString()),
                    "SetMultiPlateSavitzkyGolay()");
                }
            }
        }
        #endregion


        /// <summary>
        /// Logging error messages with given inputs
        /// </summary>
        /// <param name="errorLogMessage">the messages required to log</param>
        /// <param name="errorMethodName">name of the method to log</param>
        private void LogErrorMessage(string errorLogMessage, string errorMethodName)
        {
            // Messages go to the temp log, prefixed with this file name and the calling method,
            // separated as "file - method: message".
            Logger.LogToTemp(string.Format("{0} - {1}: {2}",
            ANALYSIS_TERM_SETTING_MANAGER_CS, errorMethodName,
            errorLogMessage));
        }

        /// <summary>
        /// LoadPreSetAnalysisTermSetting is a method that load the data based on the PreSet setting when launching the delta AT and updates the thresholds
        /// </summary>
        public void LoadPreSetAnalysisTermSettingOnCreate(ref MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            //verifies that multiPlateRunScreenSetModel does not equal null.
            if (multiPlateRunScreenSetModel != null)
            {
                try
                {
                    // getting the criteria template everytime since user can change at any time
                    m_analysisTermSettingTemplate = GetAnalysisCriteriaTemplate();

                    if (m_analysisTermSettingTemplate != null)
                    {

                        // This path does not check ApplySetOnNewExperiments or
                        // ApplySetOnOpenedExperiments. Any selected template is applied.
                        multiPlateRunScreenSetModel = ApplyTemplateSettingOnCreate(multiPlateRunScreenSetModel, m_analysisTermSettingTemplate);



                        // Only the threshold result types already present in the plate analysis
                        // are recomputed after the criteria change.
                        if (multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(Agilent.AriaMx.Model.Analysis.AnalysisResultType.ExternalGlobalThresholding) == true)
                        {
                            multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[Agilent.AriaMx.Model.Analysis.AnalysisResultType.ExternalGlobalThresholding].ComputeAnalysisResult();
                        }
                        if (multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(Agilent.AriaMx.Model.Analysis.AnalysisResultType.ExternalManualThresholding) == true)
                        {
                            multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[Agilent.AriaMx.Model.Analysis.AnalysisResultType.ExternalManualThresholding].ComputeAnalysisResult();
                        }


                    }

                }
                catch (Exception exc)
                {
                    Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n",
                                             exc.Message, exc.StackTrace.ToString()));

                    throw exc;
                }
            }
        }

        /// <summary>
        /// Getting the user setting from the given criteria template data and updates the initial multi plate screen model at the time of creation
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">MultiPlateRunScreenSetModel from analysis model</param>
        /// <param name="analysisTermSettingTemplate">PreSetAnalysisTermSetting deserialized from reading a file</param>
        /// <returns>returns multi plate screen model with updated PreSetAnalysisTermSetting</returns>
        public MultiPlateRunScreenSetModel ApplyTemplateSettingOnCreate(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel, PreSetAnalysisTermSettings analysisTermSettingTemplate)
        {

            // Here the cycle limit comes from plate 0 alone.
            int maxValidCycleNumber = 0;
            bool findingMaxValidCycle = false;
            
            try
            {
                PreSetAnalysisTermSettings tempSetting = new PreSetAnalysisTermSettings();             
                tempSetting = analysisTermSettingTemplate.DeepCopy();

                //the model exists and plate settings and analysis have been added to the model
                if (multiPlateRunScreenSetModel[0].AnalysisScreenModel != null &&
                    multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria != null)
                {
                    if (multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel != null &&
                        multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol != null)
                    {

                        //prevents opening files that do not have valid thresholds for this type of instrument
                        int maxCycle = GetMaxCycleValue(multiPlateRunScreenSetModel);

                        int backgroundThresholdStartCycle = tempSetting.BackgroundThresholdStartCycle;
                        // For example, if the template start cycle is 45 and the amplification
                        // segment has 40 cycles, the start cycle becomes 40. Values below the
                        // limit are kept.
                        if (backgroundThresholdStartCycle > maxCycle)
                        {
                            backgroundThresholdStartCycle = maxCycle;
                        }

                        int backgroundThresholdEndCycle = tempSetting.BackgroundThresholdEndCycle;
                        if (backgroundThresholdEndCycle > maxCycle)
                        {
                            backgroundThresholdEndCycle = maxCycle;
                        }

                        multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdStartCycle = backgroundThresholdStartCycle;
                        multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdEndCycle = backgroundThresholdEndCycle;

                        multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.SigmaMultiplier = tempSetting.SigmaMultiplier;
                        multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.UseSmoothing = tempSetting.UseSmoothing;
                        // Replicates are set before baseline data, so a baseline failure below
                        // still leaves the threshold, sigma, smoothing and replicate values
                        // applied.
                        ApplyReplicatesSetting(multiPlateRunScreenSetModel[0], tempSetting.UseReplicates);

                        if (tempSetting.UseBaseline)
                        {
                            //calculate and alter tempSetting so that cycle number doesn't go out of bounds
                            for (int j1 = 0; j1 < multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount; j1++)
                            {
                                if (multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol[j1].SegmentType == Agilent.AriaMx.ModelNew.ThermalProfileSetup.SegmentType.Amplification)
                                {
                                    if (!findingMaxValidCycle)
                                    {
                                        maxValidCycleNumber = multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol[j1].NumberOfCyclesRequested;
                                        findingMaxValidCycle = true;
                                    }
                                    if (maxValidCycleNumber >= multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol[j1].NumberOfCyclesRequested)
                                    {
                                        maxValidCycleNumber = multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol[j1].NumberOfCyclesRequested;
                                    }
                                }
                            }

                            // Baseline cycles are capped one below the smallest cycling count.
                            // With 40 cycles, an end cycle of 45 becomes 39. With no cycling stage
                            // the limit is -1.
                            maxValidCycleNumber = maxValidCycleNumber - 1;

                            if (tempSetting.BaselineCorrectionData != null)
                            {
                                for (int i1 = 0; i1 < tempSetting.BaselineCorrectionData.ElementCount; i1++)
                                {
                                    for (int j1 = 0; j1 < tempSetting.BaselineCorrectionData[i1].OpticalPathCount; j1++)
                                    {
                                        if (tempSetting.BaselineCorrectionData[i1][j1].EndCycle > maxValidCycleNumber)
                                        {
                                            tempSetting.BaselineCorrectionData[i1][j1].EndCycle = maxValidCycleNumber;
                                        }
                                        if (tempSetting.BaselineCorrectionData[i1][j1].StartCycle > maxValidCycleNumber)
                                        {
                                            tempSetting.BaselineCorrectionData[i1][j1].StartCycle = maxValidCycleNumber;
                                        }
                                    }
                                }

                                multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.BaselineCorrectionData = tempSetting.GetcopyOfBaselineCorrectionData();
                            }
                            else
                            {
                                // A template that uses a baseline but has no baseline data aborts
                                // the apply. The catch below logs the exception and rethrows it.
                                throw new Exception("tempSetting.BaselineCorrectionData is null");
                            }
                        }


                        //apply Savitzky Golay settings to multi plate screen model
                        SetMultiPlateSavitzkyGolay(ref multiPlateRunScreenSetModel, analysisTermSettingTemplate, "ApplyTemplateSetting()");
                    }
                    else
                    {
                        // This throws because thresholds and baseline cycles cannot be capped
                        // without a protocol.
                        throw new Exception("multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel and/or multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol is null");
                    }
                }
                else
                {
                    throw new Exception("multiPlateRunScreenSetModel[0].AnalysisScreenModel and/or multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria is null");
                }

                return multiPlateRunScreenSetModel;
            }
            catch (Exception exc)
            {
                Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n",
                                         exc.Message, exc.StackTrace.ToString()));

                throw exc;
            }

        }

        /// <summary>
        /// Method that returns the max cycle number for this experiment, used to set valid start and end cycle from the template settings
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">multiPlateRunScreenSetModel from containing all data in the experiment</param>
        public int GetMaxCycleValue(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            // An AmpSegmentNumber of -1 means no amplification segment is set. The first data
            // marker's segment is used instead.
            if (multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.AmpSegmentNumber != -1)
            {
                return multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol[multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.AmpSegmentNumber].NumberOfCyclesRequested;
            }
            else
            {
                MiniThermalProfileDataMarker dataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol, DataMarkerSelectionType.All, false, false);

                if (dataMarker != null)
                {
                    return multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol[dataMarker.SegmentNumber].NumberOfCyclesRequested;
                }
            }
            // Zero is returned when there is neither an amplification segment nor a data marker.
            return 0;
        }

        #endregion
    }
    #endregion
}
