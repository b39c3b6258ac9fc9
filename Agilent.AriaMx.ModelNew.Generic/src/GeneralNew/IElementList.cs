/*
 * Declares resizable list collections. The non-generic list redeclares ElementCount as settable
 * and adds SetElementCount. The typed list adds insert, remove, clear and add operations.
 */
using System.Xml.Serialization;

namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    #region InterfaceList

    public interface IElementList : IElementCollection
    {
        int ElementCount { get; set; }
        void SetElementCount(int newCount);

    }

    public interface IElementList<TElement> : IElementCollection<TElement>, IElementList
    {
        #region Methods

        void Insert(int index, TElement element);

        void RemoveAt(int index);

        void Clear();

        void Add(TElement element);

        void Remove();
        #endregion
    }

    #endregion InterfaceList
}
