using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.PlateSetup.Events;
using Agilent.AriaMx.Module.PlateSetup.Models;

namespace Agilent.AriaMx.Module.PlateSetup.Behaviours
{
    /// <summary>
    /// Class contains the methods that are used for copying and pasting wells.
    /// </summary>
    internal class WellCopyPaste
    {
        /// <summary>
        /// Gets or sets the screen model.
        /// </summary>
        public static IPlateRunScreenSetModel ScreenModel { get; set; }

        /// <summary>
        /// Gets or sets the name state of the well that is to be copied.
        /// </summary>
        public static string OriginalWellNameState { get; set; }

        /// <summary>
        /// Gets a value indicating whether the clipboard contains the copied info.
        /// </summary>
        public static bool ContainsData
        {
            // Only the presence of the format name is checked; the stored stream is not read or
            // deserialized here.
            get
            {
                bool flag = false;
                IDataObject data = Clipboard.GetDataObject();
                if (data != null)
                {
                    flag = data.GetDataPresent(typeof(ClipboardWells).Name);
                }

                return flag;
            }
        }

        /// <summary>
        /// Copies the wells.
        /// </summary>
        /// <param name="sourceWellRange">Well range to be copied.</param>
        /// <param name="model">Source model.</param>
        public static void CopyWells(IntegerVector sourceWellRange, IPlateRunScreenSetModel model)
        {
            // Stored before the null check because GetWellNo and GetWellLocation read the plate
            // width through this static property.
            ScreenModel = model;
            IPlateRunScreenSetModel screenModel = model;
            if (screenModel == null)
            {
                return;
            }

            // A null range falls back to the current selection; an empty selection copies nothing
            // and leaves the clipboard unchanged.
            sourceWellRange = sourceWellRange ?? screenModel.PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();
            if (sourceWellRange.Length <= 0)
            {
                return;
            }

            ClipboardWells wells = new ClipboardWells();

            // Store dye name list; an empty slot (fewer than six optic modules) keeps its place.
            foreach (var item in model.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList)
            {
                wells.DefaultOpticalPathDyeNameList.Add(item == null ? null : item.DyeName);
            }

            // Store well data for the wells to be copied; map well location to well number
            int rowNo = 0, colNo = 0;
            foreach (int wellNo in sourceWellRange)
            {
                // Each well is copied into a fresh instance so later edits on the plate do not
                // change what is placed on the clipboard.
                var wellCopy = PlateProtocolWell.DefaultGenerateAction();
                wellCopy.Copy(screenModel.PlateSetupScreenModel.PlateProtocol[wellNo]);

                var well = new ClipboardWell();

                well.WellNo = wellNo;
                well.Well = wellCopy;
                // Row and column come from the well number and plate width, e.g. width 12 and well
                // 14 give row 1, column 2.
                GetWellLocation(wellNo, out rowNo, out colNo);
                well.WellRow = rowNo;
                well.WellColumn = colNo;
                wells.Add(well);
            }

            var wellNos = wells.GetWellNos();
            if(wellNos.Count > 0)
            {
                // The name state of the first well is kept in a static field and applied to every
                // pasted well, so it does not travel with the clipboard data.
                OriginalWellNameState = wells[wellNos[0]].Well.CurrentWellNameState;
            }

            // Store in clipboard
            using (MemoryStream stream = new MemoryStream())
            {
                var _XMLSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ClipboardWells));
                // Data is serialized to XML in a memory stream and stored under the type name, the
                // same key that ContainsData and PasteWells look up.
                _XMLSerializer.Serialize(stream, wells);
                Clipboard.SetData(typeof(ClipboardWells).Name, stream);
            }
        }

        /// <summary>
        /// If the clipboard is empty, returns true; otherwise false.
        /// </summary>
        /// <returns>If the clipboard is empty, returns true; otherwise false.</returns>
        public static bool IsClipboardEmpty()
        {
            // This assumes the clipboard always returns a data object, unlike ContainsData, which
            // tests for null.
            return Clipboard.GetDataObject().GetData(typeof(ClipboardWells).Name) == null ? true : false;
        }

        /// <summary>
        /// Paste the wells.
        /// </summary>
        /// <param name="targetWellRange">Target well range.</param>
        /// <param name="showSelected">The value indicating if well selection is 
        /// to be changed. If true, change selection; otherwise, no change.</param>
        /// <param name="model">Screen model.</param>
        /// <param name="validWellTypesCollection">CollectionList of valid well types.</param>
        public static void PasteWells(IntegerVector targetWellRange, bool showSelected, IPlateRunScreenSetModel model, List<QpcrWellType> validWellTypesCollection)
        {
            ScreenModel = model;
            IPlateRunScreenSetModel screenModel = model;
            // A null target range falls back to the current selection, in the same way as
            // CopyWells.
            targetWellRange = targetWellRange ?? screenModel.PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();
            var contents = Clipboard.GetDataObject().GetData(typeof(ClipboardWells).Name);
            // If the clipboard holds no well data, the stream stays null and is still passed to
            // the deserializer below.
            MemoryStream stream = contents != null ? (MemoryStream)contents : null;
            var _XMLSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ClipboardWells));
            ClipboardWells wells = (ClipboardWells)(_XMLSerializer.Deserialize(stream));

            List<ClipboardWell> copiedWells = wells.GetWellInfo();

            // Overwrites the name state of every pasted well with the state recorded at the last
            // copy in this process.
            copiedWells.ForEach(well => well.Well.CurrentWellNameState = OriginalWellNameState);
            

            // Check if source well type contains invalid well types
            var invalidWellTypes = from clipboardWell in copiedWells
                                   where !(from validWellTypes in validWellTypesCollection select validWellTypes).Contains((QpcrWellType)clipboardWell.Well.WellType)
                                   select clipboardWell;

            // One well of an unsupported type rejects the whole paste before any plate well is
            // changed.
            if (invalidWellTypes.Count() > 0)
            {
                throw new Exception(LocalizationManager.GetLocalizedString("CopyPasteNotSupportedWellTypeMessage"));
            }

            // Collecting dye name list for the plate protocol (target); an empty slot keeps its place.
            ObservableCollection<string> dyeNameCollection = new ObservableCollection<string>();
            foreach (var item in model.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList)
            {
                dyeNameCollection.Add(item == null ? null : item.DyeName);
            }

            var copiedDyeNameList = wells.DefaultOpticalPathDyeNameList;
            // Validate dye names
            string checkDyeName = null;
            // A protocol that started as ThermalPreference keeps those rules even after its
            // current type changes.
            var protocolType = model.OriginalProtocolType == ProtocolType.ThermalPreference ? ProtocolType.ThermalPreference : model.CurrentProtocolType;
            foreach (ClipboardWell copiedWell in copiedWells)
            {
                for (int i = 0; i < copiedWell.Well.OpticalPathList.OpticalPathCount; i++)
                {
                    checkDyeName = copiedWell.Well.OpticalPathList[i].AssignedDyeName;
                    if (checkDyeName != null)
                    {
                        // The check runs only when the clipboard carries a dye list; the path
                        // index i is used on both the source and the target list.
                        if (copiedDyeNameList.Count > 0 && copiedDyeNameList[i] != dyeNameCollection[i])
                        // Backward compatibility: Files generated by MxPro does not have default optical path to dye name map.
                        // Also this is to support the clipboard data generated on this version.
                        {
                            throw new Exception(LocalizationManager.GetLocalizedString("CopyPasteDyesDifferentMessage"));
                        }

                        // A dye that moves to a different path is accepted only if the target
                        // plate has no path with that dye, or already has it on path i.
                        if ((copiedDyeNameList.Count == 0 || copiedDyeNameList[i] != checkDyeName)
                            && !ValidateTargetSelection(model.PlateSetupScreenModel, checkDyeName, i))
                        {
                            throw new Exception(string.Format(LocalizationManager.GetLocalizedString("CopyPasteDyeExistMessage"), checkDyeName));
                        }
                    }
                }

                // Custom sample names are only allowed for Melt, AllelicDiscrimination,
                // ThermalPreference and StandardCurve protocols.
                if (protocolType != ProtocolType.Melt && protocolType != ProtocolType.AlleleDiscrimination
                    && protocolType != ProtocolType.ThermalPreference && protocolType != ProtocolType.StandardCurve
                    && !string.IsNullOrEmpty(copiedWell.Well.CustomWellName))
                {
                    throw new Exception(LocalizationManager.GetLocalizedString("CopyPasteSampleNameNotSupportedMessage"));
                }

                if(protocolType == ProtocolType.Melt || protocolType == ProtocolType.StandardCurve)
                {
                    // For Melt and StandardCurve the name is cut at the first hyphen, e.g. "S1-2"
                    // becomes "S1". Wells without a name are left as they are.
                    if(!string.IsNullOrEmpty(copiedWell.Well.CustomWellName) && copiedWell.Well.CustomWellName.Contains("-"))
                    {
                        copiedWell.Well.CustomWellName = copiedWell.Well.CustomWellName.Remove(copiedWell.Well.CustomWellName.IndexOf("-"));
                    }
                    
                }

                // Check if the sample name is duplicated
                var wellNameDictionary = new Dictionary<string, IWellType>();
                // This map is rebuilt for every copied well; when a name repeats, the first well's
                // type wins.
                for (int i = 0; i < screenModel.PlateSetupScreenModel.PlateProtocol.WellCount; i++)
                {
                    var well = screenModel.PlateSetupScreenModel.PlateProtocol[i];
                    if ((well.WellType != null) && !string.IsNullOrEmpty(well.CustomWellName) && !wellNameDictionary.ContainsKey(well.CustomWellName))
                    {
                        wellNameDictionary.Add(well.CustomWellName, well.WellType);
                    }
                }

                // A name may be reused only with the same well type; any other type rejects the
                // paste.
                if (!string.IsNullOrEmpty(copiedWell.Well.CustomWellName) && wellNameDictionary.ContainsKey(copiedWell.Well.CustomWellName) && wellNameDictionary[copiedWell.Well.CustomWellName] != copiedWell.Well.WellType)
                {
                    throw new Exception(string.Format(LocalizationManager.GetLocalizedString("CopyPasteSampleNameExistMessage"), copiedWell.Well.CustomWellName));
                }

                switch (protocolType)
                {
                    case ProtocolType.AlleleDiscrimination:
                    case ProtocolType.ThermalPreference:
                        break;
                    default:
                        // A normalizing probe is only allowed for AllelicDiscrimination and
                        // ThermalPreference.
                        if (copiedWell.Well.HasNormalizingProbe)
                        {
                            throw new Exception(LocalizationManager.GetLocalizedString("CopyPasteNormalizerNotSupportedMessage"));
                        }

                        break;
                }
            }

            // Select well range(or pick target wells)
            int areaStartWellNo;
            int areaEndWellNo;
            int rowCount, colCount;

            // Get range info
            GetRangeInfo((targetWellRange.Data).ToList(), out areaStartWellNo, out areaEndWellNo, out rowCount, out colCount);

            int startRowNo;
            int startColNo = -1;

            // Get bounding info
            GetWellLocation(areaStartWellNo, out startRowNo, out startColNo);

            int minRowNo;     // Offset of the copied wells with respect to rectangular bounding box
            int maxRowNo;
            int minColNo;
            int maxColNo;
            int copiedWellRowCount;
            int copiedWellColCount;

            // Get Copied well area
            GetCopiedWellsArea(copiedWells, out minRowNo, out minColNo, out maxRowNo, out maxColNo,
                                            out copiedWellRowCount, out copiedWellColCount);

            int relRowNo = 0;
            int relColNo = 0;
            int destWellStartColNo;
            int destWellStartRowNo;
            int destWellNo;
            for (int i = 0; i < copiedWells.Count; i++)
            {
                relColNo = copiedWells[i].WellColumn - minColNo;
                relRowNo = copiedWells[i].WellRow - minRowNo;

                destWellStartColNo = startColNo + relColNo;
                destWellStartRowNo = startRowNo + relRowNo;

                // Check if selected to be copied to well is outside of the plate
                destWellNo = GetWellNo(destWellStartRowNo, destWellStartColNo);
                int destWStartRNo;
                int destWStartCNo = -1;
                GetWellLocation(destWellNo, out destWStartRNo, out destWStartCNo);
                if (destWStartCNo < startColNo || destWStartRNo > screenModel.PlateSetupScreenModel.PlateProtocol.Height - 1)
                {
                    throw new Exception(LocalizationManager.GetLocalizedString("CopyPasteOutOfBoundMessage"));
                }
            }

            List<int> destWells = new List<int>();
            
            // Check source well(original selected start well) exists in the target selected area or is out of area.
            if (screenModel.PlateSetupScreenModel.ShallowPlateSelection.IsSelected(areaStartWellNo))
            {
                int startWellRowNo = -1;
                int startWellColNo = -1;
                GetWellLocation(areaStartWellNo, out startWellRowNo, out startWellColNo);
                int overlayWellRowNo = startWellRowNo - 1 + copiedWellRowCount;
                int overlayWellColNo = startWellColNo - 1 + copiedWellColCount;

                if (IsValidWellIndex(overlayWellRowNo, overlayWellColNo))
                {
                    destWells.Add(areaStartWellNo);
                }
            }

            // Check copy case - case 2
            var srcWellNo = 0;
            var srcWellRow = -1;
            var srcWellCol = -1;
            bool outsideFlag = false;
            // Repeat pasting is used only when the selected row and column counts are exact
            // multiples of the copied block's size.
            if ((rowCount % copiedWellRowCount == 0)
                && (colCount % copiedWellColCount == 0))
            {
                if ((rowCount >= copiedWellRowCount
                      || colCount >= copiedWellColCount))
                {
                    GetWellLocation(areaStartWellNo, out srcWellRow, out srcWellCol);


                    for (int i = 0; i < targetWellRange.Length; i++)
                    {
                        srcWellNo = targetWellRange[i];
                        int wellColLoc = -1;
                        int wellRowLoc = -1;
                        GetWellLocation(srcWellNo, out wellRowLoc, out wellColLoc);
                        outsideFlag = false;
                        // A selected well past the current tile in row or column starts a new
                        // tile, and its position becomes the next tile origin.
                        if (wellRowLoc > (srcWellRow - 1 + copiedWellRowCount))
                        {
                            outsideFlag = true;
                            srcWellRow = wellRowLoc;
                            srcWellCol = wellColLoc;
                        }

                        if (wellColLoc > (srcWellCol - 1 + copiedWellColCount))
                        {
                            outsideFlag = true;
                            srcWellRow = wellRowLoc;
                            srcWellCol = wellColLoc;
                        }

                        if (outsideFlag)
                        {
                            var rowColNo = GetWellNo(wellRowLoc, wellColLoc);
                            if (!destWells.Contains(rowColNo))
                            {
                                destWells.Add(rowColNo);
                            }
                        }
                    }
                }
            }

            // Cast from ClipboardWell to PlateProtocolWell
            IntegerVector changedWells = new IntegerVector();
            if (destWells.Count > 0)
            {
                wells.GetWellNos();
                foreach (var targetWellNo in destWells)
                {
                    int destinationRelRowNo = 0;
                    int destinationRelColNo = 0;
                    int destinationWellNo;
                    int destinationRowNo;
                    int destinationWellColNo;
                    int destinationWellRowNo;

                    GetWellLocation(targetWellNo, out destinationWellRowNo, out destinationWellColNo);
                    for (int i = 0; i < copiedWells.Count; i++)
                    {
                        // source well offset
                        destinationRelColNo = copiedWells[i].WellColumn - minColNo;
                        destinationRelRowNo = copiedWells[i].WellRow - minRowNo;

                        // destination well offset
                        destinationWellNo = destinationWellColNo + destinationRelColNo;
                        destinationRowNo = destinationWellRowNo + destinationRelRowNo;

                        // Copy well based on the offsets
                        int destWellNo2 = GetWellNo(destinationRowNo, destinationWellNo);

                        // Each target well receives a copy of the clipboard well. Overlapping
                        // tiles are written in the order of destWells.
                        screenModel.PlateSetupScreenModel.PlateProtocol[destWellNo2].Copy(wells.GetWell(copiedWells[i]));
                        // To highlight the pasted wells
                        changedWells.Add(destWellNo2);
                    }
                }
            }

            // Selection is replaced only when asked; otherwise the user's selection stays as it
            // was.
            if (showSelected)
            {
                // Deselect all wells and highlight pasted wells
                screenModel.PlateSetupScreenModel.ShallowPlateSelection.DeselectAll(true);

                // Select pasted wells
                screenModel.PlateSetupScreenModel.ShallowPlateSelection.Select(changedWells);
            }
        }

        /// <summary>
        /// Validates wells selection per target dye
        /// </summary>
        /// <param name="screenModel">Instance of ScreenSetModel.</param>
        /// <param name="targetName">The targeted dye name.</param>
        /// <param name="pathIndex">Path index to be validated.</param>
        /// <returns>Return false while selecting wells will crash with target well assigned dyes.</returns>
        private static bool ValidateTargetSelection(PlateSetupScreenModel screenModel, string targetName, int pathIndex)
        {
            int pathWithDye = screenModel.PlateProtocol.GetPathForAssignedDye(targetName);
            // -1 means no path on the plate carries this dye yet.
            return pathWithDye == -1 || pathWithDye == pathIndex;
        }

        /// <summary>
        /// Copy wells.
        /// </summary>
        /// <param name="model">The screen model.</param>
        public static void CopyWells(IPlateRunScreenSetModel model)
        {
            IntegerVector wellRange = null;
            IPlateRunScreenSetModel screenModel = model;
            if (screenModel != null) 
            {
                wellRange = screenModel.PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();
            }
            CopyWells(wellRange, model);
        }
        
        /// <summary>
        /// Paste wells.
        /// </summary>
        /// <param name="showSelected">Highlights the pasted wells if true.</param>
        /// <param name="model">Screen Model</param>
        /// <param name="validWellTypes">Valid well types.</param>
        public static void PasteWells(bool showSelected, IPlateRunScreenSetModel model, List<QpcrWellType> validWellTypes)
        {
            IntegerVector wellRange = null;
            IPlateRunScreenSetModel screenModel = model;
            if (screenModel != null)
            {
                wellRange = screenModel.PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();
            }
            PasteWells(wellRange, showSelected, model, validWellTypes);
        }

        /// <summary>
        /// Gets the range info.
        /// </summary>
        /// <param name="copiedWells">Collection of copied wells.</param>
        /// <param name="minRowNo">Minimum row position.</param>
        /// <param name="minColumnNo">Minimum column position.</param>
        /// <param name="maxRowNo">Maximum row position.</param>
        /// <param name="maxColumnNo">Maximum column position.</param>
        /// <param name="rowCount">Row span.</param>
        /// <param name="columnCount">Column span.</param>
        private static void GetCopiedWellsArea(List<ClipboardWell> copiedWells, out int minRowNo,
            out int minColumnNo, out int maxRowNo, out int maxColumnNo, out int rowCount, out int columnCount)
        {
            // The sentinels make the first well set both the minimum and the maximum. With an
            // empty list they are returned unchanged.
            int minrow = int.MaxValue;
            int maxrow = int.MinValue;
            int mincol = int.MaxValue;
            int maxcol = int.MinValue;
            List<int> rows = new List<int>();
            List<int> columns = new List<int>();

            foreach (var well in copiedWells)
            {
                int col = well.WellColumn;
                int row = well.WellRow;
                mincol = mincol > col ? col : mincol;
                maxcol = maxcol < col ? col : maxcol;
                minrow = minrow > row ? row : minrow;
                maxrow = maxrow < row ? row : maxrow;

                if (!rows.Contains(row))
                {
                    rows.Add(row);
                }

                if (!columns.Contains(col))
                {
                    columns.Add(col);
                }
            }

            // Counts are of distinct rows and columns, not spans, so a gap inside the selection
            // gives a smaller count.
            rowCount = rows.Count;
            columnCount = columns.Count;

            minRowNo = minrow;
            minColumnNo = mincol;
            maxRowNo = maxrow;
            maxColumnNo = maxcol;
        }

        /// <summary>
        /// Gets the selected range info.
        /// </summary>
        /// <param name="selectedWells">Select wells list.</param>
        /// <param name="areaStartWellNo">Range start well number.</param>
        /// <param name="areaEndWellNo">Range end well number.</param>
        /// <param name="rowCount">Row span.</param>
        /// <param name="colCount">Column span.</param>
        private static void GetRangeInfo(List<int> selectedWells, out int areaStartWellNo,
            out int areaEndWellNo, out int rowCount, out int colCount)
        {
            int minRow = 0;
            int minCol = 0;
            // Starting at Height and Width means any valid well lowers the minimum; despite their
            // names, minRow and minCol collect the maximum values.
            int minrow = ScreenModel.PlateSetupScreenModel.PlateProtocol.Height;
            int mincol = ScreenModel.PlateSetupScreenModel.PlateProtocol.Width;
            List<int> rows = new List<int>();
            List<int> columns = new List<int>();

            foreach (int well in selectedWells)
            {
                int row;
                int col = -1;
                GetWellLocation(well, out row, out col);
                minrow = row < minrow ? row : minrow;
                minRow = row > minRow ? row : minRow;
                mincol = col < mincol ? col : mincol;
                minCol = col > minCol ? col : minCol;

                if (!rows.Contains(row))
                {
                    rows.Add(row);
                }

                if (!columns.Contains(col))
                {
                    columns.Add(col);
                }
            }

            // Wellnumber for 1st and last selected wells in the collection
            areaStartWellNo = GetWellNo(minrow, mincol);
            areaEndWellNo = GetWellNo(minRow, minCol);
            rowCount = rows.Count;
            colCount = columns.Count;
        }

        /// <summary>
        /// Gets the well number
        /// </summary>
        /// <param name="rowNo">Row position</param>
        /// <param name="columnNo">Column position.</param>
        /// <returns>Gets the well number.</returns>
        private static int GetWellNo(int rowNo, int columnNo)
        {
            // Wells are numbered row by row, e.g. width 12, row 2, column 3 gives well 27.
            return ((rowNo * ScreenModel.PlateSetupScreenModel.PlateProtocol.Width) + columnNo);
        }

        /// <summary>
        /// Gets the location of well in terms of row and column number.
        /// </summary>
        /// <param name="wellNo">Well number</param>
        /// <param name="rowNo">Row number.</param>
        /// <param name="colNo">Column number.</param>
        private static void GetWellLocation(int wellNo, out int rowNo, out int colNo)
        {
            rowNo = wellNo / ScreenModel.PlateSetupScreenModel.PlateProtocol.Width;
            colNo = wellNo % ScreenModel.PlateSetupScreenModel.PlateProtocol.Width;
        }

        /// <summary>
        /// Verify if the well selection is within the range.
        /// </summary>
        /// <param name="rowNo">Row position.</param>
        /// <param name="columnNo">Column position.</param>
        /// <returns>True - Within range.</returns>
        private static bool IsValidWellIndex(int rowNo, int columnNo)
        {
            bool retStatus = true;
            int index = GetWellNo(rowNo, columnNo);

            // Only indexes strictly greater than Height*Width fail, so an index equal to that
            // value still passes.
            if (index > (ScreenModel.PlateSetupScreenModel.PlateProtocol.Height * ScreenModel.PlateSetupScreenModel.PlateProtocol.Width))
            {
                retStatus = false;
            }

            return retStatus;
        }

        /// <summary>
        /// Gets or sets the assigned dye name of well.
        /// </summary>
        public static string copiedWellAssignedDyeName { get; set; }
    }
}
