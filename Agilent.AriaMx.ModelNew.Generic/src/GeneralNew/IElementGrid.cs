/*
 * Declares grid collections addressed either by a flat index or by row and column, with methods
 * converting between the two and resizing the width, the height or both. The typed grid adds a
 * two-index indexer next to the flat indexer inherited from IElementCollection<TElement>.
 */
namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    #region InterfaceTypes

    public interface IElementGrid : IElementCollection
    {
        int Width { get; set; }

        int Height { get; set; }

        int ColumnCount { get; }

        int RowCount { get; }

        int GetRowIndex(int index);

        int GetColumnIndex(int index);

        int GetIndex(int rowIndex, int columnIndex);

        void SetWidth(int newCount);

        void SetHeight(int newCount);

        void SetDimensions(int newWidth, int newHeight);

        void SetDimensionsWithPreserveStucture(int newWidth, int newHeight);

        void ShrinkDimensionsWithPreserveStucture(int newWidth, int newHeight, int startWidthIndex, int startHeightIndex);
    }

    public interface IElementGrid<TElement> : IElementCollection<TElement>, IElementGrid
    {
        TElement this[int rowIndex, int columnIndex] { get; set; }
    }

    #endregion InterfaceTypes
}
