/*
 * Base class for model elements that raise change notifications and turn their properties into
 * rows of column values. Subclasses supply the key table and the value for each key. The base
 * class looks up a list of keys as an array of values. For nested elements, it adds the data that
 * an embedded collection returns for the deeper level. Static counters keep totals that are shared
 * by every instance.
 */
using System;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    [Serializable()]
    public abstract class Element : IElement
    {
        // for Debugging
        public static int elementChangedEventCount = 0;
        public static int propertyChangedEventCount = 0;
        public static int elementCollectionChangedEventCount = 0;
        public static int collectionChangedEventCount = 0;
        public static String INDEX_KEY = "Index";
        public static String ELEMENT_KEY = "Element";

        public abstract String[][] AllPropertyKeys { get; }

        #region IKeyAccessibleElement Interface

        public abstract Object GetColumnarDataForPropertyKey(String key);

        #endregion

        protected Element()
        {
        }

        #region INotifyPropertyChanged Interface

        /// <summary>
        /// The field target keeps the event's delegate out of serialization, so subscribers are not
        /// stored with the element.
        /// </summary>
        [field: NonSerializedAttribute()]
        public virtual event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            propertyChangedEventCount++;

            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #endregion

        #region IElement Interface

        [field: NonSerializedAttribute()]
        public virtual event EventHandler<ElementChangedEventArgs> ElementChanged;

        protected void OnElementChanged(ElementChangedEventArgs e)
        {
            elementChangedEventCount++;

            if (ElementChanged != null)
            {
                ElementChanged(this, e);
            }
        }

        /// <summary>
        /// ElementChanged handlers run before PropertyChanged handlers.
        /// </summary>
        protected void OnElementChanged(ElementChangedEventArgs e0,  System.ComponentModel.PropertyChangedEventArgs e1)
        {
            this.OnElementChanged(e0);
            this.OnPropertyChanged(e1);
        }

        #endregion

        public object[] GetColumnarDataForPropertyKeys(String[] keys)
        {
            // The result matches keys in length and order, and an empty key array gives an empty
            // result.
            object[] keyArray = new object[keys.Length];

            for (int index = 0; index < keys.Length; index++)
                keyArray[index] = GetColumnarDataForPropertyKey(keys[index]);

            return keyArray;
        }

        /// <summary>
        /// Called to create the columnar (property at top) csv file of properties for all primitive elements in study model.
        /// Pass 0 for depthIndex at top level call, subsequent calls given recursively as this procedure has embedded recursive call to
        /// it's self in call to embedded element's GetColumnarElementData(...) procedure.
        /// </summary>
        public object[] GetColumnarElementData(IKeyAccessibleCollection embeddedCollection, int[] indexes, string[][] allPropertyKeys, 
            string[][] allCollectionKeys, int depthIndex)
        {
            String[] elementPropertyKeys = allPropertyKeys[depthIndex];
            // Collection keys sit one level below property keys. With depthIndex 2, property keys
            // come from row 2 and collection keys from row 1.
            String[] elementCollectionKeys = allCollectionKeys[depthIndex - 1];

            object[] elementPropertyData = GetColumnarDataForPropertyKeys(elementPropertyKeys);
            object[] elementEmbeddedCollectionData = embeddedCollection.GetColumnarDataForCollectionKeys(indexes, allPropertyKeys, allCollectionKeys, depthIndex);

            // The element's own values come first, followed by its collection's values.
            return ArrayOps.Concatenate<object>(elementPropertyData, elementEmbeddedCollectionData);
        }
    }
}
