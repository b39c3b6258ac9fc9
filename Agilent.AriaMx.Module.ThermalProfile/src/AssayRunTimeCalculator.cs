/*
 * Estimates how long a thermal profile run takes, in seconds. The constructor reads ramp and melt
 * settings from the application configuration and copies each segment's plateaus from the protocol
 * model into a private table. GetAssayRunTime walks that table segment by segment. For each
 * segment it adds hold times, ramps between consecutive plateaus, the ramp back between cycles,
 * and any per-cycle time or temperature steps. GetRampBoundry reduces a two-sided ramp to the side
 * that changes more, and GetRampTime turns that change into seconds, counting discrete steps and
 * soak time for melt ramps.
 */
using System;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    public class AssayRunTimeCalculator
    {
        #region Constants And Enums

        /// <summary>
        /// The ramp rate is kept as a fraction of this value in m_rampRateRatio and multiplied back
        /// in GetAssayRunTime, so the round trip returns the configured rate.
        /// </summary>
        private const double MAX_RAMP_RATE = 255.0;
        /// <summary>
        /// These are the coefficients of the cubic in FluidOffset, highest power first. With A and
        /// B zero, the offset is the linear 0.046612 x T - 3.9413 before rounding.
        /// </summary>
        private const double FLUID_A_COEFF = 0.0f;
        private const double FLUID_B_COEFF = 0.0f;
        private const double FLUID_C_COEFF = 0.046612;
        private const double FLUID_D_COEFF = -3.9413;
        /// <summary>
        /// GetAssayRunTime uses one of these two factors as the ramp rate: FAST when the configured
        /// rate is above 1.5, STD otherwise. FAST is also the rate for the opening ramp of a run.
        /// </summary>
        private const double FAST_RAMP_RATE_FACTOR = 2.0;
        private const double STD_RAMP_RATE_FACTOR = 1.5;

        #endregion

        #region Members

        private readonly IThermalProfileProtocolModel r_thermalProfileModel;

        private double m_rampRate;
        private double m_rampRateRatio;
        /// <summary>
        /// The first GetAssayRunTime call clears this flag after measuring the opening ramp. Later
        /// calls on the same instance therefore measure that ramp at the ordinary rate instead of
        /// m_preMeltRampRate.
        /// </summary>
        private bool m_preMeltRamp = true;
        private double m_preMeltRampRate = FAST_RAMP_RATE_FACTOR;
        /// <summary>
        /// When true, GetAssayRunTime discards driftTime, so the ramp back to a segment's first
        /// plateau between cycles is not counted.
        /// </summary>
        private bool m_plateauOvershootDetection;

        private int m_numberOfSegments;
        /// <summary>
        /// Holds a fixed 20 entries, indexed by segment position. Segments with zero or an odd
        /// number of intervals are left without an entry.
        /// </summary>
        private SegmentTypes[] m_segmentTable = new SegmentTypes[20];

        private double m_meltStep;
        /// <summary>
        /// Holds a starting block temperature for each of six zones, all set to 25 by the
        /// constructor. The first ramp starts from zone 0 on the left and from zone m_lastZone on
        /// the right.
        /// </summary>
        private int[] m_zoneTemp = new int[6];
        private double m_meltStepHoldTime = 2.0;
        private int m_lastZone = 5;

        #endregion

        public AssayRunTimeCalculator(IThermalProfileProtocolModel thermalProfileModel)
        {
            r_thermalProfileModel = thermalProfileModel;

            // With a null model nothing is read and the segment count stays 0, so GetAssayRunTime
            // returns 0.
            if (thermalProfileModel != null)
            {
                int fastRampRate;
                // Settings are stored as ten times the rate: the default 25 gives 2.5 and 15 gives
                // 1.5. A value that fails to parse leaves the rate at 0.
                Int32.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("FastRampRate") ?? "25", out fastRampRate);
                int normalRampRate; //short cut
                Int32.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("NormalRampRate") ?? "15", out normalRampRate);
                m_rampRate = (thermalProfileModel.IsFastRamping) ? fastRampRate / 10.0 : normalRampRate / 10.0;
 
                int meltIncrement;
                Int32.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("MeltIncrement") ?? "20", out meltIncrement);
                // The setting is in hundredths, so the default 20 becomes a step of 0.2.
                m_meltStep = meltIncrement / 100.0;//shortcut

                m_rampRateRatio = m_rampRate / MAX_RAMP_RATE;

                m_numberOfSegments = thermalProfileModel.SegmentCount;

                for (var i = 0; i < m_zoneTemp.Length; i++)
                {
                    m_zoneTemp[i] = 25;
                }

                for (var index = 0; index < thermalProfileModel.SegmentCount; index++)
                {
                    var thermalProfileSegment = thermalProfileModel[index];
                    // Only segments with a positive, even interval count are copied. The plateau
                    // array gets one slot for every two intervals.
                    if (thermalProfileSegment.IntervalList.IntervalCount > 0 &&
                        thermalProfileSegment.IntervalList.IntervalCount % 2 == 0)
                    {
                        var segmentType = new SegmentTypes
                        {
                            PlateauTypes = new PlateauType[thermalProfileSegment.IntervalList.IntervalCount / 2]
                        };

                        bool segmentAssigned = false;
                        for (var intervalIndex = 0;
                                intervalIndex < thermalProfileSegment.IntervalList.IntervalCount;
                                intervalIndex++)
                        {
                            var thermalProfileInterval = thermalProfileSegment.IntervalList[intervalIndex];
                            if (thermalProfileInterval is ThermalProfileProtocolPlateau)
                            {
                                var plateauType = new PlateauType();
                                var thermalProfilePlateau =
                                    thermalProfileInterval as ThermalProfileProtocolPlateau;
                                plateauType.Assigned = false;
                                plateauType.DaqFlag = thermalProfilePlateau.IsCollectDataEnabled;
                                if (plateauType.DaqFlag)
                                {
                                    segmentAssigned = true;
                                }
                                plateauType.HoldTime = thermalProfilePlateau.DurationInSeconds;
                                plateauType.LeftSetTemp = thermalProfilePlateau.LeftTemperature;
                                plateauType.RightSetTemp = thermalProfilePlateau.RightTemperature;
                                // A plateau counts as a melt ramp when its segment is a melt
                                // segment and the interval just before it collects data.
                                plateauType.MeltRamp = ((thermalProfileSegment.SegmentType == SegmentType.Melt) &&
                                                        (thermalProfileSegment.IntervalList[intervalIndex - 1].
                                                                               IsCollectDataEnabled));
                                plateauType.TimeStep = thermalProfilePlateau.TimeStep;
                                plateauType.TemperatureStep = thermalProfilePlateau.TemperatureStep;
                                // A plateau found at interval i goes to slot i / 2, so plateaus at
                                // intervals 1 and 3 fill slots 0 and 1.
                                segmentType.PlateauTypes[intervalIndex / 2] = plateauType;
                            }
                        }
                        // A segment is marked assigned when any of its plateaus collects data.
                        segmentType.Assigned = segmentAssigned;
                        segmentType.Cycles = thermalProfileSegment.NumberOfCyclesRequested;
                        segmentType.NumPlateaus = thermalProfileSegment.IntervalList.IntervalCount / 2;
                        // Non-melt segments get zero resolution and zero soak time.
                        if (thermalProfileSegment.SegmentType == SegmentType.Melt)
                        {
                            segmentType.MeltResolution = thermalProfileSegment.Resolution;
                            segmentType.MeltSoakTime = thermalProfileSegment.SoakTime;
                        }
                        else
                        {
                            segmentType.MeltResolution = 0;
                            segmentType.MeltSoakTime = 0;
                        }

                        m_segmentTable[index] = segmentType;
                    }
                }
            }
        }

        #region Public Functions

        /// <summary>
        /// Sums the estimate over the segments in table order. lastLeftTemp and lastRightTemp carry
        /// the previous plateau's offset temperatures across segment boundaries, so each segment's
        /// first ramp starts where the previous segment ended.
        /// </summary>
        public long GetAssayRunTime()
        {
            long assayRunTime = 0;
            long holdTime, rampTime, driftTime, driftTimeSegment = 0;
            double lastLeftTemp = 0.0;
            double lastRightTemp = 0.0;
            double leftTemp;
            double rightTemp;
            long temperatureChange = 0;
            double leftStartTemp, rightStartTemp;

            double rampRate;
            double firstRampRate;
            RampBoundryType rampBounds = new RampBoundryType();

            // These are declared outside the segment loop. Once a melt plateau switches them to
            // its segment's resolution and soak time, later segments keep those values.
            double effectiveMeltStep = m_meltStep;
            double meltSoakTime = m_meltStepHoldTime;

            for (var segment = 0; segment < m_numberOfSegments; segment++)
            {
                var segmentType = m_segmentTable[segment];
                var cycles = segmentType.Cycles;
                var plateaus = segmentType.NumPlateaus;
                // The per-segment accumulators restart here, but the last temperatures do not.
                driftTimeSegment = 0;
                driftTime = 0;
                rampTime = 0;
                holdTime = 0;
                temperatureChange = 0;
                for (var plateau = 0; plateau < plateaus; plateau++)
                {
                    var plateauType = segmentType.PlateauTypes[plateau];

                    leftStartTemp = plateauType.LeftSetTemp;
                    rightStartTemp = plateauType.RightSetTemp;
                    // Only the start temperatures get the fluid offset. The ramp-back and
                    // temperature-step ramps below read the raw set temperatures of the segment's
                    // last plateau.
                    leftStartTemp += FluidOffset(leftStartTemp);
                    rightStartTemp += FluidOffset(rightStartTemp);

                    if (plateauType.MeltRamp)
                    {
                        effectiveMeltStep = segmentType.MeltResolution;
                        meltSoakTime = segmentType.MeltSoakTime;
                    }
                    holdTime += (long)plateauType.HoldTime;
                    //
                    //get the ramp time of the temperature change
                    //
                    m_rampRate = m_rampRateRatio * MAX_RAMP_RATE;

                    if (m_rampRate > STD_RAMP_RATE_FACTOR)
                    {
                        rampRate = FAST_RAMP_RATE_FACTOR;
                    }
                    else
                    {
                        rampRate = STD_RAMP_RATE_FACTOR;
                    }

                    // The opening ramp uses m_preMeltRampRate unless it leads into a melt ramp.
                    if (m_preMeltRamp && (plateauType.MeltRamp == false))
                    {
                        firstRampRate = m_preMeltRampRate;
                    }
                    else
                    {
                        firstRampRate = rampRate;
                    }

                    if (plateau == 0)
                    {
                        if (segment != 0)
                        {
                            // For the first plateau of a later segment, the ramp starts where the
                            // previous segment's last plateau left the block. It is counted once,
                            // not per cycle.
                            GetRampBoundry(lastLeftTemp, lastRightTemp, leftStartTemp, rightStartTemp, ref rampBounds);
                            rampTime += GetRampTime(rampBounds, rampRate, plateauType.MeltRamp, effectiveMeltStep, meltSoakTime);
                        }
                        else
                        {
                            // The first plateau of the first segment ramps from the zone start
                            // temperatures, 25 unless changed.
                            GetRampBoundry(m_zoneTemp[0], m_zoneTemp[m_lastZone], leftStartTemp, rightStartTemp, ref rampBounds);
                            rampTime += GetRampTime(rampBounds, firstRampRate, plateauType.MeltRamp, effectiveMeltStep, meltSoakTime);
                            m_preMeltRamp = false;
                        }
                        // With several cycles and several plateaus, each cycle after the first
                        // ramps from the last plateau back to the first one. That ramp is counted
                        // cycles - 1 times.
                        if ((cycles > 1) && (plateaus > 1))
                        {
                            GetRampBoundry(m_segmentTable[segment].PlateauTypes[plateaus - 1].LeftSetTemp,
                                           m_segmentTable[segment].PlateauTypes[plateaus - 1].RightSetTemp,
                                           leftStartTemp, rightStartTemp, ref rampBounds);
                            driftTime = GetRampTime(rampBounds, rampRate, plateauType.MeltRamp, effectiveMeltStep,
                                                    meltSoakTime);
                        }
                    }
                    else
                    {
                        //from P1 to P(n-1)
                        GetRampBoundry(lastLeftTemp, lastRightTemp, leftStartTemp, rightStartTemp, ref rampBounds);
                        // Ramps between plateaus inside a cycle are repeated every cycle.
                        driftTimeSegment += GetRampTime(rampBounds, rampRate, plateauType.MeltRamp, effectiveMeltStep,
                                                        meltSoakTime);
                    }

                    if (m_plateauOvershootDetection)
                    {
                        driftTime = 0;
                    }
                    // These are remembered for the next plateau's ramp, including across a segment
                    // boundary.
                    lastLeftTemp = leftStartTemp;
                    lastRightTemp = rightStartTemp;
                    if (plateauType.TimeStep != 0)
                    {
                        // Adds TimeStep x i for i from 0 to cycles - 1, which is TimeStep x cycles
                        // x (cycles - 1) / 2. For example, TimeStep 2 over 4 cycles adds 2 x (0 +
                        // 1 + 2 + 3) = 12.
                        for (int i = 0; i < cycles; i++)
                        {
                            temperatureChange = temperatureChange + (plateauType.TimeStep * i);
                        }
                    }
                    if (plateauType.TemperatureStep != 0)
                    {
                        var lastleft = plateauType.LeftSetTemp;
                        var lastright = plateauType.RightSetTemp;
                        for (int i = 0; i < cycles; i++)
                        {
                            // The step is always subtracted, whatever its sign. A set temperature
                            // of 60 with a step of 0.5 gives 59.5, 59.0 and so on over successive
                            // cycles.
                            leftTemp = lastleft - System.Math.Abs(plateauType.TemperatureStep);
                            rightTemp = lastright - System.Math.Abs(plateauType.TemperatureStep);
                            if ((cycles > 1) && (plateaus > 1))
                            {
                                //we need to handle one special case, the Zone boundry, 
                                //we don't know the actual zone sequence, hence affecting the Rampstart 
                                //and Rampend calculation
                                GetRampBoundry(m_segmentTable[segment].PlateauTypes[plateaus - 1].LeftSetTemp,
                                               m_segmentTable[segment].PlateauTypes[plateaus - 1].RightSetTemp,
                                               leftTemp, rightTemp, ref rampBounds);
                                // Each stepped cycle adds a ramp from the segment's last plateau
                                // to the lowered temperatures.
                                temperatureChange += GetRampTime(rampBounds, rampRate, plateauType.MeltRamp, effectiveMeltStep,
                                                        meltSoakTime);
                            }
                            lastleft = leftTemp;
                            lastright = rightTemp;
                        }
                    }
                }//end of the plateau

                // For example, rampTime 35, holdTime 45, driftTimeSegment 18, driftTime 18 and 3
                // cycles give 35 + 135 + 54 + 36 = 260.
                assayRunTime += (rampTime +
                    (holdTime * cycles) +
                    (driftTimeSegment * cycles) +
                    (driftTime * (cycles - 1)) +
                    (temperatureChange));
            }//end of the segment
            return assayRunTime;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Describes a two-sided ramp by the side with the larger absolute change, with ties going
        /// to the left. Left 60 to 95 and right 62 to 90 give start 60, end 95 and DeltaT 35. The
        /// result is written into the caller's rampBounds.
        /// </summary>
        private void GetRampBoundry(double lStartTemp, double rStartTemp,
            double lEndTemp, double rEndTemp, ref RampBoundryType rampBounds)
        {
                var lDelta = System.Math.Abs(lStartTemp - lEndTemp);
                var rDelta = System.Math.Abs(rStartTemp - rEndTemp);
                if (lDelta >= rDelta)
                {
                    rampBounds.StartTemp = lStartTemp;
                    rampBounds.EndTemp = lEndTemp;
                    rampBounds.DeltaT = lDelta;
                }
                else
                {
                    rampBounds.StartTemp = rStartTemp;
                    rampBounds.EndTemp = rEndTemp;
                    rampBounds.DeltaT = rDelta;
                }
        }

        /// <summary>
        /// A non-melt ramp takes DeltaT / rampRate rounded half up, so 35 / 2.0 = 17.5 gives 18. A
        /// melt ramp counts whole resolution steps across DeltaT, adding one step when they fall
        /// short of EndTemp. It then charges meltSoakTime between consecutive steps plus steps x
        /// resolution seconds.
        /// </summary>
        private long GetRampTime(RampBoundryType ramp, double rampRate,
            bool meltRamp, double meltResolution, double meltSoakTime)
        {
            long rampTime = 0;

            if (meltRamp)
            {
                //
                //********START** Melt Ramp Time Calculation ********START**  
                //
                double mRes = meltResolution * 10.0 / 10.0;

                // For example, DeltaT 30 at resolution 0.5 from 65 to 95 gives 60 steps, and 65 +
                // 30 is not below 95, so no step is added. With soak 5 the time is 59 x 5 +
                // (long)(30 + 0.5) = 295 + 30 = 325.
                long stepsNeeded = (long)(ramp.DeltaT / meltResolution);
                if ((ramp.StartTemp + (stepsNeeded * meltResolution)) < ramp.EndTemp)
                    stepsNeeded++;

                rampTime += (long)((stepsNeeded - 1) * meltSoakTime);
                rampTime += (long)((stepsNeeded * mRes) + 0.5);
 
                //
                //********END** Melt Ramp Time Calculation **********END**
                //
            }
            else
            {
                rampTime = (long)((ramp.DeltaT / rampRate) + 0.5);
            }
            return rampTime;
        }

		/// <summary>
		/// Evaluates the cubic and rounds to hundredths, half away from zero, by shifting 0.005
		/// before truncating. At 95 the value is 0.48684, which rounds to 0.49; at 25 it is -2.776,
		/// which rounds to -2.78. Plateaus at 95 and 25 are therefore measured from 95.49 and
		/// 22.22.
		/// </summary>
		private double FluidOffset(double temp)
		{
			double ans = 0.0;
			ans = (FLUID_A_COEFF * temp * temp * temp) + (FLUID_B_COEFF * temp * temp) +
				  (FLUID_C_COEFF * temp) + FLUID_D_COEFF;
			long tempAns;
			if (ans < 0.0)
			{
				tempAns = (long)((ans - 0.005) * 100);
			}
			else
			{
				tempAns = (long)((ans + 0.005) * 100);
			}
			ans = (double)tempAns/ 100;
			return ans;
		}
        #endregion
    }
}
