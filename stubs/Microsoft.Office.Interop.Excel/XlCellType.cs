// A copy of embedded interop types of Excel, moved here from part 024 (its [TypeIdentifier]s removed).
#pragma warning disable 1591
namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;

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
