/*
 * Declares an empty class whose parameterless constructor does nothing.
 */
using System.ComponentModel.Composition;

namespace Agilent.AriaMx.Storage
{
    public class StorageModule
    {
        public StorageModule()
        {
        }
    }
}
