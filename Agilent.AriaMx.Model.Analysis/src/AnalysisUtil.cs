/*
 * Holds a list of templates together with the selected template's name and full path, and builds
 * an integer key from a plate, well and optical path index. The list exists from construction
 * until Dispose clears it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Model.Analysis
{
    public class AnalysisTermSettingTemplateCollectionList
    {
        private const string TEMPLATE_LIST_FILENAME = "TemplateList.xml";

        public string TemplateListFileName
        {
            get { return TEMPLATE_LIST_FILENAME; }
        }

        /// <summary>
        /// Contain list of Template names
        /// </summary>
        public List<Template> ListTemplate { get; set; }

        public string SelectedTemplateName { get; set; }

        public string SelectedTemplateFullPath { get; set; }

        public AnalysisTermSettingTemplateCollectionList()
        {
            ListTemplate = new List<Template>();
        }

        /// <summary>
        /// Clears the list and then drops it, so ListTemplate is null afterwards and callers must
        /// check it before any further use; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (ListTemplate != null)
            {
                ListTemplate.Clear();
                ListTemplate = null;
            }
        }
    }

    public static class AnalysisUtil
    {        
        /// <summary>
        /// Get the sample group key
        /// </summary>
        /// <param name="plateIndex">Plate Index</param>
        /// <param name="wellIndex">well index</param>
        /// <param name="pathIndex">optical path index</param>
        public static int GetKey(int plateIndex, int wellIndex, int pathIndex)
        {
            // Example: plate 0, well 5, path 2 gives 1*100000 + 5*100 + 2 = 100502. Different
            // triples give different keys only while pathIndex stays within 0–99 and wellIndex
            // within 0–999.
            return (plateIndex+1) * 100000 + wellIndex * 100 + pathIndex ;
        }               
    }
}
