/*
 * Event arguments wrapping an IInstrumentIdentification, which handlers read through a get-only
 * property.
 */
using System;

namespace Agilent.AriaMx.Communication
{
    public class InstrumentIdentificationResponseEventArgs : System.EventArgs
    {
        IInstrumentIdentification m_instrumentIdentification;
        public InstrumentIdentificationResponseEventArgs(IInstrumentIdentification instrumentIdentification)
        {
            // The reference is stored as passed with no null check, so handlers must allow for a
            // null identification.
            m_instrumentIdentification = instrumentIdentification;
        }

        public IInstrumentIdentification InstrumentIdentification
        {
            get { return m_instrumentIdentification; }
        }
    }
}
