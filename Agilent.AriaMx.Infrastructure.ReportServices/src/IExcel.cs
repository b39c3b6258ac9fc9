using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Excel interface
    /// </summary>
    public interface IExcel
    {
        /// <summary>
        /// Get worksheet count
        /// </summary>
        int WorkSheetCount { get; }

        /// <summary>
        /// Create new Excel instance
        /// </summary>
        /// <param name="visible">visible</param>
        void CreateNewInstance(bool visible);

        /// <summary>
        /// Send data to Excel worksheet
        /// </summary>
        /// <param name="workSheetData">Worksheet data</param>
        /// <param name="preserveDecimalPlacesInCell">preserve Decimal Places In Cell</param>
        /// <param name="textFormatColumns">Specify text format columns</param>
        void SendToWorkSheet(
            WorkSheetData workSheetData, 
            bool preserveDecimalPlacesInCell, 
            List<int> textFormatColumns);

        /// <summary>
        /// Report worksheet created
        /// </summary>
        /// <param name="quantity">Quantity</param>
        void ReportWorkSheetQuantity(int quantity);

        /// <summary>
        /// Reset worksheet amount
        /// </summary>
        void ResetWorkSheetAmount();

        /// <summary>
        /// Save as
        /// </summary>
        /// <param name="filename">File name</param>
        /// <param name="format">File format</param>
        void Save(string filename, XlFileFormat format);

        /// <summary>
        /// Set decimal separator
        /// </summary>
        /// <param name="separator">separator</param>
        void SetDecimalSeparator(string separator);

        /// <summary>
        /// Release instance
        /// </summary>
        void ReleaseInstance();
    }
}
