/*
 * Creates the communicator service for a requested kind. Simulation gives a simulator fed from
 * QPCRFluorescenceData\simulatorData.csv under the current directory, and DotNetSocket gives a
 * socket communicator. Both are given the default plate's width times height as the well count,
 * and the simulator also gets six dyes. Any other kind, including CPlusPlus_COM and
 * QPCRInstrument, yields null.
 */
using Agilent.AriaMx.Communication.CommunicatorService;
using Agilent.AriaMx.QPCRSimulator;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.InstrumentCommunicator;
using System.IO;

namespace Agilent.AriaMx.Communication
{
    public static class SocketServiceManager
    {
        public static ICommunicatorService GetSocketService(CommunicatorServiceType communicatorServiceType)
        {
            int plateWells = Plate<object>.DefaultPlateWidth * Plate<object>.DefaultPlateHeight;
            const int dyes = 6;
            string simulatorDataSource = Directory.GetCurrentDirectory() + "\\QPCRFluorescenceData\\simulatorData.csv";

            switch (communicatorServiceType)
            {
                case CommunicatorServiceType.Simulation:
                    return new QPCROfflineSimulator("Simulator", "MY12345678", plateWells, dyes, simulatorDataSource);
                case CommunicatorServiceType.DotNetSocket:
                    return new InstrumentCommunicatorObj(plateWells);
                default:
                    return null;
            }
        }
    }
}
