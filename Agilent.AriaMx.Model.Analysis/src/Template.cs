/*
 * Names and locates a template file by name and path.
 */
namespace Agilent.AriaMx.Model.Analysis
{
    public class Template
    {
        public string FileName { get; set; }

        public string FilePath { get; set; }
    }
}
