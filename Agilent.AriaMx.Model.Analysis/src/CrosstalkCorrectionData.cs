using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Globalization;

using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// Crosstalk correction data.
    /// Dictionary<string, Dictionary<string, double>> crosstalkCorrectionInfoDictionaryparam;
    /// The first string: current filterset
    /// The second string: overlapping filterset
    /// The double: percentage
    /// </summary>
    public class CrosstalkCorrectionData :NotificationObject,IXmlSerializable
    {
        #region Private fields
        private const string CROSSTALK_CORRECTION_CS = "CrosstalkCorrectionData.cs";
        /// <summary>
        /// Root element written by WriteXml; ReadXml steps past it without reading anything from
        /// it.
        /// </summary>
        private const string CROSSTALK_CORRECTION = "CrosstalkCorrection";
        /// <summary>
        /// The misspelling is part of the saved format: it names both the per-filterset element and
        /// its name attribute, so changing it stops older experiment files from loading.
        /// </summary>
        private const string FILTERSET_NAME = "FiltesetName";
        private const string CROSSTALK_LIST = "CrosstalkList";
        private const string PERCENTAGE = "Percentage";
        private const string DEFAULT_VALUE = "DefaultValue";
        /// <summary>
        /// Keyed by current filterset display name, then by overlapping filterset display name,
        /// mapping to a percentage.
        /// </summary>
        private Dictionary<string, Dictionary<string, double>> m_crosstalkCorrectionInfoDictionary;
        private IList<DyeInfo> m_defaultOpticalPathList;
        #endregion Private filds

        #region Public fields
        public Dictionary<string, Dictionary<string, double>> CrosstalkCorrectionInfoDictionary
        {
            get { return m_crosstalkCorrectionInfoDictionary; }
            set
            {
                // The old inner dictionaries are emptied before the new one is assigned, so anyone
                // still holding a reference to the previous data (for example a result of
                // GetCrosstalkList) sees it become empty.
                foreach (KeyValuePair<string, Dictionary<string, double>> item in m_crosstalkCorrectionInfoDictionary)
                {
                    item.Value.Clear();
                }
                m_crosstalkCorrectionInfoDictionary.Clear();
                // The setter does not check for null; assigning null makes the next set, and every
                // lookup, throw.
                m_crosstalkCorrectionInfoDictionary = value;
            }
        }

        /// <summary>
        /// Check if is changed
        /// </summary>
        public bool IsChanged
        {
            get;
            set;
        }

        #endregion Public Fields

        #region Constructor
        public CrosstalkCorrectionData()
        {
            m_crosstalkCorrectionInfoDictionary = new Dictionary<string, Dictionary<string, double>>();
        }
        #endregion Constructor

        #region Private methods
        /// <summary>
        /// Initilize
        /// </summary>
        /// <param name="isCleaning">if clean the correction values</param>
        private void Initialize(Boolean isCleaning)
        {
            // Initialize is only reached through CleanCorrectionData, which always passes true, so
            // every configured pair ends up at 0.
            if (this.m_crosstalkCorrectionInfoDictionary != null)
                this.m_crosstalkCorrectionInfoDictionary.Clear();

            //get filter set from configuration
            var filterSetList = DyeConfiguration.AriaMxDyeConfiguration.Filtersets.ToList();

            //fill the dictionary
            for (int i = 0; i < filterSetList.Count; i++)
            {
                string displayFilterName = filterSetList[i].DisplayFilterName;

                // Several configured filtersets may share a display name; their lists are merged
                // under one key.
                if (!this.m_crosstalkCorrectionInfoDictionary.ContainsKey(displayFilterName))
                {
                    m_crosstalkCorrectionInfoDictionary.Add(displayFilterName, new Dictionary<string, double>());
                }

                for (int j = 0; j < filterSetList[i].CrosstalkCorrectionInfoList.Count; j++)
                {
                    CrosstalkCorrectionInfo crosstalkInfo = filterSetList[i].CrosstalkCorrectionInfoList[j];

                    // Add throws if the same overlapping filterset appears twice for one display
                    // name, including across merged filtersets.
                    m_crosstalkCorrectionInfoDictionary[displayFilterName].Add(crosstalkInfo.FiltersetName,
                        isCleaning ? 0 : crosstalkInfo.Percentage);
                }
            }
        }

        #endregion Private methods


        #region Public methods
        /// <summary>
        /// Clean data
        /// </summary>
        public void CleanCorrectionData()
        {
            this.Initialize(true);
        }

        #endregion public methods


        #region IXmlSerializable Members

        /// <summary>
        /// get crosstalk correction data that sorted by the index, for example
        /// if selected list [FAM HEX] 
        /// the structure will be: Dictionary<0, Dictionary< FAM-HEX >>, Dictionary<1, Dictionary< HEX-FAM>>
        /// and there is no need in the dictionary to contain element such as Dictionary<, >, because FAM HEX aren't crosstalk to Cy5
        /// Only do create dictionary element for the crosstalk filterset, which won't contain FAM-Cy5
        /// </summary>
        /// <param name="defaultOpticalPathList"></param>
        /// <returns></returns>
        public Dictionary<int, Dictionary<int, double>> GetCrosstalkDataByIndex(IList<DyeInfo> defaultOpticalPathList)
        {
            // Keys and inner keys are positions in defaultOpticalPathList, not filter names. For
            // example, with paths [FAM, HEX], FAM crosstalking into HEX at 0.3 gives {0:{1:0.3},
            // 1:{...}}.
            Dictionary<int, Dictionary<int, double>> crosstalkDicByIndex = new Dictionary<int, Dictionary<int, double>>();

            // Stored in a field because GetCrosstalkData and GetIndexByFilterName read the list
            // from here; the result depends on the list passed in the latest call.
            m_defaultOpticalPathList = defaultOpticalPathList;

            for (int i = 0; i < m_defaultOpticalPathList.Count; i++)
            {
                // A configuration of fewer than six optic modules leaves empty slots, which are skipped.
                if (m_defaultOpticalPathList[i] != null && this.CrosstalkCorrectionInfoDictionary.ContainsKey(m_defaultOpticalPathList[i].FilterSet.DisplayFilterName))
                {
                    // Add throws if this is reached twice for the same index, which only happens
                    // if the method runs concurrently with itself.
                    crosstalkDicByIndex.Add(i, GetCrosstalkData(i));
                }
            }

            return crosstalkDicByIndex;
        }

        private Dictionary<int, double> GetCrosstalkData(int selectedOpticalPath)
        {
            string displayFilterName = m_defaultOpticalPathList[selectedOpticalPath].FilterSet.DisplayFilterName;

            Dictionary<int, double> crosstalkDataDic = new Dictionary<int, double>(); //<OpticalPath, Percentage>

            //First get the crosstalk filter name list of selected filterset display name, 
            //Then compare the crosstalk filter display name with the optical path filter set, 
            //For example: displayFilterName = "FAM/HEX", CrosstalkList = "FAM/HEX, TXR/CY5, CY5.5", 
            //However, "TXR/CY5, CY5.5" not exists in the filter sets, 
            //so get crosstalk data list as "0:0.3" 
            if (CrosstalkCorrectionInfoDictionary.ContainsKey(displayFilterName))
            {
                int selectedFilterIndex;
                foreach (var item in CrosstalkCorrectionInfoDictionary[displayFilterName])
                {
                    selectedFilterIndex = GetIndexByFilterName(item.Key);
                    // Overlapping filtersets not among the optical paths are dropped. If two paths
                    // share a display name, only the first index is used.
                    if (selectedFilterIndex != -1) // crosstalk filter exists in the filter set list
                    {
                        crosstalkDataDic.Add(selectedFilterIndex, item.Value);
                    }
                }
            }

            return crosstalkDataDic;
        }

        private int GetIndexByFilterName(String filterName)
        {
            for (int i = 0; i < m_defaultOpticalPathList.Count; i++)
            {
                if (m_defaultOpticalPathList[i] != null && m_defaultOpticalPathList[i].FilterSet.DisplayFilterName == filterName)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Get crosstalk list
        /// </summary>
        /// <param name="filter">filter</param>
        /// <returns>Crossttalk data</returns>
        public Dictionary<string, double> GetCrosstalkList(string filter)
        {
            // Returns null, not an empty dictionary, for an unknown filter. The returned
            // dictionary is the live inner one, so edits change this object.
            if (!this.CrosstalkCorrectionInfoDictionary.ContainsKey(filter))
            {
                return null;
            }
            return this.CrosstalkCorrectionInfoDictionary[filter];
        }

        /// <summary>
        /// Get Schema
        /// </summary>
        /// <returns>schema</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Deserialize field from xml reader. It will be invoked when import aes file.
        /// </summary>
        /// <param name="reader">xml reader obtained automatically</param>
        public void ReadXml(XmlReader reader)
        {
            // Loading replaces the data completely. Filtersets that are absent from the file stay
            // absent rather than being reset to configuration values.
            if (this.m_crosstalkCorrectionInfoDictionary != null)
            {
                this.m_crosstalkCorrectionInfoDictionary.Clear();
            }

            string filtersetName;
            Dictionary<string, double> crosstalkList;

            XmlReader crosstalkCorrectionReader = reader.ReadSubtree();
            while (crosstalkCorrectionReader.Read())
            {
                if (crosstalkCorrectionReader.MoveToContent() == XmlNodeType.Element)
                {
                    switch (crosstalkCorrectionReader.LocalName)
                    {
                        case CROSSTALK_CORRECTION: break;

                        case FILTERSET_NAME:
                            // The filterset name is held on an attribute of the same name as the
                            // element.
                            filtersetName = crosstalkCorrectionReader[FILTERSET_NAME];

                            // A filterset with no CrosstalkList children is never added, so after
                            // a round trip an empty inner dictionary disappears.
                            if (!crosstalkCorrectionReader.IsEmptyElement &&
                                crosstalkCorrectionReader.ReadToDescendant(CROSSTALK_LIST))
                            {
                                crosstalkList = new Dictionary<string, double>();
                                do
                                {
                                    if (crosstalkCorrectionReader.MoveToContent() == XmlNodeType.Element)
                                    {
                                        string localName = crosstalkCorrectionReader.LocalName;
                                        switch (localName)
                                        {
                                            case CROSSTALK_LIST:
                                                // The percentage is read with the invariant culture,
                                                // matching WriteXml; older files written with the
                                                // current culture are still accepted. A duplicate
                                                // overlapping name throws.
                                                string percentageText = crosstalkCorrectionReader[PERCENTAGE];
                                                double percentage;
                                                if (!double.TryParse(percentageText, NumberStyles.Float, CultureInfo.InvariantCulture, out percentage))
                                                {
                                                    percentage = double.Parse(percentageText);
                                                }
                                                crosstalkList.Add(crosstalkCorrectionReader[FILTERSET_NAME], percentage);
                                                break;
                                            default:
                                                ReadXmlError.LogUnexpectedNode(CROSSTALK_CORRECTION_CS, crosstalkCorrectionReader.Name);
                                                break;
                                        }
                                    }
                                } while (crosstalkCorrectionReader.ReadToNextSibling(CROSSTALK_LIST));

                                // Add throws if the file repeats a filterset name.
                                m_crosstalkCorrectionInfoDictionary.Add(filtersetName, crosstalkList);
                            }
                            break;
                        default:
                            ReadXmlError.LogUnexpectedNode(CROSSTALK_CORRECTION_CS, crosstalkCorrectionReader.Name);
                            break;
                    }
                }
            }

            // Closing the subtree reader leaves the parent reader on the end of this element,
            // ready for the caller's next sibling.
            crosstalkCorrectionReader.Close();
        }

        /// <summary>
        ///  Serialize fields to xml writer. It will be invoked automatically when export aes file.
        /// </summary>
        /// <param name="writer">xml writer obtained automatically</param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(CROSSTALK_CORRECTION);
            foreach (KeyValuePair<string, Dictionary<string, double>> pair in m_crosstalkCorrectionInfoDictionary)
            {

                writer.WriteStartElement(FILTERSET_NAME);
                writer.WriteAttributeString(FILTERSET_NAME, pair.Key);

                foreach (KeyValuePair<string, double> crosstalkInfo in pair.Value)
                {
                    writer.WriteStartElement(CROSSTALK_LIST);

                    writer.WriteAttributeString(FILTERSET_NAME, crosstalkInfo.Key);
                    writer.WriteAttributeString(PERCENTAGE, crosstalkInfo.Value.ToString(CultureInfo.InvariantCulture));

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
        #endregion
    
    }
}
