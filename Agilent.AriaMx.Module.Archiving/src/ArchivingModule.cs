/*
 * Declares an empty module class with only a parameterless constructor.
 */
namespace Agilent.AriaMx.Module.Archiving {
    public class ArchivingModule  {
        public ArchivingModule(){
        }
    }
}
