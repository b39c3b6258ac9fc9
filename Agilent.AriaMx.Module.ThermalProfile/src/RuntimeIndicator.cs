/*
 * Reports how long the current plateau has been running, in seconds, from the wall clock.
 * GetPlateauElapsedTime looks up the plateau by segment and plateau number and restarts the clock
 * whenever the cycle or plateau differs from the previous call. It also adds any time stored by
 * PauseRuntimeIndicator. ResumeRuntimeIndicator restarts the clock so the paused interval is not
 * counted, and ResetRuntimeIndicator clears the remembered cycle and plateau.
 */
using System;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
namespace Agilent.AriaMx.Module.ThermalProfile
{
    public class RuntimeIndicator
    {
        private int m_lastCycle;
        private IThermalProfileProtocolPlateau m_lastPlateau;

        private ThermalProfileProtocolModel m_thermalProfileModel;

        private DateTime plateauStartTime;
        private double m_plateauElapsedTimeBeforePaused;
        private double m_currentPlateauElapsedTime;

        public RuntimeIndicator(IThermalProfileProtocolModel thermalProfileModel)
        {
            // Only the concrete ThermalProfileProtocolModel is kept. Any other implementation
            // leaves the field null, and GetPlateauElapsedTime then returns -1.
            m_thermalProfileModel = thermalProfileModel as ThermalProfileProtocolModel;
        }

        private void ResetParams(IThermalProfileProtocolModel thermalProfileModelObject)
        {
            m_thermalProfileModel = thermalProfileModelObject as ThermalProfileProtocolModel;
        }

        private IThermalProfileProtocolPlateau GetPlateauFromSegment(int segmentNumber, int segmentElementNumber)
        {
            var segment = m_thermalProfileModel.GetSegment(segmentNumber);
            var elementNumber = 0;
            // Only plateau intervals are counted, so segmentElementNumber is the plateau's
            // position among plateaus. The result is null when the segment has fewer plateaus.
            foreach (var plateau in segment.IntervalList)
            {
                if (plateau is IThermalProfileProtocolPlateau)
                {
                    if (segmentElementNumber == elementNumber)
                    {
                        return (IThermalProfileProtocolPlateau)plateau;
                    }
                    elementNumber++;
                }
            }

            return null;
        }

        private double GetCurrentPlateauElapsedTime(IThermalProfileProtocolPlateau Plateau, int cycle, double CurrentTemperature)
        {
            if ((m_lastCycle != cycle) || (m_lastPlateau != Plateau))
            {
                m_plateauElapsedTimeBeforePaused = 0;
                m_currentPlateauElapsedTime = 0;
                plateauStartTime = DateTime.Now;
            }
           
            TimeSpan TimeInIt = DateTime.Now - plateauStartTime;

            // One second is added, so 10 seconds on the clock reports 11.
            return TimeInIt.TotalSeconds + 1;
        }

        public double GetPlateauElapsedTime(int segmentNumber, int segmentElementNumber, SegmentElement elementType, 
            double currentTemperature, int cycle)
        {
            double elapsedTime = -1.0;
            if ((m_thermalProfileModel == null) ||
                (segmentNumber < 0) ||
                (segmentNumber >= m_thermalProfileModel.SegmentCount))
            {
                return elapsedTime;
            }

            var plateau = GetPlateauFromSegment(segmentNumber, segmentElementNumber);

            elapsedTime = GetCurrentPlateauElapsedTime(plateau, cycle, currentTemperature);

            m_currentPlateauElapsedTime = elapsedTime + m_plateauElapsedTimeBeforePaused;

            m_lastCycle = cycle;
            m_lastPlateau = plateau;

            // For example, after pausing at a report of 11 and then running 4 seconds past the
            // resume, the result is 4 + 1 + 11 = 16.
            return m_currentPlateauElapsedTime;
        }

        public void ResetRuntimeIndicator()
        {
            // A cycle of -1 matches no real cycle, so the next call restarts the clock even for
            // cycle 0.
            m_lastCycle = -1;
            m_lastPlateau = null;
            m_plateauElapsedTimeBeforePaused = 0;
            m_currentPlateauElapsedTime = 0;
        }

        public void PauseRuntimeIndicator()
        {
            m_plateauElapsedTimeBeforePaused = m_currentPlateauElapsedTime;
        }

        public void ResumeRuntimeIndicator()
        {
            plateauStartTime = DateTime.Now;
        }
    }
}
