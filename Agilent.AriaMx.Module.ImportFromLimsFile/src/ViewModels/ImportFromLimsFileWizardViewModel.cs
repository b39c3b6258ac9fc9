/*
 * Reads a delimited LIMS text file and turns it into one experiment setup, which is published
 * through the event aggregator. Loading runs on a BackgroundWorker. LoadLimsDataFile finds the
 * delimiter from the plate setup header, splits every line into trimmed cells, sorts the rows into
 * bracketed sections that each have one column header row, fills plate-wide settings such as
 * reference dye, alleles and quantity unit, and builds the grids shown to the user. Importing runs
 * synchronously in ImportExperimentCommand, which validates plate, thermal profile, threshold
 * fluorescence and default optical module rows in that order and stops at the first bad value.
 * Both phases share the section row and column maps, the plate-wide properties and the segment
 * sequence counters, so a load must finish before an import reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Globalization;
using Microsoft.Win32;
using Agilent.AriaMx.Infrastructure;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Events;
using System.Collections.ObjectModel;
using System.Data;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Infrastructure.Model;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using System.ComponentModel;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Model.Analysis;

namespace Agilent.AriaMx.Module.ImportFromLimsFile.ViewModels
{
    /// <summary>
    /// MEF creates a new instance for every import because the creation policy is NonShared. Each
    /// wizard therefore owns its own parse state, worker, subscriptions and segment counters, and
    /// two open wizards never see each other's file.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
	public class ImportFromLimsFileWizardViewModel : QPCRViewModelBase
	{
        #region Constructor and Properties        

        /// <summary>
        /// These are the only two melt resolutions the import accepts. A melt segment takes one of
        /// them as its default from its label, and an explicit Resolution cell must equal one of
        /// them. A cell such as "0.2" or "0.20" parses to the same double as the constant, so the
        /// exact comparisons against these values hold.
        /// </summary>
        private const double DEFAULT_HRM_RESOULUTION = 0.2;
        private const double DEFAULT_STD_RESOULUTION = 0.5;
        /// <summary>
        /// These are the segment and plateau limits. The pooled segment keys of all labels are
        /// compared with the first, and each segment's plateau row count with the second. Both
        /// checks run before any plateau of that segment is built.
        /// </summary>
        private const int MAX_SEGMENT_PER_PROFILE = 20;
        private const int MAX_PLATEAU_PER_SEGMENT = 20;
        /// <summary>
        /// Amplification segment cycles must lie in 1..255 inclusive. Any other segment kind may
        /// only state 1 cycle.
        /// </summary>
        private const int MAX_AMP_CYCLE = 255;
        private const int MIN_AMP_CYCLE = 1;
        /// <summary>
        /// OPEN_BRACKET and CLOSE_BRACKET decide whether a first cell is a section header.
        /// LoadMappingDataFields needs both the opening and the closing character, while
        /// GetImportMappingArea checks only the first character of the trimmed text.
        /// </summary>
        private const string OPEN_BRACKET = "[";
        private const string CLOSE_BRACKET = "]";
        /// <summary>
        /// This is compared with m_amplificationCyclesCheck, which ResetVariable sets back to zero
        /// at the start of every thermal profile parse.
        /// </summary>
        private const int AMP_CYCLE_MAX_CHECK = 5;

        /// <summary>
        /// Each subscription token is kept so that UnsubscribeEventAggregatorEvents can detach
        /// exactly that subscription. The token is then set to null, so a second call skips it.
        /// </summary>
        private SubscriptionToken m_updateProjectNameChangedToken;
        private SubscriptionToken m_disposeGettingStartedPanelEventToken;
        private SubscriptionToken m_loadLimsImportFileEventToken;

        /// <summary>
        /// The worker of the current load. LoadLimsFileCommand replaces it on each load. DoWork and
        /// LoadLimsDataFile call ReportProgress on this field, so they must run on the worker that
        /// it currently refers to.
        /// </summary>
        private BackgroundWorker m_loadWorker;
        /// <summary>
        /// Set when a load is requested while the worker is still busy. Several requests made
        /// during one load collapse into a single reload, which RunWorkerCompleted starts in place
        /// of its normal finishing steps.
        /// </summary>
        private bool m_reloadLimsFile;
        /// <summary>
        /// Counts the amplification segments of the profile being parsed whose cycle count is above
        /// 50.
        /// </summary>
        private int m_amplificationCyclesCheck;

        /// <summary>
        /// Each kind of segment has a pair of fields: the exact label its next segment must carry,
        /// and a count that is one more than the number already accepted. They start at the bare
        /// label and 1. After "RT" is accepted, for example, the count becomes 2 and the expected
        /// label becomes "RT 2".
        /// </summary>
        private string m_previousHotStartSegment = LocalizationManager.HotStart;
        private int m_hotStartSegmentCount = 1;
        private string m_previousRTSegment = LocalizationManager.RT;
        private int m_RTSegmentCount = 1;
        private string m_previousUDGSegment = LocalizationManager.UDG;
        private int m_UDGSegmentCount = 1;
        private string m_previousAmpSegment = LocalizationManager.Amplification;
        private int m_AmpSegmentCount = 1;
        private string m_previousMeltSegment = LocalizationManager.Melt;
        private int m_MeltSegmentCount = 1;
        private string m_previousHRMSegment = LocalizationManager.HRM;
        private int m_HRMSegmentCount = 1;

        private Dictionary<string, Dictionary<string, Dictionary<string, LimsImportWellSetupInfo>>> m_importPlateSetupInfo = new Dictionary<string, Dictionary<string, Dictionary<string, LimsImportWellSetupInfo>>>();

		/// <summary>
		/// MEF supplies the aggregator and the experiment service. The constructor fills the lookup
		/// data that parsing relies on later: default names, display delimiters, the
		/// header-to-field map, the experiment type labels and the dye list.
		/// </summary>
		[ImportingConstructor]
        public ImportFromLimsFileWizardViewModel(IEventAggregator eventAggregator, IExperimentService experimentService)
			: base(eventAggregator, experimentService)
		{
            // ExperimentName is the default name with the localized Experiment word replaced by
            // the Project word. ImportExpName keeps the raw default, so the import name starts
            // non-empty whenever the default name is.
            m_experimentName = SetExperimentName(experimentService.DefaultName);
            m_importExpName = experimentService.DefaultName;

            // These are the same two characters that DetectDataFileDelimiter can assign. The list
            // is only exposed for display; detection does not read it.
            m_delimiters = new List<char>();
            m_delimiters.Add(',');
            m_delimiters.Add(';');

            // Each display text of the mapping field enum becomes a key that resolves back to its
            // field. File headers must equal a key exactly, because the dictionary uses
            // case-sensitive ordinal string comparison. Add throws if the same text appears twice,
            // so every header text must be unique.
            List<string> headerNames = EnumConverterEx.GetValuesStringList(typeof(LimsDataImportMappingField), true, true);
            foreach (string name in headerNames)
            {
                m_columnHeaderToFieldMap.Add(name, (LimsDataImportMappingField)EnumToDescriptionConverter.GetValue(typeof(LimsDataImportMappingField), name));

            }

            // These labels fill the experiment type combo box.
            m_supportedExpTypeLabels = EnumConverterEx.GetValuesStringList(typeof(ImportSupportedExperimentType), true, true);
            
            // The dye list loaded here is the reference for every dye name check during import.
            m_supportedDyeConfiguration = new DyeConfiguration().LoadDyes();

            // Reference dye choices are the configured dye names in the configuration's order.
            m_supportedReferenceDyeNames = m_supportedDyeConfiguration.Dyes.Select(x => x.DyeName).ToList();
            // <None> is appended after the dye names so it can be chosen to mean no reference dye.
            m_supportedReferenceDyeNames.Add("<None>");
        }

        /// <summary>
        /// The commands are assigned in InitializeCommands and stay null until that method runs.
        /// </summary>
        public ICommand BrowseLimsFileCommand { get; private set; }

        public ICommand LoadLimsFileCommand { get; private set; }

        public ICommand CreateExperimentCommand { get; private set; }
        
        public ICommand ImportExperimentCommand { get; private set; }

        /// <summary>
        /// Only the LimsFileName setter recomputes this, so it always matches whether a file name
        /// is set.
        /// </summary>
        public bool HasLimsFile { get; private set; }

        public Action<string,string> ShowError { get; set; }

        /// <summary>
        /// RunWorkerCompleted writes this flag. The setter raises no notification itself, so the
        /// handler raises IsReadyToImport afterwards.
        /// </summary>
        public bool HasLoadingError { get; set; }

        private string m_limsFileName = string.Empty;
        /// <summary>
        /// An empty string means no file is chosen. HasLimsFile is raised together with the name,
        /// so both bindings update at once.
        /// </summary>
        public string LimsFileName
        {
            get { return m_limsFileName; }
            set
            {
                if (value == m_limsFileName) return;
                m_limsFileName = value;
                // The comparison is against string.Empty only, so a name made of white space still
                // counts as a file.
                HasLimsFile = m_limsFileName != string.Empty;
                RaisePropertyChanged(() => LimsFileName);
                RaisePropertyChanged(() => HasLimsFile);
            }
        }  
              
        /// <summary>
        /// Passed by ref to DetectDataFileDelimiter, which first overwrites it with '\0' and then
        /// with the delimiter it finds. Comma is only the starting value.
        /// </summary>
        private char SELECTED_DELIMITER = ',';

        private List<char> m_delimiters;
        /// <summary>
        /// This returns the live list, so a change by a caller also changes what the view shows.
        /// </summary>
        public List<char> SupportedDelimiters 
        { 
            get {return m_delimiters;}
        }

        // containning raw data from the imported LIMS file
        /******************************
         *  Constraint by current existing file parsing implementation
         *  [Experiment Setup]
         *   The Experiment Setup part is considered as a mapping area with fixed content letiation
         *   (always) the 1st row - the heading fixed names of the info fields
         *   (always) the 2nd row - the corresponding data 
         *  [Plate Setup]
         *   (always) the 1st row - the heading fixed names, any can be omitted
         *   (always) the last/2nd row - the corresponding data
         *  [Thermal Profile Setup]
         *   (always) the 1st row - the heading fixed names, any can be omitted
         *   (always) the rest of the mapping data rows
         * ****************************/
        private List<List<string>> m_limsFileDataCollection = new List<List<string>>();
        /// <summary>
        /// True once at least one non-blank row has been read. LoadLimsDataFile empties the
        /// collection at the start of every load, so the value is false while a file is read.
        /// Change notification for it is raised only when the idle flag changes.
        /// </summary>
        public bool LimsFileDataLoaded
        {
            get { return m_limsFileDataCollection.Count > 0; }
        }

        /// <summary>
        /// The field is public, but writing it directly skips the notifications that the property
        /// setter raises for the dependent flags.
        /// </summary>
        public bool m_isLimsFileDataPageIdle = true;
        public bool IsLimsFileDataPageIdle
        {
            get { return m_isLimsFileDataPageIdle; }
            // Idle state gates the dependent flags, so all of them are re-raised whenever it
            // changes.
            set
            {
                if (value == m_isLimsFileDataPageIdle) return;
                m_isLimsFileDataPageIdle = value;
                RaisePropertyChanged(() => IsLimsFileDataPageIdle);
                RaisePropertyChanged(() => LimsFileDataLoaded);
                RaisePropertyChanged(() => CanFileDataInfoPageGoNext);
                RaisePropertyChanged(() => IsReadyToImport);
                RaisePropertyChanged(() => EnableAllelDyeTargetNameSelection);
                RaisePropertyChanged(() => AvailableAlleleDyeTargetNames);
            }
        }

        /// <summary>
        /// Allele selection needs both loaded data and an experiment type that supports alleles.
        /// ImportExpType and the idle flag both raise this property when they change.
        /// </summary>
        public bool EnableAllelDyeTargetNameSelection
        {
            get { return LimsFileDataLoaded && IsAllelDyeTargetNameSupported; }
        }

        /// <summary>
        /// The same test decides in LoadImportExperimentSetupInfo whether allele values from the
        /// file or from the combo boxes may be imported at all.
        /// </summary>
        public bool IsAllelDyeTargetNameSupported
        {
            get
            {
                return ImportExpType == ImportSupportedExperimentType.UserDefined ||
                       ImportExpType == ImportSupportedExperimentType.AlleleDiscriminationFluorescenceProbe;
            }
        }

        /// <summary>
        /// The page can move on only when nothing is loading and the last load produced at least
        /// one row.
        /// </summary>
        public bool CanFileDataInfoPageGoNext
        {
            get { return IsLimsFileDataPageIdle && LimsFileDataLoaded; }
        }

        /// <summary>
        /// Import needs an idle page, loaded data, a name, a clean load and a defined experiment
        /// type.
        /// </summary>
        public bool IsReadyToImport
        {
            get {  
                // The checks run cheapest first. The name is compared with string.Empty without
                // trimming, so a name of spaces passes here while the import command's CanExecute,
                // which trims, still refuses it.
                if (!CanFileDataInfoPageGoNext)
                    return false;
                if (ImportExpName == string.Empty)
                    return false;

                if (HasLoadingError)
                    return false;

                if (ImportExpType == ImportSupportedExperimentType.Undefined)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Holds the data rows of each recognised section, without the section header row and the
        /// column header row. Each row is a list of trimmed cells. A section key is added as soon
        /// as its header is seen, even when no data rows follow.
        /// </summary>
        private Dictionary<ImportMappingArea, List<List<string>>> m_importDataRowsCollection = new Dictionary<ImportMappingArea, List<List<string>>>();

        /// <summary>
        /// Holds, for each section, the field of every column in its header row. Unknown headers
        /// are stored as Unmapped, and index i lines up with cell i of that section's data rows. A
        /// key exists here only once a valid header row has been read, and it then always has a
        /// matching key in m_importDataRowsCollection.
        /// </summary>
        private Dictionary<ImportMappingArea, List<LimsDataImportMappingField>> m_importColumnFieldsMap = new Dictionary<ImportMappingArea, List<LimsDataImportMappingField>>();

        /// <summary>
        /// Maps exact header text to its field. It is filled once in the constructor and only read
        /// afterwards.
        /// </summary>
        private Dictionary<string, LimsDataImportMappingField> m_columnHeaderToFieldMap = new Dictionary<string, LimsDataImportMappingField>();

        private ImportMappingArea m_selectedMappingArea;
        public ImportMappingArea SelectedMappingArea
        {
            get
            {
                return m_selectedMappingArea;
            }
            set
            {
                if (value == m_selectedMappingArea) return;
                m_selectedMappingArea = value;
                RaisePropertyChanged(() => SelectedMappingArea);
            }
        }

        private DataTable m_limsFieldsViewDataTable = new DataTable();
        public DataTable LimsDataTable
        {
            get { return m_limsFieldsViewDataTable; }
            set { 
                if (m_limsFieldsViewDataTable == value) return;
                m_limsFieldsViewDataTable = value;
                RaisePropertyChanged(() => LimsDataTable);
            }
        }

        private DataTable m_mappingDataTable = new DataTable();
        /// <summary>
        /// These are the grid tables for the thermal profile and plate sections. LoadLimsDataFile
        /// replaces both with new instances on each load, LoadMappingFieldDataTable fills them, and
        /// their DefaultView is what the two view properties expose.
        /// </summary>
        private DataTable m_thermalProfileSetupMappingDataTable = new DataTable();
        private DataTable m_plateSetupMappingDataTable = new DataTable();

        private DataView m_thermalProfileSetupMappingView;
        /// <summary>
        /// The setter raises a change even when the value is unchanged, so assigning the same view
        /// again still refreshes bindings.
        /// </summary>
        public DataView ThermalProfileSetupMappingView
        {
            get
            {
                return m_thermalProfileSetupMappingView;
            }
            set
            {
                if (m_thermalProfileSetupMappingView != value)
                {                
                    m_thermalProfileSetupMappingView = value;
                }
                RaisePropertyChanged(() => ThermalProfileSetupMappingView);
            }
        }
        private DataView m_plateSetupMappingView;
        /// <summary>
        /// This setter raises no notification. DoRaisePropertyChanged raises it explicitly when the
        /// view has to see the new plate grid.
        /// </summary>
        public DataView PlateSetupMappingView
        {
            get
            {
                return m_plateSetupMappingView;
            }
            set
            {
                if (m_plateSetupMappingView != value)
                {
                    m_plateSetupMappingView = value;
                }
            }
        }

        /// <summary>
        /// Updated from UpdateProjectNameChangedEvent as "&lt;project name&gt; &lt;Key&gt;". The
        /// LIMS data never sets it.
        /// </summary>
        private string m_experimentName;
        public string ExperimentName
        {
            get { return m_experimentName; }
            set
            {
                if (value == m_experimentName) return;
                m_experimentName = value;
                RaisePropertyChanged(() => ExperimentName);
            }
        }
        private string m_importExpName = string.Empty;
        /// <summary>
        /// The file's experiment setup row overwrites this during a load. LoadLimsDataFile does not
        /// reset it, so a file without a name keeps whatever was there before.
        /// </summary>
        public string ImportExpName
        {
            get { return m_importExpName; }
            set
            {
                if (m_importExpName == value) return;
                m_importExpName = value;
                RaisePropertyChanged(() => ImportExpName);
                RaisePropertyChanged(() => IsReadyToImport);
            }
        }

        private ImportSupportedExperimentType m_importExpType = ImportSupportedExperimentType.UserDefined;
        /// <summary>
        /// LoadLimsDataFile resets this to UserDefined on each load before the file's experiment
        /// type can change it. A change also re-evaluates readiness and whether allele selection is
        /// enabled.
        /// </summary>
        public ImportSupportedExperimentType ImportExpType
        {
            get { return m_importExpType; }
            set
            {
                if (m_importExpType == value) return;
                m_importExpType = value;
                RaisePropertyChanged(() => ImportExpType);
                RaisePropertyChanged(() => IsReadyToImport);
                RaisePropertyChanged(() => EnableAllelDyeTargetNameSelection);
            }
        }

        private string m_importExpNote = string.Empty;
        public string ImportExpNote
        {
            get { return m_importExpNote; }
            set
            {
                if (m_importExpNote == value) return;
                m_importExpNote = value;
                RaisePropertyChanged(() => ImportExpNote);
            }
        }

        /// <summary>
        /// The literal "&lt;None&gt;" means no plate reference dye. Every check in this class
        /// compares against that exact text, so it must match the entry added to
        /// SupportedReferenceDyeNames.
        /// </summary>
        private string m_importReferenceDyeName = "<None>";
        public string ImportReferenceDyeName
        {
            get { return m_importReferenceDyeName; }
            set
            {
                if (m_importReferenceDyeName == value) return;
                m_importReferenceDyeName = value;
                RaisePropertyChanged(() => ImportReferenceDyeName);
            }
        }

        /// <summary>
        /// Allele A and B share the "&lt;None&gt;" convention with the reference dye. Detection and
        /// plate rows fill them, and UpdateAvailableAlleleDyeTargetNames re-raises them after
        /// rebuilding the choices.
        /// </summary>
        private string m_importAlleleADyeTargetName = "<None>";
        public string ImportAlleleADyeTargetName
        {
            get { return m_importAlleleADyeTargetName; }
            set
            {
                if (m_importAlleleADyeTargetName == value) return;
                m_importAlleleADyeTargetName = value;
                RaisePropertyChanged(() => ImportAlleleADyeTargetName);
            }
        }

        private string m_importAlleleBDyeTargetName = "<None>";
        public string ImportAlleleBDyeTargetName
        {
            get { return m_importAlleleBDyeTargetName; }
            set
            {
                if (m_importAlleleBDyeTargetName == value) return;
                m_importAlleleBDyeTargetName = value;
                RaisePropertyChanged(() => ImportAlleleBDyeTargetName);
            }
        }

        /// <summary>
        /// An empty string means no unit has been set yet. Any non-empty value must be a
        /// DyeQuantityUnits enum name before the import copies it into the setup.
        /// </summary>
        private string m_importQuantityUnitName = string.Empty;
        public string ImportQuantityUnitName
        {
            get { return m_importQuantityUnitName; }
            set
            {
                if (m_importQuantityUnitName == value) return;
                m_importQuantityUnitName = value;
                RaisePropertyChanged(() => ImportQuantityUnitName);
            }
        }

        // Collection of projects.
        public ObservableCollection<ProjectItemData> Experiments { get; set; }

        /// <summary>
        /// Set by the view and used to show import failures. When it is null, failures are only
        /// logged.
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBoxFunc { get; set; }
        public Func<string> BrowseLimsFileFunc { get; set; }

        // Prepare data for combobox
        private List<string> m_supportedExpTypeLabels = new List<string>();
        public List<string> SupportedExpTypeLabels
        {
            get
            {
                return m_supportedExpTypeLabels;
            }
        }

        private DyeConfiguration m_supportedDyeConfiguration;
        private List<string> m_supportedReferenceDyeNames = new List<string>();
        public List<string> SupportedReferenceDyeNames
        {
            get
            {
                return m_supportedReferenceDyeNames;
            }
        }

        /// <summary>
        /// The same list instance is cleared and refilled in place. Its change notification is
        /// therefore raised by hand after each rebuild, or the bound list would not refresh.
        /// </summary>
        private List<string> m_availableAlleleDyeTargetNames  = new List<string>();
        public List<string> AvailableAlleleDyeTargetNames
        {
            get
            {
                return m_availableAlleleDyeTargetNames;
            }
        }

        #endregion       

        #region Public methods
        /// <summary>
        /// Builds the browse, load and import commands. The browse command chains into the load
        /// command, and loading and importing both toggle IsLimsFileDataPageIdle so the page is
        /// locked while either one runs.
        /// </summary>
        protected override void InitializeCommands()
        {
            // Browse lims file
            this.BrowseLimsFileCommand = new RelayCommand(n =>
            {
                // FilterIndex is 1-based, so the third filter pair of s_importLimsFileFilter is
                // selected when the dialog opens.
                var fileDialog = new OpenFileDialog
                {
                    Multiselect = false,
                    Filter = StorageData.s_importLimsFileFilter,
                    FilterIndex = 3
                };

                // ShowDialog returns a nullable bool. Only true, meaning the user confirmed a
                // file, goes on to a load.
                bool? result = fileDialog.ShowDialog();
                if (result == true)
                {
                    // The name is stored before loading starts, because the worker reads
                    // LimsFileName and not the dialog.
                    LimsFileName = fileDialog.FileName;

                    // Picking a file starts its load at once, so the user never has to press a
                    // separate load button after browsing.
                    if (LoadLimsFileCommand.CanExecute(null) && LimsFileName != string.Empty)
                    {
                        LoadLimsFileCommand.Execute(null);
                    }

                }
            }
            );

            // A new worker is created on every load. Its handlers are detached only in
            // UnsubscribeEvents.
            LoadLimsFileCommand = new RelayCommand(n =>
            {
                try
                {
                    // A second request while the worker is busy never starts a second worker, so
                    // two loads never write the shared parse state at the same time.
                    if (m_loadWorker != null && m_loadWorker.IsBusy)
                    {
                        // The running load starts again when it ends, so the file chosen last is
                        // the one loaded.
                        m_reloadLimsFile = true;
                        return;
                    }
                    // WorkerReportsProgress must be true. Otherwise the ReportProgress calls in
                    // DoWork and LoadLimsDataFile throw InvalidOperationException.
                    m_loadWorker = new BackgroundWorker();
                    m_loadWorker.WorkerReportsProgress = true;
                    m_loadWorker.ProgressChanged += LoadWorker_ProgressChanged;
                    m_loadWorker.DoWork += LoadWorker_DoWork;
                    m_loadWorker.RunWorkerCompleted += LoadWorker_RunWorkerCompleted;
                    if (!m_loadWorker.IsBusy)
                    {
                        // The page is marked busy before the worker starts, so readiness bindings
                        // turn off before any parse state is cleared. DoWork does not read the
                        // false argument passed to RunWorkerAsync.
                        IsLimsFileDataPageIdle = false;
                        m_loadWorker.RunWorkerAsync(false);
                    }
                }
                catch (Exception e)
                {
                    // The current worker's handlers are detached and the worker is disposed. The
                    // failure is logged and not shown to the user.
                    UnsubscribeEvents();
                    Logger.Log(e);
                }
            } 
            );

            ImportExperimentCommand = new RelayCommand(n =>
            {
                // The list starts empty and is replaced by the built setup. It is published only
                // when the whole build succeeds.
                List<LimsImportExperimentSetupInfo> importExpSetupCollection = new List<LimsImportExperimentSetupInfo>();    // used as payload within event
                // The page is marked busy for the whole build and publish. Its flag is restored
                // even when the import fails, because the exception is caught above.
                IsLimsFileDataPageIdle = false;

                try
                {
                    // Fails at the first invalid value, so no partial experiment is ever
                    // published.
                    importExpSetupCollection = LoadImportExperimentSetupInfo();

                    // The setup is published with this panel's Key, so only the matching listener
                    // creates the experiment.
                    m_eventAggregator.GetEvent<ImportExperimentFromLimsFileEvent>().Publish(new KeyValuePair<string, List<LimsImportExperimentSetupInfo>>(Key, importExpSetupCollection));

                }
                catch (Exception e)
                {
                    Logger.Log(e);                    
                    // The exception text, already wrapped with its section or well context by the
                    // loaders, is shown as the message.
                    if (ShowMessageBoxFunc != null)
                    {
                        ShowMessageBoxFunc(e.Message, LocalizationManager.LIMSImportError, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    }
                    
                }

                // Restoring the idle flag re-raises the readiness properties, so the import button
                // state is recomputed after every attempt.
                IsLimsFileDataPageIdle = true;
            }, 
            n => { return !string.IsNullOrEmpty(ImportExpName.Trim()); } 
            );
        }

        /// <summary>
        /// Maps the import type to the protocol type stored in the experiment. Undefined,
        /// UserDefined and any value without its own case all map to UserDefined.
        /// </summary>
        private ProtocolType GetExpProtocolType(ImportSupportedExperimentType importExpType)
        {
            ProtocolType protocolType = ProtocolType.UserDefined;
            switch (importExpType)
            { 
                case ImportSupportedExperimentType.AlleleDiscriminationRealTime:
                    protocolType = ProtocolType.AlleleDiscriminationRealTime;
                    break;
                case ImportSupportedExperimentType.AlleleDiscriminationFluorescenceProbe:
                    protocolType = ProtocolType.AlleleDiscriminationFluorescenceProbe;
                    break;
                case ImportSupportedExperimentType.QPCRdsDNABindingDye:
                    protocolType = ProtocolType.QPCRdsDNABindingDye;
                    break;
                case ImportSupportedExperimentType.QPCRFluorescentProbe:
                    protocolType = ProtocolType.QPCRFluorescentProbe;
                    break;
                case ImportSupportedExperimentType.ComparativeQuantitation:
                    protocolType = ProtocolType.ComparativeQuantitation;
                    break;
                default:
                    break;
            }
            return protocolType;
        }

        /// <summary>
        /// Turns a well label such as "C7" into a zero-based plate index. Bad input returns -1
        /// instead of throwing, and the caller turns -1 into a localized error.
        /// </summary>
        private int GetWellIndexFromID(string wID)
        {
            // Leading and trailing spaces are removed, so " A1 " is read as A1.
            string tempWID = wID.Trim();
            if (tempWID == string.Empty)
            {
                return -1;
            }

            // Only an upper-case row letter is accepted; "b3" returns -1.
            if (tempWID[0] < 'A' || tempWID[0] > 'H')
                return -1;

            // The row letter becomes 0..7. For example, 'C' - 'A' gives 2.
            int row = tempWID[0] - 'A';
            int col = 0;
            try
            {
                // ReadNumberData accepts NumberStyles.Any, so signs or surrounding white space
                // still parse. The range check below rejects anything outside 1..12.
                col = ReadNumberData(tempWID.Substring(1));
            }
            catch (Exception e)
            {
                Logger.Log(e);
                return -1;
            }

            // For example, "A13" and "A0" are both rejected here because the column is outside
            // 1..12.
            if (col < 1 || col > 12)
                return -1;

            // Wells are numbered row-major on an 8 x 12 plate, A..H by 1..12. For example, "B3"
            // gives 1*12 + 3 - 1 = 14, and "H12" gives 95.
            return row * 12 + col - 1;
        }

        // Check if dyeName is one of defined Dyes in DyeConfigure.dat
        private bool IsSupportedDyeName(string dyeName)
        {
            // Names are compared exactly and case-sensitively, with no trimming. Callers therefore
            // rely on cells having been trimmed when the file was read.
            DyeInfo info = m_supportedDyeConfiguration.Dyes.Where(d => d.DyeName == dyeName).FirstOrDefault();

            return (info != null);
        }

        /// <summary>
        /// Well types are checked against the abbreviations allowed for the protocol. Types without
        /// an entry of their own fall back to quantitative PCR.
        /// </summary>
        private bool IsValidWellType(ProtocolType wellProtocolType, string wellTypeString)
        {
            // The switch selects the collection of well types valid for the protocol. The default
            // label shares its case with the DNA binding dye and quantitative cases.
            ReadOnlyCollection<QpcrWellType> wellTypeDefColl = null;
            switch (wellProtocolType)
            {
                case ProtocolType.QPCRdsDNABindingDye:
                case ProtocolType.QuantitativePCR:
                default:
                    wellTypeDefColl = QpcrWellType.QuantitativePCR;
                    break;
                case ProtocolType.ComparativeQuantitation:
                    wellTypeDefColl = QpcrWellType.ComparativeQuantification;
                    break;
                case ProtocolType.AlleleDiscriminationRealTime:
                case ProtocolType.AlleleDiscriminationFluorescenceProbe:
                    wellTypeDefColl = QpcrWellType.AlleleDiscrimination;
                    break;
                case ProtocolType.UserDefined:
                    wellTypeDefColl = QpcrWellType.UserDefined;
                    break;
                case ProtocolType.HRM:
                    wellTypeDefColl = QpcrWellType.HRMCalibrationPlate;
                    break;
            }

            // Null entries in the definition list are skipped. The abbreviation must match exactly
            // and case-sensitively, so "std" does not match an abbreviation "STD".
            var wt = wellTypeDefColl.Where(w => w != null && w.Abbreviation == wellTypeString).FirstOrDefault();

            return (wt != null);
        }

        /// <summary>
        /// An unknown abbreviation yields BLANK instead of null, so callers can compare the result
        /// directly.
        /// </summary>
        private QpcrWellType GetQpcrWellType(ProtocolType wellProtocolType, string wellTypeString)
        {
            // Uses the same protocol-to-collection switch as IsValidWellType. Any abbreviation
            // accepted there therefore resolves here to a real type and not to BLANK.
            ReadOnlyCollection<QpcrWellType> wellTypeDefColl = null;
            switch (wellProtocolType)
            {
                case ProtocolType.QPCRdsDNABindingDye:
                case ProtocolType.QuantitativePCR:
                default:
                    wellTypeDefColl = QpcrWellType.QuantitativePCR;
                    break;
                case ProtocolType.ComparativeQuantitation:
                    wellTypeDefColl = QpcrWellType.ComparativeQuantification;
                    break;
                case ProtocolType.AlleleDiscriminationRealTime:
                case ProtocolType.AlleleDiscriminationFluorescenceProbe:
                    wellTypeDefColl = QpcrWellType.AlleleDiscrimination;
                    break;
                case ProtocolType.UserDefined:
                    wellTypeDefColl = QpcrWellType.UserDefined;
                    break;
                case ProtocolType.HRM:
                    wellTypeDefColl = QpcrWellType.HRMCalibrationPlate;
                    break;
            }

            var wt = wellTypeDefColl.Where(w => w != null && w.Abbreviation == wellTypeString).FirstOrDefault();
            if (wt == null)
                wt = QpcrWellType.BLANK;

            return wt;
        }

        /// <summary>
        /// Parses an integer with the invariant culture. Empty input and unparsable text both
        /// throw, with a localized message, instead of returning a default.
        /// </summary>
        private int ReadNumberData(string valueString)
        {
            // An empty string fails before parsing, so a missing cell gives a "no data" message
            // and not a parse error.
            if (string.IsNullOrEmpty(valueString))
            {
                throw new Exception(string.Format(LocalizationManager.LIMSImportGetDataGeneralError, LocalizationManager.Number, LocalizationManager.NoDataAvailable));
            }

            int valueInt = int.MinValue;
            bool parsed = true;
            try
            {
                // NumberStyles.Any allows surrounding white space, a sign and thousands
                // separators. With the invariant culture, "1,000" parses as 1000 and " 12 " as 12.
                // Text that does not fit the int range makes TryParse return false.
                parsed = int.TryParse(valueString, NumberStyles.Any, CultureInfo.InvariantCulture, out  valueInt);
            }
            catch (Exception excpt)
            {
                throw new Exception(string.Format(LocalizationManager.LIMSImportGetDataGeneralError, LocalizationManager.Number, excpt.Message));
            }

            // An unparsable value throws with the localized "cannot read" text. The callers then
            // add the field name and row or segment to that message.
            if (!parsed)
            {
                throw new Exception(string.Format(LocalizationManager.LIMSImportGetDataGeneralError, LocalizationManager.Number, LocalizationManager.DataCannotReadError));
            }

            return valueInt;
        }

        /// <summary>
        /// Same contract as ReadNumberData, for decimals: the invariant culture means "." is always
        /// the decimal separator.
        /// </summary>
        private double ReadDoubleData(string valueString)
        {
            if (string.IsNullOrEmpty(valueString))
            {
                throw new Exception(string.Format(LocalizationManager.LIMSImportGetDataGeneralError, LocalizationManager.DecimalNumber, LocalizationManager.NoDataAvailable));
            }

            double valueDouble = double.MinValue;
            bool parsed = true;
            try
            {
                // With the invariant culture, a comma is a thousands separator, so "1,5" parses as
                // 15 and not 1.5. Only "." marks a decimal fraction.
                parsed = double.TryParse(valueString, NumberStyles.Any, CultureInfo.InvariantCulture, out  valueDouble);
            }
            catch (Exception excpt)
            {
                throw new Exception(string.Format(LocalizationManager.LIMSImportGetDataGeneralError, LocalizationManager.DecimalNumber, excpt.Message));
            }

            if (!parsed)
            {
                throw new Exception(string.Format(LocalizationManager.LIMSImportGetDataGeneralError, LocalizationManager.DecimalNumber, LocalizationManager.DataCannotReadError));
            }

            return valueDouble;
        }

        /// <summary>
        /// Rebuilds the allele choices as &lt;None&gt;, the reference dye, then the supported dye
        /// names and target names from the plate rows, without duplicates and in file order.
        /// </summary>
        private void UpdateAvailableAlleleDyeTargetNames()
        {
            // The list is rebuilt from scratch on each load completion, so choices from a previous
            // file never remain.
            m_availableAlleleDyeTargetNames.Clear();
            m_availableAlleleDyeTargetNames.Add("<None>");
            // A chosen reference dye is offered as an allele choice too, right after "<None>".
            if (ImportReferenceDyeName != "<None>")
            {
                m_availableAlleleDyeTargetNames.Add(ImportReferenceDyeName);
            }

            // LoadMappingDataFields rejects a field mapped to two columns, so each index is set at
            // most once.
            int dyeColIdx = -1, tarColIdx = -1;
            if (m_importColumnFieldsMap.Keys.Contains(ImportMappingArea.PlateSetup))
            {
                for (int i = 0; i < m_importColumnFieldsMap[ImportMappingArea.PlateSetup].Count; i++)
                {
                    if (m_importColumnFieldsMap[ImportMappingArea.PlateSetup][i] == LimsDataImportMappingField.DyeName)
                        dyeColIdx = i;
                    if (m_importColumnFieldsMap[ImportMappingArea.PlateSetup][i] == LimsDataImportMappingField.TargetName)
                        tarColIdx = i;
                }
            }
            // With no dye or target column, or no plate rows, only the list itself is re-raised.
            // The allele properties are left as they are.
            if ((dyeColIdx < 0 && tarColIdx < 0) || !m_importDataRowsCollection.Keys.Contains(ImportMappingArea.PlateSetup))
            {
                RaisePropertyChanged(() => AvailableAlleleDyeTargetNames);
                return;
            }

            string dyeTarStr = string.Empty;
            foreach (List<string> dataRow in m_importDataRowsCollection[ImportMappingArea.PlateSetup])
            {
                // The index is checked against each row's length, because data rows may be shorter
                // than the header row.
                if (dyeColIdx >= 0 && dyeColIdx < dataRow.Count && !string.IsNullOrEmpty(dataRow[dyeColIdx]))
                {
                    dyeTarStr = dataRow[dyeColIdx].Trim();
                    // Dye cells enter the list only when they name a configured dye. Target cells
                    // enter with any text.
                    if (IsSupportedDyeName(dyeTarStr) && !m_availableAlleleDyeTargetNames.Contains(dyeTarStr))
                    {
                        m_availableAlleleDyeTargetNames.Add(dyeTarStr);
                    }
                }

                if (tarColIdx >= 0 && tarColIdx < dataRow.Count && !string.IsNullOrEmpty(dataRow[tarColIdx]))
                {
                    dyeTarStr = dataRow[tarColIdx].Trim();
                    if (!m_availableAlleleDyeTargetNames.Contains(dyeTarStr))
                    {
                        m_availableAlleleDyeTargetNames.Add(dyeTarStr);
                    }
                }
            }

            // The allele properties are re-raised as well, so combo boxes bound to them select the
            // current value again from the replaced list.
            RaisePropertyChanged(() => AvailableAlleleDyeTargetNames);
            RaisePropertyChanged(() => ImportAlleleADyeTargetName);
            RaisePropertyChanged(() => ImportAlleleBDyeTargetName);
        }

        /// <summary>
        /// Builds the thermal profile in two passes. The first groups rows into segments by label
        /// and by segment key. The second builds the segments in sorted key order and validates
        /// each plateau. Cross-segment rules run at the end. The method returns true or throws, and
        /// every error is wrapped with the thermal profile name.
        /// </summary>
        private bool LoadImportThermalProfileSetupInfo(ProtocolType expType, ObservableCollection<LimsImportThermalProfileSetupInfo> importTPSetupInfo)
        {
            // A file without a thermal profile section is accepted and leaves the collection
            // unchanged.
            if (!m_importColumnFieldsMap.Keys.Contains(ImportMappingArea.ThermalProfileSetup) || m_importColumnFieldsMap[ImportMappingArea.ThermalProfileSetup].Count <= 0)
            {
                return true;
            }

            try
            {
                // FindIndex returns -1 for a field without a column. The segment number column is
                // optional, while segment type, plateau number, temperature and duration are
                // required.
                List<LimsDataImportMappingField> mappingFields = m_importColumnFieldsMap[ImportMappingArea.ThermalProfileSetup];
                int segNumColIdx = mappingFields.FindIndex(x => x == LimsDataImportMappingField.SegmentNum),
                    segTypeColIdx = mappingFields.FindIndex(x => x == LimsDataImportMappingField.SegmentType),
                    plateauNumColIdx = mappingFields.FindIndex(x => x == LimsDataImportMappingField.PlateauNum),
                    tempColIdx = mappingFields.FindIndex(x => x == LimsDataImportMappingField.Temperature),
                    durColIdx = mappingFields.FindIndex(x => x == LimsDataImportMappingField.PlateauDuration);

                // The sequence counters must be reset before SegmentLabelToType is called, which
                // happens at 894.
                ResetVariable();

                if (segTypeColIdx < 0)
                    throw new Exception(string.Format(LocalizationManager.LIMSImportColumnMissingError, LocalizationManager.Segment));

                if (plateauNumColIdx < 0)
                    throw new Exception(string.Format(LocalizationManager.LIMSImportColumnMissingError, LocalizationManager.Plateau));

                if (tempColIdx < 0)
                    throw new Exception(string.Format(LocalizationManager.LIMSImportColumnMissingError, LocalizationManager.Temperature));

                if (durColIdx < 0)
                    throw new Exception(string.Format(LocalizationManager.LIMSImportColumnMissingError, LocalizationManager.Duration));

                // A section with a valid header but no data rows produces no segments, and the
                // collection is cleared further down.
                var dataRows = m_importDataRowsCollection[ImportMappingArea.ThermalProfileSetup];
                // Rows are grouped first by segment label, then by segment number, then listed as
                // plateau rows. With a segment column the segment number is the ramp value;
                // without it, it is a running count starting at 1.
                Dictionary<string, Dictionary<int, List<List<string>>>> dataMap = new Dictionary<string, Dictionary<int, List<List<string>>>>();
                // 18 h 12 min 15 s gives 18*3600 + 12*60 + 15 = 65535 seconds, the largest plateau
                // duration accepted.
                int maxDurationSeconds = (int)new TimeSpan(18, 12, 15).TotalSeconds;
                // segIdx counts the segments started so far and is the running key when there is
                // no segment column. segNum holds the current row's plateau number, despite its
                // name.
                int segIdx = 0, segNum = -1;
                string segLabel = string.Empty;
                
                for (int rowIdx = 0; rowIdx < dataRows.Count(); rowIdx++)
                {
                    var dataRow = dataRows[rowIdx];

                    // A row shorter than the segment type column throws an index exception here.
                    // The outer catch wraps it like any other error.
                    segLabel = dataRow[segTypeColIdx];
                    if (string.IsNullOrEmpty(segLabel))
                    {
                        throw new Exception(string.Format(LocalizationManager.LIMSImportDataMissingInRowError, LocalizationManager.Segment, rowIdx+1));
                    }
                    // ramp stays -1 when there is no segment column, and that value is never used
                    // as a key.
                    int ramp = -1;
                    // A label seen for the first time always starts a new segment, whatever its
                    // plateau number.
                    bool isNewSegment = !dataMap.Keys.Contains(segLabel);
                    if (segNumColIdx >= 0)
                    {
                        try
                        {
                            ramp = ReadNumberData(dataRow[segNumColIdx]);
                        }
                        catch( Exception e)
                        {
                            throw new Exception(string.Format(LocalizationManager.LIMSImportReadFieldDataInRowError, LocalizationManager.Segment, rowIdx + 1, e.Message));
                        }
                        if (ramp < 1)
                        {
                            throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataInRowError, LocalizationManager.Segment, rowIdx + 1));
                        }
                    }
                    try
                    {
                        // Every row needs a plateau number of at least 1, with or without a
                        // segment column.
                        segNum = ReadNumberData(dataRow[plateauNumColIdx]);
                    }
                    catch (Exception e)
                    {
                        throw new Exception(string.Format(LocalizationManager.LIMSImportReadFieldDataInRowError, LocalizationManager.Plateau, rowIdx + 1, e.Message));
                    }
                    if (segNum < 1)
                    {
                        throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataInRowError, LocalizationManager.Plateau, rowIdx + 1));
                    }

                    bool isNewRow = false;
                    if (isNewSegment)
                    {
                        isNewRow = true;
                    }
                    // with ramp/segment column, a new segment is indicated by ramp change
                    else if (segNumColIdx >= 0)
                    {
                        // With a segment column, a known label starts another segment only when
                        // its ramp value has not been used under that label yet.
                        isNewRow = !dataMap[segLabel].Keys.Contains(ramp);
                    }
                    // without ramp/segment column, a new segment is indicated by plateau number == 1, the 1st Plateau row
                    else
                    {
                        // Without a segment column, a row continues the current segment unless its
                        // plateau number is 1. Rows of one segment must therefore be contiguous,
                        // with the plateau 1 row first.
                        isNewRow = segNum == 1;                        
                    }

                    // first Plateau, new segment
                    if (isNewRow)
                    {
                        // For example, without a segment column the rows HotStart/1,
                        // Amplification/1, Amplification/2, Melt/1 give HotStart key 1,
                        // Amplification key 2 holding two rows, and Melt key 3.
                        List<List<string>> newRows = new List<List<string>>();
                        newRows.Add(dataRow);
                        // The key is the ramp value when a segment column exists, otherwise the
                        // next running index. For example, a third new segment without the column
                        // gets key 3.
                        int temSegIdx = (segNumColIdx >= 0) ? ramp : segIdx + 1;
                        if (isNewSegment)
                        {
                            Dictionary<int, List<List<string>>> newSegment = new Dictionary<int, List<List<string>>>();
                            newSegment.Add(temSegIdx, newRows);

                            dataMap.Add(segLabel, newSegment);
                        }
                        else
                        {
                            // Two segments under one label may not share a key. This catches a
                            // ramp value that is reused for a label.
                            if (dataMap[segLabel].Keys.Contains(temSegIdx))
                            {
                                throw new Exception(string.Format(LocalizationManager.LIMSImportRepeatedDataInRowError, LocalizationManager.Segment, temSegIdx, rowIdx + 1));
                            }

                            dataMap[segLabel].Add(temSegIdx, newRows);
                        }
                        // segIdx advances for every new segment, even when a segment column
                        // supplies the keys. Without that column it is therefore always the key of
                        // the most recently started segment.
                        segIdx++;
                    }
                    // with ramp/segment column
                    else if (segNumColIdx >= 0)
                    {
                        Dictionary<int, List<List<string>>> oldSegment = dataMap[segLabel];

                        if (!oldSegment.Keys.Contains(ramp))
                        {
                            throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataInRowError, LocalizationManager.Segment, rowIdx + 1));
                        }

                        oldSegment[ramp].Add(dataRow);
                    }
                    // without ramp/segment column
                    else
                    {
                        // Continuing the example, the Amplification/2 row finds key 2 under
                        // Amplification and is appended. A Melt/2 row right after HotStart/1 would
                        // fail, because the current key 1 belongs to HotStart.
                        Dictionary<int, List<List<string>>> oldSegment = dataMap[segLabel];

                        // Without a segment column, continuation rows attach to the latest segment
                        // index. The lookup fails when that segment was started under a different
                        // label.
                        if (!oldSegment.Keys.Contains(segIdx))
                        {
                            throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataInRowError, LocalizationManager.Segment, rowIdx + 1));
                        }

                        oldSegment[segIdx].Add(dataRow);
                    }
                }

                // Every segment key from every label is pooled here. The count is checked against
                // the profile limit of 20 before any segment is built.
                List<int> rampOp = new List<int>();
                // With a segment column the pooled keys are the ramp values, for example 1, 2, 3.
                // Without one they are 1..n.
                foreach (var sortKeys in dataMap.Values)
                {
                    rampOp.AddRange(sortKeys.Keys.ToArray());
                }
                if (rampOp.Count() > MAX_SEGMENT_PER_PROFILE)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportLimitInSettingError, LocalizationManager.Segment, LocalizationManager.ThermalProfile));
                }
                int[] rampArray = rampOp.ToArray();
                // Sorting by ramp value puts the segments into protocol order. Without a segment
                // column, keys are 1..n in the order the segments first appear.
                if (segNumColIdx >= 0 && rampArray.Count() > 1)
                {
                    System.Array.Sort<int>(rampArray);
                    System.Array.Sort<int>(rampArray, (num1, num2) => { return num1 - num2; });
                }

                // The collection is cleared only after all rows are grouped, so a grouping error
                // leaves the caller's earlier content untouched.
                importTPSetupInfo.Clear();
                TimeToStringConverter timeConverter = new TimeToStringConverter();
                // The sentinel 99 can never equal a segment index, because at most 20 segments are
                // allowed. This makes the first amplification segment always counted.
                int amplificationSegIdxOp = 99, plateauCtr = 0;
                // Segments are built in sorted key order, and SegmentLabelToType sees the labels
                // in that same order. Its numbering rule therefore applies to protocol order: with
                // a segment column, the row keyed 2 must not be labelled "Amplification 2" if the
                // row keyed 3 is labelled "Amplification".
                for (int rampk = 0; rampk < rampArray.Length; rampk++)
                {
                    List<List<string>> dataSegment = null;
                    string segType = string.Empty;
                    // Finds the label that owns this key. With a segment column, a ramp value is
                    // expected under only one label, and the first match wins.
                    foreach (string keys in dataMap.Keys)
                    {
                        if (dataMap[keys].Keys.Contains(rampArray[rampk]))
                        {
                            segType = keys.Trim();
                            dataSegment = dataMap[keys][rampArray[rampk]];
                            break;
                        }
                    }

                    if (dataSegment == null || dataSegment.Count <= 0)
                    {
                        throw new Exception(string.Format("Internal error: missing expected {0} setting data", LocalizationManager.Plateau));
                    }

                    LimsImportThermalProfileSetupInfo tpSetupInfo = new LimsImportThermalProfileSetupInfo();
                    // SegmentLabelToType also enforces the per-kind limits and the label
                    // numbering. It throws when either is broken.
                    tpSetupInfo.SegmentType = SegmentLabelToType(segType);
                    // Melt segments take their default resolution from the label: 0.2 when it
                    // contains HRM, otherwise 0.5. The block at 1162 may still override it.
                    if (tpSetupInfo.SegmentType == SegmentType.Melt)
                    {
                        tpSetupInfo.Resolution = (segType.Contains(LocalizationManager.HRM)) ? DEFAULT_HRM_RESOULUTION : DEFAULT_STD_RESOULUTION;
                    }

                    // -1 marks a segment value that no plateau row has given yet. The first value
                    // given fixes it for the rest of the segment.
                    int segCycles = -1, segSoakTime = -1;
                    double segResolution = -1;

                    // Each plateau cell was already parsed during grouping, so this parse cannot
                    // fail here. The list only supplies the count.
                    List<int> plateauNums = new List<int>();
                    foreach (List<string> plateauRow in dataSegment)
                    {
                        plateauNums.Add(ReadNumberData(plateauRow[plateauNumColIdx]));
                    }
                    if (plateauNums.Count() > MAX_PLATEAU_PER_SEGMENT)
                    {
                        throw new Exception(string.Format(LocalizationManager.LIMSImportLimitInSettingError, LocalizationManager.Plateau, LocalizationManager.Segment));
                    }
                    // plateauCtr keeps a running total over every segment built so far.
                    plateauCtr += plateauNums.Count;
                    // The profile allows 150 plateaus in total across all segments, separate from
                    // the limit of 20 per segment.
                    if (plateauCtr > 150)
                    {
                        throw new Exception(string.Format(LocalizationManager.LIMSImportLimitInSettingError, LocalizationManager.Plateau, LocalizationManager.ThermalProfile));
                    }

                    // Plateau rows are ordered by their plateau number before they are built. A
                    // non-numeric value would already have failed at 906.
                    if (dataSegment.Count > 1)
                    {
                        // The comparator parses both cells on every comparison. List.Sort is not
                        // stable, so two rows with the same plateau number may end up in either
                        // order.
                        dataSegment.Sort((p1, p2) => { return ReadNumberData(p1[plateauNumColIdx]) - ReadNumberData(p2[plateauNumColIdx]); });
                    }

                    // Each plateau row is read cell by cell through the header's field list. The
                    // segment-wide checks for Cycles, SoakTime and Resolution compare this row
                    // against earlier rows of the same segment.
                    for (int plateauIdx = 0; plateauIdx < dataSegment.Count; plateauIdx++)
                    {
                        int cycles = 0, soakTime = 0, duration = 0;
                        double resolution = 0, temp = 0;
                        string markerString = string.Empty;
                        List<string> dataItems = dataSegment[plateauIdx];

                        // Cells beyond the row's end, and empty cells, are skipped and leave their
                        // values at 0. A missing duration or temperature then fails the range
                        // checks after this loop.
                        for (int i = 0; i < mappingFields.Count; i++)
                        {
                            if (i >= dataItems.Count)
                                continue;

                            string itemString = dataItems[i].Trim();
                            if (itemString == string.Empty)
                                continue;

                            switch (mappingFields[i])
                            {
                                case LimsDataImportMappingField.Cycles:
                                    {
                                        try
                                        {
                                            cycles = ReadNumberData(itemString);
                                        }
                                        catch (Exception e)
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportReadFieldDataInSettingError, LocalizationManager.Cycles, tpSetupInfo.SegmentTypeLabel, e.Message));
                                        }

                                        // Cycles are range-checked for amplification only. For
                                        // example, 300 fails here, while 45 passes.
                                        if (tpSetupInfo.SegmentType == SegmentType.Amplification)
                                        {
                                            if (cycles < MIN_AMP_CYCLE || cycles > MAX_AMP_CYCLE)
                                            {
                                                throw new Exception(string.Format(LocalizationManager.LIMSImportRangeError, LocalizationManager.Cycles, MIN_AMP_CYCLE, MAX_AMP_CYCLE));
                                            }
                                            // The over-50 check runs once per amplification
                                            // segment, on its first Cycles value, not once per
                                            // plateau row.
                                            if (amplificationSegIdxOp != rampk)
                                            {
                                                amplificationSegIdxOp = rampk;
                                                // Amplification segments above 50 cycles are counted
                                                // across the whole profile. The sixth such segment
                                                // fails the import.
                                                if (cycles > 50)
                                                {
                                                    m_amplificationCyclesCheck++;
                                                    if (m_amplificationCyclesCheck > AMP_CYCLE_MAX_CHECK)
                                                    {
                                                        throw new Exception(LocalizationManager.LIMSImportAmpCycleExceedLimit);
                                                    }
                                                }
                                            }
                                        }
                                        else if (cycles != 1)
                                        {
                                            string segString = string.Format("{0} '{1}'", LocalizationManager.Segment, tpSetupInfo.SegmentTypeLabel);
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportLimitOnlyOneError, LocalizationManager.Cycles, segString));
                                        }

                                        // All plateau rows of a segment must agree on Cycles. The
                                        // first non-empty value sets the segment's count.
                                        if (segCycles < 0)
                                        {
                                            segCycles = cycles;
                                        }
                                        else if (segCycles != cycles)
                                        {
                                            string segString = string.Format("{0} '{1}'", LocalizationManager.Segment, tpSetupInfo.SegmentTypeLabel);
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportInconsistentSettingError, LocalizationManager.Cycles, segString));
                                        }
                                    }
                                    break;
                                case LimsDataImportMappingField.SoakTime:
                                    {
                                        try
                                        {
                                            // The soak time is parsed as an integer, so a decimal
                                            // like "5.5" fails to read.
                                            soakTime = ReadNumberData(itemString);
                                        }
                                        catch (Exception e)
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportReadFieldDataInSettingError, LocalizationManager.ThermalProfileSoakTimeMapping, tpSetupInfo.SegmentTypeLabel, e.Message));
                                        }

                                        // Soak time is only accepted for melt segments, in 3..30.
                                        // Other segments accept only 0.
                                        if (tpSetupInfo.SegmentType == SegmentType.Melt)
                                        {
                                            if (soakTime < 3 || soakTime > 30)
                                            {
                                                string rangeString = string.Format(LocalizationManager.LIMSImportRangeError, LocalizationManager.ThermalProfileSoakTimeMapping, 3, 30);
                                                throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataInSettingError, LocalizationManager.ThermalProfileSoakTimeMapping, tpSetupInfo.SegmentTypeLabel) + " " + rangeString);
                                            }
                                            if (segSoakTime < 0)
                                            {
                                                segSoakTime = soakTime;
                                            }
                                            else if (segSoakTime != soakTime)
                                            {
                                                string segString = string.Format("{0} '{1}'", LocalizationManager.Segment, tpSetupInfo.SegmentTypeLabel);
                                                throw new Exception(string.Format(LocalizationManager.LIMSImportInconsistentSettingError, LocalizationManager.ThermalProfileSoakTimeMapping, segString));
                                            }
                                        }
                                        else if (soakTime != 0)
                                        {
                                            string segString = string.Format("{0} '{1}'", LocalizationManager.Segment, tpSetupInfo.SegmentTypeLabel);
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportUnsupportedError, LocalizationManager.ThermalProfileSoakTimeMapping, segString));
                                        }
                                    }
                                    break;
                                case LimsDataImportMappingField.Resolution:
                                    {
                                        try
                                        {
                                            // The resolution is read as a double with the
                                            // invariant culture, so "0.2" compares equal to
                                            // DEFAULT_HRM_RESOULUTION below.
                                            resolution = ReadDoubleData(itemString);
                                        }
                                        catch (Exception e)
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportReadFieldDataInSettingError, LocalizationManager.ThermalProfileResolutionMapping, tpSetupInfo.SegmentTypeLabel, e.Message));
                                        }

                                        if (tpSetupInfo.SegmentType == SegmentType.Melt)
                                        {
                                            // A melt resolution must be exactly 0.2 or 0.5. Any
                                            // other value is rejected rather than rounded.
                                            if (resolution != DEFAULT_HRM_RESOULUTION && resolution != DEFAULT_STD_RESOULUTION)
                                            {
                                                string rangeString = string.Format(LocalizationManager.LIMSImportRangeError, LocalizationManager.ThermalProfileResolutionMapping, DEFAULT_HRM_RESOULUTION, DEFAULT_STD_RESOULUTION);
                                                throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataInSettingError, LocalizationManager.ThermalProfileResolutionMapping, tpSetupInfo.SegmentTypeLabel) + " " + rangeString);
                                            }
                                            if (segResolution < 0)
                                            {
                                                segResolution = resolution;
                                            }
                                            else if (segResolution != resolution)
                                            {
                                                string segString = string.Format("{0} '{1}'", LocalizationManager.Segment, tpSetupInfo.SegmentTypeLabel);
                                                throw new Exception(string.Format(LocalizationManager.LIMSImportInconsistentSettingError, LocalizationManager.ThermalProfileResolutionMapping, segString));
                                            }
                                        }
                                        else if (resolution > 0)
                                        {
                                            string segString = string.Format("{0} '{1}'", LocalizationManager.Segment, tpSetupInfo.SegmentTypeLabel);
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportUnsupportedError, LocalizationManager.ThermalProfileResolutionMapping, segString));
                                        }
                                    }
                                    break;
                                case LimsDataImportMappingField.PlateauDuration:
                                    {
                                        try
                                        {
                                            // Durations given with a colon are read as a time
                                            // string through the converter with en-US culture.
                                            // Plain numbers are read as seconds.
                                            if (itemString.Contains(':'))
                                            {
                                                // The converter's result is cast directly to int, so
                                                // it must return a boxed int for the type requested.
                                                duration = (int)timeConverter.ConvertBack(itemString, typeof(int), "", new CultureInfo("en-US"));
                                            }
                                            else
                                            {
                                                duration = ReadNumberData(itemString);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportReadFieldDataInSettingError, LocalizationManager.Duration, tpSetupInfo.SegmentTypeLabel, e.Message));
                                        }
                                    }
                                    break;
                                case LimsDataImportMappingField.Temperature:
                                    {
                                        try
                                        {
                                            // The temperature is a double, and it is range-checked
                                            // only after every cell of the row has been read.
                                            temp = ReadDoubleData(itemString);
                                        }
                                        catch (Exception e)
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportReadFieldDataInSettingError, LocalizationManager.Temperature, tpSetupInfo.SegmentTypeLabel, e.Message));
                                        }
                                    }
                                    break;
                                case LimsDataImportMappingField.DataCollectionMarker:
                                    {
                                        // The marker text is kept raw and interpreted only after
                                        // duration and temperature pass. A Ramp marker needs the
                                        // previous plateau, which exists only from the second
                                        // plateau on.
                                        markerString = itemString;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Each plateau needs a duration of 1..65535 s and a temperature of
                        // 25.0..99.9. An empty cell leaves these at 0 and fails here.
                        if (duration < 1 || duration > maxDurationSeconds)
                        {
                            // The limits in the message are written as time strings matching the
                            // 1-second floor and maxDurationSeconds.
                            string rangeString = string.Format(LocalizationManager.LIMSImportRangeError, LocalizationManager.Duration, "00:00:01", "18:12:15");
                            throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataInSettingError, LocalizationManager.Duration, tpSetupInfo.SegmentTypeLabel) + " " + rangeString);
                        }
                        if (temp < 25.0 || temp > 99.9)
                        {
                            string rangeString = string.Format(LocalizationManager.LIMSImportRangeError, LocalizationManager.Temperature, 25, 99.9);
                            throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataInSettingError, LocalizationManager.Temperature, tpSetupInfo.SegmentTypeLabel) + " " + rangeString);
                        }

                        LimsImportPlateauSetupInfo plateauSetupInfo = new LimsImportPlateauSetupInfo();
                        // Plateaus are renumbered 1..n in sorted order, so gaps in the file's
                        // plateau numbers disappear.
                        plateauSetupInfo.Number = tpSetupInfo.PlateauSetupDataCollection.Count + 1;
                        plateauSetupInfo.Duration = duration;
                        plateauSetupInfo.Temperature = temp;
                        // A melt segment accepts only the Ramp marker, on the rising ramp into a
                        // plateau after its first (where the thermal profile screen offers it),
                        // other segments only the Plateau marker. Empty or NoValue means no data
                        // collection.
                        if (string.IsNullOrEmpty(markerString) || markerString == LocalizationManager.NoValue)
                        {
                            plateauSetupInfo.HasCollectionMarker = false;
                        }
                        else if ((tpSetupInfo.SegmentType == SegmentType.Melt && markerString == LocalizationManager.Ramp &&
                                  plateauSetupInfo.Number > 1 && temp >= tpSetupInfo.PlateauSetupDataCollection.Last().Temperature) ||
                                 (tpSetupInfo.SegmentType != SegmentType.Melt && markerString == LocalizationManager.Plateau))
                        {
                            plateauSetupInfo.HasCollectionMarker = true;
                        }
                        else
                        {
                            throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataInSettingError, LocalizationManager.DataMarker, tpSetupInfo.SegmentTypeLabel));
                        }

                        tpSetupInfo.PlateauSetupDataCollection.Add(plateauSetupInfo);
                    }

                    // When no Cycles column value is given, amplification defaults to 40 cycles
                    // and every other segment to 1.
                    if (segCycles < 0)
                    {
                        switch (tpSetupInfo.SegmentType)
                        {
                            case SegmentType.HotStart:
                                {
                                    segCycles = 1;
                                }
                                break;
                            case SegmentType.RT:
                                {
                                    segCycles = 1;
                                }
                                break;
                            case SegmentType.UDG:
                                {
                                    segCycles = 1;
                                }
                                break;
                            case SegmentType.Amplification:
                                {
                                    segCycles = 40;
                                }
                                break;
                            default:
                                segCycles = 1;
                                break;
                        }
                    }
                    // Cycles always get a value, either from the file or from the per-kind
                    // default.
                    tpSetupInfo.Cycles = segCycles;

                    if (tpSetupInfo.SegmentType == SegmentType.Melt)
                    {
                        // An explicit 0.2 resolution on a segment whose label implies 0.5 switches
                        // it to HRM resolution. An explicit 0.5 on an HRM-labelled segment is an
                        // error.
                        if (segResolution > 0 && tpSetupInfo.Resolution != segResolution)
                        {
                            // For example, a segment labelled "HRM" defaults to 0.2. An explicit
                            // 0.5 reaches this branch and throws. A segment labelled "Melt" with
                            // an explicit 0.2 is switched to 0.2.
                            if (tpSetupInfo.Resolution == DEFAULT_HRM_RESOULUTION)
                            {
                                string segString = string.Format("{0} '{1}'", LocalizationManager.Segment, tpSetupInfo.SegmentTypeLabel);
                                throw new Exception(string.Format(LocalizationManager.LIMSImportInconsistentSettingError, LocalizationManager.ThermalProfileResolutionMapping, segString));
                            }
                            tpSetupInfo.Resolution = DEFAULT_HRM_RESOULUTION;
                        }

                        if (segSoakTime < 0)
                        {
                            // When no soak time is given, melt soak defaults to 10 for allele
                            // discrimination real-time experiments and 5 otherwise.
                            segSoakTime = (expType == ProtocolType.AlleleDiscriminationRealTime) ? 10 : 5;
                        }
                        // Soak time is stored only for melt segments. The other kinds keep the
                        // default of LimsImportThermalProfileSetupInfo.
                        tpSetupInfo.SoakTime = segSoakTime;
                    }

                    // Segments are added in sorted key order, which is the order of the protocol.
                    importTPSetupInfo.Add(tpSetupInfo);
                }

                // all melt segments must share one resolution, and all HRM segments one soak time
                double meltResolution = -1, hrmSoakTime = -1;
                foreach (LimsImportThermalProfileSetupInfo tpSetupInfo in importTPSetupInfo)
                {
                    if (tpSetupInfo.SegmentType != SegmentType.Melt)
                        continue;

                    // For example, one melt segment at 0.5 and another at 0.2 in the same profile
                    // throw the mixed resolution error. Two HRM segments with soak times 5 and 10
                    // throw the mixed HRM soak time error.
                    if (meltResolution <= 0)
                    {
                        meltResolution = tpSetupInfo.Resolution;
                    }
                    else if (meltResolution != tpSetupInfo.Resolution)
                    {
                        throw new Exception(string.Format(LocalizationManager.LIMSImportMixedMeltResolutionError));
                    }

                    if (tpSetupInfo.Resolution == DEFAULT_HRM_RESOULUTION)
                    {
                        if (hrmSoakTime < 0)
                        {
                            hrmSoakTime = tpSetupInfo.SoakTime;
                        }
                        else if (hrmSoakTime != tpSetupInfo.SoakTime)
                        {
                            throw new Exception(string.Format(LocalizationManager.LIMSImportMixedSoakTimeHRMError));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure in the profile is rewrapped with the thermal profile section name.
                // Callers therefore see one message prefix.
                throw new Exception(string.Format(LocalizationManager.LIMSImportGeneralFailedError, LocalizationManager.ThermalProfile, e.Message));
            }

            // The method only ever returns true. Every failure reaches the caller as an exception.
            return true;
        }

        /// <summary>
        /// Fills a map from target name to its threshold settings. The map is cleared first, so it
        /// reflects only this file. An absent section, or one without a header, leaves it empty.
        /// </summary>
        private void LoadImportThresholdFluorescenceSetupInfo(List<string> dyeTargetNameList, Dictionary<string, List<ThresholdFluorescenceSettingInfo>> thresholdFluorescenceSetupInfoColl)
        {
            thresholdFluorescenceSetupInfoColl.Clear();
            if (!m_importColumnFieldsMap.Keys.Contains(ImportMappingArea.ThresholdFluorescenceSetup) || m_importColumnFieldsMap[ImportMappingArea.ThresholdFluorescenceSetup].Count <= 0)
            {
                return;
            }

            try
            {
                List<LimsDataImportMappingField> mappingFields = m_importColumnFieldsMap[ImportMappingArea.ThresholdFluorescenceSetup];
                var dataRows = m_importDataRowsCollection[ImportMappingArea.ThresholdFluorescenceSetup];

                // All three columns are required. A section header with only unmapped columns
                // already failed at load time.
                int tgtColIdx = mappingFields.FindIndex(x => x == LimsDataImportMappingField.TFTarget),
                    termColIdx = mappingFields.FindIndex(x => x == LimsDataImportMappingField.TFTerm),
                    tfValueColIdx = mappingFields.FindIndex(x => x == LimsDataImportMappingField.TFValue);

                if (tgtColIdx < 0)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportColumnMissingError, LocalizationManager.TFTargetMapping));
                }

                if (termColIdx < 0)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportColumnMissingError, LocalizationManager.TFTermMapping));
                }

                if (tfValueColIdx < 0)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportColumnMissingError, LocalizationManager.TFValueMapping));
                }

                string tempString = string.Empty;
                // Each row yields one threshold setting. A target may appear in several rows, but
                // only once per term type.
                for(int rowIdx = 0; rowIdx < dataRows.Count(); rowIdx++)
                {                    
                    // Each row starts from a fresh setting. A row with an empty term or value cell
                    // keeps that property's initial value.
                    ThresholdFluorescenceSettingInfo tfSetting = new ThresholdFluorescenceSettingInfo();

                    List<string> tfDataRowItems = dataRows[rowIdx];
                    tempString = string.Empty;
                    double numTemp = 0;
                    for (int i = 0; i < mappingFields.Count(); i++)
                    {
                        // Cells beyond the row's end, and empty cells, are skipped, so a missing
                        // target is caught after the loop.
                        if (i < tfDataRowItems.Count && !string.IsNullOrEmpty(tfDataRowItems[i]))
                        {
                            tempString = tfDataRowItems[i].Trim();
                            switch (mappingFields[i])
                            {
                                case LimsDataImportMappingField.TFTarget:
                                    {
                                        // Threshold targets must name a dye or target already
                                        // present in the plate setup. This is why the threshold
                                        // section is loaded after the plate.
                                        if (!dyeTargetNameList.Contains(tempString))
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.TFTargetMapping, tempString));
                                        }
                                        tfSetting.TargetName = tempString;
                                    }
                                    break;
                                case LimsDataImportMappingField.TFTerm:
                                    {
                                        // Term text must match one of the four localized term
                                        // names exactly.
                                        if (tempString == LocalizationManager.TFTerm_R)
                                        {
                                            tfSetting.TermType = AnalysisTerm.R;
                                        }
                                        else if (tempString == LocalizationManager.TFTerm_Rn)
                                        {
                                            tfSetting.TermType = AnalysisTerm.Rn;
                                        }
                                        else if (tempString == LocalizationManager.TFTerm_dR)
                                        {
                                            tfSetting.TermType = AnalysisTerm.dR;
                                        }
                                        else if (tempString == LocalizationManager.TFTerm_dRn)
                                        {
                                            tfSetting.TermType = AnalysisTerm.dRn;
                                        }
                                        else
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.TFTermMapping, tempString));
                                        }
                                    }
                                    break;
                                case LimsDataImportMappingField.TFValue:
                                    {
                                        // Threshold values must parse with the invariant culture
                                        // and must not be negative.
                                        if(!double.TryParse(tempString, NumberStyles.Any, CultureInfo.InvariantCulture, out numTemp) || numTemp < 0)
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.TFValueMapping, tempString));
                                        }
                                        tfSetting.Value = numTemp;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    // The target is the only cell that must be present on every row.
                    if (string.IsNullOrEmpty(tfSetting.TargetName))
                    {
                        throw new Exception(string.Format(LocalizationManager.LIMSImportDataMissingError, LocalizationManager.TFTargetMapping));
                    }

                    // For example, target X with terms R and dR gives one key holding two
                    // settings. A second X/R row throws.
                    if (!thresholdFluorescenceSetupInfoColl.Keys.Contains(tfSetting.TargetName))
                    {
                        List<ThresholdFluorescenceSettingInfo> tfSetupColl = new List<ThresholdFluorescenceSettingInfo>();
                        tfSetupColl.Add(tfSetting);
                        thresholdFluorescenceSetupInfoColl.Add(tfSetting.TargetName, tfSetupColl);
                    }
                    else
                    {
                        List<ThresholdFluorescenceSettingInfo> tfSetupColl = thresholdFluorescenceSetupInfoColl[tfSetting.TargetName];
                        // A repeated target and term pair is rejected rather than overwritten.
                        if ((tfSetupColl.Where(t => t.TermType == tfSetting.TermType).FirstOrDefault()) != null)
                        {
                            throw new Exception(string.Format(LocalizationManager.LIMSImportRepeatedDataError, LocalizationManager.TFTargetMapping, tfSetting.TargetName));
                        }
                        thresholdFluorescenceSetupInfoColl[tfSetting.TargetName].Add(tfSetting);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format(LocalizationManager.LIMSImportGeneralFailedError, LocalizationManager.ThresholdFluorescenceMappingArea, e.Message));
            }
        }

        /// <summary>
        /// Produces six dye slots indexed by optical module path. The output is cleared first and
        /// stays empty when the section is absent, has no header or has no rows.
        /// </summary>
        private void LoadImportDefaultOpticalModuleSetupInfo(List<string> dyeTargetNameList, List<string> defaultOpticalModuleSetupInfo)
        {
            defaultOpticalModuleSetupInfo.Clear();

            if (!m_importColumnFieldsMap.Keys.Contains(ImportMappingArea.DefaultOpticalModuleSetup) || m_importColumnFieldsMap[ImportMappingArea.DefaultOpticalModuleSetup].Count <= 0)
            {
                return;
            }

            try
            {
                List<LimsDataImportMappingField> mappingFields = m_importColumnFieldsMap[ImportMappingArea.DefaultOpticalModuleSetup];
                int pathColIdx = mappingFields.FindIndex(x => x == LimsDataImportMappingField.DefaultOMPath),
                    dyeColIdx = mappingFields.FindIndex(x => x == LimsDataImportMappingField.DefaultOMDye);

                // Both columns are required. The message names the path column when both are
                // missing.
                if (pathColIdx < 0 || dyeColIdx < 0)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportColumnMissingError, (pathColIdx < 0) ? LocalizationManager.DefaultOpticalModulePathMapping : LocalizationManager.DefaultOpticalModuleDyeMapping));
                }

                Dictionary<int, string> defaultDyeMapForPath = new Dictionary<int, string>();

                var dataRows = m_importDataRowsCollection[ImportMappingArea.DefaultOpticalModuleSetup];
                string tempString = string.Empty;
                for (int i = 0; i < dataRows.Count(); i++)
                {
                    List<string> dataItems = dataRows[i];
                    int path = 0;

                    // Rows too short to reach the path or dye column fail with the missing
                    // column's name and the 1-based row number.
                    if (pathColIdx >= dataItems.Count || dyeColIdx >= dataItems.Count)
                    {
                        throw new Exception(string.Format(LocalizationManager.LIMSImportDataMissingInRowError, (pathColIdx >= dataItems.Count) ? LocalizationManager.DefaultOpticalModulePathMapping : LocalizationManager.DefaultOpticalModuleDyeMapping, i + 1));
                    }

                    // The path is parsed with NumberStyles.Any and the invariant culture, so " 3 "
                    // is read as 3.
                    if(!int.TryParse(dataItems[pathColIdx], NumberStyles.Any, CultureInfo.InvariantCulture, out path))
                    {
                        throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.DefaultOpticalModulePathMapping, dataItems[pathColIdx]));
                    }
                    // Optical module paths are 1..6, and each path may be assigned once.
                    if (path < 1 || path > 6)
                    {
                        throw new Exception(string.Format(LocalizationManager.LIMSImportRangeError, LocalizationManager.DefaultOpticalModulePathMapping, 1, 6));
                    }

                    // The dye cell was trimmed when the file was read, and it must name a
                    // configured dye exactly.
                    string dyeName = dataItems[dyeColIdx];
                    if (!IsSupportedDyeName(dyeName))
                    {
                        throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.DefaultOpticalModuleDyeMapping, dyeName));
                    }

                    // For example, two rows for path 2 fail even when they give the same dye.
                    if (defaultDyeMapForPath.Keys.Contains(path))
                    {
                        throw new Exception(string.Format(LocalizationManager.LIMSImportRepeatedDataError, LocalizationManager.DefaultOpticalModulePathMapping, path));
                    }

                    defaultDyeMapForPath.Add(path, dyeName);                  
                }

                if (defaultDyeMapForPath.Keys.Count > 0)
                {
                    if (defaultDyeMapForPath.Keys.Count > 6)
                    {
                        throw new Exception(string.Format(LocalizationManager.LIMSImportLimitInSettingError, LocalizationManager.DefaultOpticalModuleMappingArea));
                    }

                    // The result is always six slots indexed by path - 1, with an empty string for
                    // unassigned paths. It stays empty when the section has no rows.
                    for (int i = 0; i < 6; i++)
                    {
                        defaultOpticalModuleSetupInfo.Add(string.Empty);
                    }

                    // For example, rows (2, D1) and (5, D2) give the slots "", D1, "", "", D2, "".
                    foreach (int path in defaultDyeMapForPath.Keys)
                    {
                        defaultOpticalModuleSetupInfo[path - 1] = defaultDyeMapForPath[path];
                    }
                }
            }
            catch(Exception e)
            {
                throw new Exception(string.Format(LocalizationManager.LIMSImportGeneralFailedError, LocalizationManager.DefaultOpticalModuleMappingArea, e.Message));
            }
        }

        // Data Model conversion FOR DB-based Experiment
        private List<LimsImportExperimentSetupInfo> LoadImportExperimentSetupInfo()
        {
            // Builds the single experiment that is published. Plate setup must be loaded first,
            // because the threshold and optical module checks use its dye and target names.
            if(!m_importColumnFieldsMap.Keys.Contains(ImportMappingArea.PlateSetup))
            {
                throw new Exception(string.Format("Internal error: missing expected {0} setting data", LocalizationManager.PlateSetup));
            }

            // Plate wells are added to this object first, then the plate-wide values, and finally
            // the thermal, threshold and optical data that the three loaders fill.
            LimsImportExperimentSetupInfo importExpSetupInfo = new LimsImportExperimentSetupInfo();

            if (string.IsNullOrEmpty(ImportExpName))
            {
                throw new Exception(string.Format(LocalizationManager.LIMSImportGeneralNotSpecifiedError, LocalizationManager.ExperimentName));
            }

            importExpSetupInfo.ExperimentName = ImportExpName;
            importExpSetupInfo.ExperimentType = GetExpProtocolType(ImportExpType);
            // The label stored is the enum's display description, not the enum name.
            importExpSetupInfo.ImportTypeLabel = EnumToDescriptionConverter.GetDescription(typeof(ImportSupportedExperimentType), ImportExpType.ToString());
            importExpSetupInfo.ExperimentNotes = ImportExpNote;

            // User-defined experiments are treated as comparative here, so they also accept
            // normalizer dyes.
            bool isComparativeExp = (importExpSetupInfo.ExperimentType == ProtocolType.ComparativeQuantitation || importExpSetupInfo.ExperimentType == ProtocolType.UserDefined);
            // Unit names are the enum member names, matched case-sensitively later on.
            List<string> quantityUnitNames = Enum.GetNames(typeof(DyeQuantityUnits)).ToList();

            // Plate Setup
            List<LimsDataImportMappingField> plateSetupFields = m_importColumnFieldsMap[ImportMappingArea.PlateSetup];

            LimsDataImportMappingField curField;
            int wellColIdx = -1, dyeColIdx = -1, targetColIdx = -1, wellTypeColIdx = -1;
            // The column of each key field is found by its position in the header. Only the well
            // and dye columns are required.
            for (int i = 0; i < plateSetupFields.Count; i++)
            {
                curField = plateSetupFields[i];
                switch (curField)
                {
                    case LimsDataImportMappingField.WellId:
                        {
                            wellColIdx = i;
                        }
                        break;
                    case LimsDataImportMappingField.DyeName:
                        {
                            dyeColIdx = i;
                        }
                        break;
                    case LimsDataImportMappingField.TargetName:
                        {
                            targetColIdx = i;
                        }
                        break;
                    case LimsDataImportMappingField.WellType:
                        {
                            wellTypeColIdx = i;
                        }
                        break;
                    default:
                        break;
                }
            }
           
            // Target and well type columns are optional. Without them every target is empty and no
            // well type is checked.
            if (wellColIdx < 0)
            {
                throw new Exception(string.Format(LocalizationManager.LIMSImportColumnMissingError, LocalizationManager.Well));
            }

            if (dyeColIdx < 0)
            {
                throw new Exception(string.Format(LocalizationManager.LIMSImportColumnMissingError, LocalizationManager.Dye));
            }

            var dataRows = m_importDataRowsCollection[ImportMappingArea.PlateSetup];

            // Each key holds one well's rows in file order. The first row fixes the well-level
            // values that later rows must repeat.
            Dictionary<string, List<List<string>>> collectionOnWellDyeTarget = new Dictionary<string, List<List<string>>>();
            // Plate rows are grouped by the raw well text, so one well may span several rows, one
            // per dye. Keys are not trimmed, so "A1" and " A1" form separate groups.
            foreach (var row in dataRows)
            {
                string wellKey = row[wellColIdx];

                if (!collectionOnWellDyeTarget.Keys.Contains(wellKey))
                {
                    List<List<string>> temp = new List<List<string>>();
                    temp.Add(row);
                    collectionOnWellDyeTarget.Add(wellKey, temp);
                }
                else
                {
                    collectionOnWellDyeTarget[wellKey].Add(row);
                }
            }

            string tempString = string.Empty;
            foreach (var wellKey in collectionOnWellDyeTarget.Keys)
            {
                var wellSetupInfo = new LimsImportWellSetupInfo();

                tempString = wellKey.Trim();
                // An invalid well ID is wrapped here, outside the try below, so its message is not
                // wrapped a second time.
                int wellIndex = GetWellIndexFromID(tempString);
                if (wellIndex < 0)
                {
                    string message = string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.Well, tempString);
                    throw new Exception(string.Format(LocalizationManager.LIMSImportGeneralFailedError, LocalizationManager.Well, message));
                }
                wellSetupInfo.WellIndex = wellIndex;

                try
                {
                    string dyeTemp = string.Empty;
                    string targetTemp = string.Empty;
                    string qpcrWellTypeString = string.Empty;
                    string replicateNumString = string.Empty;
                    string bioReplicateIDString = string.Empty;

                    // This stays false when there is no well type column, so any StartingAmount
                    // cell then fails as unsupported.
                    bool bIsStandardWell = false;

                    for (int i = 0; i < collectionOnWellDyeTarget[wellKey].Count; i++)  // iteration thru wells
                    {
                        var dataItems = collectionOnWellDyeTarget[wellKey][i];

                        // The well type, dye and target cells are trimmed again, which keeps the
                        // comparisons below exact.
                        qpcrWellTypeString = (wellTypeColIdx >= 0) ? dataItems[wellTypeColIdx].Trim() : string.Empty;
                        dyeTemp = dataItems[dyeColIdx].Trim();
                        targetTemp = (targetColIdx >= 0) ? dataItems[targetColIdx].Trim() : string.Empty;

                        // well type, attribute of a well, first time assign
                        if (wellTypeColIdx >= 0 && string.IsNullOrEmpty(wellSetupInfo.WellType))
                        {
                            if (!IsValidWellType(GetExpProtocolType(ImportExpType), qpcrWellTypeString))
                            {
                                string wTypeString = string.Format("{0} '{1}'", LocalizationManager.WellType, qpcrWellTypeString);
                                throw new Exception(string.Format(LocalizationManager.LIMSImportUnsupportedError, wTypeString, EnumToDescriptionConverter.GetDescription(typeof(ImportSupportedExperimentType), ImportExpType.ToString())));
                            }
                            wellSetupInfo.WellType = qpcrWellTypeString;

                            // Starting amounts are accepted only in standard wells. This flag is
                            // computed once, from the first row's well type.
                            bIsStandardWell = (GetQpcrWellType(GetExpProtocolType(ImportExpType), qpcrWellTypeString) == QpcrWellType.STANDARD);
                        }
                        else if (wellTypeColIdx >= 0 && qpcrWellTypeString != wellSetupInfo.WellType)
                        {
                            throw new Exception(string.Format(LocalizationManager.LIMSImportInconsistentDataError, LocalizationManager.WellType));
                        }

                        // Every row's dye must be a configured dye name.
                        if (!IsSupportedDyeName(dyeTemp))
                        {
                            throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.Dye, dyeTemp));
                        }
                        // A dye may appear only once per well.
                        if (wellSetupInfo.DyeTargetSettingCollection.Keys.Contains(dyeTemp))
                        {
                            throw new Exception(string.Format(LocalizationManager.LIMSImportRepeatedDataError, LocalizationManager.Dye, dyeTemp));
                        }

                        if(wellSetupInfo.DyeTargetSettingCollection.Keys.Count > 6)
                        {
                            throw new Exception(string.Format(LocalizationManager.LIMSImportLimitInSettingError, LocalizationManager.Dye));
                        }

                        // A target name that is itself a known dye must be the row's own dye. This
                        // stops a target from naming a different dye.
                        if (IsSupportedDyeName(targetTemp) && targetTemp != dyeTemp )
                        {
                            throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.Target));
                        }

                        // Each dye starts with a zero starting amount. A StartingAmount cell on
                        // the same row overwrites it further down.
                        wellSetupInfo.DyeTargetSettingCollection.Add(dyeTemp, 
                            new DyeTargetSettingInfo()
                            {
                                TargetName = targetTemp,
                                InitQuantity = 0.0,
                            }
                        );

                        // Every mapped cell of the row passes through this switch. Well, dye,
                        // target and well type cells fall to the default case because they were
                        // handled above.
                        for (int n = 0; n < plateSetupFields.Count; n++)  // iteration thru mapping fields in a row
                        {
                            tempString = string.Empty;
                            if (n >= dataItems.Count || string.IsNullOrEmpty(dataItems[n]))
                            {
                                continue;
                            }

                            tempString = dataItems[n].Trim();

                            switch (plateSetupFields[n])
                            {
                                case LimsDataImportMappingField.WellName:
                                    {
                                        // The well name is taken from the first non-empty cell.
                                        // Later rows of the same well may leave it empty, but may
                                        // not give a different value.
                                        if (string.IsNullOrEmpty(wellSetupInfo.WellName))
                                        {
                                            wellSetupInfo.WellName = tempString;
                                        }
                                        else if (tempString != wellSetupInfo.WellName)
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportInconsistentDataError, LocalizationManager.WellName));
                                        }
                                    }
                                    break;
                                case LimsDataImportMappingField.SampleName:
                                    {
                                        if (string.IsNullOrEmpty(wellSetupInfo.SampleName))
                                        {
                                            wellSetupInfo.SampleName = tempString;
                                        }
                                        else if (tempString != wellSetupInfo.SampleName)
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportInconsistentDataError, LocalizationManager.SampleName));
                                        }
                                    }
                                    break;
                                case LimsDataImportMappingField.ReferenceDye:
                                    {
                                        // For example, two rows of well A1 that both name
                                        // reference dye R first set the well's reference to R. The
                                        // second row then sets the plate-wide reference to R and
                                        // passes, because both values match.
                                        if (string.IsNullOrEmpty(wellSetupInfo.ReferenceDye))
                                        {
                                            wellSetupInfo.ReferenceDye = tempString;
                                        }
                                        else
                                        { 
                                            // The first conflicting reference dye seen in any well
                                            // becomes the plate-wide reference. Every later well
                                            // must match both its own value and the plate value.
                                            if(string.IsNullOrEmpty(ImportReferenceDyeName) || ImportReferenceDyeName == "<None>")
                                            {
                                                ImportReferenceDyeName = tempString;
                                            }  
                                            if (tempString != wellSetupInfo.ReferenceDye || tempString != ImportReferenceDyeName)
                                            {
                                                throw new Exception(string.Format(LocalizationManager.LIMSImportInconsistentDataError, LocalizationManager.ReferenceDye));
                                            }
                                        }
                                    }
                                    break;
                                case LimsDataImportMappingField.StartingAmount:
                                    {
                                        // This is checked before parsing, so a non-standard well
                                        // fails even for an empty-looking but non-empty value.
                                        if (!bIsStandardWell) 
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportUnsupportedSettingError, LocalizationManager.StartingAmount));
                                        }

                                        double tempDouble = 0.0;
                                        if(!double.TryParse(tempString, NumberStyles.Any, CultureInfo.InvariantCulture, out tempDouble))
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.StartingAmount, tempString));
                                        }
                                        // Starting amounts must lie in 0..9.9e307.
                                        if (tempDouble < 0.0 || tempDouble > 9.9e+307)
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportRangeError, LocalizationManager.StartingAmount, 0, 9.9e+307));
                                        }

                                        // The amount belongs to the dye on the same row. In a well
                                        // with two dyes, each row carries its own amount.
                                        wellSetupInfo.DyeTargetSettingCollection[dyeTemp].InitQuantity = tempDouble;
                                    }
                                    break;
                                case LimsDataImportMappingField.QuantityUnit:
                                    {
                                        // The quantity unit is plate-wide. The first value found
                                        // fixes it, whether it came from the file header or from a
                                        // row.
                                        if (string.IsNullOrEmpty(ImportQuantityUnitName))
                                        {
                                            ImportQuantityUnitName = tempString;
                                        }
                                        else if (tempString != ImportQuantityUnitName)
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportInconsistentDataError, LocalizationManager.PlateQuantityUnitMapping));
                                        }
                                    }
                                    break;
                                case LimsDataImportMappingField.NormalizerDye:
                                    {
                                        // Normalizer dyes are rejected unless the experiment type
                                        // is comparative or user-defined.
                                        if (!isComparativeExp)
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportUnsupportedError, LocalizationManager.NormalizerDye, EnumToDescriptionConverter.GetDescription(typeof(ImportSupportedExperimentType), ImportExpType.ToString())));
                                        }

                                        // Repeated normalizer names within a well are kept once.
                                        // They are validated only after all wells are read.
                                        if (!wellSetupInfo.NormalizerDyes.Contains(tempString))
                                        {
                                            wellSetupInfo.NormalizerDyes.Add(tempString);
                                        }
                                    }
                                    break;
                                case LimsDataImportMappingField.BiologicalReplicate:
                                    {
                                        // The text is compared before it is parsed, so "1" on one
                                        // row and "01" on another count as inconsistent.
                                        if (string.IsNullOrEmpty(bioReplicateIDString))
                                        {
                                            bioReplicateIDString = tempString;
                                        }
                                        else if (tempString != bioReplicateIDString)
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportInconsistentDataError, LocalizationManager.BiologicalReplicateID));
                                        }
                                    }
                                    break;
                                case LimsDataImportMappingField.AssignReplicateNum:
                                    {
                                        // The replicate number follows the same rule, compared as
                                        // text before parsing.
                                        if (string.IsNullOrEmpty(replicateNumString))
                                        {
                                            replicateNumString = tempString;
                                        }
                                        else if (tempString != replicateNumString)
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportInconsistentDataError, LocalizationManager.Replicate));
                                        }
                                    }
                                    break;
                                case LimsDataImportMappingField.AlleleA:
                                    {
                                        // Allele A and B are plate-wide. A value set earlier, by
                                        // detection or by a row, must match every later row.
                                        if (string.IsNullOrEmpty(ImportAlleleADyeTargetName) || ImportAlleleADyeTargetName == "<None>")
                                        {
                                            ImportAlleleADyeTargetName = tempString;
                                        }
                                        else if (tempString != ImportAlleleADyeTargetName)
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportInconsistentSettingError, LocalizationManager.Dye + "/" + LocalizationManager.Target, LocalizationManager.PlateAlleleAMapping));
                                        }
                                    }
                                    break;
                                case LimsDataImportMappingField.AlleleB:
                                    {
                                        // Allele B follows the same plate-wide rule as allele A.
                                        if (string.IsNullOrEmpty(ImportAlleleBDyeTargetName) || ImportAlleleBDyeTargetName == "<None>")
                                        {
                                            ImportAlleleBDyeTargetName = tempString;
                                        }
                                        else if (tempString != ImportAlleleBDyeTargetName)
                                        {
                                            throw new Exception(string.Format(LocalizationManager.LIMSImportInconsistentSettingError, LocalizationManager.Dye + "/" + LocalizationManager.Target, LocalizationManager.PlateAlleleAMapping));
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    // A reference dye named only as the well's reference, and not as a row dye, is
                    // added as an extra dye entry. A well may hold at most 6 dyes.
                    if (!string.IsNullOrEmpty(wellSetupInfo.ReferenceDye) && 
                        !wellSetupInfo.DyeTargetSettingCollection.Keys.Contains(wellSetupInfo.ReferenceDye))
                    {
                        if (wellSetupInfo.DyeTargetSettingCollection.Keys.Count >= 6)
                        {
                            string refDyeString = string.Format(LocalizationManager.LIMSImportLimitInSettingError, LocalizationManager.Dye);
                            throw new Exception(string.Format(LocalizationManager.LIMSImportGeneralSetupError, LocalizationManager.ReferenceDye, refDyeString));
                        }

                        wellSetupInfo.DyeTargetSettingCollection.Add(wellSetupInfo.ReferenceDye, new DyeTargetSettingInfo());
                    }

                    // For example, "3" is stored as 3, while "0" or "x" fail.
                    if (!string.IsNullOrEmpty(replicateNumString))
                    {
                        int replicateNum = 0;
                        // Replicate numbers must be integers of at least 1. Biological replicate
                        // IDs must be integers in 0..999.
                        if (!int.TryParse(replicateNumString, NumberStyles.Any, CultureInfo.InvariantCulture, out replicateNum) || replicateNum < 1)
                        {
                            throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.Replicate, replicateNumString));
                        }
                        wellSetupInfo.ReplicateNumber = replicateNum;
                    }

                    // For example, "1000" parses but is outside 0..999 and fails.
                    if (!string.IsNullOrEmpty(bioReplicateIDString))
                    {
                        int bioReplc = 0;
                        if (!int.TryParse(bioReplicateIDString, NumberStyles.Any, CultureInfo.InvariantCulture, out bioReplc))
                        {
                            throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.BiologicalReplicateID, bioReplicateIDString));
                        }
                        if (bioReplc < 0 || bioReplc > 999)
                        {
                            throw new Exception(string.Format(LocalizationManager.LIMSImportRangeError, LocalizationManager.BiologicalReplicateID, 0, 999));
                        }
                        wellSetupInfo.BioReplicateID = bioReplc;
                    }

                    // A well is added only after all its rows pass.
                    importExpSetupInfo.PlateSetupInfoCollection.Add(wellSetupInfo);
                }
                catch( Exception e )
                {
                    string wellString = string.Format("{0} '{1}'", LocalizationManager.Well, wellKey);
                    // Failures inside a well are rewrapped with the well's raw key, so the message
                    // points at the offending well.
                    throw new Exception(string.Format(LocalizationManager.LIMSImportGeneralFailedError, wellString, e.Message));
                }
            }

            // After every well is read, wells without their own reference dye inherit the plate
            // reference. Wells with a different one are rejected.
            if (!string.IsNullOrEmpty(ImportReferenceDyeName) && ImportReferenceDyeName != "<None>")
            {
                foreach (var wellSetupInfo in importExpSetupInfo.PlateSetupInfoCollection)
                {
                    string wellString = string.Format("{0} '{1}'", LocalizationManager.Well, wellSetupInfo.WellID);

                    if (string.IsNullOrEmpty(wellSetupInfo.ReferenceDye))
                    {
                        // A well without its own reference dye receives the plate reference as a
                        // dye entry. That entry counts toward the limit of six dyes.
                        if (!wellSetupInfo.DyeTargetSettingCollection.Keys.Contains(ImportReferenceDyeName))
                        {
                            if (wellSetupInfo.DyeTargetSettingCollection.Keys.Count >= 6)
                            {
                                string refDyeString = string.Format("{0} for {1}", LocalizationManager.ReferenceDye, wellString);
                                string excceededString = string.Format(LocalizationManager.LIMSImportLimitInSettingError, LocalizationManager.Dye);
                                throw new Exception(string.Format(LocalizationManager.LIMSImportGeneralSetupError, refDyeString, excceededString));
                            }

                            wellSetupInfo.DyeTargetSettingCollection.Add(ImportReferenceDyeName, new DyeTargetSettingInfo());
                        }
                        wellSetupInfo.ReferenceDye = ImportReferenceDyeName;
                    }
                    else if (wellSetupInfo.ReferenceDye != ImportReferenceDyeName)
                    {
                        string errorString = string.Format(LocalizationManager.LIMSImportInconsistentDataError, LocalizationManager.ReferenceDye);
                        throw new Exception(string.Format(LocalizationManager.LIMSImportGeneralFailedError, wellString, errorString));
                    }
                }
            }

            // Normalizers are checked after the reference dye is settled, so the rule that a
            // normalizer may not be the reference uses the final plate reference.
            foreach (var wellSetupInfo in importExpSetupInfo.PlateSetupInfoCollection)
            {
                string wellString = string.Format("{0} '{1}'", LocalizationManager.Well, wellSetupInfo.WellID);
                
                if (wellSetupInfo.NormalizerDyes.Count > 0)
                {
                    foreach (string normDye in wellSetupInfo.NormalizerDyes)
                    {
                        // A normalizer dye may not be the reference dye. Normalizers missing from
                        // the well are added as dye entries, which counts toward the limit of 6.
                        if (!string.IsNullOrEmpty(ImportReferenceDyeName) && normDye == ImportReferenceDyeName)
                        {
                            string dyeErrorString = string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.NormalizerDye, normDye);
                            throw new Exception(string.Format(LocalizationManager.LIMSImportGeneralFailedError, wellString, dyeErrorString));
                        }
                        if (!wellSetupInfo.DyeTargetSettingCollection.Keys.Contains(normDye))
                        {
                            if (!IsSupportedDyeName(normDye))
                            {
                                string dyeErrorString = string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.NormalizerDye, normDye);
                                throw new Exception(string.Format(LocalizationManager.LIMSImportGeneralFailedError, wellString, dyeErrorString));
                            }
                            if (wellSetupInfo.DyeTargetSettingCollection.Keys.Count >= 6)
                            {
                                string normDyeString = string.Format("{0} for {1}", LocalizationManager.NormalizerDye, wellString);
                                string excceededString = string.Format(LocalizationManager.LIMSImportLimitInSettingError, LocalizationManager.Dye);
                                throw new Exception(string.Format(LocalizationManager.LIMSImportGeneralSetupError, normDyeString, excceededString));
                            }

                            wellSetupInfo.DyeTargetSettingCollection.Add(normDye, new DyeTargetSettingInfo());
                        }
                    }
                }                
            }            

            // The unit may come from detection or from a plate row. Either way it must be a
            // DyeQuantityUnits member name, matched case-sensitively.
            if(!string.IsNullOrEmpty(ImportQuantityUnitName))
            {
                if (!quantityUnitNames.Contains(ImportQuantityUnitName))
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.PlateQuantityUnitMapping, ImportQuantityUnitName));
                }
                importExpSetupInfo.PlateDyeQuantityUnit = ImportQuantityUnitName;
            }

            // The value is copied even when it is the "<None>" sentinel.
            importExpSetupInfo.PlateReferenceDyeName = ImportReferenceDyeName;

            // Allele assignments are only allowed for user-defined and allele discrimination probe
            // experiments.
            if(!string.IsNullOrEmpty(ImportAlleleADyeTargetName) && ImportAlleleADyeTargetName != "<None>" ||
                !string.IsNullOrEmpty(ImportAlleleBDyeTargetName) && ImportAlleleBDyeTargetName != "<None>")
            {
                if (!IsAllelDyeTargetNameSupported)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportUnsupportedError, LocalizationManager.Allele, EnumToDescriptionConverter.GetDescription(typeof(ImportSupportedExperimentType), ImportExpType.ToString())));
                }

                // Only null or empty values are skipped here, so when just allele A is set, allele
                // B is still copied as "<None>".
                if (!string.IsNullOrEmpty(ImportAlleleADyeTargetName))
                {
                    importExpSetupInfo.PlateAlleleA = ImportAlleleADyeTargetName;
                }
                if (!string.IsNullOrEmpty(ImportAlleleBDyeTargetName))
                {
                    importExpSetupInfo.PlateAlleleB = ImportAlleleBDyeTargetName;
                }
            }

            // The thermal profile and the two lookup sections run last. Their failures propagate
            // to the import command, which shows them in a message box.
            LoadImportThermalProfileSetupInfo(importExpSetupInfo.ExperimentType, importExpSetupInfo.ThermalProfileSetupInfoCollection);

            LoadImportThresholdFluorescenceSetupInfo(importExpSetupInfo.GetAllDyeTagetNames(), importExpSetupInfo.TFSetupInfoCollection);

            LoadImportDefaultOpticalModuleSetupInfo(importExpSetupInfo.GetAllDyeTagetNames(), importExpSetupInfo.DOMPathDyeInfo);

            // The result is always a single-element list, which is the payload type the import
            // event expects.
            return new List<LimsImportExperimentSetupInfo>() { importExpSetupInfo };

        }
        #endregion
                
        /// <summary>
        /// Subscribes to project name changes, to this panel's dispose event and to external load
        /// requests. The true flag keeps strong references to the handlers, so this view model
        /// stays alive until UnsubscribeEventAggregatorEvents releases them.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {

            base.InitializeAggregateEvents();
            m_updateProjectNameChangedToken =
                m_eventAggregator.GetEvent<UpdateProjectNameChangedEvent>().Subscribe((n) =>
                {
                    // The project name is combined with this panel's Key, for example "MyProject
                    // 2" for key "2".
                    ExperimentName = string.Format("{0} {1}", n.Value, Key);
                },
                ThreadOption.UIThread, true);

            // The filter compares the payload with Key, so only the panel being disposed drops its
            // subscriptions.
            m_disposeGettingStartedPanelEventToken =
                m_eventAggregator.GetEvent<DisposeGettingStartedPanelEvent>().Subscribe((n) =>
                {
                    this.UnsubscribeEventAggregatorEvents();
                },
                    ThreadOption.UIThread, true,
                    n => n == Key);
            // This handler runs on the publisher's thread and has no filter, so every instance
            // with a chosen file starts a load.
            m_loadLimsImportFileEventToken =
                m_eventAggregator.GetEvent<LoadLimsImportFileEvent>().Subscribe((n) =>
                {
                    // Loading starts only when a file has already been chosen.
                    if (LoadLimsFileCommand.CanExecute(null) && LimsFileName != string.Empty)
                    {
                        try
                        {
                            LoadLimsFileCommand.Execute(null);
                        }
                        catch (Exception e)
                        {
                            Logger.Log(e);
                        }

                    }
                },
                ThreadOption.PublisherThread, true);
        }

     
        #region Private methods
        /// <summary>
        /// Only the current worker is detached and disposed. Nothing happens when no load has ever
        /// run.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (m_loadWorker != null)
            {
                m_loadWorker.ProgressChanged -= LoadWorker_ProgressChanged;
                m_loadWorker.DoWork -= LoadWorker_DoWork;
                m_loadWorker.RunWorkerCompleted -= LoadWorker_RunWorkerCompleted;
                m_loadWorker.Dispose();
            }
        }

        /// <summary>
        /// The worker is released first, then the base subscriptions, then this class's three
        /// tokens.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            UnsubscribeEvents();

            base.UnsubscribeEventAggregatorEvents();

            if (m_updateProjectNameChangedToken != null)
            {
                m_eventAggregator.GetEvent<UpdateProjectNameChangedEvent>().Unsubscribe(m_updateProjectNameChangedToken);
                m_updateProjectNameChangedToken = null;
            }

            if (m_disposeGettingStartedPanelEventToken != null)
            {
                m_eventAggregator.GetEvent<DisposeGettingStartedPanelEvent>().Unsubscribe(m_disposeGettingStartedPanelEventToken);
                m_disposeGettingStartedPanelEventToken = null;
            }
            if (m_loadLimsImportFileEventToken != null)
            {
                m_eventAggregator.GetEvent<LoadLimsImportFileEvent>().Unsubscribe(m_loadLimsImportFileEventToken);
                m_loadLimsImportFileEventToken = null;
            }
        }

        /// <summary>
        /// Progress is published to a shared progress bar event and not shown on this page. The
        /// second overload also sets the display text.
        /// </summary>
        private void ReportProgress(ProgressData data)
        {
            m_eventAggregator.GetEvent<UpdateProgressBarEvent>().Publish(data);
        }
        private void ReportProgress(ProgressData data, string displayText)
        {
            data.Text = displayText;
            m_eventAggregator.GetEvent<UpdateProgressBarEvent>().Publish(data);
        }
       
        /// <summary>
        /// For a worker started from the UI thread this runs on that thread and republishes the
        /// percentage with the Loading text.
        /// </summary>
        private void LoadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ReportProgress(new ProgressData(e.ProgressPercentage) { Text = LocalizationManager.Loading });
        }

        /// <summary>
        /// Exceptions are caught here and returned as a false Result with the message, so
        /// RunWorkerCompleted shows them instead of seeing e.Error.
        /// </summary>
        private void LoadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                IsLimsFileDataPageIdle = false;
                // This is paired with ProgressData(false) in RunWorkerCompleted, which closes the
                // progress shown for this load.
                ReportProgress(new ProgressData(true), LocalizationManager.Loading);
                // The worker reports 1 and then 10 before parsing starts. LoadLimsDataFile then
                // reports 30, 50 and 90 as it goes.
                m_loadWorker.ReportProgress(1);

                m_loadWorker.ReportProgress(10);

                LoadLimsDataFile(LimsFileName);
            }
            catch(Exception excpt)
            {
                Logger.Log(excpt);
                // The message is wrapped in the localized load-failed text. RunWorkerCompleted
                // shows it and sets HasLoadingError.
                e.Result = new KeyValuePair<bool, string>(false, string.Format(LocalizationManager.LIMSImportFailed, excpt.Message));
                return;
            }            

            e.Result = new KeyValuePair<bool, string>(true, string.Empty);
        }

        /// <summary>
        /// With a BackgroundWorker started from the UI thread, this runs on the UI thread. The
        /// allele list is rebuilt from whatever was parsed, even after a failure.
        /// </summary>
        private void LoadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The finished run's results and errors are not shown, and the idle flag stays false.
            // The restarted load reports its own result when it completes.
            if (m_reloadLimsFile)
            {
                m_reloadLimsFile = false;
                LoadLimsFileCommand.Execute(null);
                return;
            }

            UpdateAvailableAlleleDyeTargetNames();

            IsLimsFileDataPageIdle = true;
            ReportProgress(new ProgressData(false), LocalizationManager.Loading);
            // Error is set only when an exception escaped DoWork. Reading e.Result would then
            // throw, so that branch never touches it.
            if (e.Error != null)
            {
                Logger.Log(e.Error);
                base.ShowErrorMessageAction(string.Format("{0}", e.Error.Message));
            }
            else
            {
                KeyValuePair<bool, string> result = (KeyValuePair<bool, string>)e.Result;
                if (result.Key == false)
                {
                    base.ShowErrorMessageAction(string.Format("{0}", ((KeyValuePair<bool, string>)e.Result).Value));
                }
            }

            // A loading error is recorded only for failures returned through Result. It keeps
            // IsReadyToImport false until a later load succeeds.
            HasLoadingError = (e.Error == null && ((KeyValuePair<bool, string>)e.Result).Key == false);

            RaisePropertyChanged(() => IsReadyToImport);
        }

        /// <summary>
        /// Runs on the worker thread. All earlier parse state and detected plate settings are
        /// cleared before reading, so a reload never mixes two files.
        /// </summary>
        public void LoadLimsDataFile(string filename)
        {
            // Each collection is reused if it exists and recreated if it is null. Either way it is
            // empty before reading starts.
            if (m_limsFileDataCollection == null)
            {
                m_limsFileDataCollection = new List<List<string>>();
            }
            else
            {
                m_limsFileDataCollection.Clear();
            }

            if (m_importDataRowsCollection == null)
            {
                m_importDataRowsCollection = new Dictionary<ImportMappingArea, List<List<string>>>();
            }
            else
            {
                m_importDataRowsCollection.Clear();
            }

            if (m_importColumnFieldsMap == null)
            {
                m_importColumnFieldsMap = new Dictionary<ImportMappingArea, List<LimsDataImportMappingField>>();
            }
            else
            {
                m_importColumnFieldsMap.Clear();
            }

            // The views are set to null so that the grids drop the previous file's rows before the
            // new tables exist.
            PlateSetupMappingView = null;
            ThermalProfileSetupMappingView = null;
            m_plateSetupMappingDataTable = new DataTable();
            m_thermalProfileSetupMappingDataTable = new DataTable();

            // The plate-wide settings return to their defaults before detection, so values from a
            // previous file never carry over into this one.
            ImportExpType = ImportSupportedExperimentType.UserDefined;
            ImportReferenceDyeName = "<None>";
            ImportAlleleADyeTargetName = "<None>";
            ImportAlleleBDyeTargetName = "<None>";
            ImportQuantityUnitName = string.Empty;

            // Every later parsing step depends on the delimiter found in the plate setup header,
            // so they run only when detection succeeds.
            if (DetectDataFileDelimiter(LimsFileName, ref SELECTED_DELIMITER))
            {
                LoadLimsFileDataFields(LimsFileName, SELECTED_DELIMITER);
                m_loadWorker.ReportProgress(30);

                LoadMappingDataFields();
                m_loadWorker.ReportProgress(50);

                // Detection runs after all sections are split. Experiment setup values are
                // preferred over plate setup values.
                DetectPlateProtocolSettings();

                UpdateMappingDataTableView();
            }

            // 90 is reported even when detection returns false and nothing was parsed.
            m_loadWorker.ReportProgress(90);
        }

        /// <summary>
        /// Finds the column header row of the plate setup section and picks the first delimiter
        /// that splits it into cells containing both the well and dye headers. Comma is tried
        /// before semicolon. This throws when the section or a matching delimiter is missing, and
        /// returns false only when the file ends before any header row follows the section.
        /// </summary>
        protected bool DetectDataFileDelimiter(string filePath, ref char delimiter)
        {
            // The delimiter is cleared first, so after a false return it holds '\0' and not a
            // stale value.
            delimiter = '\0';

            try
            {
                string tempString = string.Empty;

                bool bPlateSetupFound = false;
                using (System.IO.StreamReader sr = new System.IO.StreamReader(filePath))
                {
                    // The loop stops at the end of the stream. Blank lines are skipped both before
                    // and after the plate setup marker.
                    while (sr.Peek() != -1)
                    {
                        tempString = sr.ReadLine().Trim();                        
                        if (tempString == string.Empty)
                            continue;

                        if(!bPlateSetupFound)
                        {
                            // to locate Plate-Setup section first
                            if (GetImportMappingArea(tempString) == ImportMappingArea.PlateSetup)
                            {
                                bPlateSetupFound = true;
                            }
                        }
                        else
                        {
                            // Section header lines between the plate setup marker and its column
                            // header are skipped. The first other line must be the header row.
                            if (tempString.StartsWith("["))
                                continue;   // not a column headers                            

                            KeyValuePair<string, LimsDataImportMappingField> wellIDHeaderMap = m_columnHeaderToFieldMap.Where(s=>s.Value == LimsDataImportMappingField.WellId).FirstOrDefault();
                            KeyValuePair<string, LimsDataImportMappingField> dyeHeaderMap = m_columnHeaderToFieldMap.Where(s => s.Value == LimsDataImportMappingField.DyeName).FirstOrDefault();

                            // This substring test fails fast when the well or dye header text is
                            // absent. The exact cell match below then confirms the delimiter.
                            if (!tempString.Contains(wellIDHeaderMap.Key) || !tempString.Contains(dyeHeaderMap.Key))
                            {
                                throw new Exception(string.Format(LocalizationManager.LIMSImportColumnHeaderMissingError, LocalizationManager.PlateSetup));
                            }

                            // iterate thru DelimiterTypes
                            Array delimTypes = Enum.GetValues(typeof(DataFieldDelimiterType));
                            foreach (DataFieldDelimiterType type in delimTypes)
                            {
                                switch (type)
                                {
                                    case DataFieldDelimiterType.Comma:
                                        {
                                            delimiter = ',';
                                            break;
                                        }
                                    case DataFieldDelimiterType.Semicolon:
                                        {
                                            delimiter = ';';
                                            break;
                                        }
                                    default:
                                        continue;
                                }

                                string[] items = tempString.Split(delimiter);
                                bool bHasWellColumn = false, bHasDyeColumn = false;
                                foreach (var item in items)
                                {
                                    // Cells are trimmed before the exact match, so "Well , Dye"
                                    // split on a comma still matches.
                                    if (item.Trim() == wellIDHeaderMap.Key)
                                    {
                                        bHasWellColumn = true;
                                    }
                                    if (item.Trim() == dyeHeaderMap.Key)
                                    {
                                        bHasDyeColumn = true;
                                    }
                                    if (bHasWellColumn && bHasDyeColumn)
                                    {
                                        return true;
                                    }
                                }
                            }
                            // not find the delimiter matching the expected Header mapping in [Plate Setup] section
                            throw new Exception(string.Format(LocalizationManager.LIMSImportDelimiterNotFoundError));
                        }
                    }
                }

                // not find required section...
                if (!bPlateSetupFound)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportSectionNotFoundError, LocalizationManager.PlateSetup));
                }                    
            }
            catch
            { 
                throw; 
            }

            // Reached only when the file ends right after the plate setup marker, or after only
            // bracketed lines, with no header row.
            return false;
        }

        /// <summary>
        /// Picks the reference dye column from experiment setup, or else from plate setup. The last
        /// supported dye name found in that column wins.
        /// </summary>
        protected void DetectReferenceDyeName()
        {
            int refDyeColIdx = -1;
            List<List<string>> refDyeDataCol = null;

            if (m_importColumnFieldsMap.Keys.Contains(ImportMappingArea.ExperimentSetup))
            {
                for (int i = 0; i < m_importColumnFieldsMap[ImportMappingArea.ExperimentSetup].Count; i++)
                {
                    if (m_importColumnFieldsMap[ImportMappingArea.ExperimentSetup][i] == LimsDataImportMappingField.ReferenceDye)
                    {
                        refDyeColIdx = i;
                        if (m_importDataRowsCollection.Keys.Contains(ImportMappingArea.ExperimentSetup))
                        {
                            refDyeDataCol = m_importDataRowsCollection[ImportMappingArea.ExperimentSetup];
                        }
                        break;
                    }
                }
            }

            if (refDyeDataCol == null && m_importColumnFieldsMap.Keys.Contains(ImportMappingArea.PlateSetup))
            {
                for (int i = 0; i < m_importColumnFieldsMap[ImportMappingArea.PlateSetup].Count; i++)
                {
                    if (m_importColumnFieldsMap[ImportMappingArea.PlateSetup][i] == LimsDataImportMappingField.ReferenceDye)
                    {
                        refDyeColIdx = i;
                        if (m_importDataRowsCollection.Keys.Contains(ImportMappingArea.PlateSetup))
                        {
                            refDyeDataCol = m_importDataRowsCollection[ImportMappingArea.PlateSetup];
                        }
                        break;
                    }
                }
            }        

            string tempString = string.Empty;
            if (refDyeColIdx >= 0 && refDyeDataCol != null)
            {
                foreach (var dataRow in refDyeDataCol)
                {
                    if (refDyeColIdx < dataRow.Count)
                    {
                        tempString = dataRow[refDyeColIdx];
                        if (IsSupportedDyeName(tempString))
                        {
                            ImportReferenceDyeName = tempString;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first non-empty trimmed value of the field in that section. An absent
        /// section or field returns an empty string.
        /// </summary>
        protected string GetImportFieldDataValue(ImportMappingArea section, LimsDataImportMappingField field)
        {
            List<List<string>> dataRowCol = null;
            int fieldIdx = -1;
            if (!m_importColumnFieldsMap.Keys.Contains(section) || !m_importDataRowsCollection.Keys.Contains(section))
            {
                return string.Empty;
            }
            
            // The loop keeps the last matching column. Duplicate fields were already rejected, so
            // there is at most one.
            for (int i = 0; i < m_importColumnFieldsMap[section].Count; i++)
            {
                if (m_importColumnFieldsMap[section][i] == field)
                {
                    fieldIdx = i;
                    dataRowCol = m_importDataRowsCollection[section];
                }
            }
            if (dataRowCol == null)
            {
                return string.Empty;
            }

            string fieldValueString = string.Empty;
            foreach (var dataRow in dataRowCol)
            {
                // Rows shorter than the column, or with an empty cell, are passed over until a
                // filled cell is found.
                if (fieldIdx < dataRow.Count && !string.IsNullOrEmpty(dataRow[fieldIdx]))
                {
                    fieldValueString = dataRow[fieldIdx].Trim();
                    break;
                }
            }

            return fieldValueString;
        }

        /// <summary>
        /// Detection accepts only configured dye names for alleles, although the allele choices
        /// built later also offer target names. An invalid value throws and fails the whole load.
        /// </summary>
        protected void DetectPlateProtocolSettings()
        {
            // Reference dye, alleles and quantity unit are taken from experiment setup first, with
            // plate setup as the fallback. An unknown name throws and aborts the load.
            string dyeTarString = GetImportFieldDataValue(ImportMappingArea.ExperimentSetup, LimsDataImportMappingField.ReferenceDye);
            if(string.IsNullOrEmpty(dyeTarString))
            {
                dyeTarString = GetImportFieldDataValue(ImportMappingArea.PlateSetup, LimsDataImportMappingField.ReferenceDye);
            }
            if (!string.IsNullOrEmpty(dyeTarString))
            {                
                if (IsSupportedDyeName(dyeTarString))
                {
                    ImportReferenceDyeName = dyeTarString;
                }
                else
                {
                    string vlaue = dyeTarString;
                    throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.ReferenceDye, vlaue));
                }
            }

            dyeTarString = GetImportFieldDataValue(ImportMappingArea.ExperimentSetup, LimsDataImportMappingField.AlleleA);
            if(string.IsNullOrEmpty(dyeTarString))
            {
                dyeTarString = GetImportFieldDataValue(ImportMappingArea.PlateSetup, LimsDataImportMappingField.AlleleA);
            }
            if (!string.IsNullOrEmpty(dyeTarString))
            {
                if (IsSupportedDyeName(dyeTarString))
                {
                    ImportAlleleADyeTargetName = dyeTarString;
                }
                else
                {
                    string vlaue = dyeTarString;
                    throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.AlleleA, vlaue));
                }
            }

            dyeTarString = GetImportFieldDataValue(ImportMappingArea.ExperimentSetup, LimsDataImportMappingField.AlleleB);
            if(string.IsNullOrEmpty(dyeTarString))
            {
                dyeTarString = GetImportFieldDataValue(ImportMappingArea.PlateSetup, LimsDataImportMappingField.AlleleB);
            }
            if (!string.IsNullOrEmpty(dyeTarString))
            {
                if (IsSupportedDyeName(dyeTarString))
                {
                    ImportAlleleBDyeTargetName = dyeTarString;
                }
                else
                {
                    string vlaue = dyeTarString;
                    throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.AlleleB, vlaue));
                }
            }

            string quantityUnitName = GetImportFieldDataValue(ImportMappingArea.ExperimentSetup, LimsDataImportMappingField.QuantityUnit);
            if(string.IsNullOrEmpty(quantityUnitName))
            {
                quantityUnitName = GetImportFieldDataValue(ImportMappingArea.PlateSetup, LimsDataImportMappingField.QuantityUnit);
            }
            if (!string.IsNullOrEmpty(quantityUnitName))
            {
                // For example, a value in different letter case from the enum name fails, because
                // the match is case-sensitive.
                List<string> quantityUnitNames = Enum.GetNames(typeof(DyeQuantityUnits)).ToList();
                if (quantityUnitNames.Contains(quantityUnitName))
                {
                    ImportQuantityUnitName = quantityUnitName;
                }
                else
                {
                    string value = quantityUnitName;
                    throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.PlateQuantityUnitMapping, value));
                }
            }               
        }

        /// <summary>
        /// Splits every non-blank line into trimmed cells. Reading stops at the first plot section,
        /// so result data after the setup sections is ignored.
        /// </summary>
        protected void LoadLimsFileDataFields(string filePath, char delimiter)
        {
            string tempString = string.Empty;
            int tempint = 0;
            using (System.IO.StreamReader sr = new System.IO.StreamReader(filePath))
            {
                while (sr.Peek() != -1)
                {
                    // Each line is trimmed before splitting, so leading and trailing spaces never
                    // create empty edge cells.
                    tempString = sr.ReadLine().Trim();
                    if (tempString == string.Empty)
                        continue;
                    string[] items = tempString.Split(delimiter);
                    List<string> dataRowItems = new List<string>();
                    foreach (var item in items)
                    {
                        dataRowItems.Add(item.Trim());
                    }

                    // A line may hold at most one bracketed cell. Two section names on one line
                    // would make the section boundary ambiguous.
                    tempint = dataRowItems.FindAll(dataRowItem => (dataRowItem.StartsWith("[") && dataRowItem.EndsWith("]"))).Count;
                    // For example, "[Plate Setup],[Thermal Profile Setup]" on one line throws.
                    if(tempint > 1)
                    {
                        throw new Exception(LocalizationManager.LIMSImportTooManyHeadersError);
                    }

                    if (dataRowItems[0] != string.Empty && dataRowItems[0].StartsWith("[") && dataRowItems[0].EndsWith("]"))
                    {
                        tempString = dataRowItems[0];
                        // Section header rows keep only non-empty cells.
                        // GetImportMappingArea(List) then sees a single cell and can recognise the
                        // section.
                        dataRowItems.RemoveAll(dataRowItem => dataRowItem.Equals(string.Empty));

                        // These three exact header texts mark where result data begins, and
                        // reading stops there. The stop header row itself is not stored.
                        if (tempString == "[Amplification Plots]" || tempString == "[Relative Quantity Plots]" || tempString == "[Standard Curve Plots]")
                        {
                            break;
                        }
                    }
                    else
                    {
                        tempString = string.Empty;
                    }

                    // A trailing delimiter leaves one empty last cell, which is dropped here. Only
                    // one cell is removed.
                    if(dataRowItems[dataRowItems.Count - 1] == string.Empty)
                    {
                        dataRowItems.RemoveAt(dataRowItems.Count - 1);
                    }

                    // A row is stored only if at least one cell is left. A line of delimiters only
                    // is stored as one empty cell, which LoadMappingDataFields then skips.
                    if (dataRowItems.Count() != 0)
                    {
                        m_limsFileDataCollection.Add(dataRowItems);
                    }

                }
            }
        }

        /// <summary>
        /// Strips spaces, dashes, underscores, brackets and delimiters so section names compare
        /// loosely. For example, "[Plate-Setup]" and "Plate Setup" both become "platesetup", and
        /// are then compared in lower case.
        /// </summary>
        private string TrimMappingHeader(string str)
        {
            // Replace removes every occurrence of a character, not just the first.
            string[] trimSet = { " ", "-", "_", "[", "]", ",", ";" };
            for (int i = 0; i < trimSet.Length; i++)
            {
                if (str.Contains(trimSet[i]))
                {
                    str = str.Replace(trimSet[i], string.Empty);
                }
            }

            return str;
        }

        private ImportMappingArea GetImportMappingArea(string targetStr)
        {
            string tempString = targetStr.Trim();

            // Text not starting with '[' is Undefined, whatever it says. Only the first character
            // is tested here.
            if (!string.IsNullOrEmpty(tempString) && tempString[0] == OPEN_BRACKET[0])
            {
                // For example, "[PLATE_SETUP]" and "[plate setup]" both become "platesetup" and
                // match the same description.
                tempString = TrimMappingHeader(tempString).ToLower();

                if (tempString == TrimMappingHeader(EnumToDescriptionConverter.GetDescription(typeof(ImportMappingArea), ImportMappingArea.ExperimentSetup.ToString())).ToLower())
                {
                    return ImportMappingArea.ExperimentSetup;
                }
                else if (tempString == TrimMappingHeader(EnumToDescriptionConverter.GetDescription(typeof(ImportMappingArea), ImportMappingArea.PlateSetup.ToString())).ToLower())
                {
                    return ImportMappingArea.PlateSetup;
                }
                else if (tempString == TrimMappingHeader(EnumToDescriptionConverter.GetDescription(typeof(ImportMappingArea), ImportMappingArea.ThermalProfileSetup.ToString())).ToLower())
                {
                    return ImportMappingArea.ThermalProfileSetup;
                }
                else if (tempString == TrimMappingHeader(EnumToDescriptionConverter.GetDescription(typeof(ImportMappingArea), ImportMappingArea.ThresholdFluorescenceSetup.ToString())).ToLower())
                {
                    return ImportMappingArea.ThresholdFluorescenceSetup;
                }
                else if (tempString == TrimMappingHeader(EnumToDescriptionConverter.GetDescription(typeof(ImportMappingArea), ImportMappingArea.DefaultOpticalModuleSetup.ToString())).ToLower())
                {
                    return ImportMappingArea.DefaultOpticalModuleSetup;
                }
            }
            
            return ImportMappingArea.Undefined;
        }

        /// <summary>
        /// A section header must be alone on its line after empty cells are removed. Anything else
        /// counts as undefined.
        /// </summary>
        private ImportMappingArea GetImportMappingArea(List<string> targetList)
        {
            if (targetList.Count != 1)
                return ImportMappingArea.Undefined;

            return GetImportMappingArea(targetList[0]);
        }

        /// <summary>
        /// An empty description means user defined. Allele and quantitative types are recognised by
        /// containing both the family name and either FluorescenceProbe or DNABindingDye. An
        /// unmatched description throws.
        /// </summary>
        private ImportSupportedExperimentType GetExperimentTypeFromDescription(string dscription)
        {
            // Case is ignored by upper-casing both sides with the current culture.
            string tempString = dscription.Trim().ToUpper();

            if (string.IsNullOrEmpty(tempString) || tempString == LocalizationManager.UserDefined.ToUpper())
            {
                return ImportSupportedExperimentType.UserDefined;
            }
            else if (tempString == LocalizationManager.ComparativeQuantitation.ToUpper())
            {
                return ImportSupportedExperimentType.ComparativeQuantitation;
            }
            else if (tempString.Contains(LocalizationManager.AlleleDiscrimination.ToUpper()))
            {
                // An allele description naming neither probe nor binding dye falls through to the
                // exception below.
                if (tempString.Contains(LocalizationManager.GetLocalizedString("FluorescenceProbe").ToUpper()))
                {
                    return ImportSupportedExperimentType.AlleleDiscriminationFluorescenceProbe;
                }
                else if (tempString.Contains(LocalizationManager.GetLocalizedString("DNABindingDye").ToUpper()))
                {
                    return ImportSupportedExperimentType.AlleleDiscriminationRealTime;
                }
            }
            else if (tempString.Contains(LocalizationManager.GetLocalizedString("QuantitativePCR").ToUpper()))
            {
                if (tempString.Contains(LocalizationManager.GetLocalizedString("FluorescenceProbe").ToUpper()))
                {
                    return ImportSupportedExperimentType.QPCRFluorescentProbe;
                }
                else if (tempString.Contains(LocalizationManager.GetLocalizedString("DNABindingDye").ToUpper()))
                {
                    return ImportSupportedExperimentType.QPCRdsDNABindingDye;
                }
            }

            string valueTest = dscription;
            throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.ExperimentType, valueTest));
        }

        // Experiment [Experiment Setup] section only, fixed cell [row, col] to retrieve data directly
        // returns false if the [Experiment Setup] data is not a single row matching its column headers
        protected bool LoadExperimentSetupField()
        {
            // must have experiment definition dataRow
            List<List<string>> expDataRows = m_importDataRowsCollection[ImportMappingArea.ExperimentSetup];
            // Experiment setup must be exactly one data row. It must also have no more cells than
            // header fields, or the fields are left unread.
            if (expDataRows == null || expDataRows.Count != 1)
            {
                return false;
            }

            // For example, three header fields with four data cells return false, and no field is
            // read.
            List<LimsDataImportMappingField> expFields = m_importColumnFieldsMap[ImportMappingArea.ExperimentSetup];
            if (expFields == null || expFields.Count < expDataRows[0].Count)
            {
                return false;
            }

            List<string> dataRow = expDataRows[0];
            string tempString = string.Empty;

            for (int i = 0; i < expFields.Count; i++)
            {
                if (i < dataRow.Count && !string.IsNullOrEmpty(dataRow[i]))
                {
                    tempString = dataRow[i].Trim();

                    switch (expFields[i])
                    {
                        case LimsDataImportMappingField.ExperimentName:
                            {
                                ImportExpName = tempString;
                            }
                            break;
                        case LimsDataImportMappingField.ExperimentType:
                            {
                                // An unrecognised experiment type throws here, which fails the
                                // whole load through DoWork.
                                ImportExpType = GetExperimentTypeFromDescription(tempString);
                            }
                            break;
                        case LimsDataImportMappingField.ExperimentNote:
                            {
                                ImportExpNote = tempString;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            return true;
        }

        // Retrive the mapping header fields to be used for the given DB-experiment
        // Return true when found at least one mapping header which is defined within the given DB-experiment
        protected bool LoadColumnHeaderRow(List<string> header, List<LimsDataImportMappingField> mappingList)
        {
            // mappingList must already hold one entry per header cell, because entries are written
            // by index. The result is true if at least one header is known. For example,
            // "Well,Foo,Dye" gives WellId, Unmapped, DyeName and returns true.
            bool hasMappingHeaderField = false;
            for (int n = 0; n < header.Count; n++)
            {
                LimsDataImportMappingField mappingField = LimsDataImportMappingField.Unmapped;

                if (m_columnHeaderToFieldMap.Keys.Contains(header[n]))
                {
                    mappingField = m_columnHeaderToFieldMap[header[n]];
                    hasMappingHeaderField = true;
                }

                mappingList[n] = mappingField;
            }

            return hasMappingHeaderField;
        }

        /// <summary>
        /// Walks the file rows as a state machine: a section header, then one column header row,
        /// then data rows until the next section header. Undefined sections swallow their rows.
        /// </summary>
        protected void LoadMappingDataFields() 
        {
            ImportMappingArea currentMappingArea = ImportMappingArea.Undefined;
            bool waitingForColumnHeaderRow = false;

            for (int i = 0; i < m_limsFileDataCollection.Count; i++)
            {
                List<string> dataRow = m_limsFileDataCollection[i];

                if (waitingForColumnHeaderRow)
                {
                    // A bracketed row where a column header is expected is skipped, so the section
                    // waits for the next non-bracketed row.
                    if (!dataRow[0].StartsWith(OPEN_BRACKET) || !dataRow[0].EndsWith(CLOSE_BRACKET))
                    {
                        // The list is pre-filled with Unmapped so that LoadColumnHeaderRow can
                        // assign fields by index.
                        List<LimsDataImportMappingField> mappingList = new List<LimsDataImportMappingField>();
                        for (int n = 0; n < dataRow.Count; n++)
                        {
                            mappingList.Add(LimsDataImportMappingField.Unmapped);
                        }
                        if (LoadColumnHeaderRow(dataRow, mappingList))
                        {
                            // A known field may appear in only one column per section; unmapped
                            // columns may repeat.
                            if (mappingList.GroupBy(x => x).Any(g => g.Count() > 1 && g.Key != LimsDataImportMappingField.Unmapped))
                            {
                                throw new Exception(string.Format(LocalizationManager.LIMSImportRepeatedFieldColumnError, EnumToDescriptionConverter.GetDescription(typeof(ImportMappingArea),currentMappingArea.ToString())));
                            }
                            m_importColumnFieldsMap.Add(currentMappingArea, mappingList);                        
                            waitingForColumnHeaderRow = false;
                        }
                        else
                        {
                            // A header row without a single known field text fails the load and
                            // names the section.
                            throw new Exception(string.Format(LocalizationManager.LIMSImportColumnHeaderMissingError, EnumToDescriptionConverter.GetDescription(typeof(ImportMappingArea), currentMappingArea.ToString())));
                        }
                    }
                }
                else if (dataRow[0].StartsWith(OPEN_BRACKET) && dataRow[0].EndsWith(CLOSE_BRACKET))
                {
                    // current section of data including its set of column headers has ended
                    if (currentMappingArea == ImportMappingArea.ExperimentSetup)
                    {
                        // The experiment name, type and note are read when the next section header
                        // closes the experiment setup section.
                        LoadExperimentSetupField();
                    }

                    // we need to start process data for new section of data including its set of column headers
                    currentMappingArea = GetImportMappingArea(dataRow);
                    // Unrecognised sections set the current area to Undefined, so their rows are
                    // dropped until the next recognised header.
                    if (currentMappingArea != ImportMappingArea.Undefined && !m_importDataRowsCollection.ContainsKey(currentMappingArea))
                    {
                        m_importDataRowsCollection.Add(currentMappingArea, new List<List<string>>());
                        waitingForColumnHeaderRow = true;
                    }
                }
                else if (currentMappingArea != ImportMappingArea.Undefined)
                {
                    // Rows made only of empty cells are not stored as data.
                    if (dataRow.All(data => data.Equals(string.Empty)))
                    {
                        continue;
                    }

                    // Data rows are stored as read, even when shorter than the header row.
                    m_importDataRowsCollection[currentMappingArea].Add(dataRow);
                }
            }
        }

        // Creating the data table based on the original data
        protected void LoadMappingFieldDataTable(ImportMappingArea mappingArea)
        {
            // This table is for displaying data in a datagrid
            DataTable tempTable = null;
            List<List<string>> dataRows = null;
            switch (mappingArea)
            {
                case ImportMappingArea.PlateSetup:
                    tempTable = m_plateSetupMappingDataTable;
                    dataRows = m_importDataRowsCollection[mappingArea];
                    break;
                case ImportMappingArea.ThermalProfileSetup:
                    tempTable = m_thermalProfileSetupMappingDataTable;
                    dataRows = m_importDataRowsCollection[mappingArea];
                    break;
                default:
                    return;
            }

            // Columns and rows are both removed, so the table is rebuilt from scratch for the
            // current file's headers.
            tempTable.Columns.Clear();
            tempTable.Rows.Clear();
            tempTable.Clear();
            // The table is cleared even when the section has no rows, so a previous file's grid
            // never remains visible.
            if (dataRows.Count == 0)
            {
                return;
            }

            if (mappingArea == ImportMappingArea.ExperimentSetup && dataRows.Count != 1)
            {
                throw new Exception(string.Format(LocalizationManager.LIMSImportSectionNotFoundError, EnumToDescriptionConverter.GetDescription(typeof(ImportMappingArea), mappingArea.ToString())));
            }

            // A data row may be shorter than the header row, with missing cells shown empty, but
            // never longer.
            int columnsCount = m_importColumnFieldsMap[mappingArea].Count;
            foreach (var dataRow in dataRows)
            {
                if(dataRow.Count > columnsCount)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportTooManyDataFieldsError, EnumToDescriptionConverter.GetDescription(typeof(ImportMappingArea), mappingArea.ToString())));
                }
            }            

            try
            {
                foreach (var field in m_importColumnFieldsMap[mappingArea])
                {
                    if (field == LimsDataImportMappingField.Unmapped)
                        continue;

                    // Each mapped field gets one display column per header text that maps to it.
                    // The cell index k advances only over mapped fields.
                    foreach (var keyPair in m_columnHeaderToFieldMap)
                    {
                        if (keyPair.Value == field)
                        {
                            tempTable.Columns.Add(keyPair.Key);
                        }
                    }
                }

                foreach (var dataRow in dataRows)
                {
                    // Each data row produces one grid row. Cells in unmapped columns are left out.
                    DataRow row = tempTable.NewRow();

                    for (int i = 0, k = 0; i < columnsCount; i++)
                    {
                        if (m_importColumnFieldsMap[mappingArea][i] == LimsDataImportMappingField.Unmapped)
                            continue;

                        if (i < dataRow.Count)
                        {
                            // i walks the file's columns and k walks the grid columns, which exist
                            // only for mapped fields.
                            row[k] = dataRow[i];
                        }
                        else 
                        {
                            row[k] = string.Empty;
                        }
                        k++;
                    }
                    tempTable.Rows.Add(row);
                }

            }
            catch (Exception exception)
            {
                throw exception;
            }            
        }

        /// <summary>
        /// Only sections with a loaded header row are visited, and their grid views are reassigned
        /// so the bindings see the new tables.
        /// </summary>
        protected void UpdateMappingDataTableView()
        {
            foreach (var mappingArea in m_importColumnFieldsMap.Keys)
            {
                LoadMappingFieldDataTable(mappingArea);
                switch (mappingArea)
                {
                    case ImportMappingArea.PlateSetup:
                        PlateSetupMappingView = m_plateSetupMappingDataTable.DefaultView;
                        break;
                    case ImportMappingArea.ThermalProfileSetup:
                        ThermalProfileSetupMappingView = m_thermalProfileSetupMappingDataTable.DefaultView;
                        break;
                }
            }
        }

        /// <summary>
        /// For example, if the localized Experiment word is "Experiment" and the Project word is
        /// "Project", "Experiment 1" becomes "Project 1".
        /// </summary>
        public string SetExperimentName(string experimentName)
        {
            return experimentName.Replace(LocalizationManager.Experiment, LocalizationManager.Project);
        }

        /// <summary>
        /// Translates the first listed experiment's type and subtype text into a protocol type. An
        /// Allele Discrimination or Quantitative PCR type with an unmatched subtype stays NULL.
        /// </summary>
        public ProtocolType GetExperimentType
        {
            get
            {
                // Only the first experiment's type and subtype decide the result. Names that do
                // not match the listed strings give UNKNOWN.
                var type = Experiments == null ? null : Experiments.Select(x => x.NewExperimentType);
                var subtype = Experiments == null ? null : Experiments.Select(x => x.NewExperimentSubType);
                var typeName = type != null && type.Count() > 0 ? type.First() : string.Empty;
                var subTypeName = subtype != null && subtype.Count() > 0 ? subtype.First() : string.Empty;

                ProtocolType enumType = ProtocolType.NULL;

                // put all cases here
                switch (typeName)
                {
                    case "Allele Discrimination":
                        if (subTypeName.Equals("DNA Binding Dye (With HRM)"))
                            enumType = ProtocolType.AlleleDiscriminationRealTime;
                        else if (subTypeName.Equals("Fluorescence Probe"))
                            enumType = ProtocolType.AlleleDiscriminationFluorescenceProbe;                        
                        break;

                    case "DNA Binding Dye":
                        enumType = ProtocolType.QPCRdsDNABindingDye;
                        break;

                    case "Quantitative PCR":
                        if (subTypeName.Equals("DNA Binding Dye"))
                            enumType = ProtocolType.QPCRdsDNABindingDye;
                        else if (subTypeName.Equals("Fluorescence Probe"))
                            enumType = ProtocolType.QuantitativePCR;
                        break;

                    case "Comparative Quantitation":
                        enumType = ProtocolType.ComparativeQuantitation;
                        break;

                    case "User Defined":
                        enumType = ProtocolType.UserDefined;
                        break;

                    default:
                        enumType = ProtocolType.NULL;
                        break;
                }

                return enumType;
            }
        }

        // To entry point when defined button for publish event to project manager
        public void DoImport()
        {
            ImportExperimentCommand.Execute(null);
        }

        /// <summary>
        /// Needed because the PlateSetupMappingView setter raises no notification of its own.
        /// </summary>
        public void DoRaisePropertyChanged()
        {
            RaisePropertyChanged(() => PlateSetupMappingView);
        }

        /// <summary>
        /// Resets the per-kind segment sequence and the amplification cycle counter.
        /// LoadImportThermalProfileSetupInfo calls this at the start of every parse, so an earlier
        /// import cannot leave the counters advanced.
        /// </summary>
        public void ResetVariable()
        {
            // Every expected label returns to the bare localized name, and every count returns to
            // 1.
            m_previousHotStartSegment = LocalizationManager.HotStart;
            m_hotStartSegmentCount = 1;

            m_previousRTSegment = LocalizationManager.RT;
            m_RTSegmentCount = 1;

            m_previousUDGSegment = LocalizationManager.UDG;
            m_UDGSegmentCount = 1;

            m_previousAmpSegment = LocalizationManager.Amplification;
            m_AmpSegmentCount = 1;

            m_previousMeltSegment = LocalizationManager.Melt;
            m_MeltSegmentCount = 1;

            m_previousHRMSegment = LocalizationManager.HRM;
            m_HRMSegmentCount = 1;

            m_amplificationCyclesCheck = 0;
        }
        /// <summary>
        /// Maps a segment label to its segment type and enforces the label sequence per kind. The
        /// first segment of a kind must carry the bare label, and later ones must be numbered "2",
        /// "3" and so on in order. For example, HotStart, then "HotStart 2", then "HotStart 3" are
        /// accepted, and a fourth one is rejected. Amplification allows 20 segments; the other
        /// kinds allow 3. The counters live in fields, so ResetVariable must run before each
        /// profile is parsed.
        /// </summary>
        public SegmentType SegmentLabelToType(string label)
        {
            // The trimmed label picks the segment kind, while the sequence checks compare the
            // label as given.
            string tempLabel = label.Trim();

            // Labels are matched with Contains, so branch order decides which kind a label belongs
            // to. HRM is tested before Melt, so a label containing both is treated as HRM.
            if (tempLabel.Contains(LocalizationManager.HotStart))
            {
                // This compares the untrimmed label against the expected next name. A label that
                // skips a number or repeats one fails here.
                if (label != m_previousHotStartSegment)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportDataInvalidSegmentSequence, LocalizationManager.HotStart));
                }
                // The count starts at 1 and is checked before it is incremented, so exactly three
                // HotStart segments pass.
                if (m_hotStartSegmentCount > 3)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportLimitInSettingError, LocalizationManager.HotStart, LocalizationManager.ThermalProfile));
                }
                m_hotStartSegmentCount++;
                m_previousHotStartSegment = string.Format("{0} {1}", LocalizationManager.HotStart, m_hotStartSegmentCount);

                return SegmentType.HotStart;
            }
            else if (tempLabel.Contains(LocalizationManager.RT))
            {
                if (label != m_previousRTSegment)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportDataInvalidSegmentSequence, LocalizationManager.RT));
                }
                if (m_RTSegmentCount > 3)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportLimitInSettingError, LocalizationManager.RT, LocalizationManager.ThermalProfile));
                }
                m_RTSegmentCount++;
                m_previousRTSegment = string.Format("{0} {1}", LocalizationManager.RT, m_RTSegmentCount);

                return SegmentType.RT;
            }
            else if (tempLabel.Contains(LocalizationManager.UDG))
            {
                if (label != m_previousUDGSegment)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportDataInvalidSegmentSequence, LocalizationManager.UDG));
                }
                if (m_UDGSegmentCount > 3)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportLimitInSettingError, LocalizationManager.UDG, LocalizationManager.ThermalProfile));
                }
                m_UDGSegmentCount++;
                m_previousUDGSegment = string.Format("{0} {1}", LocalizationManager.UDG, m_UDGSegmentCount);

                return SegmentType.UDG;
            }
            else if (tempLabel.Contains(LocalizationManager.Amplification))
            {
                // For example, the fifth amplification segment must be labelled "Amplification 5".
                if (label != m_previousAmpSegment)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportDataInvalidSegmentSequence, LocalizationManager.Amplification));
                }
                // Amplification allows up to 20 segments, matching MAX_SEGMENT_PER_PROFILE,
                // instead of the limit of 3 used by the other kinds.
                if (m_AmpSegmentCount > MAX_SEGMENT_PER_PROFILE)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportLimitInSettingError, LocalizationManager.Amplification, LocalizationManager.ThermalProfile));
                }
                m_AmpSegmentCount++;
                m_previousAmpSegment = string.Format("{0} {1}", LocalizationManager.Amplification, m_AmpSegmentCount);

                return SegmentType.Amplification;
            }
            else if (tempLabel.Contains(LocalizationManager.HRM))
            {
                // HRM segments have their own counter, separate from Melt. "HRM" and "Melt" can
                // therefore both appear as first segments in one profile.
                if (label != m_previousHRMSegment)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportDataInvalidSegmentSequence, LocalizationManager.HRM));
                }
                if (m_HRMSegmentCount > 3)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportLimitInSettingError, LocalizationManager.HRM, LocalizationManager.ThermalProfile));
                }
                m_HRMSegmentCount++;
                m_previousHRMSegment = string.Format("{0} {1}", LocalizationManager.HRM, m_HRMSegmentCount);

                // HRM and standard melt both map to MeltCurve. They are told apart later by their
                // resolution (0.2 for HRM, 0.5 for standard melt).
                return SegmentType.Melt;
            }
            else if (tempLabel.Contains(LocalizationManager.Melt))
            {
                if (label != m_previousMeltSegment)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportDataInvalidSegmentSequence, LocalizationManager.Melt));
                }
                if (m_MeltSegmentCount > 3)
                {
                    throw new Exception(string.Format(LocalizationManager.LIMSImportLimitInSettingError, LocalizationManager.Melt, LocalizationManager.ThermalProfile));
                }
                m_MeltSegmentCount++;
                m_previousMeltSegment = string.Format("{0} {1}", LocalizationManager.Melt, m_MeltSegmentCount);

                return SegmentType.Melt;
            }
            else
            {
                // A label that contains none of the known kind names throws, and the message shows
                // the label as given.
                throw new Exception(string.Format(LocalizationManager.LIMSImportInvalidedDataError, LocalizationManager.Segment, label));
            }

        }
        #endregion
    }
}
