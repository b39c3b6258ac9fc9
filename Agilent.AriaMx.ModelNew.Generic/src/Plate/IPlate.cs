/*
 * Declares plate block types, an internal two-dimensional selection contract, and the plate
 * interface, which is a typed element grid that also reports a well count.
 */
namespace Agilent.AriaMx.ModelNew.Generic.Plate
{
    #region EnumTypes
    public enum PlateBlockType
    {
        Block_96Wells = 96,
        Block_384Wells = 384,
        /// <summary>
        /// _5X has no explicit value, so it takes 385, one more than Block_384Wells.
        /// </summary>
        _5X,
    }
    #endregion EnumTypes


    #region InterfaceTypes

    /// <summary>
    /// Selects or deselects by index pair, rectangle, row, column or everything; the row, column
    /// and all variants take an includeBoundary flag.
    /// </summary>
    internal interface ISelection2D
    {
        bool IsSelected(int index);

        void Select(int index0, int index1);

        void SelectBlock(int row0, int column0, int row1, int column1);

        void SelectRow(int rowIndex, bool includeBoundary);

        void SelectColumn(int columnIndex, bool includeBoundary);

        void SelectAll(bool includeBoundary);
        #region Deselect region
        void Deselect(int index0, int index1);


        void DeselectBlock(int row0, int column0, int row1, int column1);


        void DeselectRow(int rowIndex, bool includeBoundary);


        void DeselectColumn(int columnIndex, bool includeBoundary);


        void DeselectAll(bool includeBoundary);
        #endregion
    }


    public interface IPlate<TWell> : GeneralNew.IElementGrid<TWell>
    {

        int WellCount { get; }
    }

    #endregion InterfaceTypes
}
