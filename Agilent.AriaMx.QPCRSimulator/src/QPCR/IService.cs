    /*
     * Supplies the type that ServiceLocator uses as the registration key.
     */
    using System;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
   public interface IService
   {
      Type ServiceType { get; }
   }
}
