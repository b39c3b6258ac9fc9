/*
 * Maps dye names to DyeAmplificationEfficiency entries through an indexer that creates a missing
 * entry when it is read. The entries are stored as attributes of DyeAmplificationEfficiency
 * elements inside a DyeEfficiencies element, using the invariant culture. ReadXml adds only dyes
 * that are not already present, and Clone builds a new instance through the auto-creating indexer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Globalization;

using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Model.Analysis
{
    public class DyeEfficiencies : Dictionary<string, DyeAmplificationEfficiency>, IXmlSerializable, ICloneable
    {
        #region Private Fields
        private const string DYE_EFFICIENCIES_CS = "DyeEfficiencies.cs";
        private const string DYE_EFFICIENCIES = "DyeEfficiencies";
        private const string DYE_AMPLIFICATION_EFFICIENCIES = "DyeAmplificationEfficiency";
        #endregion
        
        #region Public methods
        /// <summary>
        /// Hides the dictionary indexer. Reading an absent name adds and returns a new entry built
        /// from that name, so lookups never throw KeyNotFoundException but do grow the dictionary;
        /// use ContainsKey to test for a name without adding it.
        /// </summary>
        public new DyeAmplificationEfficiency this[string dyeName]
        {
            get
            {
                if (!ContainsKey(dyeName))
                {
                    Add(dyeName, new DyeAmplificationEfficiency(dyeName));
                }
                return base[dyeName];
            }
           
        }       
        #endregion
        
        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Deserialize the Dye Efficiencies from the given XML node.
        /// </summary>
        /// <param name="reader"> The source of the XML stream.</param>
        public void ReadXml(XmlReader reader)
        {
            // If the reader is not on a DyeEfficiencies element, the position is logged and
            // nothing is read. ReadSubtree limits reading to that element, and closing the subtree
            // reader moves the outer reader to the element's end.
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == DYE_EFFICIENCIES)
            {
                XmlReader sr = reader.ReadSubtree();
                while (sr.Read())
                {
                    if (sr.MoveToContent() == XmlNodeType.Element)
                    {
                        switch (sr.LocalName)
                        {
                            case DYE_EFFICIENCIES: break;

                            case DYE_AMPLIFICATION_EFFICIENCIES:
                                DyeAmplificationEfficiency dyeAmplificationEfficiency = new DyeAmplificationEfficiency(sr["DyeName"]);
                                dyeAmplificationEfficiency.Slope = Convert.ToDouble(sr["Slope"], CultureInfo.InvariantCulture);
                                dyeAmplificationEfficiency.Efficiency = Convert.ToDouble(sr["Efficiency"], CultureInfo.InvariantCulture);
                                dyeAmplificationEfficiency.DyeName = sr["DyeName"];

                                // When a dye name repeats, or is already in the dictionary, the
                                // existing entry is kept and the new one is discarded.
                                if (!this.ContainsKey(dyeAmplificationEfficiency.DyeName))
                                {
                                    this.Add(dyeAmplificationEfficiency.DyeName, dyeAmplificationEfficiency);
                                }

                                break;

                            default:
                                ReadXmlError.LogUnexpectedNode(DYE_EFFICIENCIES_CS, sr.Name);
                                break;
                        }
                    }
                }
                sr.Close();
            }
            else
            {
                ReadXmlError.LogWrongXmlReaderPosition(DYE_EFFICIENCIES_CS, reader.NodeType.ToString(), reader.LocalName);
            }
        }

        /// <summary>
        /// Serialize the Dye Efficiencies into the given XML writer.
        /// </summary>
        /// <param name="writer">The XML writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(DYE_EFFICIENCIES);

            foreach (string dyeName in this.Keys)
            {
                writer.WriteStartElement(DYE_AMPLIFICATION_EFFICIENCIES);

                // Here the indexer is used only on existing keys, so it adds nothing while Keys is
                // being enumerated.
                writer.WriteAttributeString("Slope", this[dyeName].Slope.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Efficiency", this[dyeName].Efficiency.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("DyeName", this[dyeName].DyeName.ToString());

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion

        #region ICloneable
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        public DyeEfficiencies Clone()
        {
            DyeEfficiencies efficiencies = new DyeEfficiencies();
            foreach (string key in Keys)
            {
                // The indexer creates each entry in the copy with the key as its dye name, and
                // Efficiency is then copied from the source entry.
                efficiencies[key].Efficiency = this[key].Efficiency;
            }
            return efficiencies;
        }
        #endregion
    }
}
