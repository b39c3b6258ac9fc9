using System.Windows.Media;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Agilent.AriaMx.Configuration
{
    /// <summary>
    /// A dye with its display brush and the filter set that reads it. It is saved as one Dye
    /// element with name, brush, CustomDye and filterset attributes.
    /// </summary>
    public class DyeInfo : IXmlSerializable
    {
        /// <summary>
        /// Makes an empty dye; it counts as present in the instrument until a check says otherwise.
        /// </summary>
        public DyeInfo()
        {
            IsInInstrumentFilterSet = true;
        }

        /// <summary>
        /// Makes a dye with a name and a brush.
        /// </summary>
        /// <param name="dyeName">The dye name.</param>
        /// <param name="dyeBrush">The display brush.</param>
        /// <param name="isCustomDye">Whether the user defined the dye.</param>
        public DyeInfo(string dyeName, Brush dyeBrush, bool isCustomDye)
            : this()
        {
            DyeName = dyeName;
            DyeBrush = dyeBrush;
            DyeBrushString = dyeBrush == null ? null : dyeBrush.ToString();
            IsCustomDye = isCustomDye;
        }

        /// <summary>
        /// Gets or sets the dye name, e.g. "FAM".
        /// </summary>
        public string DyeName { get; set; }

        /// <summary>
        /// Gets or sets the filter set that reads this dye.
        /// </summary>
        public FilterSetInfo FilterSet { get; set; }

        /// <summary>
        /// Gets or sets the display brush.
        /// </summary>
        public Brush DyeBrush { get; set; }

        /// <summary>
        /// Gets or sets the display brush as text, e.g. "#FF0000FF".
        /// </summary>
        public string DyeBrushString { get; set; }

        /// <summary>
        /// Gets or sets whether the user defined the dye.
        /// </summary>
        public bool IsCustomDye { get; set; }

        /// <summary>
        /// Gets or sets whether the filter set of the dye is fitted in the instrument.
        /// </summary>
        public bool IsInInstrumentFilterSet { get; set; }

        public override string ToString()
        {
            return DyeName;
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the attributes of the Dye element at the reader; the reader stays on the element.
        /// The filter set is only named here: its owner links it to the full filter set.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Dye")
            {
                DyeName = reader["name"];
                DyeBrushString = reader["brush"];
                if (!string.IsNullOrEmpty(DyeBrushString))
                {
                    SolidColorBrush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(DyeBrushString));
                    brush.Freeze();
                    DyeBrush = brush;
                }

                bool isCustomDye;
                bool.TryParse(reader["CustomDye"], out isCustomDye);
                IsCustomDye = isCustomDye;
                FilterSet = new FilterSetInfo(null);
                FilterSet.FilterName = reader["filterset"];
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Dye");
            writer.WriteAttributeString("name", DyeName);
            writer.WriteAttributeString("brush", DyeBrushString);
            writer.WriteAttributeString("CustomDye", IsCustomDye ? "true" : "false");
            writer.WriteAttributeString("filterset", FilterSet == null ? null : FilterSet.FilterName);
            writer.WriteEndElement();
        }

        #endregion
    }
}
