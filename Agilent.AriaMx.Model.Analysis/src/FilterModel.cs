/*
 * Keeps per-plate lists of filtered well types and dyes, plus a flat list of filtered experiments,
 * and raises FilterChanged for every ToggleFilter call that reaches a list. Reference dyes are
 * tracked on the side. ResetReferenceDyesList brings the known set up to date and toggles dropped
 * dyes out of every plate's dye filter. FilterReferenceDyes adds the remaining reference dyes to
 * each plate's dye filter, unless they are in the manually filtered list. Toggles that come from
 * user actions mark the "AnalysisSettings" undo/redo manager as changed; the internal toggles pass
 * false so they skip that step. ReadXml and WriteXml keep all four lists in one fixed element
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.ServiceLocation;
using System.Xml.Schema;

namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// Filter event notification class
    /// </summary>
    public class FilterModel : IXmlSerializable
    {
        #region Private Variables
        /// <summary>
        /// Known reference dye names, kept free of null, empty and duplicate entries by
        /// ResetReferenceDyesList.
        /// </summary>
        List<string> m_referenceDyeList = null;
        /// <summary>
        /// Reference dyes that FilterReferenceDyes must not add to the dye filters; every add path
        /// checks Contains first, so entries are unique.
        /// </summary>
        private List<string> m_manuallyFilteredRefDyeList = null;
        /// <summary>
        /// Looked up from the service locator on the first undo-flag update and cached after that.
        /// </summary>
        private IExperimentService m_experimentService;
        /// <summary>
        /// Makes ResetReferenceDyesList non-reentrant: a call made while a reset is still running
        /// returns at once, for example one made from a FilterChanged handler fired by the reset's
        /// own toggles.
        /// </summary>
        private bool m_isResettingReferenceDye = false;
        #endregion

        #region Events
        /// <summary>
        /// Raised synchronously once per toggle, including the toggles made by FilterReferenceDyes
        /// and ResetReferenceDyesList.
        /// </summary>
        public event EventHandler<FilterChangedEventArgs> FilterChanged;
        #endregion

        #region Constructors
        public FilterModel()
        {
            m_referenceDyeList = new List<string>();
            m_manuallyFilteredRefDyeList = new List<string>();
            ExperimentFilter = new List<string>();
            // The per-plate lists start with no plate entries. ToggleFilter indexes them by plate,
            // so each plate's inner list must exist first, created by ReadXml or by outside code,
            // or the List indexer throws.
            WellTypeFilter = new List<List<string>>();
            DyeFilter = new List<List<string>>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Get Set Filter string for the active experiment
        /// </summary>
        public string ExperimentKey { get; set; }

        /// <summary>
        /// Get Set List of well types for the active experiment
        /// Index is plate index
        /// </summary>
        public List<List<string>> WellTypeFilter
        {
            // The setter is private, so the list instance stays fixed; callers change its
            // contents, not the reference.
            get; private set;
        }

        /// <summary>
        /// Get Set List of dyes for the active experiment
        /// </summary>
        public List<List<string>> DyeFilter
        {
            get; private set;
        }

        /// <summary>
        /// List of experiments to filter
        /// </summary>
        public List<string> ExperimentFilter { get; private set; }
        #endregion

        #region Private Methods
        /// <summary>
        /// Notify for changes in filter
        /// </summary>
        /// <param name="type">Type of change</param>
        /// <param name="filter">value of change</param>
        /// <param name="enabled">Flag that stores whether the new filter is enabled or disabled</param>
        private void OnFilterChanged(int index, bool forceAll, FilterType type, string filter, bool enabled)
        {
            // With no subscribers, no event arguments are built.
            if (FilterChanged != null)
            {
                FilterChangedEventArgs args =
                    new FilterChangedEventArgs(index, forceAll, type, filter, enabled);
                FilterChanged(this, args);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Toggle filter
        /// </summary>
        /// <param name="forceAll">Whether to toogle for some or all plates</param>
        /// <param name="value">value to toggle</param>
        /// <param name="filterType">type of filter</param>
        public void ToggleFilter(int plateIndex, bool forceAll, string value, FilterType filterType)
        {
            // Defaults monitorForSave to true, so a toggle from the UI marks the analysis settings
            // as changed.
            ToggleFilter(plateIndex, forceAll, value, filterType, true); //monitor for save by default
        }

        /// <summary>
        /// Toggle filter
        /// </summary>
        /// <param name="forceAll">Whether to toogle for some or all plates</param>
        /// <param name="value">value to toggle</param>
        /// <param name="filterType">type of filter</param>
        /// <param name="monitorForSave">Whether to monitor for save or not</param>
        public void ToggleFilter(int plateIndex, bool forceAll, string value, FilterType filterType, bool monitorForSave)
        {
            // The experiment filter is one list shared by all plates, so plateIndex and forceAll
            // only pass through to the event here.
            if (filterType == FilterType.Experiment)
            {
                List<string> listItems = ExperimentFilter;
                bool isEnabled = false;

                // A value already present is removed (isEnabled stays false); an absent value is
                // added (isEnabled becomes true).
                if (listItems.Contains(value))
                {
                    listItems.Remove(value);
                }
                else
                {
                    listItems.Add(value);
                    isEnabled = true;
                }

                OnFilterChanged(plateIndex, forceAll, filterType, value, isEnabled);

                if (monitorForSave)
                {
                    UpdateUndoRedoIsChangeFlag();
                }
            }
            else
            {
                // Set list items based on filter type
                List<List<string>> listItems = null;
                // Only the well and dye filters are per-plate; any other type returns without a
                // change, an event or an undo flag.
                switch (filterType)
                {
                    case FilterType.Well:
                        listItems = WellTypeFilter;
                        break;

                    case FilterType.Dye:
                        listItems = DyeFilter;
                        break;

                    default:
                    // Experiment case taken care of above.
                    return;
                }

                bool isEnabled = false;

                // With forceAll, the chosen plate is toggled and every other plate is made to
                // match its new state. Example: three plates, with "X" in plates 0 and 2 but not
                // 1. With plateIndex 0, hasSelected is true, so X is removed from plates 0 and 2
                // and no plate has it. With plateIndex 1, X is added to plate 1, plates 0 and 2
                // keep it, and all three have it.
                if (forceAll)
                {
                    // Read before the loop, because the loop changes the chosen plate's list
                    // before reaching the other plates.
                    var hasSelected = listItems[plateIndex].Contains(value);

                    for (int i = 0; i < listItems.Count; i++)
                    {
                        if (i == plateIndex)
                        {
                            if (listItems[i].Contains(value))
                            {
                                listItems[i].Remove(value);
                            }
                            else
                            {
                                listItems[i].Add(value);
                                isEnabled = true;
                            }
                        }
                        else
                        {
                            // The other plates only follow the chosen plate. The Contains checks
                            // keep them from getting duplicates or failing removals.
                            if (hasSelected)
                            {
                                if (listItems[i].Contains(value))
                                {
                                    listItems[i].Remove(value);
                                }
                            }
                            else
                            {
                                if (!listItems[i].Contains(value))
                                {
                                    listItems[i].Add(value);
                                }
                            }
                        }
                    }
                }
                else if (listItems[plateIndex].Contains(value))
                {
                    listItems[plateIndex].Remove(value);
                }
                else
                {
                    listItems[plateIndex].Add(value);
                    isEnabled = true;
                }

                // One event per call, even when forceAll changed several plates; isEnabled
                // describes the chosen plate only.
                OnFilterChanged(plateIndex, forceAll, filterType, value, isEnabled);


                // Internal callers pass false, so automatic changes do not mark the experiment as
                // needing a save.
                if (monitorForSave)
                {
                    UpdateUndoRedoIsChangeFlag();
                }

            }
        }
        /// <summary>
        /// Filtering the reference dyes , but only filteres those dyes which are not filtered before
        /// </summary>
        public void FilterReferenceDyes()
        {
            // For each reference dye and each plate, adds the dye to that plate's dye filter when
            // it is missing and not in the manual list. Dyes already present are left alone, so
            // repeated calls never remove them. Each addition raises its own FilterChanged and
            // skips the undo flag.
            foreach (string dyeName in m_referenceDyeList)
            {
                for (int j = 0; j < DyeFilter.Count(); j++)
                {
                    if (!DyeFilter[j].Contains(dyeName) && !m_manuallyFilteredRefDyeList.Contains(dyeName))
                    {
                        this.ToggleFilter(j, false, dyeName, FilterType.Dye, false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the internal list through the result.
        /// </summary>
        public List<string> GetManuallyFilteredRefDyesList()
        {
            if (m_manuallyFilteredRefDyeList != null)
                return m_manuallyFilteredRefDyeList.ToList();
            return null;
        }
        /// <summary>
        /// Unlike UpdateManuallyFilteredRefDyesList, this adds the dye whether or not it is a known
        /// reference dye; duplicates are ignored.
        /// </summary>
        public void AddManuallyFilteredRefDyesList(string dye)
        {
            if (m_manuallyFilteredRefDyeList != null)
            {
                if (m_manuallyFilteredRefDyeList.Contains(dye) == false)
                    m_manuallyFilteredRefDyeList.Add(dye);
            }
        }
        /// <summary>
        /// This will update the manually filtered reference dye if any dye has been filtered manually
        /// or if the user filters out any reference dye manually from analysis page 
        /// </summary>
        /// <param name="filteredDye">dye which user has filtered from analysis page</param>
        public void UpdateManuallyFilteredRefDyesList(string filteredDye)
        {
            // Two modes. A non-empty name is recorded only if it is a known reference dye and not
            // yet listed. A null or empty name prunes every entry that is no longer a reference
            // dye.
            if (String.IsNullOrEmpty(filteredDye) == false)
            {
                if ((m_referenceDyeList.Contains(filteredDye) == true) && m_manuallyFilteredRefDyeList.Contains(filteredDye) == false)
                {
                    m_manuallyFilteredRefDyeList.Add(filteredDye);
                }
            }
            else
            {
                int index = 0;
                String existingFilteredtDye = null;
                // The index advances only when nothing was removed, because Remove shifts the next
                // entry into the current slot. Example: for [A, B, C] with B no longer a reference
                // dye, index 1 removes B, then C sits at index 1 and is checked next.
                while (index < m_manuallyFilteredRefDyeList.Count)
                {
                    existingFilteredtDye = m_manuallyFilteredRefDyeList[index];
                    if (!m_referenceDyeList.Contains(existingFilteredtDye))
                    {
                        m_manuallyFilteredRefDyeList.Remove(existingFilteredtDye);
                    }
                    else
                    {
                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Resetting the reference dye list and if any new dye is added in the list then it will be filtered by default
        /// </summary>
        /// <param name="referenceDyeList"></param>
        public void ResetReferenceDyesList(List<string> referenceDyeList)
        {
            // Reentrant calls return at once; see m_isResettingReferenceDye.
            if (m_isResettingReferenceDye)
            {
                return;
            }
            m_isResettingReferenceDye = true;
            //To check the new addition in the reference dye list 
            for (int i = 0; i < referenceDyeList.Count; i++)
            {
                // New non-empty names are added to the known set only. DyeFilter is not touched
                // here; FilterReferenceDyes adds dyes to it when it is called.
                if (!String.IsNullOrEmpty(referenceDyeList[i]) && !this.m_referenceDyeList.Contains(referenceDyeList[i]))
                {
                    m_referenceDyeList.Add(referenceDyeList[i]);
                 }
            }
            //check if there is any reference dye which is removed, and filter the dye if applicable
            int index = 0;
            // Each known dye missing from the new list is first toggled out of every plate's dye
            // filter that holds it, then dropped from the known set. The index advances only for
            // kept dyes, since removal shifts the list.
            while (index < this.m_referenceDyeList.Count)
            {
                if (!referenceDyeList.Contains(m_referenceDyeList[index]))
                {
                    for (int j = 0; j < DyeFilter.Count(); j++)
                    {
                        if (DyeFilter[j].Contains(m_referenceDyeList[index]))
                        {
                            this.ToggleFilter(j, false, m_referenceDyeList[index], FilterType.Dye, false);
                        }
                    }
                    // Checks the count again before removing, because the toggles above raise
                    // FilterChanged and run handler code in between.
                    if (m_referenceDyeList.Count > index)
                    {
                        // Remove by value drops the first match, which is this index because
                        // entries are unique.
                        m_referenceDyeList.Remove(m_referenceDyeList[index]);
                    }

                }
                else
                {
                    index++;
                }
            }

            m_isResettingReferenceDye = false;
        }
        #endregion

        #region IXmlSerializable Members
        /// <summary>
        /// Update undo redo is change flag
        /// </summary>
        private void UpdateUndoRedoIsChangeFlag()
        {
            // Resolved lazily, so a model can be built before the service locator is configured.
            if (m_experimentService == null)
            {
                m_experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            }

            if (m_experimentService != null)
            {
                // Uses ExperimentKey when it is set, otherwise the service's currently selected
                // experiment, and flags that experiment's "AnalysisSettings" undo/redo manager as
                // changed.
                m_experimentService.GetUndoRedoManager(String.IsNullOrEmpty(ExperimentKey) ? m_experimentService.SelectedExperimentKey : ExperimentKey, "AnalysisSettings").IsChanged = true;
            }
        }

        /// <summary>
        /// Gets Schema
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            // No schema is supplied; IXmlSerializable allows null here.
            return null;
        }

        /// <summary>
        /// Read XML
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            // Entries are merged into the existing lists, not replacing them. The first Read steps
            // off the node the reader is on, so the FilterModel element that WriteXml writes must
            // be the next content element.
            int index = 0;
            string dyeName = string.Empty;
            string wellTypeName = string.Empty;
            string experimentName = string.Empty;
            // Set when a section had at least one child. In that case the reader stops on the
            // section's end tag, and one extra Read consumes it. An empty section is written
            // self-closing, has no end tag and needs no extra Read.
            bool readPass = false;
            reader.Read();

            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "FilterModel")
            {
                // WellType Filter
                reader.Read();
                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "WellTypeFilter")
                {
                    reader.Read();

                    // Each entry is a self-closing element, so one Read moves to the next sibling
                    // or to the section's end tag.
                    while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "WellType")
                    {
                        int attCount = reader.AttributeCount;
                        readPass = true;

                        wellTypeName = reader["Name"];
                        // An entry with only a Name attribute goes to plate 0. Otherwise the Index
                        // attribute is parsed with int.Parse, which throws if it is missing or not
                        // a number.
                        index = attCount == 1 ? 0 : int.Parse(reader["Index"]);

                        // Grows the outer list until the index exists. For example, index 2 on an
                        // empty list adds three lists, and plates 0 and 1 get empty filters.
                        while (WellTypeFilter.Count <= index)
                        {
                            WellTypeFilter.Add(new List<string>());
                        }

                        // Skips duplicates, so loading into a model that already has entries does
                        // not double them.
                        if (!WellTypeFilter[index].Contains(wellTypeName))
                        {
                            WellTypeFilter[index].Add(wellTypeName);
                        }

                        reader.Read();
                    }
                }
                if (readPass)
                {
                    reader.Read();
                    readPass = false;
                }
                // Dye Filter
                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "DyeFilter")
                {
                    reader.Read();

                    while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Dye")
                    {
                        int attCount = reader.AttributeCount;
                        readPass = true;

                        dyeName = reader["Name"];
                        // Same plate-index rule as the well type entries.
                        index = attCount == 1 ? 0 : int.Parse(reader["Index"]);

                        while (DyeFilter.Count <= index)
                        {
                            DyeFilter.Add(new List<string>());
                        }

                        if (!DyeFilter[index].Contains(dyeName))
                        {
                            DyeFilter[index].Add(dyeName);
                        }

                        reader.Read();
                    }
                }

                if (readPass)
                {
                    reader.Read();
                    readPass = false;
                }
                // Experiment Filter
                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "ExperimentFilter")
                {
                    reader.Read();

                    while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Experiment")
                    {
                        readPass = true;
                        // Experiment entries have no Index, since the experiment filter is not per
                        // plate.
                        experimentName = reader["Name"];

                        if (!ExperimentFilter.Contains(experimentName))
                        {
                            ExperimentFilter.Add(experimentName);
                        }

                        reader.Read();
                    }
                }

                if (readPass)
                {
                    reader.Read();
                    readPass = false;
                }

                // Last section. No extra Read follows it, because the loop below moves on to the
                // FilterModel end tag anyway.
                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "ManuallyFilteredRefDyes")
                {
                    reader.Read();

                    while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "RefDye")
                    {
                        readPass = true;
                        string dye = reader["Name"];

                        if (!m_manuallyFilteredRefDyeList.Contains(dye))
                        {
                            m_manuallyFilteredRefDyeList.Add(dye);
                        }
                        reader.Read();                        
                    }

                }

                // The FilterModel start tag was already passed, so the next node with that name is
                // its end tag; the reader is left on it.
                while (reader.LocalName != "FilterModel")
                {
                    reader.Read();
                    
                }
            }
        }

        /// <summary>
        /// Write XMl
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            // Writes its own FilterModel element inside the one the caller opened. Every section
            // is written even when empty, in the order ReadXml expects.
            writer.WriteStartElement("FilterModel");

            // Write WellType Filter
            writer.WriteStartElement("WellTypeFilter");
            for (int i = 0; i < WellTypeFilter.Count; i++)
            {
                foreach (string wellName in WellTypeFilter[i])
                {
                    writer.WriteStartElement("WellType");
                    writer.WriteAttributeString("Name", wellName);
                    // Always written, so ReadXml sees two attributes and parses the plate index.
                    // For example, a well type in plate 1 becomes a WellType element with Index
                    // "1".
                    writer.WriteAttributeString("Index", i.ToString());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();

            // Write DyeFilter
            writer.WriteStartElement("DyeFilter");
            for (int i = 0; i < DyeFilter.Count; i++)
            {
                foreach (string dyeFilter in DyeFilter[i])
                {
                    writer.WriteStartElement("Dye");
                    writer.WriteAttributeString("Name", dyeFilter);
                    writer.WriteAttributeString("Index", i.ToString());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();

            // Write Experiments Filter
            writer.WriteStartElement("ExperimentFilter");
            foreach (string experiment in ExperimentFilter)
            {
                writer.WriteStartElement("Experiment");
                writer.WriteAttributeString("Name", experiment);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();


            // Write manually filtered Ref.dyes Filter
            writer.WriteStartElement("ManuallyFilteredRefDyes");
            // Only manual reference dyes that are in no plate's dye filter are written, so after a
            // reload the manual list holds just those.
            foreach (string dye in m_manuallyFilteredRefDyeList)
            {
                if ((DyeFilter.Any(n => n.Contains(dye))) == false)
                {
                    writer.WriteStartElement("RefDye");
                    writer.WriteAttributeString("Name", dye);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
        #endregion
    }
}
