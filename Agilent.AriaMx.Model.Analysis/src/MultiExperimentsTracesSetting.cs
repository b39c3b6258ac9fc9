/*
 * Stores whether traces from several experiments are shown together, and a list pairing each
 * experiment name with a data series colour. WriteXml writes IsEnabled and TracesDataCollection as
 * children of the element the caller opened. ReadXml expects that wrapper element, named
 * MultiExperimentsTracesSetting, and walks its subtree. Loaded entries are appended to TracesData,
 * so reading into a populated instance keeps the old entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// This class contains multi experiments traces setting data.
    /// </summary>
    public class MultiExperimentsTracesSetting : IXmlSerializable
    {

        #region Private Constants
        //Constants used when saving and loading xml elements
        private const string MULTI_EXPERIMENTS_TRACES_SETTING_CS = "MultiExperimentsTracesData.cs";
        /// <summary>
        /// Name of the wrapper element. ReadXml requires the reader to be on it and ignores it when
        /// the subtree walk meets it.
        /// </summary>
        private const string MULTI_EXPERIMENTS_TRACES_SETTING = "MultiExperimentsTracesSetting";
        private const string IS_ENABLED = "IsEnabled";
        private const string TRACES_DATA_COLLECTION = "TracesDataCollection";
        private const string TRACES_DATA = "TracesData";
        private const string DATA_SERIES_COLOR = "DataSeriesColor";
        private const string EXPERIMENT_NAME = "ExperimentName";
        #endregion

        /// <summary>
        /// Default Constructor that creates collction of Traces data
        /// </summary>
        public MultiExperimentsTracesSetting()
        {
            // Starts as an empty list; the public setter lets callers replace it.
            TracesData = new List<TracesData>();
        }

        /// <summary>
        /// Gets the boolean that represents if multi experiments traces appearance is enabled or not
        /// </summary>
        public bool IsEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Traces data collection
        /// </summary>
        public List<TracesData> TracesData
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the schema of MultiExperimentsTraces setting class
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the multi experiments traces setting from the xml
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            if (reader.MoveToContent() == XmlNodeType.Element
                && reader.LocalName == MULTI_EXPERIMENTS_TRACES_SETTING)
            {
                // ReadSubtree limits reading to this element. Closing it at the end leaves the
                // outer reader on the element's end tag.
                XmlReader tracesSetting = reader.ReadSubtree();
                while (tracesSetting.Read())
                {
                    if (tracesSetting.MoveToContent() == XmlNodeType.Element)
                    {
                        switch (tracesSetting.LocalName)
                        {
                            case MULTI_EXPERIMENTS_TRACES_SETTING:
                                break;
                            case IS_ENABLED:
                                // Steps into the text node. Convert.ToBoolean accepts "true" or
                                // "false" in any letter case, which is what WriteValue(bool)
                                // produces, and throws on anything else.
                                tracesSetting.Read();
                                IsEnabled = Convert.ToBoolean(tracesSetting.Value);
                                break;
                            case TRACES_DATA_COLLECTION:
                                // An empty collection is skipped. ReadToDescendant moves to the
                                // first TracesData element, ReadToNextSibling to each one after
                                // it, and a missing attribute is stored as null.
                                if (!tracesSetting.IsEmptyElement && tracesSetting.ReadToDescendant(TRACES_DATA))
                                {
                                    do
                                    {
                                        TracesData tracesData =
                                            new TracesData();
                                        tracesData.DataSeriesColor = tracesSetting[DATA_SERIES_COLOR];
                                        tracesData.ExperimentName = tracesSetting[EXPERIMENT_NAME];

                                        this.TracesData.Add(tracesData);
                                    }
                                    while (tracesSetting.ReadToNextSibling(TRACES_DATA));
                                }
                                break;
                            default:
                                // Unknown elements are logged and the walk continues.
                                ReadXmlError.LogUnexpectedNode((MULTI_EXPERIMENTS_TRACES_SETTING_CS), tracesSetting.Name);
                                break;
                        }
                    }
                }
                tracesSetting.Close();
            }
        }

        /// <summary>
        /// Writes the multi experiments traces setting into the xml
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(IS_ENABLED);
            writer.WriteValue(IsEnabled);
            // WriteFullEndElement always writes a separate end tag, so even an empty collection is
            // not self-closing; ReadXml then finds no descendant and adds nothing.
            writer.WriteFullEndElement();

            writer.WriteStartElement(TRACES_DATA_COLLECTION);
            for (int i = 0; i < this.TracesData.Count; i++)
            {
                writer.WriteStartElement(TRACES_DATA);
                writer.WriteAttributeString(DATA_SERIES_COLOR, this.TracesData[i].DataSeriesColor);
                writer.WriteAttributeString(EXPERIMENT_NAME, this.TracesData[i].ExperimentName);
                writer.WriteFullEndElement();
            }
            writer.WriteFullEndElement();
        }

    }
}
