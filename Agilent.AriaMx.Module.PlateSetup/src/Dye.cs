/*
 * Dye is a view-model over one plate-protocol optical path. It derives the display text, symbol
 * letter and brush from the path's assigned dye name, its reference and normalizer flags and its
 * initial quantity. It re-raises change notifications when the path reports a new AssignedDyeName
 * or InitialQuantity. It also stores per-cycle fluorescence and per-ramp-step melt temperature
 * values by index, padding any gaps with NaN, and keeps a collection of plot points. The
 * constructor that takes a path subscribes to that path's PropertyChanged event, and the
 * subscription stays in place until UnsubscribeEvents detaches it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Microsoft.Practices.Prism.ViewModel;
using System.Linq.Expressions;
using Agilent.AriaMx.Model.Analysis.Results;


namespace Agilent.AriaMx.Module.PlateSetup
{
    public class Dye : NotificationObject,IUnsubscribable
    {
        /// <summary>
        /// Both localized names are readonly and are assigned in the parameterless constructor,
        /// which the three-argument constructor runs first through this().
        /// </summary>
        readonly string r_referenceDyeDisplayName=null;
        readonly string r_normalizerDisplayName;
       
        public int DyeIndex { get; set; }
        bool m_isVisible;
        DyeInfo m_opticalPathDyeInfo;
        DyeConfiguration m_dyeConfiguration;
        public string DyeInfoWithCyclesData { get; set; }
        IPlateProtocolOpticalPath m_plateProtocolOpticalPath;
        bool m_isReferenceDye;
        bool m_isNormalizerDye;

        IDataDoubleVector m_fluorescenceValues = new DataDoubleVector();
        IDataDoubleVector m_meltTemperatureValues = new DataDoubleVector();
        ObservableCollection<Point> m_fluorescenceValuePoints = new ObservableCollection<Point>();
        string m_cq;

        /// <summary>
        /// Used on its own, this leaves the optical path null, so DisplayName and AssignedDyeName
        /// both return an empty string.
        /// </summary>
        public Dye()
        {
            IsAddedDummyPoint = false;
            r_referenceDyeDisplayName = LocalizationManager.GetLocalizedString("ReferenceDisplayName");
            r_normalizerDisplayName = LocalizationManager.GetLocalizedString("NormalizerDisplayName");
        }

        /// <summary>
        /// The dye starts visible only when the path has a non-empty assigned dye name.
        /// OpticalPathDyeInfo is set through its property so that listeners to the brush properties
        /// are notified.
        /// </summary>
        public Dye(IPlateProtocolOpticalPath opticalPath, DyeInfo dyeInfo, DyeConfiguration dyeConfiguration):this()
        {
            m_isVisible = (!string.IsNullOrEmpty(opticalPath.AssignedDyeName));
            m_plateProtocolOpticalPath = opticalPath;
            OpticalPathDyeInfo = dyeInfo;
            m_dyeConfiguration = dyeConfiguration;

            // The handler keeps this object subscribed to the path until UnsubscribeEvents removes
            // it.
            if (m_plateProtocolOpticalPath != null)
                m_plateProtocolOpticalPath.PropertyChanged += OpticalPathModel_PropertyChanged;
        }

        public bool IsReferenceDye
        {
            get
            {
                return m_isReferenceDye;
            }
            set
            {
                if (m_isReferenceDye == value)
                {
                    return;
                }
                m_isReferenceDye = value;
                // DisplayName, AssignedDyeName and DisplayDyeSymbol are raised together because
                // DisplayName and DisplayDyeSymbol read this flag.
                RaisePropertyChanged(() => DisplayName);
                RaisePropertyChanged(() => AssignedDyeName);
                RaisePropertyChanged(() => IsReferenceDye);
                RaisePropertyChanged(() => DisplayDyeSymbol);
            }
        }

        public bool IsNormalizerDye
        {
            get
            {
                return m_isNormalizerDye;
            }
            set
            {
                if (m_isNormalizerDye == value)
                {
                    return;
                }
                m_isNormalizerDye = value;
                RaisePropertyChanged(() => DisplayName);
                RaisePropertyChanged(() => AssignedDyeName);
                RaisePropertyChanged(() => IsNormalizerDye);
                RaisePropertyChanged(() => DisplayDyeSymbol);

            }
        }
        /// <summary>
        /// A NaN InitialQuantity on the path counts as "not assigned", and so does having no path
        /// at all.
        /// </summary>
        public bool IsInitialQuantityAssigned
        {
            get
            {
                if (m_plateProtocolOpticalPath == null)
                    return false;
                return (!double.IsNaN(m_plateProtocolOpticalPath.InitialQuantity));
            }
        }

        /// <summary>
        /// Without cycles data the checks run in a fixed order: no path gives an empty string, then
        /// a reference dye with a non-null name gives the localized reference text, then a non-NaN
        /// initial quantity gives a scientific-format number, then a normalizer dye gives the
        /// localized normalizer text, and otherwise the assigned dye name is returned. With cycles
        /// data the result is the name and the data joined by a space. For example, a name of "FAM"
        /// with data "x" gives "FAM x".
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(DyeInfoWithCyclesData))
                {
                    if (m_plateProtocolOpticalPath == null)
                        return string.Empty;
                    if (IsReferenceDye && AssignedDyeName != null )
                            return r_referenceDyeDisplayName; 
                    if (!double.IsNaN(m_plateProtocolOpticalPath.InitialQuantity))
                        return NumberFormatHelper.ToCustomizedScientificFormat(m_plateProtocolOpticalPath.InitialQuantity, 4, "e");
                    if (IsNormalizerDye)
                        return r_normalizerDisplayName;
                    return AssignedDyeName;
                }
                else
                {
                    if (string.IsNullOrEmpty(AssignedDyeName))
                        return string.Empty;
                    return string.Format("{0} {1}", AssignedDyeName, DyeInfoWithCyclesData);
                }
            }
        }

        /// <summary>
        /// The letters follow the order reference, then normalizer, then standard. This differs
        /// from DisplayName, where an initial quantity outranks the normalizer flag. The result is
        /// null when none of the three applies.
        /// </summary>
        public string DisplayDyeSymbol
        {
            get
            {
                if (IsReferenceDye)
                    return "R";
                if (IsNormalizerDye)
                    return "N";
                if (IsInitialQuantityAssigned)
                    return "S";
                else
                    return null;
            }
        }

        /// <summary>
        /// This returns an empty string rather than null when there is no path. As a result, the
        /// null branch in DyeBrush is reached only when the path itself reports a null name.
        /// </summary>
        public string AssignedDyeName
        {
            get
            {
                if (m_plateProtocolOpticalPath != null)
                    return m_plateProtocolOpticalPath.AssignedDyeName;
                else
                    return string.Empty;
            }
        }

        public IPlateProtocolOpticalPath PlateProtocolOpticalPath
        {
            get
            {
                return m_plateProtocolOpticalPath;
            }
            set
            {
                if (m_plateProtocolOpticalPath == value)
                {
                    return;
                }
                m_plateProtocolOpticalPath = value;
            }
        }

        /// <summary>
        /// Used to control showing/hiding in the PlateIdentifyControl wizard.
        /// </summary>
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

        /// <summary>
        /// Neither vector setter raises a change notification, and the Add methods below modify the
        /// current instance in place.
        /// </summary>
        public IDataDoubleVector FluorescenceValues
        {
            get
            {
                return m_fluorescenceValues;
            }
            set
            {
                if (m_fluorescenceValues == value)
                {
                    return;
                }
                m_fluorescenceValues = value;
            }
        }

        public IDataDoubleVector MeltTemperatureValues
        {
            get
            {
                return m_meltTemperatureValues;
            }
            set
            {
                if (m_meltTemperatureValues == value)
                {
                    return;
                }
                m_meltTemperatureValues = value;
            }
        }

        public DyeInfo OpticalPathDyeInfo
        {
            get { return m_opticalPathDyeInfo; }
           set
            {
                if (m_opticalPathDyeInfo == value)
                    return;
                m_opticalPathDyeInfo = value;
                RaisePropertyChanged(() => OpticalPathDyeInfo);
                RaisePropertyChanged(() => DyeBrush);
                RaisePropertyChanged(() => PolylineDyeBrush);
            }
        }


        public ObservableCollection<Point> FluorescenceValuesPoints
        {
            get { return m_fluorescenceValuePoints; }
            set
            {
                if (m_fluorescenceValuePoints == value)
                    return;
                m_fluorescenceValuePoints = value;
                RaisePropertyChanged(() => FluorescenceValuesPoints);
            }
        }

        /// <summary>
        /// When the name is null, the brush comes from OpticalPathDyeInfo if it is set. Otherwise
        /// the name is first matched against the configured dyes and then against the configured
        /// targets. A matching target whose brush string equals Transparent's string falls back to
        /// the optical-path dye brush, or to black if there is none. Any other matching target is
        /// resolved through ShareResources. If nothing matches, the result is black.
        /// </summary>
        public Brush DyeBrush
        {
            get
            {
                string colorString = AssignedDyeName;
                var lDye = OpticalPathDyeInfo;
                if (colorString == null)
                {
                    if (lDye != null)
                        return lDye.DyeBrush;
                }
                else
                {
                    var lDyes = from d in m_dyeConfiguration.Dyes where d.DyeName == colorString select d;
                    if (lDyes.Count<DyeInfo>() > 0)
                        return lDyes.First<DyeInfo>().DyeBrush;

                    var lProbes = from p in m_dyeConfiguration.Targets where p.TargetName == colorString select p;
                    if (lProbes.Count<TargetInfo>() > 0)
                    {
                        if (lProbes.First<TargetInfo>().TargetBrushString.ToString().Equals(Brushes.Transparent.ToString()))
                        {
                            if (lDye == null)
                                return Brushes.Black;
                            else
                                return lDye.DyeBrush;
                        }
                        else
                        {
                            return ShareResources.GetBrush(lProbes.First<TargetInfo>().TargetBrushString);
                        }
                    }
                }
                return Brushes.Black;
            }

        }

        /// <summary>
        /// A fresh clone is built on every read, so the polyline never shares the brush instance
        /// returned by DyeBrush.
        /// </summary>
        public Brush PolylineDyeBrush
        {
            get
            {
                return DyeBrush.Clone();
            }
        }

        /// <summary>
        /// This flag marks the second entry of FluorescenceValuesPoints as a placeholder that
        /// UpdateFluorescenceValuePoint will overwrite with real data.
        /// </summary>
        public bool IsAddedDummyPoint { get; set; }

        public string Cq
        {
            get { return m_cq; }
            set
            {
                if (m_cq == value)
                    return;
                m_cq = value;
                RaisePropertyChanged(() => Cq);
            }
        }
        /// <summary>
        /// Values are stored by cycle index rather than appended blindly. For example, with 2
        /// stored values and cycleIndex 5, indices 2, 3 and 4 are filled with NaN and the value is
        /// appended at index 5. With 6 stored values and cycleIndex 3, the value at index 3 is
        /// overwritten.
        /// </summary>
        public void AddFluorescenceValue(double fluorescence, int cycleIndex)
        {
            if (FluorescenceValues == null)
                FluorescenceValues = new DataDoubleVector();
            // Padding with NaN first guarantees that the element count equals cycleIndex, so the
            // append branch below places the value exactly at that index.
            if (FluorescenceValues.ElementCount < cycleIndex)
            {
                int missingCount = cycleIndex - FluorescenceValues.ElementCount;
                for (int i = 0; i < missingCount; i++)
                    FluorescenceValues.Add(double.NaN);
            }
            if (FluorescenceValues.ElementCount == cycleIndex)
            {
                FluorescenceValues.Add(fluorescence);
            }
            else if (FluorescenceValues.ElementCount > cycleIndex)
            {
                FluorescenceValues[cycleIndex] = fluorescence;
            }
        }

        /// <summary>
        /// This works the same way as AddFluorescenceValue, but is keyed by ramp step. Skipped
        /// steps become NaN and an existing step is overwritten.
        /// </summary>
        public void AddMeltTemperatureValue(double Temperature, int rampStepIndex)
        {
            if (MeltTemperatureValues == null)
                MeltTemperatureValues = new DataDoubleVector();
            if (MeltTemperatureValues.ElementCount < rampStepIndex)
            {
                int missingCount = rampStepIndex - MeltTemperatureValues.ElementCount;
                for (int i = 0; i < missingCount; i++)
                    MeltTemperatureValues.Add(double.NaN);
            }
            if (MeltTemperatureValues.ElementCount == rampStepIndex)
            {
                MeltTemperatureValues.Add(Temperature);
            }
            else if (MeltTemperatureValues.ElementCount > rampStepIndex)
            {
                MeltTemperatureValues[rampStepIndex] = Temperature;
            }
        }

        


        //required for clear data in melt curve dialog
        public void ClearRunData()
        {
            // Resetting the dummy flag keeps UpdateFluorescenceValuePoint from later replacing a
            // point that has already been cleared.
            IsAddedDummyPoint = false;
            if (FluorescenceValues != null)
            {
                FluorescenceValues.Clear();
            }

            if (MeltTemperatureValues != null)
            {
                MeltTemperatureValues.Clear();
            }

            if (FluorescenceValuesPoints != null)   
            {
                FluorescenceValuesPoints.Clear();
            }

            // Only the point collection is announced here. The two value vectors are cleared in
            // place and keep the same instances.
            RaisePropertyChanged(() => FluorescenceValuesPoints); 
        }
        /// <summary>
        /// Returning DisplayName makes any text shown through ToString match the bound display
        /// text.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }

        public void UnsubscribeEvents()
        {
            // Run data is cleared before the event handler is detached, so the final
            // point-collection notification still goes out while the object is wired up.
            ClearRunData();

            if (m_plateProtocolOpticalPath != null)
                m_plateProtocolOpticalPath.PropertyChanged -= OpticalPathModel_PropertyChanged;
        }

        /// <summary>
        /// Trigger notification of DyeBrush and PolylineDyeBrush.
        /// It is used in Watchlist because the dye color in watchlist and standard view maybe different.
        /// </summary>
        public void RefreshDyeColor()
        {
            RaisePropertyChanged(() => DyeBrush);
            RaisePropertyChanged(() => PolylineDyeBrush);
        }

        public void UpdateFluorescenceValuePoint(Point point)
        {
            // A dummy point is replaced only when the collection holds exactly two points. In
            // every other case the new point is appended.
            if (FluorescenceValuesPoints.Count == 2 && IsAddedDummyPoint)
            {//If the dummy point is added, update the second data point with actual data.
                FluorescenceValuesPoints[1] = point;            
                IsAddedDummyPoint = false; 
            }
            else
                FluorescenceValuesPoints.Add(point);

            // The whole property is raised even though the collection reports its own changes, so
            // bindings to the property itself read it again.
            RaisePropertyChanged(() => FluorescenceValuesPoints);
        }

        /// <summary>
        /// Property names are compared as literal strings, and any other path property change is
        /// ignored.
        /// </summary>
        void OpticalPathModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new dye name changes the name lookup, the brush resolution and the display text,
            // so all of the properties that depend on it are raised.
            if (e.PropertyName == "AssignedDyeName")
            {
                RaisePropertyChanged(() => AssignedDyeName);
                RaisePropertyChanged(() => DyeBrush);
                RaisePropertyChanged(() => PolylineDyeBrush);
                RaisePropertyChanged(() => DisplayName);
            }
            else if(e.PropertyName == "InitialQuantity")
            {
                // A change in initial quantity affects the display text, the assigned check and
                // the symbol letter, but not the brush.
                RaisePropertyChanged(() => DisplayName);
                RaisePropertyChanged(() => IsInitialQuantityAssigned);
                RaisePropertyChanged(() => DisplayDyeSymbol);
            }
        }
    }
}
