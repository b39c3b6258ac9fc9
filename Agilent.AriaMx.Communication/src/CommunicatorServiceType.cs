namespace Agilent.AriaMx.Communication
{
    public enum CommunicatorServiceType
    {
        /// <summary>
        /// The members take the values 0 to 3 in the order listed.
        /// </summary>
        Simulation, CPlusPlus_COM, DotNetSocket,

        /// <summary>
        /// A connection known as a qPCR instrument; identification replies from it count as
        /// compatible.
        /// </summary>
        QPCRInstrument
    }
}
