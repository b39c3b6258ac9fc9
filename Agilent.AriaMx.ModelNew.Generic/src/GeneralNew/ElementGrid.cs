/*
 * Keeps the cells of a two-dimensional grid in the inherited flat list in row-major order, so cell
 * (row, column) sits at row * Width + column and ElementCount equals Width * Height after each
 * resize. Width, Height and the SetDimensions methods resize the list through helpers that insert
 * generated elements or remove existing ones while ValueIsAdjusting is true. The helpers record
 * one added or removed event per cell, and only afterwards is the batch fired, followed by a
 * single GridSizeChangedEventArgs. Changes to single cells are tracked as a bounding rectangle
 * that is reported when adjusting ends. Width and Height also travel as attributes of a Grid XML
 * element and as columnar property keys.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    public class ElementGrid<TElement> : 
        ElementCollection<TElement>, IElementGrid<TElement>
    {
        #region Private data members

        /// <summary>
        /// Number of columns, i.e. the length of each row in the flat list; it is only updated
        /// after the list has been reshaped, so the resize helpers still see the old width while
        /// they work.
        /// </summary>
        private int m_width;
        /// <summary>
        /// Number of rows; together with m_width it fixes ElementCount, which every resize asserts
        /// equals their product.
        /// </summary>
        private int m_height;
        /// <summary>
        /// Inclusive bounding rectangle of cells changed since the last reset; MaxValue minimums
        /// and MinValue maximums mean nothing has been recorded, so the first change sets all four.
        /// </summary>
        private int m_minRowIndexChanged, m_minColIndexChanged, m_maxRowIndexChanged, m_maxColIndexChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts as an empty 0 x 0 grid with no tracked changes.
        /// </summary>
        public ElementGrid()
            : base()
        {
            Initialize();
        }

        /// <summary>
        /// The generate action supplies every element inserted when the grid grows wider or taller.
        /// </summary>
        public ElementGrid(GenerateAction<TElement> generateElementAction)
            : base(generateElementAction)
        {
            Initialize();
        }

        #endregion

        #region IElementGrid<TElement> Members

        public int Width
        {
            get { return m_width; }
            // Assigning resizes the list at once, adding or removing whole columns, rather than
            // only storing the number.
            set { SetWidth(value); }
        }

        public int Height
        {
            get { return m_height; }
            // Assigning resizes the list by appending or removing whole rows at its end.
            set { SetHeight(value); }
        }

        public int ColumnCount
        {
            get { return Width; }
        }

        public int RowCount
        {
            get { return Height; }
        }

        /// <summary>
        /// Maps a (row, column) pair onto the flat inherited indexer after range checks; in a grid
        /// 3 wide, [2, 1] reads flat index 2 * 3 + 1 = 7.
        /// </summary>
        public TElement this[int rowIndex, int columnIndex]
        {
            get
            {
                // Both indexes are checked against the current size, so on a grid with zero width
                // or height every call fails the range assertion.
                AssertOps.AssertArgumentInRange(columnIndex, 0, m_width - 1);
                AssertOps.AssertArgumentInRange(rowIndex, 0, m_height - 1);
                int index = rowIndex * this.Width + columnIndex;
                return this[index];
            }
            set
            {
                AssertOps.AssertArgumentInRange(columnIndex, 0, m_width - 1);
                AssertOps.AssertArgumentInRange(rowIndex, 0, m_height - 1);
                int index = rowIndex * this.Width + columnIndex;
                this[index] = value;
            }
        }

        #endregion

        #region Protected and privates methods

        private void Initialize()
        {
            m_width = 0;
            m_height = 0;

            ResetElementChangeTracking();
        }

        /// <summary>
        /// Only the minimum row is tested, because RecordElementChange moves all four bounds
        /// together.
        /// </summary>
        protected override bool HaveChangeTrackedChanges()
        {
            return m_minRowIndexChanged != int.MaxValue;
        }

        protected override void ResetElementChangeTracking()
        {
            m_minRowIndexChanged = int.MaxValue;
            m_minColIndexChanged = int.MaxValue;
            m_maxRowIndexChanged = int.MinValue;
            m_maxColIndexChanged = int.MinValue;
        }

        /// <summary>
        /// Widens the tracked rectangle to include the changed cell; changes at flat indexes 1 and
        /// 7 in a grid 3 wide give rows 0 to 2 and columns 1 to 1.
        /// </summary>
        protected override void RecordElementChange(int index)
        {
            // Row and column come from the current Width, so the same flat index maps to a
            // different cell once the width has changed.
            int rowIndex = GetRowIndex(index);
            int colIndex = GetColumnIndex(index);

            m_minRowIndexChanged = System.Math.Min(m_minRowIndexChanged, rowIndex);
            m_minColIndexChanged = System.Math.Min(m_minColIndexChanged, colIndex);
            m_maxRowIndexChanged = System.Math.Max(m_maxRowIndexChanged, rowIndex);
            m_maxColIndexChanged = System.Math.Max(m_maxColIndexChanged, colIndex);
        }

        /// <summary>
        /// Hands listeners the rectangle accumulated by RecordElementChange; if nothing was
        /// recorded, the MaxValue and MinValue sentinels are passed through unchanged.
        /// </summary>
        protected override ElementChangedEventArgs createEndAdjustingEventArgs()
        {
            return
                new GridEndAdjustingEventArgs(m_minRowIndexChanged, m_minColIndexChanged,
                                              m_maxRowIndexChanged, m_maxColIndexChanged);
        }

        /// <summary>
        /// Integer division gives the row; a width of zero makes this throw DivideByZeroException,
        /// and the same holds for GetColumnIndex.
        /// </summary>
        public static int GetRowIndex(int index, int width)
        {            
            return index / width;
        }

        public static int GetColumnIndex(int index, int width)
        {
            // The remainder gives the column, e.g. index 7 with width 3 is column 1 of row 2.
            return index % width;
        }

        public int GetRowIndex(int index)
        {
            return GetRowIndex(index, this.Width);
        }

        public int GetColumnIndex(int index)
        {
            return GetColumnIndex(index, this.Width);
        }

        /// <summary>
        /// Inverse of GetRowIndex and GetColumnIndex, with no range check.
        /// </summary>
        public int GetIndex(int rowIndex, int columnIndex)
        {
            return rowIndex * Width + columnIndex;
        }

        /// <summary>
        /// Thread safety:  Note "this" is never locked, as this function only invoked from SetXX
        /// </summary>
        private void InsertAtHelper(int index, TElement element)
        {
            // Listening starts before the element enters the list at the given index.
            StartListeningToElement(element, index);
            list.Insert(index, element);
        }

        /// <summary>
        /// Thread safety:  Note "this" is never locked, as this function only invoked from SetXX
        /// </summary>
        private void RemoveAtHelper(int index)
        {
            // Listening is stopped by index, so it must happen before RemoveAt shifts the
            // following elements down.
            StopListeningToElement(index);
            list.RemoveAt(index);
        }

        /// <summary>
        /// Adds or removes columns at the right-hand end of every row, walking rows top to bottom
        /// and offsetting each index by the cells already inserted into or removed from the rows
        /// above.
        /// </summary>
        private void SetWidthHelperWithPreserveStructure(int newWidth, List<ItemEventArgs<TElement>> eventArgsList)
        {
            int oldWidth = m_width;
            int deltaWidth = newWidth - oldWidth;

            if (newWidth == oldWidth)
                return;

            ValueIsAdjusting = true;
            int count = -deltaWidth;
            for (int i = 0; i < this.Height; i++)
            {
                // End of row i in the old layout; each row above it has already changed by
                // deltaWidth cells.
                int boundary = (i + 1) * oldWidth;
                if (deltaWidth > 0)
                {
                    // Shifts the old row end by the deltaWidth cells added to each of the i rows
                    // above; with old width 2 and deltaWidth 1, row 1 gets its new cell at 4 + 1 =
                    // 5. Repeated inserts at one index push earlier new cells right, so all of
                    // them end up at the row's end.
                    int endIndex = boundary + deltaWidth * i;
                    for (int j = 0; j < deltaWidth; j++)
                    {
                        TElement elementObj = generateElementAction();
                        InsertAtHelper(endIndex, elementObj);
                        eventArgsList.Add(new ItemAddedEventArgs<TElement>(this, endIndex, elementObj, ValueIsAdjusting));
                    }
                }
                else
                {
                    // Start of the trailing count cells of row i after count cells were removed
                    // from each row above; with old width 3 and count 1, row 0 loses index 2 and
                    // row 1 loses 6 - 2 = 4. Removing at the same index count times takes the
                    // whole tail.
                    int startIndex = boundary - count * (i + 1);
                    for (int k = 0; k < count; k++)
                    {
                        TElement elementObj = this[startIndex];
                        RemoveAtHelper(startIndex);
                        eventArgsList.Add(new ItemRemovedEventArgs<TElement>(this, startIndex, elementObj, ValueIsAdjusting));
                    }
                }
            }
            // Width is committed only after this check that exactly |deltaWidth| cells per row
            // were inserted or removed.
            AssertOps.AssertEqualEa(newWidth * Height, ElementCount);
            m_width = newWidth;
            ValueIsAdjusting = false;
        }

        /// <summary>
        /// Makes the same column change as the preserve-structure helper, but walks rows bottom up,
        /// so indexes of rows not yet visited never move and need no offset.
        /// </summary>
        private void SetWidthHelper(int newWidth, List<ItemEventArgs<TElement>> eventArgsList)
        {
            int oldWidth = m_width;
            int deltaWidth = newWidth - oldWidth;
            if (newWidth == oldWidth)
                return;

            ValueIsAdjusting = true;

            // Adjust elements list.
            int startIndex = 0;
            for (int i = Height - 1; i >= 0; i--)
            {
                int row = i * oldWidth;
                if (deltaWidth > 0)
                {
                    // First index past the end of row i in the old layout; each insert here pushes
                    // the previous new cell right, keeping all new cells at the row's end.
                    startIndex = row + oldWidth;
                    for (int j = 0; j < deltaWidth; j++)
                    {
                        int index = startIndex;
                        TElement elementObj = generateElementAction();
                        InsertAtHelper(index, elementObj);
                        eventArgsList.Add(new ItemAddedEventArgs<TElement>(this, index, elementObj, ValueIsAdjusting));
                    }
                }
                else if (deltaWidth < 0)
                {
                    int cnt = -deltaWidth;
                    // Last cell of row i; counting down from it removes the trailing cnt columns
                    // without moving the indexes still to be visited.
                    startIndex = row + oldWidth - 1;
                    for (int j = 0; j < cnt; j++)
                    {
                        int index = startIndex - j;
                        TElement elementObj = this[index];
                        RemoveAtHelper(index);
                        eventArgsList.Add(new ItemRemovedEventArgs<TElement>(this, index, elementObj, ValueIsAdjusting));
                    }
                }
            }
            AssertOps.AssertEqualEa(newWidth * Height, ElementCount);
            m_width = newWidth;
            ValueIsAdjusting = false;
        }

        /// <summary>
        /// Collects one event per cell added or removed, checks their count, fires them as a batch
        /// and then announces the size change with zero offsets.
        /// </summary>
        public void SetWidth(int newWidth)
        {
            int oldWidth = m_width;
            int oldHeight = Height;
            if (newWidth == oldWidth)
                return;
            // One event per row for each column of change, e.g. width 4 to 2 with 3 rows gives 6
            // removal events.
            int maxEventCardinality = System.Math.Abs(newWidth - oldWidth) * oldHeight;
            List<ItemEventArgs<TElement>> elementArgsList = new List<ItemEventArgs<TElement>>(maxEventCardinality);

            SetWidthHelper(newWidth, elementArgsList);

            AssertOps.AssertEqualEa(maxEventCardinality, elementArgsList.Count);
            // Item events are fired before the size-changed event.
            FireAccumulatedCollectionEvents(elementArgsList);
            OnElementChanged(new GridSizeChangedEventArgs(oldWidth, oldHeight, newWidth, oldHeight, 0, 0),
                             elementCountChangedEventArgs);
        }

        /// <summary>
        /// Same as SetWidth but uses the top-down helper, so item events are produced starting from
        /// the first row.
        /// </summary>
        public void SetWidthWithPreserveStructure(int newWidth)
        {
            int oldWidth = m_width;
            int oldHeight = Height;
            if (newWidth == oldWidth)
                return;
            int maxEventCardinality = System.Math.Abs(newWidth - oldWidth) * oldHeight;
            List<ItemEventArgs<TElement>> elementArgsList = new List<ItemEventArgs<TElement>>(maxEventCardinality);

            SetWidthHelperWithPreserveStructure(newWidth, elementArgsList);

            AssertOps.AssertEqualEa(maxEventCardinality, elementArgsList.Count);
            FireAccumulatedCollectionEvents(elementArgsList);
            OnElementChanged(new GridSizeChangedEventArgs(oldWidth, oldHeight, newWidth, oldHeight, 0, 0),
                             elementCountChangedEventArgs);
        }

        /// <summary>
        /// Rows are added or removed only at the tail of the flat list, since in row-major order
        /// the last row occupies the tail.
        /// </summary>
        private void SetHeightHelper(int newHeight, List<ItemEventArgs<TElement>> eventArgsList)
        {
            int oldWidth = m_width;
            int oldHeight = m_height;
            if (newHeight == oldHeight)
                return;

            ValueIsAdjusting = true;

            // Adjust elements list.            
            int deltaHeight = newHeight - oldHeight;
            int deltaWidth = oldWidth;
            // Number of cells to add, or minus the number to remove; width 3 with height 2 to 4
            // gives 6 appends at indexes 6 to 11.
            int count = deltaHeight * deltaWidth;

            if (oldHeight < newHeight)
            {
                for (int i = 0; i < count; i++)
                {
                    int index = ElementCount;
                    TElement elementObj = generateElementAction();
                    InsertAtHelper(index, elementObj);
                    eventArgsList.Add(new ItemAddedEventArgs<TElement>(this, index, elementObj, ValueIsAdjusting));
                }
            }
            else if (oldHeight > newHeight)
            {
                int n = -count;
                for (int i = 0; i < n; i++)
                {
                    // The current last element each time, so whole rows disappear from the bottom
                    // up.
                    int index = ElementCount - 1;
                    TElement elementObj = this[index];
                    RemoveAtHelper(index);
                    eventArgsList.Add(new ItemRemovedEventArgs<TElement>(this, index, elementObj, ValueIsAdjusting));
                }
            }
            AssertOps.AssertEqualEa(oldWidth * newHeight, ElementCount);
            // Height is committed only after the check that the list holds oldWidth * newHeight
            // elements.
            m_height = newHeight;

            ValueIsAdjusting = false;
        }

        public void SetHeight(int newHeight)
        {
            int oldWidth = m_width;
            int oldHeight = m_height;
            if (newHeight == oldHeight)
                return;
            // E.g. height 5 to 2 with width 4 gives 12 removal events.
            int maxAccumulatedEventCardinality = System.Math.Abs(newHeight - oldHeight) * oldWidth;
            List<ItemEventArgs<TElement>> eventArgsList = new List<ItemEventArgs<TElement>>(maxAccumulatedEventCardinality);

            SetHeightHelper(newHeight, eventArgsList);

            AssertOps.AssertEqualEa(maxAccumulatedEventCardinality, eventArgsList.Count);
            FireAccumulatedCollectionEvents(eventArgsList);
            // Width is passed as both old and new size because only the rows changed.
            OnElementChanged(new GridSizeChangedEventArgs(oldWidth, oldHeight, oldWidth, newHeight, 0, 0),
                             elementCountChangedEventArgs);
        }

        /// <summary>
        /// Width is changed before height. The expected event count is the width change over the
        /// old rows plus the height change over the new columns, which is what the helpers emit.
        /// </summary>
        public void SetDimensions(int newWidth, int newHeight)
        {
            int oldWidth = m_width;
            int oldHeight = m_height;
            if (newWidth == oldWidth && newHeight == oldHeight)
                return;
            int oldTotalCount = oldWidth * oldHeight;
            int newTotalCount = newWidth * newHeight;
            // For example 2 wide by 3 high to 4 by 1 expects 2 * 3 + 2 * 4 = 14 events.
            int maxAccumulatedEventCardinality = System.Math.Abs(newWidth - oldWidth) * oldHeight + System.Math.Abs(newHeight - oldHeight) * newWidth;
            List<ItemEventArgs<TElement>> eventArgsList = new List<ItemEventArgs<TElement>>(maxAccumulatedEventCardinality);

            // SetHeightHelper reads m_width, which SetWidthHelper has already set to newWidth, so
            // this order is what makes the row count use the new width.
            SetWidthHelper(newWidth, eventArgsList);
            SetHeightHelper(newHeight, eventArgsList);

            AssertOps.AssertEqualEa(newWidth, Width);
            AssertOps.AssertEqualEa(newHeight, Height);
            AssertOps.AssertEqualEa(maxAccumulatedEventCardinality, eventArgsList.Count);
            FireAccumulatedCollectionEvents(eventArgsList);
            OnElementChanged(new GridSizeChangedEventArgs(oldWidth, oldHeight, newWidth, newHeight, 0, 0),
                             elementCountChangedEventArgs);
        }

        /// <summary>
        /// Same as SetDimensions but changes the width through the top-down preserve-structure
        /// helper; the expected event count is computed the same way.
        /// </summary>
        public void SetDimensionsWithPreserveStucture(int newWidth, int newHeight)
        {
            int oldWidth = m_width;
            int oldHeight = m_height;
            if (newWidth == oldWidth && newHeight == oldHeight)
                return;
            int oldTotalCount = oldWidth * oldHeight;
            int newTotalCount = newWidth * newHeight;
            int maxAccumulatedEventCardinality = System.Math.Abs(newWidth - oldWidth) * oldHeight + System.Math.Abs(newHeight - oldHeight) * newWidth;
            List<ItemEventArgs<TElement>> eventArgsList = new List<ItemEventArgs<TElement>>(maxAccumulatedEventCardinality);

            SetWidthHelperWithPreserveStructure(newWidth, eventArgsList);
            SetHeightHelper(newHeight, eventArgsList);

            AssertOps.AssertEqualEa(newWidth, Width);
            AssertOps.AssertEqualEa(newHeight, Height);
            AssertOps.AssertEqualEa(maxAccumulatedEventCardinality, eventArgsList.Count);
            FireAccumulatedCollectionEvents(eventArgsList);
            OnElementChanged(new GridSizeChangedEventArgs(oldWidth, oldHeight, newWidth, newHeight, 0, 0),
                             elementCountChangedEventArgs);
        }

        /// <summary>
        /// Crops the grid to a newWidth by newHeight window whose top-left cell is row
        /// startHeightIndex, column startWidthIndex, keeping the window's elements in their
        /// relative positions.
        /// </summary>
        public void ShrinkDimensionsWithPreserveStucture(int newWidth, int newHeight, int startWidthIndex, int startHeightIndex)
        {
            // A window anchored at the origin keeps the leading rows and columns, which the
            // ordinary resize already does, so that path is reused; it also accepts sizes larger
            // than the current grid.
            if (startWidthIndex == 0 && startHeightIndex == 0)
            {
                SetDimensionsWithPreserveStucture(newWidth, newHeight);
                return;
            }

            int oldWidth = m_width;
            int oldHeight = m_height;
            // The window must fit inside the current grid; a 4 by 3 grid allows newWidth +
            // startWidthIndex up to 4 and newHeight + startHeightIndex up to 3.
            if (oldWidth < newWidth + startWidthIndex || oldHeight < newHeight + startHeightIndex)
            {
                throw new Exception("The new width or height cannot greater than current width or height");
            }

            int oldTotalCount = oldWidth * oldHeight;
            int newTotalCount = newWidth * newHeight;
            // Used only as the initial capacity; the list ends with one removal per old cell plus
            // one addition per kept cell, and no count is asserted here.
            int maxAccumulatedEventCardinality = System.Math.Abs(newTotalCount - oldTotalCount);
            List<ItemEventArgs<TElement>> eventArgsList = new List<ItemEventArgs<TElement>>(maxAccumulatedEventCardinality);

            // Snapshot of the old grid by (row, column), taken before any removal so the window
            // can still be read.
            TElement[,] tmpHolder = new TElement[oldHeight, oldWidth];
            int row, column, index;
            for (index = 0; index < list.Count; index++)
            {
                row = index / m_width;
                column = index % m_width;
                tmpHolder[row, column] = list[index];
            }
         
            List<TElement> saveList = new List<TElement>();
            // Kept elements are gathered row-major, matching their layout in the cropped grid; a 4
            // by 3 grid cropped to 2 by 2 at column 1, row 1 keeps old flat indexes 5, 6, 9 and
            // 10.
            for (int i = startHeightIndex; i < startHeightIndex + newHeight; i++)
            {
                for (int j = startWidthIndex; j < startWidthIndex + newWidth; j++)
                {
                    saveList.Add(tmpHolder[i, j]);                  
                }
            }
            // Adjust elements list.     
            ValueIsAdjusting = true;
            // All old elements are removed from the end backwards, so each event index is valid at
            // the moment of its removal and listening stops on every one.
            for (int i = oldTotalCount - 1; i >= 0; i--)
            {
                TElement elementObj = this[i];
                RemoveAtHelper(i);
                eventArgsList.Add(new ItemRemovedEventArgs<TElement>(this, i, elementObj, ValueIsAdjusting));
            }

            // add new element
            for (int i = 0; i < newTotalCount; i++)
            {               
                // Each kept element is reinserted at its new flat index, so it is listened to
                // again and reported as an addition.
                TElement curElement = saveList[i];
                InsertAtHelper(i, curElement);
                eventArgsList.Add(new ItemAddedEventArgs<TElement>(this, i, curElement, ValueIsAdjusting));                
            }
            tmpHolder = null;
            saveList = null;
            AssertOps.AssertEqualEa(newHeight * newWidth, ElementCount);
            // Both dimensions are committed together only after the list holds exactly newHeight *
            // newWidth elements.
            m_height = newHeight;
            m_width = newWidth;

            ValueIsAdjusting = false;


            AssertOps.AssertEqualEa(newWidth, Width);
            AssertOps.AssertEqualEa(newHeight, Height);
            FireAccumulatedCollectionEvents(eventArgsList);
            // Unlike the other resizes, the size-changed event carries the window's start offsets
            // instead of zeros.
            OnElementChanged(new GridSizeChangedEventArgs(oldWidth, oldHeight, newWidth, newHeight, startWidthIndex, startHeightIndex),
                             elementCountChangedEventArgs);
        }

        /// <summary>
        /// Shared ChangeAction that sets every cell of a boolean grid to false through the flat
        /// indexer; r_changeListElementsToTrue does the same with true.
        /// </summary>
        public static readonly ChangeAction<ElementGrid<bool>> r_changeListElementsToFalse =
            delegate(ElementGrid<bool> list)
            {
                for (int i = 0; i < list.ElementCount; i++)
                    list[i] = false;
            };

        public static readonly ChangeAction<ElementGrid<bool>> r_changeListElementsToTrue =
            delegate(ElementGrid<bool> list)
            {
                for (int i = 0; i < list.ElementCount; i++)
                    list[i] = true;
            };

        #endregion

        #region IElementGrid Members

        /// <summary>
        /// Names for the width, height, row and column values in the columnar data below.
        /// </summary>
        public static string WIDTH_KEY = "Width";
        public static string HEIGHT_KEY = "Height";

        public static string ROW_KEY = "Row";
        public static string COLUMN_KEY = "Column";

        /// <summary>
        /// One key group: the inherited size and adjusting keys followed by this grid's width and
        /// height; a new array is built on each read.
        /// </summary>
        public static string[][] ElementGridAllPropertyKeys
        {
            get
            {
                return new[]
                            {
                                new[] 
                                    { 
                                        SIZE_KEY, VALUE_IS_ADJUSTING_KEY,
                                        WIDTH_KEY, HEIGHT_KEY
                                     }
                            };
            }
        }

        public override string[][] AllPropertyKeys
        {
            get { return ElementGridAllPropertyKeys; }
        }

        /// <summary>
        /// Per-element keys: row and column derived from the flat index, then the inherited index
        /// and element keys.
        /// </summary>
        public static string[][] ElementGridAllCollectionKeys
        {
            get
            {
                return new[]
                            {
                                new[] 
                                    { 
                                        ROW_KEY,
                                        COLUMN_KEY,
                                        INDEX_KEY,
                                        ELEMENT_KEY
                                    }
                            };
            }
        }

        public override string[][] AllCollectionKeys
        {
            get { return ElementGridAllCollectionKeys; }
        }

        /// <summary>
        /// Width and height are answered here and any other key falls through to the base; a null
        /// key throws on the Equals call.
        /// </summary>
        public override object GetColumnarDataForPropertyKey(string key)
        {
            if (key.Equals(WIDTH_KEY))
                return Width;

            if (key.Equals(HEIGHT_KEY))
                return Height;

            return base.GetColumnarDataForPropertyKey(key);
        }

        public override object[] GetColumnarDataForCollectionKey(int index, string key,
            int[] indexes, string[][] allPropertyKeys, string[][] allCollectionKeys, int depthIndex)
        {
            // Computed from the flat index with the current width, e.g. index 5 in a grid 4 wide
            // yields row 1 and column 1.
            if (key.Equals(ROW_KEY))
            {
                int rowIndex = GetRowIndex(index);
                return new object[] { rowIndex };
            }

            if (key.Equals(COLUMN_KEY))
            {
                int colIndex = GetColumnIndex(index);
                return new object[] { colIndex };
            }

            return base.GetColumnarDataForCollectionKey(index, key, 
                indexes, allPropertyKeys, allCollectionKeys, depthIndex);
        }

        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Returning null is the usual IXmlSerializable convention for supplying no schema.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            reader.Read(); // Read xml declaration
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Grid")
            {
                try
                {
                    // Assigning the properties resizes the grid, width first over the current rows
                    // and then height over the new width; a missing attribute reads as null, which
                    // Convert.ToInt32 turns into 0.
                    Width = Convert.ToInt32(reader["Width"]);
                    Height = Convert.ToInt32(reader["Height"]);
                }
                catch (Exception e)
                {
                    // A bad value is only logged and reading goes on into the base content; if
                    // Width fails, Height is not applied.
                    Agilent.AriaMx.Util.Logger.Log("Error reading Grid attributes - " + e.Message);
                }

                // Runs only when the content starts with a Grid element; otherwise only the
                // trailing Read happens.
                base.ReadXml(reader);
            }
            reader.Read();                
        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes the Grid element with the width and height attributes that ReadXml reads
            // back, wrapped around the base content.
            writer.WriteStartElement("Grid");
            writer.WriteAttributeString("Width", Width.ToString());
            writer.WriteAttributeString("Height", Height.ToString());
            base.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion
    }
}
