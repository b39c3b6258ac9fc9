/*
 * Gives the plate-setup grid view model its commands and teardown. It also has the helper checks
 * that decide when those commands are enabled. Header clicks, select-all and applying a selection
 * to other plates act on the shallow plate selection model directly. Most context-menu commands
 * publish PlateSetupContextMenuItemSelectedEvent, keyed by this view model's Key, for another
 * handler to carry out, and undo and redo go through UndoRedoEvent. The enablement checks treat a
 * well as populated when it has a name or any optical path with an assigned dye. In compliance
 * mode, selection changes also write audit-trail entries.
 */
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using System;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.PlateSetup.Behaviours;
using Agilent.AriaMx.Module.PlateSetup.Events;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using System.Reflection;

namespace Agilent.AriaMx.Module.PlateSetup
{
    public partial class PlateSetupGridViewModel : PlateSetupGridBase, IAddPowerPointSlide, INotifyAction
    {
        #region Override Methods
        /// <summary>
        /// Unsubscribes from event aggregator events.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            // The base teardown runs first. If no event aggregator is set, the method returns
            // here, so m_waitUpdateInstrumentRunData is not disposed and DisposeAction is not run.
            base.UnsubscribeEventAggregatorEvents();
            if (m_eventAggregator == null)
            {
                return;
            }
            // Each subscription token is set to null after it is unsubscribed, so a repeated
            // teardown skips tokens that are already released instead of unsubscribing them twice.
            if (m_undoRedoTriggeredEventToken != null)
            {
                m_eventAggregator.GetEvent<UndoRedoTriggeredEvent>().Unsubscribe(m_undoRedoTriggeredEventToken);
                m_undoRedoTriggeredEventToken = null;
            }
            if (m_selectedWellDyeChangedToken != null)
            {
                m_eventAggregator.GetEvent<SelectedWellDyeChangedEvent>().Unsubscribe(m_selectedWellDyeChangedToken);
                m_selectedWellDyeChangedToken = null;
            }
            if (m_selectedWellTypeChangedToken != null)
            {
                m_eventAggregator.GetEvent<SelectedWellTypeChangedEvent>().Unsubscribe(m_selectedWellTypeChangedToken);
                m_selectedWellTypeChangedToken = null;
            }
            if (m_reportImageAmountToken != null)
            {
                m_eventAggregator.GetEvent<ReportImageAmountEvent>().Unsubscribe(m_reportImageAmountToken);
                m_reportImageAmountToken = null;
            }
            if (m_updateDyeBrushToken != null)
            {
                m_eventAggregator.GetEvent<UpdateTargetColorEvent>().Unsubscribe(m_updateDyeBrushToken);
                m_updateDyeBrushToken = null;
            }
            if (m_updateDisplayPlateEventToken != null)
            {
                m_eventAggregator.GetEvent<UpdateDisplayPlateEvent>().Unsubscribe(m_updateDisplayPlateEventToken);
                m_updateDisplayPlateEventToken = null;
            }
            if (m_getPlateSetupDataToken != null)
            {
                m_eventAggregator.GetEvent<GetPlateSetupDataEvent>().Unsubscribe(m_getPlateSetupDataToken);
                m_getPlateSetupDataToken = null;
            }
            if (m_plateButtonRowColumnChangedToken != null)
            {
                m_eventAggregator.GetEvent<PlateButtonRowColumnChangedEvent>().Unsubscribe(m_plateButtonRowColumnChangedToken);
                m_plateButtonRowColumnChangedToken = null;
            }
            if (m_importInstrumentDataChangedToken != null)
            {
                m_eventAggregator.GetEvent<LoadImportInstrumentDataChangedEvent>().Unsubscribe(m_importInstrumentDataChangedToken);
                m_importInstrumentDataChangedToken = null;
            }
            if (m_normalizerDyeChangedToken != null)
            {
                m_eventAggregator.GetEvent<NormalizerDyeChangedEvent>().Unsubscribe(m_normalizerDyeChangedToken);
                m_normalizerDyeChangedToken = null;
            }
            if (m_savePostRunExperimentCompletedEventToken != null)
            {
                m_eventAggregator.GetEvent<SavePostRunExperimentCompletedEvent>().Unsubscribe(m_savePostRunExperimentCompletedEventToken);
                m_savePostRunExperimentCompletedEventToken = null;
            }
            if (m_changeWellNameToken != null)
            {
                m_eventAggregator.GetEvent<ChangeWellNameEvent>().Unsubscribe(m_changeWellNameToken);
                m_changeWellNameToken = null;
            }
            if (m_updateAnalysisSettingEventToken != null)
            {
                m_eventAggregator.GetEvent<UpdateAnalysisSettingStatusEvent>().Unsubscribe(m_updateAnalysisSettingEventToken);
                m_updateAnalysisSettingEventToken = null;
            }
            if (m_updateShowCqToken != null)
            {
                m_eventAggregator.GetEvent<ShowCqChangedEvent>().Unsubscribe(m_updateShowCqToken);
                m_updateShowCqToken = null;
            }
            // The read-only-state and run-status tokens are released only when compliance mode is
            // on at the time of teardown.
            if (ApplicationConfigurations.InComplianceMode)
            {
                if (m_experimentReadOnlyStateChangedEventToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>().Unsubscribe(m_experimentReadOnlyStateChangedEventToken);
                    m_experimentReadOnlyStateChangedEventToken = null;
                }

                if (m_experimentRunStatusChangedEventToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>().Unsubscribe(m_experimentRunStatusChangedEventToken);
                    m_experimentRunStatusChangedEventToken = null;
                }
            }

            if(m_waitUpdateInstrumentRunData!=null)
            {
                m_waitUpdateInstrumentRunData.Dispose();
            }

            // DisposeAction runs last, after every event subscription has been released.
            if (DisposeAction != null)
            {
                DisposeAction.Invoke();
            }
        }

        /// <summary>
        /// Initializes the commands.
        /// </summary>
        protected override void InitializeCommands()
        {
            // Column header command. The parameter must be a GenericPlateHeaderButtonInfo whose
            // Caption is a 1-based column number.
            SelectColumnCommand = new RelayCommand(
                n =>
                {
                    // Commands triggered without a header mouse click do nothing.
                    if (!IsHeaderMouseClicked)
                    {
                        return;
                    }
                    GenericPlateHeaderButtonInfo headerObj = n as GenericPlateHeaderButtonInfo;
                    int columnIndex = -1;
                    // Converts the caption to a 0-based index, so caption "12" becomes column
                    // index 11. A caption that is not a number throws.
                    if (int.TryParse(headerObj.Caption, out columnIndex))
                    {
                        // Caption starts from 1, Index starts from 0.
                        columnIndex--;
                    }
                    else
                    {
                        throw new Exception("Invalid number");
                    }

                    // Acts as a toggle. The second argument is true, meaning select, only when the
                    // column is not already fully selected under the current boundary setting.
                    this.OnColumnHeaderButtonClicked(columnIndex,
                        !(this.ShallowPlateSelectionModel).IsColumnSelected(columnIndex, m_includeBoundary));

                    // The audit entry records the 1-based column number, so it matches the caption
                    // the user clicked.
                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                    {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.PlateSetup,
                        string.Format(LocalizationManager.GetLocalizedString("AuditWellSelectColumn"), (columnIndex + 1).ToString())));
                    }
                },
                n =>
                {
                    // Header selection is enabled only while well selection is allowed and a
                    // selection model exists. The row and select-all commands use the same rule.
                    return !WellSelectionDisabled && ShallowPlateSelectionModel != null;
                });

            SelectRowCommand = new RelayCommand(
                n =>
                {
                    if (!IsHeaderMouseClicked)
                    {
                        return;
                    }
                    GenericPlateHeaderButtonInfo headerObj = n as GenericPlateHeaderButtonInfo;
                    int startASCII = 65;
                    // The row caption is a single letter, and subtracting 65 ('A') gives the
                    // 0-based row, so "C" (67) becomes row 2. Convert.ToChar throws on a string
                    // that is not exactly one character long.
                    int rowIndex = Convert.ToChar(headerObj.Caption) - startASCII;

                    // Same toggle rule as for columns: select the row unless it is already fully
                    // selected.
                    this.OnRowHeaderButtonClicked(rowIndex,
                        !(this.ShallowPlateSelectionModel).IsRowSelected(rowIndex, m_includeBoundary));

                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                    {
                        AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.PlateSetup,
                            string.Format(LocalizationManager.GetLocalizedString("AuditWellSelectRow"), headerObj.Caption)));
                    }
                },
                n =>
                {
                    return !WellSelectionDisabled && ShallowPlateSelectionModel != null;
                });

            SelectAllWellsCommand = new RelayCommand(
                n =>
                {
                    // Toggles the whole plate. If every well is selected, all are deselected;
                    // otherwise all are selected and CheckSelectedWells runs. It runs only on the
                    // selecting branch.
                    if (this.ShallowPlateSelectionModel.IsAllSelected(m_includeBoundary))
                    {
                        this.ShallowPlateSelectionModel.DeselectAll(m_includeBoundary);
                    }
                    else
                    {
                        this.ShallowPlateSelectionModel.SelectAll(m_includeBoundary);
                        CheckSelectedWells();
                    }

                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                    {
                        // The selection is read again after the toggle, so the audit entry
                        // reflects the resulting state: all selected, or none.
                        if (this.ShallowPlateSelectionModel.IsAllSelected(m_includeBoundary))
                        {
                        AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.PlateSetup, LocalizationManager.GetLocalizedString("AuditWellSelectAll")));
                        }
                        else
                        {
                            AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.PlateSetup, LocalizationManager.GetLocalizedString("AuditWellSelectNone")));
                        }
                    }
                },
                n =>
                {
                    return !WellSelectionDisabled && ShallowPlateSelectionModel != null;
                });

            MenuCopySelectedWellCommand = new RelayCommand(
                n =>
                {
                    CopyWells();
                },
                n =>
                {
                    // Copy needs a selection model with at least one selected well and at least
                    // one plate in the run set.
                    return PlateSetupScreenModel.ShallowPlateSelection != null && PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells().Length > 0 && MultiPlateRunScreenSetModel.PlateCount > 0;
                });

            MenuPasteSelectedWellCommand = new RelayCommand(
                n =>
                {
                    PasteWells();
                },
                n =>
                {
                    // Paste has the same requirements as copy and also needs a non-empty well
                    // clipboard.
                    return PlateSetupScreenModel.ShallowPlateSelection != null && PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells().Length > 0 && !WellCopyPaste.IsClipboardEmpty() && MultiPlateRunScreenSetModel.PlateCount > 0;
                });

            MenuZoomInCommand = new RelayCommand(
                n =>
                {
                    EventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Publish(
                        new KeyValuePair<string, PlateSetupWellContextMenuItems>(this.Key,
                            PlateSetupWellContextMenuItems.ZoomIn));
                },
                n =>
                {
                    // Zoom in is disabled once the display is at the Block_24Wells zoom mode.
                    return PlateDisplayZoomMode != ZoomModes.Block_24Wells && MultiPlateRunScreenSetModel.PlateCount > 0;
                });

            MenuZoomOutCommand = new RelayCommand(
                n =>
                {
                    EventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Publish(
                        new KeyValuePair<string, PlateSetupWellContextMenuItems>(this.Key,
                            PlateSetupWellContextMenuItems.ZoomOut));
                },
                n =>
                {
                    // Zoom out is enabled only when CanZoomOut() is false, that is, when the
                    // visible boundary does not already span the full plate.
                    return !CanZoomOut() && MultiPlateRunScreenSetModel.PlateCount > 0;
                });

            MenuClearSelectedWellCommand = new RelayCommand(
                n =>
                {
                    EventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Publish(
                        new KeyValuePair<string, PlateSetupWellContextMenuItems>(this.Key,
                            PlateSetupWellContextMenuItems.ClearSelectedWell));
                },
                n =>
                {
                    // Clear-selected is enabled only when at least one selected well has a name or
                    // an assigned dye, and only on the plate-setup page.
                    return IsSelectedWellsNotNull() && IsPlateSetupPageSelected;
                });

            MenuImportWellNameCommand = new RelayCommand(
                n =>
                {
                    // Publishes only this view model's Key; the receiver handles the import for
                    // that key.
                    this.EventAggregator.GetEvent<ImportWellNameEvent>().Publish(this.Key);
                },
                n =>
                {
                    return IsPlateSetupPageSelected && IsPlateWellsNotNull();
                });

            MenuInputSampleNameInBatchModeCommand = new RelayCommand(
                n =>
                {
                    var selectedWells = m_shallowPlateSelectionModel.GetSelectedWells();
                    var activeWellIndex = PlateSetupScreenModel.PlateProtocol.GetActiveWell();

                    // Publishes the current value of IsInSimpleNameBatchInputMode with the key.
                    // The command does not change that flag itself.
                    this.EventAggregator.GetEvent<InputSampleNameInBatchModeEvent>()
                        .Publish(new KeyValuePair<string, bool>(this.Key, IsInSimpleNameBatchInputMode));

                    if (IsInSimpleNameBatchInputMode == false)
                    {
                        // when leaving the batch input mode, set the active well from the current selection
                        SetActiveWellOnShallowSelectionChange(ShallowPlateSelectionModel.GetActiveWell(false));
                    }
                },
                n =>
                {
                    return IsPlateSetupPageSelected && IsPlateWellsNotNull();
                });

            MenuClearQuadrantAWellCommand = new RelayCommand(
                n =>
                {
                    EventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Publish(
                        new KeyValuePair<string, PlateSetupWellContextMenuItems>(this.Key,
                            PlateSetupWellContextMenuItems.ClearQuadrantA));
                },
                n =>
                {
                    // Quadrant A covers columns 0–11 and rows 0–7. B, C and D below cover the
                    // other three 12×8 blocks of a 24-column by 16-row layout. IsWellsNotNull also
                    // stores these bounds in fields each time it is evaluated.
                    return IsWellsNotNull(0, 11, 0, 7) && IsPlateSetupPageSelected;
                });

            MenuClearQuadrantBWellCommand = new RelayCommand(
                n =>
                {
                    EventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Publish(
                        new KeyValuePair<string, PlateSetupWellContextMenuItems>(this.Key,
                            PlateSetupWellContextMenuItems.ClearQuadrantB));
                },
                n =>
                {
                    return IsWellsNotNull(12, 23, 0, 7) && IsPlateSetupPageSelected;
                });

            MenuClearQuadrantCWellCommand = new RelayCommand(
                n =>
                {
                    EventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Publish(
                        new KeyValuePair<string, PlateSetupWellContextMenuItems>(this.Key,
                            PlateSetupWellContextMenuItems.ClearQuadrantC));
                },
                n =>
                {
                    return IsWellsNotNull(0, 11, 8, 15) && IsPlateSetupPageSelected;
                });

            MenuClearQuadrantDWellCommand = new RelayCommand(
                n =>
                {
                    EventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Publish(
                        new KeyValuePair<string, PlateSetupWellContextMenuItems>(this.Key,
                            PlateSetupWellContextMenuItems.ClearQuadrantD));
                },
                n =>
                {
                    return IsWellsNotNull(12, 23, 8, 15) && IsPlateSetupPageSelected;
                });

            MenuClearPlateWellCommand = new RelayCommand(
                n =>
                {
                    // Asks for confirmation before clearing the whole plate. A declined prompt
                    // aborts. If no ShowMessageBoxFunc is set, the clear goes ahead without
                    // asking.
                    if (ShowMessageBoxFunc != null &&
                        !ShowMessageBoxFunc(LocalizationManager.GetLocalizedString("ClearPlateMessage")))
                    {
                        return;
                    }
                    EventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Publish(
                        new KeyValuePair<string, PlateSetupWellContextMenuItems>(this.Key,
                            PlateSetupWellContextMenuItems.ClearPlate));
                },
                n =>
                {
                    return IsPlateWellsNotNull() && IsPlateSetupPageSelected;
                });

            MenuAutoIncrementCommand = new RelayCommand(
                n =>
                {
                    EventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Publish(
                        new KeyValuePair<string, PlateSetupWellContextMenuItems>(this.Key,
                            PlateSetupWellContextMenuItems.AutoIncrement));
                },
                n =>
                {
                    // Auto increment needs an active well that has a well type other than BLANK.
                    return IsActiveWellNotNull() && IsPlateSetupPageSelected;
                });

            MenuClearReplicateCommand = new RelayCommand(
                n =>
                {
                    EventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Publish(
                        new KeyValuePair<string, PlateSetupWellContextMenuItems>(this.Key,
                            PlateSetupWellContextMenuItems.ClearReplicate));
                },
                n =>
                {
                    // Clear-replicate is enabled only when a selection model exists and
                    // IsReplicateNumberAssigned reports a replicate assignment.
                    return PlateSetupScreenModel.ShallowPlateSelection != null &&
                           IsReplicateNumberAssigned();
                });

            MenuClearStdQtyAssignmentCommand = new RelayCommand(
                n =>
                {
                    EventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Publish(
                        new KeyValuePair<string, PlateSetupWellContextMenuItems>(this.Key,
                            PlateSetupWellContextMenuItems.ClearStandardQuantityAssignment));
                },
                n =>
                {
                    // Clear-standard-quantity is enabled only when a selection model exists and
                    // IsStandardQuantityNotNull reports an assigned standard quantity.
                    return PlateSetupScreenModel.ShallowPlateSelection != null &&
                           IsStandardQuantityNotNull();
                });

            // No CanExecute predicate is supplied for the PowerPoint export command.
            ExportToPowerPointCommand = new RelayCommand(this.AddImagesToPowerPoint);

            ApplyWellSelectionToAllExperimentsCommand = new RelayCommand(
                n =>
                {
                    // Copies the current plate's selected well indices to every other plate in the
                    // run set. Each other plate is cleared first, so its selection ends up
                    // identical rather than merged. The current plate, at PlateIndex, is left
                    // unchanged.
                    IntegerVector selectedWells = m_shallowPlateSelectionModel.GetSelectedWells();
                    for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                    {
                        if (i != PlateIndex)
                        {
                            m_multiPlateRunScreenSetModel[i].PlateSetupScreenModel.ShallowPlateSelection.DeselectAll(
                                m_includeBoundary);
                            m_multiPlateRunScreenSetModel[i].PlateSetupScreenModel.ShallowPlateSelection.Select(
                                selectedWells);
                        }
                    }
                },
                n =>
                {

                    // Enabled only when multi-experiment options are shown and there are at least
                    // two plates to copy the selection between.
                    return ShowMEAOptions && m_multiPlateRunScreenSetModel != null &&
                           m_multiPlateRunScreenSetModel.PlateCount > 1;
                });

            UndoCommand = new RelayCommand(p =>
            {
                // Undo and redo share UndoRedoEvent for the selected experiment. The boolean is
                // true for undo here and false for redo below.
                m_eventAggregator.GetEvent<UndoRedoEvent>()
                    .Publish(new KeyValuePair<string, bool>(m_experimentService.SelectedExperimentKey,true));
            },
            q =>
            {
                // Availability comes from the "PlateSetup" undo/redo manager of the currently
                // selected experiment.
                var experimentActionManager = m_experimentService.GetUndoRedoManager(m_experimentService.SelectedExperimentKey, "PlateSetup");
                return (experimentActionManager.CanExecuteUndo);
            });

            RedoCommand = new RelayCommand(p =>
            {
                m_eventAggregator.GetEvent<UndoRedoEvent>()
                    .Publish(new KeyValuePair<string, bool>( m_experimentService.SelectedExperimentKey,false));
            },
            q =>
            {
                var experimentActionManager = m_experimentService.GetUndoRedoManager(m_experimentService.SelectedExperimentKey, "PlateSetup");
                return (experimentActionManager.CanExecuteRedo);
            });
        }

        /// <summary>
        /// Check if valid reference dye or reference dye is "Undetermined"
        /// </summary>
        private void CheckForReferenceDye()
        {
            // A negative ReferenceDyeIndex means no reference dye path is set, so no well is
            // changed.
            int pathIndex = PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex;
            if (pathIndex < 0)
            {
                return;
            }

            // For every well that has a well type, the reference-dye optical path gets the
            // protocol's reference dye name and a NaN initial quantity. If that path was a
            // normalizing probe, its normalizer index is reset to -1. Wells with a null WellType
            // are left as they are.
            PlateSetupScreenModel.PlateProtocol.ChangeAll(well =>
            {
                if (well.WellType != null)
                {
                    well[pathIndex].AssignedDyeName = PlateSetupScreenModel.PlateProtocol.ReferenceDye;
                    well[pathIndex].InitialQuantity = Double.NaN;
                    if (well.IsNormalizingProbe(pathIndex))
                    {
                        well.NormalizerDyesIndexes[pathIndex] = -1;
                    }
                }
            });
        }

        /// <summary>
        /// Checks if the replicate values are valid and located next to each other
        /// </summary>
        private void CheckForReplicateError()
        {
            // Skips the check when there is no protocol, the protocol is empty, or the view's well
            // collection and the protocol differ in size. The loop below indexes both by the same
            // well index, so this keeps them aligned.
            if (PlateSetupScreenModel.PlateProtocol == null ||
                WellCollection.Count != PlateSetupScreenModel.PlateProtocol.ElementCount ||
                PlateSetupScreenModel.PlateProtocol.ElementCount == 0)
            {
                return;
            }

            IntegerVector invalidReplicates = PlateSetupScreenModel.PlateProtocol.GetInvalidReplicates();
            for (int wellIndex = 0; wellIndex < PlateSetupScreenModel.PlateProtocol.ElementCount; wellIndex++)
            {
                // A well is flagged when its replicate index appears in the protocol's list of
                // invalid replicates. Every other well has the flag cleared, so earlier errors do
                // not persist.
                WellCollection[wellIndex].IsReplicateError =
                    invalidReplicates.Contains(PlateSetupScreenModel.PlateProtocol[wellIndex].ReplicateIndex);
            }
        }
        #endregion

        /// <summary>
        /// Returns true only when the current plate's selection boundary spans exactly the
        /// protocol's row and column counts. It returns false if the plate index is out of range or
        /// any model along the path is null.
        /// </summary>
        public bool CanZoomOut()
        {
            if (MultiPlateRunScreenSetModel.PlateCount > 0 && MultiPlateRunScreenSetModel.PlateCount > PlateIndex &&
               MultiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel != null &&
               MultiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.ShallowPlateSelection != null &&
               PlateProtocolModel != null)
            {
                ShallowPlateBoundary boundary =
                    MultiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.ShallowPlateSelection.Boundaries;
                // Bound indices are inclusive, hence the +1: a boundary from row 0 to row 7 covers
                // 8 rows.
                int numRows = boundary.EndRowBoundIndex -
                              MultiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.ShallowPlateSelection
                                  .Boundaries.StartRowBoundIndex + 1;
                boundary = MultiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.ShallowPlateSelection.Boundaries;
                int numColumns = boundary.EndColumnBoundIndex -
                                 MultiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.ShallowPlateSelection
                                     .Boundaries.StartColumnBoundIndex + 1;
                return numRows == PlateProtocolModel.RowCount && numColumns == PlateProtocolModel.ColumnCount;
            }
            return false;
        }

        /// <summary>
        /// True when at least one selected well holds a name or an assigned dye. No selection model
        /// or an empty selection gives false.
        /// </summary>
        private bool IsSelectedWellsNotNull()
        {
            if (PlateSetupScreenModel.ShallowPlateSelection == null)
            {
                return false;
            }

            IntegerVector selectedWells = PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();
            if (selectedWells.Length == 0)
            {
                return false;
            }

            foreach (var wellIndex in selectedWells.Data)
            {
                if (!IsWellNull(wellIndex))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsActiveWellNotNull()
        {
            if (PlateSetupScreenModel.PlateProtocol == null)
            {
                return false;
            }

            // BLANK wells count as having no content for this check.
            var activeWell = PlateSetupScreenModel.PlateProtocol.GetActiveWell();

            if (activeWell != null && activeWell.WellType != null &&
                activeWell.WellType != QpcrWellType.BLANK)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scans protocol wells in index order and stops at the first populated one. A null
        /// protocol gives false.
        /// </summary>
        private bool IsPlateWellsNotNull()
        {
            if (PlateSetupScreenModel.PlateProtocol != null)
            {
                for (int wellIndex = 0; wellIndex < PlateSetupScreenModel.PlateProtocol.ElementCount; wellIndex++)
                {
                    if (!IsWellNull(wellIndex))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Records the queried bounds in the shared bound fields before delegating, so each
        /// CanExecute evaluation of a quadrant command overwrites them.
        /// </summary>
        private bool IsWellsNotNull(int startColumnIndex, int endColumnIndex, int startRowIndex, int endRowIndex)
        {
            m_startColumnBoundIndex = startColumnIndex;
            m_endColumnBoundIndex = endColumnIndex;
            m_startRowBoundIndex = startRowIndex;
            m_endRowBoundIndex = endRowIndex;
            return IsQuadrantWellsNotNull(startColumnIndex, endColumnIndex, startRowIndex, endRowIndex);
        }

        private bool IsQuadrantWellsNotNull(int startColumnBoundIndex, int endColumnBoundIndex,
            int startRowBoundIndex, int endRowBoundIndex)
        {
            int numOfColumns = endColumnBoundIndex - startColumnBoundIndex + 1;
            // Row stride is taken as twice the quadrant width, i.e. the full plate width when a
            // quadrant is half the plate. For quadrant D (columns 12–23, start row 8): 12 columns,
            // so stride 24 and start index 8·24+12 = 204.
            int startIndex = startRowBoundIndex * 2 * numOfColumns + startColumnBoundIndex;
            for (int row = startRowBoundIndex; row <= endRowBoundIndex; ++row)
            {
                // Checks the quadrant's columns in the current row and returns on the first
                // populated well.
                for (int wellIndex = startIndex; wellIndex < startIndex + numOfColumns; ++wellIndex)
                {

                    if (!IsWellNull(wellIndex))
                    {
                        return true;
                    }
                }
                // Moves to the same start column in the next row. After row 8 of quadrant D:
                // 2·12·9+12 = 228.
                startIndex = 2 * numOfColumns * (row + 1) + startColumnBoundIndex;
            }
            return false;
        }

        /// <summary>
        /// A well counts as empty unless it has a name or any optical path with an assigned dye
        /// name. A null protocol also reports the well as empty.
        /// </summary>
        private bool IsWellNull(int index)
        {
            if (PlateSetupScreenModel.PlateProtocol != null && PlateSetupScreenModel.PlateProtocol[index].WellName != null)
            {
                return false;
            }

            if (PlateSetupScreenModel.PlateProtocol != null && PlateSetupScreenModel.PlateProtocol[index].OpticalPathList != null)
            {
                for (int opticalPathIndex = 0;
                    opticalPathIndex < PlateSetupScreenModel.PlateProtocol[index].OpticalPathList.ElementCount;
                    ++opticalPathIndex)
                {
                    if (PlateSetupScreenModel.PlateProtocol[index].OpticalPathList[opticalPathIndex].AssignedDyeName !=
                        null)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

    }
}
