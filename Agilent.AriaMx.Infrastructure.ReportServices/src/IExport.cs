using System.Collections.Generic;
using Agilent.AriaMx.ModelNew.PlateRun;
using Microsoft.Office.Interop.Excel;
using Agilent.AriaMx.Infrastructure.ReportServices;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Export destination program enumeration
    /// </summary>
    public enum ExportDestinationProgram
    {
        /// <summary>
        /// Export to Excel
        /// </summary>
        Excel = 0,

        /// <summary>
        /// Export to Notepad
        /// </summary>
        Notepad = 1,

        /// <summary>
        /// Export to Excel (the name the export manager uses)
        /// </summary>
        MicrosoftExcel = Excel,

        /// <summary>
        /// Export to a CSV file
        /// </summary>
        CSV = 2
    }

    /// <summary>
    /// Export data grouping enumeration
    /// </summary>
    public enum ExportDataGrouping
    {
        /// <summary>
        /// Default grouping type
        /// </summary>
        Default = 0,

        /// <summary>
        /// Grouping the data by assay
        /// </summary>
        ByAssay = 1,

        /// <summary>
        /// Grouping the data by wells
        /// </summary>
        ByWells = 2,

        /// <summary>
        /// Grouping the data by wells (the name the main menu uses)
        /// </summary>
        ByWell = ByWells,

        /// <summary>
        /// Grouping the data by plate
        /// </summary>
        ByPlate = 3,

        /// <summary>
        /// Grouping the data by well and element
        /// </summary>
        ByWellByElement = 4,

        /// <summary>
        /// Grouping the data by well and dye
        /// </summary>
        ByWellByDye = 5,

        /// <summary>
        /// Grouping the data in columns
        /// </summary>
        ByColumns = 6,

        /// <summary>
        /// Grouping the data by target
        /// </summary>
        ByTarget = 7
    }

    /// <summary>
    /// Export interface
    /// </summary>
    public interface IExport
    {
        /// <summary>
        /// Export instrument data to file
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">Plate run set model</param>
        /// <param name="filename">File name</param>
        /// <param name="exportDestinationProgram">Export to which program</param>
        /// <param name="exportDataGrouping">Export data grouping settings</param>
        /// <param name="errorMessage">Error message</param>
        void ExportInstrumentData(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel, string filename, ExportDestinationProgram exportDestinationProgram, ExportDataGrouping exportDataGrouping, out string errorMessage);

        /// <summary>
        /// Get export data
        /// </summary>
        /// <param name="exportData">Export data</param>
        /// <param name="textFormatColumns">List of text format columns</param>
        /// <param name="exportFormat">Export format object</param>
        /// <returns>2D object array</returns>
        object[,] GetExportData(ExportData exportData, ref List<int> textFormatColumns, ExportFormat exportFormat);

        /// <summary>
        /// Valid file extension
        /// </summary>
        /// <param name="exApp">Excel application</param>
        /// <returns>Extension string value</returns>
        string GetValidFileExtension(Application exApp);
    }
}
