/*
 * Declares DatabaseModule, a class with only an empty public constructor.
 */
namespace Agilent.AriaMx.Module.Database
{
    public class DatabaseModule
    {
        public DatabaseModule() { }
    }
}
