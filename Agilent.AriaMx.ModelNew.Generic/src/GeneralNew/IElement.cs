/*
 * Declares contracts for reading element data by string keys supplied in jagged key arrays, and
 * for elements that raise ElementChanged alongside PropertyChanged. IElement combines key access
 * with both notifications. The IKeyAccessibleCollection methods also take index arrays, the
 * property and collection key tables, and a depth index, which callers pass through on each call.
 */
using System;
using System.ComponentModel;

namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    #region InterfaceTypes

    public interface IKeyAccessibleElement
    {
        string[][] AllPropertyKeys { get; }

        object GetColumnarDataForPropertyKey(string key);

        object[] GetColumnarDataForPropertyKeys(string[] keys);
    }

    public interface IKeyAccessibleCollection
    {
        string[][] AllCollectionKeys { get; }

        object[] GetColumnarDataForCollectionKey(int index, string key, int[] indexes, string[][] allPropertyKeys, string[][] allCollectionKeys, int depthIndex);

        object[] GetColumnarDataForCollectionKeys(int[] indexes, string[][] allPropertyKeys, string[][] allCollectionKeys, int depthIndex);

        object[] GetColumnarElementData(int[] indexes, string[][] allPropertyKeys, string[][] allCollectionKeys, int depthIndex);
    }

    public interface IElement : IKeyAccessibleElement, INotifyPropertyChanged
    {
        event EventHandler<ElementChangedEventArgs> ElementChanged;
    }

    #endregion InterfaceTypes
}
