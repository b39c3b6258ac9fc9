/*
 * Estimates the run time of a thermal profile of up to six segments. The caller loads segments
 * through the constructor or SetThermalProfile, then GetAssayRunTime sums hold times and ramp
 * times per segment, scaled by cycle counts. Temperatures get a linear fluid offset first, and
 * each ramp is timed on whichever side, left or right, changes most. GetRampStepTime reuses the
 * rate factors that GetAssayRunTime last set, so GetAssayRunTime must run first.
 */
using System;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    internal class AssayRunTimeCalculator
    {
        /// <summary>
        /// Starts true and is cleared once the first segment's entry ramp is timed. Nothing sets it
        /// back, so a second GetAssayRunTime call on the same instance times that ramp with
        /// rampTimeFactor instead of preMeltRampRate.
        /// </summary>
        private bool preMeltRamp = true;
        /// <summary>
        /// rampRate is stored as a fraction of this value and multiplied back in GetAssayRunTime; a
        /// rate of 3 becomes 3/255 and then 3 again.
        /// </summary>
        private const double MAX_RAMP_RATE = 255;
        private const double fluidACoeff = 0;
        private const double fluidBCoeff = 0;
        /// <summary>
        /// With the A and B coefficients at 0, FluidOffset reduces to 0.046612·t − 3.9413.
        /// </summary>
        private const double fluidCCoeff = 0.046612;
        private const double fluidDCoeff = -3.9413;
        /// <summary>
        /// Ramp rates above 1.5 use factor 2 and others use 1.5; the factor is the divisor in
        /// GetRampTime.
        /// </summary>
        private const double fastRampRateFactor = 2;
        private const double stdRampRateFactor = 1.5;
        private double rampRate;
        private double rampRateRatio;
        private double preMeltRampRate = 2.0;
        private bool plateauOvershootDetection;
        private int numberOfSegments;
        private SegmentTypes[] segmentTable = new SegmentTypes[6];
        private double meltStep;
        /// <summary>
        /// Starting block temperatures for the first ramp; only zone 0 and zone lastZone are read.
        /// </summary>
        private int[] zoneTemp = new int[6];
        /// <summary>
        /// Scan time per melt step used by GetRampTime; GetAssayRunTime declares a local of the
        /// same name that hides this field.
        /// </summary>
        private double plateScanTime = 7;
        private double meltStepHoldTime = 2;
        private int lastZone = 5;
        private double rampTimeFactor;
        private double initialRampRate;

        public AssayRunTimeCalculator()
        {
        }

        /// <summary>
        /// Keeps at most six segments, so segments must hold at least that many entries; every zone
        /// starts at 25.
        /// </summary>
        public AssayRunTimeCalculator(SegmentTypes[] segments,int numOfSegments, double rampingRate, double meltIncrement)
        {
            numberOfSegments = numOfSegments;
            rampRate = rampingRate;
            rampRateRatio = rampRate / MAX_RAMP_RATE;
            meltStep = meltIncrement;
            if (numOfSegments > 6)
                numOfSegments = 6;
            numberOfSegments = numOfSegments;
            for (int i = 0; i < numOfSegments; i++)
            {
                segmentTable[i] = segments[i];
            }
            
            for(int iCount = 0; iCount < zoneTemp.Length; iCount++)
            {
                zoneTemp[iCount] = 25;
            }
        }

        /// <summary>
        /// Loads a profile the same way the constructor does, for an instance built with the
        /// parameterless constructor, where numberOfSegments stays 0 and GetAssayRunTime returns 0.
        /// </summary>
        public void SetThermalProfile(SegmentTypes[] segments, int numOfSegments, double rampingRate, double meltIncrement)
        {
            numberOfSegments = numOfSegments;
            rampRate = rampingRate;
            rampRateRatio = rampRate / MAX_RAMP_RATE;
            meltStep = meltIncrement;
            if (numOfSegments > 6)
                numOfSegments = 6;
            numberOfSegments = numOfSegments;
            for (int i = 0; i < numOfSegments; i++)
            {
                segmentTable[i] = segments[i];
            }

            for (int iCount = 0; iCount < zoneTemp.Length; iCount++)
            {
                zoneTemp[iCount] = 25;
            }
        }

        public long GetAssayRunTime()
        {
            long preAssay = 0;
            long lLeftMinPlateau = 0;
            long rLeftMinPlateau = 0;
            long plateauTime = 0;
            long plateScanTime = 0;
            int numOfPlateau, plateauCount, cycleCount;
            SegmentTypes pSegment;
            PlateauType plateau;
            double lStartTemp = 0;
            double rStartTemp = 0;
            double lPlateauLeftTemp = 0;
            double lPlateauRightTemp = 1;
            RampBoundryType rampBounds;
            rampBounds = new RampBoundryType();

            for (int iSegmentCount = 0; iSegmentCount < numberOfSegments; iSegmentCount++)
            {
                pSegment = segmentTable[iSegmentCount];
                cycleCount = pSegment.Cycles;
                numOfPlateau = pSegment.NumPlateaus;
                rLeftMinPlateau = 0;
                lLeftMinPlateau = 0;
                plateauTime = 0;
                plateScanTime = 0;              
                for (plateauCount = 0; plateauCount < numOfPlateau; plateauCount++)
                {
                    plateau = pSegment.PlateauTypes[plateauCount];
                    lPlateauLeftTemp = plateau.LeftSetTemp;
                    lPlateauRightTemp = plateau.RightSetTemp;
                    //add in the fluid compensation
                    lPlateauLeftTemp += FluidOffset(lPlateauLeftTemp);
                    lPlateauRightTemp += FluidOffset(lPlateauRightTemp);
                    plateauTime += (long)plateau.HoldTime;
                    rampRate = rampRateRatio * MAX_RAMP_RATE;
                    if (rampRate > stdRampRateFactor) //if the set ramp rate is greater that the
                    {
                        rampTimeFactor = fastRampRateFactor; // then use the fast ramp rate factor
                    }
                    else
                    {
                        rampTimeFactor = stdRampRateFactor;
                    }

                    if (preMeltRamp && !plateau.MeltRamp)
                    {
                        initialRampRate = preMeltRampRate;
                    }
                    else
                    {
                        initialRampRate = rampTimeFactor;
                    }
                    // A segment's first plateau is reached by one ramp, counted once: from the
                    // previous segment's last plateau, or, for segment 0, from the zone
                    // temperatures at initialRampRate.
                    if (plateauCount == 0)
                    {
                        if (iSegmentCount != 0)
                        {
                            GetRampBoundry(lStartTemp, rStartTemp, lPlateauLeftTemp, lPlateauRightTemp, ref rampBounds);
                            preAssay += GetRampTime(rampBounds, rampTimeFactor, plateau.MeltRamp);
                        }
                        else
                        {
                            GetRampBoundry(zoneTemp[0], zoneTemp[lastZone], lPlateauLeftTemp, lPlateauRightTemp, ref rampBounds);
                            preAssay += GetRampTime(rampBounds, initialRampRate, plateau.MeltRamp);
                            preMeltRamp = false;
                        }
                        // With several plateaus and cycles, each cycle after the first begins with
                        // a ramp back from the last plateau's set temperatures; that ramp is
                        // charged cycleCount − 1 times in the segment total.
                        if (cycleCount > 1 && numOfPlateau > 1)
                        {
                            GetRampBoundry(segmentTable[iSegmentCount].PlateauTypes[numOfPlateau - 1].LeftSetTemp, 
                                         segmentTable[iSegmentCount].PlateauTypes[numOfPlateau - 1].RightSetTemp,
                                         lPlateauLeftTemp,lPlateauRightTemp,
                                         ref rampBounds);
                            rLeftMinPlateau = GetRampTime(rampBounds, rampTimeFactor,plateau.MeltRamp);
                        }
                    }
                    else
                    {
                        // Later plateaus ramp from the previous plateau's compensated
                        // temperatures, and these ramps repeat every cycle.
                        GetRampBoundry(lStartTemp, rStartTemp, lPlateauLeftTemp, lPlateauRightTemp, ref rampBounds);
                        lLeftMinPlateau += GetRampTime(rampBounds, rampTimeFactor, plateau.MeltRamp);
                    }
                    if (plateauOvershootDetection)
                    {
                        plateScanTime = 0;
                    }
                    // Carried into the next plateau and across segment boundaries.
                    lStartTemp = lPlateauLeftTemp;
                    rStartTemp = lPlateauRightTemp;
                }

                // Example: plateaus at 95 (hold 15) and 60 (hold 30), 40 cycles, rate 3. Holds
                // give 45×40 = 1800. The ramp 95.49→58.86 takes 18, giving 18×40 = 720. The ramp
                // back 60→95.49 takes 18, giving 18×39 = 702. The segment total is 3222 plus its
                // entry ramp.
                preAssay = preAssay + (plateauTime * cycleCount) + (plateScanTime * cycleCount) + (lLeftMinPlateau * cycleCount) + rLeftMinPlateau * (cycleCount - 1);
            }
            return preAssay;
        }

        /// <summary>
        /// Returns ramp time per degree between two temperatures. Segment 0 uses initialRampRate
        /// and other segments use rampTimeFactor, both as last set by GetAssayRunTime.
        /// </summary>
        public double GetRampStepTime(bool isMeltRamp, double iBeginTemp, double iEndTemp, double iNewTemp, int iCurrentSegment)
        {
            double dRet;
            double rampFactor=0;
            RampBoundryType oRamp;
            oRamp = new RampBoundryType();
                if (iCurrentSegment == 0)
                {
                    rampFactor = initialRampRate;
                }
                else
                {
                    rampFactor = rampTimeFactor;
                }

            //add in the fluid compensation
            iBeginTemp += FluidOffset(iBeginTemp);
            iEndTemp += FluidOffset(iEndTemp);

            // Both sides get the same temperatures, so DeltaT is simply |end − begin| after
            // compensation.
            GetRampBoundry(iBeginTemp, iBeginTemp, iEndTemp, iEndTemp,ref oRamp);
            //need to return in fractions of a second for the dwell time
            long rampTime = GetRampTime(oRamp, rampFactor, isMeltRamp);
            dRet = rampTime / oRamp.DeltaT;
            return dRet;
        }

        /// <summary>
        /// The side with the larger change sets the ramp, and ties go to the left. Example: left
        /// 60→95 (35) and right 62→95 (33) pick the left side.
        /// </summary>
        private void GetRampBoundry(double lStartTemp, double rStartTemp, double lEndTemp, double rEndTemp,ref RampBoundryType rampBounds)
        {
            double lDeltaT = System.Math.Abs(lStartTemp - lEndTemp);
            double rDeltaT = System.Math.Abs(rStartTemp - rEndTemp);
            if (lDeltaT >= rDeltaT)
            {
                rampBounds.StartTemp = lStartTemp;
                rampBounds.EndTemp = lEndTemp;
                rampBounds.DeltaT = lDeltaT;
            }
            else
            {
                rampBounds.StartTemp = rStartTemp;
                rampBounds.EndTemp = rEndTemp;
                rampBounds.DeltaT = rDeltaT;
            }
        }

        /// <summary>
        /// Example of a melt ramp: meltStep 0.5, ramp 65→95, factor 2. That gives 60 steps,
        /// (60−1)×(7+2+1) = 590, plus 60×2.5 = 150, for a total of 740.
        /// </summary>
        private long GetRampTime(RampBoundryType ramp, double rampRate, bool meltRamp)
        {
            long rampTime = 0;
            if (meltRamp)
            {
                double meltDwelTime = meltStep * 10.0 / rampRate;
                long numberOfSteps = (long)(ramp.DeltaT / meltStep);
                // Adds a partial final step when a rising ramp falls short of its end. For a
                // falling ramp, start + n·step lies above the end, so no step is added.
                if ((ramp.StartTemp + numberOfSteps * meltStep) < ramp.EndTemp)
                {
                    numberOfSteps += 1;
                }
                // subract one for the presence of the scan time every time 
                rampTime += (long)((numberOfSteps - 1) * (plateScanTime + meltStepHoldTime + 1));
                {
                    rampTime += (long)(numberOfSteps * meltDwelTime + 0.5);
                }
            }
            else
            {
                // A non-melt ramp is DeltaT divided by the rate factor, rounded to the nearest
                // whole number: 36.63 / 2 gives 18.
                rampTime = (long)(ramp.DeltaT / rampRate + 0.5);
            }
            return rampTime;
        }

        private double FluidOffset(double temp)
        {
            double fluidOffset = 0;
            fluidOffset = (fluidACoeff * temp * temp * temp) + (fluidBCoeff * temp * temp) + (fluidCCoeff * temp) + fluidDCoeff;
            //round the result to .01

            long lOffset;
            // Rounds to 0.01 half away from zero by applying ±0.005 before the cast truncates
            // toward zero. Example: 95 gives 0.48684 and rounds to 0.49; 60 gives −1.14458 and
            // rounds to −1.14.
            if (fluidOffset < 0)
            {
                lOffset = (long)((fluidOffset - .005) * 100);
            }
            else
            {
                lOffset = (long)((fluidOffset + .005) * 100);
            }
            fluidOffset = ((double)lOffset)/100;
            return fluidOffset;
        }
    }


}
