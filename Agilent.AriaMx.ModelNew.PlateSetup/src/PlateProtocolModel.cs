/*
 * Holds the setup of a qPCR plate: a grid of wells, each with a list of optical paths carrying
 * assigned dye names, plus plate-wide settings such as the optical path count, the reference and
 * normalizer dyes, the quantity unit and a per-slot list of default dyes. The default dye list
 * mirrors the optic modules of a shared DyeConfiguration in both directions. Changes to its
 * OpticSet come in through a collection-changed handler. SynchronizeOpticSets pushes the list back
 * out, while a flag stops the handler from reacting to those writes. Setters raise element-changed
 * events, some also raise NotifyAction with the old value, and the model registers with the
 * experiment's undo/redo manager when built and unregisters on dispose. ReadXml expects the
 * element order WriteXml produces: plate attributes, default dyes, filter sets, well-type filters,
 * wizard settings, then the wells.
 */
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.UndoRedo;
using Agilent.AriaMx.Util;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    public class PlateProtocolModel : Generic.Plate.Plate<IPlateProtocolWell>, IPlateProtocolModel, INotifyAction
    {
        /// <summary>
        /// Scale used by UpdateQuantities when converting between units; it cancels out when both
        /// unit values lie between 1 and 99, and is paired with MolecularWeight for unit values of
        /// 100 and above.
        /// </summary>
        private const double MoleFactor = 1.66E-24;
        /// <summary>
        /// Number of optical paths each well holds; it stays 0 after construction until
        /// InitializeDefault, Copy, ReadXml or the OpticalPathCount setter changes it.
        /// </summary>
        private int opticalPathCount;
        private string referenceDye;
        private string normalizerDye;
        /// <summary>
        /// Index of the well in focus; a negative value or one at or past WellCount makes
        /// GetActiveWell return null.
        /// </summary>
        private int activeWell;        
        /// <summary>
        /// One DyeInfo per optical path slot, entry i describing path i of every well; entries may
        /// be null, and the length is kept equal to OpticalPathCount by
        /// ResizeDefaultOpticalPathList.
        /// </summary>
        private IList<DyeInfo> defaultOpticalPathList;
        private DeepPlateSelectionModel  deepRawDataPlotsSelection;
        private DyeConfiguration dyeConfiguration;        
        /// <summary>
        /// True only while SynchronizeOpticSets rewrites the configuration's OpticSet, so
        /// OpticSet_CollectionChanged ignores the events those writes raise.
        /// </summary>
        private bool isSynchronizingOpticSets;        
        /// <summary>
        /// Unit in which the InitialQuantity values of STANDARD wells are held; changing it through
        /// the Unit setter rescales them.
        /// </summary>
        private DyeQuantityUnits unit = DyeQuantityUnits.nanograms;
        /// <summary>
        /// Used by UpdateQuantities only when the old or new unit value is 100 or more; assigning
        /// it does not rescale anything by itself.
        /// </summary>
        private double molecularWt = 1;
        /// <summary>
        /// -1 stands for no well under the pointer.
        /// </summary>
        private int mouseOverWellIndex = -1;
        
        /// <summary>
        /// Plate-level keys listed in the last array of PlateProtocolModelAllPropertyKeys and
        /// answered by GetColumnarDataForPropertyKey.
        /// </summary>
        public static string OPTICAL_PATH_COUNT_KEY = "Optical Path Count";
        public static string REFERENCE_DYE_KEY = "Reference Dye";

        /// <summary>
        /// Shared event-argument instances, one per property, reused for every change notification
        /// of that property.
        /// </summary>
        private static PropertyChangedEventArgs opticalPathCountChangedEventArgs = new PropertyChangedEventArgs("OpticalPathCount");
        private static PropertyChangedEventArgs referenceDyeChangedEventArgs = new PropertyChangedEventArgs("ReferenceDye");
        private static PropertyChangedEventArgs normalizerDyeChangedEventArgs = new PropertyChangedEventArgs("NormalizerDye");
        private static PropertyChangedEventArgs defaultOpticalPathListChangedEventArgs = new PropertyChangedEventArgs("DefaultOpticalPathList");
        private static PropertyChangedEventArgs activeWellChangedEventArgs = new PropertyChangedEventArgs("ActiveWellIndex");
        private static PropertyChangedEventArgs unitChangedEventArgs = new PropertyChangedEventArgs("Unit");
        private static PropertyChangedEventArgs initialQuantityChangedEventArgs = new PropertyChangedEventArgs("InitialQuantity");
        private static PropertyChangedEventArgs mouseOverWellChangedEventArgs = new PropertyChangedEventArgs("MouseOverWellIndex");

        /// <summary>
        /// Factory that yields a model with default width and height and six optical paths per
        /// well.
        /// </summary>
        public static readonly GenerateAction<PlateProtocolModel> DefaultGenerateAction = () =>
            {
                PlateProtocolModel plateProtocolModel = new PlateProtocolModel();
                plateProtocolModel.InitializeDefault();
                return plateProtocolModel;
            }; 
        
        /// <summary>
        /// Builds a demonstration layout on a default plate: groups of three adjacent wells marked
        /// STANDARD with increasing replicate numbers, an NTC group after each block with one dye
        /// on one path, and a final nine-well NTC group with four dyes.
        /// </summary>
        public static readonly GenerateAction<IPlateProtocolModel> Demo1GenerateAction = () =>
            {
                IPlateProtocolModel plateProtocolModel = new PlateProtocolModel();
                plateProtocolModel.InitializeDefault();

                // The loop counter doubles as the replicate index, so rows 0 to 4 get replicates 0
                // to 4 starting at column 0.
                for(int row = 0; row <= 4; row++) 
                {
                    // Wells are indexed row-major, so row * Width is the first well of that row.
                    int wellIndex0 = row * plateProtocolModel.Width;
                    int count = 3;
                    SetAction setAction = new WellSetter0(QpcrWellType.STANDARD, row).Set;
                    plateProtocolModel.SetWells(wellIndex0, count, setAction);
                }

                {
                    int row = 5;
                    int replicateIndex = 5;
                    int wellIndex0 = row * plateProtocolModel.Width + 0;
                    int count = 3;
                    // Six entries because InitializeDefault gives every well six optical paths and
                    // WellSetter1 asserts that the array length equals the well's path count; a
                    // null entry leaves that path without a dye.
                    string[] dyeAssignments = new string[] { null, null, null, "FAM", null, null };
                    SetAction setAction = new WellSetter1(QpcrWellType.NTC, replicateIndex, dyeAssignments).Set;
                    plateProtocolModel.SetWells(wellIndex0, count, setAction);
                }

                for(int row = 6; row <= 10; row++)
                {                    
                    // Replicates 6 to 10 are placed in rows 0 to 4 again, shifted to columns 3 to
                    // 5.
                    int wellRow = row - 6;
                    int wellColumn = 3;
                    int wellIndex0 = wellRow * plateProtocolModel.Width + wellColumn;
                    int count = 3;
                    SetAction setAction = new WellSetter0(QpcrWellType.STANDARD, row).Set;
                    plateProtocolModel.SetWells(wellIndex0, count, setAction);
                }

                {
                    int replicateIndex = 11;
                    int wellRow = 5;
                    int wellColumn = 3;
                    int wellIndex0 = wellRow * plateProtocolModel.Width + wellColumn;
                    int count = 3;
                    string[] dyeAssignments = new string[] { null, null, "HEX", null, null, null };
                    SetAction setAction = new WellSetter1(QpcrWellType.NTC, replicateIndex, dyeAssignments).Set;
                    plateProtocolModel.SetWells(wellIndex0, count, setAction);
                }

                for(int row = 12; row <= 16; row++) 
                {                    
                    // Replicates 12 to 16 go to rows 0 to 4 at columns 6 to 8.
                    int wellRow = row - 12;
                    int wellColumn = 6;
                    int wellIndex0 = wellRow * plateProtocolModel.Width + wellColumn;
                    int count = 3;
                    SetAction setAction = new WellSetter0(QpcrWellType.STANDARD, row).Set;
                    plateProtocolModel.SetWells(wellIndex0, count, setAction);
                }

                {
                    int replicateIndex = 17;
                    int wellRow = 5;
                    int wellColumn = 6;
                    int wellIndex0 = wellRow * plateProtocolModel.Width + wellColumn;
                    int count = 3;
                    string[] dyeAssignments = new string[] { null, "ROX", null, null, null, null };
                    SetAction setAction = new WellSetter1(QpcrWellType.NTC, replicateIndex, dyeAssignments).Set;
                    plateProtocolModel.SetWells(wellIndex0, count, setAction);
                }

                for(int row = 19; row <= 22; row++) 
                {
                    // Four replicates, 19 to 22, fill rows 0 to 3 starting at column 9.
                    int wellRow = row - 19;
                    int wellColumn = 9;
                    int wellIndex0 = wellRow * plateProtocolModel.Width + wellColumn;
                    int count = 3;
                    SetAction setAction = new WellSetter0(QpcrWellType.STANDARD, row).Set;
                    plateProtocolModel.SetWells(wellIndex0, count, setAction);
                }                

                {
                    int replicateIndex = 23;
                    int wellRow = 5;
                    int wellColumn = 9;
                    int wellIndex0 = wellRow * plateProtocolModel.Width + wellColumn;
                    int count = 3;
                    string[] dyeAssignments = new string[] { "CY5", null, null, null, null, null };
                    SetAction setAction = new WellSetter1(QpcrWellType.NTC, replicateIndex, dyeAssignments).Set;
                    plateProtocolModel.SetWells(wellIndex0, count, setAction);
                }

                for(int row = 24; row <= 28; row++) 
                {
                    int wellRow = 6;
                    // Column offsets come out as 0, 3, 6, 9 and 12; since indexes are linear, an
                    // offset at or past Width continues on the next row.
                    int wellColumn = (row - 24) * 3;
                    int wellIndex0 = wellRow * plateProtocolModel.Width + wellColumn;
                    int count = 3;
                    SetAction setAction = new WellSetter0(QpcrWellType.STANDARD, row).Set;
                    plateProtocolModel.SetWells(wellIndex0, count, setAction);
                }                

                {
                    int replicateIndex = 29;
                    int wellRow = 7;
                    int wellColumn = 3;
                    int wellIndex0 = wellRow * plateProtocolModel.Width + wellColumn;
                    // SetWells walks linear indexes, so nine wells starting at column 3 run along
                    // row 7 and wrap onto row 8 when Width is below 12.
                    int count = 9;
                    string[] dyeAssignments = new string[] { "CY5", "ROX", "HEX", "FAM", null, null };
                    SetAction setAction = new WellSetter1(QpcrWellType.NTC, replicateIndex, dyeAssignments).Set;
                    plateProtocolModel.SetWells(wellIndex0, count, setAction);
                }       
         
                return plateProtocolModel;
            };

        /// <summary>
        /// Fills the plate in consecutive groups of three wells, each with a random well type,
        /// random dye names and the group number as replicate index; when Size is not a multiple of
        /// three, the last one or two wells stay untouched.
        /// </summary>
        public static readonly GenerateAction<IPlateProtocolModel> Demo2GenerateAction = () =>
            {
                IPlateProtocolModel plateProtocolModel = new PlateProtocolModel();
                plateProtocolModel.InitializeDefault();

                string[] dyeNameArray = new string[7]
                    {
                        "FAM",
                        "ROX",
                        "CY3", 
                        "CY5", 
                        "Texas Red", 
                        "TAMRA",
                        "Dave",
                    };
                
                Random random = new Random();

                for(int i = 0; i < plateProtocolModel.Size / 3; i++)
                {
                    IWellType wellType = QpcrWellType.GetRandom();
                    int opticalPathCount = plateProtocolModel.OpticalPathCount;
                    // One name per optical path, drawn from the seven-name array using the single
                    // Random instance shared by the loop.
                    string[] dyeAssignments = ArrayOps.GetRandom(dyeNameArray, opticalPathCount, random);
                    int replicateIndex = i;
                    int wellIndex0 = i * 3;
                    int count = 3;
                    SetAction setAction = new WellSetter1(
                        wellType,
                        replicateIndex,
                        dyeAssignments).Set;
                    plateProtocolModel.SetWells(wellIndex0, count, setAction);
                }
                
                return plateProtocolModel;
            };
        
        /// <summary>
        /// Loads the dye configuration, seeds the default dye list and PlateFilterSets from its
        /// optic modules, registers with the undo/redo manager and subscribes to OpticSet changes;
        /// Dispose(bool) removes the subscription and the registration again. OpticalPathCount
        /// stays 0 until InitializeDefault or a later count change.
        /// </summary>
        public PlateProtocolModel()
            : base()
        {
            this.opticalPathCount = 0;
            this.referenceDye = null;
            this.normalizerDye = null;
            this.deepRawDataPlotsSelection = null;            
            this.dyeConfiguration = new DyeConfiguration().LoadDyes();
            // A separate list holding the same DyeInfo objects, so edits to it reach OpticSet only
            // through SynchronizeOpticSets.
            this.defaultOpticalPathList = dyeConfiguration.OpticSet.ToList();
            this.PlateFilterSets = 
                 new ReadOnlyCollection<FilterSetInfo>(dyeConfiguration.OpticSet.Select(p => p.FilterSet).ToList());
            // When false, OpticSet changes are ignored, and SynchronizeOpticSets does nothing
            // except set and reset its flag.
            this.IsSynchronousWithOpticSet = true;            
            Register();
            dyeConfiguration.OpticSet.CollectionChanged += OpticSet_CollectionChanged;
            this.WellTypeFilters = new List<IWellType>();
        }

        public bool IsSynchronousWithOpticSet { get; set; }

        public DyeConfiguration AriaMxDyeConfiguration
        {
            get { return this.dyeConfiguration; }
        }

        public ReadOnlyCollection<FilterSetInfo> PlateFilterSets { get; private set; }

        /// <summary>
        /// Position of the reference dye in the default dye list, found through GetDefaultDyeIndex;
        /// -1 when no reference dye is set or the list does not hold it.
        /// </summary>
        public int ReferenceDyeIndex
        {
            get
            {
                if (this.HaveReferenceDye)
                {
                    return GetDefaultDyeIndex(this.ReferenceDye);
                }
                else
                {
                    return -1;
                }
            }
        }

        public List<IWellType> WellTypeFilters { get; set; }

        public IWizardSettings WizardSettings { get; set; }

        public int MouseOverWellIndex
        {
            get { return mouseOverWellIndex; }
            set
            {
                // Only a real change raises the event, sent with no element arguments.
                if (mouseOverWellIndex == value)
                {
                    return;
                }

                mouseOverWellIndex = value;
                OnElementChanged(null, mouseOverWellChangedEventArgs);
            }
        }

        public int ActiveWellIndex
        {
            get { return this.activeWell; }
            set
            {
                if (this.activeWell == value)
                {
                    return;
                }

                this.activeWell = value;
                OnElementChanged(null, activeWellChangedEventArgs);
            }
        }
        
        public DeepPlateSelectionModel DeepPlateSelection
        {
            get { return this.deepRawDataPlotsSelection; }
            set
            {
                this.deepRawDataPlotsSelection = value;
            }
        }

        /// <summary>
        /// The setter delegates to SetOpticalPathCount, which has no equality check, so assigning
        /// the current value still resizes every well and raises both the count event and the
        /// default-list event.
        /// </summary>
        public int OpticalPathCount
        {
            get { return this.opticalPathCount; }
            set
            {
                this.SetOpticalPathCount(value);
            }
        }

        /// <summary>
        /// Number of optical paths on the whole plate; for example, 96 wells with 6 paths each give
        /// 576.
        /// </summary>
        public int TotalOpticalPathCount { get { return this.WellCount * this.OpticalPathCount; } }

        public string ReferenceDye
        {
            get { return this.referenceDye; }
            set
            {
                if (this.referenceDye == value)
                {
                    return;
                }
                
                // NotifyAction goes out before the field changes and carries the old value, so
                // listeners can see what to restore; ElementChanged follows with both the old and
                // the new name.
                OnNotifyAction("ReferenceDye", this.referenceDye);

                string oldReferenceDye = this.referenceDye;
                this.referenceDye = value;
                string newReferenceDye = this.referenceDye;

                OnElementChanged(
                    new DyeChangedEventArgs(oldReferenceDye, newReferenceDye),
                    referenceDyeChangedEventArgs);
            }
        }

        public string NormalizerDye
        {
            get { return this.normalizerDye; }
            set
            {
                // Unlike ReferenceDye, this setter has no equality check and raises no
                // NotifyAction, so every assignment, even of the same value, sends an
                // ElementChanged event.
                string oldNormalizerDye = this.normalizerDye;
                this.normalizerDye = value;
                string newNormalizerDye = this.normalizerDye;

                OnElementChanged(
                    new DyeChangedEventArgs(oldNormalizerDye, newNormalizerDye),
                    normalizerDyeChangedEventArgs);
            }
        }

        public bool HaveReferenceDye { get { return this.referenceDye != null; } }

        public bool HaveReplicateIndex
        {
            get
            {
                // True as soon as one well has a ReplicateIndex other than -1; a plate with no
                // wells gives false.
                for (int i = 0; i < this.ElementCount; i++)
                {
                    if (this[i].ReplicateIndex != -1)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public DyeQuantityUnits Unit
        {
            get { return this.unit; }
            set
            {
                if (this.unit == value)
                {
                    return;
                }

                // Order matters: NotifyAction reports the old unit, then quantities are rescaled
                // while both units are known, and only then are listeners told of the
                // InitialQuantity change.
                OnNotifyAction("Unit", this.unit);
                DyeQuantityUnits oldUnit = this.unit;
                this.unit = value;
                DyeQuantityUnits newUnit = this.unit;
                UpdateQuantities(oldUnit, newUnit);
                OnElementChanged(new UnitQuantityChangedEventArgs(oldUnit, newUnit), initialQuantityChangedEventArgs);
            }
        }

        public double MolecularWeight { get { return this.molecularWt; } set { this.molecularWt = value; } }

        public string AlleleA { get; set; }

        public string AlleleB { get; set; }

        /// <summary>
        /// Rescales InitialQuantity on every path of each STANDARD well by one factor, val3 * val4,
        /// built from the integer values of the two units. A value of 0 means scale 1. Below 100 a
        /// value k means a power 10^(3k) with MoleFactor. From 100 on, k is the value minus 100 and
        /// MolecularWeight joins MoleFactor. For values 2 and 3, val3 = 1e-6 / MoleFactor and val4
        /// = MoleFactor * 1e9, so MoleFactor cancels and a quantity of 5 becomes 5000.
        /// </summary>
        private void UpdateQuantities(DyeQuantityUnits oldUnit, DyeQuantityUnits newUnit)
        {
            if (oldUnit == newUnit)
            {
                return;
            }

            int oldMolecularDisplay = (int)oldUnit;
            int newMolecularDisplay = (int)newUnit;

            // val1 undoes the old unit's power of ten; val2 applies the new unit's power.
            double val1 = oldMolecularDisplay > 0 ? System.Math.Pow(10, -((oldMolecularDisplay > 100 ? oldMolecularDisplay - 100 : oldMolecularDisplay) * 3)) : 1;
            double val2 = System.Math.Pow(10, ((newMolecularDisplay > 100 ? newMolecularDisplay - 100 : newMolecularDisplay) * 3));
            // Divides out the old unit's factor: none for value 0, MoleFactor below 100,
            // MoleFactor times MolecularWeight from 100 on; val4 multiplies in the matching factor
            // for the new unit.
            double val3 = oldMolecularDisplay < 100 ? val1 / (oldMolecularDisplay > 0 ? MoleFactor : 1) : val1 / (MoleFactor * this.MolecularWeight);
            double val4 = newMolecularDisplay < 100 ? (newMolecularDisplay > 0 ? MoleFactor * val2 : 1) : (MoleFactor * val2 * this.MolecularWeight);

            foreach (IPlateProtocolWell well in this)
            {
                // Wells without a type, and wells of any other type, keep their quantities
                // unchanged.
                if (well.WellType != null && well.WellType.Equals(QpcrWellType.STANDARD))
                {
                    foreach (IPlateProtocolOpticalPath path in well)
                    {
                        path.InitialQuantity = path.InitialQuantity * val3 * val4;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors an optic module change into the default dye list and into the wells. Only
        /// NewStartingIndex and the first new item are used. Events without new items, such as the
        /// reset from a Clear, are ignored.
        /// </summary>
        private void OpticSet_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.IsSynchronousWithOpticSet &&
                !this.isSynchronizingOpticSets &&
                e.NewItems != null && 
                e.NewItems.Count > 0)
            {
                // if the new dye index is the reference dye index, but the dye is different, clear the reference dye
                if (e.NewStartingIndex == this.ReferenceDyeIndex &&
                    ReferenceDye != (e.NewItems[0] as DyeInfo).DyeName)
                {
                    // Clearing first sends a change carrying the old reference name before the
                    // slot's content is replaced.
                    this.ReferenceDye = null;
                }

                // assignIfDyeExist is true, so only wells that already carry a dye on that path
                // switch to the new dye; empty paths stay empty.
                SetDefaultOpticalPath(e.NewStartingIndex, e.NewItems[0] as DyeInfo, true, true);

                // if the new dye is the reference dye
                if (e.NewStartingIndex == this.ReferenceDyeIndex)
                {
                    // ReferenceDyeIndex is recomputed from the updated list here; assigning an
                    // unchanged name returns early in the setter.
                    this.ReferenceDye = (e.NewItems[0] as DyeInfo).DyeName;
                }
            }            
        }
           
        /// <summary>
        /// Clears the configuration's optic modules, then writes the default dye list back into
        /// them slot by slot. The flag is set around the writes so OpticSet_CollectionChanged skips
        /// the events they raise. The finally block resets it even if SetOpticModule throws.
        /// </summary>
        public void SynchronizeOpticSets()
        {
                        
            try
            {
                this.isSynchronizingOpticSets = true;
                if (this.IsSynchronousWithOpticSet)
                {
                    this.dyeConfiguration.OpticSet.Clear();
                    for (int i = 0; i < this.DefaultOpticalPathList.Count; i++)
                    {
                        this.dyeConfiguration.SetOpticModule(i, this.DefaultOpticalPathList[i]);
                    }
                }
            }
            finally
            {
                this.isSynchronizingOpticSets = false;
            }
            

        }

        public void InitializeDefault()
        {
            int defaultPlateWidth = Generic.Plate.Plate<IPlateProtocolWell>.DefaultPlateWidth;
            int defaultPlateHeight = Generic.Plate.Plate<IPlateProtocolWell>.DefaultPlateHeight;
            int defaultOpticalPathCount = 6;                                    
            // Order matters: the base initialisation with PlateProtocolWell.DefaultGenerateAction
            // runs first, then width and height, and the path count comes last, so it resizes the
            // wells that exist by then and sets the default dye list to six slots.
            base.InitializeDefault(PlateProtocolWell.DefaultGenerateAction);
            this.SetWidth(defaultPlateWidth);
            this.SetHeight(defaultPlateHeight);            
            this.SetOpticalPathCount(defaultOpticalPathCount);
            deepRawDataPlotsSelection = new DeepPlateSelectionModel(); 
            // The raw-data plot selection starts with everything selected.
            deepRawDataPlotsSelection.SelectAll();            
        }

        public int GetNextReplicateNumber()
        {
            // Returns one more than the highest ReplicateIndex, capped at 399. Wells at replicates
            // 3 and 7 give 8. With no replicates (all -1, or no wells) the seeded 0 gives 1. Once
            // 399 is in use, it keeps returning 399.
            int nextReplicateNumber;

            // add the zero index
            IList<int> replicateIndexes = new List<int>();
            replicateIndexes.Add(0);

            // add each well's index in the collection
            for (int i = 0; i < this.ElementCount; i++)
            {
                IPlateProtocolWell well = this[i];

                replicateIndexes.Add(well.ReplicateIndex);
            }

            // find the maximum index
            if (replicateIndexes.Max() >= 399)
            {
                nextReplicateNumber = replicateIndexes.Max();
            }
            else
            {
                nextReplicateNumber = replicateIndexes.Max() + 1;
            }
            
            return nextReplicateNumber;
        }

        public void AssignDyeName(int wellIndex, int pathIndex, string dyeName)
        {
            // When a normalized dye is removed, the normalization encoding
            // of the well is cleared as well, so that it stays in line with
            // the optical path.
            if (dyeName == null && this[wellIndex].IsNormalizingProbe(pathIndex))
            {
                this[wellIndex].NormalizerDyesIndexes[pathIndex] = -1;
            }
            
            this[wellIndex][pathIndex].AssignedDyeName = dyeName;
        }

        public IPlateProtocolWell GetActiveWell()
        {
            // Also returns null for -1, the value Copy holds while wells are being copied.
            if (this.ActiveWellIndex < 0 || this.ActiveWellIndex >= this.WellCount)
            {
                return null;
            }
            else
            {
                return this[this.ActiveWellIndex];
            }
        }

        public void SetOpticalPathCount(int newOpticalPathCount)
        {
            // Wells are resized before the field is written, then listeners hear of the new count,
            // and the default dye list is resized last, so handlers of the count event still see
            // the list at its old length.
            int oldOpticalPathCount = this.opticalPathCount;            
                        
            // resize each well's optical path count
            for (int wellIndex = 0; wellIndex < this.WellCount; wellIndex++)
            {
                this[wellIndex].OpticalPathList.SetOpticalPathCount(newOpticalPathCount);
            }
            this.opticalPathCount = newOpticalPathCount;

            AssertOps.AssertEqualEa(newOpticalPathCount, this.opticalPathCount);

            OnElementChanged(new OpticalPathCountChangedEventArgs(oldOpticalPathCount, newOpticalPathCount), opticalPathCountChangedEventArgs);
            ResizeDefaultOpticalPathList(this.opticalPathCount);            
        }

        /// <summary>
        /// Brings the default dye list to newLength by dropping trailing entries or appending
        /// nulls. Shrinking from 6 to 4 gives originalCount 5 and newCount 3: at i = 4 it removes
        /// index 4, then at i = 5 an auxCount of 1 removes index 4 again, the former last entry.
        /// Growing from 4 to 6 appends null at i = 4 and 5. The change event carries index -1
        /// rather than a single slot.
        /// </summary>
        private void ResizeDefaultOpticalPathList(int newLength)
        {
            defaultOpticalPathList = defaultOpticalPathList ?? new List<DyeInfo>();

            int originalCount = this.DefaultOpticalPathList.Count - 1;
            int newCount = newLength - 1;
            int auxCount = 0;

            for (int i = 0; i <= System.Math.Max(newCount, originalCount); i++)
            {
                if (i > newCount && i <= originalCount)
                {
                    defaultOpticalPathList.RemoveAt(i - auxCount);
                    auxCount++;
                }

                if (i <= newCount && i > originalCount)
                {
                    defaultOpticalPathList.Add(null);
                }
            }
            OnElementChanged(new DefaultOpticalPathListChangedEventArgs(-1), defaultOpticalPathListChangedEventArgs);
        }

        /// <summary>
        /// Shorthand that overwrites the dye of every typed well on that path, whether or not the
        /// path already had one.
        /// </summary>
        public void SetDefaultOpticalPath(
            int pathIndex,
            DyeInfo pathInfo,
            bool modifyActualPath)
        {
            SetDefaultOpticalPath(pathIndex, pathInfo, modifyActualPath, false);
        }

        public void SetDefaultOpticalPath(
            int pathIndex,
            DyeInfo pathInfo,
            bool modifyActualPath,
            bool assignIfDyeExist)
        {
            // Replaces slot pathIndex and raises a slot change; an index at or past the list
            // length is ignored without any event. With modifyActualPath, every well with a type
            // gets pathInfo's dye name on that path, and assignIfDyeExist narrows this to wells
            // whose path already carries a non-empty name. Untyped wells are never touched.
            if (pathIndex < defaultOpticalPathList.Count)
            {
                defaultOpticalPathList[pathIndex] = pathInfo;
                                
                OnElementChanged(new DefaultOpticalPathListChangedEventArgs(pathIndex), defaultOpticalPathListChangedEventArgs);
                if (modifyActualPath)
                {
                    for (int i = 0; i < this.ElementCount; i++)
                    {
                        // if the well has a non-null WellType and either
                        //   assignIfDyeExist is false,
                        //   or OpticalPath's AssignedDyeName is not null or empty
                        if (this[i].WellType != null &&
                            (!assignIfDyeExist ||
                                (assignIfDyeExist && !string.IsNullOrEmpty(this[i][pathIndex].AssignedDyeName))))
                        {
                            this[i][pathIndex].AssignedDyeName = pathInfo.DyeName;
                        }
                    }
                }                
            }
        }

        public IList<DyeInfo> DefaultOpticalPathList
        {
            get { return this.defaultOpticalPathList; }
        }

        public void SetNormalizerDye(int dyeIndex, IntegerVector selectedWells)
        {
            // Marks path dyeIndex as normalizing in each selected well by storing the index in its
            // own slot, so NormalizerDyesIndexes[i] == i means path i normalizes and -1 means it
            // does not. A path whose name is exactly an empty string gets the default dye of that
            // slot; null names stay as they are. A dyeIndex of -1 changes nothing.
            foreach (int wellId in selectedWells)
            {
                if (dyeIndex >= 0)
                {
                    this[wellId].NormalizerDyesIndexes[dyeIndex] = dyeIndex;
                }

                if (dyeIndex != -1 && this[wellId].OpticalPathList[dyeIndex].AssignedDyeName == string.Empty)
                {
                    this[wellId].OpticalPathList[dyeIndex].AssignedDyeName =
                        this.DefaultOpticalPathList[dyeIndex].DyeName;
                }
            }
        }

        public void SetNormalizerDye(int dyeIndex, int wellId)
        {
            // Wraps a single well in an IntegerVector and uses the overload that takes a set of
            // wells.
            IntegerVector wellIds = new Agilent.AriaMx.Math.IntegerVector(1);
            wellIds.Add(wellId);
            SetNormalizerDye(dyeIndex, wellIds);
        }

        public void RemoveNormalizerDye(int wellId)
        {
            IntegerVector wellIds = new Agilent.AriaMx.Math.IntegerVector(1);
            wellIds.Add(wellId);
            RemoveNormalizerDye(wellIds);
        }

        public void RemoveNormalizerDye(IntegerVector selectedWells)
        {
            // Sets every normalizer slot of each selected well to -1; the dye names on the paths
            // are kept.
            foreach (int wellId in selectedWells)
            {
                for (int i = 0; i < this[wellId].NormalizerDyesIndexes.Count; i++)
                {
                    this[wellId].NormalizerDyesIndexes[i] = -1;
                }
            }
        }

        public int GetPathForAssignedDye(string assignedDyeName)
        {
            // first check the index of the default optical path list
            int pathIndex = GetDefaultDyeIndex(assignedDyeName);
            if (pathIndex >= 0)
            {
                return pathIndex;
            }

            // next, look at the optical paths of the wells in the plate
            for (int i = 0; i < OpticalPathCount; i++)
            {
                for (int j = 0; j < ElementCount; j++)
                {
                    if (this[j].OpticalPathList[i].AssignedDyeName == assignedDyeName)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public int GetDefaultDyeIndex(string dye)
        {
            // Resolves the name to the configuration's DyeInfo, then looks that object up with
            // IndexOf, so the list must hold an entry equal to it; ReadXml stores the
            // configuration's objects where it finds them, which keeps this lookup matching.
            // Unknown names give -1.
            DyeInfo dyeInfo = dyeConfiguration.GetDyeInfo(dye);

            if (dyeInfo != null)
            {
                return DefaultOpticalPathList.IndexOf(dyeInfo);
            }
            return -1;
        }

        public static int GetRandomWidth()
        {
            Random random = new Random();
            // NextDouble lies in [0, 1), so scaling by 12 and flooring gives 0 to 11, and adding 1
            // gives a width of 1 to 12; the height below works the same way with 8.
            int width = (int)System.Math.Floor(random.NextDouble() * 12) + 1;
            Trace.TraceInformation("width" + " = " + width);
            return width;
        }

        public static int GetRandomHeight()
        {
            Random random = new Random();
            int height = (int)System.Math.Floor(random.NextDouble() * 8) + 1;
            Trace.TraceInformation("height" + " = " + height);
            return height;
        }

        public IWellType GetWellType(int wellIndex)
        {
            return base[wellIndex].WellType;
        }

        public void SetWellType(int wellIndex, IWellType wellType)
        {
            base[wellIndex].WellType = wellType;
        }

        public HashSet<IWellType> GetUniqueWellTypes()
        {
            // Collects the types of typed wells, and the HashSet also drops types that compare
            // equal; the foreach cast requires each element to be a PlateProtocolWell.
            HashSet<IWellType> wellTypeSet = new HashSet<IWellType>();

            foreach (PlateProtocolWell well in this)
            {
                if (well != null &&
                    well.WellType != null &&
                    wellTypeSet.Select(W => W).Where(W => W.Name == well.WellName).Count() == 0)
                {
                    wellTypeSet.Add(well.WellType);
                }
            }

            return wellTypeSet;
        }

        #region replicate stuff

        public ReplicateInfo GetReplicateInfo()
        {
            // Maps each ReplicateIndex to the indexes of the wells carrying it, in ascending well
            // order. Wells with -1 are grouped under key -1 as well. A null from the indexer for
            // an unseen key starts a new group.
            ReplicateInfo replicateSetMap = new ReplicateInfo();

            for (int wellIndex = 0; wellIndex < this.ElementCount; wellIndex++)
            {
                IPlateProtocolWell well = this[wellIndex];

                int replicateIndex = well.ReplicateIndex;                

                IntegerVector replicateWellIndexes = replicateSetMap[replicateIndex];

                if (replicateWellIndexes == null)
                {
                    IntegerVector newWells = new IntegerVector();
                    newWells.Add(wellIndex);
                    replicateSetMap.Add(replicateIndex, newWells);
                }
                else
                {
                    replicateWellIndexes.Add(wellIndex);
                }
            }

            return replicateSetMap;
        }


        public IntegerVector GetReplicateSetForAnalysis(int wellIndex)
        {
            // A well outside any replicate set is returned as a set of one; otherwise the whole
            // map is rebuilt just to fetch its group, which includes wellIndex itself.
            int replicateIndex = this[wellIndex].ReplicateIndex;

            if (replicateIndex == -1)
            {
                IntegerVector wells = new IntegerVector();
                wells.Add(wellIndex);
                return wells;
            }

            ReplicateInfo replicateInfo = GetReplicateInfo();
            return replicateInfo[replicateIndex];
        }

        public IntegerVector GetReplicateSetForAnalysis(string wellTypeName)
        {
            // Returns the distinct replicate numbers, not well indexes, of replicate wells whose
            // type abbreviation equals wellTypeName.
            IEnumerable<IPlateProtocolWell> wells = this.OfType<IPlateProtocolWell>();

            IEnumerable<int> indicesEnumerable = wells.
                Select(p => p)
                .Where(p1 => p1.WellType !=null && p1.WellTypeAbbreviation == wellTypeName && p1.ReplicateIndex != -1)
                .Select(p2 =>  p2.ReplicateIndex).Distinct();
            return new IntegerVector(indicesEnumerable.ToArray());
        }

        public IntegerVector GetNonReplicateWellIDsForAnalysis(string wellTypeName)
        {
            // Indexes of typed wells with the given abbreviation that belong to no replicate set.
            IntegerVector wellIDs = new IntegerVector();
            for (int i = 0; i < this.WellCount; i++)
            {
                if (this[i] != null && this[i].WellType != null &&
                    this[i].WellType.Abbreviation == wellTypeName &&
                    this[i].ReplicateIndex == -1)
                {
                    wellIDs.Add(i);
                }
            }
            return wellIDs;
        }

        public IntegerVector GetWellIndexesForAnalysis(string wellTypeName)
        {
            // Indexes of all typed wells with the given abbreviation, whether in a replicate set
            // or not.
            IntegerVector wellIndexes = new IntegerVector();
            for (int i = 0; i < this.WellCount; i++)
            {
                if (this[i] != null && this[i].WellType != null && this[i].WellType.Abbreviation == wellTypeName)
                {
                    wellIndexes.Add(i);
                }
            }
            return wellIndexes;
        }

        public string GetWellIdentifier(int wellNo)
        {
            // Maps a row-major well number to a row letter and a one-based column: with Width 12,
            // well 13 is row 1 and column 2, giving "B2"; 65 is the character code of 'A'.
            int width = this.Width;
            int column = (wellNo % width) + 1;
            int row = (wellNo / width);
            return ((char)(row + 65)).ToString() + column.ToString();
        }

        /// <summary>
        /// This method returns the well number corresponding to a well identifier, 
        /// given the plate dimensions.
        /// Well coordinates should be entered using a format 'AXX', where A is the 
        /// alphabetical row identifier starting with A.  XX is the column number.
        /// This method performs no error checking for invalid input string or dimensions.
        /// It will return negative values for invalid data because the well number is 
        /// computed using mathematical formula.
        /// </summary>
        public int GetWellNumber(string wellIdentifier)
        {
            if (wellIdentifier.Length > 1)
            {
                // For "B2" with Width 12: column 2 and row 'B' minus 'A' = 1, so 1 * 12 + 2 - 1 =
                // 13, the inverse of GetWellIdentifier.
                char[] wellCharArray = wellIdentifier.ToCharArray();
                Char firstChar = wellCharArray[0];
                int wellColumn = Convert.ToInt32(wellIdentifier.Substring(1));
                int wellRow = Convert.ToInt32(firstChar) - Convert.ToInt32('A');
                wellRow = (wellRow * Width);
                return (wellRow + wellColumn - 1);
            }
            else
            {
                return (-1);
            }
        }

        public List<string> GetUniqueAssignedDyeNamesForReplicateWellID(string replicateWellIndex, string wellTypeName)
        {
            // Collects distinct non-empty dye names. A numeric id is taken as a replicate number
            // and gathers dyes from every well of that replicate and type. Any other text is read
            // as a well label. A failed TryParse leaves replicateNumber at 0, which routes to the
            // label branch. A numeric id of 0 or less matches neither branch and returns an empty
            // list.
            List<string> uniqueAssignedDyes = new List<string>();

            int replicateNumber;
            int nonReplicateWellIndex = -1;
            if (!Int32.TryParse(replicateWellIndex, out replicateNumber))
            {
                nonReplicateWellIndex = GetWellNumber(replicateWellIndex);
            }
            IEnumerable<IPlateProtocolWell> wells = this.OfType<IPlateProtocolWell>();

            if (replicateNumber > 0)
            {
                var paths = wells.Select(p => p).Where(p1 => p1.WellType != null && p1.WellTypeAbbreviation == wellTypeName && p1.ReplicateIndex == replicateNumber).Select(p2 => p2.OpticalPathList);
                
                foreach (OpticalPathList<IPlateProtocolOpticalPath> opticalPathList in paths)
                {
                    if (opticalPathList.OpticalPathCount > 0)
                    {
                        foreach (IPlateProtocolOpticalPath path in opticalPathList)
                        {
                            if (!string.IsNullOrEmpty(path.AssignedDyeName) && !uniqueAssignedDyes.Contains(path.AssignedDyeName))
                            {
                                uniqueAssignedDyes.Add(path.AssignedDyeName);
                            }
                        }
                    }
                }
            }
            else if (nonReplicateWellIndex > -1)
            {
                // The label branch ignores wellTypeName and reads the paths of that one well.
                foreach (PlateProtocolOpticalPath path in this[nonReplicateWellIndex].OpticalPathList)
                {
                    if (!uniqueAssignedDyes.Contains(path.AssignedDyeName) &&
                        !string.IsNullOrEmpty(path.AssignedDyeName))
                    {
                        uniqueAssignedDyes.Add(path.AssignedDyeName);
                    }
                }
            }
            return uniqueAssignedDyes;
        }

        public IntegerVector GetInvalidReplicates()
        {
            // Lists each replicate number whose wells disagree. Every well after the first is
            // checked against the first with IsReplicateCompatible, and the first mismatch adds
            // the number once and ends that group. The -1 group and one-well sets are skipped.
            IntegerVector result = new IntegerVector();

            ReplicateInfo replicateInfo = GetReplicateInfo();

            foreach (int replicateIndex in replicateInfo.ReplicateIndexes)
            {
                int replicate = replicateIndex;

                if (replicate != -1)
                {
                    IntegerVector wellIndices = replicateInfo[replicateIndex];
                    int wellIndicesSize = wellIndices.Length;

                    // no mismatch possible if only one well in set
                    if (wellIndicesSize > 1)
                    {
                        int index0 = wellIndices[0];
                        IPlateProtocolWell well0 = this[index0];

                        for (int i = 1; i < wellIndices.Length; i++)
                        {
                            int index = wellIndices[i];
                            IPlateProtocolWell well = this[index];

                            // wells must have the same WellType and OpticalPathCount
                            bool isReplicateCompatible = well.IsReplicateCompatible(well0);

                            if (!isReplicateCompatible)
                            {
                                result.Add(replicate);
                                break;
                            }
                        }
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Gets all dye names assigned to the optical paths of all wells.
        /// </summary>
        public HashSet<string> GetUniqueAssignedDyeNames()
        {
            HashSet<string> uniqueAssignedDyeHash = new HashSet<string>();
            
            foreach (PlateProtocolWell well in this)
            {
                foreach (PlateProtocolOpticalPath path in well.OpticalPathList)
                {
                    string uniqueDye = path.AssignedDyeName;
                    // Null names are skipped but empty strings are kept, unlike in
                    // GetUniqueAssignedDyeNamesForReplicateWellID.
                    if (uniqueDye != null && !uniqueAssignedDyeHash.Contains(uniqueDye))
                    {
                        uniqueAssignedDyeHash.Add(uniqueDye);
                    }
                }
            }            
            return uniqueAssignedDyeHash;
        }

        #endregion

        public int FindReferenceOpticalPath(int wellIndex)
        {
            // Returns -1 when no reference dye is set; otherwise the result is the FindIndex
            // result for the well's paths.
            if (this.ReferenceDye == null)
            {
                return -1;
            }

            // Calling Equals on the reference name, not on the path's name, means paths with a
            // null dye simply do not match.
            Predicate<IPlateProtocolOpticalPath> predicate = (opticalPath) =>
                this.ReferenceDye.Equals(opticalPath.AssignedDyeName);

            return this[wellIndex].OpticalPathList.FindIndex(predicate);
        }

        public void SetWells(IntegerVector wellIndexes, SetAction setAction)
        {
            // Applies setAction to each listed well in list order; an index listed twice is
            // applied twice.
            foreach(int wellIndex in wellIndexes)
            {
                setAction(this[wellIndex]);
            }
        }

        public void SetWells(int[] wellIndexes, SetAction setAction)
        {
            foreach (int wellIndex in wellIndexes)
            {
                setAction(this[wellIndex]);
            }
        }

        public void SetWells(int wellIndex0, int count, SetAction setAction)
        {
            // Applies setAction to count consecutive row-major indexes from wellIndex0, so a run
            // can continue onto the next row; a count of 0 does nothing.
            for (int wellIndex = wellIndex0;  wellIndex < wellIndex0 + count; wellIndex++)
            {
                setAction(this[wellIndex]);
            }
        }

        /// <summary>
        /// SetAction that stamps a fixed well type and replicate index onto a well and leaves its
        /// optical paths unchanged.
        /// </summary>
        public class WellSetter0
        {
            private IWellType wellType;
            private int replicateIndex;

            public WellSetter0(IWellType wellType, int replicateIndex)
            {
                this.wellType = wellType;
                this.replicateIndex = replicateIndex;
            }

            public void Set(IPlateProtocolWell well)
            {
                well.WellType = wellType;
                well.ReplicateIndex = replicateIndex;
            }
        }

        /// <summary>
        /// SetAction that also overwrites every path's dye name from the array, nulls included,
        /// after asserting that the array has one entry per optical path.
        /// </summary>
        public class WellSetter1
        {
            private IWellType wellType;
            private int replicateIndex;
            private string[] dyeAssignments;

            public WellSetter1(IWellType wellType, int replicateIndex, string[] dyeAssignments)
            {
                this.wellType = wellType;
                this.replicateIndex = replicateIndex;
                this.dyeAssignments = dyeAssignments;
            }

            public void Set(IPlateProtocolWell well)
            {
                int elementCount = well.OpticalPathList.ElementCount;
                Util.AssertOps.AssertEqual(elementCount, dyeAssignments.Length);

                well.WellType = wellType;
                well.ReplicateIndex = replicateIndex;

                for (int opticalPathIndex = 0; opticalPathIndex < well.OpticalPathList.ElementCount; opticalPathIndex++)
                {
                    well[opticalPathIndex].AssignedDyeName = dyeAssignments[opticalPathIndex];
                }
            }
        }

        /// <summary>
        /// Resets plate settings through their setters, so the usual events fire, and a switch back
        /// to nanograms rescales STANDARD quantities; then each typed well is cleared while untyped
        /// wells are left alone. ActiveWellIndex becomes 0, not -1.
        /// </summary>
        public void Clear()
        {
            // reset
            this.ReferenceDye = null;
            this.ActiveWellIndex = 0;
            this.Unit = DyeQuantityUnits.nanograms;

            foreach (IPlateProtocolWell well in this)
            {
                if (well.WellType != null)
                {
                    // reset well properties
                    well.Clear();
                }
            }
        }

        public override string ToString()
        {
            // Debug text with three kinds of line per well, each prefixed by the well index: the
            // replicate text, the type abbreviation (empty when untyped) and one line per path
            // dye.
            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach (PlateProtocolWell well in this)
            {
                sb.AppendLine("well " + i + ": " + well.GetReplicateText());
                string wellTypeAbbreviation = (well.WellType == null) ? "" : well.WellType.Abbreviation;
                sb.AppendLine("well " + i + ": " + wellTypeAbbreviation);
                foreach (PlateProtocolOpticalPath path in well.OpticalPathList)
                {
                    sb.AppendLine("well " + i + ": " + path.AssignedDyeName);
                }
                i++;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Keys grouped by level: index 0 for optical paths, 1 for wells and 2 for plate-wide
        /// values; a new array is built on every access.
        /// </summary>
        public static string[][] PlateProtocolModelAllPropertyKeys
        {
            get
            {
                return 
                    new string[][]
                    {
                        PlateProtocolOpticalPath.StaticAllPropertyKeys[0],
                        PlateProtocolWell.StaticAllPropertyKeys[1],
                        new string[]
                        {
                            ElementCollection<IPlateProtocolWell>.SIZE_KEY,
                            ElementCollection<IPlateProtocolWell>.VALUE_IS_ADJUSTING_KEY,
                            ElementGrid<IPlateProtocolWell>.WIDTH_KEY,
                            ElementGrid<IPlateProtocolWell>.HEIGHT_KEY,
                            PlateProtocolModel.OPTICAL_PATH_COUNT_KEY,
                            PlateProtocolModel.REFERENCE_DYE_KEY,
                        },
                    };
            }
        }

        public override string[][] AllPropertyKeys { get { return PlateProtocolModelAllPropertyKeys; } }

        /// <summary>
        /// Collection keys: index 0 comes from the well class, and index 1 names the well-level
        /// index, row, column and element keys.
        /// </summary>
        public static string[][] PlateProtocolModelAllCollectionKeys
        {
            get 
            {
                return 
                    new string[][] 
                    {
                        PlateProtocolWell.StaticAllCollectionKeys[0],
                        new string[] 
                        {
                            Element.INDEX_KEY, ElementGrid<IPlateProtocolWell>.ROW_KEY, 
                            ElementGrid<IPlateProtocolWell>.COLUMN_KEY, Element.ELEMENT_KEY 
                        },
                    }; 
            }
        }

        public override string[][] AllCollectionKeys { get { return PlateProtocolModelAllCollectionKeys; } }

        public override object GetColumnarDataForPropertyKey(string key)
        {
            // Serves the two plate keys defined here from fields and hands every other key to the
            // base.
            if (key.Equals(PlateProtocolModel.OPTICAL_PATH_COUNT_KEY))
            {
                return this.opticalPathCount;
            }
            else if (key.Equals(PlateProtocolModel.REFERENCE_DYE_KEY))
            {
                return this.referenceDye;
            }
            else
            {
                return base.GetColumnarDataForPropertyKey(key);
            }
        }

        /// <summary>
        /// Tab-separated dump with one header line and one row per optical path of each well.
        /// Headers run from the plate level down: plate keys, the leading well collection keys,
        /// well keys, the leading path collection keys, then path keys.
        /// </summary>
        public string ToStringColumnar()
        {
            string[][] propertyKeys = this.AllPropertyKeys;
            string[][] collectionKeys = this.AllCollectionKeys;

            StringBuilder sb = new StringBuilder();
            string[][] allHeaders =
                new string[][] 
                {
                    propertyKeys[2], 
                    ArrayOps.Subarray(collectionKeys[1], 0, collectionKeys[1].Length - 2), 
                    propertyKeys[1], 
                    ArrayOps.Subarray(collectionKeys[0], 0, collectionKeys[0].Length - 2), 
                    propertyKeys[0],
                };
            sb.Append(StringOps.ToString(ArrayOps.Concatenate(allHeaders), -1, "\t"));
            sb.AppendLine();

            for (int wellIndex = 0; wellIndex < this.Size; wellIndex++)
            {
                IPlateProtocolWell well = this[wellIndex];
                for (int pathIndex = 0; pathIndex < well.ElementCount; pathIndex++)
                {
                    
                    // Indexes go path first, then well, matching level 0 of the key arrays being
                    // the optical path.
                    int[] indexes = new int[] { pathIndex, wellIndex };
                    object[] allData = this.GetColumnarElementData(indexes, propertyKeys, collectionKeys, indexes.Length);
                    sb.AppendLine(StringOps.ToString(allData, -1, "\t"));
                }
            }

            return sb.ToString();
        }

        public void Copy(IPlateProtocolModel sourcePlateProtocol)
        {
            // ActiveWellIndex is held at -1 during the copy and restored at the end; when the well
            // counts differ, nothing is copied and the method returns with the index still at -1.
            int oldWellIndex = this.activeWell;
            this.ActiveWellIndex = -1;
            if (sourcePlateProtocol.ElementCount != this.ElementCount)
            {
                return;
            }

            Debug.WriteLine("Copy wells: son.ElementCount = " + sourcePlateProtocol.ElementCount + ", this.ElementCount = " + this.ElementCount);
            for (int eltIndex = 0; eltIndex < this.ElementCount; eltIndex++)
            {
                IPlateProtocolWell well = this[eltIndex];
                IPlateProtocolWell sourceWell = sourcePlateProtocol[eltIndex];
                // Each well copies its counterpart at the same index.
                well.Copy(sourceWell);
            }

            // This copies by index up to the source count, so this plate's default list is first
            // grown to at least that long.
            if (this.defaultOpticalPathList.Count < sourcePlateProtocol.DefaultOpticalPathList.Count)
            {
                ResizeDefaultOpticalPathList(sourcePlateProtocol.DefaultOpticalPathList.Count);
            }
            for (int pathIndex = 0; pathIndex < sourcePlateProtocol.DefaultOpticalPathList.Count; pathIndex++)
            {
                if (this.defaultOpticalPathList[pathIndex] != sourcePlateProtocol.DefaultOpticalPathList[pathIndex])
                {
                    // Copies references, so both models then share the same DyeInfo objects.
                    this.defaultOpticalPathList[pathIndex] = sourcePlateProtocol.DefaultOpticalPathList[pathIndex];
                }
            }

            this.MolecularWeight = sourcePlateProtocol.MolecularWeight;
            this.NormalizerDye = sourcePlateProtocol.NormalizerDye;
            // Runs after the default list copy, so that list is resized again to the source's path
            // count, trimming or padding it.
            this.SetOpticalPathCount(sourcePlateProtocol.OpticalPathCount);
            // PlateFilterSets is taken from the source as the same collection object.
            this.PlateFilterSets = sourcePlateProtocol.PlateFilterSets;
            this.ReferenceDye = sourcePlateProtocol.ReferenceDye;
            this.WizardSettings = sourcePlateProtocol.WizardSettings;
            this.ActiveWellIndex = oldWellIndex;

            // Runs last so the configuration receives the final list; its flag stops the change
            // handler from feeding those writes back into this model.
            SynchronizeOpticSets();
        }

        public bool IsEmptyWellsSelected(IntegerVector selectedWells)
        {
            // True only when every selected well has no type and no optical paths; an empty
            // selection also gives true.
            foreach (int wellIndex in selectedWells)
            {
                if (this[wellIndex].WellType != null || this[wellIndex].OpticalPathList.OpticalPathCount > 0)
                {
                    return false;
                }
            }

            return true;
        }

        public List<string> GetSelectedFilterSet()
        {
            // Display names of the filter sets for every path slot that has a dye in at least one
            // well, in first-seen order, stopping at six names.
            List<string> filterSetList = new List<string>();

            for (int wellIndex = 0; wellIndex < this.Size; wellIndex++)
            {
                IPlateProtocolWell well = this[wellIndex];

                for (int pathIndex = 0; pathIndex < well.ElementCount; pathIndex++)
                {
                    if (!string.IsNullOrEmpty(well[pathIndex].AssignedDyeName))
                    {
                        string uniqueFilterSet = this.DefaultOpticalPathList[pathIndex].FilterSet.DisplayFilterName;
                        if (!filterSetList.Contains(uniqueFilterSet))
                        {
                            filterSetList.Add(uniqueFilterSet);

                            if (filterSetList.Count == 6)                           
                                break;                                                                                                                                     
                        }
                    }
                }

                // The inner break leaves only the path loop, so this check ends the well loop as
                // well.
                if (filterSetList.Count == 6)
                    break;
            }

            return filterSetList;
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            // The IXmlSerializable contract allows GetSchema to return null.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {            
            // Reads the layout WriteXml produces, in fixed order. The count, unit and active well
            // go straight into fields, so no quantity rescaling or events happen for them;
            // ReferenceDye and NormalizerDye go through their setters and raise their usual
            // notifications.
            reader.Read();
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "PlateProtocolModel")
            {
                this.opticalPathCount = Convert.ToInt32(reader["OpticalPathCount"]);
                ReferenceDye = reader["ReferenceDye"];
                // XmlWriter writes a null string as an empty attribute, so empty text is turned
                // back into null here and for the other string attributes.
                if (ReferenceDye == string.Empty)
                {
                    ReferenceDye = null;
                }
                NormalizerDye = reader["NormalizerDye"];
                if (NormalizerDye == string.Empty)
                {
                    NormalizerDye = null;
                }
                this.unit = (DyeQuantityUnits)Enum.Parse(unit.GetType(), reader["Unit"]);
                this.AlleleA = reader["AlleleA"];
                if (AlleleA == string.Empty)
                {
                    AlleleA = null;
                }
                this.AlleleB = reader["AlleleB"];
                if (AlleleB == string.Empty)
                {
                    AlleleB = null;
                }
                // A missing or non-numeric attribute leaves activeWell at 0, since TryParse sets
                // its output to 0 on failure.
                Int32.TryParse(reader["ActiveWellIndex"], out this.activeWell);
                reader.Read();
                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "DefaultOpticalPathList")
                {
                    // The list is rebuilt from the file only when the element is present;
                    // otherwise the list built by the constructor stays.
                    this.defaultOpticalPathList = new List<DyeInfo>();
                    reader.Read();
                    while (reader.LocalName != "DefaultOpticalPathList")
                    {
                        DyeInfo pathInfo = new DyeInfo();
                        pathInfo.ReadXml(reader);
                        // The configuration's object replaces the parsed one when the dye name is
                        // known, so GetDefaultDyeIndex's IndexOf can find it.
                        DyeInfo foundInfo = this.dyeConfiguration.GetDyeInfo(pathInfo.DyeName);
                        if (foundInfo != null)
                        {
                            defaultOpticalPathList.Add(foundInfo);
                        }
                        else
                        {
                            defaultOpticalPathList.Add(pathInfo);
                        }
                        reader.Read();
                    }
                }

                //Update the reference dye
                if (defaultOpticalPathList.Count(d => d.DyeName == ReferenceDye) == 0)
                {
                    // The reference is kept only if a default slot carries it; this check runs
                    // before null slots are appended below, because d.DyeName needs non-null
                    // entries.
                    ReferenceDye = null;
                }

                // create the filtersets
                List<FilterSetInfo> filterSetInfoList = new List<FilterSetInfo>();
                reader.Read();
                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "FilterSets")
                {
                    reader.Read();
                    while (reader.LocalName != "FilterSets")
                    {
                        FilterSetInfo fsInfo = new FilterSetInfo(this.dyeConfiguration);
                        fsInfo.ReadXml(reader);

                        // The configuration's filter set with the same FilterName replaces the
                        // parsed one when it exists.
                        FilterSetInfo foundFSInfo = this.dyeConfiguration.GetFilterSetInfo(fsInfo.FilterName);
                        if (foundFSInfo != null)
                        {
                            filterSetInfoList.Add(foundFSInfo);
                        }
                        else
                        {
                            filterSetInfoList.Add(fsInfo);
                        }
                    }
                }
                

                // PlateFilterSets ends up empty when the file has no FilterSets element.
                this.PlateFilterSets = new ReadOnlyCollection<FilterSetInfo>(filterSetInfoList);

                // attach the filterset to its corresponding dye
                foreach (DyeInfo dyeInfo in defaultOpticalPathList)
                {
                    foreach (FilterSetInfo fsInfo in this.PlateFilterSets)
                    {

                        // the filterSetInfo in dyeList is newly created, so we need
                        // to set this to the same new obj as in hardware config
                        if (dyeInfo.FilterSet.FilterName == fsInfo.FilterName)
                        {
                            // The first filter set with a matching FilterName replaces the dye's
                            // own; dyes without a match keep theirs.
                            dyeInfo.FilterSet = fsInfo;
                            break;
                        }
                    }
                }

                // Empty slots (fewer than six optic modules) are not written; they come back at the
                // end of the list, as ResizeDefaultOpticalPathList fills them.
                while (defaultOpticalPathList.Count < this.opticalPathCount)
                {
                    // Padding comes after the loops above, which read members of each entry and so
                    // need the list to contain no nulls.
                    defaultOpticalPathList.Add(null);
                }

                reader.Read();
                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "WellFilterSets")
                {
                    this.WellTypeFilters = new List<IWellType>();
                    reader.Read();
                    while (reader.LocalName != "WellFilterSets")
                    {
                        // Each WellFilterSet is written with a full end tag, so two Reads step
                        // over its start and end tags to the next sibling or the closing tag.
                        this.WellTypeFilters.Add(QpcrWellType.GetWellType(reader["Name"]));
                        reader.Read();
                        reader.Read();
                    }
                    reader.Read();
                }
                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "WizardSetting")
                {
                    WizardSettings = new WizardSettings();
                    this.WizardSettings.ReadXml(reader);
                    do
                    {
                        // Skips whatever WizardSettings.ReadXml left unread until the reader
                        // stands on the WizardSetting end tag.
                        reader.Read();
                    } while (reader.LocalName != "WizardSetting" || reader.IsStartElement());
                }
                // this should read all the well XML
                base.ReadXml(reader);
            }
            // Moves past the PlateProtocolModel end tag, or past whatever node came first when
            // that element was not found.
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes the plate element with its attributes, then the child elements in the order
            // ReadXml consumes them, with the wells last through the base.
            writer.WriteStartElement("PlateProtocolModel");
            writer.WriteAttributeString("OpticalPathCount", this.opticalPathCount.ToString());
            writer.WriteAttributeString("ReferenceDye", this.referenceDye);
            writer.WriteAttributeString("NormalizerDye", this.normalizerDye);
            writer.WriteAttributeString("Unit", this.unit.ToString());
            writer.WriteAttributeString("AlleleA", this.AlleleA);
            writer.WriteAttributeString("AlleleB", this.AlleleB);
            writer.WriteAttributeString("ActiveWellIndex", this.ActiveWellIndex.ToString());
            writer.WriteStartElement("DefaultOpticalPathList");

            foreach (DyeInfo info in this.DefaultOpticalPathList)
            {
                // Null slots are not written; ReadXml restores them as nulls at the end of the
                // list.
                if (info != null)
                {
                    info.WriteXml(writer);
                }
            }

            writer.WriteFullEndElement(); // DefaultOpticalPathList

            // write the filter sets
            writer.WriteStartElement("FilterSets");
            foreach (DyeInfo info in this.DefaultOpticalPathList)
            {
                if (info != null)
                {
                    // Marks each dye's FilterSet object as belonging to the plate before writing
                    // it, and the flag stays set on that object after the call.
                    info.FilterSet.IsPlateModel = true;
                    info.FilterSet.WriteXml(writer);
                }
            }
            
            writer.WriteFullEndElement(); // FilterSets

            // single filter set info added for each unique well type
            writer.WriteStartElement("WellFilterSets");
            foreach (IWellType wellType in this.WellTypeFilters)
            {
                if (wellType != null)
                {
                    writer.WriteStartElement("WellFilterSet");
                    writer.WriteAttributeString("Name", wellType.Name);
                    writer.WriteFullEndElement();
                }
            }
            writer.WriteFullEndElement(); // WellFilterSets
            
            // The element is always written, and it is empty when there are no wizard settings.
            writer.WriteStartElement("WizardSetting");
            if (WizardSettings != null)
            {
                this.WizardSettings.WriteXml(writer);
            }
            writer.WriteFullEndElement(); // WizardSetting

            base.WriteXml(writer);
            writer.WriteEndElement(); // PlateProtocolModel
        }
        #endregion

        #region INotifyAction Members
        public event EventHandler<NotifyActionEventArgs> NotifyAction;

        protected void OnNotifyAction(string propertyName, object oldValue)
        {
            // Raised by the ReferenceDye and Unit setters before their fields change.
            if (this.NotifyAction != null)
            {
                this.NotifyAction(this, new NotifyActionEventArgs(propertyName, oldValue));
            }
        }
        #endregion

        public void Register()
        {
            // Resolves the experiment service through the service locator and registers this model
            // with the "PlateSetup" undo/redo manager of the selected experiment; nothing happens
            // when no service instance is returned.
            IExperimentService expriementService = ServiceLocator.Current.GetInstance<IExperimentService>();

            if (expriementService != null)
            {
                expriementService.GetUndoRedoManager(expriementService.SelectedExperimentKey, "PlateSetup").
                    Register(this);

            }

        }

        public void Unregister()
        {
            // Looks up the manager with the closing experiment's key rather than the selected one.
            IExperimentService expriementService = ServiceLocator.Current.GetInstance<IExperimentService>();
            if (expriementService != null)
            {
                expriementService.GetUndoRedoManager(expriementService.ClosingExperimentKey, "PlateSetup").
                    Unregister(this);
            }
        }
        
        public void ClearHRMManualCallAssignment()
        {
            // Resets the HRM manual call and the checked flag on every path that carries a dye,
            // and leaves paths without a dye untouched. ValueIsAdjusting is true for the whole
            // loop and set false afterwards.
            this.ValueIsAdjusting = true;
            for(int i =0; i < WellCount; i++)
            {
                if(this[i] != null)
                {
                    for(int j=0; j < this.OpticalPathCount; j++)
                    {
                        if(!String.IsNullOrEmpty(this[i][j].AssignedDyeName))
                        {
                            this[i][j].HRMManualCall = null;
                            this[i][j].IsChecked = false;
                        }
                    }
                }
            }
            this.ValueIsAdjusting = false;
        }

        public void Dispose()
        {
            // Releases the managed parts through Dispose(bool) and suppresses finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // With disposing false nothing is done. Otherwise each path and well is disposed, the
            // model detaches from OpticSet and the undo/redo manager, and the selection model and
            // wizard settings are released before the base.
            if (disposing)
            {
                foreach (PlateProtocolWell well in this)
                {
                    foreach (PlateProtocolOpticalPath path in well)
                    {
                        path.Dispose();
                    }

                    well.Dispose();
                }

                this.dyeConfiguration.OpticSet.CollectionChanged -= OpticSet_CollectionChanged;

                Unregister();

                if (this.deepRawDataPlotsSelection != null)
                {
                    this.deepRawDataPlotsSelection.Dispose();
                    this.deepRawDataPlotsSelection = null;                    
                }

                if (this.WizardSettings != null)
                {
                    this.WizardSettings.Dispose();
                }

                base.Dispose();
            }
        }
    }
}
