/*
 * Builds the ordered list of report column headers for the analysis results grid by reflecting
 * over the public properties of a given row item type. Each property's attributes decide whether
 * it applies to the current or original protocol type. A few named properties get special rules
 * for multi-plate experiments, comparative quantitation standard curves and collective replicate
 * treatment. Header text from the display attribute has its term, dissociation term and unit
 * placeholders filled in, and the headers come back sorted by display order. The plate model and
 * current plate index are fixed at construction.
 */
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Model.Analysis;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.ServiceLocation;

using System.Reflection;
using Agilent.AriaMx.ModelNew.PlateSetup;
namespace Agilent.AriaMx.Module.Analysis
{
    public class ColumnHeaderDataProvider
    {
        private MultiPlateRunScreenSetModel m_multiPlateRunModel;
        /// <summary>
        /// A negative value makes GetMainReportColumnHeaderList return null rather than an empty
        /// array; any other value is used directly as an index into the multi-plate model.
        /// </summary>
        private int m_currentPlateIndex;

        public ColumnHeaderDataProvider(MultiPlateRunScreenSetModel multiPlateRunModel,int currentPlateIndex)
        {
            m_multiPlateRunModel = multiPlateRunModel;
            m_currentPlateIndex = currentPlateIndex;
        }

        /// <summary>
        /// Returns null for a negative plate index; otherwise an array sorted ascending by Index,
        /// one header per property that passes the inclusion rules and is not dropped by the
        /// collective-treatment rules.
        /// </summary>
        public ColumnHeaderDataItem[] GetMainReportColumnHeaderList(ProtocolType originalProtocolType, ProtocolType protocolType, AnalysisTerm term, 
            bool treatCollectively, Type resultDataRowItemType)
        {
            if (m_currentPlateIndex < 0)
                return null;

            var list = new List<ColumnHeaderDataItem>();

            var propertyInfo = resultDataRowItemType.GetProperties();
            // Only the enum member name of the current plate's protocol unit is used, as the
            // replacement for "<unit>" in header text.
            DyeQuantityUnits unitType = m_multiPlateRunModel[m_currentPlateIndex].PlateSetupScreenModel.PlateProtocol.Unit;
            var termsSetting = m_multiPlateRunModel.AnalysisModel.TermSettings;
            string unitTypeName = Enum.GetName(typeof(DyeQuantityUnits), unitType);

            var plateRunModel = m_multiPlateRunModel[m_currentPlateIndex];
            var wells = plateRunModel.PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();

            foreach (var item in propertyInfo)
            {
                var attrs = Attribute.GetCustomAttributes(item);
                bool includeAll = false, includeNone = false, isDisplay = false;
                double width = double.NaN;
                var includeOnly = new List<ProtocolType>();
                var exclude = new List<ProtocolType>();
                // An IncludeAll or IncludeNone attribute ends the scan at once, so include-only or
                // exclude attributes that come after it in attribute order are not collected.
                foreach (var attr in attrs)
                {
                    if (attr is IncludeAllAttribute)
                    {
                        includeAll = true;
                        break;
                    }
                    else if (attr is IncludeNoneAttribute)
                    {
                        includeNone = true;
                        break;
                    }
                    else if (attr is IncludeOnlyAttribute)
                        includeOnly.Add((attr as IncludeOnlyAttribute).ExperimentType);
                    else if (attr is ExcludeAttribute)
                        exclude.Add((attr as ExcludeAttribute).ExperimentType);
                }

                // The experiment service is fetched from the service locator for every property;
                // its multi-experiment flag drives the PlateName/PlateIndex rule and the Replicate
                // ordering rule.
                var service = ServiceLocator.Current.GetInstance<IExperimentService>();


                bool addToList;
                // PlateName and PlateIndex columns are added whenever the selected experiment
                // supports MEA, regardless of their include or exclude attributes.
                if ((item.Name.Equals("PlateName") || item.Name.Equals("PlateIndex")) && service.IsSelectedExperimentSupportMEA)
                    addToList = true;
                else
                {
                    addToList = false;

                    // A property with exclude attributes defaults to shown unless either protocol
                    // type is excluded; a property with none defaults to hidden.
                    if (exclude.Count > 0)
                    {
                        if (exclude.Contains(protocolType) || exclude.Contains(originalProtocolType))
                            addToList = false;
                        else
                            addToList = true;
                    }

                    // Precedence: IncludeAll shows, IncludeNone hides, then a match in the
                    // include-only list shows. A non-matching include-only list leaves the exclude
                    // result standing. Example: exclude A, include-only B, protocol C gives shown.
                    if (includeAll)
                        addToList = true;
                    else if (includeNone)
                        addToList = false;
                    else if (includeOnly.Contains(protocolType) || includeOnly.Contains(originalProtocolType))
                        addToList = true;
                }
                
                // When plate 0's original protocol is comparative quantitation, these standard
                // curve columns are shown only if a standard curve analysis result exists,
                // overriding the attribute-based decision.
                if (item.Name == "RSq"
                    || item.Name == "Slope" || item.Name == "Efficiency")
                {
                    if (m_multiPlateRunModel != null && m_multiPlateRunModel.PlateCount > 0)
                    {
                        if (m_multiPlateRunModel[0].OriginalProtocolType == ProtocolType.ComparativeQuantitation)
                        {
                            if (m_multiPlateRunModel.AnalysisModel.PlateAnalysis != null &&
                                m_multiPlateRunModel.AnalysisModel.PlateAnalysis.AnalysisResults != null &&
                                m_multiPlateRunModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
                            {
                                addToList = true;
                            }
                            else
                            {
                                addToList = false;
                            }
                        }
                    }
                }

                if (addToList)
                {
                    // Properties without a display attribute keep int.MaxValue as their order and
                    // so sort after every ordered column.
                    int index = int.MaxValue;
                    string name = item.Name;
                    ColumnFieldType type = ColumnFieldType.None;

                    foreach (var attr in attrs)
                    {
                        if (attr is DisplayAttribute)
                        {
                            // Width and order are taken from the display attribute even when its
                            // name is empty; only the header text then stays the property name.
                            // Width is NaN when there is no display attribute.
                            var headerName = (attr as DisplayAttribute).Name;
                            width = (attr as DisplayAttribute).Width;
                            if (!string.IsNullOrEmpty(headerName))
                            {
                                name = headerName;
                                // Either branch replaces every "<term>" with the description
                                // TermsDescription holds for the given term.
                                if (term == AnalysisTerm.ComparativeCT ||
                                    term == AnalysisTerm.ComparativeCT ||
                                    term == AnalysisTerm.ComparativeCT ||
                                    term == AnalysisTerm.ComparativeCT ||
                                    term == AnalysisTerm.ComparativeCT ||
                                    term == AnalysisTerm.ComparativeCT ||
                                    term == AnalysisTerm.ComparativeCT)
                                    name = name.Replace("<term>", AnalysisTermSettings.TermsDescription[term]);
                                else
                                    name = name.Replace("<term>", AnalysisTermSettings.TermsDescription[term]);

                                // The dissociation placeholder is filled from the same description
                                // table.
                                if (name.Contains("<dissociationTerm>"))
                                {
                                    if (term == AnalysisTerm.ComparativeCT)
                                        name = name.Replace("<dissociationTerm>", AnalysisTermSettings.TermsDescription[AnalysisTerm.ComparativeCT]);
                                    else if (term == AnalysisTerm.ComparativeCT)
                                        name = name.Replace("<dissociationTerm>", AnalysisTermSettings.TermsDescription[AnalysisTerm.ComparativeCT]);
                                    else
                                        name = name.Replace("<dissociationTerm>", AnalysisTermSettings.TermsDescription[term]);
                                }

                                if (name.Contains("<unit>"))
                                    name = name.Replace("<unit>", unitTypeName);
                                // This rename runs only when the display attribute supplies a
                                // non-empty header name.
                                if (treatCollectively && item.Name == "Replicate")
                                    name = "Replicate/Well";
                            }
                            index = (attr as DisplayAttribute).Order;
                        }
                        else if (attr is ShowByDefault)
                            isDisplay = true;
                        else if (attr is ReportColumnType)
                            type = (attr as ReportColumnType).TypeOfColumn;
                    }

                    // Collective mode drops the Well column and the Ct SD bound columns;
                    // individual mode drops the plain RQC average bound columns, so each mode
                    // keeps one pair of plus/minus one bound columns.
                    if (treatCollectively && item.Name == "Well")
                    {
                    }
                    else if (treatCollectively && (item.Name == "RQC_Avg_Minus_1_Ct_SD" ||
                    item.Name == "RQC_Avg_Plus_1_Ct_SD"))
                    {
                    }
                    else if (!treatCollectively && (item.Name == "RQC_Avg_Minus_1" ||
                    item.Name == "RQC_Avg_Plus_1"))
                    {
                    }
                    else
                    { 
                        // Replicate is forced to order 10 except when the experiment lacks MEA
                        // support and replicates are treated collectively, where its display order
                        // is kept.
                        if (!service.IsSelectedExperimentSupportMEA && treatCollectively)
                        {
                        }
                        else
                        {
                            if (item.Name == "Replicate")
                            {
                                index = 10;
                            }
                        }
                        // IsVisible and IsFreeze are left false here.
                        var header = new ColumnHeaderDataItem(index, name, item.Name);
                        header.ShowByDefault = isDisplay;
                        header.ColumnWidth = width;
                        header.TypeOfField = type;
                        list.Add(header);
                    }
                }
            }

            // List.Sort is not stable, so headers with equal Index, such as several without a
            // display attribute, may come out in any relative order.
            list.Sort(new Comparison<ColumnHeaderDataItem>(ColumnHeaderDataItem.Comparision));
            return list.ToArray();
        }
    }
}
