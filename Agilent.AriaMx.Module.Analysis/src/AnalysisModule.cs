/*
 * Declares an empty AnalysisModule class in the analysis module namespace, with no members.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Modularity;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Module.Analysis
{
    public class AnalysisModule
    {
       
    }
}
