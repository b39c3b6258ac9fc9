/*
 * Declares ThermalProfileModule, an empty class with a parameterless constructor.
 */
namespace Agilent.AriaMx.Module.ThermalProfile
{
    public class ThermalProfileModule
    {
        public ThermalProfileModule()
        {
        }
    }
}
