/*
 * Declares a screen model contract exposing wizard mode, the active minor step and a read-only
 * home flag.
 */
using Agilent.AriaMx.ModelNew;

namespace Agilent.AriaMx.ModelNew
{
    public interface IMajorScreenModel
    {
        bool IsWizard { get; set; }
        int ActiveMinorStep { get; set; }

        bool IsHome { get; }
    }
}
