#pragma warning disable 1591
namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;

    [TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlCellType")]
    public enum XlCellType
    {
        
        xlCellTypeBlanks = 4,
        
        xlCellTypeConstants = 2,
        
        xlCellTypeFormulas = -4123,
        
        xlCellTypeLastCell = 11,
        
        xlCellTypeComments = -4144,
            
        xlCellTypeVisible = 12,
        
        xlCellTypeAllFormatConditions = -4172,
        
        xlCellTypeSameFormatConditions = -4173,
        
        xlCellTypeAllValidation = -4174,
        
        xlCellTypeSameValidation = -4175,
    }
}
#pragma warning restore 1591
