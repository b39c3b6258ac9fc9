/*
 * Plate size in columns and rows, plus one well type per plate well.
 */
using System.Collections.Generic;
using Agilent.AriaMx.ModelNew.PlateSetup;


namespace Agilent.AriaMx.Module.Templates
{
    public class TemplatePlateModel
    {
        public int Columns { get; set; }

        public int Rows { get; set; }

        public IList<IWellType> WellTypes { get; set; }

    }
}
