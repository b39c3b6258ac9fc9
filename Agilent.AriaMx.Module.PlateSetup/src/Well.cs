/*
 * Wraps one plate protocol well as a bindable view model. It mirrors the protocol well's type,
 * display name and replicate text, and keeps one Dye per optical path, each paired by index with
 * the matching entry of the default optical path list. Changes flow in through two handlers, one
 * listening to the protocol well and one to each dye; they update names, dye visibility and
 * normalizer flags, then raise change notifications. For run data, the host sets the data ranges
 * and then the well's pixel width and height, and the size setters decide when to rescale every
 * dye's fluorescence readings into plot points. UnsubscribeEvents detaches both kinds of handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.Module.PlateSetup
{
    public class Well : NotificationObject, IUnsubscribable
    {
        #region private variables

        private bool m_showCq;
        private bool m_isVisible;
        private bool m_isSelected;
        private int m_wellIndex;
        private bool m_isActive;
        private bool m_isMouseOver;
        private string m_replicateIndex;
        private bool m_replicateUnderlined;
        private bool m_isReplicateError;
        private WellNameDisplayLabel m_isWellNamesToDisplay;
        private ObservableCollection<Dye> m_dyes;
        private WellDisplayMode m_displayMode;
        private string m_wellType = String.Empty;
        private string m_wellTypeDisplayName = String.Empty;
        private string m_wellTypeDisplayNameInPopUp = String.Empty;
        /// <summary>
        /// Current pixel size of the well in the plate, as last set through ActualWidthInPlate and
        /// ActualHeightInPlate.
        /// </summary>
        private double m_actualWidth;
        private double m_actualHeight;
        /// <summary>
        /// Reference sizes for the 10% change test. They move only when a new size differs from
        /// them by more than 10%, or when they are still zero or negative.
        /// </summary>
        private double m_lastActualWidth;
        private double m_lastActualHeight;
        private IPlateProtocolWell m_plateProtocolWell;
        private DyeConfiguration m_dyeConfiguration;
        /// <summary>
        /// Indexed in step with the protocol well's optical paths: dye i is built with entry i and
        /// reset to it whenever its assigned dye name changes, so the list must hold at least as
        /// many entries as there are optical paths.
        /// </summary>
        private IList<DyeInfo> m_defaultOpticalPathList;

        /// <summary>
        /// Set by the width setter when it receives the same nonzero width again; the height setter
        /// then skips the redraw that a width change would trigger.
        /// </summary>
        private bool m_sameWidth = false;
        /// <summary>
        /// Set by the width setter when the width moved more than 10% from its reference and both
        /// sizes are positive. The height setter uses it to redraw even when the height itself
        /// changed little. It is cleared only when a different width is set.
        /// </summary>
        bool m_needRedraw = false;

        #endregion



        /// <summary>
        /// Builds a bare well with an empty dye collection and no protocol well, so WellName and
        /// WellTypeAbbreviation return null and no events are subscribed.
        /// </summary>
        public Well(WellDisplayMode wellDisplayMode, int wellIndex)
        {
            WellIndex = wellIndex;
            DisplayMode = wellDisplayMode;
            IsVisible = true;
            Dyes = new ObservableCollection<Dye>();
        }


        /// <summary>
        /// Binds the view model to a protocol well, subscribes to its changes, derives the label
        /// mode and display name from it, and creates one Dye per optical path.
        /// </summary>
        public Well(IPlateProtocolWell plateProtocolWell, WellDisplayMode wellDisplayMode, int wellIndex, IList<DyeInfo> defaultOpticalPathList, DyeConfiguration dyeConfiguration)
            : this(wellDisplayMode, wellIndex)
        {
            // With no protocol well the object stays as the base constructor left it: visible,
            // with no dyes and no subscriptions.
            if (plateProtocolWell == null)
                return;

            m_plateProtocolWell = plateProtocolWell;
            m_defaultOpticalPathList = defaultOpticalPathList;
            m_dyeConfiguration = dyeConfiguration;
            m_plateProtocolWell.PropertyChanged += PlateProtocolWell_PropertyChanged;

            // Maps the well's name-state string to a label mode; any value other than the two
            // matched strings falls back to sample names.
            if (plateProtocolWell.CurrentWellNameState.Equals("WellTypeState"))
                IsWellNamesToDisplay = WellNameDisplayLabel.WellType;
            else if (plateProtocolWell.CurrentWellNameState.Equals("WellNameState"))
                IsWellNamesToDisplay = WellNameDisplayLabel.WellName;
            else
                IsWellNamesToDisplay = WellNameDisplayLabel.SampleName;           
            
            // The same name logic runs again in PlateProtocolWell_PropertyChanged; with no well
            // type, both names stay empty strings.
            if (m_plateProtocolWell.WellType != null)
            {
                WellType = m_plateProtocolWell.WellType.Name;
                if (IsWellNamesToDisplay == WellNameDisplayLabel.WellName)
                  WellTypeDisplayName = m_plateProtocolWell.WellNamesToDisplay;
                else if (IsWellNamesToDisplay == WellNameDisplayLabel.WellType)
                {
                    // Homozygous allele names are shortened for the label; the WellTypeDisplayName
                    // setter then puts the long form back into WellTypeDisplayNameInPopUp.
                    if(m_plateProtocolWell.WellName == LocalizationManager.HomoAlleleA)
                        WellTypeDisplayName = LocalizationManager.HomoA;
                    else if(m_plateProtocolWell.WellName == LocalizationManager.HomoAlleleB)
                        WellTypeDisplayName = LocalizationManager.HomoB;
                    else
                        WellTypeDisplayName = m_plateProtocolWell.WellType.Abbreviation;
                }
                else
                    WellTypeDisplayName = m_plateProtocolWell.CustomWellName;

            }

            ReplicateIndex = m_plateProtocolWell.GetReplicateText();

            // Dye i pairs optical path i with default entry i and records i as its DyeIndex, which
            // Dye_PropertyChanged later uses to look the default entry up again.
            for (int i = 0; i < m_plateProtocolWell.OpticalPathList.ElementCount; i++)
            {
                var dye = new Dye(m_plateProtocolWell.OpticalPathList[i], m_defaultOpticalPathList[i], dyeConfiguration);
                dye.DyeIndex = i;
                dye.PropertyChanged += Dye_PropertyChanged;
                Dyes.Add(dye);
            }
        }


        #region public properties

        public bool ShowCq
        {
            get
            {
                return m_showCq;
            }

            set
            {
                if (m_showCq == value)
                {
                    return;
                }
                m_showCq = value;
                RaisePropertyChanged(() => ShowCq);
                
            }
        }

        public int WellIndex
        {
            get
            {
                return m_wellIndex;
            }
            set
            {
                if (m_wellIndex == value)
                {
                    return;
                }
                m_wellIndex = value;
                RaisePropertyChanged(() => WellIndex);
            }
        }

        public string WellType
        {
            get
            {
                return m_wellType;
            }
            set
            {
                if (m_wellType == value)
                {
                    return;
                }
                m_wellType = value;
                RaisePropertyChanged(() => WellType);
            }
        }

        public String WellName
        {
            get
            {
                if (m_plateProtocolWell == null)
                    return null;
                return m_plateProtocolWell.WellName;
            }
        }

        public string WellTypeDisplayName
        {
            get
            {
                return m_wellTypeDisplayName;
            }
            set
            {
                if (m_wellTypeDisplayName == value)
                {
                    return;
                }

                // Long homozygous allele names are replaced by their short forms before storing,
                // whichever caller sets the property.
                if (value == LocalizationManager.HomoAlleleA)
                {
                    value = LocalizationManager.HomoA;
                }
                else if (value == LocalizationManager.HomoAlleleB)
                {
                    value = LocalizationManager.HomoB;
                }


                m_wellTypeDisplayName = value;
                RaisePropertyChanged(() => WellTypeDisplayName);

                // The pop-up text keeps the full name: a short homozygous form is expanded back,
                // and any other label is copied as is.
                if (value == LocalizationManager.HomoA)
                {
                    WellTypeDisplayNameInPopUp = LocalizationManager.HomoAlleleA;
                }
                else if (value == LocalizationManager.HomoB)
                {
                    WellTypeDisplayNameInPopUp = LocalizationManager.HomoAlleleB;
                }
                else
                    WellTypeDisplayNameInPopUp = value;
            }

        }
        public string WellTypeDisplayNameInPopUp
        {
            get
            {
                return m_wellTypeDisplayNameInPopUp;
            }
            set
            {
                if (m_wellTypeDisplayNameInPopUp == value)
                {
                    return;
                }

                m_wellTypeDisplayNameInPopUp = value;
                RaisePropertyChanged(() => WellTypeDisplayNameInPopUp);
            }
        }
        public string WellTypeAbbreviation
        {
            get
            {
                if (m_plateProtocolWell == null)
                    return null;
                return m_plateProtocolWell.WellTypeAbbreviation;
            }
        }
        public string ReplicateIndex
        {
            get
            {
                return m_replicateIndex;
            }
            set
            {
                if (m_replicateIndex == value)
                {
                    return;
                }
                m_replicateIndex = value;
                RaisePropertyChanged(() => ReplicateIndex);
            }
        }

        public ObservableCollection<Dye> Dyes
        {
            get
            {
                return m_dyes;
            }
            set
            {
                if (m_dyes == value)
                {
                    return;
                }
                m_dyes = value;
                RaisePropertyChanged(() => Dyes);
            }
        }

        public WellDisplayMode DisplayMode
        {
            get
            {
                return m_displayMode;
            }
            set
            {
                if (m_displayMode == value)
                {
                    return;
                }
                m_displayMode = value;
                RaisePropertyChanged(() => DisplayMode);
            }
        }

        public bool IsVisible
        {
            get
            {
                return m_isVisible;
            }
            set
            {
                if (m_isVisible == value)
                {
                    return;
                }
                m_isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            set
            {
                if (m_isSelected == value)
                {
                    return;
                }
                m_isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public bool IsActive
        {
            get
            {
                return m_isActive;
            }
            set
            {
                if (m_isActive == value)
                {

                    return;
                }
                m_isActive = value;
                RaisePropertyChanged(() => IsActive);
            }
        }

        public bool IsMouseOver
        {
            get
            {
                return m_isMouseOver;
            }
            set
            {
                if (m_isMouseOver == value)
                {
                    return;
                }
                m_isMouseOver = value;
                RaisePropertyChanged(() => IsMouseOver);
            }
        }

        public bool ReplicateUnderlined
        {
            get
            {
                return m_replicateUnderlined;
            }
            set
            {
                if (m_replicateUnderlined == value)
                {
                    return;
                }
                m_replicateUnderlined = value;
                RaisePropertyChanged(() => ReplicateUnderlined);
            }
        }

        public bool IsReplicateError
        {
            get
            {
                return m_isReplicateError;
            }
            set
            {
                if (m_isReplicateError == value)
                {
                    return;
                }
                m_isReplicateError = value;
                RaisePropertyChanged(() => IsReplicateError);
            }
        }

        public WellNameDisplayLabel IsWellNamesToDisplay
        {
            get
            {
                return m_isWellNamesToDisplay;
            }
            set
            {
                if (m_isWellNamesToDisplay == value)
                {
                    return;
                }
                m_isWellNamesToDisplay = value;
                RaisePropertyChanged(() => IsWellNamesToDisplay);
            }
        }
        
        /// <summary>
        /// Setting the width never redraws by itself; it only records whether the next height set
        /// should. For example, with a reference width of 100, a new width of 105 (5%) leaves the
        /// reference alone and sets no redraw, while 115 (15%) moves the reference to 115 and flags
        /// a redraw if the height is positive.
        /// </summary>
        public double ActualWidthInPlate
        {
            get
            {
                return m_actualWidth;
            }
            set
            {
                m_sameWidth = false;
                // A repeated nonzero width counts as unchanged and leaves the redraw flag as the
                // previous width set left it.
                if (m_actualWidth == value && value != 0)
                {
                    m_sameWidth = true;
                    return;
                }
                m_actualWidth = value;

                m_needRedraw = false;

                if (m_lastActualWidth <= 0 ||
                    (System.Math.Abs(m_lastActualWidth - value)/m_lastActualWidth) > .10)
                {
                    m_lastActualWidth = value;

                    // A zero or negative size still updates the reference but never flags a
                    // redraw.
                    if (value <= 0 || m_actualHeight <= 0)
                    {
                        return;
                    }
                    m_needRedraw = true;
                }
            }
        }

        /// <summary>
        /// Width is expected to be set before height in each layout pass, because redraws happen
        /// here and only in RunData mode. It redraws when the height moved more than 10% from its
        /// reference, or has none yet, with both sizes positive, or when the width setter flagged a
        /// redraw.
        /// </summary>
        public double ActualHeightInPlate
        {
            get
            {
                return m_actualHeight;
            }
            set
            {
                // Same nonzero height but a width that moved more than 10%: redraw with the stored
                // sizes without touching the height reference. Example: the height stays 50 while
                // the width goes from 100 to 120.
                if (m_actualHeight == value && m_actualHeight != 0 && !m_sameWidth && m_needRedraw && DisplayMode == WellDisplayMode.RunData)
                {
                    UpdateFluorescencePoints();
                    return;
                    
                }
                
                m_actualHeight = value;


                // A first height, or one more than 10% away from the reference, becomes the new
                // reference. For example, reference 50 and a new height of 54 (8%) keeps 50.
                if (m_lastActualHeight <= 0 ||
                    (System.Math.Abs(m_lastActualHeight - value)/m_lastActualHeight) > .10)
                {

                    m_lastActualHeight = value;

                    if (m_actualWidth <= 0 || value <= 0)
                    {
                        return;
                    }
                    
                    if (DisplayMode == WellDisplayMode.RunData)
                    {
                        UpdateFluorescencePoints();
                    }

                }
                else if (!m_sameWidth && m_needRedraw && m_actualWidth > 0 && value > 0 && DisplayMode == WellDisplayMode.RunData)
                {
                    // The height changed only slightly, but the width flagged a redraw and was not
                    // a repeat, so the plot is still rescaled.
                    UpdateFluorescencePoints();
                }
                
            }
        }

        /// <summary>
        /// Filter used to hide wells and dyes in AnalysisData and RunData modes; when null, dye
        /// visibility follows only the assigned dye name.
        /// </summary>
        public FilterPanelInfo PlateRunFilterPanel { get; set; }

        /// <summary>
        /// Data ranges that GetPosition maps onto the well's height and width. They must be set
        /// before a redraw, and min must differ from max for positions to be finite.
        /// </summary>
        public int RunDataMaxFluorescenceValue { get; set; }
        public int RunDataMinFluorescenceValue { get; set; }

        public double RunDataMinX { get; set; }
        public double RunDataMaxX { get; set; }

        /// <summary>
        /// When this is the ramp element, x positions come from melt temperatures instead of
        /// reading indexes.
        /// </summary>
        public SegmentElement RunDataSelectedSegmentElement { get; set; }

        public ProtocolType CurrentProtocolType { get; set; }

        #endregion

        #region private methods

        /// <summary>
        /// Keeps the view model in step with the protocol well. Only three groups of property names
        /// are handled; a null argument or any other name is ignored.
        /// </summary>
        private void PlateProtocolWell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null)
                return;

            if (e.PropertyName == "ReplicateIndex")
            {
                ReplicateIndex = m_plateProtocolWell.GetReplicateText();
            }
            else if (e.PropertyName == "WellType" || e.PropertyName == "WellName" || e.PropertyName == "WellNamesToDisplay")
            {
                if (m_plateProtocolWell.WellType != null)
                {
                    WellType = m_plateProtocolWell.WellType.Name;

                    if (IsWellNamesToDisplay == WellNameDisplayLabel.WellName)
                      WellTypeDisplayName = m_plateProtocolWell.WellNamesToDisplay;
                    else if (IsWellNamesToDisplay == WellNameDisplayLabel.WellType)
                    {
                        if(m_plateProtocolWell.WellName == LocalizationManager.HomoAlleleA )
                        WellTypeDisplayName = LocalizationManager.HomoA;
                        else if(m_plateProtocolWell.WellName == LocalizationManager.HomoAlleleB )
                        WellTypeDisplayName = LocalizationManager.HomoB;
                        else
                        WellTypeDisplayName = m_plateProtocolWell.WellType.Abbreviation;
                    }
                    else
                        WellTypeDisplayName = m_plateProtocolWell.CustomWellName;


                    // In the run and analysis views, a well is hidden when its type abbreviation
                    // is filtered out; in other modes its visibility is left alone.
                    if (PlateRunFilterPanel != null && (DisplayMode == WellDisplayMode.AnalysisData
                        || DisplayMode == WellDisplayMode.RunData))
                    {
                        IsVisible = !PlateRunFilterPanel.IsWellFiltered(WellTypeAbbreviation);
                    }
                }
                else
                {
                    // With no well type, the names are cleared and every non-reference dye loses
                    // its assigned dye name and is hidden, while reference dyes keep theirs.
                    // Indexing m_dyes by the optical path count relies on the constructor having
                    // built one dye per path.
                    WellType = WellTypeDisplayName = String.Empty;
                    for (int i = 0; i < m_plateProtocolWell.OpticalPathList.ElementCount; i++)
                    {
                        if (!m_dyes[i].IsReferenceDye)
                        {
                            m_dyes[i].PlateProtocolOpticalPath.AssignedDyeName = null;

                            m_dyes[i].IsVisible = false;
                        }
                    }
                    RaisePropertyChanged(() => Dyes);
                }

            }
            else if (e.PropertyName == "NormalizerDyesIndexes")
            {
                // Each dye's normalizer flag is refreshed from the protocol well. Normalizer dyes
                // are forced visible; other dyes keep their current visibility.
                for (int i = 0; i < m_dyes.Count; i++)
                {
                    bool isNormalizerDye = m_plateProtocolWell.IsNormalizingProbe(i);
                    m_dyes[i].IsNormalizerDye = isNormalizerDye;
                    if (isNormalizerDye)
                    {
                        m_dyes[i].IsVisible = true;
                    }

                }
                RaisePropertyChanged(() => Dyes);
            }
        }
        #endregion

        #region public functions

        /// <summary>
        /// Clears each dye's stored readings, then rebuilds every dye's points from what the dyes
        /// now hold.
        /// </summary>
        public void ClearRunData()
        {
            foreach (var dye in Dyes)
            {
                dye.ClearRunData();
            }
            UpdateFluorescencePoints();
        }

        /// <summary>
        /// Applies one visibility to the well and to all of its dyes, overriding any per-dye
        /// filtering.
        /// </summary>
        public void SetWellVisibility(bool isVisible)
        {
            IsVisible = isVisible;
            foreach (Dye dye in Dyes)
            {
                dye.IsVisible = isVisible;
            }
        }

        /// <summary>
        /// Maps one reading to pixel coordinates and passes it to the dye at dyeIndex, which must
        /// be a valid index into Dyes. The caller supplies xValue in the same units as RunDataMinX
        /// and RunDataMaxX.
        /// </summary>
        public void UpdateFluorescencePoints(int dyeIndex, double xValue, double fluorescenceValue, bool isRamp)
	    {
	        var xPosition = GetPosition(xValue, RunDataMinX, RunDataMaxX, ActualWidthInPlate);
	        
            var yPosition = GetPosition(fluorescenceValue, RunDataMinFluorescenceValue, RunDataMaxFluorescenceValue, ActualHeightInPlate);

            // NaN arises when a range has equal min and max and the value equals min (0/0); such a
            // reading is dropped.
            if (Double.IsNaN(xPosition) || Double.IsNaN(yPosition))
                return;

	        Dyes[dyeIndex].UpdateFluorescenceValuePoint(new Point(xPosition, yPosition));
	    }

        /// <summary>
        /// Rebuilds every dye's point list from scratch using the current ranges and pixel sizes.
        /// It reads RunDataSelectedSegmentElement, so that property must be set first.
        /// </summary>
        public void UpdateFluorescencePoints()
        {
            for (int i = 0; i < Dyes.Count; i++)
            {
                
                var fluorescencePoints = new ObservableCollection<Point>();

                for (int j = 0; j < Dyes[i].FluorescenceValues.Length; j++)
                {
                    // On a ramp, reading j uses melt temperature j when one exists; otherwise it
                    // falls back to its index j. For example, reading 3 on an x range of 0 to 40
                    // over 200 pixels lands at 15.
                    var xPosition = (RunDataSelectedSegmentElement.Equals(SegmentElement.Ramp) && Dyes[i].MeltTemperatureValues.Length > j)
                        ? GetPosition(Dyes[i].MeltTemperatureValues[j], RunDataMinX, RunDataMaxX, ActualWidthInPlate)
                        : GetPosition(j, RunDataMinX, RunDataMaxX, ActualWidthInPlate);
                    
                    var yPosition = GetPosition(Dyes[i].FluorescenceValues[j], RunDataMinFluorescenceValue, RunDataMaxFluorescenceValue, ActualHeightInPlate);
                    
                    if (!Double.IsNaN(xPosition) && !Double.IsNaN(yPosition))
                    {
                        fluorescencePoints.Add(new Point(xPosition, yPosition));
                    }
                }

                // A lone point is paired with a copy shifted by one pixel in x and y, and the dye
                // is marked as holding that added point, so the list holds at least two points
                // whenever any reading was drawable.
                if (fluorescencePoints.Count == 1)
                {
                    Dyes[i].IsAddedDummyPoint = true;
                    fluorescencePoints.Add(new Point(fluorescencePoints[0].X + 1, fluorescencePoints[0].Y + 1));
                }

                if (Dyes[i].FluorescenceValuesPoints != fluorescencePoints)
                {
                    Dyes[i].FluorescenceValuesPoints = fluorescencePoints;
                }
	            
            }
        }

        /// <summary>
        /// Linear map of data from [min, max] onto [0, maxLength]. For example, data 30 with min 0,
        /// max 40 and length 200 gives 150. Values outside the range land outside 0 to maxLength
        /// and are not clamped.
        /// </summary>
        private double GetPosition(double data, double min, double max, double maxLength)
        {
            return (data - min) / (max - min) * maxLength;
        }
        #endregion

        #region IUnsubscribable

        /// <summary>
        /// Detaches this view model from the protocol well and from each dye, and lets each dye
        /// detach its own handlers; after this, property changes there no longer reach this well.
        /// </summary>
        public void UnsubscribeEvents()
        {
            if (m_plateProtocolWell != null)
                m_plateProtocolWell.PropertyChanged -= PlateProtocolWell_PropertyChanged;
            foreach (Dye dye in Dyes)
            {
                dye.PropertyChanged -= Dye_PropertyChanged;
                dye.UnsubscribeEvents();
            }
        }
        #endregion

        /// <summary>
        /// Reacts only to AssignedDyeName changes. An empty or null name hides the dye; otherwise
        /// the filter panel decides in the run and analysis views, and the dye is shown everywhere
        /// else.
        /// </summary>
        private void Dye_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AssignedDyeName")
            {
                var dye = (Dye)sender;
                     if (string.IsNullOrEmpty(dye.AssignedDyeName))
                     {

                         dye.IsVisible = false;

                     }
                     else
                     {
                         if (PlateRunFilterPanel != null)
                         {
                             if (DisplayMode == WellDisplayMode.AnalysisData
                                 || DisplayMode == WellDisplayMode.RunData)
                             {
                                 dye.IsVisible = !PlateRunFilterPanel.IsDyeFiltered(dye.AssignedDyeName);

                             }
                             else
                                 dye.IsVisible = !string.IsNullOrEmpty(dye.AssignedDyeName);
                         }
                         else
                             dye.IsVisible = !string.IsNullOrEmpty(dye.AssignedDyeName);

                     }
                 // Whatever the new name, the dye's optical path info is reset to the default
                 // entry for its index, which must lie within the default list.
                 dye.OpticalPathDyeInfo = m_defaultOpticalPathList[dye.DyeIndex];
            }
        }
    }
}
