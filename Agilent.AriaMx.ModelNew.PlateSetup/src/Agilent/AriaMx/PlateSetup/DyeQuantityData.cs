/*
 * Holds a quantity limit constant just below double.MaxValue.
 */
namespace Agilent.AriaMx.PlateSetup
{
    public class DyeQuantityData
    {
        public const double MAX_STANDARD_QUANTITY = 9.9E+307d;
    }
}
