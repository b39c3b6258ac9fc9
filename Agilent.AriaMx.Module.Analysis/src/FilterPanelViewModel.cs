/*
 * Drives a checkbox panel that shows or hides dyes (targets), well types or whole experiments
 * across the plates of a multi-plate run. Setting FilterType clears the list and rebuilds it from
 * each plate's display targets or wells. An item is checked when its name is absent from that
 * plate's filter list in the shared FilterModel. User toggles go to FilterModel.ToggleFilter.
 * FilterModel.FilterChanged, plate protocol changes and Prism aggregator events scoped by Key all
 * lead back into UpdateElements, which reconciles the list, and the checked count is folded into
 * TargetStatus or WellStatus and published.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Media;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Events;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Module.Analysis
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class FilterPanelViewModel : QPCRViewModelBase
    {
        #region Fields

        /// <summary>
        /// Appended by GetExperimentDisplayName after an experiment name that was cut to its
        /// maximum length.
        /// </summary>
        private static string s_fileNameSuffix = "...";
        private string m_title;
        /// <summary>
        /// Aggregate check state for the Dye panel. Its setter publishes it so the matching filter
        /// button can change its image.
        /// </summary>
        private TargetStatus m_targetStatus;
        /// <summary>
        /// Aggregate check state that SetElementStatus computes for every type other than Dye,
        /// Experiment included.
        /// </summary>
        private TargetStatus m_wellStatus;
        /// <summary>
        /// Items bound to the checkbox list. Dye and Well items built here get
        /// FilterElements_PropertyChanged attached, so a colour edit on an item is written back to
        /// the plate protocols.
        /// </summary>
        private ObservableCollection<FilterElementData> m_filterElements = new ObservableCollection<FilterElementData>();
        private List<string> m_currentFilterElements = new List<string>();
        /// <summary>
        /// Re-entrancy guard for PlateProtocol_ElementChanged. It is set while one protocol change
        /// is being dispatched, so nested change notifications raised during that dispatch are
        /// ignored.
        /// </summary>
        private bool m_isUpdatingFilterElements;
        private FilterType m_filterType;
        /// <summary>
        /// The analysis model's filter model, captured by SetAnalysisModel once plates exist. It
        /// stays null before that, and the methods that use it check for null.
        /// </summary>
        private FilterModel m_filterModel;
        /// <summary>
        /// Created lazily by UpdateFilterElements. The refresh itself runs in its
        /// RunWorkerCompleted handler, so protocol changes are handled after the worker finishes
        /// rather than inside the change notification.
        /// </summary>
        private BackgroundWorker m_updateFilterWorker;
        private bool m_isCustomizeColor;
        /// <summary>
        /// Identifies the page hosting this panel. CustomizeTargetColorEvent payloads must carry
        /// the same page, and SelectColorPanelOpen publishes it.
        /// </summary>
        private Pages m_filterPanelPage;

        /// <summary>
        /// Tokens of the aggregator subscriptions. Each is kept so
        /// UnsubscribeEventAggregatorLocalEvents can remove that exact subscription and reset the
        /// token to null.
        /// </summary>
        private SubscriptionToken m_unsubscribeEventHandlersToken = null;
        private SubscriptionToken m_updateTargetColorToken = null;
        private SubscriptionToken m_customizeTargetColorEventToken = null;
        private SubscriptionToken m_toggleSelectedExperimentModeEventToken = null;
        private SubscriptionToken m_plateIndexChangedEventToken = null;
        private SubscriptionToken m_updateImportedPlateSetupToken = null;
        private SubscriptionToken m_savePostRunCompleteToken = null;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Constructor for manual creation. The key given here scopes every aggregator filter
        /// below, because payloads are matched against Key.
        /// </summary>
        public FilterPanelViewModel(string key) : base()
        {
            base.Key = key;
            // For Filter data refresh
            this.m_filterElements = new ObservableCollection<FilterElementData>();
            // If the base constructor left no aggregator, one is resolved from the service
            // locator. Otherwise, subscriptions already made through the existing aggregator are
            // removed via the overridden UnsubscribeEventAggregatorEvents, which also clears the
            // local tokens.
            if (this.m_eventAggregator == null)
            {
                this.m_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            }
            else
            {
                this.UnsubscribeEventAggregatorEvents();
            }
        }

        /// <summary>
        /// Composition constructor; all dependencies go to the base class, and Key is left for the
        /// caller to set.
        /// </summary>
        [ImportingConstructor]
        public FilterPanelViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container) :
            base(eventAggregator, service, container)
        {
        }

        /// <summary>
        /// Called by the IsCustomizeColor setter on every assignment. The setter invokes it without
        /// a null check, so it must be assigned before IsCustomizeColor is set.
        /// UnsubscribeEventAggregatorLocalEvents clears it.
        /// </summary>
        public Action IsCustomizeColorAction { get; set; }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// In multi-experiment mode, true limits list reconciliation and toggles to
        /// SelectedPlateIndex; false merges all plates. It is set from
        /// ToggleSelectedExperimentModeEvent.
        /// </summary>
        public bool ShowSelectedExperimentDataOnly { get; set; }

        public Pages FilterPanelPage
        {
            get
            {
                return this.m_filterPanelPage;
            }
            set
            {
                // An unchanged page returns early, so no change notification is raised.
                if (this.m_filterPanelPage == value)
                {
                    return;
                }
                this.m_filterPanelPage = value;
                this.RaisePropertyChanged(() => this.FilterPanelPage);
            }
        }
        public FilterType FilterType
        {
            get
            {
                return this.m_filterType;
            }
            set
            {
                // Assigning the same type returns before InitializeFilterPanel, so no rebuild
                // happens. Callers that need a rebuild with the current type call
                // InitializeFilterPanel directly.
                if (this.m_filterType == value)
                {
                    return;
                }

                this.m_filterType = value;
                this.RaisePropertyChanged(() => this.FilterType);

                // Every real change of type rebuilds the list from scratch.
                this.InitializeFilterPanel(value);
            }
        }

        public string Title
        {
            get
            {
                return this.m_title;
            }
            set
            {
                if (this.m_title == value)
                {
                    return;
                }
                this.m_title = value;
                this.RaisePropertyChanged(() => this.Title);
            }
        }

        public TargetStatus TargetStatus
        {
            get
            {
                return this.m_targetStatus;
            }
            set
            {
                if (this.m_targetStatus == value)
                {
                    return;
                }
                this.m_targetStatus = value;
                this.RaisePropertyChanged(() => this.TargetStatus);
                // The pair is published with this panel's Key, so only the button bound to this
                // panel reacts. Unchanged values returned earlier and publish nothing.
                if (this.m_eventAggregator != null)
                {
                    this.m_eventAggregator.GetEvent<UpdateTargetFilterButtonImageEvent>().Publish(new KeyValuePair<string, TargetStatus>(this.Key, this.TargetStatus));
                }
            }
        }

        public TargetStatus WellStatus
        {
            get
            {
                return this.m_wellStatus;
            }
            set
            {
                if (this.m_wellStatus == value)
                {
                    return;
                }
                this.m_wellStatus = value;
                this.RaisePropertyChanged(() => this.WellStatus);
                if (this.m_eventAggregator != null)
                {
                    // Published with Key in the same way as TargetStatus, but on the well-button
                    // event.
                    this.m_eventAggregator.GetEvent<UpdateWellFilterButtonImageEvent>().Publish(new KeyValuePair<string, TargetStatus>(this.Key, this.WellStatus));
                }
            }
        }

        public ObservableCollection<FilterElementData> FilterElements
        {
            get
            {
                return this.m_filterElements;
            }
            set
            {
                // Only a different collection instance replaces the list and notifies. Item
                // changes inside the collection go through ObservableCollection's own
                // notifications.
                if (this.m_filterElements == value)
                {
                    return;
                }
                this.m_filterElements = value;
                this.RaisePropertyChanged(() => this.FilterElements);
            }
        }

        public bool IsCustomizeColor
        {
            get
            {
                return this.m_isCustomizeColor;
            }
            set
            {
                // There is no equality check, so every assignment invokes the callback and raises
                // PropertyChanged, even with an unchanged value.
                this.m_isCustomizeColor = value;

                this.IsCustomizeColorAction.Invoke();

                this.RaisePropertyChanged(() => this.IsCustomizeColor);
            }
        }

        /// <summary>
        /// Plate index used to pick the per-plate DyeFilter and WellTypeFilter entries.
        /// PostUpdateForNewMultiPlateRunScreenSetModel and PlateIndexChangedEvent set it.
        /// </summary>
        public int SelectedPlateIndex { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Selects the plate to show and reinitializes the filter panel.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            //If multiple experiments have been imported, set the Selected Experiment to be the last imported experiment.
            if (this.IsMultipleExperimentsType && this.m_multiPlateRunScreenSetModel.PlateCount > 0)
            {
                // Scans from the last plate backwards for the first plate that is not filtered.
                // Example: with plates 0–2 and plate 2 filtered, index 1 is chosen. If every plate
                // is filtered, SelectedPlateIndex keeps its previous value.
                for (int i = this.m_multiPlateRunScreenSetModel.PlateCount - 1; i >= 0; i--)
                {
                    if (!this.m_multiPlateRunScreenSetModel.IsPlateFiltered(i))
                    {
                        this.SelectedPlateIndex = i;
                        break;
                    }
                }
            }
            else
            {
                // With a single experiment or no plates, plate 0 is selected.
                this.SelectedPlateIndex = 0;
            }

            // Calls InitializeFilterPanel rather than the FilterType setter, because the setter
            // skips an unchanged type and the list must be rebuilt for the new plate set.
            this.InitializeFilterPanel(this.FilterType);
        }

        /// <summary>
        /// Initializes Events.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            // Subscriptions stay alive until removed (keepSubscriberReferenceAlive is true). Each
            // filter compares the payload with Key, so panels sharing the aggregator only react to
            // their own events.
            base.InitializeAggregateEvents();
            // The destructors/etc don't work as before, so give both of these events the Unsubscribe per Key
            this.m_unsubscribeEventHandlersToken = this.m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe(n =>
            {
                // Published per key to detach this panel's model-level handlers. Aggregator
                // subscriptions are left in place.
                this.UnsubscribeEvents();
            }, ThreadOption.PublisherThread, true, n => n == this.Key);

            this.m_customizeTargetColorEventToken = this.m_eventAggregator.GetEvent<CustomizeTargetColorEvent>().Subscribe(n =>
            {
                //if mouse click from left panel, means the context menu will not receive openning event, it must be close it.
                this.IsCustomizeColor = this.FilterType == FilterType.Dye ? n.Value.Value : false;
            }, ThreadOption.UIThread, true, n => n.Key == this.Key && n.Value.Key == this.FilterPanelPage);

            this.m_toggleSelectedExperimentModeEventToken = this.m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Subscribe(n =>
            {
                // The mode is stored before UpdateElements, which decides between merged and
                // per-plate reconciliation from it.
                this.ShowSelectedExperimentDataOnly = n.Value;
                this.UpdateElements();
            }, ThreadOption.UIThread, true, n => n.Key == this.Key);

            this.m_plateIndexChangedEventToken = this.m_eventAggregator.GetEvent<PlateIndexChangedEvent>().Subscribe(n =>
            {
                // The new index is stored first, because UpdateElements and UpdateElementsStates
                // read the filter lists at SelectedPlateIndex.
                this.SelectedPlateIndex = n.Value;
                this.UpdateElements();
            }, ThreadOption.UIThread, true, n => n.Key == this.Key);

            // Fires on an imported plate setup with this Key as payload. It detaches the model
            // handlers, then reselects the plate and rebuilds, which reattaches the handlers to
            // the current plate models.
            this.m_updateImportedPlateSetupToken = this.m_eventAggregator.GetEvent<UpdateImportedPlateSetupEvent>().Subscribe(n =>
            {
                //unsubscribe all related event handlers
                this.UnsubscribeEvents();

                // Added for Undo/Redo purposes
                this.PostUpdateForNewMultiPlateRunScreenSetModel();
            }, ThreadOption.UIThread, true, n => n == this.Key);

            // A completed post-run save gets the same detach, reselect and rebuild sequence as an
            // imported setup.
            this.m_savePostRunCompleteToken = this.m_eventAggregator.GetEvent<SavePostRunExperimentCompletedEvent>().Subscribe(n =>
            {
                //unsubscribe all related event handlers
                this.UnsubscribeEvents();

                // Added for Undo/Redo purposes
                this.PostUpdateForNewMultiPlateRunScreenSetModel();
            }, ThreadOption.UIThread, true, n => n == this.Key);

        }

        /// <summary>
        /// Reinitializes the filter panel for the given filter type.
        /// </summary>
        /// <param name="filterType"></param>
        private void InitializeFilterPanel(FilterType filterType)
        {
            // Handlers are detached while the old items are still in the list, because each item
            // loses its PropertyChanged handler here before Clear drops it. SetAnalysisModel then
            // attaches handlers to the new items and models.
            this.UnsubscribeEvents();
            this.FilterElements.Clear();

            this.SetAnalysisModel(filterType);
        }

        /// <summary>
        /// Handles the 'FilterElement' CheckBox selection change.
        /// </summary>
        /// <param name="elementName"></param>
        public void OnFilterElementSelectionChanged(string elementName)
        {
            if (this.m_filterModel != null)
            {
                // Matches by displayed name and takes the first hit. Dye and Well lists are built
                // without duplicate names, so at most one item matches there.
                IEnumerable<FilterElementData> FilterElementsList = from d in this.FilterElements where d.ElementName == elementName select d;
                if (FilterElementsList.Count() > 0)
                {
                    FilterElementData FilterElementData = FilterElementsList.First();

                    //In case if it's target when user checked/unchecked any dye , deselect all the ref dye
                    if (this.m_filterType == FilterType.Dye)
                    {
                        // For a dye panel, the clicked name goes to the filter model's manual
                        // reference-dye list before the toggle is applied.
                        this.m_filterModel.UpdateManuallyFilteredRefDyesList(FilterElementData.ElementName);
                    }

                    // The experiment list shows shortened names, one element per plate in plate
                    // order, while the experiment filter is keyed by the full name.
                    string filterName = this.m_filterType == FilterType.Experiment ?
                        this.m_multiPlateRunScreenSetModel[this.FilterElements.IndexOf(FilterElementData)].Name : FilterElementData.ElementName;
                    // The second argument is true only when multiple experiments are shown merged,
                    // i.e. not limited to the selected plate. The plate index is
                    // SelectedPlateIndex in both cases.
                    this.m_filterModel.ToggleFilter(this.SelectedPlateIndex, this.IsMultipleExperimentsType && !this.ShowSelectedExperimentDataOnly, filterName, this.m_filterType);
                }

                // Runs even when no item matched, so the aggregate status always reflects the
                // current list after a click.
                this.SetElementStatus();
            }
        }

        /// <summary>
        /// Configure the UI of FilterPanel.
        /// </summary>
        /// <param name="filterType"></param>
        public void SetAnalysisModel(FilterType filterType)
        {
            // Assigns the field, not the FilterType property, so this method does not trigger
            // another rebuild through the setter.
            this.m_filterType = filterType;
            if (this.m_filterType != FilterType.Dye)
            {
                // The target-colour subscription exists only while the panel shows dyes. Leaving
                // Dye mode removes it and resets the token.
                if (this.m_eventAggregator != null && this.m_updateTargetColorToken != null)
                {
                    this.m_eventAggregator.GetEvent<UpdateTargetColorEvent>().Unsubscribe(this.m_updateTargetColorToken);
                    this.m_updateTargetColorToken = null;
                }
            }
            else if (this.m_eventAggregator != null && this.m_updateTargetColorToken == null)
            {
                this.m_updateTargetColorToken = this.m_eventAggregator.GetEvent<UpdateTargetColorEvent>().Subscribe(n =>
                {
                    this.UpdateElements();
                }, ThreadOption.PublisherThread, true, n => n.Key == this.Key);
            }

            // For example, Dye gives "Dye Type".
            this.Title = this.m_filterType.ToString() + " Type";
            // With no plate model or zero plates, the list stays empty and m_filterModel keeps
            // whatever it held before.
            if (this.m_multiPlateRunScreenSetModel != null && this.m_multiPlateRunScreenSetModel.PlateCount > 0)
            {
                this.m_filterModel = this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel;

                List<string> currentFilterElements = new List<string>();
                // Names are merged across plates, and the first plate that lists a name supplies
                // its colour and check state. Example: plate 0 shows A,B and plate 1 shows B,C,
                // which gives A,B,C, with B taken from plate 0.
                if (filterType == FilterType.Dye || filterType == FilterType.Well)
                {
                    for (int index = 0; index < this.m_multiPlateRunScreenSetModel.PlateCount; index++)
                    {
                        SinglePlateRunScreenSetModel singlePlateRunModel = this.m_multiPlateRunScreenSetModel[index];
                        string[] displays = filterType == FilterType.Dye ? singlePlateRunModel.PlateSetupScreenModel.GetDisplayTargets() : singlePlateRunModel.PlateSetupScreenModel.GetDisplayWells();
                        if (displays != null)
                        {
                            foreach (var value in displays)
                            {
                                if (!currentFilterElements.Contains(value))
                                {
                                    FilterElementData info = new FilterElementData();
                                    info.ElementName = value;
                                    info.ElementColorBrush = GetElementColor(value, singlePlateRunModel);
                                    // Checked means the name is absent from that plate's filter
                                    // list. A filtered name therefore shows unchecked.
                                    info.IsChecked = (filterType == FilterType.Dye) ?
                                        !this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[index].Contains(value) :
                                        !this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.WellTypeFilter[index].Contains(value);

                                    info.PropertyChanged += FilterElements_PropertyChanged;
                                    this.FilterElements.Add(info);
                                    currentFilterElements.Add(value);
                                }
                            }
                        }
                    }

                    // Reference dyes are recomputed once the Dye or Well list is complete. The
                    // Experiment branch skips this.
                    this.SetReferenceDyeFilterStatus();
                }
                else
                {
                    // One item per plate in plate order, which OnFilterElementSelectionChanged
                    // relies on when it maps an item's index back to a plate. Names are cut to 8
                    // characters. These items get no PropertyChanged handler, so they have no
                    // colour write-back.
                    foreach (SinglePlateRunScreenSetModel singlePlateRunModel in this.m_multiPlateRunScreenSetModel)
                    {
                        FilterElementData info = new FilterElementData();
                        info.ElementName = GetExperimentDisplayName(singlePlateRunModel.Name, 8);
                        info.ElementColorBrush = ShareResources.GetBrush("#FF000000");
                        info.IsChecked = !this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.ExperimentFilter.Contains(singlePlateRunModel.Name);

                        this.FilterElements.Add(info);

                        currentFilterElements.Add(info.ElementName);
                    }
                }

                // Names added in this rebuild, in insertion order.
                this.m_currentFilterElements = currentFilterElements;
            }

            // Needed for Undo/Redo of Refdye selection
            if (this.m_multiPlateRunScreenSetModel != null)
            {
                // Protocol handlers are attached to every plate whenever plates exist, even if the
                // list stayed empty. UnsubscribeEvents, called before each rebuild, removes them,
                // so they do not accumulate.
                foreach (SinglePlateRunScreenSetModel plateRunModel in this.m_multiPlateRunScreenSetModel)
                {
                    plateRunModel.PlateSetupScreenModel.PlateProtocol.PropertyChanged += PlateProtocolModel_PropertyChanged;
                    plateRunModel.PlateSetupScreenModel.PlateProtocol.ElementChanged += PlateProtocol_ElementChanged;
                }
            }

            if (this.m_filterModel != null)
            {
                // Reattached after each rebuild; UnsubscribeEvents detaches it first.
                this.m_filterModel.FilterChanged += FilterModel_OnFilterChange;
            }

            this.SetElementStatus();
        }

        private void UpdateFilterElements()
        {
            // The worker and its handlers are created once, on the first request.
            if (this.m_updateFilterWorker == null)
            {
                this.m_updateFilterWorker = new BackgroundWorker();
                this.m_updateFilterWorker.DoWork += UpdateFilterWorker_DoWork;
                this.m_updateFilterWorker.RunWorkerCompleted += UpdateFilterWorker_RunWorkerCompleted;
            }

            // A request made while the worker is busy is dropped. When the running pass completes,
            // it compares the list with the plates' current names, so the latest state is still
            // picked up.
            if (!this.m_updateFilterWorker.IsBusy)
            {
                this.m_updateFilterWorker.RunWorkerAsync();
            }
        }

        private void SetReferenceDyeFilterStatus()
        {
            if (this.m_filterModel != null)
            {
                // Collects each plate's non-empty reference dye, with duplicates kept. The filter
                // model's list is reset to exactly these before FilterReferenceDyes applies it.
                List<string> referenceDyesList = new List<string>();
                foreach (SinglePlateRunScreenSetModel plateRunModel in this.m_multiPlateRunScreenSetModel)
                {
                    if (!string.IsNullOrEmpty(plateRunModel.PlateSetupScreenModel.PlateProtocol.ReferenceDye))
                    {
                        referenceDyesList.Add(plateRunModel.PlateSetupScreenModel.PlateProtocol.ReferenceDye);
                    }
                }
                this.m_filterModel.ResetReferenceDyesList(referenceDyesList);
                this.m_filterModel.FilterReferenceDyes();
            }
        }

        /// <summary>
        /// Cuts long experiment names for display. Example: an 11-character name with max length 8
        /// keeps its first 8 characters and gets the suffix. A name of 8 characters or fewer is
        /// returned unchanged.
        /// </summary>
        private static string GetExperimentDisplayName(string experimentName, int fileNameMaxLength)
        {
            string fileNameToDisplay = string.Empty;

            if (experimentName.Length > fileNameMaxLength)
            {
                fileNameToDisplay = experimentName.Substring(0, fileNameMaxLength);
                fileNameToDisplay += s_fileNameSuffix;
            }
            else
            {
                fileNameToDisplay = experimentName;
            }

            return fileNameToDisplay;
        }

        private Brush GetElementColor(string elementName, SinglePlateRunScreenSetModel plateRunModel)
        {
            Brush currentColor = null;

            // Branches on the panel's current filter type, not on the element's origin.
            if (this.m_filterType == FilterType.Dye)
            {
                // A negative path index means the dye is not assigned in this plate, and the
                // method then returns null.
                int opticalPathIndex = plateRunModel.PlateSetupScreenModel.PlateProtocol.GetPathForAssignedDye(elementName);
                if (opticalPathIndex >= 0)
                {
                    // The colour is resolved from plate 0's dye configuration, combined with the
                    // default optical path of the given plate at the assigned index.
                    currentColor = DyeNameToForegroundConverter.ConvertToBrush(
                       this.m_multiPlateRunScreenSetModel[0].PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration,
                       elementName,
                       plateRunModel.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[opticalPathIndex]);
                }
            }
            else
            {
                // For wells, the name is mapped to its well type, and that type's name selects a
                // shared brush.
                currentColor = ShareResources.GetBrushByWellType(QpcrWellType.GetWellType(elementName).Name);
            }

            return currentColor;
        }

        private void SetElementStatus()
        {
            // Null list: Dye reports Empty on TargetStatus and Well reports Empty on WellStatus.
            // Experiment panels change nothing.
            if (this.FilterElements == null)
            {
                if (this.m_filterType == FilterType.Dye)
                {
                    this.TargetStatus = Infrastructure.TargetStatus.Empty;
                }
                else if (this.m_filterType == FilterType.Well)
                {
                    this.WellStatus = Infrastructure.TargetStatus.Empty;
                }
            }
            else
            {
                // Counts checked items. Zero checked is tested first, so an empty list reports
                // Empty rather than Full.
                var filterElementList = this.FilterElements.Where(d => d.IsChecked == true);
                int count = filterElementList.Count();

                if (this.m_filterType == FilterType.Dye)
                {
                    // Example: 3 of 5 checked gives Half, 5 of 5 gives Full, and 0 gives Empty.
                    if (count == 0)
                    {
                        this.TargetStatus = Infrastructure.TargetStatus.Empty;
                    }
                    else if (count == this.FilterElements.Count())
                    {
                        this.TargetStatus = Infrastructure.TargetStatus.Full;
                    }
                    else
                    {
                        this.TargetStatus = Infrastructure.TargetStatus.Half;
                    }
                }
                else
                {
                    // Every type other than Dye, Experiment included, reports through WellStatus
                    // using the same three-way rule.
                    if (count == 0)
                    {
                        this.WellStatus = Infrastructure.TargetStatus.Empty;
                    }
                    else if (count == this.FilterElements.Count())
                    {
                        this.WellStatus = Infrastructure.TargetStatus.Full;
                    }
                    else
                    {
                        this.WellStatus = Infrastructure.TargetStatus.Half;
                    }
                }
            }
        }

        /// <summary>
        /// True when any plate's display names differ from the list, either in count or by a name
        /// the list lacks. Example: plate names A,B,C against list A,B gives true. All plates are
        /// checked, and a later plate cannot reset the flag to false.
        /// </summary>
        private bool IsNewFilterFound()
        {
            bool isNewFilterFound = false;
            if (this.FilterElements == null)
            {
                // A null list always counts as needing a refresh.
                return isNewFilterFound = true;
            }

            foreach (SinglePlateRunScreenSetModel experimentModel in this.m_multiPlateRunScreenSetModel)
            {
                string[] displays = this.m_filterType == FilterType.Dye ? experimentModel.PlateSetupScreenModel.GetDisplayTargets() : experimentModel.PlateSetupScreenModel.GetDisplayWells();

                if (displays.Count() != this.FilterElements.Count)
                {
                    isNewFilterFound = true;
                }
                else
                {
                    foreach (string values in displays)
                    {
                        if (this.FilterElements.Where(d => d.ElementName == values).Count() == 0)
                        {
                            isNewFilterFound = true;
                            break;
                        }
                    }
                }
            }
            return isNewFilterFound;
        }

        /// <summary>
        /// Returns true only if the name is in no plate's filter list, for the merged multi-plate
        /// view. Example: filtered in plate 1 of 2, so it returns false. An Experiment type always
        /// returns true.
        /// </summary>
        private bool IsFilterElementChecked(FilterType filterType, string value)
        {
            bool IsChecked = false;
            if (filterType == FilterType.Dye)
            {
                for (int index = 0; index < this.m_multiPlateRunScreenSetModel.PlateCount; index++)
                {
                    if (this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[index].Contains(value))
                    {
                        IsChecked = true;
                        break;
                    }
                }
            }
            else if (filterType == FilterType.Well)
            {
                for (int index = 0; index < this.m_multiPlateRunScreenSetModel.PlateCount; index++)
                {
                    if (this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.WellTypeFilter[index].Contains(value))
                    {
                        IsChecked = true;
                        break;
                    }
                }
            }
            return !IsChecked;
        }

        private void UpdateElements()
        {
            List<string> currentFilterElements = new List<string>();
            // In the merged multi-experiment view, the list is rebuilt from scratch with combined
            // check states. Otherwise it is reconciled plate by plate, so surviving items keep
            // their instances.
            if (this.IsMultipleExperimentsType && !this.ShowSelectedExperimentDataOnly)
            {
                this.FilterElements.Clear();
                for (int index = 0; index < this.m_multiPlateRunScreenSetModel.PlateCount; index++)
                {
                    SinglePlateRunScreenSetModel singlePlateRunModel = this.m_multiPlateRunScreenSetModel[index];
                    string[] displays = this.m_filterType == FilterType.Dye ? singlePlateRunModel.PlateSetupScreenModel.GetDisplayTargets() : singlePlateRunModel.PlateSetupScreenModel.GetDisplayWells();
                    if (displays != null)
                    {
                        foreach (var value in displays)
                        {
                            // The first plate listing a name supplies its colour, as in
                            // SetAnalysisModel.
                            if (!currentFilterElements.Contains(value))
                            {
                                FilterElementData info = new FilterElementData();
                                info.ElementName = value;
                                info.ElementColorBrush = GetElementColor(value, singlePlateRunModel);
                                info.IsChecked = IsFilterElementChecked(this.m_filterType, value);

                                info.PropertyChanged += FilterElements_PropertyChanged;
                                this.FilterElements.Add(info);
                                currentFilterElements.Add(value);
                            }
                        }
                    }
                }

                // Followed by removal of dyes with no visible well, a reference-dye refresh and a
                // status update.
                this.RemoveInvisibleDyes();
                this.SetReferenceDyeFilterStatus();
                this.SetElementStatus();
            }
            else
            {
                for (int index = 0; index < this.m_multiPlateRunScreenSetModel.PlateCount; index++)
                {
                    // Visits all plates, or only the selected plate when the selected-only mode is
                    // on.
                    if (!this.ShowSelectedExperimentDataOnly || this.SelectedPlateIndex == index)
                    {
                        SinglePlateRunScreenSetModel singlePlateRunModel = this.m_multiPlateRunScreenSetModel[index];
                        string[] strValues = this.m_filterType == FilterType.Dye ? singlePlateRunModel.PlateSetupScreenModel.GetDisplayTargets() : singlePlateRunModel.PlateSetupScreenModel.GetDisplayWells();

                        // Splits the list into items whose names this plate displays (kept) and
                        // all others (deleted).
                        var intersection = from element in this.FilterElements
                                           from value in strValues where element.ElementName == value select element;
                        var expTargetElements = intersection.ToList();
                        var deleted = this.FilterElements.Except(expTargetElements).ToList();

                        // If a removed name was filtered in this plate, its entry is removed from
                        // the filter list and isFiltered is set, so names added below are toggled
                        // in this plate too. For dyes, insertIndex records the removed item's slot
                        // so a replacement name takes its place.
                        bool isFiltered = false;
                        int insertIndex = -1;
                        foreach (var d in deleted)
                        {
                            var name = d.ElementName;
                            if (this.m_filterType == FilterType.Dye)
                            {
                                if (this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[index].Contains(name))
                                {
                                    isFiltered = true;
                                    this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[index].Remove(name);
                                }
                            }
                            else
                            {
                                if (this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.WellTypeFilter[index].Contains(name))
                                {
                                    isFiltered = true;
                                    this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.WellTypeFilter[index].Remove(name);
                                }
                            }

                            if (this.m_filterType == FilterType.Dye)
                            {
                                // After several removals, insertIndex holds the position of the
                                // last one, measured before that item was removed.
                                insertIndex = this.FilterElements.IndexOf(d);
                            }

                            // Detached before removal so the dropped item no longer writes colours
                            // back to the protocols.
                            d.PropertyChanged -= this.FilterElements_PropertyChanged;
                            this.FilterElements.Remove(d);
                        }

                        // New names are those in this plate's display list with no matching item.
                        // Example: list FAM,HEX and plate showing FAM,ROX; HEX was filtered at
                        // index 1, so HEX is removed, ROX is passed to ToggleFilter for this plate
                        // and inserted at index 1.
                        var intersects = from value in strValues
                                         from element in this.FilterElements where value == element.ElementName select value;
                        var exceptedAdded = strValues.Except(intersects).ToList();

                        if (exceptedAdded != null)
                        {
                            foreach (var value in exceptedAdded)
                            {
                                if (isFiltered)
                                {
                                    // Only names added after a filtered removal are toggled;
                                    // otherwise new names enter unfiltered.
                                    this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.ToggleFilter(index, false, value, this.m_filterType);
                                }

                                if (!currentFilterElements.Contains(value))
                                {
                                    FilterElementData info = new FilterElementData();
                                    info.ElementName = value;
                                    info.ElementColorBrush = GetElementColor(value, singlePlateRunModel);
                                    // Check state is read after any toggle above, so it reflects
                                    // the filter list as this plate now holds it.
                                    info.IsChecked = (this.m_filterType == FilterType.Dye) ?
                                        !this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[index].Contains(value) :
                                        !this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.WellTypeFilter[index].Contains(value);

                                    info.PropertyChanged += FilterElements_PropertyChanged;
                                    if (insertIndex >= 0)
                                    {
                                        // The new item goes into the removed item's slot. With
                                        // several new names, each is inserted at the same index,
                                        // so later ones end up in front of earlier ones.
                                        this.FilterElements.Insert(insertIndex, info);
                                    }
                                    else
                                    {
                                        this.FilterElements.Add(info);
                                    }

                                    currentFilterElements.Add(value);
                                }
                            }
                        }

                        // If nothing was added or removed, only colours are refreshed. A brush is
                        // assigned only when its string form differs, because a brush change is
                        // what FilterElements_PropertyChanged reacts to by writing colours into
                        // the protocol and publishing.
                        if (deleted.Count == 0 && exceptedAdded.Count == 0)
                        {
                            //update color
                            for (int index01 = 0; index01 < this.FilterElements.Count; index01++)
                            {
                                var b = this.GetElementColor(this.FilterElements[index01].ElementName, singlePlateRunModel);
                                if (this.FilterElements[index01].ElementColorBrush.ToString() != b.ToString())
                                {
                                    this.FilterElements[index01].ElementColorBrush = b;
                                }
                            }
                        }
                    }
                }

                // The same post-processing as the merged branch, so both paths leave the list
                // pruned and the status current.
                this.RemoveInvisibleDyes();
                this.SetReferenceDyeFilterStatus();
                this.SetElementStatus();
                if (!this.IsMultipleExperimentsType || this.ShowSelectedExperimentDataOnly)
                {
                    // Outside the merged view, check states are reapplied from the filter lists of
                    // the selected plate.
                    this.UpdateElementsStates();
                }
            }
        }

        private void UpdateElementsStates()
        {
            // Overwrites every item's check state from the filter lists of SelectedPlateIndex.
            // Every type other than Dye reads WellTypeFilter.
            for (int count = 0; count < this.FilterElements.Count; count++)
            {
                this.FilterElements[count].IsChecked = (this.m_filterType == FilterType.Dye) ?
                    !this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[this.SelectedPlateIndex].Contains(this.FilterElements[count].ElementName) :
                    !this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.WellTypeFilter[this.SelectedPlateIndex].Contains(this.FilterElements[count].ElementName);
            }
        }

        //called when Dispose from outside because each ViewModel is as independent unit
        protected override void UnsubscribeEventAggregatorEvents()
        {
            // Base subscriptions are removed first, then this panel's own tokens.
            base.UnsubscribeEventAggregatorEvents();

            this.UnsubscribeEventAggregatorLocalEvents();
        }

        //called by Each ViewModel to itself
        public void UnsubscribeEventAggregatorLocalEvents()
        {
            // Does nothing without an aggregator. Each live token is unsubscribed from its event
            // and reset to null, so repeated calls are harmless. The colour callback is dropped as
            // well.
            if (this.m_eventAggregator != null)
            {
                if (this.m_updateTargetColorToken != null)
                {
                    this.m_eventAggregator.GetEvent<UpdateTargetColorEvent>().Unsubscribe(this.m_updateTargetColorToken);
                    this.m_updateTargetColorToken = null;
                }
                if (this.IsCustomizeColorAction != null)
                {
                    this.IsCustomizeColorAction = null;
                }

                if (this.m_unsubscribeEventHandlersToken != null)
                {
                    this.m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(this.m_unsubscribeEventHandlersToken);
                    this.m_unsubscribeEventHandlersToken = null;
                }
                if (this.m_toggleSelectedExperimentModeEventToken != null)
                {
                    this.m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Unsubscribe(this.m_toggleSelectedExperimentModeEventToken);
                    this.m_toggleSelectedExperimentModeEventToken = null;
                }
                if (this.m_plateIndexChangedEventToken != null)
                {
                    this.m_eventAggregator.GetEvent<PlateIndexChangedEvent>().Unsubscribe(this.m_plateIndexChangedEventToken);
                    this.m_plateIndexChangedEventToken = null;
                }
                if (this.m_updateImportedPlateSetupToken != null)
                {
                    this.m_eventAggregator.GetEvent<UpdateImportedPlateSetupEvent>().Unsubscribe(this.m_updateImportedPlateSetupToken);
                    this.m_updateImportedPlateSetupToken = null;
                }

                if (this.m_customizeTargetColorEventToken != null)
                {
                    this.m_eventAggregator.GetEvent<CustomizeTargetColorEvent>().Unsubscribe(this.m_customizeTargetColorEventToken);
                    this.m_customizeTargetColorEventToken = null;
                }

                if (this.m_savePostRunCompleteToken != null)
                {
                    this.m_eventAggregator.GetEvent<SavePostRunExperimentCompletedEvent>().Unsubscribe(this.m_savePostRunCompleteToken);
                    this.m_savePostRunCompleteToken = null;
                }
            }
        }

        /// <summary>
        /// Detaches model-level handlers (plate protocols, filter model, worker, list items) but
        /// leaves aggregator subscriptions alone. Removing a C# event handler that is not attached
        /// has no effect, so it is harmless to call this repeatedly.
        /// </summary>
        private void UnsubscribeEvents()
        {
            // Needed for Undo/Redo of Refdye selection
            if (this.m_multiPlateRunScreenSetModel != null)
            {
                foreach (SinglePlateRunScreenSetModel plateRunModel in this.m_multiPlateRunScreenSetModel)
                {
                    // Iterates the plate model present now. Handlers attached to a different set
                    // of plates are not reached here.
                    plateRunModel.PlateSetupScreenModel.PlateProtocol.PropertyChanged -= this.PlateProtocolModel_PropertyChanged;
                    plateRunModel.PlateSetupScreenModel.PlateProtocol.ElementChanged -= this.PlateProtocol_ElementChanged;
                }
            }

            if (this.m_filterModel != null)
            {
                this.m_filterModel.FilterChanged -= FilterModel_OnFilterChange;
            }

            if (this.m_updateFilterWorker != null)
            {
                // Only the worker's handlers are removed. The worker instance itself is kept in
                // the field.
                this.m_updateFilterWorker.DoWork -= UpdateFilterWorker_DoWork;
                this.m_updateFilterWorker.RunWorkerCompleted -= UpdateFilterWorker_RunWorkerCompleted;
            }

            foreach (FilterElementData info in this.FilterElements)
            {
                info.PropertyChanged -= FilterElements_PropertyChanged;
            }
        }

        /// <summary>
        /// Opens the select color panel.
        /// </summary>
        public void SelectColorPanelOpen(bool isLostFocus) //true-LostFocus false-MouseEnter
        {
            if (this.m_eventAggregator != null)
            {
                // Publishes Key with this panel's page and the flag. Per the signature comment,
                // true means lost focus and false means mouse enter.
                this.m_eventAggregator.GetEvent<SetTargetPopupStayOpen>().Publish(new KeyValuePair<string, KeyValuePair<Pages, bool>>(Key, new KeyValuePair<Pages, bool>(this.FilterPanelPage, isLostFocus)));
            }
        }

        /// <summary>
        /// Removes the target/well checkboxes those cuerrently is not in each plate.
        /// </summary>
        private void RemoveInvisibleDyes()
        {
            // Only dye panels are pruned.
            if (this.FilterType != FilterType.Dye)
            {
                return;
            }

            // Gathers every well-type name filtered in any plate. Wells of those types do not
            // count as showing a dye.
            List<string> excludDyeWells = new List<string>();

            var wellTypes = this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.WellTypeFilter;
            if (wellTypes != null)
            {
                foreach (var wells in wellTypes)
                {
                    if (wells != null)
                    {
                        foreach (var well in wells)
                        {
                            if (!excludDyeWells.Contains(well))
                            {
                                excludDyeWells.Add(well);
                            }
                        }
                    }
                }
            }

            List<FilterElementData> removedDyeInfos = new List<FilterElementData>();
            // An item survives if some visited plate has a well of an unfiltered type with an
            // optical path whose assigned dye name equals the item name exactly. Example: a dye
            // assigned only in wells of a filtered type is removed.
            foreach (var info in this.FilterElements)
            {
                var infoName = info.ElementName;
                bool IsExisted = false;

                int plateCount = this.m_multiPlateRunScreenSetModel.PlateCount;
                for (int index = 0; index < plateCount; index++)
                {
                    // Visits all plates, or only the selected plate in the selected-only mode.
                    if (!this.ShowSelectedExperimentDataOnly || this.SelectedPlateIndex == index)
                    {
                        var plateRun = this.m_multiPlateRunScreenSetModel[index];
                        int wellCount = plateRun.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol.WellCount;
                        for (int index01 = 0; index01 < wellCount; index01++)
                        {
                            var well = plateRun.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[index01];
                            int opticalPathCount = well.OpticalPathList.OpticalPathCount;
                            // Wells without a well type are skipped entirely.
                            if (well.WellType != null && !excludDyeWells.Contains(well.WellType.Abbreviation))
                            {
                                for (int index02 = 0; index02 < opticalPathCount; index02++)
                                {
                                    var opticalPath = well[index02];
                                    string dyeName = opticalPath.AssignedDyeName;
                                    if (string.Compare(dyeName, infoName, StringComparison.InvariantCulture) == 0)
                                    {
                                        IsExisted = true;
                                        break;
                                    }
                                }
                            }
                            if (IsExisted)
                            {
                                break;
                            }
                        }
                        if (IsExisted)
                        {
                            break;
                        }
                    }
                }

                if (!IsExisted)
                {
                    removedDyeInfos.Add(info);
                }
            }

            //If can not find same dye in each well, it will be deleted and can not been operated manually.
            if (removedDyeInfos.Count > 0)
            {
                // Items are removed from the displayed list only. FilterModel's filter lists are
                // not changed here.
                foreach (var dyeInfo in removedDyeInfos)
                {
                    this.FilterElements.Remove(dyeInfo);
                }
            }
        }

        /// <summary>
        /// Handles the ElementChanged event of the Model-PlateProtocol-OpticalPathList-Well or
        /// Model-PlateProtocol-WellTypes-WellType.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void PlateProtocol_ElementChanged(object sender, ElementChangedEventArgs e)
        {
            // Ignores notifications while one is already being dispatched. Actual refreshes are
            // deferred through the worker, and its completion handler decides whether the list
            // changed.
            if (!this.m_isUpdatingFilterElements)
            {
                this.m_isUpdatingFilterElements = true;
                // A grid size change refreshes for every filter type.
                if (e is GridSizeChangedEventArgs)
                {
                    this.UpdateFilterElements();
                }
                else if (e is ItemChangedEventArgs<IPlateProtocolWell>)
                {
                    ItemChangedEventArgs<IPlateProtocolWell> wellEventArgs = e as ItemChangedEventArgs<IPlateProtocolWell>;
                    if (wellEventArgs != null)
                    {
                        if (wellEventArgs.CauseEventArgs is WellTypeChangedEventArgs)
                        {
                            // A well-type change only matters to a Well panel.
                            if (this.m_filterType == FilterType.Well)
                            {
                                this.UpdateFilterElements();
                            }
                        }
                        else if (this.m_filterType == FilterType.Dye &&
                            wellEventArgs.CauseEventArgs.GetType().Equals(typeof(ItemChangedEventArgs<IPlateProtocolOpticalPath>)))
                        {
                            AssignedDyeNameChangedEventArgs opticalPathArgs = (wellEventArgs.CauseEventArgs as ItemChangedEventArgs<IPlateProtocolOpticalPath>).CauseEventArgs as AssignedDyeNameChangedEventArgs;
                            if (opticalPathArgs != null)
                            {
                                this.UpdateFilterElements();
                            }
                        }
                    }
                }
                // The flag is cleared once dispatch ends. The refresh itself runs later, in the
                // worker's completion handler, outside this guard.
                this.m_isUpdatingFilterElements = false;
            }
        }

        private void UpdateFilterWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Rebuilds only when the plates' display names diverge from the list, so notifications
            // that change no names leave the list and its check states alone.
            if (this.IsNewFilterFound())
            {
                this.UpdateElements();
            }
        }

        private void UpdateFilterWorker_DoWork(object sender, DoWorkEventArgs e)
        {
        }

        /// <summary>
        /// Params the on filter change event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilterModel_OnFilterChange(object sender, FilterChangedEventArgs e)
        {
            // Dye panels reconcile on every filter change of any type, because filtered well types
            // decide which dyes RemoveInvisibleDyes keeps.
            if (this.m_filterType == FilterType.Dye)
            {
                this.UpdateElements();
            }

            // Beyond that, only changes of this panel's own type update check states.
            if (this.m_filterType != e.FilterType)
            {
                return;
            }

            // Enabled true means the filter is active, so the item shows unchecked. The merged
            // multi-experiment view instead recomputes the state across all plates via
            // IsFilterElementChecked.
            foreach (FilterElementData info in this.FilterElements)
            {
                if (info.ElementName.Equals(e.Filter))
                {
                    if (this.IsMultipleExperimentsType)
                    {
                        if (this.ShowSelectedExperimentDataOnly)
                        {
                            info.IsChecked = !e.Enabled;
                        }
                        else
                        {
                            info.IsChecked = this.IsFilterElementChecked(this.m_filterType, info.ElementName);
                        }
                    }
                    else
                    {
                        info.IsChecked = !e.Enabled;
                    }
                }
            }

            this.SetElementStatus();
        }

        /// <summary>
        /// Params the property changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlateProtocolModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Rebuilds the reference-dye list from the plates' non-empty reference dyes, resets
            // the manual list by passing an empty name, then reapplies the filter. The manual
            // reset is what distinguishes this from SetReferenceDyeFilterStatus.
            if (e != null && e.PropertyName == "ReferenceDye")
            {
                List<string> referenceDyesList = new List<string>();
                foreach (SinglePlateRunScreenSetModel plateRunModel in this.m_multiPlateRunScreenSetModel)
                {
                    if (!string.IsNullOrEmpty(plateRunModel.PlateSetupScreenModel.PlateProtocol.ReferenceDye))
                    {
                        referenceDyesList.Add(plateRunModel.PlateSetupScreenModel.PlateProtocol.ReferenceDye);
                    }
                }
                this.m_filterModel.ResetReferenceDyesList(referenceDyesList);
                this.m_filterModel.UpdateManuallyFilteredRefDyesList(string.Empty);
                this.m_filterModel.FilterReferenceDyes();
            }
        }

        private void FilterElements_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FilterElementData info = sender as FilterElementData;

            // A colour edit is pushed to every plate. The first default optical path with that dye
            // name gets the brush string and a new SolidColorBrush parsed from it. If none
            // matches, the first configuration target with that name gets the string only.
            if (e.PropertyName == "ElementColorBrush")
            {
                for (int index = 0; index < this.m_multiPlateRunScreenSetModel.PlateCount; index++)
                {
                    var opticalPathModel = this.m_multiPlateRunScreenSetModel[index].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList;
                    var searchResult = from p in opticalPathModel where p != null && p.DyeName == info.ElementName select p;

                    if (searchResult.Count() > 0)
                    {
                        searchResult.First().DyeBrushString = info.ElementColorBrush.ToString();
                        searchResult.First().DyeBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info.ElementColorBrush.ToString()));
                        // One UpdateDyeColorEvent is published per plate that matched. Example: a
                        // dye present in two plates publishes twice.
                        this.m_eventAggregator.GetEvent<UpdateDyeColorEvent>().Publish(new KeyValuePair<string, string>(this.Key, searchResult.First().DyeName));
                    }
                    else
                    {
                        var targetModel = this.m_multiPlateRunScreenSetModel[index].PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration.Targets;
                        var searchTargetResult = from p in targetModel where p.TargetName == info.ElementName select p;
                        if (searchTargetResult.Count() > 0)
                        {
                            searchTargetResult.First().TargetBrushString = info.ElementColorBrush.ToString();
                            this.m_eventAggregator.GetEvent<UpdateDyeColorEvent>().Publish(new KeyValuePair<string, string>(this.Key, searchTargetResult.First().TargetName));
                        }
                    }
                }
            }
        }

        #endregion Methods
    }
}
