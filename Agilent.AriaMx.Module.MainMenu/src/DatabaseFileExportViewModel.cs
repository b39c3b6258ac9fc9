/*
 * Backs a dialog for exporting experiments to files: the user ticks experiments in a tree, picks a
 * target folder, and confirms the export. Setting ExperimentInfoCollection builds both the flat
 * grid rows and the owner nodes, which are kept in m_ownerNodes. Searching, the selection check
 * and the import command all work on those owner nodes. IsImportEnabled turns on only when a
 * non-blank folder is set and a child experiment is selected; the FolderPath setter and
 * OnExperimentSelectionChanged each recompute it from the two flags. On import, each chosen
 * experiment gets a full file path under FolderPath and is appended to
 * SelectedExperimentInfoCollection, and the dialog is then closed through the CloseDialog
 * delegate.
 */
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows.Input;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.CommonControls;

namespace Agilent.AriaMx.Module.MainMenu
{
    /// <summary>
    /// NonShared creation policy makes MEF build a fresh instance for every import, so selection
    /// state and paths never carry over between dialogs.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DatabaseFileExportViewModel : QPCRViewModelBase
    {
        #region Private Members

        private ObservableCollection<ComplianceExperimentInfo> m_experimentInfoCol;
        private Collection<ComplianceExperimentInfo> m_selectedExperimentInfoCol;
        private ObservableCollection<FlatDataInfo<ExperimentDataInfo>> m_experimentCollection;
        /// <summary>
        /// Root nodes produced by HierarchicalExperimentDataGridHelper whenever
        /// ExperimentInfoCollection is assigned; search, selection checks and import all read this
        /// list.
        /// </summary>
        private List<HierarchicalDataInfo<ExperimentDataInfo>> m_ownerNodes;
        private bool m_showSearchmessage;
        private string m_searchMessage;
        /// <summary>
        /// Together with m_isPathSelected, this is the input to IsImportEnabled; each flag is
        /// updated by a different path (selection callback or FolderPath setter).
        /// </summary>
        private bool m_isExpSelected;
        private bool m_isPathSelected;
        private bool m_isImportEnabled;
        private string m_folderPath;

        #endregion

        #region Public Members
        public bool ShowSearchMessage
        {
            get { return m_showSearchmessage; }
            set
            {
                if (m_showSearchmessage != value)
                {
                    m_showSearchmessage = value;
                    RaisePropertyChanged(() => ShowSearchMessage);
                }
            }
        }

        public string SearchMessage
        {
            get
            {
                return m_searchMessage;
            }
            set
            {
                if (m_searchMessage != value)
                {
                    m_searchMessage = value;
                    RaisePropertyChanged(() => SearchMessage);
                }
            }
        }

        public ObservableCollection<ComplianceExperimentInfo> ExperimentInfoCollection
        {
            get
            {
                return m_experimentInfoCol;
            }
            set
            {
                if (object.Equals(m_experimentInfoCol, value) == false)
                {
                    m_experimentInfoCol = value;
                    // The helper returns the flat rows and fills m_ownerNodes through its out
                    // parameter, so the tree used by search and import always matches the current
                    // experiment set.
                    ExperimentCollection = HierarchicalExperimentDataGridHelper.GetFlatDataInfoList(m_experimentInfoCol, out m_ownerNodes);
                    RaisePropertyChanged(() => ExperimentInfoCollection);
                }
            }
        }

        public ObservableCollection<FlatDataInfo<ExperimentDataInfo>> ExperimentCollection
        {
            get { return m_experimentCollection; }
            set
            {
                if (object.Equals(m_experimentCollection, value) == false)
                {
                    m_experimentCollection = value;
                    RaisePropertyChanged(() => ExperimentCollection);
                }
            }
        }

        public Collection<ComplianceExperimentInfo> SelectedExperimentInfoCollection
        {
            get { return m_selectedExperimentInfoCol; }
            // Unlike the other setters, there is no equality check, so assigning the same
            // collection still raises a change notification.
            set
            {
                 m_selectedExperimentInfoCol = value;
                RaisePropertyChanged(() => SelectedExperimentInfoCollection);
            }
        }

        public string FolderPath
        {
            get
            {
                return m_folderPath;
            }

            set
            {
            m_folderPath = value;
            // A null, empty or whitespace path clears the path flag and forces import off;
            // otherwise import follows the last computed experiment selection.
            if (string.IsNullOrWhiteSpace(m_folderPath))
            {
                m_isPathSelected = false;
                IsImportEnabled = false;
            }else
            {
                    m_isPathSelected = true;
                    IsImportEnabled = m_isExpSelected;
            }
                RaisePropertyChanged(() => FolderPath);
            }

        }

        public bool IsImportEnabled
        {
            get { return m_isImportEnabled; }
            set
            {
                if (m_isImportEnabled != value)
                {
                    m_isImportEnabled = value;
                    RaisePropertyChanged(() => IsImportEnabled);
                }
            }
        }

        public ICommand ImportCommand { get; private set; }
        public Action ExperimentSelectionChanged { get; private set; }

        /// <summary>
        /// CloseDialog, OpenBrowseFolderDialog and ShowMessageBoxFunc are supplied by the view; the
        /// commands invoke them directly, so they must be assigned before the commands run.
        /// </summary>
        public Action CloseDialog { get; set; }

        public Func<string> OpenBrowseFolderDialog { get; set; }
        public ICommand BrowseCommand { get; private set; }

        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBoxFunc { get; set; }

        #endregion

        #region Initialize Methods
        protected override void InitializeCommands()
        {
            // When no experiments were ever loaded, the command skips all checks and only closes
            // the dialog.
            ImportCommand = new RelayCommand((n) =>
            {
                if (ExperimentInfoCollection != null)
                {
                    if (SelectedExperimentInfoCollection == null)
                    {
                        // Results are appended, so items already in an existing collection are
                        // kept.
                        SelectedExperimentInfoCollection = new ObservableCollection<ComplianceExperimentInfo>();
                    }
                    var selectedExperiments = HierarchicalExperimentDataGridHelper.FetchSelectedExperiments(m_ownerNodes);
                    // Default cap of 100 exported experiments, replaced by the
                    // "ExportMaximumLimit" app setting when that key exists.
                    int limit = 100;
                    var keyValue = AriaMxConfigurationManager.Current.GetAppSetting("ExportMaximumLimit");

                    int maxValue;

                    if (keyValue != null)
                    {
                        int.TryParse(keyValue, out maxValue);
                        limit = maxValue;
                    }
                    var count = selectedExperiments != null ? selectedExperiments.Count : 0;
                    // Over the cap, the user is told the limit and the command returns without
                    // closing the dialog or adding anything.
                    if (count > limit)
                    {
                        ShowMessageBoxFunc.Invoke(
                                    string.Format(LocalizationManager.GetLocalizedString("MaximuLimitForExportExceeded"), limit),
                                    LocalizationManager.Title,
                                    MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
                        return;
                    }
                    // From 11 selected experiments upward the user must confirm a slow operation;
                    // Cancel aborts before any path is assigned.
                    if (count > 10)
                    {
                        MessageBoxCustomResult yesNoResult = ShowMessageBoxFunc.Invoke(LocalizationManager.GetLocalizedString("ActionTakesTime"), LocalizationManager.Title, MessageBoxCustomButton.OKCancel, MessageBoxCustomIcon.Warning);

                        if (yesNoResult == MessageBoxCustomResult.Cancel)
                        {
                            return;
                        }
                    }


                    foreach (ComplianceExperimentInfo ex in selectedExperiments)
                    {
                        // File name is the experiment name, an underscore, then the date as day,
                        // abbreviated month, four-digit year, two spaces and 24-hour
                        // hours_minutes_seconds (formatted with LocalizationManager.EnUSCulture),
                        // followed by StorageData.EXPERIMENT_EXT, all under FolderPath.
                        ex.FullPath = Path.Combine(FolderPath, ex.ExperimentName + "_" + ex.Date.ToString("dd MMM yyyy  HH_mm_ss", LocalizationManager.EnUSCulture)) + StorageData.EXPERIMENT_EXT;
                        SelectedExperimentInfoCollection.Add(ex);
                    }
                }
                CloseDialog();
            });

            BrowseCommand = new RelayCommand((n) =>
            {
                // Whatever the dialog returns goes through the FolderPath setter, so an empty
                // result switches import off.
                FolderPath = OpenBrowseFolderDialog();
            });

            // Exposed as an Action so the view can call it whenever a checkbox changes.
            ExperimentSelectionChanged = new Action(OnExperimentSelectionChanged);
        }
        internal void SearchFiles(string searchKeyword)
        {
            bool isResultFound;
            HierarchicalExperimentDataGridHelper.SearchExperiment(m_ownerNodes, searchKeyword, out isResultFound);
            // The message text is only replaced when nothing matches; on a hit the old text stays
            // but is hidden by ShowSearchMessage.
            if (!isResultFound)
            {
                SearchMessage = string.Format(LocalizationManager.ZeroSearchResultMessage, searchKeyword);
            }
            this.ShowSearchMessage = !isResultFound;
        }

        private void OnExperimentSelectionChanged()
        {
            bool isExpSelected = false;
            // Only the direct children of each owner node are inspected, and the loops stop at the
            // first selected child.
            foreach (var ownerNode in m_ownerNodes)
            {
                foreach (var childNode in ownerNode.Children)
                {
                    //if checked and checked not null. thats,it only selects one level of item in the child item. It does not get all the chekbox item in the tree.
                    if (!(childNode.IsChecked == true && childNode.IsChecked != null))
                    {
                        // A child counts as selected when IsChecked is true or null: false
                        // continues, while null has no value and falls through to the selection.
                        if (childNode.IsChecked.HasValue)
                            continue;                        
                    }
                    isExpSelected = true;
                    break;
                }
                if (isExpSelected) break;
            }
            m_isExpSelected = isExpSelected;
            // Import needs both a non-blank folder and a selected experiment.
            IsImportEnabled = m_isPathSelected && m_isExpSelected;
        }

        #endregion
    }
}
