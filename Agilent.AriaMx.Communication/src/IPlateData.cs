using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// A class that used to access plate data like fluorescent data, temperocity data etc
    /// </summary>
    public interface IPlateData
    {
        #region  IFluorescentDataPacket

        /// <summary>
        /// Gets the fluorescent data packet - three way list data, data is based on well
        /// </summary>
        /// <returns>IWellValue read-only list of fluorescent data</returns>
        IFluorescentDataMatrix GetFluorescentDataPacket(int dyeIndex);

    #endregion  IFluorescentDataPacket
    }
}
