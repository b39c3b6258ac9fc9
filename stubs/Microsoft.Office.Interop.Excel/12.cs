// A copy of embedded interop types of Excel, moved here from part 024 (its [TypeIdentifier]s removed).
#pragma warning disable 1591
namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;

    
    public enum XlLookAt
    {
        
        xlPart = 2,
        
        xlWhole = 1,
    }

    public enum XlFindLookIn
    {
            
        xlFormulas = -4123,
            
        xlComments = -4144,
            
        xlValues = -4163,
    }
}
#pragma warning restore 1591
