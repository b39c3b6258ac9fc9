/*
 * Loads a comma-separated fluorescence file into the nested FluorescenceMockData tree and serves
 * it back as per-dye, per-well arrays for a chosen segment, plateau, step and cycle.
 * LoadMockFluorescenceData must run before GetFluorescenceData returns anything but zeros. Both
 * work on the shared fluorescenceData tree and the dye-name map, which persist across calls on the
 * same instance. Dye names become path indices in the order they first appear. The well and path
 * counts given to the constructor fix the size of every returned array.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    class MockOptics
    {
        /// <summary>
        /// Second dimension of every array GetFluorescenceData returns; wells with indices at or
        /// above it are loaded but never read back.
        /// </summary>
        int TOTAL_WELLS;
        /// <summary>
        /// First dimension of returned arrays; paths numbered at or above it by GetPathNumberForDye
        /// are stored but never returned.
        /// </summary>
        int TOTAL_OPTICSPATH;
        private string _FluorescenceDataFileName;
        /// <summary>
        /// Maps each dye name from the fifth column to a path index. It lives as long as the
        /// object, so indices stay stable across repeated loads.
        /// </summary>
        Dictionary<string, int> _DyeDictionary;

        /// <summary>
        /// The public setter lets callers swap in another tree; loads and lookups both go through
        /// whichever instance is current.
        /// </summary>
        public FluorescenceMockData fluorescenceData { get; set; }

        /// <summary>
        /// Only stores settings and creates empty containers; the file is not opened until
        /// LoadMockFluorescenceData is called.
        /// </summary>
        public MockOptics(string FluorescenceDataFileName, int TotalWells, int TotalOpticPaths)
        {
            TOTAL_WELLS = TotalWells;
            TOTAL_OPTICSPATH = TotalOpticPaths;
            _DyeDictionary = new Dictionary<string, int>();
            fluorescenceData = new FluorescenceMockData();
            _FluorescenceDataFileName = FluorescenceDataFileName;
        }

        /// <summary>
        /// Returns false if the file is missing or a data line has fewer than eight comma-separated
        /// fields, and true once every line is read. Rows added before a short line remain in
        /// fluorescenceData. A malformed number, or a type field that is not exactly one character,
        /// makes Convert throw, and the exception leaves the method after the finally block closes
        /// the file. A second call merges into the existing tree rather than replacing it.
        /// </summary>
        public bool LoadMockFluorescenceData()
        {
            bool retVal = false;
            // Skips exactly one header line at the top of the file.
            bool bHeaderInfo = true;
            string strLine;
            string[] strBlocks;
            FileStream fileStream = null;
            StreamReader r = null;

            int segment = -1;
            int plateau = -1;
            int well = -1;
            int dye = -1;
            int cycle = -1;
            int rampCycle = -1;
            // prevCycle and prevRampCycle number consecutive rows that share one cycle value.
            int prevCycle = -1;
            int prevRampCycle = -1;
            // prevWell, prevDye and rampCount track runs of non-plateau rows for the same well and
            // dye, and they change only in that branch.
            int prevWell = -1;
            int prevDye = -1;
            int rampCount = 0;
            ushort ftValue = 0;
            double temperature = 0.0;
            char dataType;

            SegmentData segmentData = null;
            PlateauData plateauData = null;
            WellData wellData = null;
            CycleData singleCycleData = null;
            StepData plateauCycleData = null;
            OpticPathData opticPathData = null;
            try
            {
                if (!File.Exists(_FluorescenceDataFileName))
                {
                    return retVal;
                }
                fileStream = new FileStream(_FluorescenceDataFileName, FileMode.Open, FileAccess.Read);

                r = new StreamReader(fileStream);

                while (!r.EndOfStream)
                {
                    if (bHeaderInfo)
                    {
                        bHeaderInfo = false;
                        r.ReadLine();
                    }
                    else
                    {
                        strLine = r.ReadLine();
                        strBlocks = strLine.Split(',');
                        // A short row stops the load at once; a blank line also splits into a
                        // single field and ends the load here.
                        if (strBlocks.Length < 8)
                        {
                            return retVal;
                        }
                        // Segment, plateau, well and cycle are 1-based in the file and stored
                        // 0-based. For example, the row 2,P,1,5,DyeA,3,1500,60.5 gives segment 1,
                        // plateau 0, well 4 and cycle 2.
                        segment = Convert.ToInt32(strBlocks[0]) - 1;
                        dataType = Convert.ToChar(strBlocks[1]);
                        plateau = Convert.ToInt32(strBlocks[2]) - 1;
                        well = Convert.ToInt32(strBlocks[3]) - 1;
                        // The path index follows first-appearance order: the first new dye name
                        // gets 0, the next gets 1, and so on.
                        dye = GetPathNumberForDye(strBlocks[4]);
                        cycle = Convert.ToInt32(strBlocks[5]) - 1;
                        // Counts consecutive rows with the same cycle regardless of well or dye:
                        // file cycles 3,3,3,4 give rampCycle 0,1,2,0. This index keys the plateau
                        // step list below.
                        rampCycle = (cycle == prevCycle) ? prevRampCycle + 1 : 0;
                        ftValue = Convert.ToUInt16(strBlocks[6]);
                        temperature = Convert.ToDouble(strBlocks[7]);
                        if (dye != -1)
                        {
                            prevCycle = cycle;
                            prevRampCycle = rampCycle;

                            // Each level below is fetched or created on demand, so rows can arrive
                            // in any order, and a missing level is built the first time it is
                            // referenced.
                            if (fluorescenceData.SegmentDataList.ContainsKey(segment))
                            {
                                segmentData = fluorescenceData.SegmentDataList[segment];
                            }
                            else
                            {
                                segmentData = new SegmentData();
                                fluorescenceData.SegmentDataList.Add(segment, segmentData);
                            }

                            if (segmentData.PlateauDataList.ContainsKey(plateau))
                            {
                                plateauData = segmentData.PlateauDataList[plateau];
                            }
                            else
                            {
                                plateauData = new PlateauData();
                                segmentData.PlateauDataList.Add(plateau, plateauData);
                            }

                            if (plateauData.WellDataList.ContainsKey(well))
                            {
                                wellData = plateauData.WellDataList[well];
                            }
                            else
                            {
                                wellData = new WellData();
                                plateauData.WellDataList.Add(well, wellData);
                            }

                            if (wellData.DyeDataList.ContainsKey(dye))
                            {
                                opticPathData = wellData.DyeDataList[dye];
                            }
                            else
                            {
                                opticPathData = new OpticPathData();
                                wellData.DyeDataList.Add(dye, opticPathData);
                            }

                            // Only an uppercase P marks a plateau row; every other type character
                            // goes to the ramp branch.
                            if (dataType == 'P')
                            {
                                if (opticPathData.PlateauCycleDataList.ContainsKey(rampCycle))
                                {
                                    plateauCycleData = opticPathData.PlateauCycleDataList[rampCycle];
                                }
                                else
                                {
                                    plateauCycleData = new StepData();
                                    opticPathData.PlateauCycleDataList.Add(rampCycle, plateauCycleData);
                                }

                                // For plateau rows, a repeated step and cycle overwrites the
                                // earlier value and temperature, so the last row wins.
                                if (plateauCycleData.FluorescentStepData.ContainsKey(cycle))
                                {
                                    singleCycleData = plateauCycleData.FluorescentStepData[cycle];
                                    singleCycleData.FluorescentValue = ftValue;
                                    singleCycleData.Temperature = temperature;
                                }
                                else
                                {
                                    singleCycleData = new CycleData();
                                    singleCycleData.FluorescentValue = ftValue;
                                    singleCycleData.Temperature = temperature;
                                    plateauCycleData.FluorescentStepData.Add(cycle, singleCycleData);
                                }
                            }
                            else
                            {
                                // rampCount restarts at 0 when the well or dye differs from the
                                // previous ramp row and otherwise grows by one, so a block of rows
                                // for well 4, path 0 numbers 0,1,2. A plateau row in between does
                                // not reset it.
                                if ((prevWell != well) || (prevDye != dye))
                                {
                                    rampCount = 0;
                                    prevWell = well;
                                    prevDye = dye;
                                }
                                else
                                {
                                    rampCount++;
                                }
                                singleCycleData = new CycleData();
                                singleCycleData.Temperature = temperature;
                                singleCycleData.FluorescentValue = ftValue;

                                try
                                {
                                    if (opticPathData.RampCycleDataList.ContainsKey(rampCount))
                                    {
                                        plateauCycleData = opticPathData.RampCycleDataList[rampCount];
                                    }
                                    else
                                    {
                                        plateauCycleData = new StepData();
                                        opticPathData.RampCycleDataList.Add(rampCount, plateauCycleData);
                                    }
                                }
                                catch (KeyNotFoundException)
                                {
                                    plateauCycleData = new StepData();
                                    opticPathData.RampCycleDataList.Add(rampCount, plateauCycleData);
                                }

                                // Unlike plateau rows, a ramp value whose step and cycle are
                                // already present is dropped, so the first row wins.
                                if (!plateauCycleData.FluorescentStepData.ContainsKey(cycle))
                                {
                                    plateauCycleData.FluorescentStepData.Add(cycle, singleCycleData);
                                }
                            }
                        }
                    }
                }
            // Reaching the end of the file without a short line counts as a successful load.
            retVal = true;
            }
            finally
            {
                // Runs on every exit path, including the early returns and exceptions; both
                // references are still null when the file was missing.
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                }

                if (r != null)
                {
                    r.Close();
                    r.Dispose();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Arguments are the 0-based indices used when loading. StepNum picks the ramp row index
        /// (rampCount) when isRamp is true and the plateau index (rampCycle) otherwise, and
        /// CycleNum picks the cycle. The result is indexed [path, well], and any combination not
        /// loaded reads as 0, so an empty tree gives an all-zero TOTAL_OPTICSPATH by TOTAL_WELLS
        /// array.
        /// </summary>
        public ushort[,] GetFluorescenceData(int SegmentNum, int PlateauNum, int CycleNum, int StepNum, bool isRamp)
        {
            bool bDataFound = true;
            ushort val = 0;
            ushort[,] fluorescences = new ushort[TOTAL_OPTICSPATH, TOTAL_WELLS];

            for (int dye = 0; dye < TOTAL_OPTICSPATH; dye++)
            {
                bDataFound = true;

                if (fluorescenceData.SegmentDataList.ContainsKey(SegmentNum))
                {
                    if (fluorescenceData.SegmentDataList[SegmentNum].PlateauDataList.ContainsKey(PlateauNum))
                    {
                        for (int well = 0; well < TOTAL_WELLS; well++)
                        {
                            // Reset for each well so that a missing entry yields 0 instead of the
                            // previous well's value.
                            val = 0;
                            if (fluorescenceData.SegmentDataList[SegmentNum].PlateauDataList[PlateauNum].WellDataList.ContainsKey(well) &&
                                    (fluorescenceData.SegmentDataList[SegmentNum].PlateauDataList[PlateauNum].WellDataList[well].DyeDataList.ContainsKey(dye)))
                            {
                                if (isRamp)
                                {
                                    if (fluorescenceData.SegmentDataList[SegmentNum].PlateauDataList[PlateauNum].WellDataList[well].DyeDataList[dye].RampCycleDataList.ContainsKey(StepNum) &&
                                        fluorescenceData.SegmentDataList[SegmentNum].PlateauDataList[PlateauNum].WellDataList[well].DyeDataList[dye].RampCycleDataList[StepNum].FluorescentStepData.ContainsKey(CycleNum))
                                    {
                                        val = fluorescenceData.SegmentDataList[SegmentNum].PlateauDataList[PlateauNum].WellDataList[well].DyeDataList[dye].RampCycleDataList[StepNum].FluorescentStepData[CycleNum].FluorescentValue;
                                    }
                                }
                                else
                                {
                                    if (fluorescenceData.SegmentDataList[SegmentNum].PlateauDataList[PlateauNum].WellDataList[well].DyeDataList[dye].PlateauCycleDataList.ContainsKey(StepNum) &&
                                        fluorescenceData.SegmentDataList[SegmentNum].PlateauDataList[PlateauNum].WellDataList[well].DyeDataList[dye].PlateauCycleDataList[StepNum].FluorescentStepData.ContainsKey(CycleNum))
                                    {
                                        val = fluorescenceData.SegmentDataList[SegmentNum].PlateauDataList[PlateauNum].WellDataList[well].DyeDataList[dye].PlateauCycleDataList[StepNum].FluorescentStepData[CycleNum].FluorescentValue;
                                    }
                                }
                            }
                            fluorescences[dye,well] = val;
                        }
                    }
                    else
                    {
                        bDataFound = false;
                    }
                }
                else
                {
                    bDataFound = false;
                }

                // A missing segment or plateau zeroes the whole row for this path.
                if (!bDataFound)
                {
                    for (int well = 0; well < TOTAL_WELLS; well++)
                    {
                        fluorescences[dye, well] = 0;
                    }
                }
            }
            return fluorescences;
        }

        /// <summary>
        /// Empties the loaded tree but keeps _DyeDictionary, so dye names seen before keep their
        /// path indices on the next load.
        /// </summary>
        private void ResetFluorescenceMockData()
        {
            fluorescenceData.SegmentDataList.Clear();
        }

        /// <summary>
        /// Never fails for a new name: the name is added with the next free index, which equals the
        /// number of names already mapped.
        /// </summary>
        private int GetPathNumberForDye(string dye)
        {
            int iRetVal = -1;

            if (_DyeDictionary.ContainsKey(dye))
            {
                iRetVal = _DyeDictionary[dye];
            }
            else
            {
                iRetVal = _DyeDictionary.Count;
                _DyeDictionary.Add(dye, iRetVal);
            }
            return iRetVal;
        }
    }
}
