/*
 * Plate-setup panel view-model logic that wires the panel to Prism aggregator events and model
 * change notifications, and detaches them again. InitializeAggregateEvents subscribes handlers
 * filtered by this panel's Key and stores each subscription token in a field.
 * UnsubscribeEventAggregatorEvents uses those tokens to unsubscribe, and UnsubscribeEvents
 * detaches model and dye handlers. IsSampleSelected switches the well label display to sample
 * names as one undoable action, and the handlers mostly forward to dye, filter-set, reference-dye
 * and well-name update routines. The subscriptions keep strong references, so the unsubscribe
 * methods must run before the panel is discarded.
 */
namespace Agilent.AriaMx.Module.PlateSetup
{
    // Namespaces.
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;

    using Microsoft.Practices.Prism.Events;

    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Infrastructure.AuditTrailServices;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.Module.PlateSetup.Events;
    using Agilent.AriaMx.UndoRedo;
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.ModelNew.PlateRun;
    using Agilent.AriaMx.ModelNew.PlateSetup;

    public partial class WellTypesSettingPanelViewModel : PlateSetupViewModelBase, 
        IDataErrorInfo,
        INotifyAction
    {
        #region Properties

        /// <summary>
        /// One of three selection flags alongside IsTypeSelected and IsNameSelected; change
        /// notifications for all three are raised together.
        /// </summary>
        public bool IsSampleSelected
        {
            get
            {
                return m_isSampleSelected;
            }

            set
            {
                // Only the panel of the currently selected experiment may change this flag; a set
                // from any other panel is ignored.
                if (this.Key != m_experimentService.SelectedExperimentKey)
                {
                    return;
                }

                // Setting the current value again does nothing, so no undo action or audit entry
                // is produced.
                if (value == m_isSampleSelected)
                {
                    return;
                }

                if (value)
                {
                    // Opens an undo action on the PlateSetup manager for this Key; it is closed by
                    // EndAction further down, and everything recorded in between forms one
                    // undoable step.
                    this.m_experimentService.GetUndoRedoManager(this.Key, "PlateSetup").StartAction();

                    // If the type flag was just flipped in this round, its negated field value is
                    // recorded. For example, with m_isTypeSelected now false and the change flag
                    // set, true is passed to NotifyUndoRedo.
                    if (m_isSelectedTypeChanged)
                    {
                        NotifyUndoRedo("IsTypeSelected", !m_isTypeSelected);
                    }
                    else
                    {
                        NotifyUndoRedo("IsTypeSelected", m_isTypeSelected);
                    }

                    // Same rule for the name flag: a flipped value is recorded negated, an
                    // unchanged one as it stands.
                    if (m_isSelectedNameChanged)
                    {
                        NotifyUndoRedo("IsNameSelected", !m_isNameSelected);
                    }
                    else
                    {
                        NotifyUndoRedo("IsNameSelected", m_isNameSelected);
                    }

                    // Records the sample flag before the new value is stored below.
                    NotifyUndoRedo("IsSampleSelected", m_isSampleSelected);
                }

                m_isSelectedSampleChanged = true;
                m_isSampleSelected = value;

                if (value)
                {
                    // Audit entries are written only in compliance mode and only when an audit
                    // trail service is present.
                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                    {
                        string audit = AuditTrailStringBuilder.Compose(AuditComponent.SoftwareMethodSampleDetails, LocalizationManager.GetLocalizedString("AuditShowSample"));
                        AddAuditTrail(audit);
                    }

                    // Programmatically change the state of IsWellNamesToDisplay and IsSampleName
                    // since they will not be toggled respectively.
                    IsWellNamesToDisplay = false;
                    // Together with the line above, this moves the label display to sample names
                    // before the label change is broadcast.
                    IsSampleName = true;

                    // Tells listeners for this Key to show sample names as well labels.
                    m_eventAggregator.GetEvent<ChangeWellNameEvent>().Publish(new KeyValuePair<string, WellNameDisplayLabel>(
                        this.Key, WellNameDisplayLabel.SampleName));
                }

                // All three flags are raised so bound controls in the group refresh together.
                RaisePropertyChanged(() => IsTypeSelected);
                RaisePropertyChanged(() => IsNameSelected);
                RaisePropertyChanged(() => IsSampleSelected);

                if (value)
                {
                    // Closes the undo action opened above; both calls depend on value being true,
                    // so they stay paired.
                    this.m_experimentService.GetUndoRedoManager(this.Key, "PlateSetup").EndAction();
                }

                // Reset flag, since IsSampleSelected was changed.
                m_isSelectedTypeChanged = false;
                // Clears the per-round change flags so the next selection starts from a clean
                // state.
                m_isSelectedNameChanged = false;
                m_isSelectedSampleChanged = false;
            }
        }

        /// <summary>
        /// Read-only limit exposed for binding; it returns the backing field unchanged.
        /// </summary>
        public int MaxTargetNameLength
        {
            get
            {
                return m_maxTargetNameLength;
            }
        }

        /// <summary>
        /// Read-only limit exposed for binding; it returns the backing field unchanged.
        /// </summary>
        public int MaxReplicateBiologicalLength
        {
            get
            {
                return m_maxReplicateBiologicalLength;
            }
        }

        /// <summary>
        /// Set from the InputSampleNameInBatchModeEvent handler; change notification is raised only
        /// when the value actually differs.
        /// </summary>
        public bool IsInSampleNameBatchInputMode
        {
            get
            {
                return m_isInSampleNameBatchInputMode;
            }

            set
            {
                if (m_isInSampleNameBatchInputMode == value)
                {
                    return;
                }

                m_isInSampleNameBatchInputMode = value;
                RaisePropertyChanged(() => IsInSampleNameBatchInputMode);
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Detaches model and dye handlers after the base class does its own cleanup. Each block
        /// checks for null, and the lists are nulled afterwards, so a repeated call skips work that
        /// is already done.
        /// </summary>
        public override void UnsubscribeEvents()
        {
            base.UnsubscribeEvents();

            //unsubscribe events.
            if (PlateSetupScreenModel != null && PlateSetupScreenModel.PlateProtocol != null)
            {
                PlateSetupScreenModel.PlateProtocol.PropertyChanged -= PlateProtocolPropertyChanged;
            }

            if (PlateProtocolModel != null)
            {
                PlateProtocolModel.ElementChanged -= PlateProtocolModel_ElementChanged;
            }

            // The undo manager is fetched once so every dye setting can be unregistered from it
            // while its handler is removed.
            var undoRedoManager = m_experimentService.GetUndoRedoManager(this.Key, "PlateSetup");
            if (m_dyeSettings != null)
            {
                foreach (DyeSettingInfo dyeSetting in m_dyeSettings)
                {
                    dyeSetting.PropertyChanged -= DyeSettingInfo_PropertyChanged;
                    undoRedoManager.Unregister(dyeSetting);
                }

                // Dropping the list keeps a later call from detaching or unregistering the same
                // entries again.
                m_dyeSettings = null;
            }

            if (m_normalizerDyes2 != null)
            {
                // Handlers are removed for entries from index 1 onward.
                for (int i = 1; i < m_normalizerDyes2.Count; i++)
                {
                    m_normalizerDyes2[i].PropertyChanged -= DyeData_PropertyChanged;
                }
                m_normalizerDyes2 = null;
            }
        }

        /// <summary>
        /// Removes the handlers from the background well-name import worker. The DoWork handler
        /// attached depends on the file extension, so the same extension test picks which one to
        /// remove.
        /// </summary>
        private void UnsubscribeImportWellnameEvent()
        {
            if (m_importWellNameWorker != null)
            {
                // Unsubscribe import well name events
                if (m_extension == ".txt")
                {
                    // Removing a new delegate works because delegates compare equal when they
                    // share the target and method.
                    m_importWellNameWorker.DoWork -= new DoWorkEventHandler(ImportWellNameFromText);
                }
                else if (m_extension == ".xls" || m_extension == ".xlsx")
                {
                    m_importWellNameWorker.DoWork -= new DoWorkEventHandler(ImportWellNameFromExcel);
                }
                // The completion handler is removed whatever the extension; for an extension
                // outside .txt, .xls and .xlsx only this handler is detached.
                m_importWellNameWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(ImportWellNameWorker_RunWorkerCompleted);
                // With the worker nulled, a second call does nothing.
                m_importWellNameWorker = null;
            }
        }

        /// <summary>
        /// Releases every aggregator subscription made in InitializeAggregateEvents. Each token is
        /// nulled after use, so a repeated call skips events that are already released.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            // Without an aggregator the method returns here, and the undo-manager unregistration
            // at the end is not reached either.
            if (m_eventAggregator == null)
            {
                return;
            }

            if (m_undoRedoTriggeredEventToken != null)
            {
                m_eventAggregator.GetEvent<UndoRedoTriggeredEvent>().Unsubscribe(m_undoRedoTriggeredEventToken);
                m_undoRedoTriggeredEventToken = null;
            }

            if (m_updateUIOnUndoRedoToken != null)
            {
                m_eventAggregator.GetEvent<UpdateUIOnUndoRedoEvent>().Unsubscribe(m_updateUIOnUndoRedoToken);
                m_updateUIOnUndoRedoToken = null;
            }

            if (m_updateDyeColorToken != null)
            {
                m_eventAggregator.GetEvent<UpdateDyeColorEvent>().Unsubscribe(m_updateDyeColorToken);
                m_updateDyeColorToken = null;
            }

            if (m_plateSetupGridContextMenuItemSelectedToken != null)
            {
                m_eventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Unsubscribe(
                    m_plateSetupGridContextMenuItemSelectedToken);
                m_plateSetupGridContextMenuItemSelectedToken = null;
            }

            if (m_undoSyncInstrumentFilterSetToken != null)
            {
                m_eventAggregator.GetEvent<UndoSyncInstrumentFilterSet>().Unsubscribe(m_undoSyncInstrumentFilterSetToken);
                m_undoSyncInstrumentFilterSetToken = null;
            }

            if (m_updateDyeStatusWithInstrumentToken != null)
            {
                m_eventAggregator.GetEvent<SyncInstrumentFilterSetsEvent>().Unsubscribe(m_updateDyeStatusWithInstrumentToken);
                m_updateDyeStatusWithInstrumentToken = null;
            }

            if (m_runStatusUpdatedToken != null)
            {
                m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>().Unsubscribe(m_runStatusUpdatedToken);
                m_runStatusUpdatedToken = null;
            }

            if (m_dyeSettingInfoChangedToken != null)
            {
                m_eventAggregator.GetEvent<UpdateDyeSettingInfoEvent>().Unsubscribe(m_dyeSettingInfoChangedToken);
                m_dyeSettingInfoChangedToken = null;
            }

            if (m_importWellNameToken != null)
            {
                m_eventAggregator.GetEvent<ImportWellNameEvent>().Unsubscribe(m_importWellNameToken);
                m_importWellNameToken = null;
            }

            if (m_updateReferenceListToken != null)
            {
                m_eventAggregator.GetEvent<UpdateReferenceListEvent>().Unsubscribe(m_updateReferenceListToken);
                m_updateReferenceListToken = null;
            }

            if (m_closeMiniMapChangedToken != null)
            {
                m_eventAggregator.GetEvent<CloseMiniMapChangedEvent>().Unsubscribe(m_closeMiniMapChangedToken);
                m_closeMiniMapChangedToken = null;
            }

            if (m_updateHasInstrumentDataChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>().Unsubscribe(m_updateHasInstrumentDataChangedEventToken);
                m_updateHasInstrumentDataChangedEventToken = null;
            }

            if (m_importInstrumentDataChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<LoadImportInstrumentDataChangedEvent>().Unsubscribe(m_importInstrumentDataChangedEventToken);
                m_importInstrumentDataChangedEventToken = null;
            }

            if (m_assignEmptyPlateSetupEventToken != null)
            {
                m_eventAggregator.GetEvent<AssignEmptyPlateSetupEvent>().Unsubscribe(m_assignEmptyPlateSetupEventToken);
                m_assignEmptyPlateSetupEventToken = null;
            }

            if (m_inputSampleNameInBatchModeToken != null)
            {
                m_eventAggregator.GetEvent<InputSampleNameInBatchModeEvent>().Unsubscribe(m_inputSampleNameInBatchModeToken);
                m_inputSampleNameInBatchModeToken = null;
            }

            if (m_plateIndexChangedToken != null)
            {
                m_eventAggregator.GetEvent<PlateIndexChangedEvent>().Unsubscribe(m_plateIndexChangedToken);
                m_plateIndexChangedToken = null;
            }

            // Last step: removes this view-model from the PlateSetup undo manager for its Key.
            m_experimentService.GetUndoRedoManager(this.Key, "PlateSetup").Unregister(this);
        }

        /// <summary>
        /// Subscribes to the aggregator events this panel handles. Each call passes true for
        /// keepSubscriberReferenceAlive, so Prism holds a strong reference and the tokens must be
        /// released in UnsubscribeEventAggregatorEvents. The filters accept only payloads for this
        /// panel's Key; some events carry the bare key string instead of a key/value pair.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();
            m_undoRedoTriggeredEventToken = m_eventAggregator.GetEvent<UndoRedoTriggeredEvent>().Subscribe((n) => 
            {
                // Stores whether an undo or redo is in progress for this experiment, so other code
                // in the class can tell replayed changes from user edits.
                this.m_isPerformingUndoRedo = n.Value;
            }, 
            ThreadOption.PublisherThread, true, n => n.Key == this.Key);

            m_updateUIOnUndoRedoToken = m_eventAggregator.GetEvent<UpdateUIOnUndoRedoEvent>().Subscribe((n) =>
            {
                // The update runs as a delegate because the event arrives on the publisher thread
                // and may have to be moved to the UI thread.
                Action action = () =>
                {
                    // m_triggerNormalizerChangedEvent stays true only while the well or normalizer
                    // update runs; any other payload value just toggles it.
                    m_triggerNormalizerChangedEvent = true;
                    if (n.Value == "UpdateWellDyeSelection")
                    {
                        UpdateActiveWellSelection();
                    }
                    else if (n.Value == "SelectedNormalizerDye")
                    {
                        UpdateNormalizerDyes();
                    }
                    m_triggerNormalizerChangedEvent = false;
                };

                // Runs at once on the UI thread; otherwise it queues the work asynchronously, so
                // the caller may return before the update happens.
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(action);
                }
            },
            ThreadOption.PublisherThread, true, n => n.Key == this.Key);

            m_plateSetupGridContextMenuItemSelectedToken = m_eventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Subscribe(
                (n) =>
                {
                    var cmdName = n.Value;
                    // Only the clear commands are handled: one well, one of the four quadrants, or
                    // the whole plate.
                    if (PlateSetupWellContextMenuItems.ClearSelectedWell == cmdName ||
                        PlateSetupWellContextMenuItems.ClearQuadrantA == cmdName ||
                        PlateSetupWellContextMenuItems.ClearQuadrantB == cmdName ||
                        PlateSetupWellContextMenuItems.ClearQuadrantC == cmdName ||
                        PlateSetupWellContextMenuItems.ClearQuadrantD == cmdName ||
                        PlateSetupWellContextMenuItems.ClearPlate == cmdName)
                    {
                        // The command name is held only while SelectedWellType is assigned BLANK,
                        // then reset to None.
                        m_contextMenuItemsClearWellSelection = cmdName;
                        SelectedWellType = QpcrWellType.BLANK;

                        m_contextMenuItemsClearWellSelection = PlateSetupWellContextMenuItems.None;
                    }
                },
                ThreadOption.UIThread, true,
                n => n.Key == this.Key);

            m_updateDyeColorToken = m_eventAggregator.GetEvent<UpdateDyeColorEvent>().Subscribe(
                (n) =>
                {
                    UpdateDyeColor(n.Value);
                },
                ThreadOption.PublisherThread, true,
                n => n.Key == this.Key);

            m_runStatusUpdatedToken = m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>().Subscribe(
                (n) =>
                {
                    // A run that has started or completed checks dye settings against the plate's
                    // filter sets.
                    if (n.Value == PlateRunState.Started || n.Value == PlateRunState.Completed)
                    {
                        // If the dyes were not already validated against an instrument, they are
                        // validated against the module numbers of the protocol's own filter sets,
                        // cast to int.
                        if (!IsValidateWithInstrument)
                        {
                            var filters = m_multiPlateRunScreenSetModel[this.PlateIndex].PlateSetupScreenModel.PlateProtocol.PlateFilterSets;
                            if (filters != null)
                            {
                                List<int> inst = filters.Select(filter => (int)filter.ModuleNumber).ToList();
                                ValidateFilterSet(inst);
                            }
                            CheckDyeIndex();
                        }

                        // Runs for both Started and Completed, whether or not validation ran
                        // above.
                        MatchDyeSettingsWithFilterSet();
                    }
                    // A stopped or idle run undoes the instrument filter-set sync.
                    if (n.Value == PlateRunState.Stopped || n.Value == PlateRunState.Idle)
                    {
                        // Missing run data ends the handler here, and IsValidateWithInstrument
                        // keeps its value.
                        if (m_plateRunScreenSetModel == null || m_plateRunScreenSetModel.PlateRunInstrumentData == null)
                        {
                            return;
                        }
                        // With instrument data present, the sync status is disabled. Without it,
                        // every non-null dye is marked as outside the instrument filter set before
                        // the sync is undone.
                        if (m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData)
                        {
                            DisableDyeSynStatusWithInstrument();
                        }
                        else
                        {
                            foreach (var dyeSetting in DyeSettings)
                            {
                                foreach (var dye in dyeSetting.Dyes)
                                {
                                    if (dye == null)
                                    {
                                        continue;
                                    }
                                    dye.IsInInstrumentFilterSet = false;
                                }
                            }
                            UndoSyncInstrumentFilterSet();
                        }
                        IsValidateWithInstrument = false;
                    }

                },
                ThreadOption.UIThread, true,
                n => n.Key == this.Key);

            // The payload is the bare key string, so the filter compares it directly.
            m_undoSyncInstrumentFilterSetToken = m_eventAggregator.GetEvent<UndoSyncInstrumentFilterSet>().Subscribe(
                (n) =>
                {
                    UndoSyncInstrumentFilterSet();
                },
                ThreadOption.UIThread, true,
                n => n == this.Key);

            m_updateDyeStatusWithInstrumentToken = m_eventAggregator.GetEvent<SyncInstrumentFilterSetsEvent>().Subscribe(
                (n) =>
                {
                    // Forwards both tuple items unchanged; this handler runs on the publisher
                    // thread.
                    UpdateDyeSynStatusWithInstrument(n.Value.Item1, n.Value.Item2);
                },
                ThreadOption.PublisherThread, true,
                n => n.Key == this.Key);

            m_dyeSettingInfoChangedToken = m_eventAggregator.GetEvent<UpdateDyeSettingInfoEvent>().Subscribe(
                (n) =>
                {
                    // Item2 true undoes the instrument filter-set sync; otherwise the Item1 value
                    // goes to the default optical path update.
                    if (n.Value.Item2)
                    {
                        UndoSyncInstrumentFilterSet();
                    }
                    else
                    {
                        UpdateNewDefaultOpticalPathList(n.Value.Item1);
                    }
                },
                ThreadOption.UIThread, true,
                n => n.Key == this.Key);

            m_importWellNameToken = m_eventAggregator.GetEvent<ImportWellNameEvent>().Subscribe(
                n =>
                {
                    // Starts the well-name import for this panel; the payload is the key string
                    // only.
                    ImportWellName();
                },
                ThreadOption.UIThread, true,
                n => n == this.Key);

            m_updateReferenceListToken = m_eventAggregator.GetEvent<UpdateReferenceListEvent>().Subscribe(
                n =>
                {
                    // m_isUpdatingUI is set around the update so other code in the class can tell
                    // this programmatic change from a user change.
                    m_isUpdatingUI = true;
                    // A null or empty value rebuilds the reference dye list; any other value
                    // selects that dye directly.
                    if (String.IsNullOrEmpty(n.Value))
                    {
                        UpdateReferenceDyes();
                    }
                    else
                    {
                        ReferenceDye = n.Value;
                    }
                    m_isUpdatingUI = false;
                },
                ThreadOption.UIThread, true,
                n => n.Key == this.Key);

            m_updateHasInstrumentDataChangedEventToken = m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>().Subscribe(
                (n) =>
                {
                    // Mode switching is enabled only when the event reports no instrument data.
                    IsModeSwitchEnabled = !n.Value;
                },
                ThreadOption.UIThread, true,
                n => n.Key == this.Key);

            m_importInstrumentDataChangedEventToken = m_eventAggregator.GetEvent<LoadImportInstrumentDataChangedEvent>().Subscribe(
                (n) =>
                {
                    // Marks that instrument data came from an import; this handler never resets
                    // the flag.
                    m_isImport = true;
                },
                ThreadOption.UIThread, true,
                n => n.Key == this.Key);

            m_assignEmptyPlateSetupEventToken = m_eventAggregator.GetEvent<AssignEmptyPlateSetupEvent>().Subscribe(
                (n) =>
                {
                    // Payload is the bare key string; it refreshes the panel for a newly assigned
                    // empty plate setup.
                    PostUpdateForNewMultiPlateRunScreenSetModel();
                },
                ThreadOption.UIThread, true,
                n => n == this.Key);

            m_inputSampleNameInBatchModeToken = m_eventAggregator.GetEvent<InputSampleNameInBatchModeEvent>().Subscribe(
                (n) =>
                {
                    IsInSampleNameBatchInputMode = n.Value;
                    // The active well is read before the mode change is applied, so both branches
                    // act on the well that was active when the event arrived.
                    int well = PlateSetupScreenModel.ShallowPlateSelection.GetActiveWell(false);
                    if (IsInSampleNameBatchInputMode)
                    {
                        // Entering batch mode switches the labels to sample names and re-announces
                        // the active well so the batch input starts there.
                        this.IsSampleSelected = true;
                        PlateSetupScreenModel.ShallowPlateSelection.GetActiveWell(false);
                        m_eventAggregator.GetEvent<WellSelectedEvent>().Publish(new KeyValuePair<string, int>(
                            this.Key, well));
                    }
                    else
                    {
                        // Leaving batch mode writes the captured well back as the protocol's
                        // active well.
                        PlateSetupScreenModel.PlateProtocol.ActiveWellIndex = well;
                    }
                },
                ThreadOption.UIThread, true,
                n => n.Key == this.Key);

            m_plateIndexChangedToken = m_eventAggregator.GetEvent<PlateIndexChangedEvent>().Subscribe(
                (n) =>
                {
                    // Only the index is stored here; nothing is refreshed when it changes.
                    m_selectedPlateIndex = n.Value;
                },
                ThreadOption.UIThread, true,
                n => n.Key == this.Key);
        }
        #endregion
    }
}
