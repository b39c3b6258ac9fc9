/*
 * Holds the layout of one text report screen and moves it to and from XML. The state is a set of
 * hidden column keys, the visible column headers with their positions, column orders per
 * AnalysisTerm and for the summary, the sort settings, a chart flag, a screen name and the
 * selected result rows. Callers change it through Update, SetDefault, UpdateInvisibleList and the
 * order setters, and read it back through IsVisible and the Get methods. WriteXml writes one fixed
 * element sequence that ReadXml walks node by node. ReadScreenSettingsData loads the same layout
 * from an XDocument by element name. Both readers add to the hidden-column and column-order lists
 * already held rather than clearing them first.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Xml;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.Model.Analysis;





    public class TextReportScreenSettings : IXmlSerializable, ICleanable
    {
        #region Properties
        /// <summary>
        /// Round-trips as the Visible attribute of the SummaryChartVisible element.
        /// </summary>
        public bool SummaryChartVisible { get; set; }
        /// <summary>
        /// Starts as "Replicate"; neither WriteXml nor either reader touches it, so this class does
        /// not persist it.
        /// </summary>
        public string SortColumnName
        {
            get
            {
                return sortColumnName;
            }
            set
            {
                sortColumnName = value;
            }
        }
        /// <summary>
        /// Neither reader merges into this list: each replaces it with headers sorted by Index, and
        /// UpdateSelectedColumnHeaderWithOrder edits it in place. It can be null until one of them
        /// assigns it.
        /// </summary>
        public List<ColumnHeaderDataItem> SelectedColumnHeaderWithOrder
        {
            get
            {
                return m_selectedColumnHeaderWithOrder;
            }
            set
            {
                m_selectedColumnHeaderWithOrder = value;
            }
        }
        /// <summary>
        /// Defaults to false and, like SortColumnName, is not written by WriteXml.
        /// </summary>
        public bool ColumnSortOrderAscending
        {
            get
            {
                return lastColumnSortOrderAscending;
            }
            set
            {
                lastColumnSortOrderAscending = value;
            }
        }
        /// <summary>
        /// Looks the column up by its PropertyField key, not its display name, so headers that
        /// share a key share visibility; a null hidden list counts every column as visible.
        /// </summary>
        public bool IsVisible(ColumnHeaderDataItem columnInfo)
        {
            if (invisibleColumnList == null)
            {
                return true;
            }
            else
            {
                return !invisibleColumnList.Contains(columnInfo.PropertyField);
            }
        }
        #endregion

        #region Fields
        private IExperimentService m_experimentService;
        /// <summary>
        /// Written as the ScreenName attribute of ScreenSettingsName; WriteXml calls ToString on
        /// it, so it must be set before writing.
        /// </summary>
        public string ScreenName { get; set; }
        public List<SelectedResultData> SelectedResultData { get; set; }
        /// <summary>
        /// Keys (PropertyField values) of hidden columns. Every method that adds here checks for
        /// duplicates first, except ReadXml, which appends each name it reads.
        /// </summary>
        private List<string> invisibleColumnList = new List<string>();
        private List<string> visibleColumnList = new List<string>();
        /// <summary>
        /// For each AnalysisTerm, a list of column names in which a name's list position is its
        /// order; GetMainReportColumnOrder returns that position and WriteXml writes it as Order.
        /// </summary>
        private Dictionary<AnalysisTerm, List<string>> mainReportColumnsOrder = new Dictionary<AnalysisTerm, List<string>>();
        /// <summary>
        /// Summary report column names where list position equals display order, the same scheme as
        /// mainReportColumnsOrder without a term key.
        /// </summary>
        private List<string> summaryReportColumnsOrder = new List<string>();
        private string sortColumnName = "Replicate";
        public List<ColumnHeaderDataItem> m_selectedColumnHeaderWithOrder;
        /// <summary>
        /// Replaced wholesale by UpdateTargetInfoColumnOrder and not written to XML.
        /// </summary>
        private List<string> TargetInfoColumnOrder = new List<string>();
        private bool lastColumnSortOrderAscending;
        #endregion

        #region Constructor
        public TextReportScreenSettings()
        {
            SelectedResultData = new List<SelectedResultData>();
            // The experiment service is resolved once through the global service locator, so the
            // locator must be configured before any instance is built, including one created only
            // to call ReadXml.
            m_experimentService = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IExperimentService>();
        }
        #endregion

        public void UpdateScreenSettingsObject(object screenSettingsObj)
        {
            // Only an object whose runtime type is exactly XmlDocument is loaded; anything else,
            // subclasses included, is ignored without error, and a null argument throws on
            // GetType.
            if (screenSettingsObj.GetType().Equals(typeof(System.Xml.XmlDocument)))
            {
                var screenSettingsData = screenSettingsObj as System.Xml.XmlDocument;
                // XmlNodeReader feeds the DOM document into LINQ to XML so that the name-based
                // ReadScreenSettingsData can parse it.
                var xDoc = System.Xml.Linq.XDocument.Load(new System.Xml.XmlNodeReader(screenSettingsData));
                ReadScreenSettingsData(xDoc);
            }
        }

        
        /// <summary>
        /// Shows or hides one column by key and keeps the two RQC minus-one columns, and the two
        /// RQC plus-one columns, in step, so toggling either member of a pair toggles both. For
        /// example, hiding RQC_Avg_Plus_1 puts both RQC_Avg_Plus_1 and RQC_Avg_Plus_1_Ct_SD in the
        /// hidden list, and showing RQC_Avg_Plus_1_Ct_SD later removes both. A column with an empty
        /// key is neither hidden nor shown.
        /// </summary>
        public void Update(ColumnHeaderDataItem columnInfo, bool visible)
        {
            if (string.IsNullOrEmpty(columnInfo.PropertyField))
            {
                return;
            }
            if (visible)
            {
                // Removing a key that is not hidden does nothing, so showing an already visible
                // column changes nothing.
                invisibleColumnList.Remove(columnInfo.PropertyField);
                if (columnInfo.PropertyField == "RQC_Avg_Minus_1")
                {
                    invisibleColumnList.Remove("RQC_Avg_Minus_1_Ct_SD");
                }
                if (columnInfo.PropertyField == "RQC_Avg_Minus_1_Ct_SD")
                {
                    invisibleColumnList.Remove("RQC_Avg_Minus_1");
                }
                if (columnInfo.PropertyField == "RQC_Avg_Plus_1")
                {
                    invisibleColumnList.Remove("RQC_Avg_Plus_1_Ct_SD");
                }
                if (columnInfo.PropertyField == "RQC_Avg_Plus_1_Ct_SD")
                {
                    invisibleColumnList.Remove("RQC_Avg_Plus_1");
                }
            }
            else
            {
                // The Contains checks keep each key in the hidden list at most once.
                if (!invisibleColumnList.Contains(columnInfo.PropertyField))
                {
                    invisibleColumnList.Add(columnInfo.PropertyField);
                }
                if (columnInfo.PropertyField == "RQC_Avg_Minus_1" && !invisibleColumnList.Contains("RQC_Avg_Minus_1_Ct_SD"))
                {
                    invisibleColumnList.Add("RQC_Avg_Minus_1_Ct_SD");
                }
                if (columnInfo.PropertyField == "RQC_Avg_Minus_1_Ct_SD" && !invisibleColumnList.Contains("RQC_Avg_Minus_1"))
                {
                    invisibleColumnList.Add("RQC_Avg_Minus_1");
                }
                if (columnInfo.PropertyField == "RQC_Avg_Plus_1" && !invisibleColumnList.Contains("RQC_Avg_Plus_1_Ct_SD"))
                {
                    invisibleColumnList.Add("RQC_Avg_Plus_1_Ct_SD");
                }
                if (columnInfo.PropertyField == "RQC_Avg_Plus_1_Ct_SD" && !invisibleColumnList.Contains("RQC_Avg_Plus_1"))
                {
                    invisibleColumnList.Add("RQC_Avg_Plus_1");
                }
            }
        }

        /// <summary>
        /// Rebuilds the hidden list from scratch using each column's ShowByDefault flag. Because
        /// Update pairs the RQC columns, each pair ends up hidden or shown as a whole according to
        /// whichever member comes later in the array.
        /// </summary>
        public void SetDefault(ColumnHeaderDataItem[] columnInfoList)
        {
            invisibleColumnList.Clear();
            foreach (var columnInfo in columnInfoList)
            {
                this.Update(columnInfo, columnInfo.ShowByDefault);
            }
        }

        public void ResetInvisibleColumnList()
        {
            invisibleColumnList.Clear();
        }

        /// <summary>
        /// Sets the header at position order for one term. An existing slot is overwritten;
        /// otherwise the header is inserted, which needs order to equal the list length, because
        /// List.Insert throws ArgumentOutOfRangeException past the end. A term not seen before gets
        /// a new list, so its first call must use order 0. Example: with [A, B], order 1 with C
        /// gives [A, C], then order 2 with D gives [A, C, D], while order 4 would throw.
        /// </summary>
        public void UpdateMainReportColumnOrder(AnalysisTerm term, int order, string header, bool replaceExisting)
        {
            if (mainReportColumnsOrder == null)
            {
                return;
            }

            if (mainReportColumnsOrder.ContainsKey(term))
            {
                var columnList = mainReportColumnsOrder[term];
                if (columnList.Count > order)
                {
                    columnList.RemoveAt(order);
                    columnList.Insert(order, header);
                }
                else
                {
                    columnList.Insert(order, header);
                }
            }
            else
            {
                var columnList = new List<string>();
                columnList.Insert(order, header);
                mainReportColumnsOrder.Add(term, columnList);
            }
        }

        /// <summary>
        /// Follows the same overwrite-or-insert rule as UpdateMainReportColumnOrder on the single
        /// summary list: an order below the count replaces, an order equal to it appends, anything
        /// larger throws.
        /// </summary>
        public void UpdateSummaryReportColumnOrder(int order, string header)
        {
            if (summaryReportColumnsOrder.Count > order)
            {
                summaryReportColumnsOrder.RemoveAt(order);
                summaryReportColumnsOrder.Insert(order, header);
            }
            else
            {
                summaryReportColumnsOrder.Insert(order, header);
            }
        }

        /// <summary>
        /// Resets one term's order to exactly the given array while other terms keep theirs. Each
        /// index i is inserted into a fresh list in sequence, so position i ends up holding
        /// columns[i].
        /// </summary>
        public void SetDefaulMainReportColumnsOrder(AnalysisTerm term, string[] columns)
        {
            if (mainReportColumnsOrder.ContainsKey(term))
            {
                mainReportColumnsOrder[term] = new List<string>();
            }
            else
            {
                mainReportColumnsOrder.Add(term, new List<string>());
            }
            for (int i = 0; i < columns.Length; i++)
            {
                UpdateMainReportColumnOrder(term, i, columns[i], false);
            }
        }

        /// <summary>
        /// Replaces the summary order with the given array; after Clear each insert at i lands at
        /// the end, so [X, Y] gives X at 0 and Y at 1.
        /// </summary>
        public void SetDefaultSummaryReportColumnsOrder(string[] columns)
        {
            summaryReportColumnsOrder.Clear();
            for (int i = 0; i < columns.Length; i++)
            {
                UpdateSummaryReportColumnOrder(i, columns[i]);
            }
        }

        /// <summary>
        /// Empties the previously held list before switching to the caller's list, so any reference
        /// obtained earlier from GetTargetInfoColumnOrder becomes empty. The caller's list is held
        /// by reference, so later edits to it show through here.
        /// </summary>
        public void UpdateTargetInfoColumnOrder(List<string> newColumnList)
        {
            TargetInfoColumnOrder.Clear();
            TargetInfoColumnOrder = newColumnList;
        }
        
        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<string> GetTargetInfoColumnOrder()
        {
            return TargetInfoColumnOrder;
        }

        /// <summary>
        /// Linear search for the zero-based position of a column name within one term's order;
        /// returns -1 when the term or the name is absent. string.Equals here is ordinal and
        /// case-sensitive.
        /// </summary>
        internal int GetMainReportColumnOrder(AnalysisTerm term, string column)
        {
            if (mainReportColumnsOrder.ContainsKey(term))
            {
                var columnList = mainReportColumnsOrder[term];
                for (int i = 0; i < columnList.Count; i++)
                {
                    if (string.Equals(columnList[i], column))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns -1 both for an unknown term and for a term whose list is empty, so a caller
        /// never receives 0.
        /// </summary>
        internal int GetMainReportColumnOrderCount(AnalysisTerm term)
        {
            if (mainReportColumnsOrder == null)
            {
                return -1;
            }
            if (mainReportColumnsOrder.ContainsKey(term))
            {
                var columnList = mainReportColumnsOrder[term];
                if (columnList.Count > 0)
                {
                    return columnList.Count;
                }
            }
            return -1;
        }

        /// <summary>
        /// Works in reverse of GetMainReportColumnOrder: it returns the name at a position, or null
        /// when the term is unknown or the index is at or past the end. A negative index throws
        /// from ElementAt.
        /// </summary>
        internal string GetMainReportColumnName(AnalysisTerm term, int index)
        {
            if (mainReportColumnsOrder.ContainsKey(term))
            {
                var columnList = mainReportColumnsOrder[term];
                if (columnList.Count > index)
                {
                    return columnList.ElementAt(index);
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the position of a column in the summary order by exact ordinal match, or -1 when
        /// absent.
        /// </summary>
        internal int GetSummaryReportColumnOrder(string column)
        {
            for (int i = 0; i < summaryReportColumnsOrder.Count; i++)
            {
                if (string.Equals(summaryReportColumnsOrder[i], column))
                {
                    return i;
                }
            }
            return -1;
        }

        #region ICleanable Members

        /// <summary>
        /// Empties the main and summary orders, the hidden list and the selected rows in place, so
        /// a hidden list handed out earlier by GetInvisibleList becomes empty too. The visible
        /// headers, the target-info order, the sort settings, the chart flag and the screen name
        /// are kept.
        /// </summary>
        public void CleanUp()
        {
            if (mainReportColumnsOrder != null)
            {
                mainReportColumnsOrder.Clear();
            }
            if (invisibleColumnList != null)
            {
                invisibleColumnList.Clear();
            }
            if (summaryReportColumnsOrder != null)
            {
                summaryReportColumnsOrder.Clear();
            }
            if (SelectedResultData != null)
            {
                SelectedResultData.Clear();
            }
        }

        #endregion
        public XmlSchema GetSchema()
        {
            // IXmlSerializable permits returning null here; the XML shape is fixed by WriteXml and
            // ReadXml instead.
            return null;
        }

        /// <summary>
        /// Finds elements by name anywhere in the document rather than by position, so child order
        /// does not matter here as it does for ReadXml. A missing root, ScreenSettingsName or
        /// SummaryChartVisible element, or any missing required attribute, throws
        /// NullReferenceException.
        /// </summary>
        public void ReadScreenSettingsData(System.Xml.Linq.XDocument xDoc)
        {
            var XmlRootElement = xDoc.Element("TextReportScreenSettings");
            this.ScreenName = XmlRootElement.Element("ScreenSettingsName").Attribute("ScreenName").Value;
            this.SummaryChartVisible = Convert.ToBoolean(XmlRootElement.Element("SummaryChartVisible").Attribute("Visible").Value);
            // Hidden names are merged into the current list, skipping ones already present.
            var invisColList = from c in xDoc.Descendants("InvisibleColumnName")
                               select new
                               {
                                   Name = c.Attribute("Name").Value
                               };
            foreach (var invisCol in invisColList)
            {
                if (!invisibleColumnList.Contains(invisCol.Name))
                {
                    invisibleColumnList.Add(invisCol.Name);
                }
            }
            // This first OrderBy sorts the Index attribute as text, so "10" comes before "2"; the
            // numeric OrderBy applied afterwards decides the final order.
            var visibleColumnInfo = from c in xDoc.Descendants("VisibleColumnName").OrderBy(c => c.Attribute("Index").Value)
                                    select new
                                    {
                                        Name = c.Attribute("Name").Value,
                                        PropertyField = c.Attribute("PropertyField").Value,
                                        Index = Convert.ToInt32(c.Attribute("Index").Value),
                                        IsFreeze = Convert.ToBoolean(c.Attribute("IsFreeze").Value)
                                    };
            // The visible headers are replaced, not merged; a document without VisibleColumnName
            // elements leaves an empty list.
            this.SelectedColumnHeaderWithOrder= visibleColumnInfo.AsEnumerable().OrderBy(c => c.Index).Select(c => new ColumnHeaderDataItem(c.Index, c.Name, c.PropertyField, c.IsFreeze)).ToList();
            

            // Each term's columns are inserted at their saved Order into any list already held for
            // that term. Into an empty list, orders must arrive as 0, 1, 2 and so on, as WriteXml
            // writes them; a gap or an Order past the end throws. An unknown term name makes
            // Enum.Parse throw.
            foreach (var mainRCol in xDoc.Descendants("AnalysisTerm"))
            {
                var at = (AnalysisTerm)Enum.Parse(typeof(AnalysisTerm), mainRCol.Attribute("Value").Value);
                if (!mainReportColumnsOrder.ContainsKey(at))
                {
                    mainReportColumnsOrder.Add(at, new List<string>());
                }
                var cList = from c in mainRCol.Descendants("MainReportColumn")
                            select new
                            {
                                Order = Convert.ToInt32(c.Attribute("Order").Value),
                                Column = c.Attribute("Column").Value
                            };
                foreach (var cl in cList)
                {
                    mainReportColumnsOrder[at].Insert(cl.Order, cl.Column);
                }
            }
            // Summary columns follow the same insert-at-Order rule and are merged into the
            // existing summary list.
            var sumRCList = from c in xDoc.Descendants("SummaryReportColumn")
                            select new
                            {
                                Order = Convert.ToInt32(c.Attribute("Order").Value),
                                Column = c.Attribute("Column").Value
                            };
            foreach (var src in sumRCList)
            {
                summaryReportColumnsOrder.Insert(src.Order, src.Column);
            }
            // Selected rows replace the current list entirely, each built from five required
            // attributes.
            this.SelectedResultData = xDoc.Descendants("SelectedRow").
                Select(c => new SelectedResultData() 
                { 
                    ResultDataRowItemHashCode = Convert.ToInt32(c.Attribute("HashCode").Value), 
                    WellIndex = Convert.ToInt32(c.Attribute("WellIndex").Value), 
                    Replicate = Convert.ToInt32(c.Attribute("Replicate").Value),
                    Dye = c.Attribute("Dye").Value,
                    Target = c.Attribute("Target").Value
                }).ToList();
        }
        /// <summary>
        /// The streaming reader expects children in a fixed order: InvisibleColumnList,
        /// SummaryChartVisible, MainReportColumnsOrder, SummaryReportColumnsOrder,
        /// ScreenSettingsName, SelectedResultDataRowItems. WriteXml emits
        /// VisibleColumnWithOrderList between the first two, and this reader reads it there.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // The first Read moves off the reader's current node; MoveToContent then skips
            // whitespace and declarations. Nothing is read when the element found has another
            // name.
            reader.Read();
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "TextReportScreenSettings")
            {
                // The body is read only when the root sits below document level or carries
                // attributes; an attribute-less TextReportScreenSettings element at the top level
                // leaves the object unchanged.
                if ((reader.Depth > 0) || reader.HasAttributes)
                {
                    reader.Read();
                    if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "InvisibleColumnList")
                    {
                        if ((reader.Depth > 0) || reader.HasAttributes)
                        {
                            // Count decides how many Read calls follow, one per child. With Count
                            // 2, the loop reads two InvisibleColumnName elements, the extra Read
                            // lands on the list's end tag, and the next Read reaches
                            // VisibleColumnWithOrderList. Names are appended without a duplicate
                            // check.
                            var invCount = Convert.ToInt32(reader["Count"]);
                            for (int i = 0; i < invCount; i++)
                            {
                                reader.Read();
                                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "InvisibleColumnName")
                                {
                                    invisibleColumnList.Add(reader["Name"]);
                                }
                            }
                            reader.Read();
                        }
                    }
                    reader.Read();
                    if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "VisibleColumnWithOrderList")
                    {
                        // An empty VisibleColumnWithOrderList keeps the current headers. Otherwise
                        // children are collected until the end tag appears, and the collected
                        // headers replace the list, sorted by Index.
                        if (!reader.IsEmptyElement)
                        {
                            var visibleColumns = new List<ColumnHeaderDataItem>();
                            reader.Read();
                            while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "VisibleColumnName")
                            {
                                visibleColumns.Add(new ColumnHeaderDataItem(Convert.ToInt32(reader["Index"]), reader["Name"], reader["PropertyField"], Convert.ToBoolean(reader["IsFreeze"])));
                                reader.Read();
                            }
                            this.SelectedColumnHeaderWithOrder = visibleColumns.OrderBy(c => c.Index).ToList();
                        }
                        // Steps over the end tag, or over the empty element itself, so the reader
                        // sits on SummaryChartVisible.
                        reader.Read();
                    }
                    if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "SummaryChartVisible")
                    {
                        SummaryChartVisible = Convert.ToBoolean(reader["Visible"]);
                        reader.Read();
                    }
                    
                    // For each AnalysisTerm, the reader moves into the element, inserts its
                    // MainReportColumn children at their Order, and then steps over the term's end
                    // tag with one Read; a last Read steps over MainReportColumnsOrder's end tag.
                    // Inserting at Order merges into any list already held for the term and needs
                    // the Order values in sequence.
                    if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "MainReportColumnsOrder")
                    {
                        if ((reader.Depth > 0) || reader.HasAttributes)
                        {
                            reader.Read();
                            if (reader.LocalName == "AnalysisTerm")
                            {
                                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "AnalysisTerm")
                                {
                                    var at = (AnalysisTerm)Enum.Parse(typeof(AnalysisTerm), reader["Value"]);
                                    if (!mainReportColumnsOrder.ContainsKey(at))
                                    {
                                        mainReportColumnsOrder.Add(at, new List<string>());
                                    }
                                    reader.Read();
                                    while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "MainReportColumn")
                                    {
                                        var order = Convert.ToInt32(reader["Order"]);
                                        var column = reader["Column"];
                                        mainReportColumnsOrder[at].Insert(order, column);
                                        reader.Read();
                                    }
                                    reader.Read();
                                }
                                reader.Read();
                            }
                        }
                        else
                        {
                            reader.Read();
                        }
                    }

                    // This element is optional: WriteXml omits it when the summary order is empty,
                    // and the name check lets the reader fall through to ScreenSettingsName.
                    if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "SummaryReportColumnsOrder")
                    {
                        if ((reader.Depth > 0) || reader.HasAttributes)
                        {
                            reader.Read();
                            while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "SummaryReportColumn")
                            {
                                var order = Convert.ToInt32(reader["Order"]);
                                var column = reader["Column"];
                                summaryReportColumnsOrder.Insert(order, column);
                                reader.Read();
                            }
                            reader.Read();
                        }
                        else
                        {
                            reader.Read();
                        }
                    }
                    if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "ScreenSettingsName")
                    {
                        ScreenName = reader["ScreenName"];
                        reader.Read();
                    }
                    
                    // Rows are read by Count, as for the hidden list, and appended to
                    // SelectedResultData, keeping any rows already present.
                    if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "SelectedResultDataRowItems")
                    {
                        if ((reader.Depth > 0) || reader.HasAttributes)
                        {
                            var invCount = Convert.ToInt32(reader["Count"]);
                            for (int i = 0; i < invCount; i++)
                            {
                                reader.Read();
                                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "SelectedRow")
                                {
                                    SelectedResultData selectedResultOneCell = new SelectedResultData();
                                    // Calling ToString on a missing attribute throws, so each
                                    // SelectedRow must carry HashCode, WellIndex and Replicate.
                                    selectedResultOneCell.ResultDataRowItemHashCode = Convert.ToInt32(reader["HashCode"].ToString());
                                    selectedResultOneCell.WellIndex = Convert.ToInt32(reader["WellIndex"].ToString());
                                    selectedResultOneCell.Replicate = Convert.ToInt32(reader["Replicate"].ToString());
                                    selectedResultOneCell.Dye = reader["Dye"];
                                    selectedResultOneCell.Target = reader["Target"];
                                    this.SelectedResultData.Add(selectedResultOneCell);
                                }
                            }
                            reader.Read();
                        }
                        reader.Read();
                    }
                }
            }
        }

        /// <summary>
        /// Writes one TextReportScreenSettings element whose children follow the order ReadXml
        /// expects; changing that order or any child's name breaks reading it back.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("TextReportScreenSettings");

            writer.WriteStartElement("InvisibleColumnList");
            if (invisibleColumnList == null)
            {
                writer.WriteAttributeString("Count", "0");
            }
            else
            {
                writer.WriteAttributeString("Count", invisibleColumnList.Count().ToString());
                foreach (var invCol in invisibleColumnList)
                {
                    if (!string.IsNullOrEmpty(invCol))
                    {
                        writer.WriteStartElement("InvisibleColumnName");
                        writer.WriteAttributeString("Name", invCol);
                        writer.WriteEndElement();
                    }
                }
            }
            writer.WriteEndElement();

            // This element is always written, possibly empty, with headers sorted by Index.
            writer.WriteStartElement("VisibleColumnWithOrderList");
            if (SelectedColumnHeaderWithOrder != null)
            {
                IOrderedEnumerable<ColumnHeaderDataItem> visibleColumnWithOrder = SelectedColumnHeaderWithOrder.OrderBy(x => x.Index);
                foreach (var columnHeader in visibleColumnWithOrder)
                {
                    if (columnHeader != null)
                    {
                        //this check ensures that any NULL column header does NOT get saved.
                        writer.WriteStartElement("VisibleColumnName");
                        writer.WriteAttributeString("Index", columnHeader.Index.ToString());
                        writer.WriteAttributeString("Name", columnHeader.Name);
                        writer.WriteAttributeString("PropertyField", columnHeader.PropertyField);
                        writer.WriteAttributeString("IsFreeze", columnHeader.IsFreeze.ToString());
                        writer.WriteEndElement();
                    }
                }
            }
            writer.WriteEndElement();

            writer.WriteStartElement("SummaryChartVisible");
            writer.WriteAttributeString("Visible", SummaryChartVisible.ToString());
            writer.WriteEndElement();

            // This element is always written. Order is the list position, so reading back with
            // insert-at-Order rebuilds the same list for each term.
            writer.WriteStartElement("MainReportColumnsOrder");
            if (mainReportColumnsOrder != null)
            {
                foreach (AnalysisTerm analysisTerm in mainReportColumnsOrder.Keys)
                {
                    writer.WriteStartElement("AnalysisTerm");
                    writer.WriteAttributeString("Value", analysisTerm.ToString());
                    for (int i = 0; i < mainReportColumnsOrder[analysisTerm].Count; i++)
                    {
                        writer.WriteStartElement("MainReportColumn");
                        writer.WriteAttributeString("Order", i.ToString());
                        writer.WriteAttributeString("Column", mainReportColumnsOrder[analysisTerm][i]);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();

            // Skipped entirely when the summary order is empty; ReadXml treats the element as
            // optional.
            if (summaryReportColumnsOrder != null && summaryReportColumnsOrder.Count > 0)
            {
                writer.WriteStartElement("SummaryReportColumnsOrder");
                for (int i = 0; i < summaryReportColumnsOrder.Count; i++)
                {
                    writer.WriteStartElement("SummaryReportColumn");
                    writer.WriteAttributeString("Order", i.ToString());
                    writer.WriteAttributeString("Column", summaryReportColumnsOrder[i]);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteStartElement("ScreenSettingsName");
            writer.WriteAttributeString("ScreenName", ScreenName.ToString());
            writer.WriteEndElement();

            // SelectedResultData must not be null here; Count is written so ReadXml knows how many
            // SelectedRow elements to read.
            writer.WriteStartElement("SelectedResultDataRowItems");
            writer.WriteAttributeString("Count", SelectedResultData.Count.ToString());
            for (int i = 0; i < SelectedResultData.Count; i++)
            {
                writer.WriteStartElement("SelectedRow");
                writer.WriteAttributeString("HashCode", SelectedResultData[i].ResultDataRowItemHashCode.ToString());
                writer.WriteAttributeString("WellIndex", SelectedResultData[i].WellIndex.ToString());
                writer.WriteAttributeString("Replicate", SelectedResultData[i].Replicate.ToString());
                writer.WriteAttributeString("Dye", SelectedResultData[i].Dye);
                writer.WriteAttributeString("Target", SelectedResultData[i].Target);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns the live hidden list, or null rather than an empty list when nothing is hidden.
        /// </summary>
        public List<string> GetInvisibleList()
        {
            if (invisibleColumnList.Count > 0)
            {
                return invisibleColumnList;
            }
            return null;
        }

        /// <summary>
        /// Applies a batch of checkbox states. An unchecked option not yet hidden is hidden, a
        /// checked option that is hidden is shown, and options already in the requested state are
        /// left alone, so the header list changes only on real changes. optionChanged alone decides
        /// whether the current experiment's AnalysisSettings undo/redo manager is marked changed,
        /// even when no column changed.
        /// </summary>
        public void UpdateInvisibleList(System.Collections.ObjectModel.ObservableCollection<ColumnOption> newList, bool optionChanged)
        {
            foreach (var propertyField in newList)
            {
                if (!propertyField.IsChecked)
                {
                    if (!invisibleColumnList.Contains(propertyField.PropertyField))
                    {
                        invisibleColumnList.Add(propertyField.PropertyField);
                        visibleColumnList.Remove(propertyField.PropertyField);
                        UpdateSelectedColumnHeaderWithOrder(propertyField, false);
                    }
                    
                }
                else
                {
                    if (invisibleColumnList.Contains(propertyField.PropertyField))
                    {
                        invisibleColumnList.Remove(propertyField.PropertyField);
                        visibleColumnList.Add(propertyField.PropertyField);
                        UpdateSelectedColumnHeaderWithOrder(propertyField, true);
                    }
                }
                
            }
            if (optionChanged && m_experimentService != null)
            {
                m_experimentService.GetUndoRedoManager(m_experimentService.SelectedExperimentKey, "AnalysisSettings").IsChanged = true;
            }
        }

        /// <summary>
        /// Keeps the visible header list in step with a show or hide; it does nothing while that
        /// list is null or empty.
        /// </summary>
        private void UpdateSelectedColumnHeaderWithOrder(ColumnOption propertyField, bool isVisible)
        {
            if (SelectedColumnHeaderWithOrder != null && SelectedColumnHeaderWithOrder.Count > 0)
            {
                if (isVisible)
                {
                    ColumnHeaderDataItem columnInfo = new ColumnHeaderDataItem(propertyField.DisplayIndex, propertyField.Name, propertyField.PropertyField,false);
                    SelectedColumnHeaderWithOrder.Add(columnInfo);
                    // The new header is appended last and its Index reset to the last position,
                    // overriding the DisplayIndex passed to the constructor; with five headers
                    // already present it gets Index 5.
                    columnInfo.Index = SelectedColumnHeaderWithOrder.Count - 1;
                    columnInfo.ColumnWidth = propertyField.Width;
                    columnInfo.IsVisible = propertyField.IsChecked;
                }
                else
                {
                    // The Well column is matched by Name against the option's PropertyField, every
                    // other column by PropertyField; all matches are removed.
                    if (!propertyField.Name.Equals(LocalizationManager.Well))
                    {
                        SelectedColumnHeaderWithOrder.RemoveAll(x => x.PropertyField.Equals(propertyField.PropertyField));
                    }
                    else
                    {
                        SelectedColumnHeaderWithOrder.RemoveAll(x => x.Name.Equals(propertyField.PropertyField));
                    }
                    
                }
            }
        }
    }
}
