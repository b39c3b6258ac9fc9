/*
 * Declares one plate well as a collection of IPlateProtocolOpticalPath items, together with its
 * names, well type, control dye and replicate index. It gives normalizer dyes both as names and as
 * an observable list of indexes. IsReplicateCompatible compares two wells, and Copy and Clear copy
 * or reset a well's contents.
 */
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.Plate;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    public interface IPlateProtocolWell : IElementCollection<IPlateProtocolOpticalPath>
    {
        String WellName { get; }

        String CustomWellName { get; set; }

        String WellNamesToDisplay { get; set; }

        String CurrentWellNameState { get; set; }

        IWellType WellType { get; set; }

        String WellTypeAbbreviation { get; }

        String ControlDye { get; set; }

        int ReplicateIndex { get; set; }

        /// <summary>
        /// Declared with new, so a caller holding this interface gets the typed
        /// OpticalPathList&lt;IPlateProtocolOpticalPath&gt;.
        /// </summary>
        new OpticalPathList<IPlateProtocolOpticalPath> OpticalPathList { get; }

        String GetOpticalPathText(int opticalPathIndex);

        String GetReplicateText();

        Boolean IsReplicateCompatible(IPlateProtocolWell obj);

        string[] NormalizerDyes { get; }

        ObservableCollection<int> NormalizerDyesIndexes { get; set; }

        Boolean HasNormalizingProbe { get; }

        Boolean IsNormalizingProbe(String dye);

        Boolean IsNormalizingProbe(int path);

        string GetWellIndentifier(int index, int columns);

        void Copy(IPlateProtocolWell sourceWell);

        void Clear();

    }
}
