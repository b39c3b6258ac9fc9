/*
 * Backs the plate-setup panel where a user picks a target dye (or the All entry), types a standard
 * quantity, and picks a multiplicity factor and quantity units for the selected standard wells.
 * Entered values go through AssignStandardQuantities, which writes the quantity into every
 * matching channel of the selected standard wells, one replicate group at a time, following a
 * geometric series. Selection changes, active-well and protocol property changes, element changes
 * and aggregated events (undo/redo, dye change, well type change, context menu, experiment
 * conversion) all lead to UpdateActiveWellSelection and EnableAllControls, which refresh what the
 * panel shows and enables. Each write to the plate protocol sits inside one undo/redo action with
 * ValueIsAdjusting set. In compliance mode the setters add audit-trail entries, unless
 * m_ignoreAuditTrail is set during a programmatic refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.PlateSetup.Behaviours;
using Agilent.AriaMx.Module.PlateSetup.Events;
using Microsoft.Practices.Prism.Events;
using System.Collections.ObjectModel;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using System.Threading;

namespace Agilent.AriaMx.Module.PlateSetup
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class StandardQuantitiesSettingPanelViewModel : PlateSetupViewModelBase
    {
        /// <summary>
        /// Default factor text. "1x" parses to 1, so every replicate group gets the same quantity
        /// (1^exp is 1).
        /// </summary>
        private const string MUILTIPLICITY_FACTOR = "1x";

       
        #region Localization
        /// <summary>
        /// Display text of the catch-all target entry: the localized word in angle brackets. Every
        /// comparison with All in this class is against this exact string.
        /// </summary>
        private string m_all = String.Format("<{0}>", LocalizationManager.All);
        public string All => m_all;
        #endregion

        #region Properties

        /// <summary>
        /// Backing field for DyeQuantityUnits. It mirrors PlateProtocol.Unit.
        /// </summary>
        private DyeQuantityUnits m_dyeQuantityUnits;

        /// <summary>
        /// Set only while StandardQtyTargetNameSelectedItem refreshes StandardQtyText. That refresh
        /// then neither audits a change nor writes quantities back into the wells.
        /// </summary>
        private bool m_isDyeSelectionChanged;

        /// <summary>
        /// Set while an undo/redo refresh rewrites StandardQtyText, so the refresh does not call
        /// AssignStandardQuantities and open a new undo action.
        /// </summary>
        private bool m_isUpdatingUIOnUndoRedo;

        /// <summary>
        /// Raised around programmatic refreshes (load, selection, model and event handlers) so
        /// setters skip audit entries for changes the user did not make.
        /// </summary>
        private bool m_ignoreAuditTrail;

        private List<string> m_quantityDyesList = new List<string>();
        public List<string> QuantityDyesList
        {
            get => m_quantityDyesList;
            // Each list assigned here is stored as-is and gets All inserted at index 0. Callers
            // therefore treat Count > 1 as "at least one real dye" and index 1 as the first real
            // dye.
            protected set
            {
                if (ReferenceEquals(m_quantityDyesList, value))
                {
                    return;
                }

                // Add "All" at beginning of list.
                m_quantityDyesList = value;
                m_quantityDyesList.Insert(0, All);
                RaisePropertyChanged(() => QuantityDyesList);
            }
        }

        private bool m_isConfigurationEnabled = true;

        public bool IsConfigurationEnabled
        {
            get => m_isConfigurationEnabled;
            // Has no equality check: every assignment raises PropertyChanged and recomputes the
            // tooltip, which depends on this flag.
            set
            {
                m_isConfigurationEnabled = value;
                RaisePropertyChanged(() => IsConfigurationEnabled);
                UpdateConfigurationToolTip();
            }
        }

        private string m_configurationToolTip;

        public string ConfigurationToolTip
        {
            get => m_configurationToolTip;

            set
            {
                if (m_configurationToolTip == value)
                {
                    return;
                }

                m_configurationToolTip = value;
                RaisePropertyChanged(() => ConfigurationToolTip);
            }
        }

        private bool m_isStandardQtyTargetNameEnabled;

        public bool IsStandardQtyTargetNameEnabled
        {
            get => m_isStandardQtyTargetNameEnabled;

            set
            {
                if (m_isStandardQtyTargetNameEnabled == value)
                {
                    return;
                }

                m_isStandardQtyTargetNameEnabled = value;
                RaisePropertyChanged(() => IsStandardQtyTargetNameEnabled);
            }
        }

        private string m_standardQtyTargetNameSelectedItem;

        public string StandardQtyTargetNameSelectedItem
        {
            get => m_standardQtyTargetNameSelectedItem;

            set
            {
                if (m_standardQtyTargetNameSelectedItem == value)
                {
                    return;
                }
                // Audits only user-driven changes in compliance mode. value.ToString() is called
                // on the new value here.
                if (ApplicationConfigurations.InComplianceMode && (AuditTrailService != null) && !m_ignoreAuditTrail)
                {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.PlateSetup, AuditPropertyType.StdQUantitiesTarget, m_standardQtyTargetNameSelectedItem, value.ToString()));
                }
                m_standardQtyTargetNameSelectedItem = value;
                RaisePropertyChanged(() => StandardQtyTargetNameSelectedItem);
                
                // The flag stops the StandardQtyText setter from auditing and from reassigning
                // quantities while it only shows the stored quantity of the newly chosen dye. It
                // must be reset afterwards, or later user edits would be ignored.
                m_isDyeSelectionChanged = true;
                // Returns the active well's quantity for that dye as "0.000e+0" text, or an empty
                // string when the target is All or the dye has no quantity.
                StandardQtyText = GetActiveWellSelectedDyeInitialQuantity(m_standardQtyTargetNameSelectedItem).ToString();
                m_isDyeSelectionChanged = false;
                
            }
        }


        private bool m_isStandardQtyEnabled;

        public bool IsStandardQtyEnabled
        {
            get => m_isStandardQtyEnabled;

            set
            {
                if (m_isStandardQtyEnabled == value)
                {
                    return;
                }

                m_isStandardQtyEnabled = value;
                RaisePropertyChanged(() => IsStandardQtyEnabled);
            }
        }

        private string m_standardQty;
        /// <summary>
        /// Read-only display of the largest quantity in the active well. UpdateActiveWellSelection
        /// writes the backing field directly and raises the notification itself.
        /// </summary>
        public string StandardQty
        {
            get => m_standardQty;

            set
            {
                if (m_standardQty == value)
                {
                    return;
                }
                m_standardQty = value;
                RaisePropertyChanged(() => StandardQty);
                
            }
        }

        private string m_standardQtyText;
        public string StandardQtyText
        {
            get => m_standardQtyText;

            set
            {
                if (m_standardQtyText == value)
                {
                    return;
                }
                // Audits only a real edit: both old and new text non-null, no dye switch and no
                // undo/redo refresh in progress.
                if (ApplicationConfigurations.InComplianceMode && (AuditTrailService != null) && (m_standardQtyText != null) && !m_isDyeSelectionChanged && (value != null) && !m_ignoreAuditTrail)
                {
                    string oldAuditValue = m_standardQtyText;
                    string newAuditValue = value;
                    // The stored text uses '.' as separator (it is produced and parsed with the
                    // invariant culture). The audit text swaps '.' for the current culture's
                    // separator, so under a ',' culture "1.500e+3" is recorded as "1,500e+3".
                    string separator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                    if (separator != ".")
                    {
                        oldAuditValue = oldAuditValue.Replace(".", separator);
                        newAuditValue = newAuditValue.Replace(".", separator);
                    }
                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.PlateSetup, 
                                                                    AuditPropertyType.StdQUantitiesAmount,
                                                                    oldAuditValue,
                                                                    newAuditValue));
                }

                m_standardQtyText = value;
                RaisePropertyChanged(() => StandardQtyText);
                // Each accepted user edit is written straight into the plate. Text that does not
                // parse (an empty string, for example) makes AssignStandardQuantities return
                // without touching any well.
                if (!m_isDyeSelectionChanged && !m_isUpdatingUIOnUndoRedo)
                {
                    AssignStandardQuantities();
                }
            }
        }

        private string m_defaultStandardQtyWatermark;
        public string DefaultStandardQtyWatermark
        {
            get => m_defaultStandardQtyWatermark;

            set
            {
                if (m_defaultStandardQtyWatermark == value)
                {
                    return;
                }
                m_defaultStandardQtyWatermark = value;
                RaisePropertyChanged(() => DefaultStandardQtyWatermark);
            }
        }
        /// <summary>
        /// Holds "well,channel" pairs of the channels written by the last AssignStandardQuantities
        /// call. It is replaced only when the new set differs.
        /// </summary>
        private ObservableCollection<string> StandardQtyWellsNo = new ObservableCollection<string>();

        private bool m_isMultiplicityFactorEnabled;

        public bool IsMultiplicityFactorEnabled
        {
            get => m_isMultiplicityFactorEnabled;

            set
            {
                if (m_isMultiplicityFactorEnabled == value)
                {
                    return;
                }

                m_isMultiplicityFactorEnabled = value;
                RaisePropertyChanged(() => IsMultiplicityFactorEnabled);
            }
        }

        private string m_multiplicityFactorSelectedItem = MUILTIPLICITY_FACTOR;

        public string MultiplicityFactorSelectedItem
        {
            get => m_multiplicityFactorSelectedItem;

            set
            {
                if (m_multiplicityFactorSelectedItem == value)
                {
                    return;
                }

                // Unlike the other audited setters, this one does not check m_ignoreAuditTrail. A
                // null value, as set by EnableAllControls, is never audited.
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && value != null)
                {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.PlateSetup,
                        AuditPropertyType.StdQUantitiesFactors,
                        m_multiplicityFactorSelectedItem,
                        value.ToString()));
                }

                m_multiplicityFactorSelectedItem = value;
                RaisePropertyChanged(() => MultiplicityFactorSelectedItem);
                // Changing the factor reapplies the current quantity text to all selected standard
                // wells with the new series.
                AssignStandardQuantities();
            }
        }

        /// <summary>
        /// Factor restored whenever the controls are re-enabled. AssignStandardQuantities
        /// overwrites it with the last used factor, so the user's choice survives selection
        /// changes.
        /// </summary>
        public string DefaultMultiplicityFactor { get; set; }

        private bool m_isQuantityUnitsEnabled;

        public bool IsQuantityUnitsEnabled
        {
            get => m_isQuantityUnitsEnabled;

            set
            {
                if (m_isQuantityUnitsEnabled == value)
                {
                    return;
                }

                m_isQuantityUnitsEnabled = value;
                RaisePropertyChanged(() => IsQuantityUnitsEnabled);
            }
        }

        

        private bool m_isAutoAssignEnabled;

        public bool IsAutoAssignEnabled
        {
            get => m_isAutoAssignEnabled;

            set
            {
                if (m_isAutoAssignEnabled == value)
                {
                    return;
                }

                m_isAutoAssignEnabled = value;
                RaisePropertyChanged(() => IsAutoAssignEnabled);
            }
        }

        private bool m_isClearAssignmentEnabled;

        public bool IsClearAssignmentEnabled
        {
            get => m_isClearAssignmentEnabled;

            set
            {
                if (m_isClearAssignmentEnabled == value)
                {
                    return;
                }

                m_isClearAssignmentEnabled = value;
                RaisePropertyChanged(() => IsClearAssignmentEnabled);
            }
        }


        private string m_startingAmount;

        public string StartingAmount
        {
            get => m_startingAmount;

            set
            {
                if (m_startingAmount == value)
                {
                    return;
                }

                m_startingAmount = value;
                RaisePropertyChanged(() => StartingAmount);
            }
        }
        public DyeQuantityUnits DyeQuantityUnits
        {
            get => m_dyeQuantityUnits;

            set
            {
                // The equality check also ends the loop with PlateProtocolPropertyChanged: writing
                // Unit below raises "Unit", which assigns the same value back and returns here.
                if (m_dyeQuantityUnits == value)
                {
                    return;
                }
                if (ApplicationConfigurations.InComplianceMode && (AuditTrailService != null) && !m_ignoreAuditTrail)
                {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.PlateSetup, AuditPropertyType.StdQUantitiesUnits, m_dyeQuantityUnits.ToString(), value.ToString()));
                }
                m_dyeQuantityUnits = value;
                RaisePropertyChanged(() => DyeQuantityUnits);
                // The unit change on the protocol is recorded as its own undo/redo action in the
                // plate-setup manager for this experiment Key.
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();
                PlateSetupScreenModel.PlateProtocol.Unit = DyeQuantityUnits;
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
            }
        }

        public ICommand ClearAssignmentCommand { get; private set; }

        private bool m_isParentPanelEnabled = true;
        public bool IsParentPanelEnabled
        {
            get => m_isParentPanelEnabled;
            // No equality check: assigning the same value still refreshes the tooltip, whose text
            // depends on whether the parent panel is enabled.
            set
            {
                m_isParentPanelEnabled = value;
                RaisePropertyChanged(() => IsParentPanelEnabled);
                UpdateConfigurationToolTip();
            }
        }

        #endregion

        #region EventHandling

        /// <summary>
        /// Tokens from the Prism event aggregator, kept so UnsubscribeEventAggregatorEvents can
        /// remove each subscription. They are needed because every subscription keeps a strong
        /// subscriber reference.
        /// </summary>
        private SubscriptionToken m_selectedWellDyeChangedToken;
        private SubscriptionToken m_selectedWellTypeChangedToken;
        private SubscriptionToken m_clearStandardQuantityAssignmentToken;
        private SubscriptionToken m_updateUIOnUndoRedoToken;
        private SubscriptionToken m_updateConvertedExperimentToken;

        /// <summary>
        /// Initializes commands
        /// </summary>
        protected override void InitializeCommands()
        {
            base.InitializeCommands();

            // Clearing sets every channel of the selected wells to NaN, then blanks the quantity
            // text. The blank text does not parse, so AssignStandardQuantities writes nothing
            // back.
            ClearAssignmentCommand = new RelayCommand(
                p =>
                {
                    ClearStandardQuantities(All);
                    StandardQtyText = string.Empty;
                    if (ApplicationConfigurations.InComplianceMode && (AuditTrailService != null))
                    {
                        AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.PlateSetup, LocalizationManager.GetLocalizedString("ClearAssignment")));
                    }
                },
                n => StandardQuantitiesAvailable());
        }
        /// <summary>
        /// Init the aggregate events.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

           
            // Every subscription filters on n.Key == Key, so only events for this panel's
            // experiment are handled. The third argument keeps a strong reference to the handler.
            m_updateUIOnUndoRedoToken = m_eventAggregator.GetEvent<UpdateUIOnUndoRedoEvent>().Subscribe(n =>
            {
                // Both flags are set so the displayed quantity refreshes from the restored model
                // without auditing and without writing back into the wells, which would create a
                // new undo action.
                m_ignoreAuditTrail = true;
                m_isUpdatingUIOnUndoRedo = true;
                if (n.Value == "UpdatePlateSettingStandardQuantity")
                {
                    StandardQtyText = GetActiveWellSelectedDyeInitialQuantity(m_standardQtyTargetNameSelectedItem).ToString();
                }
                m_isUpdatingUIOnUndoRedo = false;
                m_ignoreAuditTrail = false;
            }, ThreadOption.PublisherThread, true, n => n.Key == Key);
                  

            m_selectedWellDyeChangedToken = m_eventAggregator.GetEvent<SelectedWellDyeChangedEvent>().Subscribe(n =>
                   {
                       m_ignoreAuditTrail = true;
                       // Dye changes coming from another panel are not user edits of this panel,
                       // so the target switch they cause is not audited.
                       SelectedWellDyeChanged(n.Value);
                       m_ignoreAuditTrail = false;
                   }, ThreadOption.UIThread, true, n => n.Key == Key);

            // The filter lets through only changes to a non-standard type. Those wells lose all
            // their quantities, because only standard wells carry standard quantities.
            m_selectedWellTypeChangedToken = m_eventAggregator.GetEvent<SelectedWellTypeChangedEvent>().Subscribe(
                n =>
                {
                    ClearStandardQuantities(All);
                }, ThreadOption.PublisherThread, true, n => n.Key == Key && n.Value != QpcrWellType.STANDARD);

            m_clearStandardQuantityAssignmentToken = m_eventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Subscribe(
                n =>
                {
                    ClearAssignmentCommand.Execute(null);
                }, ThreadOption.UIThread, true, n => n.Key == Key && n.Value == PlateSetupWellContextMenuItems.ClearStandardQuantityAssignment);

          
            // Item1 is the protocol type and Item2 a flag. Only for the three listed protocol
            // types with the flag set is the whole assignment cleared.
            m_updateConvertedExperimentToken = m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>()
                .Subscribe(n =>
                {
                    if (n.Value.Item1 == ProtocolType.QuantitativePCR ||
                        n.Value.Item1 == ProtocolType.QuantitativeQualitativeDisplay ||
                        n.Value.Item1 == ProtocolType.MeltCurve)
                    {
                        if (n.Value.Item2)
                        {
                            ClearAssignmentCommand.Execute(null);
                        }
                    }

                }, ThreadOption.UIThread, true, n => n.Key == Key);
            // Controls start disabled until InitializeNewPlateSetupModel or a selection change
            // enables them.
            DisableAllControls();
        }

        /// <summary>
        /// Unsubscribe event aggregator events
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            // Each token is unsubscribed and nulled, so a repeated call does nothing for handlers
            // already removed.
            if (m_eventAggregator == null)
            {
                return;
            }
            if (m_updateUIOnUndoRedoToken != null)
            {
                m_eventAggregator.GetEvent<UpdateUIOnUndoRedoEvent>().Unsubscribe(m_updateUIOnUndoRedoToken);
                m_updateUIOnUndoRedoToken = null;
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
            if (m_clearStandardQuantityAssignmentToken != null)
            {
                m_eventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Unsubscribe(m_clearStandardQuantityAssignmentToken);
                m_clearStandardQuantityAssignmentToken = null;
            }
            
            if (m_updateConvertedExperimentToken != null)
            {
                m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Unsubscribe(m_updateConvertedExperimentToken);
                m_updateConvertedExperimentToken = null;
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardQuantitiesSettingPanelViewModel"/> class.
        /// </summary>
        public StandardQuantitiesSettingPanelViewModel()
        {
            DefaultMultiplicityFactor = MUILTIPLICITY_FACTOR;
        
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardQuantitiesSettingPanelViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">Event aggregator</param>
        /// <param name="service">Experiment service</param>
        /// <param name="container">Experiment container</param>
        [ImportingConstructor]
        public StandardQuantitiesSettingPanelViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container) : base(eventAggregator, service, container)
        {
            // The first tooltip depends on IsConfigurationEnabled and IsParentPanelEnabled, which
            // both start true, so it starts as null.
            UpdateConfigurationToolTip();
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Unsubscribes model change events
        /// </summary>
        public override void UnsubscribeEvents()
        {
            base.UnsubscribeEvents();
            if (PlateProtocolModel != null)
            {
                PlateProtocolModel.ElementChanged -= PlateProtocolModel_ElementChanged;
            }
            if ((PlateSetupScreenModel != null) && (PlateSetupScreenModel.PlateProtocol != null))
            {
                PlateSetupScreenModel.PlateProtocol.PropertyChanged -= PlateProtocolPropertyChanged;
            }
            if ((PlateSetupScreenModel != null) && (PlateSetupScreenModel.ShallowPlateSelection != null))
            {
                PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged -= ShallowPlateSelection_SelectionChanged;
            }
        }

        /// <summary>
        /// Updates the initial parameters for new instance of PlateSetupModel (one time, at these Load)
        /// </summary>
        protected override void InitializeNewPlateSetupModel()
        {
            // Handlers are detached before they are attached, so calling this again for a reloaded
            // model never leaves duplicate subscriptions.
            PlateProtocolModel.ElementChanged -= PlateProtocolModel_ElementChanged;
            PlateSetupScreenModel.PlateProtocol.PropertyChanged -= PlateProtocolPropertyChanged;
            PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged -= ShallowPlateSelection_SelectionChanged;

            PlateProtocolModel.ElementChanged += PlateProtocolModel_ElementChanged;
            PlateSetupScreenModel.PlateProtocol.PropertyChanged += PlateProtocolPropertyChanged;
            PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged += ShallowPlateSelection_SelectionChanged;
            
            // Loading the model sets target, text and units programmatically, so no audit entries
            // are written until the flag is lowered.
            m_ignoreAuditTrail = true;
             
            DefaultMultiplicityFactor = MUILTIPLICITY_FACTOR;

            UpdateActiveWellSelection();
            // Pulls the units from the protocol. Because audit is suppressed, this only writes the
            // same Unit back inside an undo action.
            DyeQuantityUnits = PlateSetupScreenModel.PlateProtocol.Unit;
            m_ignoreAuditTrail = false;
        }



        /// <summary>
        /// Looks for the first channel of the active well whose assigned dye matches the name and
        /// formats its InitialQuantity as invariant scientific text, e.g. 1500 gives "1.500e+3".
        /// Returns an empty string for null, empty or All input, no active well, no match, or a NaN
        /// quantity.
        /// </summary>
        private string GetActiveWellSelectedDyeInitialQuantity(string activeWellSelectedDyeName)
        {
            double quantity = double.NaN;
            if (!string.IsNullOrEmpty(activeWellSelectedDyeName) && (activeWellSelectedDyeName != All))
            {
                var activeWellIndex = PlateSetupScreenModel.PlateProtocol.GetActiveWell();

                if (activeWellIndex != null)
                {
                    // The loop bound is the count of the default optical path list, not the
                    // channel count of the well itself.
                    for (int opticalChannelIndex = 0; opticalChannelIndex < PlateProtocolModel.DefaultOpticalPathList.Count; opticalChannelIndex++)
                    {
                        if ((!string.IsNullOrEmpty(activeWellIndex[opticalChannelIndex].AssignedDyeName)) &&
                             (activeWellSelectedDyeName == activeWellIndex[opticalChannelIndex].AssignedDyeName))
                        {
                            quantity = activeWellIndex[opticalChannelIndex].InitialQuantity;
                            break;
                        }
                    }

            
                }
            }
            if(!double.IsNaN(quantity))
                   return  String.Format(CultureInfo.InvariantCulture,"{0:0.000e+0}", quantity);
            return string.Empty;
        }

     

        // Selects the target name matching the changed well dye
        private void SelectedWellDyeChanged(DyeSettingInfo dyeSettingInfo)
        {
            // Falls back to All when no better name is found.
            string standardQuantityName = All;


            var dyeInfo = dyeSettingInfo;
            // For a used dye the target name wins. The dye name is used only when the target name
            // is exactly empty.
            if (dyeInfo.IsUsed)
            {
                if (dyeInfo.TargetName != string.Empty)
                {
                    standardQuantityName = dyeInfo.TargetName;
                }
                else
                {
                    if (dyeInfo.Dye != null)
                    {
                        standardQuantityName = dyeInfo.Dye.DyeName;
                    }
                }
            }
            else
            {
                var activeWellIndex = PlateSetupScreenModel.PlateProtocol.GetActiveWell();
                if (activeWellIndex != null)
                {
                    // The loop does not break, so the last channel with an assigned dye wins.
                    // Example: channels holding dye A then dye B select B.
                    for (int opticalChannelIndex = 0; opticalChannelIndex < PlateProtocolModel.DefaultOpticalPathList.Count; opticalChannelIndex++)
                    {
                        if (!string.IsNullOrEmpty(activeWellIndex[opticalChannelIndex].AssignedDyeName))
                        {
                            standardQuantityName = activeWellIndex[opticalChannelIndex].AssignedDyeName;
                        }
                    }
                }

            }

            // A disabled target combo is left unchanged. Otherwise the setter also refreshes the
            // shown quantity.
            if (IsStandardQtyTargetNameEnabled)
            {
                StandardQtyTargetNameSelectedItem = standardQuantityName;
            }

        }

        /// <summary>
        /// Disables all controls
        /// </summary>
        private void DisableAllControls()
        {

            // Only the enable flags change; values and the configuration flag are left as they
            // are.
            IsStandardQtyTargetNameEnabled = false;
            IsStandardQtyEnabled = false;
            IsMultiplicityFactorEnabled = false;
            IsQuantityUnitsEnabled = false;

            IsClearAssignmentEnabled = false;
            IsAutoAssignEnabled = false;

        }

        /// <summary>
        /// Gets List of unique dyes assigned in wells that have been selected in plate
        /// </summary>
        /// <returns></returns>
        public List<string> GetUniqueAssignedDyeNamesInSelectedWells()
        {
            // Names are kept in first-seen order across the selected wells. Only null names are
            // skipped, so an empty name can appear. The result is empty when there is no selection
            // model, screen model or protocol.
            List<string> uniqueDyeInSelectedWells = new List<string>();
            if (ShallowPlateSelectionModel != null)
            {
                if ((PlateSetupScreenModel != null) && (PlateSetupScreenModel.PlateProtocol != null))
                {
                    IntegerVector selectedWells = ShallowPlateSelectionModel.GetSelectedWells();
                    for (int index = 0; index < selectedWells.Length; index++)
                    {
                        if (PlateSetupScreenModel.PlateProtocol[selectedWells[index]].OpticalPathList != null)
                        {
                            foreach (PlateProtocolOpticalPath plateProtocolOpticalPath in PlateSetupScreenModel.PlateProtocol[selectedWells[index]].OpticalPathList)
                            {
                                var name = plateProtocolOpticalPath.AssignedDyeName;
                                if (name != null)
                                {
                                    if (!uniqueDyeInSelectedWells.Contains(name))
                                    {
                                        uniqueDyeInSelectedWells.Add(name);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return uniqueDyeInSelectedWells;
        }

        /// <summary>
        /// Updates the active well from selection
        /// </summary>
        private void UpdateActiveWellSelection()
        {
          
            // The active well is read before QuantityDyesList is rebuilt. The reference dye is
            // filtered out because it never takes a standard quantity.
            var activeWellIndex = PlateSetupScreenModel.PlateProtocol.GetActiveWell();
            QuantityDyesList = GetUniqueAssignedDyeNamesInSelectedWells().Where(p => p != PlateSetupScreenModel.PlateProtocol.ReferenceDye).ToList();

            // When All is selected and a real dye exists, the first real dye is chosen instead.
            // The setter then shows that dye's quantity.
            if (QuantityDyesList.Count > 1 && StandardQtyTargetNameSelectedItem == QuantityDyesList[0])
            {
               StandardQtyTargetNameSelectedItem = QuantityDyesList[1];
            }

            // Controls open only when there is a selection, the active well is a standard well,
            // and at least one non-reference dye is assigned in the selected wells.
            if (PlateSetupScreenModel.ShallowPlateSelection.IsAnyWellSelected() && 
                (activeWellIndex != null) && 
                (activeWellIndex.WellType != null) && 
                (activeWellIndex.WellType == QpcrWellType.STANDARD) &&
                (QuantityDyesList.Count > 1))
            {
                // Counts selected standard wells but stops at 2, since only "exactly one" matters
                // to EnableAllControls.
                int Standardcount = 0;
                IntegerVector SelectedWells = PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();

                foreach(int i in SelectedWells)
                {
                    if (PlateSetupScreenModel.PlateProtocol[i].WellType == QpcrWellType.STANDARD)
                    {
                        Standardcount++;
                        if(Standardcount > 1)
                        {
                            break;
                        }
                    }
                }

                // The first argument is always true here because Count > 1 was required. The
                // second decides whether the multiplicity factor can be chosen.
                EnableAllControls((QuantityDyesList.Count > 0), Standardcount == 1);

                IEnumerable<IPlateProtocolOpticalPath> opticalChannels;
                var targetName = StandardQtyTargetNameSelectedItem;


                double standardQty = 0;

                // Keeps active-well channels that have a quantity and match the target (any
                // channel for All). The displayed value is their maximum, or 0 when none qualify.
                // Example: quantities 100 and 1000 show "1.000e+3".
                opticalChannels = activeWellIndex.OpticalPathList.OfType<IPlateProtocolOpticalPath>()
                                  .Where(p => !double.IsNaN(p.InitialQuantity) && (string.Compare(targetName, All) == 0 || string.Compare(targetName, p.AssignedDyeName) == 0));

                if (opticalChannels.Count() > 0)
                    standardQty = opticalChannels.Max(p => p.InitialQuantity);


                // Written to the backing field, not through the setter, and formatted with the
                // invariant culture like the other quantity strings.
                m_standardQty = String.Format(CultureInfo.InvariantCulture, "{0:0.000e+0}", standardQty);
                RaisePropertyChanged(() => StandardQty);

            }
            else
            {
                // Any failed condition disables and resets the panel, including the quantity text
                // and the target.
                EnableAllControls(false, false);
            }
        }
        /// <summary>
        /// Enables all control
        /// </summary>
        /// <param name="enable"></param>
        /// <param name="isOneStdWellSelected"></param>
        private void EnableAllControls(bool enable, bool isOneStdWellSelected)
        {
            IsConfigurationEnabled = enable;
            // The watermark shows the expected number format while enabled and is blanked when
            // disabled.
            DefaultStandardQtyWatermark = "0.000e+0";
            IsStandardQtyTargetNameEnabled = enable;
            IsStandardQtyEnabled = enable;
            // When disabled, the text is cleared and the target reset to All. The cleared text
            // goes through the StandardQtyText setter, which reaches AssignStandardQuantities; the
            // text does not parse, so no well is changed.
            if (!IsStandardQtyEnabled)
            {
                DefaultStandardQtyWatermark = string.Empty;
                StandardQtyText = string.Empty;
                StandardQtyTargetNameSelectedItem = All;
            }
            else if (StandardQtyTargetNameSelectedItem == null)
            {
                StandardQtyTargetNameSelectedItem = All;
            }
            IsQuantityUnitsEnabled = enable;

            IsAutoAssignEnabled = enable;
             IsClearAssignmentEnabled = enable;
            // When no run data is present, a disabled panel clears the factor through its setter.
            // That triggers AssignStandardQuantities, which has no effect because the text was
            // just cleared.
            if (!enable && !m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData)
            {
                MultiplicityFactorSelectedItem = null;
            }

            // With exactly one standard well there is no series to build, so the factor is locked
            // to the last used default and the label reads "Amount". The backing field is written
            // directly so no audit or reassignment happens.
            if (isOneStdWellSelected)
            {
                IsMultiplicityFactorEnabled = false;
                m_multiplicityFactorSelectedItem = DefaultMultiplicityFactor;
                RaisePropertyChanged(() => MultiplicityFactorSelectedItem);
                StartingAmount = LocalizationManager.GetLocalizedString("Amount");
            }
            else
            {
                if(enable)
                {
                    // Restores the last used factor without going through the setter, so
                    // re-enabling neither audits nor rewrites quantities.
                    m_multiplicityFactorSelectedItem = DefaultMultiplicityFactor;
                    RaisePropertyChanged(() => MultiplicityFactorSelectedItem);
                }
                IsMultiplicityFactorEnabled = enable;
                StartingAmount = LocalizationManager.StartingAmount;
            }
        }

        /// <summary>
        /// Assigns given amount to selectedd wells
        /// </summary>
        private void AssignStandardQuantities()
        {
            var targetName = StandardQtyTargetNameSelectedItem;
            var StandardTarget = StandardQtyWellsNo;
            var wellStdQtyChannel = new ObservableCollection<string>();


            //quantity 
            double stdQtyValue = 0;
            // Quantity text is parsed with the invariant culture and NumberStyles.Any. Text that
            // fails to parse, including empty text, clears the tracked channel list and returns
            // before any undo action or well write.
            bool rc = double.TryParse(StandardQtyText, NumberStyles.Any, CultureInfo.InvariantCulture, out stdQtyValue);
            if (!rc)
            {
                wellStdQtyChannel.Clear();
                StandardQtyWellsNo.Clear();
                return;
            }

            string mutplicity = MultiplicityFactorSelectedItem;
            // Remembers the factor so EnableAllControls restores it after the next selection
            // change.
            DefaultMultiplicityFactor = mutplicity;
            double multipleFactor = 0;
            if (mutplicity != null)
            {
                if (mutplicity.Trim().Length > 0)
                {
                    // A trailing x or X is stripped before parsing. Example: "10x" gives 10,
                    // "-10X" gives -10. A factor of 0, or text that fails to parse, leaves
                    // multipleFactor at 0, and no channel is written below.
                    if (MultiplicityFactorSelectedItem[MultiplicityFactorSelectedItem.Length - 1].ToString().ToUpper() == "X")
                    {
                        mutplicity = mutplicity.Substring(0, (mutplicity.Length - 1));
                    }
                    else
                    {
                        mutplicity = mutplicity.Substring(0, mutplicity.Length);
                    }

                    double.TryParse(mutplicity, out multipleFactor);
                }
            }

            //get list of Replicates

            var replicateInfo = PlateSetupScreenModel.PlateProtocol.GetReplicateInfo();

            // Replicate group numbers are copied to ints and sorted, so groups are filled in
            // ascending order. Any group -1 is handled first.
            var restListFroMultipeFactorCal = replicateInfo.ReplicateIndexes;
            List<int> replicateIndexesSort = new List<int>();
            foreach (var w in restListFroMultipeFactorCal)
            {
                replicateIndexesSort.Add((int)w);
            }

            //sort replicate with ascending order
            replicateIndexesSort.Sort();

            // Exponent of the series. It starts at 0, so the first filled group or well gets the
            // entered quantity unchanged.
            int exp = 0;
            try
            {
                // All channel writes form one undo action. ValueIsAdjusting makes
                // PlateProtocolModel_ElementChanged return early, so the panel does not refresh
                // after every write. The finally block always ends the action and lowers the flag.
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = true;
                PlateSetupScreenModel.PlateProtocol.Unit = DyeQuantityUnits;

                foreach (var w in replicateIndexesSort)
                {
                    IntegerVector wellIndexList = replicateInfo[w];
                    bool isFirstWell = false;
                    for (int wellListIndex = 0; wellListIndex < wellIndexList.Length; wellListIndex++)
                    {
                        var i = wellIndexList[wellListIndex];

                        if ((PlateSetupScreenModel.PlateProtocol[i].WellType != null) &&
                          (PlateSetupScreenModel.PlateProtocol[i].WellType.Equals(QpcrWellType.STANDARD)))
                        {
                            // Only wells that are both standard and selected are written.
                            // isFirstWell records that this group contributed at least one well.
                            if (PlateSetupScreenModel.ShallowPlateSelection[i])
                            {
                                isFirstWell = true;
                                for (int j = 0; j < PlateSetupScreenModel.PlateProtocol[i].ElementCount; j++)
                                {
                                    // The reference dye channel is never given a quantity.
                                    if (j != PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex)
                                    {
                                        if ((string.Compare(targetName, All) == 0 &&
                                             (!string.IsNullOrEmpty(PlateSetupScreenModel.PlateProtocol[i][j].AssignedDyeName)))
                                            ||
                                            (string.Compare(targetName, All) != 0 &&
                                             (PlateSetupScreenModel.PlateProtocol[i][j].AssignedDyeName) == targetName))

                                        {
                                            // A positive factor multiplies: with 1000 and "10x",
                                            // the first group gets 1000, the second 10000, the
                                            // third 100000.
                                            if(multipleFactor >0 )
                                            {
                                                PlateSetupScreenModel.PlateProtocol[i][j].InitialQuantity = stdQtyValue * (System.Math.Pow(multipleFactor, exp));
                                                wellStdQtyChannel.Add(String.Format("{0},{1}", i, j));
                                             }
                                             else if(multipleFactor < 0)
                                             {
                                                PlateSetupScreenModel.PlateProtocol[i][j].InitialQuantity = stdQtyValue * ( System.Math.Pow((1.0/ (multipleFactor * -1)), exp));
                                                wellStdQtyChannel.Add(String.Format("{0},{1}", i, j));
                                                StandardQtyWellsNo.Clear();
                                             }
                                         }
                                    }
                                }
                                // Wells in group -1 each take their own step: exp advances after
                                // every selected standard well of that group.
                                if(w == -1)
                                {
                                    if(isFirstWell)
                                    {
                                        exp++;
                                        isFirstWell = false;
                                    }
                                }
                            }
                        }
                    }
                    // Any other group takes one step as a whole. All its wells share one exponent,
                    // and exp advances once if any of them was written.
                    if (-1 != w)
                    {
                        if(isFirstWell)
                        {
                            exp++;
                        } 
                    }
                }
                // The standard curve result is recomputed after the new quantities are in place,
                // when a plate analysis exists.
                if (MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
                {
                    var results = MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults;
                    if (results.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
                    {
                        results[AnalysisResultType.StandardCurveAnalysisResult].ComputeAnalysisResult();
                    }
                }
            }
            finally
            {
                // The tracked channel list is replaced only when the set of written channels
                // changed.
                if (!CollectionComparer.Execute<string>(StandardTarget, wellStdQtyChannel))
                {
                    StandardQtyWellsNo = new ObservableCollection<string>(wellStdQtyChannel);
                }

                wellStdQtyChannel.Clear();
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = false;
            }
        }

        /// <summary>
        /// Checks whether any selected standard well has an assigned quantity
        /// </summary>
        /// <returns></returns>
        private bool StandardQuantitiesAvailable()
        {
            // Disabled when there is no plate or no model to inspect.
            if ((m_multiPlateRunScreenSetModel == null) ||
                 (m_multiPlateRunScreenSetModel.PlateCount == 0) ||
                 (PlateSetupScreenModel == null) ||
                 (PlateSetupScreenModel.ShallowPlateSelection == null) ||
                 (PlateSetupScreenModel.PlateProtocol == null))
            {
                return false;
            }

            var selectedWells = PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();
            // Returns true on the first non-NaN quantity of any selected standard well. NaN is how
            // this class marks an unassigned quantity.
            foreach (int i in selectedWells)
            {
                if ((PlateSetupScreenModel.PlateProtocol[i].WellType == QpcrWellType.STANDARD) &&
                    (PlateSetupScreenModel.PlateProtocol[i].OpticalPathList != null))
                {
                    foreach (IPlateProtocolOpticalPath plateProtocolOpticalPath in PlateSetupScreenModel.PlateProtocol[i])
                    {
                        if (!double.IsNaN(plateProtocolOpticalPath.InitialQuantity))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the standard quantities.
        /// </summary>
        internal void ClearStandardQuantities(string selectedDye)
        {
            try
            {
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();
               PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = true;
                var selectedWells = PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();
                // SetWells runs the delegate on each selected well. With no selection, nothing is
                // cleared, but an undo action is still opened and closed.
                PlateSetupScreenModel.PlateProtocol.SetWells(selectedWells, delegate (IPlateProtocolWell well)
                    {
                        if (!(selectedDye.Equals(All)))
                        {
                            foreach (IPlateProtocolOpticalPath plateProtocolOpticalPath in well)
                            {
                                if (!string.IsNullOrEmpty(plateProtocolOpticalPath.AssignedDyeName) && plateProtocolOpticalPath.AssignedDyeName.Equals(selectedDye))
                                {
                                    plateProtocolOpticalPath.InitialQuantity = double.NaN;
                                }
                            }
                        }
                        else
                        {
                            foreach (IPlateProtocolOpticalPath plateProtocolOpticalPath in well)
                            {
                                plateProtocolOpticalPath.InitialQuantity = double.NaN;
                            }
                        }
                    });
                if (this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
                {

                    var results = MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults;

                    if (results.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
                    {
                        results[AnalysisResultType.StandardCurveAnalysisResult].ComputeAnalysisResult();
                    }
                }
            }
            finally
            {
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = false;
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
            }
        }


        /// <summary>
        /// Updates the configuration tool tip.
        /// </summary>
        private void UpdateConfigurationToolTip()
        {
            // An enabled panel, or one inside a disabled parent, shows no tooltip. Otherwise the
            // tooltip gives the first failed reason: no standard active well, then no real dye.
            if (IsConfigurationEnabled)
            {
                ConfigurationToolTip = null;
            }
            else
            {
                ConfigurationToolTip = null;
                if (IsParentPanelEnabled)
                {
                    IPlateProtocolWell activeWell = null;
                    if ((PlateSetupScreenModel != null) && (PlateSetupScreenModel.PlateProtocol != null))
                    {
                        activeWell = PlateSetupScreenModel.PlateProtocol.GetActiveWell();
                    }
                    if ((activeWell == null) ||
                        (activeWell.WellType == null) ||
                        (activeWell.WellType != QpcrWellType.STANDARD))
                    {
                        ConfigurationToolTip = LocalizationManager.GetLocalizedString("ActiveWellIsNotStandard");
                    }
                    else if ((QuantityDyesList == null) || (QuantityDyesList.Count <= 1))
                    {
                        ConfigurationToolTip = LocalizationManager.GetLocalizedString("NoDyesSelected");
                    }
                }
            }
        }

        /// <summary>
        /// Handles the SelectionChanged event of the ShallowPlateSelection control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ShallowPlateSelection_SelectionChanged(object sender, EventArgs e)
        {
            // Rebuilds the dye list and control state for the new selection without auditing the
            // programmatic changes.
            m_ignoreAuditTrail = true;
            UpdateActiveWellSelection();
            m_ignoreAuditTrail = false;
        }

        /// <summary>
        /// Handles the PropertyChanged event of the PlateProtocol object.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void PlateProtocolPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            m_ignoreAuditTrail = true;
            // Only three protocol properties matter here: the active well, the reference dye and
            // the unit. Others are ignored, but still run between the audit-suppression flags.
            if (e.PropertyName == "ActiveWellIndex")
            {
                UpdateActiveWellSelection();
            }
            else if (e.PropertyName == "ReferenceDye")
            {
                // After a reference-dye change the last entry of the current list is selected. It
                // is All when the list holds only that entry.
                StandardQtyTargetNameSelectedItem = QuantityDyesList.Last();

            }
            else if (e.PropertyName == "Unit")
            {
                DyeQuantityUnits = PlateSetupScreenModel.PlateProtocol.Unit;
            }
            m_ignoreAuditTrail = false;
        }

        /// <summary>
        /// Handles the ElementChanged event of the PlateProtocolModel object.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Agilent.AriaMx.ModelNew.Generic.GeneralNew.ElementChangedEventArgs"/> instance containing the event data.</param>
        private void PlateProtocolModel_ElementChanged(object sender, Agilent.AriaMx.ModelNew.Generic.GeneralNew.ElementChangedEventArgs e)
        {
            // Writes made by this panel, or by others that set ValueIsAdjusting, do not trigger a
            // refresh here. This keeps AssignStandardQuantities from re-entering through
            // UpdateActiveWellSelection on every channel write.
            if (PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting)
            {
                return;
            }

            // HRM manual-call element changes are ignored. Every other element change refreshes
            // the panel without auditing.
            if (e.IsHRMManulCallChangedEventArgs())
            {
                return;
            }

            if (e != null)
            {
                m_ignoreAuditTrail = true;
                UpdateActiveWellSelection();
                m_ignoreAuditTrail = false;
            }
        }

       
        #endregion
    }
}
