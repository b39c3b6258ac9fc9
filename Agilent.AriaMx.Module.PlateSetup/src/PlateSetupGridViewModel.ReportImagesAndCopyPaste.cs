/*
 * Renders the plate setup grid and its legend as images for reports, print pages and
 * PowerPointService slides, and also tears down the view model and handles well copy and paste.
 * SendImage alternates between a plot image and a legend image through the shared m_isLegend flag,
 * so calls are expected to come in plot-then-legend pairs. GetUniqueDyes and GetUniqueWells
 * rebuild DisplayDyes and DisplayWell from the current plate's protocol before each plot or print
 * capture. UnsubscribeEvents detaches model, selection, analysis, worker and well handlers and
 * clears the well collections. PasteWells wraps the paste in one undo action and then re-registers
 * targets and reruns the reference dye and replicate checks.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Practices.Prism.Commands;
using System.Collections.ObjectModel;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.PlateRunData;
using System.Collections.Generic;
using System;
using System.Linq;
using Agilent.AriaMx.Infrastructure.ReportServices;
using System.Windows.Input;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.PlateSetup.Behaviours;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.UndoRedo;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Math;

namespace Agilent.AriaMx.Module.PlateSetup
{
    public partial class PlateSetupGridViewModel : PlateSetupGridBase, IAddPowerPointSlide, INotifyAction
    {
        /// <summary>
        /// Always uses image index 1. Because it goes through SendImage, whether the element is
        /// treated as the plot or the legend depends on the current m_isLegend state.
        /// </summary>
        public void SendImageToReport(FrameworkElement element, PageType pageType, ResultsModule resultsModule)
        {
            SendImage(1, element, pageType, resultsModule);
        }

        /// <summary>
        /// Sends a ready-made bitmap as image index 1 and does not touch m_isLegend.
        /// </summary>
        public void AddToPowerPoint(System.Drawing.Image image)
        {
            AddToPowerPoint(1, image);
        }

        /// <summary>
        /// ExperimentPage makes SendImage send straight to PowerPointService instead of publishing
        /// an event. ResultsModule.None is passed because that event is never raised on this path.
        /// </summary>
        public void AddToPowerPoint(int imageIndex, FrameworkElement element)
        {
            SendImage(imageIndex, element, PageType.ExperimentPage, ResultsModule.None);
        }

        /// <summary>
        /// Builds one print page with exactly two entries, the plot image first and the legend
        /// image second. Unlike SendImage, it does not use or change m_isLegend.
        /// </summary>
        public ReportPageData GetDataForPrint(FrameworkElement plate, FrameworkElement legend, PageType pageType)
        {
            // Any page type other than PlateSetup and AnalysisCriteria keeps this empty page
            // title.
            string title = string.Empty;
            if (pageType == PageType.PlateSetup)
            {
                title = LocalizationManager.PlateSetup;
            }
            else if (pageType == PageType.AnalysisCriteria)
            {
                title = LocalizationManager.SetAnalysisCriteria;
            }
            ReportPageData reportPageData = new ReportPageData
            {
                PageType = pageType,
                Title = title
            };

            // The image title follows m_majorScreen, not pageType, so the page title and the image
            // title are chosen independently.
            ImageData imageData = new ImageData()
            {
                Title = m_majorScreen == MajorScreen.PlateSetup ? LocalizationManager.GetLocalizedString("PlateSetup") : LocalizationManager.GetLocalizedString("SetAnalysisCriteria"),
                Image = ImageHelper.GenerateImage(plate, ImageType.Png),
                AddedInConsolidatedSlide = false,
                PageType = pageType,
                IsLegend = false,
                Tag = "PlotImage"
            };
            reportPageData.ReportDataCollection.Add(imageData);

            // Refreshes the dye and well type lists that the legend shows, so the legend captured
            // below matches the current protocol.
            this.GetUniqueDyes();
            this.GetUniqueWells();

            // The legend is made fully opaque and laid out again before it is captured, so the
            // bitmap is not blank.
            legend.Opacity = 1;
            legend.UpdateLayout();
            ImageData imageDataLegend = new ImageData()
            {
                Title = m_majorScreen == MajorScreen.PlateSetup ? LocalizationManager.GetLocalizedString("PlateSetup") : LocalizationManager.GetLocalizedString("SetAnalysisCriteria"),
                Image = ImageHelper.GenerateImage(legend, ImageType.Png),
                AddedInConsolidatedSlide = false,
                PageType = pageType,
                IsLegend = true,
                Tag = "LegendImage"
            };
            // Sets the legend's opacity back to zero once its bitmap has been taken.
            legend.Opacity = 0;

            reportPageData.ReportDataCollection.Add(imageDataLegend);

            return reportPageData;
        }

        /// <summary>
        /// Does nothing when PowerPointService is null, even for page types that would only publish
        /// an event. With m_isLegend false it captures the plot and sets the flag. The next call
        /// captures the legend and clears the flag again.
        /// </summary>
        private void SendImage(int imageIndex, FrameworkElement element, PageType pageType, ResultsModule resultsModule)
        {
            if (this.PowerPointService == null)
                return;

            // This is the plot branch. The dye and well lists are refreshed first so that the
            // legend captured on the following call shows current data.
            if (!m_isLegend)
            {
                this.GetUniqueDyes();
                this.GetUniqueWells();

                // grid stays null unless this is a multiple-experiments view, so the size restore
                // further down runs only in that case.
                System.Windows.Controls.Grid grid = null;
                if (this.IsMultipleExperimentsType)
                {
                    ///Need to force it to redraw with the width and height of the power point slide.
                    grid = TreeHelper.FindParent<Grid>(element);

                    // A fixed size forces a layout pass at slide dimensions before rendering. The
                    // parent grid is also invalidated and laid out so that the element actually
                    // takes that size.
                    element.Width = 720;
                    element.Height = 540;
                    element.UpdateLayout();

                    if (grid != null)
                    {
                        grid.InvalidateVisual();
                        grid.UpdateLayout();
                    }

                    element.RefreshDependencyObject();
                }

                // Only the plot image carries a title and the consolidated-slide flag. The legend
                // image built in the other branch has neither.
                ImageData imageData = new ImageData()
                {
                    Title = m_majorScreen == MajorScreen.PlateSetup ? LocalizationManager.GetLocalizedString("PlateSetup") : LocalizationManager.GetLocalizedString("SetAnalysisCriteria"),
                    ImageIndex = imageIndex,
                    Image = ImageHelper.GenerateImage(element, ImageType.Png),
                    AddedInConsolidatedSlide = m_addImageInPowerPointConsolidatedSlide,
                    PageType = pageType,
                    IsLegend = m_isLegend
                };

                // Setting Width and Height to NaN returns the element to automatic sizing, so it
                // fits its container again after the fixed-size capture.
                if (grid != null)
                {
                    element.Width = Double.NaN;
                    element.Height = Double.NaN;
                    grid.InvalidateVisual();
                    grid.UpdateLayout();
                }

                // Experiment pages go straight to a slide. Other page types publish
                // PlotImageAvailableEvent, keyed by this view model's Key and carrying the results
                // module, so subscribers can tell which experiment and module the image belongs
                // to.
                if (pageType == PageType.ExperimentPage)
                {
                    PowerPointService.SendToSlide(imageData);
                }
                else
                {
                    EventAggregator.GetEvent<PlotImageAvailableEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, ImageData>>(Key, new KeyValuePair<ResultsModule, ImageData>(resultsModule, imageData)));
                }

                // Makes the next call capture the legend.
                m_isLegend = true;
            }
            else
            {
                // The legend is never added to the consolidated slide. Its
                // ConsolidatedSlideImageIndex is set to the same index as its ImageIndex.
                ImageData imageData = new ImageData()
                {
                    ImageIndex = imageIndex,
                    Image = ImageHelper.GenerateImage(element, ImageType.Png),
                    AddedInConsolidatedSlide = false,
                    PageType = pageType,
                    ConsolidatedSlideImageIndex = imageIndex,
                    IsLegend = m_isLegend
                };

                if (pageType == PageType.ExperimentPage)
                {
                    PowerPointService.SendToSlide(imageData);
                }
                else
                {
                    EventAggregator.GetEvent<PlotImageAvailableEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, ImageData>>(Key, new KeyValuePair<ResultsModule, ImageData>(resultsModule, imageData)));
                }

                // Makes the next call capture the plot again.
                m_isLegend = false;
            }

        }

        /// <summary>
        /// Sends an existing bitmap without rendering anything and without changing m_isLegend.
        /// PageType is not set here, so it keeps whatever default ImageData gives it.
        /// </summary>
        public void AddToPowerPoint(int imageIndex, System.Drawing.Image image)
        {
            if (this.PowerPointService == null)
                return;

            ImageData imageData = new ImageData()
            {
                Title = m_majorScreen == MajorScreen.PlateSetup ? LocalizationManager.GetLocalizedString("PlateSetup") : LocalizationManager.GetLocalizedString("SetAnalysisCriteria"),
                ImageIndex = imageIndex,
                Image = image,
                AddedInConsolidatedSlide = m_addImageInPowerPointConsolidatedSlide,
                ConsolidatedSlideImageIndex = imageIndex
            };

            PowerPointService.SendToSlide(imageData);
        }

        /// <summary>
        /// Resolves each dye name assigned in the current plate's protocol, first from the dye
        /// configuration and then through GetTargetInfo. Names that neither source resolves are
        /// dropped. Nothing changes when there is no protocol model or when PlateIndex is not below
        /// PlateCount.
        /// </summary>
        private void GetUniqueDyes()
        {
            if (this.m_plateProtocolModel == null)
                return;

            if (this.m_multiPlateRunScreenSetModel.PlateCount <= this.PlateIndex)
                return;
            HashSet<string> uniqueTargets = this.m_multiPlateRunScreenSetModel[this.PlateIndex].PlateSetupScreenModel.PlateProtocol.GetUniqueAssignedDyeNames();

            ObservableCollection<DyeInfo> displayDyes = new ObservableCollection<DyeInfo>();
            DyeInfo dyeInfoPlotSetup;
            foreach (string dyeName in uniqueTargets)
            {
                dyeInfoPlotSetup = this.m_multiPlateRunScreenSetModel[this.PlateIndex].PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration.GetDyeInfo(dyeName);

                // The fallback covers assigned names that the dye configuration does not return,
                // such as user target names. These get a color derived from their optical path
                // instead.
                dyeInfoPlotSetup = dyeInfoPlotSetup ?? GetTargetInfo(dyeName);

                if (dyeInfoPlotSetup != null)
                {
                    displayDyes.Add(dyeInfoPlotSetup);
                }
            }

            this.DisplayDyes = displayDyes;
        }

        /// <summary>
        /// Looks up the optical path index of the name in m_plateProtocolModel and turns it into a
        /// brush using that index of DefaultOpticalPathList. It uses the first plate's dye
        /// configuration, index 0, whatever PlateIndex is. A negative index returns null, which
        /// makes GetUniqueDyes skip the name.
        /// </summary>
        private DyeInfo GetTargetInfo(string targetName)
        {
            int findIndex = this.m_plateProtocolModel.GetPathForAssignedDye(targetName);
            if (findIndex >= 0)
            {
                System.Windows.Media.Brush targetColor = DyeNameToForegroundConverter.ConvertToBrush(
                    this.m_multiPlateRunScreenSetModel[0].PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration, 
                    targetName,
                    this.m_plateProtocolModel.DefaultOpticalPathList[findIndex]
                    );
                return new DyeInfo(targetName, targetColor, false);

            }
            return null;
        }

        /// <summary>
        /// Copies the protocol's unique well types into a new collection and assigns it to
        /// DisplayWell, under the same null and plate-index guards as GetUniqueDyes.
        /// </summary>
        private void GetUniqueWells()
        {
            if (this.m_plateProtocolModel == null)
                return;

            if (this.m_multiPlateRunScreenSetModel.PlateCount <= this.PlateIndex)
                return;
            HashSet<IWellType> uniqueWellTypes = this.m_multiPlateRunScreenSetModel[this.PlateIndex].PlateSetupScreenModel.PlateProtocol.GetUniqueWellTypes();

            ObservableCollection<IWellType> displayWells = new ObservableCollection<IWellType>();
            foreach (IWellType wellTypePlotSetup in uniqueWellTypes)
            {
                displayWells.Add(wellTypePlotSetup);
            }

            this.DisplayWell = displayWells;
        }

        /// <summary>
        /// Each detach is guarded along its whole member path, so a view model that was only partly
        /// set up can still be torn down. The instrument data handlers are removed only when the
        /// original display mode is RunData.
        /// </summary>
        public override void UnsubscribeEvents()
        {
            if (m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.PlateRunInstrumentData != null && 
                OriginalWellDisplayMode == WellDisplayMode.RunData)
            {
                m_plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataClearNotification -= PlateRunInstrumentData_InstrumentDataClearNotification;
                m_plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataChanged -= this.PlateRunInstrumentData_InstrumentDataChanged;
                m_plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataStructureChanged -= this.PlateRunInstrumentData_InstrumentDataStructureChanged;
            }

            if (this.m_shallowPlateSelectionModel != null)
            {
                this.m_shallowPlateSelectionModel.SelectionChanged -= this.ShallowPlateSelectionModel_SelectionChanged;
            }

            if (this.PlateProtocolModel != null)
            {
                this.PlateProtocolModel.ElementCollectionChanged -= this.PlateProtocolModel_ElementCollectionChanged;
                this.PlateProtocolModel.PropertyChanged -= this.PlateProtocolModel_PropertyChanged;
            }

            if (this.m_plateRunScreenSetModel != null && this.m_plateRunScreenSetModel.AnalysisScreenModel != null &&
                this.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null)
            {
                this.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged -= this.AnalysisCriteria_ReplicateUsageChanged;
            }

            // The threshold handler is removed only when that result type is present, which avoids
            // a KeyNotFoundException from the dictionary indexer.
            if (this.m_multiPlateRunScreenSetModel != null && this.m_multiPlateRunScreenSetModel.PlateCount > 0 &&
                this.m_multiPlateRunScreenSetModel.AnalysisModel != null &&
                this.m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null &&
                this.m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults != null &&
                this.m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
            {
                this.m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult].AnalysisResultChanged -= this.ThresholdResult_AnalysisResultChanged;
            }
            
            if (this.m_multiPlateRunScreenSetModel != null && this.m_multiPlateRunScreenSetModel.PlateCount > 0 &&
                this.m_multiPlateRunScreenSetModel.AnalysisModel != null && this.m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
            {
                this.m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged -= this.FluorescenseTerm_PropertyChanged;
            }
            if (this.m_multiPlateRunScreenSetModel != null
                && this.m_multiPlateRunScreenSetModel.AnalysisModel != null
                && this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null
                )
            {
                this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= FilterModel_OnFilterChange;
            }

            // CancelAsync only requests cancellation. Detaching the handlers and nulling the field
            // stops any later completion from reaching this view model, and lets
            // UpdateRawDataPlots create a fresh worker if it is called again.
            if (m_updateRawDataPlotWorker != null)
            {
                if (m_updateRawDataPlotWorker.IsBusy)
                {
                    m_updateRawDataPlotWorker.CancelAsync();
                }
                m_updateRawDataPlotWorker.DoWork -= UpdateRawDataPlotWorker_DoWork;
                m_updateRawDataPlotWorker.RunWorkerCompleted -= UpdateRawDataPlotWorker_RunWorkerCompleted;
                m_updateRawDataPlotWorker = null;
            }

            if (m_updateInstrumentDataChangedWorker != null)
            {
                // Queued instrument data events are discarded before the worker is stopped.
                m_instrumentDataEventQueue.Clear();
                if (m_updateInstrumentDataChangedWorker.IsBusy)
                {
                    m_updateInstrumentDataChangedWorker.CancelAsync();
                }
                m_updateInstrumentDataChangedWorker.DoWork -= UpdateInstrumentDataChangedWorker_DoWork;
                m_updateInstrumentDataChangedWorker.RunWorkerCompleted -= UpdateInstrumentDataChangedWorker_RunWorkerCompleted;
                m_updateInstrumentDataChangedWorker = null;
            }

            if (this.WellsToDisplay != null)
            {                
                // Each well's own handler and each of its dyes' handlers are detached before the
                // well unsubscribes itself, and the list is cleared only after the loop.
                foreach (Well well in this.WellsToDisplay)
                {
                    well.PropertyChanged -= this.Well_PropertyChanged;
                    foreach (Dye dye in well.Dyes)
                    {
                        dye.PropertyChanged -= this.Well_DyePropertyChanged;
                    }
                    well.UnsubscribeEvents();
                }
                this.WellsToDisplay.Clear();
            }

            if (this.WellCollection != null)
            {
                foreach (Well well in this.WellCollection)
                {
                    well.UnsubscribeEvents();
                }

                this.WellCollection.Clear();
            }

            // Leaves the same undo/redo manager, for this Key and "PlateSetup", that PasteWells
            // uses to group its changes.
            this.m_experimentService.GetUndoRedoManager(Key, "PlateSetup").Unregister(this);

           
        }

        /// <summary>
        /// This is for the real time update of raw data plots
        /// </summary>
        /// <param name="e"></param>
        private void UpdateRawDataPlots(ItemEventArgs<IPlateProtocolWell> e)
        {
            // HRM manual-call changes never trigger a raw data redraw.
            if (e.IsHRMManulCallChangedEventArgs())
            {
                return;
            }
            // Redraws happen only when showing run data and the MEA options are hidden.
            if (this.OriginalWellDisplayMode == WellDisplayMode.RunData && !ShowMEAOptions)
            {
                ItemChangedEventArgs<IPlateProtocolWell> itemChangedEventTemp = e as ItemChangedEventArgs<IPlateProtocolWell>;
                if (itemChangedEventTemp != null)
                {
                    ItemChangedEventArgs<IPlateProtocolOpticalPath> opticalPathChangedEvent = itemChangedEventTemp.CauseEventArgs as ItemChangedEventArgs<IPlateProtocolOpticalPath>;

                    // Only well type changes and optical path changes inside a well change lead to
                    // a redraw.
                    if (itemChangedEventTemp.CauseEventArgs is WellTypeChangedEventArgs || opticalPathChangedEvent != null)
                    {
                        // The worker is created lazily and then reused. UnsubscribeEvents sets it
                        // back to null.
                        if (m_updateRawDataPlotWorker == null)
                        {
                            m_updateRawDataPlotWorker = new BackgroundWorker();
                            m_updateRawDataPlotWorker.WorkerSupportsCancellation = true;
                            m_updateRawDataPlotWorker.DoWork += UpdateRawDataPlotWorker_DoWork;
                            m_updateRawDataPlotWorker.RunWorkerCompleted += UpdateRawDataPlotWorker_RunWorkerCompleted;
                        }

                        if (!m_updateRawDataPlotWorker.IsBusy)
                        {
                            m_updateRawDataPlotWorker.RunWorkerAsync();
                        }
                        else
                        {
                            // While a run is already in progress, the request only sets
                            // m_updateRunData, so several changes during one run collapse into a
                            // single flag.
                            m_updateRunData = true;                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns only when a multi-plate model exists and holds zero plates. A null model still
        /// goes on to the copy.
        /// </summary>
        public void CopyWells()
        {
            if (this.MultiPlateRunScreenSetModel != null && this.MultiPlateRunScreenSetModel.PlateCount == 0)
                return;

            WellCopyPaste.CopyWells(null, this.m_plateRunScreenSetModel);
        }

        public void PasteWells()
        {
            if (this.MultiPlateRunScreenSetModel != null && this.MultiPlateRunScreenSetModel.PlateCount == 0)
                return;

            // Shows a wait cursor for the whole paste. It is reset both in the catch block and in
            // finally.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // ValueIsAdjusting and the StartAction/EndAction pair group the paste into one
                // undo step. The finally block always closes both, even when the paste throws.
                this.PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = true;
                this.m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();

                ReadOnlyCollection<QpcrWellType> availableWells = null;

                // An original UserDefined protocol takes priority. For example, original
                // UserDefined with current QuantitativePCR gives the UserDefined well list, while
                // original QuantitativePCR with current MeltCurve gives the AlleleDiscrimination
                // list.
                ProtocolType protocolType = m_plateRunScreenSetModel.OriginalProtocolType == ProtocolType.UserDefined ? m_plateRunScreenSetModel.OriginalProtocolType : m_plateRunScreenSetModel.CurrentProtocolType;

                // MeltCurve shares the allele discrimination well types. EndpointGenotyping and
                // any unlisted protocol fall back to the quantitative PCR types.
                switch (protocolType)
                {
                    case ProtocolType.ComparativeQuantitation:
                        availableWells = QpcrWellType.ComparativeQuantification;
                        break;
                    case ProtocolType.AlleleDiscrimination:
                    case ProtocolType.MeltCurve:
                        availableWells = QpcrWellType.AlleleDiscrimination;
                        break;
                    case ProtocolType.UserDefined:
                        availableWells = QpcrWellType.UserDefined;
                        break;
                    case ProtocolType.QuantitativePCR:
                    case ProtocolType.EndpointGenotyping:
                    default:
                        availableWells = QpcrWellType.QuantitativePCR;
                        break;
                }

                // Removes the well types listed in WellTypeFilters from the allowed set. The
                // result is the list of types passed to the paste.
                List<QpcrWellType> copiedWells = availableWells.Where(well => !this.PlateProtocolModel.WellTypeFilters.Contains(well)).ToList();

                // NO_RT is added for a UserDefined specific well type unless the filters exclude
                // it.
                if (m_plateRunScreenSetModel.SpecificWellType == SpecificWellType.UserDefined && !this.PlateProtocolModel.WellTypeFilters.Contains(QpcrWellType.NO_RT))
                    copiedWells.Add(QpcrWellType.NO_RT);

                WellCopyPaste.PasteWells(true, m_plateRunScreenSetModel, copiedWells);
                // For every selected well, the assigned dye name on each default optical path is
                // registered as a target in the dye configuration.
                IntegerVector selectedWells = this.PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();

                foreach (int wellPosition in selectedWells)
                {
                    for (int currentOpticalPath = 0; currentOpticalPath < this.PlateProtocolModel.DefaultOpticalPathList.Count; currentOpticalPath++)
                        this.PlateProtocolModel.AriaMxDyeConfiguration.AddTarget(this.PlateSetupScreenModel.PlateProtocol[wellPosition].OpticalPathList[currentOpticalPath].AssignedDyeName);
                }

                // The pasted wells can change reference dyes and replicates, so both checks are
                // rerun.
                this.CheckForReferenceDye();

                this.CheckForReplicateError();

                if (this.m_eventAggregator != null)
                {
                    // Tells the minimap and the target colors of this plate to refresh for this
                    // experiment Key.
                    this.m_eventAggregator.GetEvent<UpdateMinimapWellsEvent>().Publish(Key);
                    this.m_eventAggregator.GetEvent<UpdateTargetColorEvent>().Publish(new KeyValuePair<string, Tuple<int, string>>(Key, new Tuple<int, string>(this.PlateIndex, null)));
                }
            }
            catch (Exception exception)
            {
                Mouse.OverrideCursor = null;
                ShowErrorMessageAction(exception.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                this.PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = false;
                this.m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
            }

            return;
        }

        /// <summary>
        /// Replicate errors are checked again whenever the plate index changes.
        /// </summary>
        protected override void PlateIndexChanged()
        {
            this.CheckForReplicateError();
        }

        /// <summary>
        /// Only sets IsModified_Report. Nothing is published here.
        /// </summary>
        private void PublishPlateSetupChangedEvent()
        {
            IsModified_Report = true;
        }        

        /// <summary>
        /// Reports an error when the selection mixes an allele A or allele B positive control with
        /// a calibrator, for example one ALLELE_A_POSITIVE_CONTROL well and one CALIBRATOR well. In
        /// that case it also publishes UndoRedoEvent with true for this Key.
        /// </summary>
        public void CheckSelectedWells()
        {
            List<string> selectedWells = WellCollection.Where(n => n.IsSelected).Select(n => n.WellType).ToList();
            if (selectedWells.Contains(QpcrWellType.ALLELE_A_POSITIVE_CONTROL.Name) ||
                selectedWells.Contains(QpcrWellType.ALLELE_B_POSITIVE_CONTROL.Name))
            {
                if (selectedWells.Contains(QpcrWellType.CALIBRATOR.Name))
                {
                    if (ShowErrorMessageAction != null)
                        ShowErrorMessageAction(LocalizationManager.GetLocalizedString("UserDefinedChangeExperimentTypeError"));
                    m_eventAggregator.GetEvent<UndoRedoEvent>().Publish(new KeyValuePair<string, bool>(Key, true));
                }
            }
        }

        /// <summary>
        /// Recalculates Cq only when the original display mode is AnalysisData.
        /// </summary>
        private void UpdateCqInAnalysisCriteriaPage()
        {
            if (this.OriginalWellDisplayMode == WellDisplayMode.AnalysisData)
            {
                this.UpdateCq();
            }
        }
    }
}
