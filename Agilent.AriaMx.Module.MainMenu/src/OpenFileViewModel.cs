/*
 * View model for choosing a single experiment. It turns a collection of experiment records into
 * flat grid rows plus a list of owner nodes, tracks the selected row, and enables opening only
 * while an experiment is selected. Selection flows one way, from SelectedFlatDataInfo to
 * SelectedExperimentInfo to IsOpenEnabled, and each setter raises change notification only when
 * its value actually changes. Searches run over the owner nodes kept from the last collection
 * assignment, and a search with no matches shows a localized message naming the keyword.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using System.Collections.ObjectModel;

namespace Agilent.AriaMx.Module.MainMenu
{
    /// <summary>
    /// NonShared creation gives each importer its own instance, so every dialog keeps its own
    /// selection and search state.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class OpenFileViewModel : QPCRViewModelBase
    {
        /// <summary>
        /// Backing store for ExperimentInfoCollection
        /// </summary>
        private ObservableCollection<ComplianceExperimentInfo> m_experimentInfoCol;

        /// <summary>
        /// The grid row that is currently selected. Its Data supplies the experiment record held in
        /// m_selectedExperimentInfo.
        /// </summary>
        private FlatDataInfo<ExperimentDataInfo> m_selectedFlatDataInfo;

        /// <summary>
        /// Backing store for SelectedExperimentInfo
        /// </summary>
        private ComplianceExperimentInfo m_selectedExperimentInfo;

        /// <summary>
        /// Backing store for IsOpenEnabled
        /// </summary>
        private bool m_isOpenEnabled;

        /// <summary>
        /// Backing store for OwnerNodes
        /// </summary>
        private List<HierarchicalDataInfo<ExperimentDataInfo>> m_ownerNodes;

        /// <summary>
        /// backing store for ExperimentCollection
        /// </summary>
        private ObservableCollection<FlatDataInfo<ExperimentDataInfo>> m_experimentCollection;

        /// <summary>
        /// Backing store for ShowSearchMessage.
        /// </summary>
        private bool m_showZeroResultSearchmessage;

        /// <summary>
        /// Backing store for the SearchMessage.
        /// </summary>
        private String m_searchMessage;
        #region Properties

        /// <summary>
        /// Gets or sets the flag for showing zero result message.
        /// </summary>
        public bool ShowSearchMessage
        {
            get
            {
                return m_showZeroResultSearchmessage;
            }
            set
            {
                // Comparing first means PropertyChanged is not raised when the flag is set to the
                // value it already has.
                if (m_showZeroResultSearchmessage != value)
                {
                    m_showZeroResultSearchmessage = value;
                    RaisePropertyChanged(() => ShowSearchMessage);
                }
            }
        }

        /// <summary>
        /// Gets or sets the zero result Searchmessage.
        /// </summary>
        public String SearchMessage
        {
            get
            {
                return m_searchMessage;
            }
            set
            {
                // String inequality compares contents, so assigning an equal string raises no
                // notification.
                if (m_searchMessage != value)
                {
                    m_searchMessage = value;
                    RaisePropertyChanged(() => SearchMessage);
                }
            }
        }

        public ObservableCollection<FlatDataInfo<ExperimentDataInfo>> ExperimentCollection
        {
            get
            {
                return m_experimentCollection;
            }
            set
            {
                // Only a different collection instance counts as a change here. Adding or removing
                // items within the same collection is reported by the ObservableCollection itself.
                if (!ReferenceEquals(m_experimentCollection, value))
                {
                    m_experimentCollection = value;
                    RaisePropertyChanged(() => ExperimentCollection);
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
                if (!ReferenceEquals(m_experimentInfoCol, value))
                {
                    m_experimentInfoCol = value;
                    // The helper returns the flat rows for the grid and, through the out
                    // parameter, the owner nodes that SearchFiles later searches. Both are rebuilt
                    // from the new collection before the ExperimentInfoCollection change is
                    // announced, so listeners see rows that match it.
                    ExperimentCollection = HierarchicalExperimentDataGridHelper.GetFlatDataInfoList(m_experimentInfoCol, out m_ownerNodes);
                    RaisePropertyChanged(() => ExperimentInfoCollection);
                }
            }
        }

        /// <summary>
        /// Gets or sets SelectedFlatDataInfo
        /// </summary>
        public FlatDataInfo<ExperimentDataInfo> SelectedFlatDataInfo
        {
            get
            {
                return m_selectedFlatDataInfo;
            }
            set
            {
                // Returning early on the same instance stops the selection chain below from
                // running twice for one row.
                if (ReferenceEquals(m_selectedFlatDataInfo, value)) return;

                m_selectedFlatDataInfo = value;
                // Clearing the row with null also clears the experiment, which in turn disables
                // opening. A row whose Data holds no ComplianceExperimentInfo has the same effect.
                SelectedExperimentInfo = value != null ? value.Data.ComplianceExperimentInfo : null;

                RaisePropertyChanged(() => SelectedFlatDataInfo);
            }
        }

        /// <summary>
        /// Gets or sets SelectedExperimentInfo
        /// </summary>
        public ComplianceExperimentInfo SelectedExperimentInfo
        {
            get
            {
                return m_selectedExperimentInfo;
            }
            set
            {
                if (!ReferenceEquals(m_selectedExperimentInfo, value))
                {
                    m_selectedExperimentInfo = value;

                    // IsOpenEnabled mirrors whether an experiment is selected: selecting a record
                    // sets it true and selecting null sets it false. Its own setter suppresses the
                    // notification when the state has not changed.
                    if (m_selectedExperimentInfo == null)
                    {
                        IsOpenEnabled = false;
                    }
                    else
                    {
                        IsOpenEnabled = true;
                    }
                    RaisePropertyChanged(() => SelectedExperimentInfo);
                }
            }
        }

        /// <summary>
        /// Gets or sets IsOpenEnabled
        /// </summary>
        public bool IsOpenEnabled
        {
            get
            {
                return m_isOpenEnabled;
            }
            set
            {
                if (m_isOpenEnabled != value)
                {
                    m_isOpenEnabled = value;

                    RaisePropertyChanged(() => IsOpenEnabled);
                }
            }
        }

        #endregion

        /// <summary>
        /// MEF creates the instance through this parameterless constructor, and both collections
        /// stay null until ExperimentInfoCollection is assigned.
        /// </summary>
        public OpenFileViewModel()
        {
            
        }

        /// <summary>
        /// Search the files based on the search keyword given by the user.
        /// </summary>
        /// <param name="searchKeyword">Search keyword provided by the user.</param>
        internal void SearchFiles(string searchKeyword)
        {
            bool searchResult;
            // The helper works on the owner nodes built by the last ExperimentInfoCollection
            // assignment and reports through searchResult whether anything matched.
            HierarchicalExperimentDataGridHelper.SearchExperiment(m_ownerNodes, searchKeyword, out searchResult);
            if (searchResult == false)
            {
                // For example, the keyword abc with no matches formats the localized template with
                // abc as its first argument.
                SearchMessage = string.Format(LocalizationManager.ZeroSearchResultMessage, searchKeyword);
            }
            // This is set after the message so the text is already current when it becomes
            // visible. A successful search hides the message but keeps its previous text.
            ShowSearchMessage = !searchResult;
        }
    }
}
