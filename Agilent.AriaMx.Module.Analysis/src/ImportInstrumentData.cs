/*
 * Holds one imported instrument reading: segment, ramp/plateau marker and number, well, dye,
 * cycle, fluorescence count and temperature, all plainly settable.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    public class ImportInstrumentData
    {
        public int SegmentNumber { get; set; }
        public char RampPlateau { get; set; }
        public int RampPlateauNumber { get; set; }
        public int WellNumber { get; set; }
        public string Dye { get; set; }
        public int CycleNumber { get; set; }
        public ushort Fluorescence { get; set; }
        public double Temperature { get; set; }
    }
}
