using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Model;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.NewExperiment.Models;
using Agilent.AriaMx.Module.NewExperiment.Service;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Storage;

namespace Agilent.AriaMx.Module.NewExperiment.ViewModels
{
    /// <summary>
    /// View model class for the new experiment creation panel
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ExperimentsSelectionPanelViewModel : QPCRViewModelBase
    {
        /// <summary>
        /// At most this many large-size files can be valid at once.
        /// </summary>
        private const int MAXIMUM_ALLOWED_LARGE_SIZE_EXPERIMENT_IN_MEA = 2;
        /// <summary>
        /// The selected experiment
        /// </summary>
        private ProjectItemData m_selectedExperiment;
        /// <summary>
        /// Max experiments allowed in MEA 
        /// </summary>
        private readonly int r_maximumAllowedExperimentsInMEA;

        /// <summary>
        /// Instance for show valid message
        /// </summary>
        private bool m_showValidMessage;

        private int m_largeSizeExperimentAdded;

        /// <summary>
        /// Constructor
        /// </summary>
        public ExperimentsSelectionPanelViewModel()
        {
            m_experiments = new ObservableCollection<ProjectItemData>();
            InitializeCommands();

            // If the setting is missing, "8" is used. A value that cannot be parsed leaves the
            // maximum at 0, which disables adding.
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("MaxExperimentsInMEA") ?? "8", out var maxExperimentsInMEA);
            r_maximumAllowedExperimentsInMEA = maxExperimentsInMEA;
        }

        /// <summary>
        /// The instrument experiment list
        /// </summary>
        private ObservableCollection<ProjectItemData> m_experiments = new ObservableCollection<ProjectItemData>();
        /// <summary>
        /// constructor with CAL
        /// </summary>
        /// <param name="eventAggregator"></param>
        /// <param name="experimentService"></param>
        /// <param name="storageManager"></param>
        [ImportingConstructor]
        public ExperimentsSelectionPanelViewModel(IEventAggregator eventAggregator, IExperimentService experimentService, IStorage storageManager)
            : base(eventAggregator, experimentService)
        {
            StorageManager = storageManager;
            EventAggregator = eventAggregator;
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("MaxExperimentsInMEA") ?? "8", out var maxExperimentsInMEA);
            r_maximumAllowedExperimentsInMEA = maxExperimentsInMEA;
        }

        /// <summary>
        /// Property StorageManager that manages the storage of data between experimental runs
        /// </summary>
        public IStorage StorageManager { get; set; }
        /// <summary>
        /// Property EventAggregator that manages the Prism Event Aggregator of Module
        /// </summary>
        public IEventAggregator EventAggregator { get; set; }

        public List<string> ThermalSegmentList { get; set; }

        public List<string> FiltersetList { get; set; }

        public string NewExperimentType { get; set; }

        public string NewExperimentSubType { get; set; }

        /// <summary>
        /// The action taken for adding new experiments
        /// </summary>
        public Func<string[]> AddNewExperimentsFunc { get; set; }

        public Action DeleteKeyFunc { get; set; }

        /// <summary>
        /// The command taking the action for adding new experiments
        /// </summary>
        public ICommand AddExperimentCommand { get; private set; }

        public ICommand DeleteKeyCommand { get; private set; }

        public Func<ObservableCollection<ProjectItemData>, bool> AddSameExperimentFunc { get; set; }

        public Func<ProjectItemData, bool> AddExperimentContainsErrorsFunc { get; set; }

        /// <summary>
        /// The instrument experiment list
        /// </summary>
        public ObservableCollection<ProjectItemData> Experiments
        {
            get { return m_experiments; }
            set
            {
                if (m_experiments == value)
                {
                    return;
                }
                m_experiments = value;

                //To count large size experiment added by user clicking add button in MEA.
                m_largeSizeExperimentAdded = 0;
                foreach (var experiment in m_experiments)
                    if (experiment.IsLargeFileSize)
                        m_largeSizeExperimentAdded++;

                RaisePropertyChanged(() => Experiments);
            }
        }
        
        /// <summary>
        /// The selected experiment
        /// </summary>
        public ProjectItemData SelectedExperiment
        {
            get { return m_selectedExperiment; }
            set
            {
                if (m_selectedExperiment == value)
                {
                    return;
                }
                m_selectedExperiment = value;
                RaisePropertyChanged(() => SelectedExperiment);
            }
        }

        public bool ShowValidMessage
        {
            get { return m_showValidMessage; }
            set
            {
                if (m_showValidMessage == value)
                    return;

                m_showValidMessage = value;
                RaisePropertyChanged(() => ShowValidMessage);
            }
        }



        /// <summary>
        /// Add new experiment command
        /// </summary>
        protected override void InitializeCommands()
        {
            AddExperimentCommand = new RelayCommand(n =>
            {
                if (AddNewExperimentsFunc == null)
                {
                    return;
                }

                // File drops are disabled while the open dialog is showing and enabled again
                // afterwards. An exception from AddNewExperimentsFunc would leave them disabled.
                EventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(false);
                var paths = AddNewExperimentsFunc.Invoke();
                EventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(true);

                //If paths is null, which indicates that the user cancels the Open file dialog, then return.
                if (paths == null)
                {
                    return;
                }

                // The reference values are filled in only when all four are null, from the first
                // valid item already listed. This restores them after
                // CheckValidExperimentAfterRemove has cleared them.
                if (Experiments != null && NewExperimentType == null && NewExperimentSubType == null && ThermalSegmentList == null && FiltersetList == null)
                {
                    if (Experiments.Any(x => x.IsValid))
                    {
                        var item = Experiments.FirstOrDefault(x => x.IsValid);

                        NewExperimentType = item.NewExperimentType;
                        NewExperimentSubType = item.NewExperimentSubType;
                        ThermalSegmentList = item.ThermalSegmentList;
						FiltersetList = item.FiltersetList;
					}
				}

                //Create new experiments
                var newExperiments = new List<ProjectItemData>();

                long totalBytes = 0;

                for (int i = 0; i < paths.Length; i++)
                {
                    var item = new ProjectItemData(MultiPlateRunScreenSetModel, true)
                    {
                        FullPath = paths[i],
                        ExperimentFilename = Path.GetFileNameWithoutExtension(paths[i])
                    };
                    // Set LargeFileSize in item for campaign experiementfile and set up usability on MEA tool
                    if (!string.IsNullOrEmpty(item.FullPath) && File.Exists(item.FullPath))
                    {
                        // Only the size of the current file is compared with the limit. totalBytes
                        // is overwritten on each pass, not summed.
                        totalBytes = (new FileInfo(item.FullPath)).Length;
                        if (totalBytes > ApplicationConfigurations.LARGE_FILE_SIZE_LIMIT)
                            item.IsLargeFileSize = true;
                    }

                    newExperiments.Add(item);
                }

                ValidateExperiments(newExperiments, true);
            }, n =>
            {
                // Add is disabled once the number of valid items reaches the configured maximum.
                // Invalid items do not count.
                if (Experiments.Count(p => p.IsValid) >= r_maximumAllowedExperimentsInMEA)
                    return false;

                return true;
            });

            DeleteKeyCommand = new RelayCommand(n =>
            {
                DeleteKeyFunc.Invoke();
            });
        }

        /// <summary>
        /// Validate whether a series of experiment files have the same experiment type, thermal profile, filterset and whether they are valid, otherwise show the decorator image and tool tip.
        /// </summary>
        /// <param name="items">The path of the experiment</param>
        /// <param name="extractFile">Whether the experiment files should be extracted to temp folder</param>
        private void ValidateExperiments(List<ProjectItemData> items, bool extractFile)
        {
            var duplicatedExperimentItems = new ObservableCollection<ProjectItemData>();
            var countedLargeItems = new HashSet<ProjectItemData>();

            // Revalidation starts from an empty list, so the large-file count is rebuilt from
            // zero. A fresh add keeps the running count instead.
            if (!extractFile)
            {
                m_largeSizeExperimentAdded = 0;
            }

            foreach (var item in items)
            {
                // To check if MEA exceed maximum allow experiments number(=8) when user add experiment file.
                var isExceedMaxExperiment = false;
                // The cap uses the valid items as they are before this item is added, so it tracks
                // additions made earlier in the same batch.
                if (Experiments.Where(x => x.IsValid).ToList().Count >= r_maximumAllowedExperimentsInMEA)
                {
                    isExceedMaxExperiment = true;
                }

                //Check if there are experiment selected from drop file or Open button before validating the experiment
                var experimentAlreadyExists = false;
                if (Experiments.Count > 0)
                    experimentAlreadyExists = Experiments.Any(n => n.ExperimentFilename == item.ExperimentFilename);

                // Any path whose extension differs from StorageData.EXPERIMENT_EXT is rejected.
                // The comparison is case-insensitive through ToLower, and an empty path passes on
                // to the existence check.
                if (!string.IsNullOrEmpty(item.FullPath) && Path.GetExtension(item.FullPath).ToLower() != StorageData.EXPERIMENT_EXT)
                {
                    item.IsValid = false;
                    item.Comment = string.Format(LocalizationManager.GetLocalizedString("MEAAMXDSupportedFileFormat"), StorageData.EXPERIMENT_EXT);
                    Experiments.Add(item);
                }
                else
                {
                    if (extractFile)
                    {
                        if (string.IsNullOrEmpty(item.FullPath) || !File.Exists(item.FullPath))
                        {
                            item.IsValid = false;
                            item.Comment = LocalizationManager.FileCannotBeFound;
                            Experiments.Add(item);
                            continue;
                        }

                        var loadPredicate = new LoadNewExperimentsSettingService(item.FullPath);

                        var newExpSettings = new NewExperimentsSettingData();

                        string extractPath = StorageManager.GetExtractedTemplateFileFolder(loadPredicate.Filename);

                        newExpSettings = loadPredicate.GetSettingsFromFiles(extractPath);

                        // A null result means the settings could not be read. The item is kept as
                        // invalid and flagged so that later revalidation rejects it without
                        // reopening the file.
                        if (newExpSettings == null)
                        {
                            item.IsValid = false;
                            item.IsNotRecognized = true;
                            item.Comment = LocalizationManager.GetLocalizedString("FileCorrupted");
                            Experiments.Add(item);
                            continue;
                        }

                        item.HasData = newExpSettings.HasData;
                        item.Date = newExpSettings.Date;
                        item.NewExperimentType = newExpSettings.ExperimentType;
                        item.NewExperimentSubType = newExpSettings.ExperimentSubtype;
                        item.FiltersetList = newExpSettings.FiltersetList;
                        item.ThermalSegmentList = newExpSettings.SegmentList;
                        item.InstrumentWarningsOrErrors = newExpSettings.InstrumentErrors;
                        item.ProtocolType = newExpSettings.FileInfo.Protocol;
                    }
                    // In relates to previous work that saved this flag in file and read back from file, let's just take the passed in flag.
                    else if (item.IsNotRecognized)
                    {
                        item.IsValid = false;
                        item.Comment = LocalizationManager.GetLocalizedString("FileCorrupted");
                        Experiments.Add(item);
                        continue;
                    }


                    // Files with an unsupported protocol or a qualification test are added as
                    // invalid, and the duplicate-name check is skipped. The qualification test is
                    // matched against a localized string, so the comparison depends on the current
                    // UI language.
                    if (item.ProtocolType == Configuration.ProtocolType.UserDefinedMSC)
                    {
                        item.IsValid = false;
                        item.Comment = LocalizationManager.GetLocalizedString("UserDefinedExperimentTypeIsNotSupported");
                        Experiments.Add(item);
                    }
                    else if (item.ProtocolType == Configuration.ProtocolType.HRMCalibrationPlate)
                    {
                        item.IsValid = false;
                        item.Comment = LocalizationManager.GetLocalizedString("HCPExperimentTypeIsNotSupported");
                        Experiments.Add(item);
                    }
                    else if (item.NewExperimentType == LocalizationManager.GetLocalizedString("QualificationTest"))
                    {
                        item.IsValid = false;
                        item.Comment = LocalizationManager.GetLocalizedString("NotAllowedToUploadQualificationTest");
                        Experiments.Add(item);
                    }
                    else
                    {
                        // Set item comment to contains instrument warnings or errors if the current item contains such warnings or errors.
                        if (item.ContainsInstrumentWarningsOrErrors)
                        {
                            item.Comment = LocalizationManager.ContainsInstrumentError;
                        }

                        // The first valid item becomes the reference. It is marked valid here and
                        // then compared with NewExperimentType and the lists, which must already
                        // hold its values. If they are still null, the comparisons below can mark
                        // it invalid or throw on the null lists.
                        if (Experiments.Count(x => x.IsValid) == 0)
                        {
                            item.IsValid = true;
                        }

                        // Checks run in the order type, thermal profile, filter sets, then cap.
                        // Only the first failure is reported. An item over the cap is therefore
                        // shown as a mismatch if it also differs.
                        if (Experiments.Count(x => x.IsValid) > 0)
                        {
                            if (!ValidateExperimentType(item.NewExperimentType, item.NewExperimentSubType))
                            {
                                item.IsValid = false;
                                item.Comment = LocalizationManager.GetLocalizedString("MismatchExperimentTypeComment");
                            }
                            else if (!ValidateThermalProfile(item.ThermalSegmentList))
                            {
                                item.IsValid = false;
                                item.Comment = LocalizationManager.GetLocalizedString("MismatchThermalProfileComment");
                            }
                            else if (!ValidateFilterset(item.FiltersetList))
                            {
                                item.IsValid = false;
                                item.Comment = LocalizationManager.GetLocalizedString("MismatchFiltersetListComment");
                            }
                            else if (isExceedMaxExperiment)
                            {
                                item.IsValid = false;
                                item.Comment = string.Format(LocalizationManager.ReachMaxExperiments, r_maximumAllowedExperimentsInMEA);
                            }
                            else
                            {
                                item.IsValid = true;
                                //Set item comment to contains instrument errors for the current experiment that already have errors or warnings
                                if (item.ContainsInstrumentWarningsOrErrors)
                                {
                                    item.Comment = LocalizationManager.ContainsInstrumentError;
                                }
                                else
                                {
                                    item.Comment = string.Empty;
                                }
                            }
                        }


                        // Runs after the type, profile, filter and cap checks, so a file with no
                        // data is always invalid and its comment replaces any mismatch comment.
                        if (!item.HasData)
                        {
                            item.IsValid = false;
                            item.Comment = LocalizationManager.GetLocalizedString("OpenNoDataExperimentWarning");
                        }

                        //if there are instrument errors and this is not drag/drop then just don't add the file to list.
                        if (item.ContainsInstrumentWarningsOrErrors && extractFile && AddExperimentContainsErrorsFunc != null && !AddExperimentContainsErrorsFunc.Invoke(item))
                        {
                            continue;
                        }

                        //Check if meet the limitation for adding experiment in MEA
                        if (item.IsValid)
                        {
                            if (item.IsLargeFileSize)
                            {
                                m_largeSizeExperimentAdded++;
                                countedLargeItems.Add(item);

                                // The count is incremented before it is compared, so the third
                                // large valid file takes the count to 3 (> 2) and is rejected. The
                                // counter keeps the rejected file, and this method does not take
                                // it back off.
                                if (m_largeSizeExperimentAdded > MAXIMUM_ALLOWED_LARGE_SIZE_EXPERIMENT_IN_MEA)
                                {
                                    item.IsValid = false;
                                    item.Comment = string.Format(LocalizationManager.ReachMaxFileSizeExperiments, MAXIMUM_ALLOWED_LARGE_SIZE_EXPERIMENT_IN_MEA);
                                }
                            }
                        }

                        if (experimentAlreadyExists)
                        {
                            duplicatedExperimentItems.Add(item);
                        }
                        else
                        {
                            AddExperiment(item);
                        }
                    }
                }
            }

            
            //Check with the user if they want to duplicate some experiment(s)
            if (duplicatedExperimentItems.Count > 0)
            {
                // AddSameExperimentFunc must be set whenever a duplicate name can occur, or this
                // call throws. A single answer covers every duplicate in the batch.
                var result = AddSameExperimentFunc.Invoke(duplicatedExperimentItems);

                if (result)
                {
                    foreach (var item in duplicatedExperimentItems)
                    {
                        // A duplicate that was counted as large in the main loop is taken back off
                        // the counter when it is invalid or the cap check below will invalidate it.
                        if (countedLargeItems.Contains(item) && (!item.IsValid || Experiments.Count(x => x.IsValid) >= r_maximumAllowedExperimentsInMEA))
                        {
                            m_largeSizeExperimentAdded--;
                        }

                        // The cap is checked again here because duplicates were held back from the
                        // main loop, so they count against the valid items that exist after that
                        // loop has finished.
                        if (Experiments.Where(x => x.IsValid).ToList().Count >= r_maximumAllowedExperimentsInMEA)
                        {
                            item.IsValid = false;
                            item.Comment = string.Format(LocalizationManager.ReachMaxExperiments, r_maximumAllowedExperimentsInMEA);
                        }

                        bool experimentFilenameIsNotDuplicated = false;

                        // Tries suffixes [1], [2], ... until one is not already taken. If "run"
                        // and "run[1]" are both in the list, the new copy becomes "run[2]". Only
                        // Experiments is checked, so two duplicates in the same batch each get a
                        // suffix against the list as it stands when they are added.
                        for (int i = 1; !experimentFilenameIsNotDuplicated; i++)
                        {
                            if (Experiments.Any(p => p.ExperimentFilename == $"{item.ExperimentFilename}[{i}]"))
                            {
                                continue;
                            }
                            else
                            {
                                item.ExperimentFilename = $"{item.ExperimentFilename}[{i}]";
                                experimentFilenameIsNotDuplicated = true;
                            }
                        }

                        Experiments.Add(item);
                    }
                }
                else
                {
                    // Every duplicate that was counted as large in the main loop is backed out.
                    foreach (var item in duplicatedExperimentItems)
                    {
                        if (countedLargeItems.Contains(item))
                        {
                            //Reduce large experiment counter when user decided not to add this experiment
                            m_largeSizeExperimentAdded--;
                        }
                    }
                }
            }

            RearrangeExperiment();

            ShowValidMessage = CheckExperimentIsNotValid();
        }

        /// <summary>
        /// Validate whether experiment types are both null or indicating a same type
        /// </summary>
        /// <param name="experimentType">New experiment's experiment type</param>
        /// <param name="experimentSubtype">New experiment's experiment subType</param>
        /// <returns></returns>
        public bool ValidateExperimentType(string experimentType, string experimentSubtype)
        {
            // Two nulls compare equal, so items without a type match a reference without a type.
            return experimentType == NewExperimentType && experimentSubtype == NewExperimentSubType;
        }

        /// <summary>
        /// Validate whether thermal profile lists are both null or containing same segment numbers
        /// </summary>
        /// <param name="segmentList">New experiment's segment list</param>
        public bool ValidateThermalProfile(List<string> segmentList)
        {
            // FilterSegmentNumbering rewrites its list in place. This strips the reference list
            // and the item's own list, including lists held by other ProjectItemData objects.
            ThermalSegmentList = FilterSegmentNumbering(ThermalSegmentList);
            segmentList = FilterSegmentNumbering(segmentList);
            return segmentList.SequenceEqual(ThermalSegmentList);
        }

        /// <summary>
        /// Filter out the Hold character in the Segment Numbering name
        /// </summary>
        /// <param name="segmentList">Segment list</param>
        /// <returns></returns>
        private List<string> FilterSegmentNumbering(List<string> segmentList)
        {
            for (int i = 0; i < segmentList.Count; i++)
            {
                // Removes every character that is not an ASCII letter, so "1 Hold" becomes "Hold".
                // Segments are compared by their letters only.
                segmentList[i] = Regex.Replace(segmentList[i], "[^a-zA-Z]", "");
            }
            return segmentList;
        }

        /// <summary>
        /// Validate whether filterset lists are both null or contain same filterset names
        /// </summary>
        /// <param name="filtersetList">New experiment's filterset list</param>
        public bool ValidateFilterset(List<string> filtersetList)
        {
            // Compared as sets in both directions, so order and repeats are ignored. Either list
            // being null throws.
            return FiltersetList.Except(filtersetList).Count() == 0 && filtersetList.Except(FiltersetList).Count() == 0;
        }

        /// <summary>
        /// Add an extracted item
        /// </summary>
        /// <param name="item">The extracted item to construct a ExperimentData object which holds all information for a new experiment</param>
        public void AddExperiment(ProjectItemData item)
        {
            // The first valid item sets the reference type, profile and filter sets.
            if (!Experiments.Any(x => x.IsValid) && item.IsValid)
            {
                NewExperimentType = item.NewExperimentType;
                NewExperimentSubType = item.NewExperimentSubType;
                ThermalSegmentList = item.ThermalSegmentList;
                FiltersetList = item.FiltersetList;
            }
            Experiments.Add(item);
            // The result is discarded, so this line does not reorder the list. Ordering is done by
            // RearrangeExperiment.
            Experiments.OrderByDescending(x => x.IsValid);
        }

        /// <summary>
        /// Check if it has any experiment which is not valid 
        /// </summary>
        /// <returns></returns>
        public bool CheckExperimentIsNotValid()
        {
            return Experiments.Any(x => x.IsValid == false);
        }

        /// <summary>
        /// Monitor large size file experiment counter.
        /// </summary>
        /// <param name="selectedItem"></param>
        public void MonitorLargeFileExperimentCounter(ProjectItemData selectedItem)
        {
            if (selectedItem.IsLargeFileSize)
            {
                // Decrements only when the list is already empty, so this is intended to be called
                // after the item has been removed.
                if (selectedItem.IsValid && Experiments.Count == 0)
                    m_largeSizeExperimentAdded--;
            }
        }

        public void CheckValidExperimentAfterRemove()
        {
            if (Experiments.Count() == 0)
            {
                // With no items left, the reference is cleared so that the next file added sets
                // it.
                NewExperimentType = null;
                NewExperimentSubType = null;
                ThermalSegmentList = null;
                FiltersetList = null;

                return;
            }

            // Comments are cleared and the list is emptied so that every remaining item is
            // revalidated from scratch, with the first valid item becoming the reference again.
            var experiments = Experiments.ToList();
            experiments.ForEach(n => n.Comment = string.Empty);
            Experiments.Clear();

            ValidateExperiments(experiments, false);
        }
        /// <summary>
        /// Rearrange the order of experiments in the list
        /// </summary>
        private void RearrangeExperiment()
        {
            // Valid items sort ahead of invalid ones, and every item is renumbered from 1. For
            // example, after [bad, good1, good2] the list reads "1. good1", "2. good2", "3. bad".
            // The display name is rebuilt from ExperimentFilename on every call, so any "[n]"
            // suffix added for duplicates is kept.
            var experiments = Experiments.OrderByDescending(x => x.IsValid).ToArray();
            Experiments.Clear();

            int i = 1;
            foreach (var exp in experiments)
            {
                exp.ExperimentDisplayName = $"{i}. {exp.ExperimentFilename}";
                i++;
                Experiments.Add(exp);
            }
        }
    }
}
