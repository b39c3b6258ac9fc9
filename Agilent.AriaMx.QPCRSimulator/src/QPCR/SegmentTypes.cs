using System.Net.Sockets;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    //****************************************************************
    // Defines the segment types in steps.
    // Each thermal profile can have 1 to 4 Segments.
    // Each segment can have one to five plateau steps and 1 ramp step.
    struct SegmentTypes
    {
        public bool Assigned;             // Segment is Assigned (if 0 Segment is ignored)
        public int Cycles;                 // Number of Cycles in this Segment (1 to 99)
        public int NumPlateaus;           // Number of addtional steps, not counting ramp step, 1 to 5
        public PlateauType[] PlateauTypes;    //Contains plateau types
    }
}
