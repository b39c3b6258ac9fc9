/*
 * Declares the base collection contracts. The non-generic one combines element notifications, key
 * access, collection-change notification, enumeration and custom XML serialization. The typed one
 * adds indexing, first and last access, an ElementCollectionChanged event, and bulk operations
 * that take the GenerateAction, SetAction and ChangeAction delegates.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Xml.Serialization;

namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    #region InterfaceTypes

    public interface IElementCollection : IElement, IKeyAccessibleCollection, INotifyCollectionChanged, IEnumerable, IXmlSerializable
    {
        int ElementCount { get; }

        int Size { get; }

        bool ValueIsAdjusting { get; set; }
    }

    public interface IElementCollection<TElement> : IElementCollection
    {
        event EventHandler<ItemEventArgs<TElement>> ElementCollectionChanged;

        void InitializeDefault(GenerateAction<TElement> generateElementAction);

        TElement this[int index] { get; set; }

        TElement First { get; set; }

        TElement Last { get; set; }

        void SetAll(SetAction<TElement> setElementAction);

        void ChangeAll(ChangeAction<TElement> changeElementAction);
    }

    #endregion InterfaceTypes
}
