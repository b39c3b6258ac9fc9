/*
 * Declares a Prism composite event that carries a string payload, and an empty module class with
 * no members.
 */
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;

namespace Agilent.AriaMx.Module.ImportFromLimsFile
{
    public class LoadLimsImportFileEvent : CompositePresentationEvent<string>
    {
    }


    public class ImportFromLimsFileModule 
    {
    }
}
