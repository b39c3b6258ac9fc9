using System.Collections.Generic;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Interface class for  AnalysisTermSettingManagerClass
    /// </summary>
    public interface IAnalysisTermSettingManager
    {
        /// <summary>
        /// gets a collection of all the preset analysis files
        /// </summary>
        AnalysisTermSettingTemplateCollectionList AnalysisCollectionList { get; set; }

        /// <summary>
        /// gets a selected preset analysis file object
        /// </summary>
        PreSetAnalysisTermSettings SelectedAnalysisCriteriaTemplate { get; set; }

        /// <summary>
        /// gets the path to the preset analysis file
        /// </summary>
        string AnalysisTermSettingFullPath { get; set; }

        /// <summary>
        /// gets or sets the file name of preset analysis file 
        /// </summary>
        string AnalysisTermSettingTemplateCollectionList { get; set; }


        /// <summary>
        /// GetsAnalysisCriteria Template
        /// </summary>
        /// <returns>List of Analysis Criteria Templates</returns>
        PreSetAnalysisTermSettings GetAnalysisCriteriaTemplate();

        /// <summary>
        /// Like the other paths on this interface, set through the interface and not fixed by it.
        /// </summary>
        string UserConfigFileFullPath { get; set; }
        /// <summary>
        /// Exposed as a settable list of plain strings, so callers may add to it or replace it.
        /// </summary>
        List<string> ExceptionString { get; set; }

        /// <summary>
        /// Returns object. Callers must cast the result to objectType themselves. Unlike
        /// SerializeFile, a single fileName gives the location, with no separate directory.
        /// </summary>
        object DeserializeFile(string fileName, System.Type objectType);
        /// <summary>
        /// Serialize the object
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <param name="fileName"></param>
        /// <param name="serializableObject"></param>

        void SerializeFile(string directoryPath, string fileName, object serializableObject);

        
        /// <summary>
        /// Apply  replicate settings from the default analysis term setting file or
        /// if nothing is there, then back to app settings.
        /// </summary>
        /// <param name="singlePlate"></param>
        /// <param name="valueFromAnalysisTemplate"></param>
        void ApplyReplicatesSetting(IPlateRunScreenSetModel singlePlate, bool valueFromAnalysisTemplate);
        /// <summary>
        /// applies the setting to MultiPlateRunScreenSetModel 
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel"></param>
        /// <param name="analysisTermSettingTemplate"></param>
        /// <param name="isApply"></param>
        MultiPlateRunScreenSetModel ApplyTemplateSetting(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel,
            PreSetAnalysisTermSettings analysisTermSettingTemplate, ref bool isApply);

        /// <summary>
        /// user for loading the preset file in graphical display page after saving the assay migrated experiment
        /// </summary>
        /// <param name="multiPlateModel">current multi plate run model that gets sent to the graphical display page</param>
        bool LoadPreSetAnalysisTermSetting(ref MultiPlateRunScreenSetModel multiPlateModel);
        /// <summary>
        /// The model is passed by ref, so an implementation may replace the caller's reference, not
        /// just change it.
        /// </summary>
        void LoadPreSetAnalysisTermSettingNewExperiment(ref MultiPlateRunScreenSetModel multiPlateRunSreenSetModel);

        /// <summary>
        /// Also by ref: after the call the caller's variable may point to a different model
        /// instance.
        /// </summary>
        void LoadPreSetAnalysisTermSettingOnCreate(ref MultiPlateRunScreenSetModel multiPlateRunSreenSetModel);
    }
}
