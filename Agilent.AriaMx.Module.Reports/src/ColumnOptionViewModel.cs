/*
 * Turns the column header items received for the active plot into a list of checkable column
 * options, and writes the checks back as each header item's IsVisible when the user applies them.
 * Header items arrive through AnalysisResultDataAvailableEvent, filtered by Key and by
 * CurrentActivePlot. Setting ColumnHeaderDataItems rebuilds ColumnOptionList, and the list's
 * setter hooks each option's PropertyChanged so that any IsChecked change recomputes
 * IsAllResultDataSelected. When the export type received through ExportSaveTypeChangedEvent is
 * LIMS, parameter-name, footer and MC header columns get fixed check states and are locked.
 * CurrentActivePlot must be set before header items arrive, because both the event handler and
 * FillColumnOptionList depend on it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.Events;

namespace Agilent.AriaMx.Module.Reports
{
    /// <summary>
    /// Export with CreationPolicy.NonShared gives every import its own instance. Each instance
    /// therefore keeps its own option list, select-all flag and event subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ColumnOptionViewModel : ResultPageViewModelBase
    {
        #region Fields

        /// <summary>
        /// Subscription tokens are kept so that UnsubscribeEventAggregatorEvents can detach exactly
        /// these handlers later.
        /// </summary>
        private SubscriptionToken m_exportSaveTypeChangedEventToken;
        private RelayCommand m_closeCmd;
        private RelayCommand m_cancelCmd;
        private RelayCommand m_resetCmd;
        /// <summary>
        /// Starts as an empty collection, so FillColumnOptionList and CheckForSelectAll can read
        /// Count and enumerate it before any header data arrives.
        /// </summary>
        private ObservableCollection<ColumnOption> m_columOptionList = new ObservableCollection<ColumnOption>();
        private Agilent.AriaMx.Model.Analysis.AnalysisTerm m_currentAnalysisTerm;
        /// <summary>
        /// Also starts empty, so FillColumnOptionList and ApplyChanges iterate nothing until header
        /// items are assigned.
        /// </summary>
        private ObservableCollection<IColumnHeaderDataItem> m_columnHeaderDataItems = new ObservableCollection<IColumnHeaderDataItem>();
        private Plots m_currentActivePlot;
        private RelayCommand m_selectAllCmd;
        private bool m_isSelectAll;
        private RelayCommand m_isCheckCommand;
        private SubscriptionToken m_getColumnOptions;
        private PageType m_currentPageType;

        #endregion

        #region cnstr

        [ImportingConstructor]
        public ColumnOptionViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
           : base(eventAggregator, service, container)
        {

        }
        #endregion

        #region Properties

        public ObservableCollection<IColumnHeaderDataItem> ColumnHeaderDataItems
        {
            get
            {
                return m_columnHeaderDataItems;
            }

            set
            {
                // The comparison is by reference, so assigning the same collection again does not
                // rebuild the options. In-place changes to the collection are not observed here
                // either.
                if (value == m_columnHeaderDataItems)
                    return;

                m_columnHeaderDataItems = value;

                this.RaisePropertyChanged("ColumnHeaderDataItems");

                // The rebuild reads CurrentActivePlot and SelectedExportOutputType at this moment,
                // so those values should already be current.
                FillColumnOptionList();
            }
        }

        public ObservableCollection<ColumnOption> ColumnOptionList
        {
            get
            {
                return m_columOptionList;
            }

            set
            {
                if (m_columOptionList == value)
                {
                    return;
                }

                // Handlers are removed from items still in the outgoing list, so those options no
                // longer call CheckForSelectAll. This also keeps a list that is reassigned later
                // from getting a second handler.
                if (m_columOptionList != null)
                {
                    foreach (var item in m_columOptionList)
                    {
                        item.PropertyChanged -= ColumnOption_PropertyChanged;
                    }
                }
                m_columOptionList = value;
                if (m_columOptionList != null)
                {
                    foreach (var item in m_columOptionList)
                    {
                        item.PropertyChanged += ColumnOption_PropertyChanged;
                    }
                }

                RaisePropertyChanged(() => ColumnOptionList);
                // A new list may differ in checked state, so the select-all flag is recomputed
                // against it.
                CheckForSelectAll();
            }
        }

        public PageType CurrentPageType
        {
            get { return m_currentPageType; }
            set
            {
                if (m_currentPageType == value)
                    return;

                m_currentPageType = value;

                this.RaisePropertyChanged("CurrentPageType");
            }
        }

        public Plots CurrentActivePlot
        {
            get
            {
                return m_currentActivePlot;
            }
            set
            {
                if (m_currentActivePlot == value)
                    return;

                m_currentActivePlot = value;

                this.RaisePropertyChanged("CurrentActivePlot");
            }
        }

        /// <summary>
        /// Created lazily once and cached in m_closeCmd. The command runs ApplyChanges, which
        /// closes the window only if at least one column is checked.
        /// </summary>
        public ICommand ApplyCmd
        {
            get
            {
                if (m_closeCmd == null)
                {
                    m_closeCmd = new RelayCommand(p =>
                    {
                        ApplyChanges();
                    });
                }
                return m_closeCmd;
            }
        }

        public ICommand CancelCmd
        {
            get
            {
                if (m_cancelCmd == null)
                {
                    m_cancelCmd = new RelayCommand(p =>
                    {
                        Cancel();
                    });
                }
                return m_cancelCmd;
            }
        }

        public ICommand ResetCmd
        {
            get
            {
                if (m_resetCmd == null)
                {
                    m_resetCmd = new RelayCommand(p =>
                    {
                        Reset();
                    });
                }
                return m_resetCmd;
            }
        }

        public ICommand SelectAllCommand
        {
            get
            {
                if (m_selectAllCmd == null)
                    m_selectAllCmd = new RelayCommand(p => { SelectAll(); });
                return m_selectAllCmd;
            }
        }
        /// <summary>
        /// True when every option is checked. SelectAll sets it, and CheckForSelectAll recomputes
        /// it after every check change. The setter raises notification only when the value actually
        /// changes.
        /// </summary>
        public bool IsAllResultDataSelected
        {
            get { return m_isSelectAll; }
            set
            {
                if (m_isSelectAll == value) return;
                m_isSelectAll = value;
                RaisePropertyChanged(() => IsAllResultDataSelected);
            }
        }

        /// <summary>
        /// Lets the view request a select-all recheck explicitly. The PropertyChanged hook on each
        /// option also triggers the same recheck.
        /// </summary>
        public ICommand IsCheckedCommand
        {
            get
            {
                if (m_isCheckCommand == null)
                    m_isCheckCommand = new RelayCommand(p => { CheckForSelectAll(); });
                return m_isCheckCommand;
            }
        }

        public MultiPlateRunScreenSetModel MultiPlateRunScreenSetModel
        {
            get
            {
                return m_multiPlateRunScreenSetModel;
            }
            set
            {
                if (m_multiPlateRunScreenSetModel == value)
                    return;
                m_multiPlateRunScreenSetModel = value;
            }
        }
        public IPlateRunScreenSetModel PlateRunScreenSetModel { get; set; }
        /// <summary>
        /// Hides the base Key so that it can be assigned; the same key again is ignored.
        /// </summary>
        public new string Key
        {
            get { return base.Key; }
            set
            {
                if (Key == value)
                    return;
                base.Key = value;
            }
        }

        [Import]
        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Invoked with true after a successful apply and with false on cancel. When it is null,
        /// neither path closes anything.
        /// </summary>
        public Action<bool> CloseWindow { get; set; }

        /// <summary>
        /// Used only to warn that no column is checked. When it is null, the warning is skipped and
        /// the window still stays open.
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBoxFunc { get; set; }

        /// <summary>
        /// Updated from ExportSaveTypeChangedEvent. Changing it does not rebuild the existing
        /// options; it takes effect at the next FillColumnOptionList or SelectAll.
        /// </summary>
        public ExportSaveType SelectedExportOutputType { get; set; }

        #endregion

        #region EventRegistration

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();
            // The filter admits only events whose Key equals this instance's Key, and the handler
            // also ignores payloads for another plot. UIThread delivery is needed because the
            // setter rebuilds a bound collection. Passing true keeps a strong reference to the
            // handler, so the subscription lasts until it is unsubscribed.
            m_getColumnOptions = m_eventAggregator.GetEvent<AnalysisResultDataAvailableEvent>()
                                            .Subscribe(n =>
                                            {
                                                if (n.Value.Plot == CurrentActivePlot)
                                                {
                                                    this.ColumnHeaderDataItems = n.Value.ColumnHeaderDataCollection;

                                                }
                                            },
                                               ThreadOption.UIThread,
                                               true,
                                               (n) =>
                                               n.Key == Key);

            // Only stores the new type. Options that are already built keep their current checked
            // and editable states.
            m_exportSaveTypeChangedEventToken = m_eventAggregator.GetEvent<ExportSaveTypeChangedEvent>()
                                              .Subscribe(n =>
                                              {
                                                  this.SelectedExportOutputType = n.Value;
                                              },
                                                  ThreadOption.UIThread,
                                                  true,
                                                  (n) =>
                                                  n.Key == Key);
        }
        
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            // Each token is checked and then nulled, so a second call, or a call before
            // subscribing, does nothing for that event.
            if (m_eventAggregator != null && m_getColumnOptions != null)
            {
                m_eventAggregator.GetEvent<AnalysisResultDataAvailableEvent>().Unsubscribe(m_getColumnOptions);
                m_getColumnOptions = null;
            }
            if (m_eventAggregator != null && m_exportSaveTypeChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<ExportSaveTypeChangedEvent>().Unsubscribe(m_exportSaveTypeChangedEventToken);
                m_exportSaveTypeChangedEventToken = null;
            }
          

        }
        #endregion EventRegistration

        #region Dispose

        /// <summary>
        /// Unsubscribes only on the disposing path (isCleaning) and only if not already cleaned.
        /// The base cleanup always runs.
        /// </summary>
        protected override void Cleanup(bool isCleaning)
        {
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();
                }
            }
            base.Cleanup(isCleaning);
        }

        #endregion

        #region Public Methods


        /// <summary>
        /// Builds the option list from the header items currently held, for callers that set the
        /// data before events flow.
        /// </summary>
        public void Initialize()
        {
            FillColumnOptionList();
        }

        #endregion

        #region Private Methods

        private void FillColumnOptionList()
        {
            // With no active plot, the existing options are kept and only the select-all flag is
            // recomputed.
            if (CurrentActivePlot.Equals(Plots.None))
            {
                CheckForSelectAll();
                return;
            }
            if (ColumnOptionList.Count > 0)
            {
                // Clearing the bound list empties the view first; the fresh list is assigned after
                // the loop.
                ColumnOptionList.Clear();
            }
            var list = new ObservableCollection<ColumnOption>();
            m_currentAnalysisTerm = GetCurrentTermSetting();
            foreach (var item in ColumnHeaderDataItems)
            {
                ColumnOption columnOption = new ColumnOption();
                columnOption.Name = item.Name;
                columnOption.PropertyField = item.PropertyField;
                columnOption.TypeOfField = item.TypeOfField;
                // Under LIMS, a ParameterName column is forced unchecked and Footer,
                // MCResultHeader and MCReplicateHeader columns are forced checked, and all four
                // are made non-editable. Any other column mirrors its IsVisible, with IsEditable
                // left as ColumnOption sets it.
                if (SelectedExportOutputType == ExportSaveType.LIMS)
                {
                    switch (item.TypeOfField)
                    {
                        case ColumnFieldType.ParameterName:
                        case ColumnFieldType.Footer:
                        case ColumnFieldType.MCResultHeader:
                        case ColumnFieldType.MCReplicateHeader:
                            columnOption.IsChecked = (item.TypeOfField == ColumnFieldType.ParameterName) ? false : true;
                            columnOption.IsEditable = false;
                            break;
                        default:
                            {
                                columnOption.IsChecked = item.IsVisible;
                                break;
                            }
                    }
                }
                else
                {
                    // Outside LIMS, every option mirrors the header item's current visibility, and
                    // IsEditable is not touched.
                    columnOption.IsChecked = item.IsVisible;
                }

                list.Add(columnOption);
            }
            // Assigning through the property attaches the IsChecked handler to every new option.
            ColumnOptionList = list;
            CheckForSelectAll();
        }

        /// <summary>
        /// Copies each checked state to the header item with the same PropertyField, but only when
        /// at least one option is checked. Header items without a matching option keep their
        /// visibility. Example: with three options all unchecked, no IsVisible changes, the warning
        /// is shown and the window stays open. An empty header list also leaves success false.
        /// </summary>
        private void ApplyChanges()
        {
            var success = false;
            foreach (var item in ColumnHeaderDataItems)
            {

                if (ColumnOptionList != null && ColumnOptionList.Count > 0)
                {
                    // This test does not depend on the current header item, so it gives the same
                    // answer on every pass.
                    var checkAny = ColumnOptionList.Where(x => x.IsChecked);
                    if (checkAny != null && checkAny.Count() > 0)
                    {
                        // Matching here is by PropertyField, whereas Reset matches by Name.
                        foreach (var columnOption in ColumnOptionList.Where(col => col.PropertyField == item.PropertyField))
                        {
                            item.IsVisible = columnOption.IsChecked;
                        }
                        success = true;

                    }
                }
            }
            if (!success && ShowMessageBoxFunc != null)
            {
                ShowMessageBoxFunc(LocalizationManager.NoColumnsSelectedErrorMessage,
                                                    LocalizationManager.Title,
                                                    MessageBoxCustomButton.OK,
                                                    MessageBoxCustomIcon.Warning);
            }
            // The window closes, with true, only after a successful apply. A failed apply leaves
            // it open so the user can check a column.
            if (CloseWindow != null)
            {
                if (success)
                {
                    CloseWindow(true);
                }
            }
        }

        /// <summary>
        /// Rebuilding from the header items discards checks that were never applied, because only
        /// ApplyChanges writes IsVisible. With Plots.None the rebuild is skipped and the current
        /// checks remain.
        /// </summary>
        private void Cancel()
        {
            FillColumnOptionList();
            if (CloseWindow != null)
            {
                CloseWindow(false);
            }
        }
        /// <summary>
        /// Restores each option's check to its header item's ShowByDefault, matched by Name;
        /// options with no matching name, and options locked by the export type, stay unchanged.
        /// </summary>
        private void Reset()
        {
            if (ColumnOptionList != null && ColumnHeaderDataItems != null)
            {
                foreach (var item in ColumnOptionList)
                {
                    var selected = ColumnHeaderDataItems.Where(c => c.Name.Equals(item.Name)).FirstOrDefault();
                    if (selected != null && item.IsEditable)
                        item.IsChecked = selected.ShowByDefault;
                }
            }
        }
        /// <summary>
        /// Maps the active plot to an analysis term. AmpPlots gives FluorescenceTerm and
        /// Melt_DerivativeCurve gives DissociationTerm. Cycle, StandardCurve and AmplificationPlot
        /// give ThresholdTerm. Any other plot, or a null MultiPlateRunScreenSetModel, gives
        /// Unknown.
        /// </summary>
        private Model.Analysis.AnalysisTerm GetCurrentTermSetting()
        {
            Model.Analysis.AnalysisTerm currentTerm = Model.Analysis.AnalysisTerm.Unknown;
            if (MultiPlateRunScreenSetModel != null)
            {
                switch (CurrentActivePlot)
                {
                    case Plots.AmpPlots:
                        currentTerm = MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm;
                        break;
                    case Plots.Melt_DerivativeCurve:
                        currentTerm = MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.DissociationTerm;
                        break;
                    case Plots.Cycle:
                        currentTerm = MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm;
                        break;
                    case Plots.StandardCurve:
                        currentTerm = MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm;
                        break;
                    case Plots.AmplificationPlot:
                        currentTerm = MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm;
                        break;
                    default:
                        break;
                }
            }
            return currentTerm;
        }

        /// <summary>
        /// Acts only when not everything is selected, so invoking it again does not deselect
        /// anything. Each IsChecked change made here also re-runs CheckForSelectAll through the
        /// option handlers.
        /// </summary>
        private void SelectAll()
        {
            if (!IsAllResultDataSelected)
            {
                foreach (var item in ColumnOptionList)
                {
                    // Under LIMS, the same fixed states as FillColumnOptionList apply:
                    // ParameterName stays unchecked. Outside LIMS, every option is checked
                    // regardless of IsEditable.
                    if (SelectedExportOutputType == ExportSaveType.LIMS)
                    {
                        switch (item.TypeOfField)
                        {

                            case ColumnFieldType.ParameterName:
                            case ColumnFieldType.Footer:
                            case ColumnFieldType.MCResultHeader:
                            case ColumnFieldType.MCReplicateHeader:
                                item.IsChecked = (item.TypeOfField == ColumnFieldType.ParameterName) ? false : true;
                                break;
                            default:
                                {
                                    item.IsChecked = true;
                                    break;
                                }
                        }
                    }
                    else
                    {
                        item.IsChecked = true;
                    }
                }
                IsAllResultDataSelected = true;
            }
        }
        /// <summary>
        /// Both branches end with the flag true exactly when no option is unchecked. Example: four
        /// options with one unchecked gives false; an empty list gives true.
        /// </summary>
        public void CheckForSelectAll()
        {
            if (IsAllResultDataSelected)
            {
                foreach (var item in ColumnOptionList)
                {
                    if (!item.IsChecked)
                    {
                        IsAllResultDataSelected = false;
                        break;
                    }
                }
            }
            else
            {
                // Starts true, so a list with no options leaves the flag set to true.
                bool isChecked = true;
                foreach (var item in ColumnOptionList)
                {
                    if (!item.IsChecked)
                    {
                        IsAllResultDataSelected = false;
                        isChecked = false;
                        break;
                    }
                }
                if (isChecked)
                {
                    IsAllResultDataSelected = true;
                }
            }

        }
        /// <summary>
        /// Only IsChecked changes affect the select-all state; other property changes are ignored.
        /// </summary>
        private void ColumnOption_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked")
            {
                CheckForSelectAll();
            }
        }
        #endregion

    }
}
