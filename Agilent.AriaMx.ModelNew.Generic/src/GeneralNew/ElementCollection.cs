/*
 * Holds an ordered list of elements and turns every change to it into events for its listeners,
 * and reads and writes that list as XML. Replacing a slot through the indexer raises item-level
 * ElementCollectionChanged events. Each of those is also passed up through the base element's
 * change event and turned into a standard NotifyCollectionChanged event. For each IElement it
 * holds, the collection subscribes a handler bound to that slot's index, so a change inside the
 * element comes back as an item-changed event for that index. While ValueIsAdjusting is true,
 * changes are recorded through the abstract tracking hooks. Turning it off raises one summary
 * notification, and only when changes were tracked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    /// <summary>
    /// Base for typed collections; subclasses supply the change-tracking hooks used by
    /// ValueIsAdjusting and OnElementCollectionChanged.
    /// </summary>
    [Serializable]
    public abstract class ElementCollection<TElement> :
        Element,
        IElementCollection<TElement>
    {

        /// <summary>
        /// A null literal cannot convert to int, so this chains to the GenerateAction overload: an
        /// empty list with no generator.
        /// </summary>
        public ElementCollection() : this(null) { }

        /// <summary>
        /// Preallocates the list to the given capacity but leaves the generator null until
        /// InitializeDefault sets one.
        /// </summary>
        public ElementCollection(int capacity) :
            this(new List<TElement>(capacity), null)
        { }

        public ElementCollection(GenerateAction<TElement> generateElementAction) :
            this(new List<TElement>(), generateElementAction) { }

        /// <summary>
        /// All public constructors end here; the adjusting flag always starts false, so the first
        /// changes are not reported as part of a batch.
        /// </summary>
        private ElementCollection(List<TElement> list, GenerateAction<TElement> generateElementAction)
        {
            this.list = list;
            this.valueIsAdjusting = false;
            this.generateElementAction = generateElementAction;
        }

        /// <summary>
        /// Only stores the generator; it does not create or add any elements.
        /// </summary>
        public void InitializeDefault(GenerateAction<TElement> generateElementAction)
        {
            this.generateElementAction = generateElementAction;
        }



        /// <summary>
        /// Returns 0 once Dispose has set the list to null, while Capacity and the indexer read the
        /// list directly.
        /// </summary>
        public int ElementCount
        {
            get
            {
                if (this.list == null) { return 0; }
                else { return this.list.Count; }
            }
        }

        public int Capacity
        {
            get { return this.list.Capacity; }
            // List<T>.Capacity throws ArgumentOutOfRangeException when set below the current
            // count.
            set { this.list.Capacity = value; }
        }

        public int Size { get { return this.ElementCount; } }

        public TElement this[int index]
        {
            get { return this.list[index]; }
            // One assignment raises three events, in this order: removed, added, then replaced,
            // each carrying the old or new value and the current adjusting flag.
            set
            {
                // check inputs
                AssertOps.AssertListIndex(index, this.list, GetType().ToString());

                // escape hatch
                if ((this.list[index] == null) && (value == null)) { return; }
                // Catches identical reference-type values; for value types the boxed copies are
                // never the same reference, so the primitive check below is needed.
                if (object.ReferenceEquals(this.list[index], value)) { return; }
                // Example: writing 5 over 5 in an int collection fails the reference test but
                // passes Equals here, so no events fire.
                if (this.IsPrimitiveOrString())
                {
                    if (object.Equals(this.list[index], value)) { return; }
                }

                //perform change
                this.StopListeningToElement(index);

                // Unsubscribe from the old value before the slot changes, because
                // StopListeningToElement reads the element from this.list[index].
                TElement elementRemoved = this.list[index];
                this.list[index] = value;
                TElement elementAdded = this.list[index];

                // The new handler is bound to this index, so later changes inside the element are
                // reported as changes at this slot.
                StartListeningToElement(value, index);

                // fire the events
                OnElementCollectionChanged(new ItemRemovedEventArgs<TElement>(this, index, elementRemoved, this.valueIsAdjusting));
                OnElementCollectionChanged(new ItemAddedEventArgs<TElement>(this, index, elementAdded, this.valueIsAdjusting));
                // Only the replaced event is recorded by RecordElementChange; the removed and
                // added events are still forwarded as Remove and Add collection events.
                OnElementCollectionChanged(new ItemReplacedEventArgs<TElement>(this, index, elementRemoved, elementAdded, this.valueIsAdjusting));
            }
        }

        public TElement First
        {
            // Goes through the indexer, so on an empty collection the getter fails with the list's
            // index exception.
            get { return this[0]; }
            set { this[0] = value; }
        }

        public TElement Last
        {
            // With zero elements this reads index -1.
            get { return this[ElementCount - 1]; }
            set { this[ElementCount - 1] = value; }
        }

        public bool ValueIsAdjusting
        {
            get { return valueIsAdjusting; }
            // Setting true only stores the flag. Setting false, even when it is already false,
            // runs the end-of-batch check below.
            set
            {
                this.valueIsAdjusting = value;
                bool nowNotAdjusting = (!this.valueIsAdjusting);
                if (nowNotAdjusting)
                {
                    // The end args are built before tracking is reset, so they can still describe
                    // the changes made during the batch.
                    ElementChangedEventArgs elementChangedEventArgs = this.createEndAdjustingEventArgs();
                    bool hadChanges = this.HaveChangeTrackedChanges();
                    this.ResetElementChangeTracking();
                    if (hadChanges)
                    {
                        // Raised only when tracked changes exist, so an empty batch sends no
                        // notification.
                        OnElementChanged(elementChangedEventArgs, ElementCollection<TElement>.valueIsAdjustingChangedEventArgs);
                    }
                }
            }
        }

        protected GenerateAction<TElement> GenerateElementAction
        {
            get { return this.generateElementAction; }
            set { throw new NotSupportedException(); }
        }

        public virtual event NotifyCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// Last link in the chain: standard collection-change listeners see each item event after
        /// ElementCollectionChanged and the base element event have fired.
        /// </summary>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // instrumentation
            Element.collectionChangedEventCount++;

            if (this.CollectionChanged != null) { this.CollectionChanged(this, e); }
        }

        public virtual event EventHandler<ItemEventArgs<TElement>> ElementCollectionChanged;
        /// <summary>
        /// Every item event passes through here in a fixed order: record changes, notify item
        /// listeners, notify the base element event, then raise the standard collection event.
        /// </summary>
        protected virtual void OnElementCollectionChanged(ItemEventArgs<TElement> e)
        {
            // instrumentation
            Element.elementCollectionChangedEventCount++;

            // Only in-place changes and replacements count as tracked changes; plain adds and
            // removes are not recorded here.
            if ((e is ItemChangedEventArgs<TElement>) || (e is ItemReplacedEventArgs<TElement>))
            {
                ItemEventArgs<TElement> itemEventArgs = e;
                int index = itemEventArgs.Index;
                this.RecordElementChange(index);
            }

            if (this.ElementCollectionChanged != null) { this.ElementCollectionChanged(this, e); }

            // Passes the item event up through the element's own change event, so a parent holding
            // this collection sees it as a change to this element.
            OnElementChanged(e);

            FireAuxilliaryEvents(e);
        }

        /// <summary>
        /// Virtual so subclasses can add or replace the forwarding of item events as standard
        /// collection events.
        /// </summary>
        protected virtual void FireAuxilliaryEvents(ElementChangedEventArgs e)
        {
            if (e is ItemEventArgs<TElement>)
            {
                ItemEventArgs<TElement> itemMsg = (ItemEventArgs<TElement>)e;
                this.ForwardItemEventArgs(itemMsg);
            }
        }

        /// <summary>
        /// Maps each item event to the NotifyCollectionChangedAction that matches it.
        /// </summary>
        private void ForwardItemEventArgs(ItemEventArgs<TElement> e)
        {
            int index = e.Index;
            NotifyCollectionChangedEventArgs collectionEventArgs;

            if (e is ItemAddedEventArgs<TElement>)
            {
                ItemAddedEventArgs<TElement> itemMsg = (ItemAddedEventArgs<TElement>)e;
                TElement item = itemMsg.ItemAdded;
                collectionEventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index);
            }
            else if (e is ItemChangedEventArgs<TElement>)
            {
                ItemChangedEventArgs<TElement> itemMsg = (ItemChangedEventArgs<TElement>)e;
                TElement item = itemMsg.Item;
                // An in-place change inside an element is reported as a Replace whose new and old
                // items are the same object.
                collectionEventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, item, index);
            }
            else if (e is ItemReplacedEventArgs<TElement>)
            {
                ItemReplacedEventArgs<TElement> itemMsg = (ItemReplacedEventArgs<TElement>)e;
                TElement itemAdded = itemMsg.ItemAdded;
                TElement itemRemoved = itemMsg.ItemRemoved;
                // The Replace overload takes the new item before the old one.
                collectionEventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, itemAdded, itemRemoved, index);
            }
            else if (e is ItemRemovedEventArgs<TElement>)
            {
                ItemRemovedEventArgs<TElement> itemMsg = (ItemRemovedEventArgs<TElement>)e;
                TElement item = itemMsg.ItemRemoved;
                collectionEventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index);
            }
            else
            {
                // Any other ItemEventArgs subtype is rejected rather than dropped silently.
                throw new DoesNotExecuteException("unexpected type = " + e.GetType());
            }

            OnCollectionChanged(collectionEventArgs);
        }

        /// <summary>
        /// Replays stored events in list order, each through the full OnElementCollectionChanged
        /// chain.
        /// </summary>
        protected void FireAccumulatedCollectionEvents(List<ItemEventArgs<TElement>> eventArgsList)
        {
            foreach (ItemEventArgs<TElement> eventArgs in eventArgsList)
            {
                this.OnElementCollectionChanged(eventArgs);
            }
        }





        #region Privates
        /// <summary>
        /// Shared, immutable event args, so each notification does not need a new instance.
        /// </summary>
        protected static PropertyChangedEventArgs elementCountChangedEventArgs = new PropertyChangedEventArgs("ElementCount");
        protected static PropertyChangedEventArgs valueIsAdjustingChangedEventArgs = new PropertyChangedEventArgs("ValueIsAdjusting");

        /// <summary>
        /// Handler target bound to one collection and one slot index. Value equality on that pair
        /// is how StopListeningToElement finds the subscription to remove.
        /// </summary>
        [Serializable]
        public class ElementChangedAction
        {
            private ElementCollection<TElement> elementCollection;
            private int elementIndex;
            public ElementChangedAction(ElementCollection<TElement> elementCollection, int elementIndex)
            {
                this.elementCollection = elementCollection;
                this.elementIndex = elementIndex;
            }
            public void ElementChanged(Object sender, ElementChangedEventArgs elementEventArgs)
            {
                // Reports the sender as the item and wraps the inner event args. The adjusting
                // flag is read when the event fires, not when the handler was subscribed.
                ItemChangedEventArgs<TElement> itemEventArgs = new ItemChangedEventArgs<TElement>(this.elementCollection, this.elementIndex, (TElement)sender, this.elementCollection.valueIsAdjusting, elementEventArgs);
                this.elementCollection.OnElementCollectionChanged(itemEventArgs);
            }
            public override int GetHashCode()
            {
                throw new NotSupportedException();
            }
            /// <summary>
            /// Equal when both hold the same collection instance and the same index; the element
            /// itself is not compared.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // escape hatch
                if (obj == null) { return false; }

                // type check
                ElementCollection<TElement>.ElementChangedAction item = obj as ElementCollection<TElement>.ElementChangedAction;
                if (item == null) { return false; }

                // comparison
                bool sameCollection = object.ReferenceEquals(this.elementCollection, item.elementCollection);
                bool sameIndex = (this.elementIndex == item.elementIndex);
                return (sameCollection && sameIndex);
            }
        }

        /// <summary>
        /// Backing list; set to null by Dispose and replaced by ReadXml.
        /// </summary>
        protected List<TElement> list;
        /// <summary>
        /// One entry per active subscription, pairing the element with the exact delegate so it can
        /// be unsubscribed later.
        /// </summary>
        private List<KeyValuePair<IElement, EventHandler<ElementChangedEventArgs>>> elementListeners = new List<KeyValuePair<IElement, EventHandler<ElementChangedEventArgs>>>();
        private bool valueIsAdjusting;
        protected GenerateAction<TElement> generateElementAction;

        /* abstract methods/properties... */
        protected abstract bool HaveChangeTrackedChanges();
        protected abstract void ResetElementChangeTracking();
        protected abstract void RecordElementChange(int index);
        protected abstract ElementChangedEventArgs createEndAdjustingEventArgs();

        /// <summary>
        /// Only element types whose values are compared by value in the indexer, and which need no
        /// change listener.
        /// </summary>
        private bool IsPrimitiveOrString()
        {
            bool isPrimitive = typeof(TElement).IsPrimitive;
            bool isString = (typeof(TElement) == typeof(String));
            return isPrimitive || isString;
        }

        private bool IsImmutable()
        {
            return this.IsPrimitiveOrString();
        }

        private bool IsElement(TElement element)
        {
            return (element is IElement);
        }

        /// <summary>
        /// Throws for any non-null value that is neither IElement nor of a primitive or string
        /// element type, because changes inside it could not be observed. A struct such as decimal,
        /// which is not primitive, also fails here.
        /// </summary>
        private void AssertChangeObservable(TElement element)
        {
            if (!this.IsImmutable() && !this.IsElement(element) && (element != null))
            {
                string messageLong = "ElementCollection contains a reference type that does not implement IElement (type = " + element.GetType().ToString() + ")";
                System.Diagnostics.Trace.TraceWarning(messageLong);
                throw new DoesNotExecuteException(messageLong);
            }
        }

        /// <summary>
        /// Called after a value is stored. Null and primitive values pass the assertion but get no
        /// handler.
        /// </summary>
        protected void StartListeningToElement(TElement element, int elementIndex)
        {
            this.AssertChangeObservable(element);

            if (element is IElement)
            {
                IElement item = (IElement)element;
                ElementCollection<TElement>.ElementChangedAction action = new ElementCollection<TElement>.ElementChangedAction(this, elementIndex);
                EventHandler<ElementChangedEventArgs> eventHandler = new EventHandler<ElementChangedEventArgs>(action.ElementChanged);

                item.ElementChanged += eventHandler;
                this.elementListeners.Add(new KeyValuePair<IElement, EventHandler<ElementChangedEventArgs>>(item, eventHandler));

                // sanity test to make sure the client did the right thing...
                int numListeners = 0;
                // A freshly created handler should carry exactly one method; the assertion checks
                // that one handler was made per subscription.
                Delegate[] delegates = eventHandler.GetInvocationList();
                numListeners = delegates.GetLength(0);
                AssertOps.AssertEqualEa(1, numListeners);
            }
        }

        /// <summary>
        /// Must run while the element is still in the slot, because it finds the element through
        /// this.list[index].
        /// </summary>
        protected void StopListeningToElement(int index)
        {
            TElement element = this.list[index];
            if (element is IElement)
            {
                IElement item = (IElement)element;
                // A temporary action with the same collection and index equals the stored
                // handler's Target, which is how the matching subscription is found.
                ElementCollection<TElement>.ElementChangedAction action = new ElementCollection<TElement>.ElementChangedAction(this, index);
                for (int i = 0; i < this.elementListeners.Count; i++)
                {
                    KeyValuePair<IElement, EventHandler<ElementChangedEventArgs>> listener = this.elementListeners[i];
                    if (object.ReferenceEquals(listener.Key, item) && action.Equals(listener.Value.Target))
                    {
                        item.ElementChanged -= listener.Value;
                        this.elementListeners.RemoveAt(i);
                        // Removes only the first match, so each call undoes at most one
                        // subscription.
                        break;
                    }
                }
            }
        }
        #endregion

        #region IEnumerable<T>
        /// <summary>
        /// Enumerates the backing list directly; changing the list during enumeration throws, as
        /// with any List&lt;T&gt;.
        /// </summary>
        public IEnumerator GetEnumerator() { return this.list.GetEnumerator(); }
        #endregion

        #region IList
        /// <summary>
        /// Replaces every slot with a fresh value from the action. Each replacement fires its own
        /// events with the adjusting flag set, then one summary fires at the end if tracking
        /// recorded changes.
        /// </summary>
        public void SetAll(SetAction<TElement> setElementAction)
        {
            this.ValueIsAdjusting = true;
            for (int i = 0; i < this.Size; i++)
                this[i] = setElementAction();
            this.ValueIsAdjusting = false;
        }

        /// <summary>
        /// Does not replace slots. Any change the action makes to an IElement reaches this
        /// collection through its listener as an item-changed event during the batch.
        /// </summary>
        public void ChangeAll(ChangeAction<TElement> changeElementAction)
        {
            this.ValueIsAdjusting = true;
            foreach (TElement element in this)
                changeElementAction(element);
            this.ValueIsAdjusting = false;
        }
        #endregion

        #region IElement Members
        /// <summary>
        /// Compares contents slot by slot. Collections of different runtime subtypes can be equal
        /// when their elements match; a null matches only a null.
        /// </summary>
        public override bool Equals(Object obj)
        {
            // escape hatch
            if (obj == null) { return false; }

            // type check
            ElementCollection<TElement> item = obj as ElementCollection<TElement>;
            if (item == null) { return false; }

            // value check
            if (this.ElementCount != item.ElementCount) { return false; }
            for (int i = 0; i < this.ElementCount; i++)
            {
                TElement element = this[i];
                TElement itemElement = item[i];

                // check for null only values
                if ((element == null) != (itemElement == null))
                { return false; }

                // if not null then do equals
                if ((element != null) && (itemElement != null))
                {
                    if (!element.Equals(itemElement))
                    { return false; }
                }
            }

            return true;
        }
        #endregion

        #region IKeyAccessible Members
        /// <summary>
        /// Static and non-readonly, so the key strings could be reassigned; the getters below read
        /// them every time.
        /// </summary>
        public static String SIZE_KEY = "Size";
        public static String VALUE_IS_ADJUSTING_KEY = "Value Is Adjusting";

        public static String[][] StaticAllPropertyKeys
        {
            get
            {
                // A new jagged array on each call: one level holding the two property keys.
                return new String[][] { new String[] { ElementCollection<TElement>.SIZE_KEY, ElementCollection<TElement>.VALUE_IS_ADJUSTING_KEY } };
            }
        }
        public override String[][] AllPropertyKeys { get { return ElementCollection<TElement>.StaticAllPropertyKeys; } }

        public static String[][] StaticAllCollectionKeys
        {
            // One level of collection keys, giving each row the slot index and the element's data.
            get { return new String[][] { new String[] { Element.INDEX_KEY, Element.ELEMENT_KEY } }; }
        }
        public virtual String[][] AllCollectionKeys { get { return ElementCollection<TElement>.StaticAllCollectionKeys; } }
        #endregion

        #region IKeyAccessibleElement Members
        /// <summary>
        /// Answers only the two keys listed in StaticAllPropertyKeys; any other key throws.
        /// </summary>
        public override Object GetColumnarDataForPropertyKey(String key)
        {
            if (key.Equals(ElementCollection<TElement>.SIZE_KEY))
            {
                return this.Size;
            }
            else if (key.Equals(ElementCollection<TElement>.VALUE_IS_ADJUSTING_KEY))
            {
                return this.valueIsAdjusting;
            }
            else
            {
                throw new DoesNotExecuteException("unknown key (key = " + key + ")");
            }
        }
        #endregion

        #region IKeyAccessibleCollection Members
        /// <summary>
        /// Builds the data for one collection key at one slot. The Index key gives a single-value
        /// array; the Element key passes down to the element at the level below.
        /// </summary>
        public virtual Object[] GetColumnarDataForCollectionKey(int index, String key, int[] indexes, String[][] allPropertyKeys, String[][] allCollectionKeys, int depthIndex)
        {
            if (key.Equals(Element.INDEX_KEY))
            {
                return new Object[] { index };
            }
            else if (key.Equals(Element.ELEMENT_KEY))
            {
                TElement element = this[index];
                if (element is IKeyAccessibleCollection)
                {
                    IKeyAccessibleCollection collection = (IKeyAccessibleCollection)element;
                    // A nested collection recurses with depthIndex reduced by one, so each level
                    // reads its own row of the key arrays.
                    return collection.GetColumnarElementData(indexes, allPropertyKeys, allCollectionKeys, depthIndex - 1);
                }
                else if (element is IKeyAccessibleElement)
                {
                    // A plain element uses the property keys of the level below this one.
                    String[] keys = allPropertyKeys[depthIndex - 1];
                    IKeyAccessibleElement item = (IKeyAccessibleElement)element;
                    return item.GetColumnarDataForPropertyKeys(keys);
                }
                else
                {
                    // Anything else becomes a single string cell; a null element reaches ToString
                    // here.
                    return new Object[] { element.ToString() };
                }
            }
            else
            {
                throw new DoesNotExecuteException("unknown key (key = " + key + ")");
            }
        }
        /// <summary>
        /// Chooses the slot from indexes[depthIndex - 1] and concatenates the data for each
        /// collection key. Example: keys {Index, Element} with index 2 give [2, then the element's
        /// cells].
        /// </summary>
        public Object[] GetColumnarDataForCollectionKeys(int[] indexes, String[][] allPropertyKeys, String[][] allCollectionKeys, int depthIndex)
        {
            int index = indexes[depthIndex - 1];
            String[] keys = allCollectionKeys[depthIndex - 1];
            Object[][] dataCollection = new Object[keys.Length][];
            for (int i = 0; i < keys.Length; i++)
            {
                String key = keys[i];
                dataCollection[i] = this.GetColumnarDataForCollectionKey(index, key, indexes, allPropertyKeys, allCollectionKeys, depthIndex);
            }
            return ArrayOps.Concatenate(dataCollection);
        }
        /// <summary>
        /// Property data for this level comes first, followed by the data for the selected slot.
        /// </summary>
        public Object[] GetColumnarElementData(int[] indexes, String[][] allPropertyKeys, String[][] allCollectionKeys, int depthIndex)
        {
            String[] propertyKeys = allPropertyKeys[depthIndex];
            String[] collectionKeys = allCollectionKeys[depthIndex - 1];
            Object[] propertyKeyData = this.GetColumnarDataForPropertyKeys(propertyKeys);
            Object[] collectionKeyData = this.GetColumnarDataForCollectionKeys(indexes, allPropertyKeys, allCollectionKeys, depthIndex);
            return ArrayOps.Concatenate(propertyKeyData, collectionKeyData);
        }
        #endregion

        #region ElementCollection Members
        /// <summary>
        /// Search on the backing list; returns -1 when nothing matches.
        /// </summary>
        public int FindIndex(System.Predicate<TElement> match)
        {
            return this.list.FindIndex(match);
        }

        #endregion


        #region IXmlSerializable Members
        public XmlSchema GetSchema() { return null; }
        /// <summary>
        /// Expects the layout WriteXml produces. The new list is built apart from the current one
        /// and only swapped in once fully read, so an exception is logged and leaves the existing
        /// list in place. The swap raises no collection events.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            reader.Read();
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Collection")
            {
                try
                {
                    // The Capacity attribute holds the number of child elements written, and it
                    // bounds the loop below.
                    this.Capacity = Convert.ToInt32(reader["Capacity"]);
                    List<TElement> newList = new List<TElement>(this.Capacity);
                    for (int i = 0; i < this.Capacity; i++)
                    {
                        // forward reader to next element...
                        reader.Read();

                        // check to see that it is what we expect...
                        if (reader.MoveToContent() == XmlNodeType.Element)
                        {
                            String typeName = reader.LocalName;

                            // Type names beginning with this prefix are rewritten to the matching
                            // name under this code's own namespace root before resolution.
                            if (typeName.StartsWith("Agilent.Prius"))
                            {
                                typeName = System.Text.RegularExpressions.Regex.Replace(typeName, @"^Agilent\.Prius\.", "Agilent.AriaMx.");
                            }

                            Type elementType = ElementCollection<TElement>.ResolveTypeName(typeName);
                            // An unresolved type skips this check and is left to instance creation
                            // below; a resolved type that is not a TElement aborts the read.
                            if ((elementType != null) && !typeof(TElement).IsAssignableFrom(elementType))
                            {
                                throw new InvalidCastException("unexpected type = " + typeName);
                            }

                            // Builds the element through its parameterless constructor, then lets
                            // it fill itself from the XML when it implements IXmlSerializable.
                            Object element = this.CreateInstanceFromTypeName(typeName);
                            IXmlSerializable serializableElement = element as IXmlSerializable;
                            if (serializableElement != null)
                            {
                                serializableElement.ReadXml(reader);
                            }
                            newList.Add((TElement)element);
                        }
                        reader.Read();
                    }

                    // Unsubscribes from the old elements while they are still in this.list, since
                    // StopListeningToElement looks them up by index.
                    for (int i = 0; i < this.list.Count; i++)
                    {
                        this.StopListeningToElement(i);
                    }

                    this.list = newList;

                    // Subscribes each new element to its new index, so later changes inside it are
                    // reported against the right slot.
                    for (int i = 0; i < this.list.Count; i++)
                    {
                        this.StartListeningToElement(this.list[i], i);
                    }
                }
                catch (System.Exception ex)
                {
                    Agilent.AriaMx.Util.Logger.Log("Error reading Collection attributes - " + ex.Message);
                }

            }
            reader.Read();
        }

        /// <summary>
        /// Type.GetType resolves a name that is not assembly-qualified only from the calling
        /// assembly and the core library, so every loaded assembly is searched next; returns null
        /// when nothing matches.
        /// </summary>
        private static Type ResolveTypeName(string typeName)
        {
            try
            {
                Type type = Type.GetType(typeName);
                if (type != null) { return type; }
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(typeName);
                    if (type != null) { return type; }
                }
            }
            catch (Exception e) { Agilent.AriaMx.Util.Logger.Log(e.Message); }
            return null;
        }

        /// <summary>
        /// Uses the same two-step lookup as ResolveTypeName, then creates the instance from the
        /// assembly that defines the type. Any exception is logged and null is returned.
        /// </summary>
        protected object CreateInstanceFromTypeName(string typeName)
        {
            try
            {
                Type tObject = Type.GetType(typeName);
                if (tObject != null)
                {
                    return Assembly.GetAssembly(tObject).CreateInstance(typeName);
                }
                var sInstances = AppDomain.CurrentDomain.GetAssemblies();
                {
                    Assembly assembly = null;
                    foreach (var sInstance in sInstances)
                    {
                        Type plugInInstanceType = sInstance.GetType(typeName);
                        if (plugInInstanceType != null)
                        {
                            assembly = sInstance;
                            break;
                        }
                    }
                    return assembly.CreateInstance(typeName);
                }
            }
            catch (Exception e) { Agilent.AriaMx.Util.Logger.Log(e.Message); }
            return null;
        }

        /// <summary>
        /// Writes a Collection node whose Capacity attribute counts only non-null elements, then
        /// one child per non-null element named after its full runtime type name. Null slots are
        /// dropped, so indexes can shift on the round trip.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            // Start node - Element
            writer.WriteStartElement("Collection");

            // Append Attributes
            int nonNullCount = 0;
            if (this.list != null)
            {
                foreach (TElement counted in this.list) { if (counted != null) { nonNullCount++; } }
            }
            writer.WriteAttributeString("Capacity", nonNullCount.ToString());

            // Write out Elements
            if (this.list != null && this.list.Count != 0)
            {
                foreach (TElement element in this.list)
                {
                    if (element == null) { continue; }
                    // This element name is what ReadXml resolves back to a type, so it must stay a
                    // full type name.
                    String sTypeName = element.GetType().ToString();
                    writer.WriteStartElement(sTypeName);

                    // see if it has a custom WriteXml method
                    IXmlSerializable serializableElement = element as IXmlSerializable;
                    if (serializableElement != null)
                    {
                        // use it	
                        serializableElement.WriteXml(writer);
                    }

                    // End node
                    writer.WriteEndElement();
                }
            }

            // End node - Element
            writer.WriteEndElement();
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribes every element before clearing, so no element keeps a handler that points
        /// back at this collection.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (list != null)
                {
                    for (int index = 0; index < list.Count; index++)
                    {
                        this.StopListeningToElement(index);
                    }
                    list.Clear();
                    list = null;
                }
            }
        }
        #endregion
    }
}
