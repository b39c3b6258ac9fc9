#pragma warning disable 1591
namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;

    
    [TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlLookAt")]
    public enum XlLookAt
    {
        
        xlPart = 2,
        
        xlWhole = 1,
    }

    [TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlFindLookIn")]
    public enum XlFindLookIn
    {
            
        xlFormulas = -4123,
            
        xlComments = -4144,
            
        xlValues = -4163,
    }
}
#pragma warning restore 1591
