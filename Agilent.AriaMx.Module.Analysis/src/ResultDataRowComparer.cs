/*
 * Orders result grid rows by the column held in ColumnToSort, working from each row's formatted
 * display text rather than raw values. The property name picks numeric comparison with a tolerance
 * and NaN first, integer comparison, or plain text comparison. Ties are then broken by which
 * target comes first in the model's unique target list, and AscendingSorting flips the sign of the
 * final result. A separate helper orders rows by plate, replicate group and well position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateRun;
using Localization = Agilent.AriaMx.Localization;


namespace Agilent.AriaMx.Module.Analysis
{
    public class ResultDataRowComparer : IComparer
    {
        #region Properties
        /// <summary>
        /// When false the result is negated after the target tie-break, so descending order also
        /// reverses the target order.
        /// </summary>
        public bool AscendingSorting { get; set; }
        /// <summary>
        /// Must be set before Compare runs; its PropertyField is matched against properties of
        /// AnalysisResultDataRowItem, not of the row's own type.
        /// </summary>
        public ColumnHeaderDataItem ColumnToSort { get; set; }
        #endregion


        public ResultDataRowComparer(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            multiPlateRunModel = multiPlateRunScreenSetModel;
            // The unique target list is taken once here and is used only for tie-breaking.
            uniqueTargets = multiPlateRunModel.GetUniqueTargets();
        }

        #region Privates
        private readonly IEnumerable<string> uniqueTargets;
        private MultiPlateRunScreenSetModel multiPlateRunModel;
        #endregion

        #region Public Methods
        #region Implements IComparer
        /// <summary>
        /// Implements <see cref="IComparer"/> interface
        /// </summary>
        public int Compare(object x, object y)
        {
            try
            {
                // A null, or an object that is not a result row, compares equal to anything.
                if (ReferenceEquals(null, x) || ReferenceEquals(null, y)) return 0;

                double diff = 0;

                var rowA = x as IResultDataRowItem;
                var rowB = y as IResultDataRowItem;
                if (ReferenceEquals(null, rowA) || ReferenceEquals(null, rowB))
                    return 0;

                // For interface-typed variables this is a reference comparison, so only the same
                // row instance returns 0 here.
                if (rowA == rowB)
                    return 0;

                // try to get property from column header.
                var properties = typeof(AnalysisResultDataRowItem).GetProperties();
                // If no property matches the column, propertyInfo stays null, diff stays 0 and
                // only the target tie-break decides the order.
                PropertyInfo propertyInfo = null;
                foreach (var item in properties)
                {
                    if (item.Name == ColumnToSort.PropertyField)
                    {
                        propertyInfo = item;
                        break;
                    }
                }

                if (propertyInfo != null)
                {
                    switch (propertyInfo.Name)
                    {
                        // Numeric columns: the formatted display text of both rows is parsed as
                        // double.
                        case "RLast":
                        case "dRLast":
                        case "RnLast":
                        case "dRnLast":
                        case "RLastByRFirst":
                        case "Threshold":
                        case "Ct":
                        case "Quantity":
                        case "QuantityAverage":
                        case "QuantitySD":
                        case "RSq":
                        case "Slope":
                        case "Efficiency":
                        case "CtAvgTreatInd":
                        case "CtSDTreatInd":
                        case "RelQtyToStd":
                        case "RelQtyToStdAvg":
                        case "RelQtyToStdSD":
                        case "RQN":
                        case "RQN_Avg":
                        case "RQN_SD":
                        case "RQN_Cv":
                        case "FoldChangeToCalibrator":
                        case "RQC":
                        case "RQC_Avg":
                        case "RQC_SD":
                        case "RQC_Cv":
                        case "RQC_Avg_Minus_1":
                        case "RQC_Avg_Plus_1":
                        case "RQC_Avg_Minus_1_Ct_SD":
                        case "RQC_Avg_Plus_1_Ct_SD":
                        case "DeltaDeltaCt":
                        case "Tm1":
                        case "Tm2":
                        case "Tm3":
                        case "Tm4":
                        case "Tm5":
                        case "Tm6":
                        case "RPre":
                        case "RPost":
                        case "RnPre":
                        case "RnPost":
                        case "RPostMinusRPre":
                        case "RnPostMinusRnPre":
                        case "RPostByRPre":
                        case "PValues":
                            string value1;
                            string value2;
                            rowA.GetDisplayValue(propertyInfo.Name, out value1);
                            rowB.GetDisplayValue(propertyInfo.Name, out value2);

                            value1 = NumberFormatHelper.FormatResultDataRowItemField(value1, propertyInfo.Name);
                            value2 = NumberFormatHelper.FormatResultDataRowItemField(value2, propertyInfo.Name);

                            // double.TryParse uses the current culture, so the formatted text must
                            // match its decimal separator to be treated as a number.
                            var isDouble1 = double.TryParse(value1, out var double1);
                            var isDouble2 = double.TryParse(value2, out var double2);

                            if (isDouble1 && isDouble2)
                            {
                                // NaN sorts before any number, and values within 1e-05 tie.
                                // Example: 24.500001 against 24.500008 gives 0; 24.5 against 24.6
                                // gives -1.
                                if (double.IsNaN(double1) && double.IsNaN(double2))
                                    diff = 0;
                                else if (double.IsNaN(double1))
                                    diff = -1;
                                else if (double.IsNaN(double2))
                                    diff = 1;
                                else if (System.Math.Abs(double1 - double2) < 1e-05)
                                    diff = 0;
                                else
                                    diff = double1 - double2 > 0 ? 1 : -1;
                            }
                            else if (isDouble1)
                            {
                                // A value that parses sorts before one that does not, so numbers
                                // come ahead of blank or text cells.
                                diff = -1;
                            }
                            else if (isDouble2)
                            {
                                diff = 1;
                            }
                            else
                            {
                                // Neither value parses: fall back to culture-sensitive text
                                // comparison.
                                diff = string.Compare(value1, value2);
                            }
                            break;
                        // Integer columns use the same scheme with int.TryParse and no tolerance.
                        case "Replicate":
                        case "BaselineStartCycle":
                        case "BaselineEndCycle":
                        case "MeltSmoothing":
                            rowA.GetDisplayValue(propertyInfo.Name, out var string1);
                            rowB.GetDisplayValue(propertyInfo.Name, out var string2);

                            string1 = NumberFormatHelper.FormatResultDataRowItemField(string1, propertyInfo.Name);
                            string2 = NumberFormatHelper.FormatResultDataRowItemField(string2, propertyInfo.Name);

                            var isInteger1 = int.TryParse(string1, out var int1);
                            var isInteger2 = int.TryParse(string2, out var int2);
                            if (isInteger1 && isInteger2)
                            {
                                if (int1 == int2)
                                    diff = 0;
                                else
                                    diff = int1 - int2 > 0 ? 1 : -1;
                            }
                            else if (isInteger1)
                                diff = -1;
                            else if (isInteger2)
                                diff = 1;
                            else
                                diff = string.Compare(string1, string2);
                            break;
                        // All other columns compare their formatted display text with
                        // culture-sensitive string.Compare.
                        default:
                            rowA.GetDisplayValue(propertyInfo.Name, out var str1);
                            rowB.GetDisplayValue(propertyInfo.Name, out var str2);

                            str1 = NumberFormatHelper.FormatResultDataRowItemField(str1, propertyInfo.Name);
                            str2 = NumberFormatHelper.FormatResultDataRowItemField(str2, propertyInfo.Name);

                            diff = string.Compare(str1, str2);
                            break;
                    }
                }
                // Tie-break: whichever of the two targets appears first in uniqueTargets sorts
                // first. Equal targets, or targets not found in the list, leave the result at 0.
                if (diff == 0)
                {
                    var targetA = rowA.Target;
                    var targetB = rowB.Target;

                    if (targetA != targetB)
                    {
                        if (uniqueTargets != null)
                        {
                            foreach (var t in uniqueTargets)
                            {
                                if (t == targetA)
                                {
                                    diff = -1;
                                    break;
                                }
                                if (t == targetB)
                                {
                                    diff = 1;
                                    break;
                                }
                            }
                        }
                           
                    }
                }
                 
                if (!AscendingSorting)
                {
                    diff = -diff;
                }

                // diff only ever holds whole numbers (-1, 0, 1 or a string.Compare result), so the
                // cast loses nothing.
                return (int)diff;
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException, for example from a null ColumnToSort, makes the pair
                // compare equal instead of failing the sort.
                return 0;
            }
        }
        #endregion
        #endregion

        #region Privates

        /// <summary>
        /// Orders rows by plate index, then by replicate group with ungrouped wells last, then by
        /// well row and column within the same group.
        /// </summary>
        private int CompareReplicate(IResultDataRowItem row1, IResultDataRowItem row2)
        {
            try
            {
                var well1 = row1.WellIndex;
                var well2 = row2.WellIndex;

                var rep1 = row1.Replicate;
                var rep2 = row2.Replicate;

                // The linear well index is split using the plate's column count. Example: 12
                // columns and well 13 give row 1 and column 2.
                var columnCount = multiPlateRunModel[row1.PlateIndex].PlateSetupScreenModel.PlateProtocol.ColumnCount;
                var column1 = well1 % columnCount + 1;
                var row_1 = well1 / columnCount;
                

                var columnCount2 = multiPlateRunModel[row2.PlateIndex].PlateSetupScreenModel.PlateProtocol.ColumnCount;
                var column2 = well2 % columnCount2 + 1;
                var row_2 = well2 / columnCount2;
                

                var wellIdName1 = row1.Well;
                var wellIdName2 = row2.Well;

                var plateIndex1 = row1.PlateIndex;
                var plateIndex2 = row2.PlateIndex;

                if (plateIndex1.CompareTo(plateIndex2) == 0)
                {
                    // Within one replicate group, wells sort row-major: row first, then column.
                    if (rep1 == rep2)  // wells have the same replicate group
                    {
                        if (row_1 == row_2) // well rows are the same
                            return column1 - column2;
                        return row_1 - row_2;
                    }

                    // A replicate of -1 means no group, and such wells sort after grouped ones.
                    if (rep1 == -1) // well1 has no replicate group
                        return 1;

                    if (rep2 == -1) // well2 has no replicate group
                        return -1;

                    return rep1.CompareTo(rep2);  // sort by replicate group index
                }
                // Rows from different plates are ordered by plate index alone, before any
                // replicate or well checks.
                return plateIndex1.CompareTo(plateIndex2);

            }
            catch
            {
                // Any exception, such as a plate index outside the model, makes the pair compare
                // equal.
                return 0;
            }
        }
        #endregion
    }
}
