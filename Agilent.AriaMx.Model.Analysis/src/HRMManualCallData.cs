/*
 * Holds the display labels and colour strings for the two homozygous groups and the heterozygous
 * group of HRM manual calls, starting from fixed defaults. ReadXml overwrites only the attributes
 * that are present and non-empty, so any others keep their current values. WriteXml writes all six
 * values as attributes of one element. The property setters only store values; subscribers are
 * told about changes only when RaiseEvent is called.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// Class to store HRM Allele data
    /// </summary>
    public class HRMManualCallData : IXmlSerializable
    {
        #region Private Variables

        /// <summary>
        /// Source name passed to the error log when ReadXml meets an unexpected node.
        /// </summary>
        private const string HRM_MANUAL_CALL_DATA_CS = "HRMManualCallData.cs";
        /// <summary>
        /// Element and attribute names shared by ReadXml and WriteXml; renaming one changes the
        /// saved format, and files written with the old name no longer load that value.
        /// </summary>
        private const string HRM_MANUAL_CALL_DATA = "HRMManualCallData";
        private const string ALLELE_A_LABEL = "AlleleALabel";
        private const string ALLELE_B_LABEL = "AlleleBLabel";
        private const string HETERO_LABEL = "HeteroLabel";
        private const string ALLELE_A_COLOR_STRING = "AlleleAColor";
        private const string ALLELE_B_COLOR_STRING = "AlleleBColor";
        private const string HETERO_COLOR_STRING = "HeteroColor";
        private String m_alleleALabel;
        private String m_alleleBLabel;
        private String m_heteroLabel;
        private String m_alleleAColorString;
        private String m_alleleBColorString;
        private String m_heteroColorString;
        #endregion

        #region Events
        /// <summary>
        /// Fired when the Allele Data Changes in the Collection
        /// </summary>
        public event EventHandler HRMManualDataChanged;
        #endregion

        #region Constructor
        public HRMManualCallData()
        {
            m_alleleALabel = "Homozygous A";
            m_alleleBLabel = "Homozygous B";
            m_heteroLabel = "Heterozygous";
            // Defaults are eight-digit hex colour strings with a leading '#'; they are stored and
            // written as text, not parsed here.
            m_alleleAColorString = "#FFFF0000";
            m_alleleBColorString = "#FF247423";
            m_heteroColorString = "#FF2D7AFD";
        }
        #endregion

        #region Properties
        /// <summary>
        /// Get Set Allele A Legend Lable
        /// </summary>
        public String AlleleALabel
        {
            get
            {
                return m_alleleALabel;
            }
            set
            {
                // Equal values are skipped. No event is raised either way, which is the same for
                // every setter below.
                if (m_alleleALabel == value)
                {
                    return;
                }
                
                m_alleleALabel = value;
            }
        }

        /// <summary>
        /// Get Set Allele B Legend Lable
        /// </summary>
        public String AlleleBLabel
        {
            get
            {
                return m_alleleBLabel;
            }
            set
            {
                if (m_alleleBLabel == value)
                {
                    return;
                }
                
                m_alleleBLabel = value;
            }
        }

        /// <summary>
        /// Get Set A&B Legend Lable
        /// </summary>
        public String HeteroLabel
        {
            get
            {
                return m_heteroLabel;
            }
            set
            {
                if (m_heteroLabel == value)
                {
                    return;
                }

                m_heteroLabel = value;
            }
        }

        /// <summary>
        /// Get Set Allele A Legend Color
        /// </summary>
        public String AlleleAColorString
        {
            get
            {
                return m_alleleAColorString;
            }
            set
            {
                if (m_alleleAColorString == value)
                {
                    return;
                }

                m_alleleAColorString = value;
            }
        }

        /// <summary>
        /// Get Set Allele B Legend Color
        /// </summary>
        public String AlleleBColorString
        {
            get
            {
                return m_alleleBColorString;
            }
            set
            {
                if (m_alleleBColorString == value)
                {
                    return;
                }

                m_alleleBColorString = value;
            }
        }

        /// <summary>
        ///  Get Set A&B Legend Color
        /// </summary>
        public String HeteroColorString
        {
            get
            {
                return m_heteroColorString;
            }
            set
            {
                if (m_heteroColorString == value)
                {
                    return;
                }

                m_heteroColorString = value;
            }
        }

        #endregion

        #region I XMl Serializable Implementations
        /// <summary>
        /// Gets the schema
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Deserialize HRM setup from a XML file
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            // The reader must already be on the HRMManualCallData element. Only its attributes are
            // read and the reader is not advanced, so the caller moves past the element.
            if (reader.MoveToContent() == XmlNodeType.Element
                && reader.LocalName == HRM_MANUAL_CALL_DATA)
            {
                // A missing or empty label attribute keeps the current label, which is the default
                // on a fresh instance.
                if (!String.IsNullOrEmpty(reader[ALLELE_A_LABEL]))
                {
                    AlleleALabel = reader[ALLELE_A_LABEL];
                }
                if (!String.IsNullOrEmpty(reader[ALLELE_B_LABEL]))
                {
                    AlleleBLabel = reader[ALLELE_B_LABEL];
                }
                if (!String.IsNullOrEmpty(reader[HETERO_LABEL]))
                {
                    HeteroLabel = reader[HETERO_LABEL];
                }

                // An empty or missing colour attribute keeps the current or default colour.
                if (!String.IsNullOrEmpty(reader[ALLELE_A_COLOR_STRING]))
                {
                    AlleleAColorString = reader[ALLELE_A_COLOR_STRING];
                }
                if (!String.IsNullOrEmpty(reader[ALLELE_B_COLOR_STRING]))
                {
                    AlleleBColorString = reader[ALLELE_B_COLOR_STRING];
                }
                if (!String.IsNullOrEmpty(reader[HETERO_COLOR_STRING]))
                {
                    HeteroColorString = reader[HETERO_COLOR_STRING];
                }
            }
            else
            {
                // Any other node is logged and leaves every value unchanged.
                ReadXmlError.LogUnexpectedNode(HRM_MANUAL_CALL_DATA_CS, reader.Name);
            }
        }

        /// <summary>
        /// Serialize HRM setup to a XML file
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            // The element is written by this method, so the caller's wrapper holds an
            // HRMManualCallData child, matching what ReadXml checks for.
            writer.WriteStartElement(HRM_MANUAL_CALL_DATA);
            writer.WriteAttributeString(ALLELE_A_LABEL, AlleleALabel);
            writer.WriteAttributeString(ALLELE_B_LABEL, AlleleBLabel);
            writer.WriteAttributeString(HETERO_LABEL, HeteroLabel);
            writer.WriteAttributeString(ALLELE_A_COLOR_STRING, AlleleAColorString);
            writer.WriteAttributeString(ALLELE_B_COLOR_STRING, AlleleBColorString);
            writer.WriteAttributeString(HETERO_COLOR_STRING, HeteroColorString);
            writer.WriteEndElement();
        }
        #endregion

        #region Public Methods
        //For updating the View
        public void RaiseEvent()
        {
            // Neither the setters nor ReadXml notify anyone; callers invoke this after changing
            // values so views refresh. With no subscribers it does nothing.
            if (HRMManualDataChanged != null)
            {
                HRMManualDataChanged(this, new EventArgs());
            }
        }
        #endregion
    }
}
