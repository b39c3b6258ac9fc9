/*
 * Moves run data between two XML forms: a flat form of packets whose fluorescence readings are
 * BinHex text, and a nested graph of segment, element, well, optic path and step dictionaries
 * written by a DataContractSerializer. Reading parses the flat XML twice from one stream: the
 * XmlSerializer supplies the header values, and an XmlDocument supplies the packet nodes that
 * ParseBinHexData decodes into the graph. Writing goes the other way: ParseStructureData flattens
 * the graph back into packets, and the XmlSerializer writes them with no indentation and no
 * declaration. ConvertTo picks the direction from the requested format and works on whole files or
 * memory streams.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Xml;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.InstrumentDataConversion
{
    /// <summary>
    /// Provides methods for copying and converting instrument data between formats
    /// </summary>
    public class InstrumentData
    {      
        //XmlSerializer used to process instrument data XML based on custom serialize/deserialize logic 
        private static XmlSerializer s_xmlSerializer;
        //DataContractSerializer used to process instrument data based on preferred DataContractSerializer logic
        private static DataContractSerializer s_dataContractSerializer;

        /// <summary>
        /// Both serializers are built once per process and reused by every method below, because
        /// building an XmlSerializer generates its type mapping and is costly.
        /// </summary>
        static InstrumentData()
        {
            s_xmlSerializer = new XmlSerializer(typeof(XmlInstrumentData));
            s_dataContractSerializer = new DataContractSerializer(typeof(PlateRunInstrumentData));
        }

        /// <summary>
        /// Reads instrument data from a file and converts it to PlateRunInstrumentData
        /// </summary>
        /// <param name="filename">Fully qualified path to an instrument data file</param>
        /// <returns>PlateRunInstrumentData containing contents of instrument data file</returns>
        public static IPlateRunInstrumentData ReadPlateRunIntrumentData(string filename)
        {
            // FileMode.Open throws if the file does not exist. The stream is closed once the parse
            // returns, so the returned object keeps no file handle.
            using (FileStream fsInput = new FileStream(filename, FileMode.Open))
            {
                return ReadPlateRunIntrumentData(fsInput);
            }
        }

        /// <summary>
        /// Reads instrument data from a stream and converts it to PlateRunInstrumentData
        /// </summary>
        /// <param name="input">Stream containing an instrument data</param>
        /// <returns>PlateRunInstrumentData containing contents of instrument data file</returns>
        public static IPlateRunInstrumentData ReadPlateRunIntrumentData(Stream input)
        {
            // This starts as an empty graph and is filled only by ParseBinHexData; the header
            // fields are copied in after all packets are parsed.
            PlateRunInstrumentData dataContractData = new PlateRunInstrumentData();
            XmlInstrumentData xmlData;

            // The XmlSerializer pass is used only for the header fields copied below; packets are
            // taken from the raw nodes instead. Disposing a reader made by XmlReader.Create leaves
            // the stream open by default, and the rewind below depends on that.
            using (XmlReader xmlReader = XmlReader.Create(input))
            {
                xmlData = (XmlInstrumentData)s_xmlSerializer.Deserialize(xmlReader);
            }

            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver keeps the load from fetching any external DTD or entity that the XML
            // refers to.
            xmlDoc.XmlResolver = null;
            // Rewinds so the document load sees the whole input again. This requires a seekable
            // stream.
            input.Seek(0, SeekOrigin.Begin);
            xmlDoc.Load(input);
            // Selects elements three levels down (children of the root's children) that carry both
            // a Segment and an Element attribute. Each match is one packet of BinHex text.
            XmlNodeList nodeList = xmlDoc.SelectNodes("/*/*/*[@Segment and @Element]");

            foreach (XmlNode node in nodeList)
            {
                // Every packet adds to the same graph, so later packets add readings to segments
                // and elements created by earlier ones.
                ParseBinHexData(node, dataContractData);
            }

            // The lists and arrays are assigned by reference, so the returned object shares them
            // with the deserialized XmlInstrumentData.
            dataContractData.ExperimentElapsedTime = xmlData.ExperimentElapsedTime;
            dataContractData.ExperimentRunTime = xmlData.ExperimentRunTime;
            dataContractData.leftAverage1 = xmlData.LeftAverage1;
            dataContractData.leftTemp1 = xmlData.LeftTemp1;
            dataContractData.tempZone1 = xmlData.TempZone1;
            dataContractData.tempZone2 = xmlData.TempZone2;
            dataContractData.tempZone3 = xmlData.TempZone3;
            dataContractData.tempZone4 = xmlData.TempZone4;
            dataContractData.tempZone5 = xmlData.TempZone5;
            dataContractData.tempZone6 = xmlData.TempZone6;

            return dataContractData;
        }

        /// <summary>
        /// Writes instrument data to a file given a PlateRunInstrumentData
        /// </summary>
        /// <param name="filename">Fully qualified path to write to</param>
        /// <param name="plateRunInstrumentData">Data to write</param>
        public static void WritePlateRunIntrumentData(string filename, IPlateRunInstrumentData plateRunInstrumentData)
        {
            // The cast requires the concrete PlateRunInstrumentData; any other implementation of
            // the interface throws InvalidCastException. After the cast, overload resolution picks
            // the private file overload below, because its parameter type is the exact match.
            WritePlateRunIntrumentData(filename, (PlateRunInstrumentData)plateRunInstrumentData);
        }

        /// <summary>
        /// Writes instrument data to a stream given a PlateRunInstrumentData
        /// </summary>
        /// <param name="plateRunInstrumentData">Data to write</param>
        /// <returns>Stream containing instrument data</returns>
        public static Stream WritePlateRunIntrumentData(PlateRunInstrumentData plateRunInstrumentData)
        {
            XmlInstrumentData xmlData = new XmlInstrumentData();

            // Flattens the graph into header fields and packets before anything is written, so a
            // failure here leaves no partial stream.
            ParseStructureData(plateRunInstrumentData, xmlData);

            XmlWriterSettings settings = new XmlWriterSettings();
            // These are the same writer settings as the file overload and ConvertToInstrumentData,
            // so all three emit the same unindented, declaration-free layout.
            settings.Indent = false;
            settings.OmitXmlDeclaration = true;
            MemoryStream memoryStream = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(memoryStream, settings))
            {
                s_xmlSerializer.Serialize(writer, xmlData);
            }

            // Rewinds so the caller reads from the first byte. The caller owns the returned stream
            // and must dispose it.
            memoryStream.Seek(0, SeekOrigin.Begin);

            return memoryStream;
        }

        private static void WritePlateRunIntrumentData(string filename, PlateRunInstrumentData plateRunInstrumentData)
        {

            XmlInstrumentData xmlData = new XmlInstrumentData();

            ParseStructureData(plateRunInstrumentData, xmlData);

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = false;
            settings.OmitXmlDeclaration = true;
            // XmlWriter.Create with a path creates the file or overwrites an existing one.
            using (XmlWriter writer = XmlWriter.Create(filename, settings))
            {
                s_xmlSerializer.Serialize(writer, xmlData);
            }

        }

        /// <summary>
        /// Converts from one format to another
        /// </summary>
        /// <param name="format">Format to convert to</param>
        /// <param name="filename">Name and path of file to convert</param>
        public static void ConvertTo(InstrumentDataFormat format, string filename)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open))
                {
                    // SetLength grows the internal buffer to the file size, so GetBuffer has room
                    // to receive the whole file directly. The position stays at 0, so ConvertTo
                    // reads from the first byte.
                    memoryStream.SetLength(fs.Length);
                    fs.Read(memoryStream.GetBuffer(), 0, (int)fs.Length);
                }

                // The conversion runs before FileMode.Create truncates the source file, so if
                // ConvertTo throws, the original content stays on disk.
                // A format other than PC or Instrument returns null here, and the using block
                // then throws on convertedData.Length after the file has already been
                // truncated.
                using (MemoryStream convertedData = ConvertTo(format, memoryStream))
                {
                    using (FileStream fs = new FileStream(filename, FileMode.Create))
                    {
                        // GetBuffer can be longer than the content, so only Length bytes are
                        // written. The rest of the buffer would be trailing garbage in the file.
                        fs.Write(convertedData.GetBuffer(), 0, (int)convertedData.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Converts from one format to another
        /// </summary>
        /// <param name="format">Format to convert to</param>
        /// <param name="inStream">Stream to convert from</param>
        /// <returns>Stream containing converted data</returns>
        public static MemoryStream ConvertTo(InstrumentDataFormat format, MemoryStream inStream)
        {
            // PC output is the DataContractSerializer graph, and Instrument output is the flat
            // packet XML. The input must already be in the opposite format and positioned at its
            // start.
            if (format == InstrumentDataFormat.PC)
            {
                return ConvertToPCData(inStream);
            }
            else if (format == InstrumentDataFormat.Instrument)
            {
                return ConvertToInstrumentData(inStream);
            }

            return null;
        }

        /// <summary>
        /// Uses the same steps as the public stream reader. The difference is that the built graph
        /// is then serialized with the DataContractSerializer instead of being returned as an
        /// object.
        /// </summary>
        private static MemoryStream ConvertToPCData(MemoryStream inStream)
        {
            PlateRunInstrumentData dataContractData = new PlateRunInstrumentData();
            XmlInstrumentData xmlData;

            using (XmlReader xmlReader = XmlReader.Create(inStream))
            {
                xmlData = (XmlInstrumentData)s_xmlSerializer.Deserialize(xmlReader);
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // The rewind works because disposing the XmlReader above leaves inStream open.
            inStream.Seek(0, SeekOrigin.Begin);
            xmlDoc.Load(inStream);
            XmlNodeList nodeList = xmlDoc.SelectNodes("/*/*/*[@Segment and @Element]");

            foreach (XmlNode node in nodeList)
            {
                ParseBinHexData(node, dataContractData);
            }

            dataContractData.ExperimentElapsedTime = xmlData.ExperimentElapsedTime;
            dataContractData.ExperimentRunTime = xmlData.ExperimentRunTime;
            dataContractData.leftAverage1 = xmlData.LeftAverage1;
            dataContractData.leftTemp1 = xmlData.LeftTemp1;
            dataContractData.tempZone1 = xmlData.TempZone1;
            dataContractData.tempZone2 = xmlData.TempZone2;
            dataContractData.tempZone3 = xmlData.TempZone3;
            dataContractData.tempZone4 = xmlData.TempZone4;
            dataContractData.tempZone5 = xmlData.TempZone5;
            dataContractData.tempZone6 = xmlData.TempZone6;

            MemoryStream memoryStream = new MemoryStream();
            s_dataContractSerializer.WriteObject(memoryStream, dataContractData);
            // Rewound so the file overload of ConvertTo can copy it out from the start.
            memoryStream.Seek(0, SeekOrigin.Begin);

            return memoryStream;
        }

        private static MemoryStream ConvertToInstrumentData(MemoryStream inStream)
        {
            XmlInstrumentData xmlData = new XmlInstrumentData();
            PlateRunInstrumentData dataContractData;

            // Reads the graph with default reader quotas. The true argument makes ReadObject check
            // that the reader is on the root element expected for PlateRunInstrumentData before it
            // reads.
            using (XmlDictionaryReader dictionaryReader = XmlDictionaryReader.CreateTextReader(inStream, new XmlDictionaryReaderQuotas()))
            {
                dataContractData = (PlateRunInstrumentData)s_dataContractSerializer.ReadObject(dictionaryReader, true);
            }

            // From here on, the steps match the public stream writer: flatten, then serialize
            // without indentation or declaration, then rewind.
            ParseStructureData(dataContractData, xmlData);

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = false;
            settings.OmitXmlDeclaration = true;
            MemoryStream memoryStream = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(memoryStream, settings))
            {
                s_xmlSerializer.Serialize(writer, xmlData);
            }

            memoryStream.Seek(0, SeekOrigin.Begin);

            return memoryStream;
        }

        /// <summary>
        /// Decodes one packet node and files each of its readings into the graph. Any missing level
        /// is created on the way down: segment, element, well, optic path, step, and finally the
        /// reading keyed by cycle.
        /// </summary>
        private static void ParseBinHexData(XmlNode node, PlateRunInstrumentData dataContractData)
        {
            // Each byte takes two hex characters, so 20 characters of text give a 10-byte buffer.
            byte[] binHexData = new byte[node.InnerText.Length / 2];

            // A separate reader over the node's own markup is needed because
            // ReadElementContentAsBinHex works on an XmlReader positioned on the element. The
            // single Read moves it onto that element.
            using (StringReader stringReader = new StringReader(node.OuterXml))
            using (XmlReader xmlReader = XmlReader.Create(stringReader))
            {
                xmlReader.Read();
                xmlReader.ReadElementContentAsBinHex(binHexData, 0, binHexData.Length);
            }

            DataPacket dataPacket = new DataPacket(binHexData);

            int wellCount = 0;
            int segmentNumber = dataPacket.SegmentNumber;
            int elementNumber = dataPacket.ElementNumber;
            // A mask of exactly 0x80 marks a ramp packet. Any other value, including 0, is treated
            // as plateau.
            SegmentElement segmentElement = dataPacket.PlateauMask == 0x80 ? SegmentElement.Ramp : SegmentElement.Plateau;
            int cycleIndex = dataPacket.CycleIndex;
            int rampStepIndex = dataPacket.RampStepIndex;
            // Temperature is carried as an integer scaled by 10, so a raw 625 becomes 62.5.
            // ParseStructureData multiplies by 10 to restore it.
            double temperature = dataPacket.Temperature / 10.0;

            SegmentData segmentData = null;
            try
            {
                // Get-or-create for the segment entry. The same pattern repeats for element, well,
                // path and step below, so each level is created only the first time its key
                // appears.
                if (dataContractData.SegmentDataList.ContainsKey(segmentNumber))
                {
                    segmentData = dataContractData.SegmentDataList[segmentNumber];
                }
                else
                {
                    segmentData = new SegmentData();
                    dataContractData.SegmentDataList.Add(segmentNumber, segmentData);
                }
            }
            catch (KeyNotFoundException)
            {
                segmentData = new SegmentData();
                dataContractData.SegmentDataList.Add(segmentNumber, segmentData);
            }

            SegmentElementData segmentElementData = null;
            try
            {
                if (segmentData.SegmentElementData.ContainsKey(elementNumber))
                {
                    segmentElementData = segmentData.SegmentElementData[elementNumber];
                }
                else
                {
                    segmentElementData = new SegmentElementData();
                    segmentData.SegmentElementData.Add(elementNumber, segmentElementData);
                }
            }
            catch (KeyNotFoundException)
            {
                segmentElementData = new SegmentElementData();
                segmentData.SegmentElementData.Add(elementNumber, segmentElementData);
            }

            // Walks six optic paths. Each path's array length sets how many wells it contributes,
            // and the position in that array becomes the well key, so the same index in different
            // paths refers to the same well.
            for (int paths = 0; paths < 6; paths++)
            {
                wellCount = dataPacket.DyeWellData[paths].Length;
                for (int wells = 0; wells < wellCount; wells++)
                {
                    ushort fluorescentValue = dataPacket.DyeWellData[paths][wells];

                    WellData wellData = null;
                    try
                    {
                        if (segmentElementData.WellData.ContainsKey(wells))
                        {
                            wellData = segmentElementData.WellData[wells];
                        }
                        else
                        {
                            wellData = new WellData();
                            segmentElementData.WellData.Add(wells, wellData);
                        }
                    }
                    catch (KeyNotFoundException)
                    {
                        wellData = new WellData();
                        segmentElementData.WellData.Add(wells, wellData);
                    }

                    OpticPathData opticalPathData = null;
                    try
                    {
                        if (wellData.PathData.ContainsKey(paths))
                        {
                            opticalPathData = wellData.PathData[paths];
                        }
                        else
                        {
                            opticalPathData = new OpticPathData();
                            wellData.PathData.Add(paths, opticalPathData);
                        }
                    }
                    catch (KeyNotFoundException)
                    {
                        opticalPathData = new OpticPathData();
                        wellData.PathData.Add(paths, opticalPathData);
                    }

                    // A fresh reading object for each well and path. Every reading from one packet
                    // shares that packet's temperature.
                    FluorescentData fluorescentData = new FluorescentData();
                    fluorescentData.Temperature = temperature;
                    fluorescentData.FluorescentValue = fluorescentValue;
                    StepData stepData = null;
                    StepData rampStepData = null;

                    if (segmentElement == SegmentElement.Plateau)
                    {
                        //Plateau data is concentrated into a single step to emulate real
                        //instrument data, specifically for PCR data. Partitioning by the
                        //temperature settings would leave plateau steps with continuous
                        //fluorescent data (e.g. PCR data taken during a temperature change)
                        //without data until the temperature change was complete.
                        int plateauStep = 0;
                        try
                        {
                            if (opticalPathData.PlateauStepData.ContainsKey(plateauStep))
                            {
                                stepData = opticalPathData.PlateauStepData[plateauStep];
                            }
                            else
                            {
                                stepData = new StepData();
                                opticalPathData.PlateauStepData.Add(plateauStep, stepData);
                            }
                        }
                        catch (KeyNotFoundException)
                        {
                            stepData = new StepData();
                            opticalPathData.PlateauStepData.Add(plateauStep, stepData);
                        }

                        // All plateau readings sit under step 0, keyed by cycle. A repeated cycle
                        // keeps the first reading and drops later ones, so re-reading a packet
                        // changes nothing.
                        if (!stepData.FluorescentStepData.ContainsKey(cycleIndex))
                        {
                            stepData.FluorescentStepData.Add(cycleIndex, fluorescentData);
                        }
                    }
                    else if(segmentElement == SegmentElement.Ramp)
                    {
                        try
                        {
                            // Ramp readings are keyed first by ramp step index and then by cycle.
                            // The same first-wins rule applies to a repeated cycle.
                            if (opticalPathData.RampMeltStepData.ContainsKey(rampStepIndex))
                            {
                                rampStepData = opticalPathData.RampMeltStepData[rampStepIndex];
                            }
                            else
                            {
                                rampStepData = new StepData();
                                opticalPathData.RampMeltStepData.Add(rampStepIndex, rampStepData);
                            }
                        }
                        catch (KeyNotFoundException)
                        {
                            rampStepData = new StepData();
                            opticalPathData.RampMeltStepData.Add(rampStepIndex, rampStepData);
                        }

                        if (!rampStepData.FluorescentStepData.ContainsKey(cycleIndex))
                        {
                            rampStepData.FluorescentStepData.Add(cycleIndex, fluorescentData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverses ParseBinHexData. The header fields are copied across; then, for each segment
        /// and element, one packet array is built and shared by all wells and paths of that
        /// element. Each packet gathers one reading per well and path, and the array is then
        /// appended to the packet list.
        /// </summary>
        private static void ParseStructureData(PlateRunInstrumentData plateRunInstrumentData, XmlInstrumentData xmlData)
        {

            xmlData.ExperimentElapsedTime = plateRunInstrumentData.ExperimentElapsedTime;
            xmlData.ExperimentRunTime = plateRunInstrumentData.ExperimentRunTime;
            xmlData.LeftAverage1 = plateRunInstrumentData.leftAverage1;
            xmlData.LeftTemp1 = plateRunInstrumentData.leftTemp1;
            xmlData.TempZone1 = plateRunInstrumentData.tempZone1;
            xmlData.TempZone2 = plateRunInstrumentData.tempZone2;
            xmlData.TempZone3 = plateRunInstrumentData.tempZone3;
            xmlData.TempZone4 = plateRunInstrumentData.tempZone4;
            xmlData.TempZone5 = plateRunInstrumentData.tempZone5;
            xmlData.TempZone6 = plateRunInstrumentData.tempZone6;


            foreach (KeyValuePair<int, SegmentData> segment in plateRunInstrumentData.SegmentDataList)
            {
                int segmentNumber = segment.Key;

                foreach (KeyValuePair<int, SegmentElementData> segmentElement in segment.Value.SegmentElementData)
                {
                    int elementNumber = segmentElement.Key;
                    // Reset for each element, so every element gets its own packet array. The
                    // array is sized by whichever plateau step or ramp dictionary is met first
                    // among that element's wells and paths.
                    DataPacket[] dataPacketArray = null;

                    foreach (KeyValuePair<int, WellData> well in segmentElement.Value.WellData)
                    {
                        int wellKey = well.Key;

                        foreach (KeyValuePair<int, OpticPathData> optic in well.Value.PathData)
                        {
                            int pathKey = optic.Key;

                            if (optic.Value.PlateauStepData.Count > 0)
                            {
                                foreach (KeyValuePair<int, StepData> step in optic.Value.PlateauStepData)
                                {
                                    if (dataPacketArray == null)
                                    {
                                        // Sized from the first plateau step's reading count. Cycle
                                        // keys then serve directly as indexes, so they must run
                                        // from 0 to that count minus 1; for example, 40 cycles are
                                        // keyed 0 to 39.
                                        dataPacketArray = new DataPacket[step.Value.FluorescentStepData.Count];

                                        for (int i = 0; i < dataPacketArray.Length; i++)
                                        {
                                            dataPacketArray[i] = new DataPacket();
                                        }
                                    }

                                    foreach (KeyValuePair<int, FluorescentData> fluorescent in step.Value.FluorescentStepData)
                                    {
                                        int fluorescentKey = fluorescent.Key;

                                        // The (byte) casts keep only the low eight bits, so
                                        // segment, element and cycle numbers must stay within 0 to
                                        // 255 to come back unchanged.
                                        dataPacketArray[fluorescentKey].SegmentNumber = (byte)segmentNumber;
                                        dataPacketArray[fluorescentKey].ElementNumber = (byte)elementNumber;
                                        dataPacketArray[fluorescentKey].PlateauMask = 0;
                                        dataPacketArray[fluorescentKey].CycleIndex = (byte)fluorescentKey;
                                        dataPacketArray[fluorescentKey].RampStepIndex = 0;
                                        // Scales back to the integer form that ParseBinHexData
                                        // reads: 62.5 becomes 625. The cast drops anything past
                                        // tenths, so 62.57 also becomes 625.
                                        dataPacketArray[fluorescentKey].Temperature = (ushort)(fluorescent.Value.Temperature * 10);
                                        dataPacketArray[fluorescentKey].DyeWellData[pathKey][wellKey] = fluorescent.Value.FluorescentValue;
                                    }
                                }
                            }
                            else if (optic.Value.RampMeltStepData.Count > 0)
                            {
                                // Reached only when a path has no plateau data, so a path holding
                                // both kinds keeps only its plateau readings.
                                foreach (KeyValuePair<int, StepData> step in optic.Value.RampMeltStepData)
                                {
                                    int rampKey = step.Key;

                                    if (dataPacketArray == null)
                                    {
                                        // Sized by the number of ramp steps. Ramp keys serve as
                                        // indexes and must run from 0 to that count minus 1.
                                        dataPacketArray = new DataPacket[optic.Value.RampMeltStepData.Count];

                                        for (int i = 0; i < dataPacketArray.Length; i++)
                                        {
                                            dataPacketArray[i] = new DataPacket();
                                        }
                                    }

                                    // Every reading in one ramp step writes to the same packet
                                    // with CycleIndex 0. If a step holds several cycles, the one
                                    // enumerated last is what remains.
                                    foreach (KeyValuePair<int, FluorescentData> fluorescent in step.Value.FluorescentStepData)
                                    {
                                        dataPacketArray[rampKey].SegmentNumber = (byte)segmentNumber;
                                        dataPacketArray[rampKey].ElementNumber = (byte)elementNumber;
                                        dataPacketArray[rampKey].PlateauMask = 0x80;
                                        dataPacketArray[rampKey].CycleIndex = 0;
                                        dataPacketArray[rampKey].RampStepIndex = (byte)rampKey;
                                        dataPacketArray[rampKey].Temperature = (ushort)(fluorescent.Value.Temperature * 10);
                                        dataPacketArray[rampKey].DyeWellData[pathKey][wellKey] = fluorescent.Value.FluorescentValue;
                                    }
                                }
                            }
                        }
                    }

                    // An element whose paths hold no step data leaves the array null and adds no
                    // packets.
                    if (dataPacketArray != null)
                    {
                        foreach (DataPacket dataPacket in dataPacketArray)
                        {
                            // Packets are appended in the dictionaries' segment-then-element
                            // enumeration order, and within an element in index order.
                            xmlData.DataPacketList.Add(dataPacket);
                        }
                    }
                }
            }
        }
    }
}
