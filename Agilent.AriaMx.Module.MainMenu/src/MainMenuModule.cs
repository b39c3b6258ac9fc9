/*
 * Holds an empty module class with a parameterless constructor.
 */
namespace Agilent.AriaMx.Module.MainMenu
{
    public class MainMenuModule
    {
        public MainMenuModule()
        {
        }
    }
}
