/*
 * Tests how plate run data moves between three forms: the in-memory PlateRunInstrumentData, the
 * instrument's XML packet format, and the PC data contract format. MakeRun builds a small run in
 * which every reading encodes its offset, well, dye and index through Value. That lets
 * AssertSameRun recompute each expected reading after a round trip, and lets a second run written
 * with another offset be told apart. WriteXml and ReadXml wrap InstrumentData's stream writer and
 * reader. The other tests cover file conversion both ways, truncated and altered input, the
 * instrument socket holding packets back for a lost cycle, and the split of a raw reading buffer
 * into each dye's plate wells.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.InstrumentDataConversion;
using Agilent.AriaMx.Model.PlateRunData;
using Xunit;

namespace Program.Tests
{
    public class InstrumentDataTests
    {
        /// <summary>
        /// A plate run as the run collects it: segment 0 holds a plateau (element 1) read over three cycles,
        /// segment 1 a melt ramp (element 0) read in four steps; wells 0, 5 and 95, dyes 0 and 2.
        /// </summary>
        private static PlateRunInstrumentData MakeRun(ushort offset)
        {
            var run = new PlateRunInstrumentData();
            // Header fields get distinct values that AssertSameRun checks one by one after each
            // round trip.
            run.ExperimentElapsedTime = 3725;
            run.ExperimentRunTime = new DateTime(2014, 5, 6, 7, 8, 9);
            run.leftAverage1[2] = 60.25;
            run.leftTemp1.Add(94.5);
            run.tempZone3.Add(7);
            // Segments and elements must exist before the well loop indexes into them; their keys
            // (segment 0 element 1, segment 1 element 0) are the ones AssertSameRun looks up.
            run.SegmentDataList.Add(0, new SegmentData());
            run.SegmentDataList.Add(1, new SegmentData());
            run.SegmentDataList[0].SegmentElementData.Add(1, new SegmentElementData());
            run.SegmentDataList[1].SegmentElementData.Add(0, new SegmentElementData());
            foreach (int well in new[] { 0, 5, 95 })
            {
                var plateauWell = new WellData();
                var meltWell = new WellData();
                run.SegmentDataList[0].SegmentElementData[1].WellData.Add(well, plateauWell);
                run.SegmentDataList[1].SegmentElementData[0].WellData.Add(well, meltWell);
                foreach (int dye in new[] { 0, 2 })
                {
                    var plateau = new OpticPathData();
                    var melt = new OpticPathData();
                    plateauWell.SetPathDataByIndex(dye, plateau);
                    meltWell.SetPathDataByIndex(dye, melt);
                    // Each plateau path has a single step, key 0, which holds all three cycles.
                    plateau.PlateauStepData.Add(0, new StepData());
                    for (int cycle = 0; cycle < 3; cycle++)
                    {
                        // Cycle readings use indices 0 to 2, all at temperature 60.
                        plateau.PlateauStepData[0].FluorescentStepData.Add(cycle, new FluorescentData { Temperature = 60, FluorescentValue = Value(offset, well, dye, cycle) });
                    }
                    for (int step = 0; step < 4; step++)
                    {
                        melt.RampMeltStepData.Add(step, new StepData());
                        // Each melt step gets its own StepData with one reading at key 0;
                        // temperature rises 0.5 per step, from 65 to 66.5, and indices 10 to 13
                        // keep these values apart from the plateau cycles.
                        melt.RampMeltStepData[step].FluorescentStepData.Add(0, new FluorescentData { Temperature = 65 + step * 0.5, FluorescentValue = Value(offset, well, dye, 10 + step) });
                    }
                }
            }
            return run;
        }

        private static ushort Value(ushort offset, int well, int dye, int index)
        {
            // Packs its inputs into one ushort: offset 1000, well 95, dye 2, index 12 gives 1000 +
            // 9500 + 20 + 12 = 10532. dye * 10 + index stays below 100, so values never collide
            // within a run. The largest value used, 3000 + 9500 + 20 + 13 = 12533, fits in a
            // ushort.
            return (ushort)(offset + well * 100 + dye * 10 + index);
        }

        private static void AssertSameRun(PlateRunInstrumentData run, ushort offset)
        {
            Assert.Equal(3725, run.ExperimentElapsedTime);
            Assert.Equal(new DateTime(2014, 5, 6, 7, 8, 9), run.ExperimentRunTime);
            Assert.Equal(60.25, run.leftAverage1[2]);
            Assert.Equal(new[] { 94.5 }, run.leftTemp1);
            Assert.Equal(new[] { 7 }, run.tempZone3);
            // Keys are sorted first so that dictionary order plays no part in the check.
            Assert.Equal(new[] { 0, 1 }, run.SegmentDataList.Keys.OrderBy(k => k));
            // Single with a key filter fails if the element is missing, unlike an indexer lookup
            // further on.
            SegmentElementData plateau = run.SegmentDataList[0].SegmentElementData.Single(e => e.Key == 1).Value;
            SegmentElementData melt = run.SegmentDataList[1].SegmentElementData.Single(e => e.Key == 0).Value;
            // Three cycles were written (indices 0 to 2), and the element must report 3 as its
            // LastCycleNumber.
            Assert.Equal(3, plateau.LastCycleNumber);
            foreach (int well in new[] { 0, 5, 95 })
            {
                foreach (int dye in new[] { 0, 2 })
                {
                    // Single requires exactly one plateau step per well and dye, the step 0 that
                    // MakeRun added.
                    StepData cycles = plateau.WellData[well].PathData[dye].PlateauStepData.Single().Value;
                    Assert.Equal(new[] { Value(offset, well, dye, 0), Value(offset, well, dye, 1), Value(offset, well, dye, 2) },
                        cycles.FluorescentStepData.OrderBy(c => c.Key).Select(c => c.Value.FluorescentValue));
                    Assert.All(cycles.FluorescentStepData.Values, c => Assert.Equal(60, c.Temperature));
                    OpticPathData ramp = melt.WellData[well].PathData[dye];
                    // Melt readings are compared in step order, 0 to 3, against Value with indices
                    // 10 to 13.
                    Assert.Equal(Enumerable.Range(10, 4).Select(i => Value(offset, well, dye, i)),
                        Enumerable.Range(0, 4).Select(s => ramp.RampMeltStepData[s].FluorescentStepData[0].FluorescentValue));
                    Assert.Equal(new[] { 65, 65.5, 66, 66.5 }, Enumerable.Range(0, 4).Select(s => ramp.RampMeltStepData[s].FluorescentStepData[0].Temperature));
                }
            }
        }

        private static string WriteXml(ushort offset)
        {
            using (PlateRunInstrumentData run = MakeRun(offset))
            using (var reader = new StreamReader(InstrumentData.WritePlateRunIntrumentData(run)))
            {
                return reader.ReadToEnd();
            }
        }

        private static PlateRunInstrumentData ReadXml(string xml)
        {
            // The string is turned back into UTF-8 bytes, so any edit a test makes to the XML text
            // is what the reader parses.
            return (PlateRunInstrumentData)InstrumentData.ReadPlateRunIntrumentData(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        [Fact]
        public void PlateRunIsWrittenAsInstrumentPacketsAndReadBack()
        {
            string xml = WriteXml(1000);

            // one packet per plateau cycle and per melt step, each a fixed 96-well by 6-dye record
            Assert.Equal(3, Regex.Matches(xml, "<Plateau Segment=\"0\" Element=\"1\">").Count);
            Assert.Equal(4, Regex.Matches(xml, "<Ramp Segment=\"1\" Element=\"0\">").Count);

            using (PlateRunInstrumentData back = ReadXml(xml))
            {
                AssertSameRun(back, 1000);
                // wells and dyes the run did not read come back from the fixed record as zeros
                SegmentElementData plateau = back.SegmentDataList[0].SegmentElementData[1];
                // 96 wells come back although MakeRun set only three.
                Assert.Equal(96, plateau.WellData.Count);
                Assert.Equal(6, plateau.WellData[5].PathData.Count);
                // Well 4 was never set and dye 1 of well 5 was never set; both read 0 at cycle 1.
                Assert.Equal(0, plateau.WellData[4].PathData[0].PlateauStepData[0].FluorescentStepData[1].FluorescentValue);
                Assert.Equal(0, plateau.WellData[5].PathData[1].PlateauStepData[0].FluorescentStepData[1].FluorescentValue);
            }
        }

        [Fact]
        public void SavedFileIsConvertedToThePcFormatAndBack()
        {
            // A unique name in the temp folder keeps repeated or parallel runs apart; the finally
            // block deletes the file whether or not the test passes.
            string file = Path.Combine(Path.GetTempPath(), "InstrumentDataTests-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                using (PlateRunInstrumentData run = MakeRun(2000))
                {
                    InstrumentData.WritePlateRunIntrumentData(file, run);
                }

                // the PC format is the data contract that storage reads when conversion is switched off
                InstrumentData.ConvertTo(InstrumentDataFormat.PC, file);
                using (var stream = new FileStream(file, FileMode.Open))
                using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(stream, new XmlDictionaryReaderQuotas()))
                using (var pc = (PlateRunInstrumentData)new DataContractSerializer(typeof(PlateRunInstrumentData)).ReadObject(reader, true))
                {
                    AssertSameRun(pc, 2000);
                }

                // Converting the same file back and reading it with InstrumentData shows that the
                // instrument-to-PC-to-instrument round trip keeps offset 2000 intact.
                InstrumentData.ConvertTo(InstrumentDataFormat.Instrument, file);
                using (var back = (PlateRunInstrumentData)InstrumentData.ReadPlateRunIntrumentData(file))
                {
                    AssertSameRun(back, 2000);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void BrokenFileThatFailsToConvertIsLeftAsItWas()
        {
            string file = Path.Combine(Path.GetTempPath(), "InstrumentDataTests-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                string xml = WriteXml(1000);
                // Half of the text cuts the document mid-way, so it cannot be parsed.
                File.WriteAllText(file, xml.Substring(0, xml.Length / 2));

                Assert.Throws<InvalidOperationException>(() => InstrumentData.ConvertTo(InstrumentDataFormat.PC, file));
                // The file still holds exactly the truncated text, so the failed conversion wrote
                // nothing over it.
                Assert.Equal(xml.Substring(0, xml.Length / 2), File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ReaderSkipsPacketsWithoutAddressAndKeepsTheFirstReadingOfACycle()
        {
            string xml = WriteXml(1000);
            // the same plateau cycles read again with other values
            string[] repeats = Regex.Matches(WriteXml(3000), "<Plateau [^>]*>[0-9A-Fa-f]*</Plateau>").Cast<Match>().Select(m => m.Value).ToArray();
            // a packet lacking its Element attribute is not read, though its record names segment 9
            string unaddressed = Regex.Replace(repeats[0], " Element=\"1\">..", " >09");
            // The extra packets go just before the closing tag, after every original packet.
            // AssertSameRun at offset 1000 then shows that the first reading of each cycle was
            // kept and the unaddressed packet was ignored.
            xml = xml.Replace("</DataPacketCollection>", string.Concat(repeats) + unaddressed + "</DataPacketCollection>");

            using (PlateRunInstrumentData back = ReadXml(xml))
            {
                AssertSameRun(back, 1000);
            }
        }

        [Fact]
        public void ReaderFailsOnBrokenFiles()
        {
            string xml = WriteXml(1000);

            // cut off mid-way, and without its header element: the XML reader of the file fails
            Assert.Throws<InvalidOperationException>(() => ReadXml(xml.Substring(0, xml.Length / 2)));
            // Removing only the ExperimentRunTime element also makes the read fail with
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => ReadXml(Regex.Replace(xml, "<ExperimentRunTime[^>]*>[^<]*</ExperimentRunTime>", string.Empty)));
            // a packet shorter than its fixed record runs out of bytes
            Match packet = Regex.Match(xml, "(<Plateau [^>]*>)([0-9A-Fa-f]*)</Plateau>");
            // The first plateau packet keeps only 200 of its hex digits, short of its fixed
            // record, so the failure is EndOfStreamException and not an XML error.
            string shortPacket = packet.Groups[1].Value + packet.Groups[2].Value.Substring(0, 200) + "</Plateau>";
            Assert.Throws<EndOfStreamException>(() => ReadXml(xml.Replace(packet.Value, shortPacket)));
        }

        /// <summary>
        /// A run of four cycles of one plateau, whose packets the instrument socket hands on: cycle 1 is lost, so cycle 2
        /// (and its repeat) waits while cycle 1 is asked for again; the first answer repeats cycle 0 and is dropped, which
        /// leaves no request open, so cycle 2 asks again; the second answer is cycle 1. Cycles 0, 1 and 2 are filed once.
        /// </summary>
        [Fact]
        public void PacketsHeldForALostCycleAreFiledOnceItIsRecovered()
        {
            // The instrument socket is a shared single instance, so its experiment key and
            // connection are saved here and restored in the finally block for other tests.
            InstrumentSocket socket = InstrumentSocket.GetInstrumentSocket();
            // OnDataPacketChanged is not public; reflection lets the test hand packets straight to
            // it with no instrument connected.
            MethodInfo handOn = typeof(InstrumentSocket).GetMethod("OnDataPacketChanged", BindingFlags.NonPublic | BindingFlags.Instance);
            string running = socket.CurrentRunningExperimentKey, active = socket.ActiveInstrumentConnection;
            var filed = new List<int>();
            try
            {
                // Set to match the run's ExperimentKey of "Gap" below.
                socket.CurrentRunningExperimentKey = "Gap";
                socket.ActiveInstrumentConnection = "0.0.0.0";
                using (var run = new PlateRunInstrumentData { ExperimentKey = "Gap" })
                {
                    // Set up as a monitored run: 4 cycles requested for segment 0, which collects
                    // data, on plateau element 1.
                    run.ResetForMonitorRun(0);
                    run.NumberOfCyclesRequested.Add(0, 4);
                    run.SegmentsThatCollectData.Add(0);
                    run.PlateausThatCollectData.Add(0, new List<int> { 1 });
                    // Records the cycle of each reading the run files, in filing order.
                    run.InstrumentDataChanged += (sender, e) => filed.Add(e.CycleIndex);
                    // Six 8-by-12 matrices shared by every packet; only the cycle numbers matter
                    // here, not the values.
                    FluorescentDataMatrix[] dyes = Enumerable.Range(0, 6).Select(d => new FluorescentDataMatrix(8, 12)).ToArray();
                    var packets = new Thread(() =>
                    {
                        // Each pair is a cycle and a flag. A flag of 1 sets the packet's last
                        // constructor argument, which is on only for the last two packets, the
                        // answers for cycles 0 and 1.
                        foreach (int[] packet in new[] { new[] { 0, 0 }, new[] { 2, 0 }, new[] { 2, 0 }, new[] { 0, 1 }, new[] { 1, 1 } })
                        {
                            handOn.Invoke(socket, new object[] { new FluorescentDataPacketEventArgs(0, (byte)packet[0], 60, 60, false, 1, 0, dyes, packet[1] == 1) });
                        }
                    });
                    // A background thread joined within 10 s turns a hang in the socket's waiting
                    // into a failed test; IsBackground keeps such a thread from holding the
                    // process open.
                    packets.IsBackground = true;
                    packets.Start();
                    Assert.True(packets.Join(10000));
                }
            }
            finally
            {
                socket.CurrentRunningExperimentKey = running;
                socket.ActiveInstrumentConnection = active;
            }

            // Checked after the socket is restored: cycle 3 was never sent, and neither the
            // repeated cycle 2 nor the repeated cycle 0 adds an entry.
            Assert.Equal(new[] { 0, 1, 2 }, filed);
        }

        /// <summary>
        /// A raw reading of four dyes, each a packet of a command byte and one ushort per well (well w of dye d reads
        /// d * 1000 + w), is split per dye into the wells of the plate, read by well and by row and column.
        /// </summary>
        [Theory]
        [InlineData(96, 8, 12)]
        [InlineData(384, 16, 24)]
        public void RawReadingIsSplitIntoEachDyesWellsOfThePlate(int wells, int rows, int columns)
        {
            var buffer = new List<byte>();
            for (int dye = 0; dye < 4; dye++)
            {
                // Per dye: one command byte, then one ushort per well in BitConverter's machine
                // byte order, so 96 wells give 1 + 192 = 193 bytes per dye.
                buffer.Add(0);
                for (int well = 0; well < wells; well++)
                {
                    buffer.AddRange(BitConverter.GetBytes((ushort)(dye * 1000 + well)));
                }
            }
            byte[] raw = buffer.ToArray();

            var plate = new PlateData(ref raw, wells);

            for (int dye = 0; dye < 4; dye++)
            {
                IFluorescentDataMatrix matrix = plate.GetFluorescentDataPacket(dye);
                // The matrix keeps well order: position w holds dye * 1000 + w.
                Assert.Equal(Enumerable.Range(dye * 1000, wells).Select(v => (ushort)v), matrix.FluorescentValues);
                // GetAt(1, 2) reads row 1, column 2, which is well 1 * columns + 2: well 14 on a
                // 96-well plate (3014 for dye 3), well 26 on a 384-well plate.
                Assert.Equal(dye * 1000 + columns + 2, matrix.GetAt(1, 2));
                // The last row and column is the last well, rows * columns - 1, which equals wells
                // - 1.
                Assert.Equal(dye * 1000 + wells - 1, matrix.GetAt(rows - 1, columns - 1));
            }
        }
    }
}
