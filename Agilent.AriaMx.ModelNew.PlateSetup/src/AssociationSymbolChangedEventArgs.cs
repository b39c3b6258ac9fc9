/*
 * Pairs the previous and new association symbol as a PlateProtocolWellEventArgs; both are fixed at
 * construction in readonly fields and read back through getters.
 */
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    public class AssociationSymbolChangedEventArgs : PlateProtocolWellEventArgs
    {
        private readonly string oldassociationSymbol;
        private readonly string newassociationSymbol;

        public AssociationSymbolChangedEventArgs(string oldassociationSymbol, string newassociationSymbol)
        {
            this.oldassociationSymbol = oldassociationSymbol;
            this.newassociationSymbol = newassociationSymbol;
        }
        /// <summary>
        /// Returns the symbol passed first to the constructor, including null if that was given.
        /// </summary>
        public string oldAssociationSymbol
        {
            get { return oldassociationSymbol; }
        }
        public string NewAssociationSymbol
        {
            get { return newassociationSymbol; }
        }
    }
}
