/*
 * Holds a named target and its brush as text, and round-trips it through XML as a single Target
 * element whose name and brush are attributes. Equals and GetHashCode both key on TargetName only,
 * so two instances with different brushes but the same name count as one in hashed collections.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Windows.Media;

namespace Agilent.AriaMx.Configuration
{
    public class TargetInfo : IXmlSerializable, INotifyPropertyChanged
    {
        private string m_targetBrushString;

        public TargetInfo()
        {
            // Starts every new target with the transparent brush's string form, so the brush
            // attribute has a value even if only the name is set.
            TargetBrushString = Brushes.Transparent.ToString();
        }
        public string TargetName { get; set; }
        public string TargetBrushString
        {
            get { return m_targetBrushString; }
            set { m_targetBrushString = value; }
        }

        /// <summary>
        /// Fires the PropertyChanged event when any property is changed, as described by name.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Overrides the default Equals method.
        /// Equality based on the target name.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj is TargetInfo)
            {
                // ToString returns TargetName, so this compares names; two targets whose names are
                // both null are also equal.
                if (obj.ToString() == this.ToString())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Overrides the default GetHashCode method - needed by the compiler since we override Equals
        /// </summary>
        public override int GetHashCode()
        {
            // Null names hash to 0, which keeps this in step with Equals treating null names as
            // equal.
            return this.TargetName == null ? 0 : this.TargetName.GetHashCode();
        }

        public override string ToString()
        {
            return this.TargetName;
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            // not needed, but IXmlSerializable requires 
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Attributes that are absent come back as null from the reader indexer.
            if (reader != null && reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Target")
            {
                this.TargetName = reader["name"];
                this.TargetBrushString = reader["brush"];
            }
            // Skip moves the reader past the whole current element, including one not named
            // Target, so the caller resumes at the next sibling.
            if (reader != null && reader.NodeType == XmlNodeType.Element)
                reader.Skip();
        }

        public void WriteXml(XmlWriter writer)
        {
            // A target without a name writes nothing at all, not even an empty element.
            if (writer != null && this.TargetName != null)
            {
                writer.WriteStartElement("Target");

                writer.WriteStartAttribute("name");
                writer.WriteValue(this.TargetName);
                writer.WriteEndAttribute();

                writer.WriteStartAttribute("brush");
                writer.WriteValue(this.TargetBrushString);
                writer.WriteEndAttribute();

                writer.WriteEndElement();
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Implements the INotifyPropertyChanged interface
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
