/*
 * Backs a preferences dialog with two jobs: it sets how new experiment names are built and which
 * decimal separator export uses, and it manages named analysis-setting presets stored as XML files
 * plus a list file. The constructor reads the preset list from the analysis setting manager and
 * deserializes each existing preset file into m_listAnalysisTemplate, queuing any failures.
 * Initialize then loads the saved preferences through the property setters, and each setter
 * rebuilds the example name. The view sets TextOnComboBox and calls UpdateWhenComboBoxTextChanged
 * to toggle the add and delete buttons. ShowMessageBoxFunc and CloseDialog are invoked without
 * null checks, so the dialog must assign them before the commands run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows.Input;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.CommonControls;

using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// NonShared makes MEF create a fresh instance for each import, so every dialog starts from
    /// freshly loaded preferences and preset lists rather than sharing state.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class UserPreferenceViewModel : QPCRViewModelBase
    {
        /// <summary>
        /// Longest preset name AddButtonCommand accepts; it is checked against
        /// TextOnComboBox.Length, so a 51-character name gets a warning before any file is written.
        /// </summary>
        private const int TEMPLATE_NAME_MAX_LENGTH = 50;


        /// <summary>
        /// These strings format the date part of the custom name and are also the values saved in
        /// CustomExperimentProjectNameDateFormat. LoadPreference matches stored values against them
        /// with exact Equals, so changing one stops older stored values from matching.
        /// </summary>
        private const string MM_DD_YYYY = "MM-dd-yyyy";
        private const string DD_MM_YYYY = "dd-MM-yyyy";
        private const string YYYY_MM_DD = "yyyy-MM-dd";

        /// <summary>
        /// Prefix that LogErrorMessage puts in front of the method name in temp-log lines.
        /// </summary>
        private const string USER_PREFERENCE_VIEW_MODEL_CS = "UserPreferenceViewModel.cs";


        // private:
        private string m_experimentProjectExampleName;


        // private:
        private string m_newExperimentProjectName;


        // private:
        private string m_defaultExperimentProjectName;


        // private:
        private string m_currentExperimentType;


        // private:
        private string m_exampleExportFormatLabel;


        // private:
        private bool m_isExportDecimalPoint;


        // private:
        private bool m_isExportDecimalComma;


        // private:
        private bool m_isDefaultExperimentProjectName;


        // private:
        private bool m_isCustomExperimentProjectName;


        // private:
        private bool m_isExperimentType;


        // private:
        private bool m_isDate;


        // private:
        private bool m_isTime;


        // private:
        private bool m_isMmDdYyyy;


        // private:
        private bool m_isDdMmYyyy;


        // private:
        private bool m_isYyyyMmDd;

        /// <summary>
        /// Mirrors the ApplySetOnNewExperiments flag of the preset shown; SaveAnalysisTermTemplate
        /// writes it back into the preset.
        /// </summary>
        private bool m_isApplyNewExperiment;
        /// <summary>
        /// Mirrors ApplySetOnOpenedExperiments in the same way as the flag above.
        /// </summary>
        private bool m_isApplyOpenedExperiment;
        /// <summary>
        /// Set by AddButtonCommand after a successful save; no change notification is raised for
        /// it.
        /// </summary>
        private string m_selectedTemplate;

        /// <summary>
        /// Add is turned on for non-empty text that names no known preset; delete is turned on when
        /// the text names one (see UpdateWhenComboBoxTextChanged).
        /// </summary>
        private bool m_isEnableAddSet;
        private bool m_isEnableDeleteSet;

        /// <summary>
        /// Combo box text, compared with preset names by exact, case-sensitive string equality
        /// everywhere in this class.
        /// </summary>
        private string m_TextOnComboBox;


        // private:
        private UserPreferenceConfiguration m_userPreferenceConfiguration;

        //sample analysis settings
        private PreSetAnalysisTermSettings m_analysisTermSettingSelected;
        /// <summary>
        /// The manager's list as it stood at construction; Delete and the save methods read the
        /// manager's current AnalysisCollectionList directly instead of this field.
        /// </summary>
        private AnalysisTermSettingTemplateCollectionList m_analysisTermSettingCollectionList;
        /// <summary>
        /// Owns the preset folder, the list file path and (de)serialization; its
        /// AnalysisCollectionList and SelectedAnalysisCriteriaTemplate are objects shared with the
        /// rest of the program and are mutated in place here.
        /// </summary>
        private IAnalysisTermSettingManager m_analysisTermSettingManager;

        /// <summary>
        /// Holds the answer of the latest question box only while a command runs; every command's
        /// finally block resets it to null.
        /// </summary>
        private MessageDialogViewModel m_messageDialogViewModel;

        /// <summary>
        /// Pairs each preset name with its deserialized settings. It only has entries for files
        /// that existed and parsed, so it can hold fewer names than m_listFileNameForTemplate.
        /// </summary>
        private List<KeyValuePair<string, PreSetAnalysisTermSettings>> m_listAnalysisTemplate;
        /// <summary>
        /// Every name in the list file, whether or not its preset file exists or could be read; the
        /// combo box checks and the delete command search this list.
        /// </summary>
        private List<string> m_listFileNameForTemplate = new List<string>();
        /// <summary>
        /// Messages gathered during construction; they wait for ShowLoadingErrors because
        /// ShowMessageBoxFunc cannot have been set while the constructor runs.
        /// </summary>
        private readonly List<string> m_loadingErrors = new List<string>();


        /// <summary>
        /// Services are fetched from the service locator, and the only constructor argument is the
        /// experiment type text used in custom names.
        /// </summary>
        [ImportingConstructor]
        public UserPreferenceViewModel(string experimentType)
        {
            m_experimentService = ServiceLocator.Current.GetInstance<IExperimentService>() as IExtendedExperimentService;
            m_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

            m_analysisTermSettingManager = ServiceLocator.Current.GetInstance<IAnalysisTermSettingManager>();
            // Errors the settings manager collected while loading are shown once (by ShowLoadingErrors,
            // when the dialog has set ShowMessageBoxFunc), then the list is cleared and dropped so
            // later dialogs do not repeat them.
            if (m_analysisTermSettingManager.ExceptionString != null && m_analysisTermSettingManager.ExceptionString.Count > 0)
            {
                // Only the first message the manager collected is kept; the rest are dropped by
                // the Clear below.
                m_loadingErrors.Add(m_analysisTermSettingManager.ExceptionString[0]);
                m_analysisTermSettingManager.ExceptionString.Clear();
                m_analysisTermSettingManager.ExceptionString = null;
            }

            // Set before Initialize so that the custom name built while LoadPreference runs can
            // already include the type.
            CurrentExperimentType = experimentType;

            // Created even when the manager has no collection list, so the lookups later see an
            // empty list rather than null.
            m_listAnalysisTemplate = new List<KeyValuePair<string, PreSetAnalysisTermSettings>>();
            if (m_analysisTermSettingManager.AnalysisCollectionList != null)
            {
                m_analysisTermSettingCollectionList = m_analysisTermSettingManager.AnalysisCollectionList;
                foreach (Template item in m_analysisTermSettingCollectionList.ListTemplate)
                {
                    // The name is recorded before the existence check, so a preset whose file is
                    // missing still appears in the combo box.
                    m_listFileNameForTemplate.Add(item.FileName);

                    // A missing file is skipped silently, with no entry in m_listAnalysisTemplate
                    // and no queued error.
                    if (File.Exists(item.FilePath))
                    {
                       try
                       {
                            PreSetAnalysisTermSettings data = m_analysisTermSettingManager.DeserializeFile(item.FilePath, typeof(PreSetAnalysisTermSettings)) as PreSetAnalysisTermSettings;
                            m_listAnalysisTemplate.Add(new KeyValuePair<string, PreSetAnalysisTermSettings>(item.FileName, data));
                       }
                       catch (Exception ex)
                       {
                           Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                           // A file that fails to parse is logged and reported later by name;
                           // loading goes on with the next preset.
                           m_loadingErrors.Add(string.Format(LocalizationManager.ExceptionDeserializeTemplateOnUpdate, item.FileName));
                       }
                    }
                }

                // The combo box starts on the preset the list file marks as selected.
                TextOnComboBox = m_analysisTermSettingCollectionList.SelectedTemplateName;
                if (!string.IsNullOrEmpty(m_analysisTermSettingCollectionList.SelectedTemplateName))
                {
                    // The apply flags come from the manager's currently selected template object,
                    // not from the files deserialized above.
                    m_analysisTermSettingSelected = m_analysisTermSettingManager.SelectedAnalysisCriteriaTemplate;
                    IsApplyNewExperiment = m_analysisTermSettingSelected.ApplySetOnNewExperiments;
                    IsApplyOpenedExperiment = m_analysisTermSettingSelected.ApplySetOnOpenedExperiments;
                }
            }

            // Runs last, so every setter fired from LoadPreference already sees the loaded lists
            // and CurrentExperimentType.
            Initialize();
        }


        /// <summary>
        /// Shows the errors met while the presets were read; the dialog calls it once it has set
        /// <see cref="ShowMessageBoxFunc"/>.
        /// </summary>
        public void ShowLoadingErrors()
        {
            // Each queued error gets its own warning box, in queue order: the manager's message
            // first, then each preset that failed to parse.
            foreach (string error in m_loadingErrors)
            {
                ShowMessageBoxFunc(error, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
            }
            // Clearing the queue means a second call shows nothing.
            m_loadingErrors.Clear();
        }

        /// <summary>
        /// Called after the add and delete commands, whether or not anything changed, so the view
        /// can reload its items; both call sites check it for null.
        /// </summary>
        public Action RefreshComboBoxItem { get; set; }

        /// <summary>
        /// DefaultPageOKButtonCommand calls this without a null check; Dispose clears it.
        /// </summary>
        public Action CloseDialog { get; set; }

        /// <summary>
        /// Shows a message box and returns its view model; the commands read DialogResult from the
        /// returned object to decide whether to go on.
        /// </summary>
        public Func<string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageDialogViewModel> ShowMessageBoxFunc { get; set; }

        public ICommand OkCloseCommand { get; private set; }
        public ICommand CancelCloseCommand { get; private set; }
        public ICommand AddButtonCommand { get; private set; }
        public ICommand DeleteButtonCommand { get; private set; }
        public ICommand DefaultPageOKButtonCommand { get; private set; }

        /// <summary>
        /// LoadPreference replaces the whole object; SavePreference writes into it field by field.
        /// </summary>
        public UserPreferenceConfiguration UserPreferenceConfiguration
        {
            get { return m_userPreferenceConfiguration; }
            set
            {
                if (m_userPreferenceConfiguration == value)
                {
                    return;
                }
                m_userPreferenceConfiguration = value;
                RaisePropertyChanged(() => UserPreferenceConfiguration);
            }
        }

        /// <summary>
        /// Setting the text does not by itself update the buttons or apply flags; the view has to
        /// call UpdateWhenComboBoxTextChanged.
        /// </summary>
        public string TextOnComboBox
        {
            get { return m_TextOnComboBox; }
            set
            {
                if(m_TextOnComboBox == value)
                    return;

                m_TextOnComboBox = value;
                RaisePropertyChanged(() => TextOnComboBox);
            }
        }


        public string CurrentExperimentType
        {
            get { return m_currentExperimentType; }
            set
            {
                if (m_currentExperimentType == value)
                {
                    return;
                }
                m_currentExperimentType = value;
                RaisePropertyChanged(() => CurrentExperimentType);
            }
        }


        public string DefaultExperimentProjectName
        {
            get { return m_defaultExperimentProjectName; }
            set
            {
                if (m_defaultExperimentProjectName == value)
                {
                    return;
                }
                m_defaultExperimentProjectName = value;
                RaisePropertyChanged(() => DefaultExperimentProjectName);
            }
        }


        /// <summary>
        /// Unlike the other setters, this one raises a change notification even when the value is
        /// unchanged.
        /// </summary>
        public string ExperimentProjectExampleName
        {
            get { return m_experimentProjectExampleName; }
            set
            {
                m_experimentProjectExampleName = value;
                RaisePropertyChanged(() => ExperimentProjectExampleName);
            }
        }


        /// <summary>
        /// Plain storage with no change notification.
        /// </summary>
        public string SelectedTemplate
        {
            get { return m_selectedTemplate; }
            set { m_selectedTemplate = value; }
        }


        public string NewExperimentProjectName
        {
            get { return m_newExperimentProjectName; }
            set
            {
                if (m_newExperimentProjectName == value)
                {
                    return;
                }
                m_newExperimentProjectName = value;
                RaisePropertyChanged(() => NewExperimentProjectName);
            }
        }


        public string ExampleExportFormatLabel
        {
            get { return m_exampleExportFormatLabel; }
            set
            {
                if (m_exampleExportFormatLabel == value)
                {
                    return;
                }
                m_exampleExportFormatLabel = value;
                RaisePropertyChanged(() => ExampleExportFormatLabel);
            }
        }


        /// <summary>
        /// Also swaps the example label. When LoadPreference loads a point preference, this setter
        /// shows the point text; setting IsExportDecimalComma to false right after is a no-op while
        /// it is still at its default false.
        /// </summary>
        public bool IsExportDecimalPoint
        {
            get { return m_isExportDecimalPoint; }
            set
            {
                if (m_isExportDecimalPoint == value)
                {
                    return;
                }
                m_isExportDecimalPoint = value;
                RaisePropertyChanged(() => IsExportDecimalPoint);
                ExampleExportFormatLabel = value ?
                                           LocalizationManager.GetLocalizedString("ExampleExportFormatPoint") :
                                           LocalizationManager.GetLocalizedString("ExampleExportFormatComma");
            }
        }


        /// <summary>
        /// Mirror of IsExportDecimalPoint: true shows the comma example, false shows the point
        /// example.
        /// </summary>
        public bool IsExportDecimalComma
        {
            get { return m_isExportDecimalComma; }
            set
            {
                if (m_isExportDecimalComma == value)
                {
                    return;
                }
                m_isExportDecimalComma = value;
                RaisePropertyChanged(() => IsExportDecimalComma);
                ExampleExportFormatLabel = value ?
                                           LocalizationManager.GetLocalizedString("ExampleExportFormatComma") :
                                           LocalizationManager.GetLocalizedString("ExampleExportFormatPoint");
            }
        }


        /// <summary>
        /// Also sets IsCustomExperimentProjectName to the opposite, so the two behave as a radio
        /// pair. The preview is rebuilt twice, once inside the custom setter and once here.
        /// </summary>
        public bool IsDefaultExperimentProjectName
        {
            get { return m_isDefaultExperimentProjectName; }
            set
            {
                if (m_isDefaultExperimentProjectName == value)
                {
                    return;
                }
                m_isDefaultExperimentProjectName = value;
                IsCustomExperimentProjectName = !m_isDefaultExperimentProjectName;
                RaisePropertyChanged(() => IsDefaultExperimentProjectName);
                UpdateNewExperimentProjectName();
            }
        }


        /// <summary>
        /// Any change, on or off, forces IsExperimentType to true, so the type part starts ticked.
        /// This setter does not change IsDefaultExperimentProjectName back.
        /// </summary>
        public bool IsCustomExperimentProjectName
        {
            get { return m_isCustomExperimentProjectName; }
            set
            {
                if (m_isCustomExperimentProjectName == value)
                {
                    return;
                }
                m_isCustomExperimentProjectName = value;
                IsExperimentType = true;
                RaisePropertyChanged(() => IsCustomExperimentProjectName);
                UpdateNewExperimentProjectName();
            }
        }

        public bool IsApplyNewExperiment
        {
            get { return m_isApplyNewExperiment; }
            set
            {
                if (m_isApplyNewExperiment == value)
                {
                    return;
                }
                m_isApplyNewExperiment = value;
                RaisePropertyChanged(() => IsApplyNewExperiment);
            }
        }


        public bool IsApplyOpenedExperiment
        {
            get { return m_isApplyOpenedExperiment; }
            set
            {
                if (m_isApplyOpenedExperiment == value)
                {
                    return;
                }
                m_isApplyOpenedExperiment = value;
                RaisePropertyChanged(() => IsApplyOpenedExperiment);
            }
        }


        /// <summary>
        /// This flag and the date, time and format flags below all rebuild the preview whenever
        /// they change.
        /// </summary>
        public bool IsExperimentType
        {
            get { return m_isExperimentType; }
            set
            {
                if (m_isExperimentType == value)
                {
                    return;
                }
                m_isExperimentType = value;
                RaisePropertyChanged(() => IsExperimentType);
                UpdateNewExperimentProjectName();
            }
        }


        /// <summary>
        /// The guard reads the IsDate getter rather than the field, which gives the same value.
        /// </summary>
        public bool IsDate
        {
            get { return m_isDate; }
            set
            {
                if (IsDate == value)
                {
                    return;
                }
                m_isDate = value;
                RaisePropertyChanged(() => IsDate);
                UpdateNewExperimentProjectName();
            }
        }


        public bool IsTime
        {
            get { return m_isTime; }
            set
            {
                if (m_isTime == value)
                {
                    return;
                }
                m_isTime = value;
                RaisePropertyChanged(() => IsTime);
                UpdateNewExperimentProjectName();
            }
        }


        public bool IsMmDdYyyy
        {
            get { return m_isMmDdYyyy; }
            set
            {
                if (m_isMmDdYyyy == value)
                {
                    return;
                }
                m_isMmDdYyyy = value;
                RaisePropertyChanged(() => IsMmDdYyyy);
                UpdateNewExperimentProjectName();
            }
        }


        public bool IsDdMmYyyy
        {
            get { return m_isDdMmYyyy; }
            set
            {
                if (m_isDdMmYyyy == value)
                {
                    return;
                }
                m_isDdMmYyyy = value;
                RaisePropertyChanged(() => IsDdMmYyyy);
                UpdateNewExperimentProjectName();
            }
        }


        public bool IsYyyyMmDd
        {
            get { return m_isYyyyMmDd; }
            set
            {
                if (m_isYyyyMmDd == value)
                {
                    return;
                }
                m_isYyyyMmDd = value;
                RaisePropertyChanged(() => IsYyyyMmDd);
                UpdateNewExperimentProjectName();
            }
        }

        public bool IsEnableAddSet
        {
            get { return m_isEnableAddSet; }
            set
            {
                if (m_isEnableAddSet == value)
                    return;

                m_isEnableAddSet = value;
                RaisePropertyChanged(() => IsEnableAddSet);
            }
        }

        public bool IsEnableDeleteSet
        {
            get { return m_isEnableDeleteSet; }
            set
            {
                if (m_isEnableDeleteSet == value)
                    return;

                m_isEnableDeleteSet = value;
                RaisePropertyChanged(() => IsEnableDeleteSet);
            }
        }

        /// <summary>
        /// With custom naming, at least one of type, date or time must be ticked; default naming
        /// always passes. For example, custom naming with all three cleared gives false, and OK
        /// then shows ValidateOptionErrorMsg.
        /// </summary>
        public bool CanClose
        {
            get
            {
                return IsCustomExperimentProjectName ?
                    IsExperimentType || IsDate || IsTime :
                    true;
            }
        }
        /// <summary>
        /// Delete and SaveAnalysisTermTemplate mutate this same list object, and the setter's
        /// reference check cannot see those changes; SaveAnalysisTermTemplate raises the
        /// notification itself.
        /// </summary>
        public List<string> FileNameForTemplate
        {
            get { return m_listFileNameForTemplate; }
            set
            {
                if (m_listFileNameForTemplate == value)
                {
                    return;
                }
                m_listFileNameForTemplate = value;
                RaisePropertyChanged(() => FileNameForTemplate);
            }
        }


        /// <summary>
        /// Runs from the constructor after the preset lists are built; the preference setters in
        /// LoadPreference depend on it.
        /// </summary>
        private void Initialize()
        {
            // Builds the localized word for Experiment, a space, and the selected experiment key;
            // for key "3" it gives that word followed by " 3".
            DefaultExperimentProjectName = string.Format("{0} {1}",
                                                         LocalizationManager.GetLocalizedString("Experiment"),
                                                         m_experimentService.SelectedExperimentKey);
            // IsExportDecimalPoint still holds its default false at this point, so the label
            // starts empty. LoadPreference then changes either the point or the comma flag, and
            // that setter overwrites the label.
            ExampleExportFormatLabel = IsExportDecimalPoint ? LocalizationManager.GetLocalizedString("ExampleExportFormat") : string.Empty;

            LoadPreference();
        }

        /// <summary>
        /// Looks up the preset by exact name and copies its two apply flags into the checkboxes; an
        /// unknown name or a null list leaves the flags unchanged.
        /// </summary>
        public void UpdateUIOptionSetting(string selectedTemplate, bool applyFullPath)
        {
            if (m_listAnalysisTemplate != null)
            {
                foreach (KeyValuePair<string, PreSetAnalysisTermSettings> item in m_listAnalysisTemplate)
                {
                    if (item.Key == selectedTemplate)
                    {
                        IsApplyNewExperiment = item.Value.ApplySetOnNewExperiments;
                        IsApplyOpenedExperiment = item.Value.ApplySetOnOpenedExperiments;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Restores the custom parts: type ticked, date off with MM-dd-yyyy preselected, time off.
        /// Because it runs whenever the preview is built with default naming, switching to custom
        /// always starts from these choices.
        /// </summary>
        private void ResetCustomExperimentProjectNameOption()
        {
            IsExperimentType = true;
            IsDate = false;
            IsMmDdYyyy = true;
            IsDdMmYyyy = false;
            IsYyyyMmDd = false;
            IsTime = false;
        }

        /// <summary>
        /// An exact match with a known name enables delete, disables add and loads that preset's
        /// apply flags. Otherwise delete is turned off, and add is turned on only for non-empty
        /// text; for empty text add keeps its previous state.
        /// </summary>
        public void UpdateWhenComboBoxTextChanged()
        {
            try
            {
                foreach (string file in FileNameForTemplate)
                {
                    if (!string.IsNullOrEmpty(TextOnComboBox) && file == TextOnComboBox)
                    {
                        IsEnableDeleteSet = true;
                        IsEnableAddSet = false;

                        UpdateUIOptionSetting(TextOnComboBox, true);

                        return;
                    }
                }
                if (!string.IsNullOrEmpty(TextOnComboBox))
                    IsEnableAddSet = true;

                IsEnableDeleteSet = false;
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                // ShowMessageBoxFunc must be set here as well, since the catch block calls it
                // directly.
                ShowMessageBoxFunc(LocalizationManager.ExceptionMsgOnUpdateWhenComboBoxTextChanged, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
            }
        }

        /// <summary>
        /// Builds the preview shown as ExperimentProjectExampleName and the name stored in
        /// NewExperimentProjectName from the naming flags, CurrentExperimentType, the current clock
        /// time and the experiment key.
        /// </summary>
        private void UpdateNewExperimentProjectName()
        {
            // Placeholder shown when no name part would appear: the localized SelectOption text in
            // angle brackets.
            string defaultprojectName = string.Format("<{0}>", LocalizationManager.GetLocalizedString("SelectOption"));
            string projectName = string.Empty;
            // With no experiment service, or no experiment opened yet, the key falls back to "1" so
            // the preview still shows a number.
            string experimentKey = m_experimentService != null && m_experimentService.SelectedExperimentKey != null ? m_experimentService.SelectedExperimentKey.Trim() : "1";
            if (IsDefaultExperimentProjectName)
            {
                // In default mode the name is DefaultExperimentProjectName as built in Initialize.
                projectName = DefaultExperimentProjectName;
                // The reset sets properties whose setters call this method again; each nested call
                // returns early once its value is unchanged, so the recursion ends.
                ResetCustomExperimentProjectNameOption();
            }
            else if (IsCustomExperimentProjectName)
            {
                string experimentType = string.Empty;
                string date = string.Empty;
                string time = string.Empty;
                // The clock is read once, so the date and time parts describe the same moment.
                DateTime currentTime = DateTime.Now;
                if (IsExperimentType)
                {
                    experimentType = CurrentExperimentType;
                }
                if (IsDate)
                {
                    date = IsMmDdYyyy ? string.Format("{0:" + MM_DD_YYYY + "}", currentTime) :
                           IsDdMmYyyy ? string.Format("{0:" + DD_MM_YYYY + "}", currentTime) :
                           IsYyyyMmDd ? string.Format("{0:" + YYYY_MM_DD + "}", currentTime) : string.Empty;
                }
                else
                {
                    // When date is off the format choice returns to MM-dd-yyyy. These setters
                    // re-enter this method, and the nested call stops once the values settle.
                    IsMmDdYyyy = true;
                    IsDdMmYyyy = false;
                    IsYyyyMmDd = false;
                }
                if (IsTime)
                {
                    // Hours use 24-hour form; 14:05 gives "14h05m".
                    time = string.Format("{0:HH}h{0:mm}m", currentTime);
                }
                // Picks among three shapes: type only gives "type key", type with time gives "type
                // time key", and anything else uses all four slots, with TrimStart dropping
                // leading blanks. For example, only time ticked at 14:05 with key "2" formats as "
                // 14h05m 2" and trims to "14h05m 2".
                projectName = IsExperimentType && !IsDate && !IsTime ? string.Format("{0} {1}", experimentType.Trim(), experimentKey) :
                              IsExperimentType && !IsDate && IsTime ? string.Format("{0} {1} {2}", experimentType.Trim(), time.Trim(), experimentKey).TrimStart() :
                              string.Format("{0} {1} {2} {3}", experimentType.Trim(), date.Trim(), time.Trim(), experimentKey).TrimStart();
            }

            // With every part cleared, key "2" gives "   2", which trims to "2" and equals the
            // key, so the preview shows "Eg. " followed by the placeholder instead of a bare
            // number.
            ExperimentProjectExampleName = string.Format("Eg. {0}",
                (string.IsNullOrEmpty(projectName) || projectName.Equals(experimentKey)) ? defaultprojectName : projectName);
            // The example name was just set to text starting with "Eg. ", so it is never empty
            // here and the stored name is projectName.
            NewExperimentProjectName = string.IsNullOrEmpty(m_experimentProjectExampleName) ? defaultprojectName : projectName;
        }


        /// <summary>
        /// Copies saved preferences into the properties; each assignment can fire setters that
        /// rebuild the preview, so the order of the lines below matters.
        /// </summary>
        private void LoadPreference()
        {
            UserPreferenceConfiguration = new UserPreferenceConfiguration();
            if (m_userPreferenceConfiguration != null)
            {
                bool isPointExportDecimal = m_userPreferenceConfiguration.IsExportDecimalPoint;
                IsExportDecimalPoint = isPointExportDecimal;
                // Both flags are set explicitly, so they end up opposite whatever their earlier
                // values were.
                IsExportDecimalComma = !isPointExportDecimal;
                bool isCustom = m_userPreferenceConfiguration.IsCustomExperimentProjectName;
                // Default goes first and also flips custom through its own setter. The custom
                // setter forces IsExperimentType true, and the next-but-one line overwrites that
                // with the stored value.
                IsDefaultExperimentProjectName = !isCustom;
                IsCustomExperimentProjectName = isCustom;
                IsExperimentType = m_userPreferenceConfiguration.IsCustomExperimentProjectNameType;
                IsDate = m_userPreferenceConfiguration.IsCustomExperimentProjectDate;
                if(IsDate)
                {
                    // A stored value equal to one of the three constants turns on exactly one
                    // format. Any other value, including an empty string, leaves all three off,
                    // and the date part of the name comes out empty.
                    IsDdMmYyyy = m_userPreferenceConfiguration.CustomExperimentProjectNameDateFormat.Equals(DD_MM_YYYY);
                    IsMmDdYyyy = m_userPreferenceConfiguration.CustomExperimentProjectNameDateFormat.Equals(MM_DD_YYYY);
                    IsYyyyMmDd = m_userPreferenceConfiguration.CustomExperimentProjectNameDateFormat.Equals(YYYY_MM_DD);
                }
                else
                {
                    IsDdMmYyyy = true;
                }
                // Time is loaded last, after the date format has settled.
                IsTime = m_userPreferenceConfiguration.IsCustomExperimentProjectNameTime;
            }
        }


        /// <summary>
        /// Writes the dialog state into the configuration and saves it. When default naming is
        /// chosen, the custom-only parts are stored as false or empty, so a default-naming save
        /// clears the stored type, date, format and time choices.
        /// </summary>
        private void SavePreference()
        {
             m_userPreferenceConfiguration = m_userPreferenceConfiguration ?? new UserPreferenceConfiguration();
             m_userPreferenceConfiguration.IsExportDecimalPoint = IsExportDecimalPoint;
             m_userPreferenceConfiguration.IsCustomExperimentProjectName = IsCustomExperimentProjectName;
             m_userPreferenceConfiguration.IsCustomExperimentProjectNameType = IsCustomExperimentProjectName ? 
                                                                               IsExperimentType : false;
             m_userPreferenceConfiguration.IsCustomExperimentProjectDate = IsCustomExperimentProjectName ? IsDate : false;
             // For example, custom naming with date on and IsDdMmYyyy selected stores
             // "dd-MM-yyyy"; with date off an empty string is stored, which LoadPreference matches
             // to no format.
             m_userPreferenceConfiguration.CustomExperimentProjectNameDateFormat = IsDate && IsCustomExperimentProjectName && IsMmDdYyyy ? MM_DD_YYYY :
                                                                                   IsDate && IsCustomExperimentProjectName && IsDdMmYyyy ? DD_MM_YYYY :
                                                                                   IsDate && IsCustomExperimentProjectName && IsYyyyMmDd ? YYYY_MM_DD : string.Empty;
             m_userPreferenceConfiguration.IsCustomExperimentProjectNameTime = IsCustomExperimentProjectName ? IsTime : false;

             // A false result from Save is reported only when ShowErrorMessageAction has been set;
             // otherwise it passes silently.
             if (!UserPreferenceConfiguration.Save() && ShowErrorMessageAction != null)
             {
                ShowErrorMessageAction(LocalizationManager.GetLocalizedString("SavePreferenceError"));
             }
        }

        /// <summary>
        /// Removes a preset everywhere: from the manager's list and the list file, then the XML
        /// file on disk, then both in-memory lists. Exceptions are logged and rethrown, and the
        /// delete command shows the warning.
        /// </summary>
        public void Delete(string templateFile)
        {
            try
            {
                // Builds the preset path as manager folder, a backslash, the name, and ".xml".
                string templatePath = string.Format("{0}\\{1}", m_analysisTermSettingManager.AnalysisTermSettingFullPath, templateFile);
                string templateFilePath = string.Format("{0}.xml", templatePath);
                AnalysisTermSettingTemplateCollectionList list = m_analysisTermSettingManager.AnalysisCollectionList;

                // Deleting the selected preset also clears the selection, so the list file written
                // below does not name a removed file.
                if (list.SelectedTemplateName == templateFile)
                {
                    list.SelectedTemplateName = string.Empty;
                    list.SelectedTemplateFullPath = string.Empty;
                }

                for (int i = 0; i < list.ListTemplate.Count; i++)
                {
                    if (list.ListTemplate[i].FileName == templateFile)
                    {
                        list.ListTemplate.RemoveAt(i);
                    }
                }
                // The list is the manager's own object, changed in place and assigned back.
                m_analysisTermSettingManager.AnalysisCollectionList = list;
                // The list file is written before the preset file is deleted, so if this write
                // throws, the XML file stays on disk.
                m_analysisTermSettingManager.SerializeFile(m_analysisTermSettingManager.UserConfigFileFullPath, list.TemplateListFileName, list);
                list = null;

                if (File.Exists(templateFilePath))
                {
                    File.Delete(templateFilePath);
                }

                // Changes the shared name list in place without a change notification; the delete
                // command calls RefreshComboBoxItem afterwards.
                FileNameForTemplate.Remove(templateFile);

                if (m_listAnalysisTemplate != null)
                {
                    for (int i = 0; i < m_listAnalysisTemplate.Count; i++)
                    {
                        if (m_listAnalysisTemplate[i].Key == templateFile)
                        {
                            m_listAnalysisTemplate.RemoveAt(i);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                throw ex;
            }
        }

        /// <summary>
        /// Writes the preset named fileName with the current apply flags and, when addFileName is
        /// true, also appends it to the list file. Errors are shown at the step that failed, logged
        /// and rethrown to the calling command.
        /// </summary>
        public void SaveAnalysisTermTemplate (string fileName, bool addFileName)
        {
            try
            {
                string newFileName = string.Format("{0}.xml", fileName);
                string fullPath = string.Format("{0}\\{1}", m_analysisTermSettingManager.AnalysisTermSettingFullPath, newFileName);
                PreSetAnalysisTermSettings newTermSetting;

                // If a file already exists under this name, the manager's currently selected
                // template object is reused and only its apply flags are changed; otherwise a new
                // settings object with its own defaults is written.
                if (File.Exists(fullPath))
                {
                    newTermSetting = m_analysisTermSettingManager.SelectedAnalysisCriteriaTemplate;
                    // A smoothing point of 0 is replaced by 9, and the change is written to the
                    // temp log.
                    if (newTermSetting.SavitzkyGolaySmoothingPoint == 0)
                    {
                        newTermSetting.SavitzkyGolaySmoothingPoint = 9;
                        LogErrorMessage("Invalid SavitzkyGolay Smoothing Point. SavitzkyGolay Smoothing Point is set to default value 9.", "SaveAnalysisTermTemplate()");
                    }
                }
                else
                {
                    newTermSetting = new PreSetAnalysisTermSettings();
                }

                newTermSetting.ApplySetOnNewExperiments = IsApplyNewExperiment;
                newTermSetting.ApplySetOnOpenedExperiments = IsApplyOpenedExperiment;

                // Any entry with the same name is removed before the new one is added, so
                // UpdateUIOptionSetting finds the new flags.
                if (m_listAnalysisTemplate != null)
                {
                    for (int i = 0; i < m_listAnalysisTemplate.Count; i++)
                    {
                        if (m_listAnalysisTemplate[i].Key == fileName)
                        {
                            m_listAnalysisTemplate.RemoveAt(i);
                        }
                    }
                    m_listAnalysisTemplate.Add(new KeyValuePair<string, PreSetAnalysisTermSettings>(fileName, newTermSetting)); 
                }
               
                try
                {
                    // The preset file is written before the list file. If this write fails, the
                    // list file is left untouched, but the in-memory entry has already been
                    // replaced.
                    m_analysisTermSettingManager.SerializeFile(m_analysisTermSettingManager.AnalysisTermSettingFullPath, newFileName, newTermSetting);
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                    ShowMessageBoxFunc(string.Format(LocalizationManager.ExceptionSerializeTemplateOnSave, fileName), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                    throw ex;
                }

                // The add command passes true; the default-page OK passes false because it only
                // rewrites a preset that is already listed.
                if (addFileName)
                {
                    Template newFile = new Template();
                    newFile.FileName = fileName;
                    newFile.FilePath = fullPath;
                    // The new entry records the full path including ".xml" and is appended to the
                    // manager's shared list object.
                    AnalysisTermSettingTemplateCollectionList newTermListSetting = m_analysisTermSettingManager.AnalysisCollectionList;

                    newTermListSetting.ListTemplate.Add(newFile);
                    try
                    {
                        // The new entry is added before the list file is written, so the saved
                        // list contains this template.
                        m_analysisTermSettingManager.SerializeFile(m_analysisTermSettingManager.UserConfigFileFullPath, newTermListSetting.TemplateListFileName, newTermListSetting);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                        ShowMessageBoxFunc(LocalizationManager.ExceptionSerializeTemplateOnUpdate, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                        throw ex;
                    }

                    m_analysisTermSettingManager.AnalysisCollectionList = newTermListSetting;

                    FileNameForTemplate.Add(fileName);
                    // The list was changed in place, so the notification is raised here; the
                    // setter would not see the change.
                    RaisePropertyChanged(() => FileNameForTemplate);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                throw ex;
            }
        }

        /// <summary>
        /// Makes fileName the selected preset by loading its file into the manager's
        /// SelectedAnalysisCriteriaTemplate and recording the name and path in the list file; an
        /// empty name clears the selection.
        /// </summary>
        public void UpdateTemplateListFile(string fileName)
        {
            try
            {
                string fullPath;
                if (!string.IsNullOrEmpty(fileName))
                {
                    string templateFilePath = string.Format("{0}.xml", fileName);
                    fullPath = string.Format("{0}\\{1}", m_analysisTermSettingManager.AnalysisTermSettingFullPath, templateFilePath);

                    try
                    {
                        // If deserialization throws, the assignment does not happen and the
                        // previously selected template stays in place.
                        m_analysisTermSettingManager.SelectedAnalysisCriteriaTemplate = m_analysisTermSettingManager.DeserializeFile(fullPath, typeof(PreSetAnalysisTermSettings)) as PreSetAnalysisTermSettings;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                        // The user sees this specific message, and after the rethrow the calling
                        // command shows its own generic warning as well.
                        ShowMessageBoxFunc(string.Format(LocalizationManager.ExceptionDeserializeTemplateOnUpdate, fileName), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                        throw ex;
                    }
                }
                else//this is when no any template is selected
                {
                    fullPath = string.Empty;
                    m_analysisTermSettingManager.SelectedAnalysisCriteriaTemplate = null;
                }

                // The list is updated only after the selection loads, so the list file names the
                // template that was actually loaded.
                AnalysisTermSettingTemplateCollectionList newTemplateListSetting = m_analysisTermSettingManager.AnalysisCollectionList;
                newTemplateListSetting.SelectedTemplateFullPath = fullPath;
                newTemplateListSetting.SelectedTemplateName = fileName;

                m_analysisTermSettingManager.AnalysisCollectionList = newTemplateListSetting;

                try
                {
                    m_analysisTermSettingManager.SerializeFile(m_analysisTermSettingManager.UserConfigFileFullPath, newTemplateListSetting.TemplateListFileName, newTemplateListSetting);
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                    ShowMessageBoxFunc(LocalizationManager.ExceptionSerializeTemplateOnUpdate, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                throw ex;
            }
        }

        /// <summary>
        /// Returns true only when the combo text exactly matches a known preset name; empty text, a
        /// null list or any exception gives false.
        /// </summary>
        public bool VerifyTemplateAvailability()
        {
            try
            {
                if (string.IsNullOrEmpty(TextOnComboBox))
                    return false;

                if (FileNameForTemplate != null)
                {
                    foreach (string file in FileNameForTemplate)
                    {
                        if (TextOnComboBox == file)
                            return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                // Do nothing, just return false.
                return false;
            }
        }

        /// <summary>
        /// Writes "UserPreferenceViewModel.cs - method: message" to the temp log.
        /// </summary>
        private void LogErrorMessage(string errorLogMessage, string errorMethodName)
        {
            Logger.LogToTemp(string.Format("{0} - {1}: {2}", USER_PREFERENCE_VIEW_MODEL_CS, errorMethodName, errorLogMessage));
        }

        protected override void InitializeCommands()
        {
            // The base commands are set up before this class adds its own.
            base.InitializeCommands();

            // OK saves and publishes the change only when CanClose holds; an invalid choice is
            // reported and the dialog stays open with the view model in use (the dialog disposes it
            // when it closes).
            OkCloseCommand = new RelayCommand((n) =>
            {
                // An invalid choice is reported and the dialog stays open with the view model
                // still in use.
                if (CanClose)
                {
                    SavePreference();
                    // The open getting-started pages suggest their names anew: the templates page
                    // from the preferences, the types page from the name's parts (the type it
                    // shows leads when ticked), the project pages from the project name.
                    UserPreferenceConfiguration preference = UserPreferenceConfiguration;
                    m_eventAggregator.GetEvent<UpdateUserPreferenceChangedEvent>().Publish(new KeyValuePair<string, UserPreferenceConfiguration>(Key, preference));
                    // The tuple pairs a suggested experiment name with whether the type part is
                    // ticked.
                    m_eventAggregator.GetEvent<UpdateExperimentNameChangedEvent>().Publish(new KeyValuePair<string, Tuple<string, bool>>(Key,
                        Tuple.Create(preference.GetSuggestedName(null, LocalizationManager.Experiment), preference.IsCustomExperimentProjectNameType)));
                    m_eventAggregator.GetEvent<UpdateProjectNameChangedEvent>().Publish(new KeyValuePair<string, string>(Key,
                        preference.GetSuggestedName(LocalizationManager.Project, LocalizationManager.Project)));
                }
                else if (ShowErrorMessageAction != null)
                {
                    ShowErrorMessageAction(LocalizationManager.GetLocalizedString("ValidateOptionErrorMsg"));
                }
            });
            
            // Cancel saves nothing; it only releases the view model's references.
            CancelCloseCommand = new RelayCommand((n) =>
            {
                Dispose();
            });

            //Add button command
            AddButtonCommand = new RelayCommand((n) =>
            {
                try
                {
                    // An empty or whitespace-only name is refused before any question is asked.
                    if (string.IsNullOrWhiteSpace(TextOnComboBox))
                    {
                        ShowMessageBoxFunc(LocalizationManager.CheckingForTemplateName, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                        return;
                    }

                    // For example, a 51-character name stops here with the length warning.
                    if (TextOnComboBox.Length > TEMPLATE_NAME_MAX_LENGTH)
                    {
                        ShowMessageBoxFunc(LocalizationManager.CheckingForTemplateNameLength, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                        return;
                    }

                    // The preset is written only if the user confirms with OK; Cancel just
                    // refreshes the combo box.
                    m_messageDialogViewModel = ShowMessageBoxFunc(string.Format(LocalizationManager.AddTemplateQuestion, TextOnComboBox), MessageBoxCustomButton.OKCancel, MessageBoxCustomIcon.Question);

                    if (m_messageDialogViewModel.DialogResult == MessageBoxCustomResult.OK)
                    {
                        // Writes the preset file and appends the name to the list file.
                        SaveAnalysisTermTemplate(TextOnComboBox, true);
                        SelectedTemplate = TextOnComboBox;
                        
                        IsEnableAddSet = false;
                        IsEnableDeleteSet = true;
                    }

                    // Runs whether or not the user confirmed.
                    if (RefreshComboBoxItem != null)
                        RefreshComboBoxItem();
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                    // Any failure, including serialization errors already reported inside
                    // SaveAnalysisTermTemplate, ends in this generic warning.
                    ShowMessageBoxFunc(LocalizationManager.ExceptionMsgOnSavingAnalysisTemplate, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                }
                finally
                {
                    m_messageDialogViewModel = null;
                }
            });

            //Delete button command
            DeleteButtonCommand = new RelayCommand((n) =>
            {
                try
                {
                    bool selectResult = false;

                    if (string.IsNullOrWhiteSpace(TextOnComboBox))//if nothing is selected for deleting regardless of the cases where there's no any item in the listbox or not
                    {
                        ShowMessageBoxFunc(LocalizationManager.NoTemplateSelected, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                    }
                    else//there's an item selected
                    {
                        // The question is asked for each matching name, so a name listed twice is
                        // asked about twice, and one OK is enough to delete it.
                        foreach (string file in FileNameForTemplate)
                        {
                            if (file == TextOnComboBox)
                            {
                                m_messageDialogViewModel = ShowMessageBoxFunc(string.Format(LocalizationManager.DeleteTemplateQuestion, file), MessageBoxCustomButton.OKCancel, MessageBoxCustomIcon.Warning);

                                if (m_messageDialogViewModel.DialogResult == MessageBoxCustomResult.OK)
                                {
                                    selectResult = true;
                                }
                            }    
                        }

                        if(selectResult)
                        {
                            // After deleting, the combo text is cleared; setting it does not
                            // update the buttons by itself.
                            Delete(TextOnComboBox);
                            TextOnComboBox = string.Empty;
                        }
                    }
                     
                    if (RefreshComboBoxItem != null)
                        RefreshComboBoxItem();
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                    ShowMessageBoxFunc(LocalizationManager.ExceptionMsgOnDeleteAnalysisTemplate, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                }
                finally
                {
                    m_messageDialogViewModel = null;
                }
            });

            // Empty text asks whether to go on without a preset, and Yes clears the selection and
            // closes. A known name is selected, rewritten with the current apply flags and closed.
            // An unknown name gives a warning and the dialog stays open.
            DefaultPageOKButtonCommand = new RelayCommand((n) =>
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(TextOnComboBox))
                    {
                        m_messageDialogViewModel = ShowMessageBoxFunc(LocalizationManager.TemplateIsNotSelected, MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Warning);
                        if (m_messageDialogViewModel.DialogResult == MessageBoxCustomResult.Yes)
                        {
                            UpdateTemplateListFile(string.Empty);
                            // CloseDialog is invoked without a null check.
                            CloseDialog();
                        }   
                    }
                    else
                    {
                        if (VerifyTemplateAvailability())
                        {
                            // This has to run first. It loads the chosen preset into the manager's
                            // SelectedAnalysisCriteriaTemplate, and SaveAnalysisTermTemplate then
                            // finds the file and reuses that object. Otherwise it would write the
                            // previously selected preset's settings under this name.
                            UpdateTemplateListFile(TextOnComboBox);
                            SaveAnalysisTermTemplate(TextOnComboBox, false);
                            CloseDialog();
                        }
                        else
                        {
                            ShowMessageBoxFunc(LocalizationManager.ChangesMadeOnTemplate, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                    ShowMessageBoxFunc(LocalizationManager.ExceptionMsgOnSavingAnalysisTemplate, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                }
                finally
                {
                    m_messageDialogViewModel = null;
                }
            });
        }

        /// <summary>
        /// Drops the references held by the view model and empties the preset list.
        /// UpdateUIOptionSetting, Delete and SaveAnalysisTermTemplate check m_listAnalysisTemplate
        /// for null, so they still run after this.
        /// </summary>
        public void Dispose()
        {
            m_userPreferenceConfiguration = null;
            RefreshComboBoxItem = null;
            CloseDialog = null;
            m_analysisTermSettingCollectionList = null;
            m_analysisTermSettingSelected = null;

            if (m_listAnalysisTemplate != null)
            {
                m_listAnalysisTemplate.Clear();
                m_listAnalysisTemplate = null;
            }
        }
    }
}
