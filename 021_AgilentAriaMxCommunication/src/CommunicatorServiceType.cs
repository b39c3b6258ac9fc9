namespace Agilent.AriaMx.Communication
{
    public enum CommunicatorServiceType
    {
        /// <summary>
        /// The members take the values 0, 1 and 2 in the order listed.
        /// </summary>
        Simulation, CPlusPlus_COM, DotNetSocket
    }
}
