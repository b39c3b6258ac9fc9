/*
 * Keeps a list of copied wells and a list of default optical path dye names, and round-trips both
 * through one XML element. Lookups match on each well's WellNo rather than on list position.
 * WriteXml emits every well element before the dye name elements, which is the order ReadXml
 * expects.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Linq;
using Agilent.AriaMx.ModelNew.PlateSetup;

namespace Agilent.AriaMx.Module.PlateSetup.Behaviours
{
    public class ClipboardWells : IXmlSerializable
    {
        public const string CLIPBOARD_WELLS = "ClipboardWells";
        public const string DEFAULT_OPTICAL_PATH_DYE_NAME_LIST = "DefaultOpticalPathDyeNameList";

        /// <summary>
        /// Wells are kept in insertion order; duplicate WellNo values are allowed, and lookups
        /// return the first match.
        /// </summary>
        private List<ClipboardWell> m_wells;

        public ClipboardWells()
        {
            this.m_wells = new List<ClipboardWell>();
            this.DefaultOpticalPathDyeNameList = new List<string>();
        }

        public List<string> DefaultOpticalPathDyeNameList { get; set; }

        /// <summary>
        /// The index is compared with WellNo, not used as a position, so this[5] returns the well
        /// numbered 5, or null when there is none.
        /// </summary>
        public ClipboardWell this[int wellIndex]
        {
            get
            {
                return this.m_wells.FirstOrDefault(n => n.WellNo == wellIndex);
            }
        }

        public void Add(ClipboardWell clipboardWell)
        {
            this.m_wells.Add(clipboardWell);
        }

        public List<int> GetWellNos()
        {
            return this.m_wells.Select(n => n.WellNo).ToList();
        }

        /// <summary>
        /// List of ClipboardWell
        /// </summary>
        public List<ClipboardWell> GetWellInfo()
        {
            // The result is a new list, so changing it leaves this collection unchanged, though
            // the ClipboardWell objects are shared.
            return this.m_wells.ToList();
        }

        public IPlateProtocolWell GetWell(int wellNo)
        {
            ClipboardWell clipboardWell = this.m_wells.FirstOrDefault(n => n.WellNo == wellNo);
            if (clipboardWell != null)
            {
                return clipboardWell.Well;
            }
            return null;
        }

        public IPlateProtocolWell GetWell(ClipboardWell clipboardWell)
        {
            // Matches only on WellNo, so a different object with the same number still finds the
            // stored well.
            ClipboardWell innerClipboardWell = this.m_wells.FirstOrDefault(n => n.WellNo == clipboardWell.WellNo);
            if (innerClipboardWell != null)
            {
                return innerClipboardWell.Well;
            }
            return null;
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            throw new System.NotImplementedException();
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            if (reader.MoveToContent() == XmlNodeType.Element && reader.Name == CLIPBOARD_WELLS)
            {
                // Loops until the reader reaches an end element or the end of input; each pass
                // advances two nodes before testing for well elements.
                while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                {
                    reader.Read();
                    reader.Read();
                    // Each well parses itself and moves one node on, and this loop then steps one
                    // more node before testing the next name.
                    while (reader.Name == ClipboardWell.CLIPBOARD_WELL)
                    {
                        ClipboardWell clipboardWell = new ClipboardWell();
                        clipboardWell.ReadXml(reader);
                        this.m_wells.Add(clipboardWell);
                        reader.Read();
                    }

                    if (reader.MoveToContent() == XmlNodeType.Element && reader.Name == DEFAULT_OPTICAL_PATH_DYE_NAME_LIST)
                    {
                        // Each dye name was written as its own element with this name, so reading
                        // continues while names match, adding the value of each element or text
                        // node reached.
                        while (reader.Name == DEFAULT_OPTICAL_PATH_DYE_NAME_LIST)
                        {
                            reader.Read();
                            if (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.Text)
                            {
                                this.DefaultOpticalPathDyeNameList.Add(reader.Value);
                            }
                        }
                    }
                }
            }
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(CLIPBOARD_WELLS);

            foreach (ClipboardWell w in this.m_wells)
            {
                w.WriteXml(writer);
            }
            
            foreach (var dyeName in this.DefaultOpticalPathDyeNameList)
            {
                // One element per dye name, all sharing the list's name.
                writer.WriteElementString(DEFAULT_OPTICAL_PATH_DYE_NAME_LIST, dyeName);
            }
            
            writer.WriteEndElement();
        }
    }
}
