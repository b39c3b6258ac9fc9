using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Agilent.AriaMx.Configuration
{
    /// <summary>
    /// An optic module (filter set) of the instrument: its name, wavelengths, module number and
    /// crosstalk corrections. It is saved as one Filterset element holding a CrosstalkList.
    /// </summary>
    public class FilterSetInfo : IXmlSerializable
    {
        private const string ModuleSuffix = " Module";

        private DyeConfiguration m_dyeConfiguration;
        private string m_preferredDyeName;

        /// <summary>
        /// Makes a filter set whose preferred dye is looked up in the given configuration.
        /// </summary>
        /// <param name="dyeConfiguration">The configuration that holds the dyes (may be null).</param>
        public FilterSetInfo(DyeConfiguration dyeConfiguration)
        {
            m_dyeConfiguration = dyeConfiguration;
            CrosstalkCorrectionInfoList = new List<CrosstalkCorrectionInfo>();
        }

        /// <summary>
        /// Gets or sets the name, e.g. "FAM Module".
        /// </summary>
        public string FilterName { get; set; }

        /// <summary>
        /// Gets the name without its " Module" ending, e.g. "FAM"; crosstalk entries use this name.
        /// </summary>
        public string DisplayFilterName
        {
            get
            {
                if (FilterName == null || !FilterName.EndsWith(ModuleSuffix))
                {
                    return FilterName;
                }

                return FilterName.Substring(0, FilterName.Length - ModuleSuffix.Length);
            }
        }

        /// <summary>
        /// Gets or sets the module number the instrument reports for this filter set (the ID).
        /// </summary>
        public decimal ModuleNumber { get; set; }

        /// <summary>
        /// Gets or sets the excitation wavelength in nm.
        /// </summary>
        public int ExcitationWavelength { get; set; }

        /// <summary>
        /// Gets or sets the emission wavelength in nm.
        /// </summary>
        public int EmissionWavelength { get; set; }

        /// <summary>
        /// Gets or sets the dye used by default with this filter set; it is kept by name and found
        /// in the configuration.
        /// </summary>
        public DyeInfo PreferredDye
        {
            get { return m_dyeConfiguration == null ? null : m_dyeConfiguration.GetDyeInfo(m_preferredDyeName); }
            set { m_preferredDyeName = value == null ? null : value.DyeName; }
        }

        /// <summary>
        /// Gets or sets whether this filter set was saved with a plate.
        /// </summary>
        public bool IsPlateModel { get; set; }

        /// <summary>
        /// Gets the crosstalk corrections towards the other filter sets.
        /// </summary>
        public IList<CrosstalkCorrectionInfo> CrosstalkCorrectionInfoList { get; private set; }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the Filterset element at the reader and moves the reader to the content after it.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.MoveToContent() != XmlNodeType.Element)
            {
                return;
            }

            XElement element = (XElement)XNode.ReadFrom(reader);
            reader.MoveToContent();
            if (element.Name.LocalName != "Filterset")
            {
                return;
            }

            FilterName = (string)element.Attribute("name");
            ExcitationWavelength = int.Parse((string)element.Attribute("excitationwavelength") ?? "0", CultureInfo.InvariantCulture);
            EmissionWavelength = int.Parse((string)element.Attribute("emissionwavelength") ?? "0", CultureInfo.InvariantCulture);
            ModuleNumber = decimal.Parse((string)element.Attribute("ID") ?? "0", CultureInfo.InvariantCulture);
            m_preferredDyeName = (string)element.Attribute("PreferredDye");

            CrosstalkCorrectionInfoList.Clear();
            foreach (XElement crosstalk in element.Descendants("Crosstalk"))
            {
                CrosstalkCorrectionInfo info = new CrosstalkCorrectionInfo();
                info.FiltersetName = (string)crosstalk.Attribute("filtersetName");
                info.Percentage = double.Parse((string)crosstalk.Attribute("Percentage"), CultureInfo.InvariantCulture);
                info.DefaultValue = double.Parse((string)crosstalk.Attribute("DefaultValue"), CultureInfo.InvariantCulture);
                CrosstalkCorrectionInfoList.Add(info);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Filterset");
            writer.WriteAttributeString("name", FilterName);
            writer.WriteAttributeString("excitationwavelength", ExcitationWavelength.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("emissionwavelength", EmissionWavelength.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ID", ModuleNumber.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("PreferredDye", m_preferredDyeName);

            writer.WriteStartElement("CrosstalkList");
            foreach (CrosstalkCorrectionInfo info in CrosstalkCorrectionInfoList)
            {
                writer.WriteStartElement("Crosstalk");
                writer.WriteAttributeString("filtersetName", info.FiltersetName);
                writer.WriteAttributeString("Percentage", info.Percentage.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("DefaultValue", info.DefaultValue.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        #endregion
    }
}
