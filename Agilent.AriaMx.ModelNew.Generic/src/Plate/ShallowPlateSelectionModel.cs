/*
 * A flat grid of boolean well-selection flags with an optional rectangular boundary that can
 * confine queries and changes. Methods taking includeBoundary run over the whole grid when that
 * flag is false or when the boundary covers the whole grid, and over the boundary rectangle
 * otherwise; IsAllElementsBoundary makes that choice. The selection-changing methods write through
 * the grid indexer and then raise SelectionChanged once each, while assigning Boundaries raises
 * BoundariesChanged. The XML methods store one flag per well followed by the boundary, and reading
 * relies on the grid already having its final size.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Util;


namespace Agilent.AriaMx.ModelNew.Generic.Plate
{
    #region struct ShallowPlateBoundary

    /// <summary>
    /// Inclusive row and column index range of a rectangular area; all four values are zero until
    /// assigned, and nothing here checks that a start does not exceed its end.
    /// </summary>
    public struct ShallowPlateBoundary
    {
        public int StartRowBoundIndex { get; set; }

        public int EndRowBoundIndex { get; set; }

        public int StartColumnBoundIndex { get; set; }

        public int EndColumnBoundIndex { get; set; }
    }

    #endregion struct ShallowPlateBoundary


    public class ShallowPlateSelectionModel : ElementGrid<bool>, ISelection2D 
    {
        #region Interface and code for ShallowPlateSelectionModel 

        /// <summary>
        /// Starts as the all-zero struct default, a one-cell rectangle at row 0, column 0, until
        /// Boundaries is assigned. On a fresh model, bounded operations therefore cover only that
        /// cell, unless the grid itself is 1 by 1.
        /// </summary>
        private ShallowPlateBoundary m_shallowPlateBoundary; // boundary of area selection of entire plate

        public event EventHandler SelectionChanged;
        public event EventHandler BoundariesChanged;

        #region methods for ShallowPlateSelectionModel 

        /// <summary>
        /// Checks for subscribers before raising the event, passing EventArgs.Empty as the data.
        /// </summary>
        private void OnSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, EventArgs.Empty);
            }
        }

        private void OnBoundariesChanged()
        {
            if (BoundariesChanged != null)
            {
                BoundariesChanged(this, EventArgs.Empty);
            }
        }

        #endregion methods for ShallowPlateSelectionModel 

        #region properties for ShallowPlateSelectionModel 

        /// <summary>
        /// The setter raises BoundariesChanged on every assignment, even when the value is
        /// unchanged; the selection flags are not touched.
        /// </summary>
        public ShallowPlateBoundary Boundaries
        {
            get { return this.m_shallowPlateBoundary; }
            set
            {
                this.m_shallowPlateBoundary = value;
                OnBoundariesChanged();
            }
        }

        #endregion properties for ShallowPlateSelectionModel 



        #region operation methods 

        /// <summary>
        /// Returns the flat indices of selected wells. Over the whole grid they come in index
        /// order. Inside a boundary they come row by row: for example, rows 1 to 2 and columns 3 to
        /// 4 visit (1,3), (1,4), (2,3) and (2,4), each converted with GetIndex.
        /// </summary>
        public IntegerVector GetSelectedWellsWithinBoundaries(bool includeBoundary)
        {
            IntegerVector selIndexes = new IntegerVector();
            if (IsAllElementsBoundary(includeBoundary))
            {
                for (int wellIndex = 0; wellIndex < ElementCount; wellIndex++)
                {
                    if (IsSelected(wellIndex))
                    {
                        selIndexes.Add(wellIndex);
                    }
                }
            }
            else /* if (!IsAllElementsBoundary) */
            {
                for (int row = Boundaries.StartRowBoundIndex; row <= Boundaries.EndRowBoundIndex; ++row)
                {
                    for (int col = Boundaries.StartColumnBoundIndex; col <= Boundaries.EndColumnBoundIndex; ++col)
                    {
                        if (IsSelected(row, col))
                        {
                            selIndexes.Add(GetIndex(row, col));
                        }
                    }
                }
            }

            return selIndexes;
        }

        /// <summary>
        /// Ignores the boundary and scans every well in flat index order.
        /// </summary>
        public IntegerVector GetSelectedWells()
        {
            IntegerVector selIndexes = new IntegerVector();
            for (int wellIndex = 0; wellIndex < ElementCount; wellIndex++)
            {
                if (IsSelected(wellIndex))
                {
                    selIndexes.Add(wellIndex);
                }
            }
            return selIndexes;
        }

        /// <summary>
        /// Builds the full list of selected wells and tests its size, so it scans the whole grid
        /// even when the first well is selected.
        /// </summary>
        public bool IsAnyWellSelected()
        {
            return (GetSelectedWells().Data.Count > 0);
        }

        public bool IsSelected(int wellIndex)
        {
            return this[wellIndex];
        }

        /// <summary>
        /// Converts the row and column to a flat index with the base grid's GetIndex before reading
        /// the flag.
        /// </summary>
        public bool IsSelected(int rowIndex, int columnIndex)
        {
            return this[GetIndex(rowIndex, columnIndex)];
        }

        /// <summary>
        /// True when every well of the row is selected, limited to the boundary's columns when
        /// bounded. If the boundary's end column is below its start, no column is checked and the
        /// result is true.
        /// </summary>
        public bool IsRowSelected(int rowIndex, bool includeBoundary)
        {
            if (IsAllElementsBoundary(includeBoundary))
            {
                for (int column = 0; column < Width; column++)
                {
                    if (!IsSelected(rowIndex, column))
                    {
                        return false;
                    }
                }
            }
            else /* if (!IsAllElementsBoundary) */
            {
                for (int column = Boundaries.StartColumnBoundIndex; column <= Boundaries.EndColumnBoundIndex; column++)
                {
                    if (!IsSelected(rowIndex, column))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Mirrors IsRowSelected for a column, limited to the boundary's rows when bounded.
        /// </summary>
        public bool IsColumnSelected(int columnIndex, bool includeBoundary)
        {
            if (IsAllElementsBoundary(includeBoundary))
            {
                for (int row = 0; row < Height; row++)
                {
                    if (!IsSelected(row, columnIndex))
                    {
                        return false;
                    }
                }
            }
            else /* if (!IsAllElementsBoundary) */
            {
                for (int row = Boundaries.StartRowBoundIndex; row <= Boundaries.EndRowBoundIndex; row++)
                {
                    if (!IsSelected(row, columnIndex))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Corners are inclusive and must be given top-left first; if row0 exceeds row1 or column0
        /// exceeds column1, the loops do not run and the result is true.
        /// </summary>
        public bool IsBlockSelected(int row0, int column0, int row1, int column1)
        {
            for (int row = row0; row <= row1; row++)
            {
                for (int column = column0; column <= column1; column++)
                {
                    if (!IsSelected(row, column))
                    {
                        return false;
                    }
                }
            }

            return true;
        }


        public bool IsAllSelected(bool includeBoundary)
        {
            if (IsAllElementsBoundary(includeBoundary))
            {
                // Height - 1 and Width - 1 are the last row and column, so the block spans the
                // whole grid.
                return IsBlockSelected(0, 0, Height-1, Width-1);
            }
            else /* if (!IsAllElementsBoundary) */
            {
                return IsBlockSelected(Boundaries.StartRowBoundIndex, Boundaries.StartColumnBoundIndex,
                                            Boundaries.EndRowBoundIndex, Boundaries.EndColumnBoundIndex);
            }
        }

        /// <summary>
        /// True only for the first selected well found by GetActiveWell; when no well is selected,
        /// an index of -1 matches.
        /// </summary>
        public bool IsActiveWell(int index, bool includeBoundary)
        {
            return ( index == GetActiveWell(includeBoundary) );
        }

        /// <summary>
        /// The active well is the first selected one, found in flat index order over the whole grid
        /// or in row-major order within the boundary; -1 means no well in the searched area is
        /// selected.
        /// </summary>
        public int GetActiveWell(bool includeBoundary)
        {
            if (IsAllElementsBoundary(includeBoundary))
            {
                for (int i = 0; i < Size; i++)
                {
                    if (this[i])
                    {
                        return i;
                    }
                }
            }
            else /* if (!IsAllElementsBoundary) */
            {
                int i = 0;
                // note: just have row,col iterate, then if within the well bounds do calc for index
                for (int row = Boundaries.StartRowBoundIndex; row <= Boundaries.EndRowBoundIndex; ++row)
                {
                    for (int col = Boundaries.StartColumnBoundIndex; col <= Boundaries.EndColumnBoundIndex; ++col)
                    {
                        i = GetIndex(row, col);

                        if (this[i])
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Converts the flat index from the overload above into a row and a column with the base
        /// grid's GetRowIndex and GetColumnIndex.
        /// </summary>
        public void GetActiveWell(out int rowIndex, out int colIndex, bool includeBoundary)
        {
            int well = GetActiveWell(includeBoundary);
            rowIndex = GetRowIndex(well);
            colIndex = GetColumnIndex(well);
        }

        /// <summary>
        /// Sets every flat index from index0 to index1 inclusive, so 3 to 5 sets wells 3, 4 and 5,
        /// then raises SelectionChanged once after the loop rather than once per well.
        /// </summary>
        public void Set(int index0, int index1, bool value)
        {
            for (int i = index0; i <= index1; i++)
            {
                this[i] = value;
            }
            OnSelectionChanged();
        }

        /// <summary>
        /// Sets the inclusive rectangle through the row and column indexer; other wells keep their
        /// state.
        /// </summary>
        public void SetBlock(int row0, int column0, int row1, int column1, bool value)
        {
            for (int row = row0; row <= row1; row++)
            {
                for (int column = column0; column <= column1; column++)
                {
                    this[row, column] = value;
                }
            }
            OnSelectionChanged();
        }

        /// <summary> Clear the selection, then do a select of the specified block </summary>
        /// <param name="row0"></param>
        /// <param name="column0"></param>
        /// <param name="row1"></param>
        /// <param name="column1"></param>
        public void SelectBlock(int row0, int column0, int row1, int column1, bool value)
        {
            // The clear covers the whole grid and ignores the boundary, so wells outside the block
            // always end up false; passing value false leaves the whole grid cleared.
            for (int i = 0; i < ElementCount; i++)
            {
                this[i] = false;
            }
            for (int row = row0; row <= row1; row++)
            {
                for (int column = column0; column <= column1; column++)
                {
                    this[row, column] = value;
                }
            }
            OnSelectionChanged();
        }

        /// <summary>
        /// Inverts each well of the inclusive rectangle, so calling it twice with the same corners
        /// restores the original selection.
        /// </summary>
        public void ToggleBlock(int row0, int column0, int row1, int column1)
        {
            for (int row = row0; row <= row1; row++)
            {
                for (int column = column0; column <= column1; column++)
                {
                    this[row, column] = !this[row, column];
                }
            }
            OnSelectionChanged();
        }

        /// <summary>
        /// Bounded calls only write the boundary's columns of the row; the rest of the row keeps
        /// its state.
        /// </summary>
        public void SetRow(int rowIndex, bool value, bool includeBoundary)
        {
            if (IsAllElementsBoundary(includeBoundary))
            {
                for (int column = 0; column < Width; column++)
                {
                    this[rowIndex, column] = value;
                }
            }
            else /* if (!IsAllElementsBoundary) */
            {
                for (int column = Boundaries.StartColumnBoundIndex; column <= Boundaries.EndColumnBoundIndex; column++)
                {
                    this[rowIndex, column] = value;
                }
            }
            OnSelectionChanged();
        }

        /// <summary>
        /// Bounded calls only write the boundary's rows of the column.
        /// </summary>
        public void SetColumn(int columnIndex, bool value, bool includeBoundary)
        {
            if (IsAllElementsBoundary(includeBoundary))
            {
                for (int row = 0; row < Height; row++)
                {
                    this[row, columnIndex] = value;
                }
            }
            else /* if (!IsAllElementsBoundary) */
            {
                for (int row = Boundaries.StartRowBoundIndex; row <= Boundaries.EndRowBoundIndex; row++)
                {
                    this[row, columnIndex] = value;
                }
            }
            OnSelectionChanged();
        }

        /// <summary>
        /// Delegates to Set or SetBlock, and those raise SelectionChanged, so the event fires once
        /// without this method raising it itself.
        /// </summary>
        public void SetAll(bool value, bool includeBoundary)
        {
            if (IsAllElementsBoundary(includeBoundary))
            {
                Set(0, Size - 1, value);
            }
            else /* if (!IsAllElementsBoundary) */
            {
                SetBlock(Boundaries.StartRowBoundIndex, Boundaries.StartColumnBoundIndex,
                         Boundaries.EndRowBoundIndex, Boundaries.EndColumnBoundIndex, value);
            }
        }

        /// <summary>
        /// Writes each listed flat index in order; a duplicate index is simply written again with
        /// the same value, and SelectionChanged is raised once at the end.
        /// </summary>
        public void Set(IntegerVector indexes, bool value)
        {
            for (int i = 0; i < indexes.Length; i++)
            {
                this[indexes[i]] = value;
            }
            OnSelectionChanged();
        }

        /// <summary>
        /// This method and the Select and Deselect methods that follow only forward to a Set method
        /// with true or false, so each raises SelectionChanged exactly once.
        /// </summary>
        public void Select(int index0, int index1)
        {
            Set(index0, index1, true);
        }

        /// <summary>
        /// Unlike the five-argument SelectBlock, this one does not clear the wells outside the
        /// block first.
        /// </summary>
        public void SelectBlock(int row0, int column0, int row1, int column1)
        {
            SetBlock(row0, column0, row1, column1, true);
        }

        public void SelectRow(int rowIndex, bool includeBoundary)
        {
            SetRow(rowIndex, true, includeBoundary);
        }

        public void SelectColumn(int columnIndex, bool includeBoundary)
        {
            SetColumn(columnIndex, true, includeBoundary);
        }

        public void SelectAll(bool includeBoundary)
        {
            SetAll(true, includeBoundary);
        }

        public void Select(IntegerVector indexes)
        {
            Set(indexes, true);
        }

        public void Deselect(int index0, int index1)
        {
            Set(index0, index1, false);
        }

        public void DeselectBlock(int row0, int column0, int row1, int column1)
        {
            SetBlock(row0, column0, row1, column1, false);
        }

        public void DeselectRow(int rowIndex, bool includeBoundary)
        {
            SetRow(rowIndex, false, includeBoundary);
        }

        public void DeselectColumn(int columnIndex, bool includeBoundary)
        {
            SetColumn(columnIndex, false, includeBoundary);
        }

        public void DeselectAll(bool includeBoundary)
        {
            SetAll(false, includeBoundary);
        }
        public void Deselect(IntegerVector indexes)
        {
            Set(indexes, false);
        }

        #endregion operation methods 



        #region predicate methods 

        public void BlockSelectionMouseHandler(int row0, int col0, int row1, int col1, bool isContiguous, bool isSelecting)
        {
            AssertOps.IsTrue(row0 >= 0);
            AssertOps.IsTrue(col0 >= 0);
            AssertOps.IsTrue(row1 >= 0);
            AssertOps.IsTrue(col1 >= 0);
            int minCol = System.Math.Min(col0, col1);
            int maxCol = System.Math.Max(col0, col1);
            int minRow = System.Math.Min(row0, row1);
            int maxRow = System.Math.Max(row0, row1);

            throw new NotSupportedException();
        }
        #endregion predicate methods 
        #endregion Interface and code for ShallowPlateSelectionModel 



        #region IXmlSerializable interface implementation

        /// <summary>
        /// Writes one Selected element per well in flat index order, followed by the Boundaries
        /// element.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // Write properties
            for (int i = 0; i < ElementCount; i++)
            {
                // Each flag is written with bool.ToString, giving "True" or "False", which
                // Convert.ToBoolean in ReadXml parses back.
                writer.WriteStartElement("Selected");
                writer.WriteAttributeString("value", IsSelected(i).ToString());
                writer.WriteEndElement();
            }

            // Written after all Selected elements; ReadXml expects it in this position.
            writer.WriteStartElement("Boundaries");
            writer.WriteAttributeString("StartColumnBoundIndex", Boundaries.StartColumnBoundIndex.ToString());
            writer.WriteAttributeString("StartRowBoundIndex", Boundaries.StartRowBoundIndex.ToString());
            writer.WriteAttributeString("EndColumnBoundIndex", Boundaries.EndColumnBoundIndex.ToString());
            writer.WriteAttributeString("EndRowBoundIndex", Boundaries.EndRowBoundIndex.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// The number of Selected elements read equals the current ElementCount, so the grid must
        /// already have its final size. The flags are written through the indexer and do not raise
        /// SelectionChanged.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Read property values.

            for (int i = 0; i < ElementCount; i++)
            {
                // Advance the reader to the start element.
                reader.Read();

                // Call ReadXml for your custom fields.
                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Selected")
                {
                    // A node that is not a Selected element is skipped, but it still counts as one
                    // of the ElementCount steps.
                    this[i] = System.Convert.ToBoolean(reader["value"]);
                }
            }

            // Advance the reader just past the end element.
            reader.Read();
            
            // Next is the Boundaries element
            ShallowPlateBoundary tmp = new ShallowPlateBoundary();
            // Reads the four attributes with int.Parse, which throws if an attribute is missing or
            // is not a number.
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Boundaries")
            {
                // Call ReadXml for your custom fields.
                tmp.StartColumnBoundIndex = int.Parse(reader["StartColumnBoundIndex"]);
                tmp.StartRowBoundIndex = int.Parse(reader["StartRowBoundIndex"]);
                tmp.EndColumnBoundIndex = int.Parse(reader["EndColumnBoundIndex"]);
                tmp.EndRowBoundIndex = int.Parse(reader["EndRowBoundIndex"]);
            }
            else
            {
                // Fill with defaults
                tmp.StartColumnBoundIndex = 0;
                // Without a Boundaries element, the boundary covers the whole grid, so
                // IsAllElementsBoundary then treats bounded calls as whole-grid ones.
                tmp.StartRowBoundIndex = 0;
                tmp.EndColumnBoundIndex = Width - 1;
                tmp.EndRowBoundIndex = Height - 1;
            }

            // Assigned through the property, so BoundariesChanged is raised once after reading.
            this.Boundaries = tmp;
        }

        #endregion IXmlSerializable interface implementation


        #region private/internal methods 
        /// <summary>
        /// True when includeBoundary is false or when the boundary spans the whole grid; for a 12
        /// by 8 grid, that means rows 0 to 7 and columns 0 to 11. Callers then take the whole-grid
        /// path, which reaches the same wells as the bounded one would.
        /// </summary>
        private bool IsAllElementsBoundary(bool includeBoundary)
        {
            return (!includeBoundary || (Boundaries.StartRowBoundIndex == 0 &&
                                         Boundaries.StartColumnBoundIndex == 0 &&
                                         Boundaries.EndRowBoundIndex == (Height - 1) &&
                                         Boundaries.EndColumnBoundIndex == (Width - 1)));
        }
        #endregion private internal methods 

        #region IDefaultsInitializable 

        /// <summary>
        /// Passes a generator that makes every new well unselected.
        /// </summary>
        public ShallowPlateSelectionModel()
            : base(defaultGenerateAction) 
        {
        }

        private static readonly GenerateAction<bool> defaultGenerateAction =
            () => false
        ;

        #endregion IDefaultsInitializable 

        #region commonly used static values

        /// <summary>
        /// Creates a model through the constructor and then calls InitializeDefault with another
        /// all-false generator.
        /// </summary>
        public static readonly GenerateAction<ShallowPlateSelectionModel> DefaultGenerateAction = 
            () =>
                {
                    ShallowPlateSelectionModel new_shallow_plate_model = new ShallowPlateSelectionModel();
                    GenerateAction<bool> generate_element = () => false;
                    new_shallow_plate_model.InitializeDefault(generate_element);
                    return new_shallow_plate_model;
                }
        ;

        #endregion commonly used static values 
    }

}
