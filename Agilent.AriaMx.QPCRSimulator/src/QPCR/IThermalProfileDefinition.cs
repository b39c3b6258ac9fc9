/*
 * A thermal profile: assay ID, ramp rate, melt increment, DAQ flag and segment definitions bounded
 * by MAX_SEGMENTS.
 */
namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
   public interface IThermalProfileDefinition
   {
      int MAX_SEGMENTS { get; }

      int TotalAssignedSegments { get; set; }

      byte[] AssayID { get; set; }

      double RampRate { get; set; }

      double MeltStepIncrement { get; set; }

      ISegmentDefinition[] SegmentDefinitions { get; set; }

      bool DAQRequired { get; set; }
   }
}
