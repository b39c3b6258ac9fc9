/*
 * Declares an empty module class with no members or behavior.
 */
namespace Agilent.AriaMx.Module.Templates
{
    public class TemplatesModule
    {
    }
}
