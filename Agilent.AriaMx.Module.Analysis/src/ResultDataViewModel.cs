/*
 * Drives the result data table of an analysis screen and keeps it in step with the charts and with
 * the plate model. Events from a Prism event aggregator are filtered on this instance's Key and
 * handled here. When a new multi-plate model arrives, PostUpdateForNewMultiPlateRunScreenSetModel
 * attaches handlers to that model's filter, analysis result, replicate usage, plate selection,
 * term settings and manual call data. Every refresh request is queued as a boolean and drained by
 * a BackgroundWorker, which runs DoRefreshResultDataTable on the UI dispatcher to rebuild columns,
 * the sort column and the rows. The selection is written into the TextReportScreenSettings stored
 * under the AmpPlots screen name and published to the charts. The manual call commands change the
 * checked or selected rows and publish the rows they touched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Events;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.Analysis.Services;

namespace Agilent.AriaMx.Module.Analysis
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ResultDataViewModel : QPCRViewModelBase
    {
        #region Fields
        /// <summary>
        /// Column the table sorts on. The setter also copies it into the screen settings. When it
        /// is empty, DoRefreshResultDataTable falls back to the localized "Replicate" column.
        /// </summary>
        private string m_sortColumnName;
        private int m_selectedColumnIndex;
        private bool m_freezeColumnsSelected;
        private bool m_isAllResultDataSelected;
        /// <summary>
        /// Created on first use by RefreshResultDataTable. UnsubscribeEvents cancels, detaches,
        /// disposes and nulls it, so the next refresh builds a new one.
        /// </summary>
        private BackgroundWorker m_refreshResultDataWorker;
        /// <summary>
        /// True while DoRefreshResultDataTable runs. The relative quantity handler does not queue
        /// another refresh while it is set.
        /// </summary>
        private bool m_isProcessing;
        /// <summary>
        /// Plot tab currently active. Together with m_displayMode it selects the analysis term and
        /// the columns. Most handlers return early for the AnaysisResult mode combined with
        /// TabularResult.
        /// </summary>
        private Plots m_currentActivePlots;
        private ResultDataDisplayMode m_displayMode;
        /// <summary>
        /// Settings object shared through AnalysisCriteria application data under the AmpPlots
        /// screen name. It holds the stored selection, the column order and the sort state, and
        /// several setters write into it without a null check.
        /// </summary>
        private TextReportScreenSettings m_screenSettings;
        private AnalysisTermSettings m_termSettings;
        private AnalysisTerm m_currentAnalysisTerm;
        /// <summary>
        /// Set while FillResultData swaps the row and selection lists. SelectedResultDataChanged
        /// then skips publishing ResultDataSelectionChangedEvent.
        /// </summary>
        private bool m_bypassResultDataSelectionChangedEvent;
        /// <summary>
        /// These tokens are kept so that UnsubscribeEventAggregatorEvents can release each
        /// subscription and null its token.
        /// </summary>
        private SubscriptionToken m_activePlotsChangedToken;
        private SubscriptionToken m_experimentRunStopToken;
        private SubscriptionToken m_relativeQuantityChangedToken;
        private SubscriptionToken m_columnOptionChangedToken;
        private SubscriptionToken m_mouseOverGraphDataIndexChangeToken;
        private SubscriptionToken m_selectAllResultDataToken;
        private SubscriptionToken m_unsubscribeEventHandlersToken;
        private SubscriptionToken m_normalizerDyeChangedToken;
        private SubscriptionToken m_analysisResultData;
        private SubscriptionToken m_toggleSelectedExperimentModeEventToken;
        private SubscriptionToken m_plateIndexChangedEventToken;
        private SubscriptionToken m_sendToExcelToken;
        private SubscriptionToken m_meltCurveSettingsChangedToken;
        private SubscriptionToken m_updateHRMManualCallPropertyToken;
        private SubscriptionToken m_updateHRMManualCallToken;
        private SubscriptionToken m_alleleDiscriminationChangedToken;
        private SubscriptionToken m_analysisModeChangedEventToken;
        private SubscriptionToken m_updateImportedPlateSetupToken;
        private SubscriptionToken m_savePostRunExperimtToken;
        private SubscriptionToken m_updateConvertedExperimentTypeToken;
        private SubscriptionToken m_updatePopulationDistributionResultToken;
        /// <summary>
        /// True only for an HRM plate that has manual call data while the HRM feature is enabled.
        /// It decides whether the table shows its manual call items.
        /// </summary>
        private bool m_showHRMManualCall;
        private bool m_enabledCheckItem;
        private bool m_enableClearCheckedItem;
        private bool m_enableHRMManualCall;
        /// <summary>
        /// Read by CheckItemCommand: selected unknown wells are set to the opposite of this value.
        /// </summary>
        private bool m_isItemChecked;
        private string m_alleleALabel;
        private string m_alleleBLabel;
        private string m_heteroLabel;
        /// <summary>
        /// Manual call data taken from the analysis criteria. It is the source of the three allele
        /// labels.
        /// </summary>
        private HRMManualCallData m_hrmManualCallData;
        /// <summary>
        /// Rebuilt for each new model in PostUpdateForNewMultiPlateRunScreenSetModel. It supplies
        /// the current term, column lists, row filtering and export data. The DisplayMode setter
        /// and the refresh path call it without a null check, so they need that method to have run
        /// first.
        /// </summary>
        private AnalysisResultsHelper m_analysisResultsHelper;
        /// <summary>
        /// Term the columns were last built for. When DoRefreshResultDataTable sees a different
        /// term, it forces a column rebuild.
        /// </summary>
        private AnalysisTerm m_currentResultTableTerm;
        private AnalysisMode m_analysisMode;
        /// <summary>
        /// Rows handed to the export when only the rows shown are wanted.
        /// </summary>
        private List<IResultDataRowItem> m_resultDataRowItemsForExport;
        /// <summary>
        /// Pending refresh requests; each entry says whether the column list must be rebuilt. The
        /// UI thread adds entries and the worker thread drains them, so every access locks on the
        /// list itself.
        /// </summary>
        private List<bool> m_refreshResultDataQueue = new List<bool>();
        /// <summary>
        /// Full column list bound to the table. DoRefreshResultDataTable checks its count to decide
        /// whether columns exist yet.
        /// </summary>
        private List<ColumnHeaderDataItem> m_columnHeaderDataItems = new List<ColumnHeaderDataItem>();
        private List<ColumnHeaderDataItem> m_columnHeaderChangedDataItems = new List<ColumnHeaderDataItem>();
        /// <summary>
        /// Visible subset of the column list, rebuilt in order by RefreshVisibleColumnHeaders.
        /// </summary>
        private List<ColumnHeaderDataItem> m_displayColumnHeader = new List<ColumnHeaderDataItem>();
        /// <summary>
        /// True means the Freeze item is offered. After freezing it becomes false, which makes
        /// IsUnfreeze true.
        /// </summary>
        private bool m_isFreeze = true;
        /// <summary>
        /// -1 means no plate has been chosen yet. The toggle handler then picks the last plate that
        /// is not filtered.
        /// </summary>
        private int m_selectedPlateIndex = -1;
        #endregion Fields

        #region Constructor/destructor
        /// <summary>
        /// Only passes the imported services to the base class. Commands and subscriptions are set
        /// up later in the InitializeCommands and InitializeAggregateEvents overrides.
        /// </summary>
        [ImportingConstructor]
        public ResultDataViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container) :
            base(eventAggregator, service, container)
        {
        }
        #endregion Constructor/destructor

        #region Inherited

        /// <summary>
        /// Initialize commands.
        /// </summary>
        protected override void InitializeCommands()
        {
            // Grid selection changed (also by keyboard): the manual call enables are recomputed,
            // then the selection is published with the manual flag set.
            SelectionChangedCommand = new RelayCommand(resultDataItem =>
                {
                    UpdateManualCallItemsEnabled();
                    SelectedResultDataChanged(true);
                });

            // The UI read-back action runs first so the export uses the table's current rows. The
            // export then sends the visible columns and only the rows shown, with no file name, so
            // Excel is opened visibly.
            SendToExcelCommand = new RelayCommand(p =>
            {
                if (RetrieveDataFromUIAction != null)
                {
                    RetrieveDataFromUIAction();
                }
                ExportDataToExcelFile(false, true, null, false);
            });

            // The view freezes columns up to SelectedColumnIndex. IsFreeze then goes false, so the
            // menu offers Unfreeze instead.
            FreezeColumnsCommand = new RelayCommand(p =>
            {
                if (FreezeColumnAction != null)
                {
                    FreezeColumnAction(SelectedColumnIndex);
                }
                IsFreeze = false;
            });

            UnfreezeColumnsCommand = new RelayCommand(p =>
            {
                if (UnfreezeColumnAction != null)
                {
                    UnfreezeColumnAction();
                }
                IsFreeze = true;
            });

            // ValueIsAdjusting is true for every uncheck except the last one, so only the final
            // IsChecked change happens with adjusting turned off.
            UncheckAllCheckedItemCommand = new RelayCommand(p =>
            {
                PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = true;

                // The checked rows are copied before they are unchecked. The copy therefore still
                // names them afterwards and is what the melt curves receive.
                List<IResultDataRowItem> resultRowItems = ResultDataRowItems.Where(d => d.IsChecked).ToList();
                for(int index = 0; index < resultRowItems.Count; index++)
                {
                    // Example: with three checked rows the flag is cleared just before the row at
                    // index 2 is unchecked.
                    if (index + 1 == resultRowItems.Count)
                    {
                        PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = false;
                    }
                    resultRowItems[index].IsChecked = false;
                }
                UpdateManualCallItemsEnabled();
                // Update the melt curves with the updated list.
                UpdateHRMManualCallOnMeltCurve(resultRowItems);
            });

            // Only unknown wells in the selection change their check state; other well types are
            // left as they are. Example: with IsItemChecked false, every selected unknown well
            // becomes checked.
            CheckItemCommand = new RelayCommand(p =>
            {
                foreach (ResultDataRowItem item in SelectedResultDataRowItems)
                {
                    if (item.WellType == QpcrWellType.UNKNOWN.Abbreviation)
                    {
                        item.IsChecked = !IsItemChecked;
                    }
                }

                // The enables are recomputed after the checks change, because Uncheck all depends
                // on whether any row is now checked.
                UpdateManualCallItemsEnabled();
                // Update the melt curves with the updated list.
                UpdateHRMManualCallOnMeltCurve();
            });

            EditManualCallSettingsCommand = new RelayCommand(p =>
            {
                if (m_eventAggregator != null)
                {
                    // Only the Key is sent; whoever handles the event opens the edit dialog for
                    // this screen.
                    m_eventAggregator.GetEvent<OpenEditManualCallDialogEvent>().Publish(Key);
                }
            });

            // The command parameter is turned into the call text with ToString, so it must not be
            // null. The call goes to the current row and to the selected unknown wells.
            AssignAlleleCommand = new RelayCommand(p => AssignHRMManualCall(p.ToString()));
            // Applies the call text to every checked row, whether or not it is selected.
            SelectAlleleCommand = new RelayCommand(p => SelectHRMManualCall(p.ToString()));
        }

        /// <summary>
        /// Used both by the Select allele command and by chart menu calls sent through
        /// UpdateHRMManualCallEvent. It uses the same ValueIsAdjusting pattern as Uncheck all and
        /// publishes the rows it changed, which are no longer checked afterwards.
        /// </summary>
        private void SelectHRMManualCall(string manualCall)
        {
            PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = true;

            List<IResultDataRowItem> resultRowItems = ResultDataRowItems.Where(d => d.IsChecked).ToList();
            for (int index = 0; index < resultRowItems.Count; index++)
            {
                if (index + 1 == resultRowItems.Count)
                {
                    PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = false;
                }
                // The call is set before the check is cleared, so observers of IsChecked see the
                // row with its new call.
                resultRowItems[index].HRMManualCall = manualCall;
                resultRowItems[index].IsChecked = false;
            }

            UpdateManualCallItemsEnabled();
            // Update the melt curves with the updated list.
            UpdateHRMManualCallOnMeltCurve(resultRowItems);

        }

        /// <summary>
        /// Gives the call to the current row whatever its well type, then to the selected unknown
        /// wells, clearing their checks. CurrentSelectedRowItem must not be null;
        /// EnableHRMManualCall requires it before the item is enabled.
        /// </summary>
        private void AssignHRMManualCall(string manualCall)
        {
            // The current row receives the call even when it is not an unknown well.
            CurrentSelectedRowItem.HRMManualCall = manualCall;
            foreach (ResultDataRowItem item in SelectedResultDataRowItems)
            {
                if (item.WellType == QpcrWellType.UNKNOWN.Abbreviation)
                {
                    item.HRMManualCall = manualCall;
                    item.IsChecked = false;
                }
            }

            UpdateManualCallItemsEnabled();
            // Update the melt curves with the updated list.
            UpdateHRMManualCallOnMeltCurve();
        }

        /// <summary>
        /// Enables the manual call items for the rows they act on: Check and the call of the
        /// selection need an unknown well selected (the call also the current row), Uncheck all
        /// and the call of the checked wells a checked row.
        /// </summary>
        private void UpdateManualCallItemsEnabled()
        {
            EnableCheckItem = SelectedResultDataRowItems != null && SelectedResultDataRowItems.Any(r => r.WellType == QpcrWellType.UNKNOWN.Abbreviation);
            EnableHRMManualCall = EnableCheckItem && CurrentSelectedRowItem != null;
            // This looks at the whole table, not just the selection, because Uncheck all acts on
            // checked rows anywhere.
            EnableClearCheckedItems = ResultDataRowItems != null && ResultDataRowItems.Any(r => r.IsChecked);
        }

        /// <summary>
        /// Publishes the current selection, of any well type, as SelectedResultData keyed by Key.
        /// Each selected item is cast to ResultDataRowItem by the foreach, so an item of another
        /// implementation would throw InvalidCastException.
        /// </summary>
        private void UpdateHRMManualCallOnMeltCurve ()
        {
            // Without an aggregator, nothing is built or sent.
            if (m_eventAggregator == null)
            {
                return;
            }
            List<SelectedResultData> selectedResultsList = new List<SelectedResultData>();
            foreach (ResultDataRowItem resultData in SelectedResultDataRowItems)
            {
                selectedResultsList.Add(GetSelectedResultData(resultData));
            }

            m_eventAggregator.GetEvent<HRMManualCallCheckStateChangedEvent>().Publish(new KeyValuePair<string, List<SelectedResultData>>(Key, selectedResultsList));
        }

        /// <summary>
        /// Same publish for an explicit list. It is used after unchecking, when the changed rows
        /// can no longer be found by their check state.
        /// </summary>
        private void UpdateHRMManualCallOnMeltCurve (List<IResultDataRowItem> resultDataList)
        {
            if (m_eventAggregator == null)
            {
                return;
            }
            List<SelectedResultData> selectedResultsList = new List<SelectedResultData>();
            foreach (ResultDataRowItem resultData in resultDataList)
            {
                selectedResultsList.Add(GetSelectedResultData(resultData));
            }

            m_eventAggregator.GetEvent<HRMManualCallCheckStateChangedEvent>().Publish(new KeyValuePair<string, List<SelectedResultData>>(Key, selectedResultsList));
        }
        /// <summary>
        /// Initialize event subscribe. This is being invoked from the activate method (every time the screen becomes active).
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            // The base subscriptions are made first. Each subscription below passes true for
            // keepSubscriberReferenceAlive, so the aggregator holds a strong reference until
            // UnsubscribeEventAggregatorEvents releases the token. The filters restrict each
            // handler to this instance's Key.
            base.InitializeAggregateEvents();

            // Handle GetAnalysisResultData event.
            m_analysisResultData =
               m_eventAggregator.GetEvent<GetAnalysisResultDataEvent>().Subscribe(n =>
               {
                   //Attach result data to analysis result collection.
                   n.Value.ResultDataRowCollection = new System.Collections.ObjectModel.ObservableCollection<IResultDataRowItem>(ResultDataRowItems);
                   // The rows are copied into a new collection, so the receiver does not share the
                   // table's list. The columns are built for the requested plot, with the term
                   // taken from the active plot.
                   n.Value.ColumnHeaderDataCollection = FillColumnsResultData(n.Value.Plot);

                   // Publish AnalysisResultDataAvailableEvent event.
                   m_eventAggregator.GetEvent<AnalysisResultDataAvailableEvent>().Publish(new KeyValuePair<string, AnalysisResultData>(Key, n.Value));
               }, ThreadOption.UIThread, true, n => n.Key == Key);


            // Handletracking active plot changed.
            m_activePlotsChangedToken =
                m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Subscribe(n =>
                {
                    // Both branches store the newly active plot. Nothing is refreshed here; the
                    // next refresh or selection publish reads the stored value.
                    if (m_currentActivePlots != Plots.TabularResult)
                    {
                        m_currentActivePlots = n.Value.Item2;
                        return;
                    }
                    else
                    {
                        m_currentActivePlots = n.Value.Item2;
                    }
            
                }, ThreadOption.UIThread, true, n => n.Key == Key);

            // Handle experiment run stop.
            m_experimentRunStopToken =
                m_eventAggregator.GetEvent<Infrastructure.ExperimentRunStopEvent>().Subscribe(n =>
                {
                    // Only a failed or completed run clears the table and every stored selection;
                    // other run states are ignored.
                    if (n.Value == PlateRunState.Failure || n.Value == PlateRunState.Completed)
                    {
                        // Clear out all essential portion of Result Data screen.
                        ClearResultTable();
                        ClearAllSelectedResultDataSettings();
                    }
                }, ThreadOption.UIThread, true, n => n.Key == Key);

            // Handle RelativeQuantityChangedEvent
            m_relativeQuantityChangedToken = m_eventAggregator.GetEvent<RelativeQuantityChangedEvent>().Subscribe(n =>
            {
                // A refresh is queued only when the fold change is applied, the screen is in
                // analysis result mode with the relative quantity plot active, and no refresh is
                // running.
                if (n.Value == RelativeQuantitySettingsProperty.ApplyFoldChange
                    && m_displayMode == ResultDataDisplayMode.AnaysisResult
                    && m_currentActivePlots == Plots.RelativeQuantity
                    && !m_isProcessing)
                {
                    RefreshResultDataTable(true);
                }
            }, ThreadOption.UIThread, true, n => n.Key == Key);

            // Handle column option changed.
            m_columnOptionChangedToken = m_eventAggregator.GetEvent<ColumnOptionChangedEvent>().Subscribe(n =>
            {
                // Column options apply to the text report and analysis result modes. This filter
                // compares the payload itself with Key, because this event carries only the key.
                if (m_displayMode == ResultDataDisplayMode.TextReport || m_displayMode == ResultDataDisplayMode.AnaysisResult)
                {
                    string screenName = Plots.AmpPlots.ToString();
                    if (m_screenSettings != null)
                    {
                        m_screenSettings = null;
                    }
                    // A fresh settings object is built each time. If nothing is stored under the
                    // screen name, this default instance stays in use.
                    m_screenSettings = new TextReportScreenSettings();
                    object screenSettingsObject = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.GetApplicationData(screenName);
                    if (screenSettingsObject != null)
                    {
                        // A stored object of another type is converted into a
                        // TextReportScreenSettings and written back, so later reads get the typed
                        // object directly.
                        if (!screenSettingsObject.GetType().Equals(typeof(TextReportScreenSettings)))
                        {
                            m_screenSettings.UpdateScreenSettingsObject(screenSettingsObject);
                            PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetApplicationData(screenName, m_screenSettings);
                        }
                        else
                        {
                            m_screenSettings = (TextReportScreenSettings)screenSettingsObject;
                        }
                    }
                    // The column list is rebuilt from the new settings. Then the changed-columns
                    // property is given the same list, and its setter only acts when the
                    // references differ.
                    RefreshResultDataColumnList(m_analysisResultsHelper.GetCurrentTermSetting(DisplayMode, m_currentActivePlots));
                    ColumnHeaderChangedDataItems = ColumnHeaderDataItems;
                    RefreshVisibleColumnHeaders();
                }
            }, ThreadOption.UIThread, true, n => n == Key);

            // Handle results data item highlighted with mouse over amplification plot data.
            m_mouseOverGraphDataIndexChangeToken =
                m_eventAggregator.GetEvent<MouseOverGraphDataIndexChangeEvent>().Subscribe(n =>
                {
                    // The chart reports which data is under the mouse; the matching row is
                    // highlighted in the table.
                    HighlightResultDataOnMouseOverGraphDataIndex(n.Value);
                }, ThreadOption.UIThread, true, n => n.Key == Key);

            // Handle select all result data
            m_selectAllResultDataToken =
                m_eventAggregator.GetEvent<SelectAllResultDataItemsCommandEvent>().Subscribe(n =>
                {
                    SelectAllResultDataItems();
                }, ThreadOption.UIThread, true, n => n.Key == Key);

            // Handle normalized target dye changed.
            m_normalizerDyeChangedToken =
            m_eventAggregator.GetEvent<NormalizerDyeChangedEvent>().Subscribe(n =>
            {
                // A new normalizer dye invalidates the selections kept for every plot.
                ClearAllSelectedResultDataSettings();
            }, ThreadOption.UIThread, true, n => n.Key == Key);

            // UnsubscribeEventHandlersEvent
            m_unsubscribeEventHandlersToken =
                m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe(n =>
                {
                    // Runs on the publishing thread, so the table and model handlers are detached
                    // before Publish returns. It calls UnsubscribeEvents, not the aggregator
                    // cleanup, so these subscriptions stay active.
                    UnsubscribeEvents();
                }, ThreadOption.PublisherThread, true, n => n == Key);

            // Toggle Selected Experiment mode
            m_toggleSelectedExperimentModeEventToken =
                m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Subscribe(n =>
                {
                    // The flag is stored before the early return, so a later refresh still uses
                    // it. The filter also requires a multiple experiments model.
                    ShowSelectedExperimentDataOnly = n.Value;

                    if (m_displayMode == ResultDataDisplayMode.AnaysisResult && m_currentActivePlots == Plots.TabularResult)
                    {
                        return;
                    }


                    // When no plate has been chosen, the highest-indexed plate that is not
                    // filtered is picked. Example: with three plates and plate 2 filtered, plate 1
                    // is picked. If every plate is filtered, the index stays -1.
                    if (SelectedPlateIndex == -1)
                    {
                        for (int iplate = m_multiPlateRunScreenSetModel.PlateCount - 1; iplate >= 0; iplate--)
                        {
                            if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(iplate))
                            {
                                SelectedPlateIndex = iplate;
                                break;
                            }
                        }
                    }


                    // The stored selections are cleared before the refresh.
                    // IsResultDataItemSelected then treats every new row as selected.
                    ClearAllSelectedResultDataSettings();
                    RefreshResultDataTable(true);
                }, ThreadOption.UIThread, true, n => n.Key == Key && IsMultipleExperimentsType);

            // Toggle Plate index changed mode
            m_plateIndexChangedEventToken = m_eventAggregator.GetEvent<PlateIndexChangedEvent>().Subscribe(n =>
            {
                // The index is always recorded, but the table is rebuilt only when the table shows
                // just the selected experiment.
                SelectedPlateIndex = n.Value;
                if (ShowSelectedExperimentDataOnly)
                {
                    if (m_displayMode == ResultDataDisplayMode.AnaysisResult && m_currentActivePlots == Plots.TabularResult)
                    {
                        return;
                    }

                    ClearAllSelectedResultDataSettings();
                    RefreshResultDataTable(true);
                }
            }, ThreadOption.UIThread, true, n => n.Key == Key && IsMultipleExperimentsType);

            //Handle Export data to excel when changeing the experiment tab
            m_sendToExcelToken = m_eventAggregator.GetEvent<SendToExcelEvent>().Subscribe(n =>
            {
                    // Item1 is the key; Item2 to Item5 map in order to all columns, rows shown,
                    // file name and plot by target.
                    ExportDataToExcelFile(n.Item2, n.Item3, n.Item4,n.Item5);
               
            }, ThreadOption.UIThread, true, n => n.Item1 == Key);

            m_meltCurveSettingsChangedToken = m_eventAggregator.GetEvent<MeltCurveSettingsChangedEvent>().Subscribe(n =>
                {
                    try
                    {
                        // Only changes for this plate's index and the four peak-related properties
                        // re-notify the rows, so the bound cells read their values again. Any
                        // exception here is ignored.
                        if (n.Value.Item1 == PlateIndex)
                        {
                            if (n.Value.Item2 == MeltCurveSettingsProperty.EnableMinPeakHeight ||
                                n.Value.Item2 == MeltCurveSettingsProperty.MaxNumberOfTmProducts||
                                n.Value.Item2 == MeltCurveSettingsProperty.MinPeakHeight||
                                n.Value.Item2 == MeltCurveSettingsProperty.MinPeakHeightMinusRn)
                            {
                                RaisePropertyChanged(() => ResultDataRowItems);
                            }
                        }
                    }
                    catch
                    {
                    }
                }, ThreadOption.UIThread, true, n => n.Key == Key);

            m_updateHRMManualCallPropertyToken = m_eventAggregator.GetEvent<UpdateHRMManualCallPropertyChangedEvent>().Subscribe(n =>
            {
                // Re-notifies the bound rows so the manual call cells are read again; the payload
                // is the key itself.
                RaisePropertyChanged(() => ResultDataRowItems);
            }, ThreadOption.UIThread, true, n => n == Key);

            // A call made from a chart's menu goes to the checked wells of the table.
            m_updateHRMManualCallToken = m_eventAggregator.GetEvent<UpdateHRMManualCallEvent>().Subscribe(n =>
            {
                // The enables are recomputed first, so EnableClearCheckedItems reflects the
                // current checks. A chart call is applied only when it targets all checked items
                // and at least one row is checked.
                UpdateManualCallItemsEnabled();
                if (n.Value.IsApplyToAllCheckedItems && EnableClearCheckedItems)
                {
                    SelectHRMManualCall(n.Value.AlleleGroup);
                }
            }, ThreadOption.UIThread, true, n => n.Key == Key);

            m_alleleDiscriminationChangedToken = m_eventAggregator.GetEvent<AlleleDiscriminationChangedEvent>().Subscribe(n =>
                {
                    // Only changes to the allele group names, the excluded data point or
                    // GenotypeCallNone re-notify the rows.
                    if (n.Value.Item2 == AlleleDiscriminationSettingsProperty.AlleleAGroupName ||
                        n.Value.Item2 == AlleleDiscriminationSettingsProperty.AlleleBGroupName ||
                        n.Value.Item2 == AlleleDiscriminationSettingsProperty.AlleleBothGroupName ||
                        n.Value.Item2 == AlleleDiscriminationSettingsProperty.SetExcludedDataPoint ||
                        n.Value.Item2 == AlleleDiscriminationSettingsProperty.GenotypeCallNone)
                    {
                        RaisePropertyChanged(() => ResultDataRowItems);
                    }
                }, ThreadOption.UIThread, true, n => n.Key == Key);

            m_updatePopulationDistributionResultToken = m_eventAggregator.GetEvent<UpdatePopulationDistributionResultEvent>().Subscribe(n =>
            {
                RaisePropertyChanged(() => ResultDataRowItems);
            }, ThreadOption.UIThread, true, n => n.Key == Key);


            m_analysisModeChangedEventToken = m_eventAggregator.GetEvent<AnalysisModeChangedEvent>().Subscribe(n =>
            {
                // The new mode is pushed to the helper, if one exists, and to every row before the
                // rows are re-notified. ResultDataRowItems starts as an empty list, so the loop is
                // safe before the first fill.
                m_analysisMode = n.Value.Item2;
                if (m_analysisResultsHelper != null)
                {
                    m_analysisResultsHelper.AnalysisMode = m_analysisMode;
                }
                for (int resultDataItemIndex = 0; resultDataItemIndex < ResultDataRowItems.Count; resultDataItemIndex++)
                {
                    ResultDataRowItems[resultDataItemIndex].AnalysisMode = m_analysisMode;
                }
                RaisePropertyChanged(() => ResultDataRowItems);
            }, ThreadOption.UIThread, true, n => n.Key == Key);


            // Importing a plate setup, saving after a run and converting the experiment type all
            // rebuild the table through the same full reset.
            m_updateImportedPlateSetupToken = m_eventAggregator.GetEvent<UpdateImportedPlateSetupEvent>().Subscribe(n =>
            {
                PostUpdateForNewMultiPlateRunScreenSetModel();
            }, ThreadOption.UIThread, true, n => n == Key);

            m_savePostRunExperimtToken = m_eventAggregator.GetEvent<SavePostRunExperimentCompletedEvent>().Subscribe(n =>
            {
                PostUpdateForNewMultiPlateRunScreenSetModel();
            }, ThreadOption.UIThread, true, n => n == Key);

            m_updateConvertedExperimentTypeToken = m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Subscribe(n =>
            {
                PostUpdateForNewMultiPlateRunScreenSetModel();
            }, ThreadOption.UIThread, true, n => n.Key == Key);
        }


        #region Event Helpers
        /// <summary>
        /// Runs the base cleanup, then releases every token this class subscribes with and nulls
        /// it, so a second call skips them all. The screen settings are cleaned up even when there
        /// is no aggregator.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            if (m_eventAggregator != null)
            {
                // Unsubscribe from events.
                if (m_activePlotsChangedToken != null)
                {
                    m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Unsubscribe(m_activePlotsChangedToken);
                    m_activePlotsChangedToken = null;
                }

                if (m_experimentRunStopToken != null)
                {
                    m_eventAggregator.GetEvent<Infrastructure.ExperimentRunStopEvent>().Unsubscribe(m_experimentRunStopToken);
                    m_experimentRunStopToken = null;
                }

                if (m_relativeQuantityChangedToken != null)
                {
                    m_eventAggregator.GetEvent<RelativeQuantityChangedEvent>().Unsubscribe(m_relativeQuantityChangedToken);
                    m_relativeQuantityChangedToken = null;
                }

                if (m_columnOptionChangedToken != null)
                {
                    m_eventAggregator.GetEvent<ColumnOptionChangedEvent>().Unsubscribe(m_columnOptionChangedToken);
                    m_columnOptionChangedToken = null;
                }

                if (m_mouseOverGraphDataIndexChangeToken != null)
                {
                    m_eventAggregator.GetEvent<MouseOverGraphDataIndexChangeEvent>().Unsubscribe(m_mouseOverGraphDataIndexChangeToken);
                    m_mouseOverGraphDataIndexChangeToken = null;
                }

                if (m_selectAllResultDataToken != null)
                {
                    m_eventAggregator.GetEvent<SelectAllResultDataItemsCommandEvent>().Unsubscribe(m_selectAllResultDataToken);
                    m_selectAllResultDataToken = null;
                }

                
                if (m_normalizerDyeChangedToken != null)
                {
                    m_eventAggregator.GetEvent<NormalizerDyeChangedEvent>().Unsubscribe(m_normalizerDyeChangedToken);
                    m_normalizerDyeChangedToken = null;
                }
                
                if (m_unsubscribeEventHandlersToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersToken);
                    m_unsubscribeEventHandlersToken = null;
                }

                if(m_analysisResultData != null)
                {
                    m_eventAggregator.GetEvent<GetAnalysisResultDataEvent>().Unsubscribe(m_analysisResultData);
                    m_analysisResultData = null;
                }

                if (m_toggleSelectedExperimentModeEventToken != null)
                {
                    m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Unsubscribe(m_toggleSelectedExperimentModeEventToken);
                    m_toggleSelectedExperimentModeEventToken = null;
                }

                // Handle Plate index changed mode
                if (m_plateIndexChangedEventToken != null)
                {
                    m_eventAggregator.GetEvent<PlateIndexChangedEvent>().Unsubscribe(m_plateIndexChangedEventToken);
                    m_plateIndexChangedEventToken = null;
                }

                if (m_meltCurveSettingsChangedToken != null)
                {
                    m_eventAggregator.GetEvent<MeltCurveSettingsChangedEvent>().Unsubscribe(m_meltCurveSettingsChangedToken);
                    m_meltCurveSettingsChangedToken = null;
                }
                
                if (m_sendToExcelToken != null)
                {
                    m_eventAggregator.GetEvent<SendToExcelEvent>().Unsubscribe(m_sendToExcelToken);
                    m_sendToExcelToken = null;
                }

                if (m_updateHRMManualCallPropertyToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateHRMManualCallPropertyChangedEvent>().Unsubscribe(m_updateHRMManualCallPropertyToken);
                    m_updateHRMManualCallPropertyToken = null;
                }

                if (m_updateHRMManualCallToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateHRMManualCallEvent>().Unsubscribe(m_updateHRMManualCallToken);
                    m_updateHRMManualCallToken = null;
                }

                if (m_alleleDiscriminationChangedToken != null)
                {
                    m_eventAggregator.GetEvent<AlleleDiscriminationChangedEvent>().Unsubscribe(m_alleleDiscriminationChangedToken);
                    m_alleleDiscriminationChangedToken = null;
                }

                if(m_analysisModeChangedEventToken != null)
                {
                    m_eventAggregator.GetEvent<AnalysisModeChangedEvent>().Unsubscribe(m_analysisModeChangedEventToken);
                    m_analysisModeChangedEventToken = null;
                }

                if (m_updateImportedPlateSetupToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateImportedPlateSetupEvent>().Unsubscribe(m_updateImportedPlateSetupToken);
                    m_updateImportedPlateSetupToken = null;
                }

                if (m_savePostRunExperimtToken != null)
                {
                    m_eventAggregator.GetEvent<SavePostRunExperimentCompletedEvent>().Unsubscribe(m_savePostRunExperimtToken);
                    m_savePostRunExperimtToken = null;
                }

                if (m_updateConvertedExperimentTypeToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Unsubscribe(m_updateConvertedExperimentTypeToken);
                    m_updateConvertedExperimentTypeToken = null;
                }

                if (m_updatePopulationDistributionResultToken != null)
                {
                    m_eventAggregator.GetEvent<UpdatePopulationDistributionResultEvent>().Unsubscribe(m_updatePopulationDistributionResultToken);
                    m_updatePopulationDistributionResultToken = null;
                }
            }

            // The shared settings object is cleaned up and dropped here;
            // PostUpdateForNewMultiPlateRunScreenSetModel creates or adopts a new one.
            if (m_screenSettings != null)
            {
                m_screenSettings.CleanUp();
                m_screenSettings = null;
            }
        }

        /// <summary>
        /// Rebuilds everything for the current multi-plate model. The order matters: the old table
        /// is cleared and every handler detached before new ones are attached, so calling this
        /// again does not attach handlers twice. The plate index is settled before the helper is
        /// built, because the helper is built from PlateIndex.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            ClearResultTable();
            // Setting this to false publishes ResultTableSelectionStateChangedEvent only if it was
            // true.
            IsAllResultDataSelected = false;
            UnsubscribeEvents();
            

            // Disable all child controls while doing calculations and filling controls.
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > 0)
            {
                // A single-experiment model always uses plate 0. A multiple experiments model
                // keeps its index unless it is out of range, in which case the highest unfiltered
                // plate is taken. Example: two plates, index 3, none filtered, gives index 1.
                if (!IsMultipleExperimentsType)
                {
                    m_plateIndex = 0;
                }
                else if(m_plateIndex >= m_multiPlateRunScreenSetModel.PlateCount)
                {
                    for (int iplate = m_multiPlateRunScreenSetModel.PlateCount - 1; iplate >= 0; iplate--)
                    {
                        if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(iplate))
                        {
                            m_plateIndex = iplate;
                            break;
                        }
                    }
                    SelectedPlateIndex = m_plateIndex;
                }

                // The helper carries the model, the settled plate index and the current analysis
                // mode, and later handlers rely on it.
                m_analysisResultsHelper = new AnalysisResultsHelper(m_multiPlateRunScreenSetModel, PlateIndex, m_analysisMode);
                m_termSettings = m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings;
                if (m_termSettings != null)
                {
                    // Term setting changes refresh the table through TermSettings_PropertyChanged.
                    // UnsubscribeEvents detaches this handler from the same object.
                    m_termSettings.PropertyChanged += TermSettings_PropertyChanged;
                }

                m_currentAnalysisTerm = m_analysisResultsHelper.GetCurrentTermSetting(DisplayMode, m_currentActivePlots);

                // Subscribe to filter changed event to keep it up to date.
                m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged += FilterModel_OnFilterChange;

                // A single-experiment model has its old settings cleaned up here. A multiple
                // experiments model keeps the old object until it is replaced below.
                if (m_screenSettings != null && (!this.IsMultipleExperimentsType || (this.IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount<1)))
                {
                    m_screenSettings.CleanUp();
                    m_screenSettings = null;
                }
                // With several plates the selections stored for every plot are cleared, so the
                // first fill selects every row.
                if (this.IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 1)
                {
                    ClearAllSelectedResultDataSettings();
                }

                // Letus check if any screen settings exists in PlateRunScreenSetModel.
                string screenName = Plots.AmpPlots.ToString();
                // The enum name is not empty, so this block runs whenever the model has plates.
                if (!String.IsNullOrEmpty(screenName))
                {
                    m_screenSettings = new TextReportScreenSettings();
                    object screenSettingsObject = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.GetApplicationData(screenName.ToString());
                    // When nothing is stored, defaults are built from the main report columns for
                    // the protocol types, the current term and the replicate usage, and then
                    // stored under the screen name.
                    if (screenSettingsObject == null)
                    {
                        m_screenSettings.ScreenName = screenName;

                        ColumnHeaderDataProvider columnsProvider = new ColumnHeaderDataProvider(MultiPlateRunScreenSetModel, MultiPlateRunScreenSetModel.GetPlateIndex(PlateRunScreenSetModel.Name));
                        bool useReplicates = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates;

                        // Set the default screen settings based on the analysis type selected
                        var columnHeaders = columnsProvider.GetMainReportColumnHeaderList(
                            PlateRunScreenSetModel.OriginalProtocolType,
                            PlateRunScreenSetModel.CurrentProtocolType,
                            m_analysisResultsHelper.GetCurrentTermSetting(DisplayMode, m_currentActivePlots),
                            useReplicates,
                            typeof(AnalysisResultDataRowItem));
                        m_screenSettings.SetDefault(columnHeaders);

                        // Set the default for the order of items
                        m_screenSettings.SetDefaulMainReportColumnsOrder(m_currentAnalysisTerm, (columnHeaders.Select(p => p.PropertyField).ToArray()));
                        PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetApplicationData(m_screenSettings.ScreenName, m_screenSettings);
                    }
                    else
                    {
                        // A stored object of another type is converted and written back; a typed
                        // one is adopted as is, so changes made here are shared with anything else
                        // holding it.
                        if (!screenSettingsObject.GetType().Equals(typeof(TextReportScreenSettings)))
                        {
                            m_screenSettings.UpdateScreenSettingsObject(screenSettingsObject);
                            PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetApplicationData(screenName, m_screenSettings);
                        }
                        else
                        {
                            m_screenSettings = screenSettingsObject as TextReportScreenSettings;
                        }
                    }

                    if (IsMultipleExperimentsType)
                    {
                        // A multiple experiments model starts with no stored selection, so
                        // IsResultDataItemSelected marks every row as selected.
                        m_screenSettings.SelectedResultData.Clear();
                    }

                    // The refresh runs asynchronously; the handlers below are attached before it
                    // completes.
                    RefreshResultDataTable(true);
                }


                // Subscribe to result change event to keep it up to date.
                if (m_multiPlateRunScreenSetModel.AnalysisModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
                {
                    m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResultChanged += PlateAnalysis_AnalysisResultChanged;
                }

                // Subscribe for Replicate usage changed event.
                if (PlateRunScreenSetModel != null && PlateRunScreenSetModel.AnalysisScreenModel != null && PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null)
                {
                    PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged += AnalysisCriteria_ReplicateUsageChanged;

                    // The table offers the manual call items for an HRM plate only, as the charts' menu does.
                    ShowHRMManualCall = PlateRunScreenSetModel.CurrentProtocolType == ProtocolType.HRM
                        && PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.HRMManualCallData != null
                        && ApplicationConfigurations.EnableHRMFeature;
                    // Labels and the change handler are set up only when the manual call items are
                    // shown. UnsubscribeEvents removes the handler under a looser condition, and
                    // removing a delegate that was never added has no effect.
                    if (ShowHRMManualCall)
                    {
                        PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.HRMManualCallData.HRMManualDataChanged += HRMManualDataChanged;
                        InitializeHRMManualCallLabels();
                    }
                }

                // Subscribe for Selection changed event for when well selection change in plate setup.
                if (PlateRunScreenSetModel != null && PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection != null)
                {
                    // A well selection change in plate setup clears the stored selections and
                    // rebuilds the table.
                    PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged += ShallowPlateSelection_SelectionChanged;
                }


            }// End of if (m_multiPlateRunScreenSetModel != null)
        }

        /// <summary>
        /// Empties the row, selection and export lists and stops the refresh worker. It then
        /// detaches every model handler that PostUpdateForNewMultiPlateRunScreenSetModel attaches.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (ResultDataRowItems != null)
            {
                ResultDataRowItems.Clear();
                RaisePropertyChanged(() => ResultDataRowItems);
            }
            if (SelectedResultDataRowItems != null)
            {
                SelectedResultDataRowItems.Clear();
                RaisePropertyChanged(() => SelectedResultDataRowItems);
            }
            if (ResultDataRowItemsForExport != null)
                ResultDataRowItemsForExport.Clear();
            if (m_refreshResultDataWorker != null)
            {
                // CancelAsync only sets a flag the worker loop does not read. Emptying the queue
                // under its lock is what ends the loop after the refresh in progress.
                m_refreshResultDataWorker.CancelAsync();
                m_refreshResultDataWorker.DoWork -= RefreshResultDataWorker_DoWork;
                m_refreshResultDataWorker.RunWorkerCompleted -= RefreshResultDataWorker_RunWorkerCompleted;
                m_refreshResultDataWorker.Dispose();
                m_refreshResultDataWorker = null;
                lock (m_refreshResultDataQueue)
                {
                    m_refreshResultDataQueue.Clear();
                }
            }
            if (m_termSettings != null)
            {
                m_termSettings.PropertyChanged -= TermSettings_PropertyChanged;
            }
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel != null)
            {
                if (m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
                    m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= FilterModel_OnFilterChange;
                if (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
                    m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResultChanged -= PlateAnalysis_AnalysisResultChanged;
            }

            // Unsubscribe for Replicate usage changed event.
            if (PlateRunScreenSetModel != null)
            {
                if (PlateRunScreenSetModel.AnalysisScreenModel != null && PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null)
                {
                    PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged -= AnalysisCriteria_ReplicateUsageChanged;

                    // Detaching a handler that was never attached has no effect, so this check
                    // need not repeat the HRM protocol test used when attaching.
                    if (ApplicationConfigurations.EnableHRMFeature && PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.HRMManualCallData != null)
                    {
                        PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.HRMManualCallData.HRMManualDataChanged -= HRMManualDataChanged;
                    }
                }
                // Unsubscribe for Selection changed event for when well selection change in plate setup.
                if (PlateRunScreenSetModel.PlateSetupScreenModel != null && PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection != null)
                {
                    PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged -= ShallowPlateSelection_SelectionChanged;
                }
            }
        }
        #endregion Event Helpers
        #endregion Inherited

        #region Properties
        /// <summary>
        /// No change notification is raised. FillResultData passes this index when only the
        /// selected experiment's data is shown.
        /// </summary>
        public int SelectedPlateIndex
        {
            get
            {
                return m_selectedPlateIndex;
            }
            set
            {
                m_selectedPlateIndex = value;
            }
        }

        /// <summary>
        /// Set by the selected experiment toggle and passed to the row generator in FillResultData.
        /// </summary>
        public bool ShowSelectedExperimentDataOnly { get; set; }

        /// <summary>
        /// Command invoked when selectionchanged happened in text report. Required for capturing keyboard events as well.
        /// </summary>
        public ICommand SelectionChangedCommand { get; private set; }

        private bool m_canFreeze = true;

        /// <summary>
        /// RsultDataDisplay mode to control the screen type
        /// </summary>
        public ResultDataDisplayMode DisplayMode
        {
            // Changing the mode recomputes the current term through the helper, which must already
            // exist. No change notification is raised.
            get { return m_displayMode; }
            set
            {
                if (m_displayMode == value)
                {
                    return;
                }
                m_displayMode = value;
                m_currentAnalysisTerm = m_analysisResultsHelper.GetCurrentTermSetting(value, m_currentActivePlots);
            }
        }

        private bool m_isSortColumnAscending = true;

        /// <summary>
        /// Property to represent the column header data collection.
        /// </summary>
        public List<ColumnHeaderDataItem> ColumnHeaderDataItems
        {
            // Compares references only, so mutating the same list in place raises nothing.
            get { return m_columnHeaderDataItems; }
            set
            {
                if (m_columnHeaderDataItems == value)
                {
                    return;
                }
                m_columnHeaderDataItems = value;
                RaisePropertyChanged(() => ColumnHeaderDataItems);
            }
        }

        public List<ColumnHeaderDataItem> ColumnHeaderChangedDataItems
        {
            // Setting this also sets ColumnHeaderDataItems to the same list and then rebuilds the
            // column list. If the helper returns a different sequence, ColumnHeaderDataItems is
            // replaced again with a rearranged list, and the two properties then hold different
            // lists.
            get { return m_columnHeaderChangedDataItems; }
            set
            {
                if (m_columnHeaderChangedDataItems == value)
                {
                    return;
                }
                m_columnHeaderChangedDataItems = value;
                ColumnHeaderDataItems = m_columnHeaderChangedDataItems;
                RaisePropertyChanged(() => ColumnHeaderChangedDataItems);
                RaisePropertyChanged(() => ColumnHeaderDataItems);

                // Refresh result data table.
                RefreshResultDataColumnList(m_analysisResultsHelper.GetCurrentTermSetting(DisplayMode, m_currentActivePlots));
            }
        }

        /// <summary>
        /// property to represent visible columns.
        /// </summary>
        private List<ColumnHeaderDataItem> m_selectedColumnHeaderOrder = new List<ColumnHeaderDataItem>();
        /// <summary>
        /// The setter writes the new list into the screen settings, which must not be null.
        /// RefreshSelectedColumnHeaderOrder changes the list in place instead.
        /// </summary>
        public List<ColumnHeaderDataItem> SelectedColumnHeaderOrder
        {
            get
            {
                return m_selectedColumnHeaderOrder;
            }
            set
            {
                if (m_selectedColumnHeaderOrder == value)
                {
                    return;
                }
                m_selectedColumnHeaderOrder = value;
                // The settings now hold the same list object, so later in-place edits to this
                // property are seen through the settings too.
                m_screenSettings.SelectedColumnHeaderWithOrder = m_selectedColumnHeaderOrder;
                RaisePropertyChanged(() => SelectedColumnHeaderOrder);
            }
        }

        /// <summary>
        /// Properety to represent result data row item collection.
        /// </summary>
        private List<IResultDataRowItem> m_resultDataRowItems = new List<IResultDataRowItem>();
        /// <summary>
        /// FillResultData replaces this list. Other members clear or edit it in place and raise the
        /// notification themselves.
        /// </summary>
        public List<IResultDataRowItem> ResultDataRowItems
        {
            get { return m_resultDataRowItems; }
            set
            {
                if (m_resultDataRowItems == value)
                {
                    return;
                }
                m_resultDataRowItems = value;
                RaisePropertyChanged(() => ResultDataRowItems);
            }
        }

        /// <summary>
        /// property to represent result data row item collection.
        /// </summary>
        private List<IResultDataRowItem> m_selectedResultDataItems = new List<IResultDataRowItem>();
        public List<IResultDataRowItem> SelectedResultDataRowItems
        {
            get { return m_selectedResultDataItems; }
            set
            {
                if (m_selectedResultDataItems == value)
                {
                    return;
                }
                m_selectedResultDataItems = value;
                RaisePropertyChanged(() => SelectedResultDataRowItems);
            }
        }

        /// <summary>
        /// Property to represent sort column name.
        /// </summary>
        public string SortColumnName
        {
            // The name is also written into the screen settings, which must not be null.
            get { return m_sortColumnName; }
            set
            {
                if (m_sortColumnName == value)
                {
                    return;
                }
                m_sortColumnName = value;
                m_screenSettings.SortColumnName = m_sortColumnName;
                RaisePropertyChanged(() => SortColumnName);
            }
        }

        /// <summary>
        /// Property to represent whether to freeze columns or not.
        /// </summary>
        public bool CanFreeze
        {
            // Raises the notification even when the value is unchanged.
            get
            {
                return m_canFreeze;
            }
            set
            {
                m_canFreeze = value;

                RaisePropertyChanged(() => CanFreeze);
            }
        }

        /// <summary>
        /// Property to represent whether sort direction is ascending or not.
        /// </summary>
        public bool IsSortColumnAscending
        {
            get { return m_isSortColumnAscending; }
            // The direction is kept in the screen settings. DoRefreshResultDataTable resets it to
            // ascending when it finds the sort column.
            set
            {
                if (m_isSortColumnAscending == value)
                {
                    return;
                }
                m_isSortColumnAscending = value;
                m_screenSettings.ColumnSortOrderAscending = m_isSortColumnAscending;
                RaisePropertyChanged(() => IsSortColumnAscending);
            }
        }

        /// <summary>
        /// Property to represent highlighted result data (row item).
        /// </summary>
        private IResultDataRowItem m_highlightedResultData = null;
        public IResultDataRowItem HighlightedResultDataRowItem
        {
            get { return m_highlightedResultData; }
            set
            {
                if (m_highlightedResultData == value)
                {
                    return;
                }
                m_highlightedResultData = value;
                RaisePropertyChanged(() => HighlightedResultDataRowItem);
            }
        }

        /// <summary> 
        /// Property to represent whether all result data is selected or not.
        /// </summary>
        public bool IsAllResultDataSelected
        {
            get { return m_isAllResultDataSelected; }
            // No PropertyChanged is raised. A change is published as
            // ResultTableSelectionStateChangedEvent with the Key instead.
            set
            {
                if (m_isAllResultDataSelected == value)
                {
                    return;
                }
                m_isAllResultDataSelected = value;

                // Let us publish the data.
                if (m_eventAggregator != null)
                {
                    m_eventAggregator.GetEvent<ResultTableSelectionStateChangedEvent>().Publish(new KeyValuePair<string, bool>(Key, m_isAllResultDataSelected));
                }
            }
        }

        /// <summary>
        /// Property to represent selected column index.
        /// </summary>
        public int SelectedColumnIndex
        {
            get { return m_selectedColumnIndex; }
            set
            {
                if (m_selectedColumnIndex == value)
                {
                    return;
                }
                m_selectedColumnIndex = value;
                RaisePropertyChanged(() => SelectedColumnIndex);
            }
        }

        /// <summary>
        /// Gets or sets the freeze columns command.
        /// </summary>
        /// <value>The freeze columns command.</value>
        public ICommand FreezeColumnsCommand { get; private set; }

        /// <summary>
        /// Gets or sets the unfreeze columns command.
        /// </summary>
        /// <value>The unfreeze columns command.</value>
        public ICommand UnfreezeColumnsCommand { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether freeze columns is selected.
        /// </summary>
        /// <value><c>true</c> if freeze columns selected; otherwise, <c>false</c>.</value>
        public bool FreezeColumnsSelected
        {
            get
            {
                return m_freezeColumnsSelected;
            }
            set
            {
                if (m_freezeColumnsSelected == value)
                {
                    return;
                }

                m_freezeColumnsSelected = value;
                RaisePropertyChanged(()=>FreezeColumnsSelected);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is freeze.
        /// </summary>
        /// <value><c>true</c> if is freeze; otherwise, <c>false</c>.</value>
        public bool IsFreeze
        {
            get
            {
                return m_isFreeze;
            }
            set
            {
                if (m_isFreeze == value)
                {
                    return;
                }

                // IsUnfreeze is derived from this value, so both notifications are raised
                // together.
                m_isFreeze = value;
                RaisePropertyChanged(()=>IsFreeze);
                RaisePropertyChanged(()=>IsUnfreeze);
            }
        }

        /// <summary>
        /// Gets a value indicating whether is unfreeze.
        /// </summary>
        /// <value><c>true</c> if is unfreeze; otherwise, <c>false</c>.</value>
        public bool IsUnfreeze
        {
            get
            {
                return !IsFreeze;
            }
        }

        /// <summary>
        /// Gets or sets the send to excel command.
        /// </summary>
        /// <value>The send to excel command.</value>
        public ICommand SendToExcelCommand { get; private set; }

        /// <summary>
        /// Gets or sets the uncheck all checked item command.
        /// </summary>
        /// <value>The uncheck all checked item command.</value>
        public ICommand UncheckAllCheckedItemCommand { get; private set; }
        /// <summary>
        /// Gets or sets the select allele command.
        /// </summary>
        /// <value>The select allele command.</value>
        public ICommand SelectAlleleCommand { get; private set; }

        /// <summary>
        /// Gets or sets the check item command.
        /// </summary>
        /// <value>The check item command.</value>
        public ICommand CheckItemCommand { get; private set; }
        /// <summary>
        /// Gets or sets the assign allele command.
        /// </summary>
        /// <value>The assign allele command.</value>
        public ICommand AssignAlleleCommand { get; private set; }

        /// <summary>
        /// Gets or sets the edit manual call settings command.
        /// </summary>
        /// <value>The edit manual call settings command.</value>
        public ICommand EditManualCallSettingsCommand { get; private set; }

        /// <summary>
        /// Gets or sets the action to show edit manual call settings dialog.
        /// </summary>
        /// <value>The show edit manual call settings dialog.</value>
        public Action ShowEditManualCallSettingsDialog { get; set; }


        /// <summary>
        /// Importing Excel Service.
        /// </summary>
        [Import]
        public IExcel ExcelService { get; set; }

        /// <summary>
        /// Same field as the one the active plot event updates; no notification is raised.
        /// </summary>
        public Plots ActivePlot
        {
            get
            {
                return m_currentActivePlots;
            }
            set
            {
                if (m_currentActivePlots == value)
                {
                    return;
                }
                m_currentActivePlots = value;
            }
        }

        /// <summary>
        /// Supplied by the view and called with the column index to freeze up to. It is skipped
        /// when not set.
        /// </summary>
        public Action<int> FreezeColumnAction { get; set; }

        public Action UnfreezeColumnAction { get; set; }

        /// <summary>
        /// Set in PostUpdateForNewMultiPlateRunScreenSetModel from the protocol type, the manual
        /// call data and the feature switch.
        /// </summary>
        public bool ShowHRMManualCall
        {
            get { return m_showHRMManualCall; }
            set
            {
                if(m_showHRMManualCall == value)
                {
                    return;
                }

                m_showHRMManualCall = value;
                RaisePropertyChanged(()=>ShowHRMManualCall);
            }
        }
        public bool IsItemChecked
        {
            get { return m_isItemChecked; }
            set
            {
                if (m_isItemChecked == value)
                {
                    return;
                }

                m_isItemChecked = value;
                RaisePropertyChanged(() => IsItemChecked);
            }
        }

        /// <summary>
        /// Besides the Uncheck all item, this also decides whether a chart call is applied to the
        /// checked rows.
        /// </summary>
        public bool EnableClearCheckedItems
        {
            get { return m_enableClearCheckedItem; }
            set
            {
                if (m_enableClearCheckedItem == value)
                {
                    return;
                }

                m_enableClearCheckedItem = value;
                RaisePropertyChanged(() => EnableClearCheckedItems);
            }
        }

        /// <summary>
        /// True only when an unknown well is selected and a current row exists, because
        /// AssignHRMManualCall writes to the current row.
        /// </summary>
        public bool EnableHRMManualCall
        {
            get { return m_enableHRMManualCall; }
            set
            {
                if (m_enableHRMManualCall == value)
                {
                    return;
                }

                m_enableHRMManualCall= value;
                RaisePropertyChanged(() => EnableHRMManualCall);
            }
        }

        public bool EnableCheckItem
        {
            get { return m_enabledCheckItem; }
            set
            {
                if (m_enabledCheckItem == value)
                {
                    return;
                }

                m_enabledCheckItem = value;
                RaisePropertyChanged(() => EnableCheckItem);
            }
        }

        /// <summary>
        /// Set from the manual call data by InitializeHRMManualCallLabels, both at setup and
        /// whenever that data changes.
        /// </summary>
        public string AlleleALabel
        {
            get { return m_alleleALabel; }
            set
            {
                if( m_alleleALabel == value)
                {
                    return;
                }
                m_alleleALabel = value;
                RaisePropertyChanged(()=>AlleleALabel);
            }
        }

        public string AlleleBLabel
        {
            get { return m_alleleBLabel; }
            set
            {
                if (m_alleleBLabel == value)
                {
                    return;
                }
                m_alleleBLabel = value;
                RaisePropertyChanged(() => AlleleBLabel);
            }
        }

        public string HeteroLabel
        {
            get { return m_heteroLabel; }
            set
            {
                if (m_heteroLabel == value)
                {
                    return;
                }
                m_heteroLabel = value;
                RaisePropertyChanged(() => HeteroLabel);
            }
        }

        /// <summary>
        /// Gets or sets the current selected row item.
        /// </summary>
        /// <value>The current selected row item.</value>
        public IResultDataRowItem CurrentSelectedRowItem { get; set; }

        /// <summary>
        /// Func that shows the message for assigning texts.
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBoxFunc { get; set; }

        /// <summary>
        /// Action to trigger the Get latest result data from UI to underline model result data.
        /// </summary>
        public Action RetrieveDataFromUIAction { get; set; }

        /// <summary>
        /// Property to refresh when the result data collection had changed.
        /// </summary>
        public List<IResultDataRowItem> ResultDataRowItemsForExport
        {
            // The setter does not raise a notification; it only replaces the list the export reads
            // when rowsShown is true.
            get { return m_resultDataRowItemsForExport; }
            set
            {
                if (m_resultDataRowItemsForExport == value)
                {
                    return;
                }
                m_resultDataRowItemsForExport = value;
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Sends the result table of the current plate to one Excel worksheet. With a file name the
        /// workbook stays hidden and is saved to that file as CSV; otherwise Excel is shown.
        /// </summary>
        /// <param name="allColumns">Whether all columns are sent rather than the visible ones.</param>
        /// <param name="rowsShown">Whether only the rows read back from the table are sent.</param>
        /// <param name="fileName">Full path of the file to save, or null.</param>
        /// <param name="plotByTarget">Plot by target option of the report; the table has no plot.</param>
        private void ExportDataToExcelFile(bool allColumns, bool rowsShown, string fileName, bool plotByTarget)
        {
            // Returns silently when there is no Excel service, no helper yet, or no table data.
            if (ExcelService == null || m_analysisResultsHelper == null)
            {
                return;
            }
            // With rowsShown the export gets the rows read back from the UI; otherwise it gets
            // null and the helper uses its own row set.
            object[,] data = m_analysisResultsHelper.GetResultTableData(allColumns, DisplayMode, m_currentActivePlots, PlateIndex,
                rowsShown ? ResultDataRowItemsForExport : null);
            if (data == null)
            {
                return;
            }
            try
            {
                // Exactly one worksheet is announced before the instance is created. The instance
                // is visible only when no file name is given.
                ExcelService.ResetWorkSheetAmount();
                ExcelService.ReportWorkSheetQuantity(1);
                ExcelService.CreateNewInstance(string.IsNullOrEmpty(fileName));
                ExcelService.SendToWorkSheet(new WorkSheetData { Title = LocalizationManager.TabularResults, WorkSheetIndex = 1, Data = data }, false, new List<int>());
                if (!string.IsNullOrEmpty(fileName))
                {
                    // With a file name the sheet is saved as CSV and the instance released.
                    // Without one Excel stays open for the user.
                    ExcelService.Save(fileName, Microsoft.Office.Interop.Excel.XlFileFormat.xlCSV);
                    ExcelService.ReleaseInstance();
                }
            }
            catch (Exception ex)
            {
                // No Excel installed (or Excel failing) is shown to the user.
                OnShowErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// Queues a refresh of the result data table and starts the background worker if idle.
        /// </summary>
        /// <param name="refreshColumnList">Whether to refresh column list or not.</param>
        private void RefreshResultDataTable(bool refreshColumnList)
        {
            // Does nothing unless the plate index is in range and the plate has instrument data. A
            // refresh asked for before that point is dropped, not queued.
            if (PlateIndex < m_multiPlateRunScreenSetModel.PlateCount && m_multiPlateRunScreenSetModel[PlateIndex].PlateRunInstrumentData.HaveData)
            {
                if (m_refreshResultDataWorker == null)
                {
                    m_refreshResultDataWorker = new BackgroundWorker();
                    m_refreshResultDataWorker.WorkerSupportsCancellation = true;
                    m_refreshResultDataWorker.DoWork += RefreshResultDataWorker_DoWork;
                    m_refreshResultDataWorker.RunWorkerCompleted += RefreshResultDataWorker_RunWorkerCompleted;
                }

                // The request is queued under the same lock the worker uses. A busy worker picks
                // it up in its loop, or the completed handler restarts the worker.
                lock (m_refreshResultDataQueue)
                {
                    m_refreshResultDataQueue.Add(refreshColumnList);
                }
                if (!m_refreshResultDataWorker.IsBusy)
                {
                    m_refreshResultDataWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Refreshes the columns, the sort column and the result rows.
        /// </summary>
        /// <param name="refreshColumnList">Whether to refresh column list or not.</param>
        private void DoRefreshResultDataTable(bool refreshColumnList)
        {
            // Runs on the UI thread through the dispatcher. m_isProcessing is set for the whole
            // refresh.
            m_isProcessing = true;
            ColumnHeaderDataItem sortColumn = null;
            AnalysisTerm currentTerm = m_analysisResultsHelper.GetCurrentTermSetting(DisplayMode, m_currentActivePlots);
            // A new term means different columns, so the column list is rebuilt even for a
            // rows-only request.
            if (m_currentResultTableTerm != currentTerm)
            {
                m_currentResultTableTerm = currentTerm;
                refreshColumnList = true;
            }

            // Columns are also rebuilt when none exist yet, for example after ClearResultTable.
            bool refreshColumns = refreshColumnList || m_columnHeaderDataItems.Count == 0;
            if (refreshColumns)
            {
                RefreshResultDataColumnList(currentTerm);
                RefreshVisibleColumnHeaders();
                RefreshSelectedColumnHeaderOrder();
            }

            // Sort on the saved column, otherwise on the replicate column.
            string sortName = string.IsNullOrEmpty(m_sortColumnName) ? LocalizationManager.GetLocalizedString("Replicate") : m_sortColumnName;
            for (int columnIndex = 0; columnIndex < m_columnHeaderDataItems.Count; columnIndex++)
            {
                if (m_columnHeaderDataItems[columnIndex].Name.Contains(sortName))
                {
                    sortColumn = m_columnHeaderDataItems[columnIndex];
                    SortColumnName = m_columnHeaderDataItems[columnIndex].Name;
                    IsSortColumnAscending = true;
                    break;
                }
            }

            // When the saved column is not among the current columns, the search falls back to the
            // Replicate column.
            if (sortColumn == null)
            {
                sortName = LocalizationManager.GetLocalizedString("Replicate");
                for (int columnIndex = 0; columnIndex < m_columnHeaderDataItems.Count; columnIndex++)
                {
                    if (m_columnHeaderDataItems[columnIndex].Name.Contains(sortName))
                    {
                        sortColumn = m_columnHeaderDataItems[columnIndex];
                        SortColumnName = m_columnHeaderDataItems[columnIndex].Name;
                        IsSortColumnAscending = true;
                        break;
                    }
                }
            }

            // Rows are filled after the columns, and the refresh flag tells FillResultData to
            // replace the rows even when they compare equal.
            FillResultData(currentTerm, refreshColumns);
            // Gives the changed-columns property the current list. If it already holds that list
            // nothing happens; otherwise its setter rebuilds the column list once more.
            ColumnHeaderChangedDataItems = m_columnHeaderDataItems;
            m_isProcessing = false;
        }

        /// <summary>
        /// Refreshes the column list for the passed analysis term.
        /// </summary>
        /// <param name="currentTerm">Current analysis term.</param>
        private void RefreshResultDataColumnList(AnalysisTerm currentTerm)
        {
            // A null list from the helper leaves the columns as they are. SequenceEqual compares
            // element by element, so an equal list causes no rearrangement or notification.
            List<ColumnHeaderDataItem> newColumnList = m_analysisResultsHelper.GetNewResultDataColumnList(currentTerm, m_displayMode, m_currentActivePlots, m_screenSettings);
            if (newColumnList == null)
            {
                return;
            }

            if (!ColumnHeaderDataItems.SequenceEqual(newColumnList))
            {
                ColumnHeaderDataItems = RearrangeColumnListHeadersOrder(newColumnList);
            }
        }

        /// <summary>
        /// Refreshes the list of visible column headers.
        /// </summary>
        private void RefreshVisibleColumnHeaders()
        {
            // Rebuilds the visible subset in column order, keeping the same list object.
            if (m_displayColumnHeader.Count() > 0)
            {
                m_displayColumnHeader.Clear();
            }
            foreach (ColumnHeaderDataItem item in ColumnHeaderDataItems)
            {
                if (item.IsVisible)
                {
                    m_displayColumnHeader.Add(item);
                }
            }
        }

        /// <summary>
        /// Arranges the new column headers in the order saved in the screen settings.
        /// </summary>
        /// <param name="newColumnHeaderList">New column header list.</param>
        /// <returns>The arranged column header list.</returns>
        private List<ColumnHeaderDataItem> RearrangeColumnListHeadersOrder(List<ColumnHeaderDataItem> newColumnHeaderList)
        {
            // Builds the new column list in the saved order. A saved column that matches a new one
            // is reused with the new name, made visible and given the new width. Then every saved
            // column is moved back to its saved index.
            List<ColumnHeaderDataItem> savedColumnOrder = m_screenSettings.SelectedColumnHeaderWithOrder;
            if (savedColumnOrder == null)
            {
                return newColumnHeaderList;
            }

            List<ColumnHeaderDataItem> tempReorderColumnList = new List<ColumnHeaderDataItem>();
            for (int index = 0; index < newColumnHeaderList.Count; index++)
            {
                ColumnHeaderDataItem newColumn = newColumnHeaderList[index];
                IEnumerable<ColumnHeaderDataItem> matchingColumns;
                // The Well column is matched by the saved column's Name, all others by
                // PropertyField.
                if (newColumn.PropertyField.Equals(LocalizationManager.Well))
                {
                    matchingColumns = savedColumnOrder.Where(x => x.Name.Equals(newColumn.PropertyField)).Select(x => x);
                }
                else
                {
                    matchingColumns = savedColumnOrder.Where(x => x.PropertyField.Equals(newColumn.PropertyField)).Select(x => x);
                }

                if (matchingColumns != null && matchingColumns.Count() != 0)
                {
                    ColumnHeaderDataItem item = matchingColumns.First();
                    // A saved column is added only once, even when several new columns match it.
                    if (!tempReorderColumnList.Contains(item))
                    {
                        item.Name = newColumn.Name;
                        tempReorderColumnList.Add(item);
                        item.IsVisible = true;

                        double columnWidth;
                        if (item.Name.Equals(LocalizationManager.Well))
                        {
                            // The width comes from the new column list. An empty property field
                            // gives 5, and any width that is not positive becomes 50. Example: a
                            // matched width of 0 ends up as 50, while 5 is kept.
                            columnWidth = !string.IsNullOrEmpty(item.PropertyField)
                                ? newColumnHeaderList.Where(x => x.PropertyField.Equals(item.Name)).Select(x => x.ColumnWidth).First()
                                : 5d;
                        }
                        else
                        {
                            columnWidth = !string.IsNullOrEmpty(item.PropertyField)
                                ? newColumnHeaderList.Where(x => x.PropertyField.Equals(item.PropertyField)).Select(x => x.ColumnWidth).First()
                                : 5d;
                        }
                        item.ColumnWidth = columnWidth > 0d ? columnWidth : 50d;
                    }
                }
                else
                {
                    // An unmatched column is filled with the first column of the new list whose
                    // name is not yet taken, searched from the start of that list.
                    ColumnHeaderDataItem newItem = newColumnHeaderList.FirstOrDefault(p => !tempReorderColumnList.Select(x => x.Name).Contains(p.Name));
                    tempReorderColumnList.Add(newItem);
                }
            }

            // Put the saved columns back at their saved positions.
            foreach (ColumnHeaderDataItem column in savedColumnOrder)
            {
                if (tempReorderColumnList.Contains(column))
                {
                    int columnIndex = savedColumnOrder.IndexOf(column);
                    if (columnIndex >= 0 && columnIndex < tempReorderColumnList.Count)
                    {
                        tempReorderColumnList.Remove(column);
                        tempReorderColumnList.Insert(columnIndex, column);
                    }
                }
            }
            return tempReorderColumnList;
        }

        /// <summary>
        /// Generates the result rows and updates the table and the selection.
        /// </summary>
        /// <param name="term">Analysis term.</param>
        /// <param name="refreshColumnHeaders">Whether the column headers were refreshed.</param>
        private void FillResultData(AnalysisTerm term, bool refreshColumnHeaders)
        {
            // Generates the rows for the active plot, keeps those the helper's filter accepts and
            // numbers them. It then decides whether the table and selection must be replaced or
            // only re-notified.
            AnalysisResultDataProvider dataProvider = new AnalysisResultDataProvider();
            dataProvider.Model = MultiPlateRunScreenSetModel;
            dataProvider.AnalysisTerm = m_analysisResultsHelper.GetCurrentTermSetting(DisplayMode, m_currentActivePlots);
            dataProvider.AnalysisMode = m_analysisMode;
            List<IResultDataRowItem> rows = dataProvider.GenerateMainTextReportRowItems(m_currentActivePlots, ShowSelectedExperimentDataOnly, SelectedPlateIndex);

            List<IResultDataRowItem> filteredRows = new List<IResultDataRowItem>();
            // In Target mode, IDs count from 0 for each target on each plate. Otherwise they count
            // up through a run of rows from the same plate and start again at 0 when the plate
            // changes.
            int rowId = 0;
            List<Tuple<string, int>> targetRowIds = new List<Tuple<string, int>>();
            for (int index = 0; index < rows.Count; index++)
            {
                IResultDataRowItem row = rows[index];
                if (!m_analysisResultsHelper.FilterResultData(row))
                {
                    continue;
                }

                // The lookup matches Item2 against the row's PlateIndex, which is what is stored
                // in Item2 for each target seen.
                if (dataProvider.AnalysisMode == AnalysisMode.Target
                    && targetRowIds.Any(x => x.Item1.Equals(row.Target) && x.Item2.Equals(row.PlateIndex)))
                {
                    rowId = filteredRows.Where(x => x.Target.Equals(row.Target) && x.PlateIndex.Equals(row.PlateIndex))
                        .OrderByDescending(x => x.ID)
                        .Select(x => x.ID)
                        .FirstOrDefault();
                    // Example: targets T1, T2, T1 on one plate get IDs 0, 0 and 1.
                    rowId++;
                    row.ID = rowId;
                    targetRowIds.Add(new Tuple<string, int>(row.Target, row.PlateIndex));
                }
                else if (dataProvider.AnalysisMode != AnalysisMode.Target && index > 0 && row.PlateIndex == rows[index - 1].PlateIndex)
                {
                    row.ID = rowId;
                    rowId++;
                }
                else
                {
                    rowId = 0;
                    row.ID = rowId;
                    if (dataProvider.AnalysisMode == AnalysisMode.Target)
                    {
                        targetRowIds.Add(new Tuple<string, int>(row.Target, row.PlateIndex));
                    }
                    rowId++;
                }
                filteredRows.Add(row);
            }

            // A different row count invalidates the stored selection, so the rows computed below
            // all count as selected.
            if (ResultDataRowItems.Count != filteredRows.Count && m_screenSettings != null && m_screenSettings.SelectedResultData != null)
            {
                m_screenSettings.SelectedResultData.Clear();
            }

            bool rowsChanged = refreshColumnHeaders || ResultDataRowItems.Count != filteredRows.Count;
            if (ResultDataRowItems.Count == filteredRows.Count)
            {
                for (int rowIndex = 0; rowIndex < filteredRows.Count; rowIndex++)
                {
                    // Any row that differs from the current one at the same position marks the
                    // table as changed and drops the stored selection.
                    if (!ResultDataRowItems[rowIndex].Equals(filteredRows[rowIndex]))
                    {
                        rowsChanged = true;
                        if (m_screenSettings != null && m_screenSettings.SelectedResultData != null)
                        {
                            m_screenSettings.SelectedResultData.Clear();
                        }
                        break;
                    }
                }
            }

            // Checked after any clearing above: an empty stored selection marks every row as
            // selected.
            List<IResultDataRowItem> selectedRows = new List<IResultDataRowItem>();
            for (int rowIndex = 0; rowIndex < filteredRows.Count; rowIndex++)
            {
                if (IsResultDataItemSelected(filteredRows[rowIndex]))
                {
                    selectedRows.Add(filteredRows[rowIndex]);
                }
            }

            // The lists are swapped with publishing suppressed. RefreshSelectedResultDataItems
            // then selects all rows if none were selected and publishes once.
            if (rowsChanged)
            {
                m_bypassResultDataSelectionChangedEvent = true;
                ResultDataRowItems = filteredRows;
                SelectedResultDataRowItems = selectedRows;
                m_bypassResultDataSelectionChangedEvent = false;
                RefreshSelectedResultDataItems();
                return;
            }

            // Unchanged rows are only re-notified so their values are read again; the selection is
            // left alone.
            RaisePropertyChanged(() => ResultDataRowItems);
        }

        /// <summary>
        /// Builds the column headers for the analysis result data of the passed plot.
        /// </summary>
        /// <param name="plotType">Plot type.</param>
        /// <returns>The column header collection.</returns>
        private ObservableCollection<IColumnHeaderDataItem> FillColumnsResultData(Plots plotType)
        {
            // Builds the columns for GetAnalysisResultDataEvent. The term comes from the active
            // plot, while plotType only decides the TabularResult visibility pass. The provider's
            // column objects are changed in place.
            ColumnHeaderDataProvider columnsProvider = new ColumnHeaderDataProvider(MultiPlateRunScreenSetModel, MultiPlateRunScreenSetModel.GetPlateIndex(PlateRunScreenSetModel.Name));
            bool useReplicates = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates;
            ColumnHeaderDataItem[] columnHeaders = columnsProvider.GetMainReportColumnHeaderList(
                PlateRunScreenSetModel.OriginalProtocolType,
                PlateRunScreenSetModel.CurrentProtocolType,
                m_analysisResultsHelper.GetCurrentTermSetting(DisplayMode, ActivePlot),
                useReplicates,
                typeof(AnalysisResultDataRowItem));

            ObservableCollection<IColumnHeaderDataItem> columns = new ObservableCollection<IColumnHeaderDataItem>();
            foreach (ColumnHeaderDataItem column in columnHeaders)
            {
                // The checkbox column is left out of these columns; the name is compared as an
                // exact literal.
                if (column.Name == "Check")
                {
                    continue;
                }

                if (column.ShowByDefault)
                {
                    column.IsVisible = true;
                }

                // Split the combined replicate/well column into two columns.
                if (column.Name == LocalizationManager.Replicate + "/" + LocalizationManager.Well)
                {
                    columns.Add(new ColumnHeaderDataItem(column.Index, LocalizationManager.Replicate, LocalizationManager.Replicate) { IsVisible = column.IsVisible, ColumnWidth = column.ColumnWidth });
                    columns.Add(new ColumnHeaderDataItem(column.Index, LocalizationManager.Well, LocalizationManager.Well) { IsVisible = column.IsVisible, ColumnWidth = column.ColumnWidth });
                }
                else
                {
                    columns.Add(column);
                }
            }

            if (plotType == Plots.TabularResult)
            {
                // For the tabular plot, visibility is reset from each property's DisplayAttribute.
                // The search stops at the first attribute with ShowByDefault set, and a property
                // without one hides its columns.
                foreach (PropertyInfo propertyInfo in typeof(AnalysisResultDataRowItem).GetProperties())
                {
                    bool showByDefault = false;
                    foreach (Attribute attribute in Attribute.GetCustomAttributes(propertyInfo))
                    {
                        DisplayAttribute displayAttribute = attribute as DisplayAttribute;
                        if (displayAttribute != null)
                        {
                            showByDefault = displayAttribute.ShowByDefault;
                            if (showByDefault)
                            {
                                break;
                            }
                        }
                    }

                    foreach (IColumnHeaderDataItem column in columns.Where(col => col.PropertyField == propertyInfo.Name))
                    {
                        column.IsVisible = showByDefault;
                        column.ShowByDefault = showByDefault;
                    }
                }
            }
            return columns;
        }

        /// <summary>
        /// Creates the selected result data for a result row.
        /// </summary>
        /// <param name="rowItem">Result data row item.</param>
        /// <returns>The selected result data.</returns>
        private SelectedResultData GetSelectedResultData(IResultDataRowItem rowItem)
        {
            // Captures the row's identity fields. The hash code is what IsResultDataItemSelected
            // later matches on, so a regenerated row counts as selected only if its GetHashCode is
            // the same.
            return new SelectedResultData()
            {
                PlateIndex = rowItem.PlateIndex,
                WellIndex = rowItem.WellIndex,
                Well = rowItem.Well,
                Replicate = rowItem.Replicate,
                Dye = rowItem.Dye,
                Target = rowItem.Target,
                ResultDataRowItemHashCode = rowItem.GetHashCode()
            };
        }

        /// <summary>
        /// Clears the selected result data stored for the passed screen.
        /// </summary>
        /// <param name="screenName">Screen name.</param>
        private void ClearSelectedItems(string screenName)
        {
            // Returns when the model chain is incomplete or nothing is stored under the name.
            if (PlateRunScreenSetModel == null
                || PlateRunScreenSetModel.AnalysisScreenModel == null
                || PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria == null)
            {
                return;
            }

            object screenSettingsObject = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.GetApplicationData(screenName);
            if (screenSettingsObject == null)
            {
                return;
            }

            TextReportScreenSettings screenSettings = new TextReportScreenSettings();
            // A stored object of another type is converted and written back, so it is the stored
            // object's selection that gets cleared.
            if (!screenSettingsObject.GetType().Equals(typeof(TextReportScreenSettings)))
            {
                screenSettings.UpdateScreenSettingsObject(screenSettingsObject);
                PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetApplicationData(screenName, screenSettings);
            }
            else
            {
                screenSettings = screenSettingsObject as TextReportScreenSettings;
            }

            if (screenSettings.SelectedResultData != null && screenSettings.SelectedResultData.Count > 0)
            {
                screenSettings.SelectedResultData.Clear();
            }
        }

        /// <summary>
        /// Clears the selected result data of all plots and the text report.
        /// </summary>
        private void ClearAllSelectedResultDataSettings()
        {
            // Clears the stored selection of each plot screen and of the text report.
            string screenName = Plots.AmpPlots.ToString();
            ClearSelectedItems(screenName);
            screenName = Plots.StandardCurve.ToString();
            ClearSelectedItems(screenName);
            screenName = Plots.Melt_DerivativeCurve.ToString();
            ClearSelectedItems(screenName);
            screenName = Plots.AmpPlots.ToString();
            ClearSelectedItems(screenName);
            screenName = Plots.RelativeQuantity.ToString();
            ClearSelectedItems(screenName);
            screenName = Plots.StandardCurve.ToString();
            ClearSelectedItems(screenName);
            screenName = ResultDataDisplayMode.TextReport.ToString();
            ClearSelectedItems(screenName);
        }

        /// <summary>
        /// Initializes the HRM manual call labels.
        /// </summary>
        private void InitializeHRMManualCallLabels()
        {
            // Requires HRMManualCallData to be set; both callers run only after it has been
            // checked or has raised its own change event.
            m_hrmManualCallData = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.HRMManualCallData;
            AlleleALabel = m_hrmManualCallData.AlleleALabel;
            AlleleBLabel = m_hrmManualCallData.AlleleBLabel;
            HeteroLabel = m_hrmManualCallData.HeteroLabel;
        }
        /// <summary>
        /// Update mouse over result data, while hovering over a result data, color will change to orange
        /// </summary>
        /// <param name="resultData">Result data.</param>
        /// <param name="IsMouseEnter">If set to <c>true</c> is mouse enter.</param>
        public void UpdateMouseOverResultData(IResultDataRowItem resultData, bool IsMouseEnter)
        {
            // Called by the view on mouse enter and leave. The row is highlighted, and for the
            // listed plots in analysis result mode both highlight events are published. A row not
            // in the table does nothing, and any exception is ignored.
            try
            {
                int selectedIndex = ResultDataRowItems.IndexOf(resultData);
                if (selectedIndex >= 0)
                {
                    ResultDataRowItems[selectedIndex].IsHighlight = IsMouseEnter;
                    if (m_displayMode == ResultDataDisplayMode.AnaysisResult)
                    { 
                    if (m_currentActivePlots == Plots.AmpPlots || 
                        m_currentActivePlots == Plots.AmpPlots || 
                        m_currentActivePlots == Plots.StandardCurve ||
                        m_currentActivePlots == Plots.RelativeQuantity || 
                        m_currentActivePlots == Plots.StandardCurve ||
                        m_currentActivePlots == Plots.Melt_DerivativeCurve
                        )
                    {
                        if (m_eventAggregator != null)
                        {
                         
                            // On leave, every highlighted row is cleared, not just the one the
                            // mouse left.
                            if (! IsMouseEnter)
                            {
                                if(ResultDataRowItems.Any(x=> x.IsHighlight))
                                {
                                    IEnumerable<IResultDataRowItem> highlightItems = ResultDataRowItems.Where(x => x.IsHighlight);
                                    if (highlightItems != null)
                                    {
                                        foreach (IResultDataRowItem item in highlightItems)
                                        {
                                            item.IsHighlight = IsMouseEnter;
                                        }
                                    }
                                
                                }
                            
                            }
                            // Create the HighlightedResultDataRowItem.
                            SelectedResultData resultdataSelected = new SelectedResultData()
                            {
                                PlateIndex = resultData.PlateIndex,
                                WellIndex = resultData.WellIndex,
                                Well = resultData.Well,
                                Replicate = resultData.Replicate,
                                Dye = resultData.Dye,
                                Target = resultData.Target
                            };

                            // Create the HighlightedResultData.
                            HighlightedResultData highlightedResultData = new HighlightedResultData()
                                {
                                    CurrentPlot = m_currentActivePlots,
                                    IsHighlighted = IsMouseEnter,
                                    ResultData = resultdataSelected
                                };

                            // The list holds one entry that pairs the row's ID with its data.
                            List<Tuple<int, SelectedResultData>> highlightedResultDataList = new List<Tuple<int, SelectedResultData>>();
                            highlightedResultDataList.Add(new Tuple<int, SelectedResultData>(ResultDataRowItems[selectedIndex].ID, resultdataSelected));
                            m_eventAggregator.GetEvent<HighlightedResultDataChangeEvent>().Publish(new KeyValuePair<string, HighlightedResultData>(Key, highlightedResultData));
                            m_eventAggregator.GetEvent<HighlightedResultTableRowDataChangedEvent>().Publish(new KeyValuePair<string, Tuple<List<Tuple<int, SelectedResultData>>, bool>>(Key, new Tuple<List<Tuple<int, SelectedResultData>>, bool>(highlightedResultDataList, IsMouseEnter)));
                         }
                    }
                    }

                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Highlight result data based on passed highlighted amplification plot data index.
        /// </summary>
        /// <param name="highlightedResultData">Highlighted result data.</param>
        private void HighlightResultDataOnMouseOverGraphDataIndex(HighlightedResultData highlightedResultData)
        {
            // Returns unless a model with plates, the analysis criteria, the highlight and the
            // rows all exist.
            if (m_multiPlateRunScreenSetModel == null
                || MultiPlateRunScreenSetModel.PlateCount == 0
                || PlateRunScreenSetModel == null
                || PlateRunScreenSetModel.AnalysisScreenModel == null
                || PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria == null
                || highlightedResultData == null
                || ResultDataRowItems == null)
            {
                return;
            }

            for (int resultDataItemIndex = 0; resultDataItemIndex < ResultDataRowItems.Count; resultDataItemIndex++)
            {
                SelectedResultData selectedData = highlightedResultData.ResultData;
                if (selectedData != null)
                {
                    // With replicates in use and a replicate of 0 or more, a row matches on plate,
                    // replicate and target. Otherwise the well index must match too. Example:
                    // replicate -1 falls to the well-based match.
                    if (PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates && selectedData.Replicate >= 0)
                    {
                        if ((selectedData.PlateIndex == ResultDataRowItems[resultDataItemIndex].PlateIndex)
                            && (selectedData.Replicate == ResultDataRowItems[resultDataItemIndex].Replicate)
                            && selectedData.Target == ResultDataRowItems[resultDataItemIndex].Target)
                        {
                            // Only one would be kept highlighted in the result data table at a time.
                            ResultDataRowItems[resultDataItemIndex].IsHighlight = highlightedResultData.IsHighlighted;
                            // Only the first matching row changes; the highlighted row is set to
                            // it, or to null when the highlight is removed.
                            HighlightedResultDataRowItem = ResultDataRowItems[resultDataItemIndex].IsHighlight ? ResultDataRowItems[resultDataItemIndex] : null;
                            return;
                        }
                    }
                    else
                    {
                        if ((selectedData.PlateIndex == ResultDataRowItems[resultDataItemIndex].PlateIndex)
                            && (selectedData.WellIndex == ResultDataRowItems[resultDataItemIndex].WellIndex)
                            && (selectedData.Replicate == ResultDataRowItems[resultDataItemIndex].Replicate)
                            && selectedData.Target == ResultDataRowItems[resultDataItemIndex].Target)
                        {
                            // Only one would be kept highlighted in the result data table at a time.
                            ResultDataRowItems[resultDataItemIndex].IsHighlight = highlightedResultData.IsHighlighted;
                            HighlightedResultDataRowItem = ResultDataRowItems[resultDataItemIndex].IsHighlight ? ResultDataRowItems[resultDataItemIndex] : null;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update sort column.
        /// </summary>
        /// <param name="columnHeaderDataItem">Column header data item.</param>
        /// <param name="sortDirection">Sort direction.</param>
        public void UpdateSortColumn(ColumnHeaderDataItem columnHeaderDataItem, ListSortDirection sortDirection)
        {
            // Called by the view when a column header is sorted. The direction is stored in the
            // settings before the rows are sorted in place, and no list notification is raised
            // here.
            if (sortDirection.Equals(ListSortDirection.Ascending))
            {
                IsSortColumnAscending = true;
            }
            else
            {
                IsSortColumnAscending = false;
            }
            AnalysisResultDataProvider.SortMainTextReportRowItems(ResultDataRowItems, columnHeaderDataItem, IsSortColumnAscending, MultiPlateRunScreenSetModel);
        }

        /// <summary>
        /// Rebuilds the visible column order in place, keeping the same list object.
        /// </summary>
        private void RefreshSelectedColumnHeaderOrder()
        {
            if (SelectedColumnHeaderOrder != null && ColumnHeaderDataItems != null)
            {
                if (SelectedColumnHeaderOrder.Count() > 0)
                {
                    SelectedColumnHeaderOrder.Clear();
                }
                foreach (ColumnHeaderDataItem item in ColumnHeaderDataItems)
                {
                    if (item.IsVisible)
                    {
                        SelectedColumnHeaderOrder.Add(item);
                    }
                }
            }
        }
        #endregion Methods
        #region Event Handler
        /// <summary>
        /// Invokes when Analysis result changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Plate analysis event arguments.</param>
        private void PlateAnalysis_AnalysisResultChanged(object sender, PlateAnalysisEventArgs e)
        {
            // Not used for the tabular plot. A new analysis result queues a rows-only refresh and
            // publishes the selection at once, so the published selection is the one held before
            // the refresh runs.
            if (m_displayMode == ResultDataDisplayMode.AnaysisResult && m_currentActivePlots == Plots.TabularResult)
            {
                return;
            }
            RefreshResultDataTable(false);
            SelectedResultDataChanged();
        }

        /// <summary>
        /// Invokes when filter changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Filter changed event arguments.</param>
        private void FilterModel_OnFilterChange(object sender, FilterChangedEventArgs e)
        {
            // A filter change invalidates every stored selection and rebuilds columns and rows.
            if (m_displayMode == ResultDataDisplayMode.AnaysisResult && m_currentActivePlots == Plots.TabularResult)
            {
                return;
            }
            ClearAllSelectedResultDataSettings();
            RefreshResultDataTable(true);
        }

        private void TermSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // In the text report only a ThresholdTerm change refreshes. In other modes any term
            // property refreshes unless the tabular plot is active.
            if(DisplayMode == ResultDataDisplayMode.TextReport)
            {
                if(e.PropertyName == "ThresholdTerm")
                {
                    RefreshResultDataTable(true);
                }
            }
            else 
            {
                if (m_currentActivePlots == Plots.TabularResult)
                {
                    return;
                }
                RefreshResultDataTable(true);
            }
        }

        /// <summary>
        /// Invokes when AnalysisCriteria Replicate usage item has changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void AnalysisCriteria_ReplicateUsageChanged(object sender, EventArgs e)
        {
            // A change in replicate usage changes the row set, so stored selections are cleared
            // before the full refresh.
            if (m_displayMode == ResultDataDisplayMode.AnaysisResult && m_currentActivePlots == Plots.TabularResult)
            {
                return;
            }
            ClearAllSelectedResultDataSettings();
            RefreshResultDataTable(true);
        }

        private void ShallowPlateSelection_SelectionChanged(object sender, EventArgs e)
        {
            if (m_displayMode == ResultDataDisplayMode.AnaysisResult && m_currentActivePlots == Plots.TabularResult)
            {
                return;
            }
            ClearAllSelectedResultDataSettings();
            RefreshResultDataTable(true);
        }

        private void RefreshResultDataWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Restarts the worker for requests queued after its loop found the queue empty but
            // before it finished.
            if (m_refreshResultDataQueue != null && m_refreshResultDataQueue.Count > 0 && m_refreshResultDataWorker != null && !m_refreshResultDataWorker.IsBusy)
            {
                m_refreshResultDataWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Performs the async work to refresh result data table.
        /// </summary>
        private void RefreshResultDataWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Drains the queue until it is empty and runs each refresh on the UI dispatcher. When
            // several requests are waiting they collapse into at most two refreshes.
            while (true)
            {
                bool refreshColumnList;
                lock (m_refreshResultDataQueue)
                {
                    if (m_refreshResultDataQueue.Count == 0)
                    {
                        break;
                    }
                // If the last request rebuilds columns, it covers all the others and the queue is
                // emptied. Otherwise every rows-only request is removed and any column requests
                // stay for the next pass. Example: queue true,false,false gives a rows-only
                // refresh and then a column refresh.
                refreshColumnList = m_refreshResultDataQueue.Last();
                if (refreshColumnList)
                {
                    m_refreshResultDataQueue.Clear();
                }
                else
                {
                    for (int index = m_refreshResultDataQueue.Count - 1; index >= 0; --index)
                    {
                        if (m_refreshResultDataQueue[index])
                        {
                            continue;
                        }

                        m_refreshResultDataQueue.RemoveAt(index);
                    }
                }
                }

                // Invoke blocks until the UI thread finishes the refresh. It runs outside the lock
                // because the UI thread takes the same lock in RefreshResultDataTable.
                Application.Current.Dispatcher.Invoke(new Action(() => DoRefreshResultDataTable(refreshColumnList)));
            }
        }

        private void HRMManualDataChanged(object sender, EventArgs e)
        {
            // New manual call data brings new labels, and the rows are re-notified so their calls
            // are read again.
            InitializeHRMManualCallLabels();
            RaisePropertyChanged(() => ResultDataRowItems);
        }

        #endregion Event Handler
        /// <summary>
        /// Not used for the tabular plot. The screen settings are synced with the object stored
        /// under the AmpPlots name, its stored selection is rewritten from the selected rows, and
        /// the select-all state is updated. The selection is then published to the charts that need
        /// it.
        /// </summary>
        public void SelectedResultDataChanged(bool manualTriggered = false)
        {
            if (m_displayMode == ResultDataDisplayMode.AnaysisResult && m_currentActivePlots == Plots.TabularResult)
            {
                return;
            }
            // Following part will not be valid, if m_currentActivePlots is text report.
            SelectedResultDataCollection selectedResultDataCollection = new SelectedResultDataCollection() { ManualTriggered = manualTriggered };
            selectedResultDataCollection.ActivePlots = m_currentActivePlots;
            selectedResultDataCollection.SelectedResultDataList = new List<SelectedResultData>();

            // Letus create a list of selected plateindex,welindex combinantions.
            List<int> rowDataIndices = new List<int>();

            string screenName = Plots.AmpPlots.ToString();
            object screenSettingsObject = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.GetApplicationData(screenName);
            // With nothing stored, this instance's settings are stored. Otherwise a stored object
            // of another type is converted and written back, or a typed one is adopted.
            if (screenSettingsObject == null && m_screenSettings != null)
            {
                PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetApplicationData(screenName, m_screenSettings);
            }
            else
            {
                if (!screenSettingsObject.GetType().Equals(typeof(TextReportScreenSettings)))
                {
                    m_screenSettings.UpdateScreenSettingsObject(screenSettingsObject);
                    PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetApplicationData(screenName, m_screenSettings);
                }
                else
                {
                    m_screenSettings = screenSettingsObject as TextReportScreenSettings;
                }
            }

            // The stored list is rewritten in place, so anyone sharing the settings object sees
            // the new selection.
            m_screenSettings.SelectedResultData.Clear();
            for (int i = 0; i < m_selectedResultDataItems.Count; i++)
            {
                SelectedResultData rowData = GetSelectedResultData(m_selectedResultDataItems[i]);
                m_screenSettings.SelectedResultData.Add(rowData);
                selectedResultDataCollection.SelectedResultDataList.Add(rowData);
                rowDataIndices.Add(m_selectedResultDataItems[i].ID);
            }
            // True only when at least one row exists and every row is selected. Example: 5 of 5
            // gives true; 0 of 0 gives false.
            IsAllResultDataSelected = SelectedResultDataRowItems.Count > 0 && SelectedResultDataRowItems.Count == ResultDataRowItems.Count;
            // The text report and the amplification and standard curve plots return before
            // publishing; only the other plots receive the selection event.
            if (DisplayMode == ResultDataDisplayMode.TextReport || (m_displayMode == ResultDataDisplayMode.AnaysisResult &&(m_currentActivePlots == Plots.AmpPlots
                    || m_currentActivePlots == Plots.StandardCurve)))
            {
                return;
            }
            // Letus send it over to amplification plot, that will update the delta df/dt graph as well.
            if (m_eventAggregator != null && !m_bypassResultDataSelectionChangedEvent)
            {
                m_eventAggregator.GetEvent<ResultDataSelectionChangedEvent>().Publish(new KeyValuePair<string, SelectedResultDataCollection>(Key, selectedResultDataCollection));
            }
        }

        /// <summary>
        /// Select all result data.
        /// </summary>
        private void SelectAllResultDataItems()
        {
            // Does nothing when the counts already match, including when both are empty. Otherwise
            // the selection list is refilled in place with every row and published as manual.
            if (SelectedResultDataRowItems.Count == m_resultDataRowItems.Count)
            {
                return;
            }

            // Clear existing selected result data.
            if (SelectedResultDataRowItems.Count > 0)
            {
                SelectedResultDataRowItems.Clear();
            }

            for (int dataIndex = 0; dataIndex < m_resultDataRowItems.Count; dataIndex++)
            {
                SelectedResultDataRowItems.Add(m_resultDataRowItems[dataIndex]);
            }
            RaisePropertyChanged(() => SelectedResultDataRowItems);
            SelectedResultDataChanged(true);
        }

        /// <summary>
        /// Refreshes the selected result data items.
        /// </summary>
        private void RefreshSelectedResultDataItems()
        {
            if (SelectedResultDataRowItems == null || m_resultDataRowItems == null)
            {
                return;
            }

            // An empty selection is taken as every row being selected, matching
            // IsResultDataItemSelected.
            if (SelectedResultDataRowItems.Count == 0)
            {
                for (int dataIndex = 0; dataIndex < m_resultDataRowItems.Count; dataIndex++)
                {
                    SelectedResultDataRowItems.Add(m_resultDataRowItems[dataIndex]);
                }
                RaisePropertyChanged(() => SelectedResultDataRowItems);
            }

            // Let us notify the result table selection change to out side change.
            SelectedResultDataChanged();
        }

        /// <summary>
        /// Checks whether result data item is selected or not.
        /// </summary>
        /// <returns></returns>
        /// <param name="resultDataRowItem">Result data row item.</param>
        private bool IsResultDataItemSelected(IResultDataRowItem resultDataRowItem)
        {
            // Without settings nothing counts as selected. An empty stored selection selects every
            // row. Otherwise a row counts as selected when its hash code matches a stored entry.
            if (m_screenSettings == null)
            {
                return false;
            }
            // All result data items would be selected, if any selected result data is empty.
            if ((m_screenSettings.SelectedResultData == null || m_screenSettings.SelectedResultData.Count == 0))
            {
                return true;
            }
            return m_screenSettings.SelectedResultData.Where(n =>
                n.ResultDataRowItemHashCode == resultDataRowItem.GetHashCode()).Any();
        }

        /// <summary>
        /// Clears result table.
        /// </summary>
        private void ClearResultTable()
        {
            // Lists are cleared in place. Only the row list raises a notification; the column and
            // selection lists are emptied silently.
            if (ResultDataRowItems != null && ResultDataRowItems.Count > 0)
            {
                ResultDataRowItems.Clear();
                RaisePropertyChanged(() => ResultDataRowItems);
            }
            if (ColumnHeaderDataItems.Count > 0)
            {
                ColumnHeaderDataItems.Clear();
            }
            if (SelectedResultDataRowItems != null && SelectedResultDataRowItems.Count > 0)
            {
                SelectedResultDataRowItems.Clear();
            }
        }
    }
}
