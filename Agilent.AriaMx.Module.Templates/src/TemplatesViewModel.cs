/*
 * Lists experiment templates from a folder and, in compliance mode, from the database, and turns
 * the selected one into a new experiment by publishing OpenRecentExperimentEvent with a copy of
 * its file information. The constructor resolves the template folder, loads it unless an
 * experiment is already loading, selects the first template and then reads user preferences. A
 * generated experiment name is rebuilt from those preferences whenever the selection or
 * preferences change, but a name the user typed is kept. Event subscriptions are filtered by Key,
 * and unsubscribing also clears both selections and both lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Templates
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]

    public class TemplatesViewModel : QPCRViewModelBase
    {
        ObservableCollection<TemplateViewModel> m_templates;
        ObservableCollection<TemplateViewModel> m_databaseTemplates;
        TemplateViewModel m_selectedTemplate;
        TemplateViewModel m_selectedDatabaseTemplate;
        string m_experimentName;
        IStorage m_storageManager;
        TemplateViewMode m_viewMode;
        /// <summary>
        /// Preference flags copied from UserPreferenceConfiguration or from
        /// UpdateUserPreferenceChangedEvent; they decide how CreateCustomExperimentName builds the
        /// name.
        /// </summary>
        bool m_isCustomExperimentName;
        bool m_isPoint;
        bool m_isExperimentType;
        bool m_isDate;
        bool m_isTime;
        /// <summary>
        /// While true, UpdateNewExperimentName leaves the name alone; the constructor sets it
        /// before the first selection and InitializePreference clears it.
        /// </summary>
        bool m_newExperimentTab;
        string m_dateFormat;
        bool m_isPreferenceExperimentName;
        /// <summary>
        /// Makes the database load on navigation happen once per instance.
        /// </summary>
        bool m_databaseTemplatesLoaded;
        /// <summary>
        /// Set when ExperimentName changes outside UpdateNewExperimentName; a non-empty name with
        /// this set is never overwritten by a generated one.
        /// </summary>
        bool m_isExperimentNameEditedByUser;
        /// <summary>
        /// True only while UpdateNewExperimentName writes ExperimentName, so that write is not
        /// counted as a user edit.
        /// </summary>
        bool m_isChangeType;
        string searchPath = String.Empty;

        SubscriptionToken m_loadCFRTemplatesOnNavigationToken;
        SubscriptionToken m_getUserPreferenceChangedToken;
        SubscriptionToken m_disposeGettingStartedPanelEventToken;
        [ImportingConstructor]
        public TemplatesViewModel(IEventAggregator eventAggregator, IExperimentService experimentService, IStorage storageManager)
            : base(eventAggregator, experimentService)
        {
            m_newExperimentTab = true;
            m_storageManager = storageManager;
            // Looks first for a template folder beside the running executable.
            SearchPath = Path.Combine(Directory.GetParent(Process.GetCurrentProcess().MainModule.FileName).FullName, "TemplateFolder");
            if (!Directory.Exists(SearchPath))
            {
                // Falls back to a fixed subfolder of the shared Documents folder; whether that
                // folder exists is checked later by PathIsValid.
                var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                SearchPath = $"{folderPath}{@"\Agilent Aria\Experiment Templates"}";
            }

            m_experimentName = experimentService.DefaultName;
            m_templates = new ObservableCollection<TemplateViewModel>();

            // IsLoadingExperiment is a one-shot flag: when set, templates are not loaded and the
            // flag is cleared, so Templates stays empty and nothing is selected below.
            if (!m_experimentService.IsLoadingExperiment)
                LoadTemplateCommand.Execute(null);
            else
                m_experimentService.IsLoadingExperiment = false;

            // Selecting here runs UpdateNewExperimentName, but m_newExperimentTab is still true so
            // the name is left as is until InitializePreference.
            if (Templates.Any())
                SelectedTemplate = Templates.First();

            InitializePreference();
        }

        public ICommand CreateExperimentCommand { get; private set; }

        public ICommand OpenTemplateCommand { get; private set; }

        public string ExperimentName
        {
            get { return m_experimentName; }
            set
            {
                if (value == m_experimentName)
                {
                    return;
                }

                m_experimentName = value;

                // A change made by UpdateNewExperimentName runs with m_isChangeType true and so
                // does not mark the name as user-edited.
                if (!m_isChangeType)
                    m_isExperimentNameEditedByUser = true;
                RaisePropertyChanged(() => ExperimentName);
            }
        }

        public string SearchPath
        {
            get { return searchPath; }
            set
            {
                if (value == searchPath)
                {
                    return;
                }

                searchPath = value;
                RaisePropertyChanged(() => SearchPath);
            }
        }

        public bool IsPreferenceExperimentName
        {
            get { return m_isPreferenceExperimentName; }
            set
            {
                if (m_isPreferenceExperimentName == value)
                    return;

                m_isPreferenceExperimentName = value;
                RaisePropertyChanged(() => IsPreferenceExperimentName);
            }
        }

        public TemplateViewModel SelectedTemplate
        {
            get { return m_selectedTemplate; }
            set
            {
                if (value == m_selectedTemplate)
                {
                    return;
                }
                m_selectedTemplate = value;

                // The two selections are kept exclusive: choosing a folder template clears the
                // database one. Setting the other to null does not loop back, because the null
                // case skips this block.
                if (value != null)
                {
                    SelectedDatabaseTemplate = null;
                    UpdateNewExperimentName();
                }

                RaisePropertyChanged(() => SelectedTemplate);
            }
        }

        public TemplateViewModel SelectedDatabaseTemplate
        {
            get { return m_selectedDatabaseTemplate; }
            set
            {
                if (value == m_selectedDatabaseTemplate)
                {
                    return;
                }

                m_selectedDatabaseTemplate = value;

                if (value != null)
                {
                    SelectedTemplate = null;
                    UpdateNewExperimentName();
                }

                RaisePropertyChanged(() => SelectedDatabaseTemplate);
            }
        }

        public ObservableCollection<TemplateViewModel> Templates
        {
            get { return m_templates; }
            set
            {
                if (value == m_templates)
                {
                    return;
                }
                m_templates = value;
                RaisePropertyChanged(() => Templates);
            }
        }

        public ObservableCollection<TemplateViewModel> DatabaseTemplates
        {
            get { return m_databaseTemplates; }
            set
            {
                if (value == m_databaseTemplates)
                {
                    return;
                }
                m_databaseTemplates = value;
                RaisePropertyChanged(() => DatabaseTemplates);
            }
        }

        public ICommand LoadTemplateCommand
        {
            get
            {
                // A new command object is created on each read; its CanExecute depends only on
                // PathIsValid.
                return new RelayCommand(c =>
                    {
                        LoadTemplates();
                    },
                    c =>
                    {
                        return PathIsValid();
                    });
            }
        }

        public ICommand LoadDatabaseTemplateCommand
        {
            get
            {
                return new RelayCommand(c =>
                    {
                        LoadDatabaseTemplates();
                    });
            }
        }

        public Func<string> OpenTemplateFunction { get; set; }

        public Action UnsubscribeViewEvents { get; set; }

        /// <summary>
        /// Read from configuration on every access; it decides which commands and subscriptions use
        /// the database path.
        /// </summary>
        public bool IsComplianceMode => ApplicationConfigurations.InComplianceMode;

        public TemplateViewMode ViewMode
        {
            get { return m_viewMode; }
            set
            {
                if (m_viewMode != value)
                {
                    m_viewMode = value;
                    RaisePropertyChanged(() => ViewMode);
                }
            }
        }

        public IExtendedExperimentService ExperimentService { get; private set; }

        protected override void InitializeCommands()
        {
            CreateExperimentCommand = new RelayCommand(n =>
            {
                // In compliance mode either kind of template can be used. A folder template is
                // cloned and marked for file-system operations; a database template is copied,
                // marked not to use the file system and given a new unique id so the new
                // experiment does not reuse the template's id.
                if (IsComplianceMode)
                {
                    ExperimentFileInfo info = null;

                    if (SelectedTemplate != null)
                    {
                        info = SelectedTemplate.FileInfo.Clone();
                        info.ComplainceModeOperationsOnFileSystem = true;
                        info.Filename = ExperimentName;
                    }
                    else if (SelectedDatabaseTemplate != null)
                    {
                        info = (SelectedDatabaseTemplate.FileInfo as ComplianceExperimentInfo).Copy();
                        info.ComplainceModeOperationsOnFileSystem = false;
                        (info as ComplianceExperimentInfo).ExperimentId = ApplicationConfigurations.GenerateNewUniqueId();
                        info.Filename = ExperimentName;
                    }

                    // info stays null when nothing is selected, and then nothing is published.
                    if (info != null)
                        m_eventAggregator.GetEvent<OpenRecentExperimentEvent>().Publish(new KeyValuePair<string, ExperimentFileInfo>(Key, info));
                }
                else
                {
                    // This path reads SelectedTemplate without a null check; the CanExecute below
                    // demands a selected folder template outside compliance mode.
                    ExperimentFileInfo info = SelectedTemplate.FileInfo.Clone();
                    info.Filename = ExperimentName;
                    m_eventAggregator.GetEvent<OpenRecentExperimentEvent>().Publish(new KeyValuePair<string, ExperimentFileInfo>(Key, info));
                }


            },
            n => (IsComplianceMode ? (SelectedTemplate != null || SelectedDatabaseTemplate != null) : SelectedTemplate != null) &&
            !string.IsNullOrEmpty(ExperimentName.Trim()));

            OpenTemplateCommand = new RelayCommand(n =>
            {
                // File dropping is turned off while OpenTemplateFunction runs and turned back on
                // afterwards; OpenTemplateFunction must be assigned before this command runs.
                m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(false);

                string fullPath = OpenTemplateFunction();
          
                m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(true);
                // A null or empty path means nothing was chosen, and nothing is published.
                if (!string.IsNullOrEmpty(fullPath))
                {
                    // The new experiment is named after ExperimentName when one is set, or
                    // otherwise after the chosen file's name without extension; Date is the file's
                    // last write time.
                    m_eventAggregator.GetEvent<OpenRecentExperimentEvent>().Publish(new KeyValuePair<string, ExperimentFileInfo>(Key, new ExperimentFileInfo()
                    {
                        ComplainceModeOperationsOnFileSystem = IsComplianceMode,
                        FullPath = fullPath,
                        Filename = String.IsNullOrEmpty(ExperimentName) ? 
                        Path.GetFileNameWithoutExtension(fullPath) : ExperimentName,
                        Date = File.GetLastWriteTime(fullPath)
                    }));
                }
            }, n => !string.IsNullOrEmpty(ExperimentName.Trim()));
        }

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // Only the DisposeGettingStartedPanelEvent carrying this instance's Key triggers
            // teardown.
            m_disposeGettingStartedPanelEventToken = m_eventAggregator.GetEvent<DisposeGettingStartedPanelEvent>().Subscribe(n =>
            {
                UnsubscribeEventAggregatorEvents();
            }, ThreadOption.UIThread, true, n => n == Key);

            if (IsComplianceMode)
            {
                // Database templates are loaded lazily, on the first navigation event for this
                // Key, and only in compliance mode.
                m_loadCFRTemplatesOnNavigationToken = m_eventAggregator.GetEvent<LoadCFRTemplatesOnNavigationEvent>().Subscribe(n =>
                {
                    if (!m_databaseTemplatesLoaded)
                    {
                        LoadDatabaseTemplateCommand.Execute(null);
                        m_databaseTemplatesLoaded = true;
                    }
                }, ThreadOption.UIThread, true, n => n == Key);
            }

            // This subscription has no Key filter, so any preference change updates every live
            // instance and regenerates its name (unless the user edited it).
            m_getUserPreferenceChangedToken = m_eventAggregator.GetEvent<UpdateUserPreferenceChangedEvent>().Subscribe(n =>
            {
                m_isCustomExperimentName = n.Value.IsCustomExperimentProjectName;
                m_isPoint = n.Value.IsExportDecimalPoint;
                m_isExperimentType = n.Value.IsCustomExperimentProjectNameType;
                m_isDate = n.Value.IsCustomExperimentProjectDate;
                m_isTime = n.Value.IsCustomExperimentProjectNameTime;
                m_dateFormat = n.Value.CustomExperimentProjectNameDateFormat;
                UpdateNewExperimentName();
            });
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            //Unsubscribing from events while switiching between experiments.
            if (IsComplianceMode && m_loadCFRTemplatesOnNavigationToken != null)
            {
                m_eventAggregator.GetEvent<LoadCFRTemplatesOnNavigationEvent>().Unsubscribe(m_loadCFRTemplatesOnNavigationToken);
                m_loadCFRTemplatesOnNavigationToken = null;
            }

            if (m_getUserPreferenceChangedToken != null)
            {
                m_eventAggregator.GetEvent<UpdateUserPreferenceChangedEvent>().Unsubscribe(m_getUserPreferenceChangedToken);
                m_getUserPreferenceChangedToken = null;
            }

            if (m_disposeGettingStartedPanelEventToken != null)
            {
                m_eventAggregator.GetEvent<DisposeGettingStartedPanelEvent>().Unsubscribe(m_disposeGettingStartedPanelEventToken);
                m_disposeGettingStartedPanelEventToken = null;
            }

            // The view's own cleanup runs at most once, since the callback is cleared after being
            // called.
            if (UnsubscribeViewEvents != null)
            {
                UnsubscribeViewEvents();
                UnsubscribeViewEvents = null;
            }

            ResetProperties();
        }

        private void ResetProperties()
        {
            // Both selections become null; because the setters only act on non-null values,
            // neither resets the other or regenerates the name.
            SelectedDatabaseTemplate = null;
            SelectedTemplate = null;

            if (Templates != null) Templates.Clear();
            if (DatabaseTemplates != null) DatabaseTemplates.Clear();
        }

        void LoadTemplates()
        {
            if (!PathIsValid())
            {
                return;
            }

            // Files are ordered newest write time first, so the most recently changed template
            // comes first and is the one selected in the constructor.
            var files = Directory.EnumerateFiles(SearchPath)
                .OrderByDescending(dir => Directory.GetLastWriteTime(dir)).ToArray();

            List<string> filesNew = new List<string>(files);
            // Keeps only files whose last five characters equal the template extension.
            filesNew.RemoveAll(f => f.Substring(f.Length - 5) != LocalizationManager.TemplateExt);
            files = filesNew.ToArray();

            var templates = new List<TemplateViewModel>();

            for (var i = 0; i < files.Length; ++i)
            {
                var path = files[i];

                // Parsed templates are cached in the experiment service by full path, so a reload
                // reuses the same TemplateViewModel instead of reading the file again.
                if (m_experimentService.Templates.ContainsKey(path))
                {
                    templates.Add(m_experimentService.Templates[path] as TemplateViewModel);
                }
                else
                {
                    var settingsService = new LoadSettingService(path);
                    // A file that cannot be parsed gives null; it is skipped and not cached, so it
                    // is tried again on the next load.
                    var template = settingsService.GetSettingsFromFiles(m_storageManager.GetExtractedTemplateFileFolder(settingsService.Filename));

                    if (template != null)
                    {
                        templates.Add(template);
                        m_experimentService.Templates.Add(path, template);
                    }
                }
            }
            // CleanUp runs once after all files are read.
            m_storageManager.CleanUp();
            // Replacing the collection rather than filling the old one raises a Templates change
            // for bindings.
            Templates = new ObservableCollection<TemplateViewModel>(templates);
        }

        void LoadDatabaseTemplates()
        {
            var documents = (IEnumerable<System.Xml.Linq.XDocument>)m_storageManager.GetAllTemplateInformationFromDatabase();
            var templates = new List<TemplateViewModel>();
            var extendedExperimentService = (IExtendedExperimentService)m_experimentService;
            // The service's database template map is emptied and rebuilt, so it matches exactly
            // what was just read.
            extendedExperimentService.DatabaseTemplates.Clear();

            foreach (var document in documents)
            {
                var settingsService = new LoadSettingService(document);
                var template = settingsService.GetSettingsFromDatabaseXml();

                if (template != null)
                {
                    templates.Add(template);

                    var complianceInfo = template.FileInfo as ComplianceExperimentInfo;
                    // Database templates are keyed by TemplateId, unlike folder templates, which
                    // are keyed by path.
                    extendedExperimentService.DatabaseTemplates.Add(complianceInfo.TemplateId, template);
                }
            }

            DatabaseTemplates = new ObservableCollection<TemplateViewModel>(templates);

            // Selecting the first database template also clears SelectedTemplate through the
            // setter.
            if (DatabaseTemplates.Any())
                SelectedDatabaseTemplate = DatabaseTemplates.First();
        }

        /// <summary>
        /// False for an empty or missing folder; LoadTemplates returns early and
        /// LoadTemplateCommand cannot execute when this is false.
        /// </summary>
        bool PathIsValid()
        {
            if (string.IsNullOrEmpty(SearchPath) || !Directory.Exists(SearchPath) ||
                (Directory.EnumerateDirectories(SearchPath) == null))
            {
                return false;
            }
            return true;
        }

        void InitializePreference()
        {
            // Cleared before UpdateNewExperimentName so this call produces the first generated
            // name.
            m_newExperimentTab = false;
            var userPreferenceConfiguration = new UserPreferenceConfiguration();
            m_isPoint = userPreferenceConfiguration.IsExportDecimalPoint;

            m_isCustomExperimentName = userPreferenceConfiguration.IsCustomExperimentProjectName;
            m_isExperimentType = userPreferenceConfiguration.IsCustomExperimentProjectNameType;
            m_isDate = userPreferenceConfiguration.IsCustomExperimentProjectDate;
            m_dateFormat = userPreferenceConfiguration.CustomExperimentProjectNameDateFormat;
            m_isTime = userPreferenceConfiguration.IsCustomExperimentProjectNameTime;

            UpdateNewExperimentName();
        }

        void UpdateNewExperimentName()
        {
            // Set to true on every call, including calls that return early.
            IsPreferenceExperimentName = true;

            if (m_newExperimentTab)
            {
                return;
            }
       
            // A name the user typed is kept; an empty name is always replaced and the user-edited
            // flag reset below.
            if (m_isExperimentNameEditedByUser && !ExperimentName.Equals(string.Empty))
                return;

            //This has to be set here since it can cascades upon a newexperiment/templatename chnage
            //When the experiment name gets chnaged within this method, it sets the value of m_isExperimentNameEditedByUser to true
            //and its not a change the user did.
            m_isChangeType = true;

            if (ExperimentName.Equals(string.Empty))
                m_isExperimentNameEditedByUser = false;

            if (m_isCustomExperimentName)
            {
                string experimentType = String.Empty;

                if (SelectedTemplate != null || SelectedDatabaseTemplate != null)
                {
                    experimentType = (SelectedTemplate != null ? SelectedTemplate.ExperimentType : SelectedDatabaseTemplate.ExperimentType);
                }

                // The Key is appended to the preference-based name, so e.g. a custom part "T
                // 14h05m" with Key "2" gives "T 14h05m 2".
                var name = string.Format("{0} {1}", CreateCustomExperimentName(experimentType), Key);
                
                ExperimentName = name;
            }
            else
            {
                // Without custom naming the name is the localized word for experiment followed by
                // Key.
                ExperimentName = string.Format("{0} {1}", LocalizationManager.Experiment, Key);
            }

            m_isChangeType = false;
        }

        string CreateCustomExperimentName(string experimentType)
        {
            string exportname = String.Empty;
            DateTime datetime = DateTime.Now;
            string type = String.Empty;
            string date = String.Empty;
            string time = String.Empty;

            if (m_isCustomExperimentName)
            {
                if (m_isExperimentType)
                {
                    // A template with no experiment type falls back to the localized word for
                    // experiment.
                    type = string.IsNullOrEmpty(experimentType) ? LocalizationManager.Experiment : experimentType;
                }
                if (m_isDate)
                {
                    switch (m_dateFormat)
                    {
                        case "MM-dd-yyyy":
                            date = String.Format("{0:MM-dd-yyyy}", datetime);
                            break;
                        case "dd-MM-yyyy":
                            date = String.Format("{0:dd-MM-yyyy}", datetime);
                            break;
                        case "yyyy-MM-dd":
                            date = String.Format("{0:yyyy-MM-dd}", datetime);
                            break;
                        // An unrecognised format leaves the date part empty.
                        default:
                            break;
                    }
                }
                if (m_isTime)
                {
                    // Time uses 24-hour format, e.g. 14:05 gives "14h05m".
                    time = String.Format("{0:HH}h{0:mm}m", datetime);
                }
                // With type and time but no date, the general format would give "T  14h05m" with
                // two spaces, so a two-part format is used to get "T 14h05m". Otherwise empty
                // parts are trimmed only at the ends, e.g. date and time with no type gives " D
                // 14h05m" trimmed to "D 14h05m".
                exportname = (m_isExperimentType && !m_isDate && m_isTime) ? (String.Format("{0} {1}", type, time)).TrimStart() :
                    (String.Format("{0} {1} {2}", type, date, time)).TrimStart().TrimEnd();
            }

            return exportname;
        }
    }
}
