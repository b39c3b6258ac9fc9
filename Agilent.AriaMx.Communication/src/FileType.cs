/*
 * Kinds of file entry, with explicit values 0 to 3.
 */
namespace Agilent.AriaMx.Communication
{
    public enum FileType  
    {
        Directory=0,
        ExperimentFile=1,
        TemplateFile=2,
        HCPFile=3
    }
}
