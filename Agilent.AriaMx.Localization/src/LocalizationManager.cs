// *********************************************************************
// Description: 
// class that handles telling the gui what language to load, and provide string statics.
// *********************************************************************

using System;
using System.Windows;
using System.Globalization;
using System.Windows.Resources;

namespace Agilent.AriaMx.Localization
{
    public static partial class LocalizationManager
    {
        /// <summary>
        /// The table that lookups try first. It stays null until UpdateNewCulture runs, and
        /// GetLocalizedString tests only this field, so while it is null every lookup returns its
        /// key unchanged. After a call it holds one of three controls. For any culture that is
        /// neither "en-PH" nor Chinese it is the very same object as s_defaultFrameworkElement.
        /// </summary>
        private static FrameworkElement s_frameworkElement = null;
        /// <summary>
        /// A shared CultureInfo for "en-US", built once when the class is first used. As a plain
        /// public field rather than a property, every caller reads the same instance, and code
        /// outside the class can reassign it for all of them.
        /// </summary>
        public static CultureInfo EnUSCulture = new CultureInfo("en-US");

        /// <summary>
        /// The default table (StringResources). The Cn and Dx tables hold only the entries that
        /// differ from it, so a key they lack is looked up here.
        /// </summary>
        private static FrameworkElement s_defaultFrameworkElement = null;

        /// <summary>
        /// Loads the string table that goes with the culture: "en-PH" marks the Dx edition
        /// (StringResourcesDx), a Chinese culture takes StringResourcesCn, and any other culture
        /// the default StringResources. The tables are controls, so this runs on an STA thread.
        /// </summary>
        /// <param name="culture">The culture whose table is loaded.</param>
        public static void UpdateNewCulture(CultureInfo culture)
        {
            // The default table is built first and on every call, so a second call replaces both
            // references with fresh controls. Setting it before s_frameworkElement matters because
            // GetLocalizedString reads s_defaultFrameworkElement only once s_frameworkElement is
            // non-null. After the first call completes, the fallback lookup therefore never meets
            // a null default table.
            s_defaultFrameworkElement = new StringResources();
            // This is an ordinal, case-sensitive match on the full culture name, tested before the
            // language check. For example, "en-PH" picks the Dx table, while "en-US" or "en-GB" do
            // not match here and, not being Chinese, end in the default branch. A null culture
            // throws NullReferenceException on this line after the default table has already been
            // assigned, leaving s_frameworkElement as it was.
            if (culture.Name == "en-PH")
            {
                // A fresh control is built on each call and the instance from any earlier call is
                // dropped. Strings callers have already read keep their old text; only later reads
                // use the new table.
                s_frameworkElement = new StringResourcesDx();
            }
            else if (culture.TwoLetterISOLanguageName == "zh")
            {
                // The two-letter language name is "zh" for every Chinese culture whatever its
                // region or script, so zh-CN, zh-TW and zh-Hant all take the Cn table. The region
                // part of the name plays no part in this choice.
                s_frameworkElement = new StringResourcesCn();
            }
            else
            {
                // The same instance serves as both fields, so in this branch the fallback lookup
                // in GetLocalizedString repeats the first lookup on the same dictionary. A missing
                // key costs two misses before the key itself is returned.
                s_frameworkElement = s_defaultFrameworkElement;
            }
        }

        /// <summary>
        /// Returns the text stored under the key in the current table, else in the default table.
        /// A key found in neither, or any key before UpdateNewCulture has run, gives the key itself.
        /// </summary>
        /// <param name="key">The resource key.</param>
        /// <returns>The text for the key.</returns>
        public static string GetLocalizedString(string key)
        {
            // Starts as null so that the null-coalescing return treats it as "no text" when no
            // table has been loaded or neither table has the key.
            string text = null;
            // Only the current table is tested here; the default table is taken to be set whenever
            // this one is, which UpdateNewCulture ensures by assigning it first.
            if (s_frameworkElement != null)
            {
                // The ResourceDictionary indexer gives null for a key it lacks. The "as" cast also
                // gives null when an entry exists under that key but is not a string, such as a
                // brush or style. Both cases move on to the default table.
                text = s_frameworkElement.Resources[key] as string;
                // A null here covers a missing key and a non-string entry alike. An entry holding
                // an empty string is not null, so it is returned as it is and never falls back to
                // the default table.
                if (text == null)
                {
                    // Example: with a Chinese culture, a key present only in StringResources
                    // returns the default text. A key present in neither table leaves text null
                    // here as well, which the return below handles.
                    text = s_defaultFrameworkElement.Resources[key] as string;
                }
            }
            // Example: GetLocalizedString("NoSuchKey") returns "NoSuchKey", so a missing entry
            // shows up in the interface as its raw key rather than as an empty string or an
            // exception.
            return text ?? key;
        }

        #region Lims Export Pane

        /// <summary>
        /// This property and every one below reads its table on every get, with no caching, so
        /// after UpdateNewCulture the next read returns text from the new table. Each passes a key
        /// equal to its own name, with one exception further down.
        /// </summary>
        public static string LimsExportSeparateFile { get { return GetLocalizedString("LimsExportSeparateFile"); } }

        #endregion

        #region Lims Import

        /// <summary>
        /// Like every string property in this class, this one never returns null: when no table has
        /// the entry it gives back the key "FromLimsFile" itself.
        /// </summary>
        public static string FromLimsFile { get { return GetLocalizedString("FromLimsFile"); } }
        public static string ImportFromLimsFile { get { return GetLocalizedString("ImportFromLimsFile"); } }
        public static string LimsDataFileDelimiter { get { return GetLocalizedString("LimsDataFileDelimiter"); } }
        public static string LimsDataFileDelimiterSelectionTooltip { get { return GetLocalizedString("LimsDataFileDelimiterSelectionTooltip"); } }
        public static string MenuImportFromLimsFile { get { return GetLocalizedString("MenuImportFromLimsFile"); } }

        /// <summary>
        /// The key is a string literal separate from the property name. Renaming the property
        /// leaves the lookup unchanged, but changing the literal needs the same change in
        /// StringResources and in any Cn or Dx table that carries the entry. Otherwise the key text
        /// is shown instead.
        /// </summary>
        public static string Delimiter { get { return GetLocalizedString("Delimiter"); } }
        public static string LimsDataFileInputArea { get { return GetLocalizedString("LimsDataFileInputArea"); } }
        public static string LoadLimsFileData { get { return GetLocalizedString("LoadLimsFileData"); } }
        public static string StartRow { get { return GetLocalizedString("StartRow"); } }
        public static string EndRow { get { return GetLocalizedString("EndRow"); } }
        public static string LimsDataFiles { get { return GetLocalizedString("LimsDataFiles"); } }
        public static string TextFiles { get { return GetLocalizedString("TextFiles"); } }
        public static string CsvFiles { get { return GetLocalizedString("CsvFiles"); } }
        public static string TextAndCsvFiles { get { return GetLocalizedString("TextAndCsvFiles"); } }

        /// <summary>
        /// The fallback works key by key, so a Cn or Dx table that overrides only some of these
        /// headers and labels still yields default text for the rest.
        /// </summary>
        public static string LimsDataMappingGroupBoxHeader { get { return GetLocalizedString("LimsDataMappingGroupBoxHeader"); } }
        public static string MappingAreaSelectionTooltip { get { return GetLocalizedString("MappingAreaSelectionTooltip"); } }
        public static string ExperimentSetupMappingGroupBoxHeader { get { return GetLocalizedString("ExperimentSetupMappingGroupBoxHeader"); } }
        public static string PlateSetupMappingGroupBoxHeader { get { return GetLocalizedString("PlateSetupMappingGroupBoxHeader"); } }
        public static string ThermalProfileSetupMappingGroupBoxHeader { get { return GetLocalizedString("ThermalProfileSetupMappingGroupBoxHeader"); } }
        public static string ExperimentSetupMappingArea { get { return GetLocalizedString("ExperimentSetupMappingArea"); } }
        public static string PlateSetupMappingArea { get { return GetLocalizedString("PlateSetupMappingArea"); } }
        public static string ThermalProfileSetupMappingArea { get { return GetLocalizedString("ThermalProfileSetupMappingArea"); } }
        public static string ThresholdFluorescenceMappingArea { get { return GetLocalizedString("ThresholdFluorescenceMappingArea"); } }
        public static string DefaultOpticalModuleMappingArea { get { return GetLocalizedString("DefaultOpticalModuleMappingArea"); } }
        public static string ExperimentTypeMapping { get { return GetLocalizedString("ExperimentTypeMapping"); } }
        public static string ExperimentNameMapping { get { return GetLocalizedString("ExperimentNameMapping"); } }
        public static string ExperimentNoteMapping { get { return GetLocalizedString("ExperimentNoteMapping"); } }
        public static string ExperimentUserMapping { get { return GetLocalizedString("ExperimentUserMapping"); } }
        public static string DefaultOpticalModulePathMapping { get { return GetLocalizedString("DefaultOpticalModulePathMapping"); } }
        public static string DefaultOpticalModuleDyeMapping { get { return GetLocalizedString("DefaultOpticalModuleDyeMapping"); } }
        public static string PlateTFThresholdDeltaRMapping { get { return GetLocalizedString("PlateTFThresholdDeltaRMapping"); } }
        public static string PlateWellIdMapping { get { return GetLocalizedString("PlateWellIdMapping"); } }
        public static string PlateWellNameMapping { get { return GetLocalizedString("PlateWellNameMapping"); } }
        public static string PlateWellTypeMapping { get { return GetLocalizedString("PlateWellTypeMapping"); } }
        public static string PlateSampleNameMapping { get { return GetLocalizedString("PlateSampleNameMapping"); } }
        public static string PlateDyeNameMapping { get { return GetLocalizedString("PlateDyeNameMapping"); } }
        public static string PlateTargetNameMapping { get { return GetLocalizedString("PlateTargetNameMapping"); } }
        public static string PlateReferenceDyeMapping { get { return GetLocalizedString("PlateReferenceDyeMapping"); } }
        public static string PlateSelectTargetMapping { get { return GetLocalizedString("PlateSelectTargetMapping"); } }
        public static string PlateStartingAmountMapping { get { return GetLocalizedString("PlateStartingAmountMapping"); } }
        public static string PlateAFactorOfMapping { get { return GetLocalizedString("PlateAFactorOfMapping"); } }
        public static string PlateQuantityUnitMapping { get { return GetLocalizedString("PlateQuantityUnitMapping"); } }
        public static string PlateNormalizerDyeMapping { get { return GetLocalizedString("PlateNormalizerDyeMapping"); } }
        public static string PlateBiologicalReplicateMapping { get { return GetLocalizedString("PlateBiologicalReplicateMapping"); } }
        public static string PlateAssignReplicateNumMapping { get { return GetLocalizedString("PlateAssignReplicateNumMapping"); } }
        public static string PlateAlleleAMapping { get { return GetLocalizedString("PlateAlleleAMapping"); } }
        public static string PlateAlleleBMapping { get { return GetLocalizedString("PlateAlleleBMapping"); } }
        /// <summary>
        /// The property name and its key share the spelling "PlatDNAExtractionNumeMapping". The
        /// tables must use exactly that spelling, because any other spelling of the entry alone
        /// makes this getter return the key text.
        /// </summary>
        public static string PlatDNAExtractionNumeMapping { get { return GetLocalizedString("PlatDNAExtractionNumeMapping"); } }
        public static string PlateAssayNameMapping { get { return GetLocalizedString("PlateAssayNameMapping"); } }
        public static string PlateWellNoteMapping { get { return GetLocalizedString("PlateWellNoteMapping"); } }
        public static string ThermalProfileSegmentNumMapping { get { return GetLocalizedString("ThermalProfileSegmentNumMapping"); } }
        public static string ThermalProfileSegmentTypeMapping { get { return GetLocalizedString("ThermalProfileSegmentTypeMapping"); } }
        public static string ThermalProfilePlateauNumMapping { get { return GetLocalizedString("ThermalProfilePlateauNumMapping"); } }
        public static string ThermalProfileTemperatureMapping { get { return GetLocalizedString("ThermalProfileTemperatureMapping"); } }
        public static string ThermalProfilePlateauMapping { get { return GetLocalizedString("ThermalProfilePlateauMapping"); } }
        public static string ThermalProfileCyclesMapping { get { return GetLocalizedString("ThermalProfileCyclesMapping"); } }
        public static string ThermalProfileDataCollectionMarkerMapping { get { return GetLocalizedString("ThermalProfileDataCollectionMarkerMapping"); } }
        public static string ThermalProfileResolutionMapping { get { return GetLocalizedString("ThermalProfileResolutionMapping"); } }
        public static string ThermalProfileSoakTimeMapping { get { return GetLocalizedString("ThermalProfileSoakTimeMapping"); } }

        public static string TFTermMapping { get { return GetLocalizedString("TFTermMapping"); } }
        public static string TFTargetMapping { get { return GetLocalizedString("TFTargetMapping"); } }
        public static string TFValueMapping { get { return GetLocalizedString("TFValueMapping"); } }

        /// <summary>
        /// These four keys differ only in suffix and letter case. String keys in a
        /// ResourceDictionary compare case-sensitively, so "TFTerm_R", "TFTerm_Rn", "TFTerm_dR" and
        /// "TFTerm_dRn" are separate entries that each need their own value.
        /// </summary>
        public static string TFTerm_R { get { return GetLocalizedString("TFTerm_R"); } }
        public static string TFTerm_Rn { get { return GetLocalizedString("TFTerm_Rn"); } }
        public static string TFTerm_dR { get { return GetLocalizedString("TFTerm_dR"); } }
        public static string TFTerm_dRn { get { return GetLocalizedString("TFTerm_dRn"); } }

        /// <summary>
        /// GetLocalizedString returns the stored text unchanged, so any placeholders in these
        /// messages reach the caller exactly as they are written in the table.
        /// </summary>
        public static string LIMSImportError { get { return GetLocalizedString("LIMSImportError"); } }
        public static string LIMSImportFailed { get { return GetLocalizedString("LIMSImportFailed"); } }
        public static string LIMSImportDelimiterNotFoundError { get { return GetLocalizedString("LIMSImportDelimiterNotFoundError"); } }
        public static string LIMSImportGetDataGeneralError { get { return GetLocalizedString("LIMSImportGetDataGeneralError"); } }

        // the exception message of Section doesn't have [] around it
        public static string LIMSImportSectionNotFoundError { get { return GetLocalizedString("LIMSImportSectionNotFoundError"); } }

        // the exception message of General/Type/Analysis doesn't have Section
        public static string LIMSImportGeneralNotFoundError { get { return GetLocalizedString("LIMSImportGeneralNotFoundError"); } }
        /// <summary>
        /// Each error message below is a separate key. A table that lacks one of them falls back
        /// for that key alone, so Chinese or Dx messages can mix with default ones in the same
        /// session.
        /// </summary>
        public static string LIMSImportGeneralSetupError { get { return GetLocalizedString("LIMSImportGeneralSetupError"); } }
        public static string LIMSImportGeneralFailedError { get { return GetLocalizedString("LIMSImportGeneralFailedError"); } }
        public static string LIMSImportColumnHeaderMissingError { get { return GetLocalizedString("LIMSImportColumnHeaderMissingError"); } }
        public static string LIMSImportTooManyDataFieldsError { get { return GetLocalizedString("LIMSImportTooManyDataFieldsError"); } }
        public static string LIMSImportColumnMissingError { get { return GetLocalizedString("LIMSImportColumnMissingError"); } }
        public static string LIMSImportDataMissingError { get { return GetLocalizedString("LIMSImportDataMissingError"); } }
        /// <summary>
        /// This is the only property whose key differs from its name: it reads
        /// "LIMSImportDataInvalidSegmentSequencing". Searching the tables for the property name
        /// finds nothing, and the entry must keep the longer key for this getter to find it.
        /// </summary>
        public static string LIMSImportDataInvalidSegmentSequence { get { return GetLocalizedString("LIMSImportDataInvalidSegmentSequencing"); } }
        public static string LIMSImportDataMissingInRowError { get { return GetLocalizedString("LIMSImportDataMissingInRowError"); } }
        public static string LIMSImportReadFieldDataInRowError { get { return GetLocalizedString("LIMSImportReadFieldDataInRowError"); } }
        public static string LIMSImportReadFieldDataInSettingError { get { return GetLocalizedString("LIMSImportReadFieldDataInSettingError"); } }
        public static string LIMSImportInvalidedDataError { get { return GetLocalizedString("LIMSImportInvalidedDataError"); } }
        public static string LIMSImportInvalidedSettingError { get { return GetLocalizedString("LIMSImportInvalidedSettingError"); } }
        public static string LIMSImportInvalidedDataInRowError { get { return GetLocalizedString("LIMSImportInvalidedDataInRowError"); } }
        public static string LIMSImportInvalidedDataInSettingError { get { return GetLocalizedString("LIMSImportInvalidedDataInSettingError"); } }
        public static string LIMSImportRepeatedFieldColumnError { get { return GetLocalizedString("LIMSImportRepeatedFieldColumnError"); } }
        public static string LIMSImportRepeatedDataError { get { return GetLocalizedString("LIMSImportRepeatedDataError"); } }
        public static string LIMSImportRepeatedDataInSettingError { get { return GetLocalizedString("LIMSImportRepeatedDataInSettingError"); } }
        public static string LIMSImportRepeatedDataInRowError { get { return GetLocalizedString("LIMSImportRepeatedDataInRowError"); } }
        public static string LIMSImportLimitUpToError { get { return GetLocalizedString("LIMSImportLimitUpToError"); } }
        public static string LIMSImportLimitOnlyOneError { get { return GetLocalizedString("LIMSImportLimitOnlyOneError"); } }
        public static string LIMSImportLimitInSettingError { get { return GetLocalizedString("LIMSImportLimitInSettingError"); } }
        public static string LIMSImportRangeError { get { return GetLocalizedString("LIMSImportRangeError"); } }
        public static string LIMSImportAmpCycleExceedLimit { get { return GetLocalizedString("LIMSImportAmpCycleExceedLimit"); } }
        public static string LIMSImportInconsistentDataError { get { return GetLocalizedString("LIMSImportInconsistentDataError"); } }
        public static string LIMSImportInconsistentSettingError { get { return GetLocalizedString("LIMSImportInconsistentSettingError"); } }
        public static string LIMSImportUnsupportedError { get { return GetLocalizedString("LIMSImportUnsupportedError"); } }
        public static string LIMSImportUnsupportedSettingError { get { return GetLocalizedString("LIMSImportUnsupportedSettingError"); } }

        // the exception message of General/Type/Analysis doesn't have Section
        public static string LIMSImportGeneralNotSpecifiedError { get { return GetLocalizedString("LIMSImportGeneralNotSpecifiedError"); } }
        /// <summary>
        /// Like the messages above, these three read one key each, and a missing one surfaces as
        /// its key text rather than as an error.
        /// </summary>
        public static string LIMSImportMixedMeltResolutionError { get { return GetLocalizedString("LIMSImportMixedMeltResolutionError"); } }
        public static string LIMSImportMixedSoakTimeHRMError { get { return GetLocalizedString("LIMSImportMixedSoakTimeHRMError"); } }
        public static string LIMSImportTooManyHeadersError { get { return GetLocalizedString("LIMSImportTooManyHeadersError"); } }
        #endregion


        /// <summary>
        /// These properties sit outside any region but use the same lookup and fallback as every
        /// other property in the class.
        /// </summary>
        public static string LimsExportPathTooLong { get { return GetLocalizedString("LimsExportPathTooLong"); } }
        public static string LimsExportGeneralError { get { return GetLocalizedString("LimsExportGeneralError"); } }
        public static string DataCannotReadError { get { return GetLocalizedString("DataCannotReadError"); } }
        /// <summary>
        /// Number and DecimalNumber return table text, not a number format. The culture passed to
        /// UpdateNewCulture only chooses which table is read; nothing here changes how numbers are
        /// formatted.
        /// </summary>
        public static string Number { get { return GetLocalizedString("Number"); } }
        public static string DecimalNumber { get { return GetLocalizedString("DecimalNumber"); } }
        public static string ExperimentImported { get { return GetLocalizedString("ExperimentImported"); } }
        public static string ImportFileInfo { get { return GetLocalizedString("ImportFileInfo"); } }
        public static string ImportingPage { get { return GetLocalizedString("ImportingPage"); } }
        /// <summary>
        /// A key found nowhere returns as itself, so a missing "Undefined" entry yields the text
        /// "Undefined" and cannot be told apart from a found one.
        /// </summary>
        public static string Undefined { get { return GetLocalizedString("Undefined"); } }

        // Settings for 3.2
        public static string SuffixAllInOne { get { return GetLocalizedString("SuffixAllInOne"); } }

        // analysis template
        public static string ExceptionSerializeTemplateOnSave { get { return GetLocalizedString("ExceptionSerializeTemplateOnSave"); } }
        /// <summary>
        /// The template exception messages are looked up at the time of the get. A message read
        /// before UpdateNewCulture has run is its key, not translated text.
        /// </summary>
        public static string ExceptionSerializeTemplateOnUpdate { get { return GetLocalizedString("ExceptionSerializeTemplateOnUpdate"); } }
        public static string ExceptionDeserializeTemplateOnUpdate { get { return GetLocalizedString("ExceptionDeserializeTemplateOnUpdate"); } }
        public static string ExceptionSerializeTemplateOrListDuringAppLaunch { get { return GetLocalizedString("ExceptionSerializeTemplateOrListDuringAppLaunch"); } }
        public static string ExceptionDeserializeSelectedTemplateDuringAppLaunch { get { return GetLocalizedString("ExceptionDeserializeSelectedTemplateDuringAppLaunch"); } }
        public static string ExceptionDeserializeDuringAnalysisTemplateListAppLaunch { get { return GetLocalizedString("ExceptionDeserializeDuringAnalysisTemplateListAppLaunch"); } }
        public static string ExceptionMsgOnSavingAnalysisTemplate { get { return GetLocalizedString("ExceptionMsgOnSavingAnalysisTemplate"); } }
        public static string ExceptionMsgOnDeleteAnalysisTemplate { get { return GetLocalizedString("ExceptionMsgOnDeleteAnalysisTemplate"); } }
        public static string ExceptionMsgOnUpdateWhenComboBoxTextChanged { get { return GetLocalizedString("ExceptionMsgOnUpdateWhenComboBoxTextChanged"); } }
        public static string FirmwareVersionNotCompatibleWithSoftwareVersion { get { return GetLocalizedString("FirmwareVersionNotCompatibleWithSoftwareVersion"); } }

        public static string ExceptionMessageDuringApplyAnalysisSetting { get { return GetLocalizedString("ExceptionMessageDuringApplyAnalysisSetting"); } }
        public static string OpenAndLoadPresetAnalysisSettingErrorMessage { get { return GetLocalizedString("OpenAndLoadPresetAnalysisSettingErrorMessage"); } }

        /// <summary>
        /// If this is read before any table is loaded, for instance during a failure early in
        /// startup, the caller gets the key "FatalErrorClosingApplication" as its text.
        /// </summary>
        public static string FatalErrorClosingApplication { get { return GetLocalizedString("FatalErrorClosingApplication"); } }
        public static string NoPopulationDistributionDataAvailable { get { return GetLocalizedString("NoPopulationDistributionDataAvailable"); } }
        public static string FailedToGenerateThermalProfileImage { get { return GetLocalizedString("FailedToGenerateThermalProfileImage"); } }

        /// <summary>
        /// VerticalFormat and HorizontalFormat are plain text lookups; they carry no layout setting
        /// of their own.
        /// </summary>
        public static string VerticalFormat { get { return GetLocalizedString("VerticalFormat"); } }
        public static string HorizontalFormat { get { return GetLocalizedString("HorizontalFormat"); } }
        public static string UnexpectedErrorOnAccess { get { return GetLocalizedString("UnexpectedErrorOnAccess"); } }

        /// <summary>
        /// The message text comes only from the table; limits or ranges that callers need are not
        /// part of the lookup.
        /// </summary>
        public static string ExceededMaxLimitOfDataCollectionPoint { get { return GetLocalizedString("ExceededMaxLimitOfDataCollectionPoint"); } }
        public static string TouchdownSettingsNotInTheValidRange { get { return GetLocalizedString("TouchdownSettingsNotInTheValidRange"); } }


        /// <summary>
        /// The keys in this last group carry no prefix, so they share one key space with every
        /// other entry in each table. Reusing any of these names for another entry would change
        /// what these properties return.
        /// </summary>
        public static string TimeStep { get { return GetLocalizedString("TimeStep"); } }
        public static string TimeStepLabel { get { return GetLocalizedString("TimeStepLabel"); } }
        public static string TemperatureStep { get { return GetLocalizedString("TemperatureStep"); } }
        public static string TemperatureStepLabel { get { return GetLocalizedString("TemperatureStepLabel"); } }
        /// <summary>
        /// "TimeStepTooltip" and "TemperatureStepToolTip" differ in the case of "Tip". Each literal
        /// must match its table entry with that exact casing, or the key is returned instead.
        /// </summary>
        public static string TimeStepTooltip { get { return GetLocalizedString("TimeStepTooltip"); } }
        public static string TemperatureStepToolTip { get { return GetLocalizedString("TemperatureStepToolTip"); } }
    }
}
