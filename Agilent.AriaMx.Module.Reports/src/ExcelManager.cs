using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Module.Reports
{
    [Export(typeof(IExcel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExcelManager : IExcel
    {

        #region Fields

        // The Excel Application object, required to create Excel application instances programmatically.
        private Excel.Application m_excelApplication = null;

        // The Workbook instance, to which the worksheets are added. A workbook can contain
        // many worksheets, and responsibilty of knowing the Excel limits on number of worksheets
        // allowed by a workbook is up to code that is invoking the Prsentations object.
        private Excel.Workbook m_workBook = null;

        // Integer to keep track of number of worksheets generated in Excel presentation.
        private int m_workSheetsCount = 0;

        // Name of the resulting presentation file (where the worksheets are saved to)
        private string m_presentationName = null;

        #endregion

        #region Properties

        public int WorkSheetCount
        {
            get
            {
                // Returns -1 while no workbook exists, as a marker distinct from a real sheet
                // count.
                if (m_workBook != null) return m_workBook.Worksheets.Count; else return -1;
            }
        }


        #endregion Properties

        #region Methods

        /// <summary>
        /// A method to create an Excel instance, and initiate all objects required to manage
        /// worksheets saving to a file.
        /// </summary>
        /// <param name="visible">Visible means the application will display to the user the 
        /// progress of saves to the new presentation that will get created.</param>
        public void CreateNewInstance(bool visible)
        {
            // An empty path for the spreadsheet executable means no installed program can be
            // automated, so the export stops before any COM object is created.
            if (string.IsNullOrEmpty(OfficeComponentsVersion.GetComponentPath(OfficeComponentsVersion.OfficeComponent.Excel)))
            {
                throw new Exception(LocalizationManager.GetLocalizedString("NoExcelError"));
            }
            else
            {
                // A second call replaces the previous instance. The old workbook is released
                // without being closed.
                if (m_excelApplication != null)
                {
                    ReleasePreviousExcelApplication();
                }

                m_excelApplication = new Excel.Application();
                m_excelApplication.Visible = visible;

                m_workBook = m_excelApplication.Workbooks.Add(Missing.Value);
                int numOfWorksheets = m_workBook.Worksheets.Count;

                // Trims or pads the new workbook so it holds exactly the reported sheet count.
                // With a count of 0 every default sheet is deleted, so ReportWorkSheetQuantity
                // must run before this call.
                if (numOfWorksheets > m_workSheetsCount)
                {
                    int numOfSheetsToDelete = numOfWorksheets - m_workSheetsCount;
                    for (int i = 0; i < numOfSheetsToDelete; i++)
                    {
                        // Always deletes the last sheet, so the lower indexes stay in place while
                        // the loop runs.
                        ((Excel.Worksheet)m_workBook.Worksheets[m_workBook.Worksheets.Count]).Delete();
                    }
                }
                else if (numOfWorksheets < m_workSheetsCount)
                {
                    int numOfSheetsToAdd = m_workSheetsCount - numOfWorksheets;
                    for (int i = 0; i < numOfSheetsToAdd; i++)
                    {
                        // Each new sheet goes after the current last one, which keeps the 1-based
                        // indexes used by SendToWorkSheet in ascending order.
                        m_workBook.Worksheets.Add(After: m_workBook.Sheets[m_workBook.Worksheets.Count]);
                    }
                }

                // Keeps the default name the new workbook was given, before any save.
                m_presentationName = m_workBook.Name;
            }
        }

        /// <summary>
        /// A method whose function is to populate a worksheet's cells with the data contained
        /// in the workSheetData object that was passed as an input parameter to the method.
        /// workSheetData contains the data to place in a worksheet's cells, along with the
        /// index of the worksheet when a workbook contains many, and other relevant bits of info
        /// such as the worksheet's title.
        /// </summary>
        /// <param name="workSheetData">Holds all the data required to perform worksheet fill</param>
        public void SendToWorkSheet(WorkSheetData workSheetData,
            bool preserveDecimalPlacesInCell, List<int> textFormatColumns)
        {
            if (m_excelApplication != null && m_workBook != null)
            {
                Excel.Worksheet currentWorkSheet =
                    (Excel.Worksheet)m_workBook.Worksheets[workSheetData.WorkSheetIndex];

                currentWorkSheet.Name = workSheetData.Title;
                Excel.Range range = currentWorkSheet.get_Range("A1", Missing.Value);

                // Data is a 2-D array with 0-based bounds. A 3x4 array gives upper bounds 2 and 3,
                // so the range is resized to 3 rows by 4 columns starting at A1.
                range = range.get_Resize(((object[,])workSheetData.Data).GetUpperBound(0) + 1,
                    ((object[,])workSheetData.Data).GetUpperBound(1) + 1);

                Excel.Range col = currentWorkSheet.Cells;

                //Change number format to text, preformatting the cell(s) to text type first
                //Adjust for column offset caused by adding the result columns description
                if (textFormatColumns != null && textFormatColumns.Count > 0)
                {
                    foreach (int index in textFormatColumns)
                    {
                        // The "@" text format must be set before the values are written. Cells are
                        // 1-based, so list index 0 maps to column A.
                        ((Excel.Range)col[1, index+1]).EntireColumn.NumberFormat = "@";
                    }
                }

                // All values are written in one call instead of cell by cell.
                range.set_Value(Missing.Value, workSheetData.Data);
                range.EntireColumn.AutoFit();

                //When we don't want to round DOUBLE values up or down
                string strVal;
                string firstVal;
                string decimalsToFormat;
                string secDecVal;
                if (preserveDecimalPlacesInCell)
                {
                    // The loop starts at row index 1, so the first data row is skipped. Formats go
                    // to sheet row i+1 and column j+1 because the sheet is 1-based.
                    for (int i = 1; i <= ((object[,])workSheetData.Data).GetUpperBound(0); i++)
                    {
                        for (int j = 0; j <= ((object[,])workSheetData.Data).GetUpperBound(1); j++)
                        {
                            if (((object[,])workSheetData.Data)[i, j] is double)
                            {
                                // Invariant culture guarantees '.' as the separator whatever the
                                // regional settings are. For example, 12.345 gives "12.345", three
                                // digits after the point, and the format "0.000".
                                strVal = Convert.ToString(((object[,])workSheetData.Data)[i, j],
                                            System.Globalization.CultureInfo.InvariantCulture);
                                int index = strVal.IndexOf('.');
                                // Whole-valued doubles such as 5.0 convert to "5" with no point,
                                // so they keep the cell's existing format.
                                if (index != -1)
                                {
                                    firstVal = strVal.Substring(0, index);
                                    secDecVal = strVal.Substring(firstVal.Length + 1, (strVal.Length) - (firstVal.Length + 1));
                                    decimalsToFormat = string.Empty;
                                    for (int idx = 0; idx < secDecVal.Length; idx++)
                                    {
                                        decimalsToFormat += "0";
                                    }
                                    decimalsToFormat = "0." + decimalsToFormat;
                                    ((Excel.Range)currentWorkSheet.Cells[i + 1, j + 1]).NumberFormat = decimalsToFormat;
                                }
                            }
                        }
                    }
                }

            }
            else
            {
                // Thrown when CreateNewInstance has not been called or the instance has already
                // been released.
                throw new ArgumentNullException(LocalizationManager.GetLocalizedString("ExcelUninstantiatedError"));
            }

        }

        /// <summary>
        /// A method whose function is to report to the Excel application instance of how 
        /// many worksheets this object will add to the workbook.
        /// </summary>
        /// <param name="quantity"></param>
        public void ReportWorkSheetQuantity(int quantity)
        {
            // The counts add up across calls until ResetWorkSheetAmount sets them back to zero.
            m_workSheetsCount += quantity;
        }

        /// <summary>
        /// A method to reset the number of worksheets that were saved due to previous
        /// use of instantiated Excel application. This method is used to avoid having
        /// multiple copies of the same presentation saved/overwritten.
        /// </summary>
        public void ResetWorkSheetAmount()
        {
            m_workSheetsCount = 0;
        }

        public void Save(string filename, Excel.XlFileFormat format)
        {
            // Depends on a workbook from CreateNewInstance. After ReleaseInstance the field is
            // null.
            m_workBook.SaveAs(filename, format);
        }

        /// <summary>
        /// A method to release the instance of the Excel application used to create worksheets
        /// and save the presenations, and force another instantiation.
        /// </summary>
        public void ReleaseInstance()
        {
            if (m_workBook != null)
            {
                // Closes without saving, so anything written after the last Save is discarded.
                m_workBook.Close(false, Missing.Value, Missing.Value);
                Marshal.ReleaseComObject(m_workBook);
                m_workBook = null;
            }

            if (m_excelApplication != null)
            {
                m_excelApplication.Quit();
                Marshal.ReleaseComObject(m_excelApplication);
                m_excelApplication = null;
            }
        }

        /// <summary>
        /// A method to release previous Excel instance objects and force another instantiation.
        /// </summary>
        private void ReleasePreviousExcelApplication()
        {
            if (m_workBook != null)
            {
                Marshal.ReleaseComObject(m_workBook);
                m_workBook = null;
            }

            if (m_excelApplication != null)
            {
                Marshal.ReleaseComObject(m_excelApplication);
                m_excelApplication = null;
            }
        }

        /// <summary>
        /// Set the decimal separator for the reports.
        /// </summary>
        /// <param name="separator"></param>
        public void SetDecimalSeparator(string separator)
        {
            if (m_excelApplication == null)
            {
                return;
            }

            m_excelApplication.DecimalSeparator = separator;
            // Turning off system separators is what makes Excel use the custom DecimalSeparator.
            // Has no effect before an instance is created.
            m_excelApplication.UseSystemSeparators = false;
        }
        #endregion

    }
}
