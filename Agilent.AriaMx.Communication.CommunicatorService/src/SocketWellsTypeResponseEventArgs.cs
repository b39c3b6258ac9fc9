/*
 * Carries the total well count from a wells-type response as a read-only int, set once in the
 * constructor.
 */
using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    public class SocketWellsTypeResponseEventArgs : EventArgs
    {
        private int iTotalWells;

        public SocketWellsTypeResponseEventArgs(int TotalWells)
        {
            iTotalWells = TotalWells;
        }

        public int TotalWells
        {
            get { return iTotalWells; }
        }

    }
}
