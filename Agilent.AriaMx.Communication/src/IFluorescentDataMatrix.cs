namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// A class that specifies fluorescent data in a dimentional read-only list
    /// </summary>
    public interface IFluorescentDataMatrix
    {

        #region  IFluorescentDataMatrix

        /// <summary>
        /// Gets the value at specific location (Row and Column) in the list
        /// </summary>
        /// <param name="rowNumber">Row number</param>
        /// <param name="columnNumber">Column number</param>
        /// <returns>Value of fluorescent at a location</returns>
        ushort GetAt(int rowNumber, int columnNumber);

        /// <summary>
        /// Gets the value at specific location (Well number) in the list
        /// </summary>
        /// <param name="wellNumber">Well number location in a list</param>
        /// <returns>Value of fluorescent at a location</returns>
        ushort GetAt(int wellNumber);

        /// <summary>
        /// Gets the fluorescent values
        /// </summary>
        ushort[] FluorescentValues { get; }

        #endregion  IFluorescentDataMatrix
    }
}
