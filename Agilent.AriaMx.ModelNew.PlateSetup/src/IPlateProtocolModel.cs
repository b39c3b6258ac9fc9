/*
 * Declares the plate protocol as a disposable plate of IPlateProtocolWell items. Its members cover
 * how many optical paths are used and the default dye for each path, the reference and normalizer
 * dyes, well types, replicate grouping and the well sets picked for analysis, bulk edits of chosen
 * wells, the active and hovered wells, quantity units and allele names, wizard settings, and the
 * plate's filter sets and their match with the optic sets. Copy and Clear act on the protocol as a
 * whole.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    public interface IPlateProtocolModel : IPlate<IPlateProtocolWell>, IDisposable
    {
        void InitializeDefault();

        int OpticalPathCount { get; set; }

        int TotalOpticalPathCount { get;  }

        String ReferenceDye { get; set; }

        int ReferenceDyeIndex { get; }

        List<IWellType> WellTypeFilters { get; set; }

        void SetOpticalPathCount(int newOpticalPathCount);

        IWellType GetWellType(int wellIndex);

        void SetWellType(int wellIndex, IWellType wellType);

        HashSet<IWellType> GetUniqueWellTypes();

        HashSet<string> GetUniqueAssignedDyeNames();

        ReplicateInfo GetReplicateInfo();

        /// <summary>
        /// Overloaded: this form takes a well index and the later form takes a well type name; both
        /// return an IntegerVector.
        /// </summary>
        IntegerVector GetReplicateSetForAnalysis(int wellIndex);

        int FindReferenceOpticalPath(int wellIndex);

        IntegerVector GetInvalidReplicates();

        /// <summary>
        /// The three overloads choose wells by an IntegerVector, by an int array, or by a first
        /// index and a count, and each takes a SetAction that receives an IPlateProtocolWell.
        /// </summary>
        void SetWells(IntegerVector wellIndexes, SetAction setAction);

		void SetWells(int[] wellIndexes, SetAction setAction);

		void SetWells(int wellIndex0, int count, SetAction setAction);

		void Clear();

        IList<DyeInfo> DefaultOpticalPathList { get; }

        void SetDefaultOpticalPath(int pathIndex, DyeInfo pathInfo, bool modifyActualPath);

        int GetPathForAssignedDye(string assignedDyeName);

        bool HaveReferenceDye { get; }

        bool HaveReplicateIndex { get; }

        int ActiveWellIndex { get; set; }

        IPlateProtocolWell GetActiveWell();

        DyeQuantityUnits Unit { get; set; }

        double MolecularWeight{get;set;}

        string AlleleA { get; set; }

        string AlleleB { get; set; }


        /// <summary>
        /// Setting and removing the normalizer dye each come in two forms, one for a single well ID
        /// and one for an IntegerVector of selected wells.
        /// </summary>
        void SetNormalizerDye(int dyeIndex, IntegerVector selectedWells);

        void SetNormalizerDye(int dyeIndex, int wellId);

        void RemoveNormalizerDye(int wellId);

        void RemoveNormalizerDye(IntegerVector selectedWells);

        void AssignDyeName(int wellIndex, int pathIndex, string dyeName);

        IWizardSettings WizardSettings { get; set; }

        int GetDefaultDyeIndex(string dye);

        int GetNextReplicateNumber();

        string ToStringColumnar();

        IntegerVector GetReplicateSetForAnalysis(string wellTypeName);

        IntegerVector GetNonReplicateWellIDsForAnalysis(string wellTypeName);

        IntegerVector GetWellIndexesForAnalysis(string wellTypeName);

        List<string> GetUniqueAssignedDyeNamesForReplicateWellID(string replicateWellIndex, string wellTypeName);

        string GetWellIdentifier(int wellNo);

        ReadOnlyCollection<FilterSetInfo> PlateFilterSets { get; }

        void SynchronizeOpticSets();

        Boolean IsSynchronousWithOpticSet { get; set; }

        void Copy(IPlateProtocolModel sourcePlateProtocol);

        String NormalizerDye { get; set; }

        Boolean IsEmptyWellsSelected(IntegerVector selectedWells);

        int MouseOverWellIndex { get; set; }

        DyeConfiguration AriaMxDyeConfiguration { get; }

        void ClearHRMManualCallAssignment();

        List<string> GetSelectedFilterSet();

    }
}
