/*
 * Models one plate well: its well type, optional custom and display names, replicate index, six
 * normalizer-dye index slots and a list of optical paths. Each recorded setter raises NotifyAction
 * with the old value before it changes anything, then raises an element-changed event; the
 * constructor registers the well with the "PlateSetup" undo/redo manager, which listens to
 * NotifyAction. Changes inside the optical path list are forwarded as changes of the well itself.
 * WriteXml stores the well's values as attributes and ReadXml restores them, and both hand the
 * paths to the list. Dispose must run last: it unregisters the well, detaches its handlers and
 * disposes and releases the path list.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.UndoRedo;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    [Serializable]
    public class PlateProtocolWell : Element, IPlateProtocolWell, INotifyAction
    {
        #region Constructors

        public PlateProtocolWell()
        {
            // A new well starts with no type and -1 as its replicate index, so WellName returns
            // null and GetReplicateText returns null until these are set.
            m_wellType = null;
            m_replicateIndex = NO_REPLICATE_INDEX;

            opticalPathList = new OpticalPathList<IPlateProtocolOpticalPath>();

            // Registration needs the service locator's experiment service; when that service is
            // null the well is simply not tracked for undo.
            Register();

            // The same handler must be removed in Dispose, or the list keeps this well alive
            // through the subscription.
            opticalPathList.ElementChanged += OpticalPathList_Changed;

            AssertInvariant();

            // Six slots, each -1, meaning "no normalizer"; the handler is attached only after the
            // Adds, and it reacts only to Replace actions anyway.
            NormalizerDyesIndexes = new ObservableCollection<int>();
            for (int i = 0; i < 6; ++i)
            {
                NormalizerDyesIndexes.Add(NO_REPLICATE_INDEX);
            }

            NormalizerDyesIndexes.CollectionChanged += NormalizerDyesIndexes_CollectionChanged;
        }

        #endregion Constructors

        #region Properties

        public IWellType WellType
        {
            get
            {
                return ( m_wellType );
            }
            set
            {
                // Interface values compare by reference here, so assigning the same well type
                // object again does nothing and records no undo step.
                if( value == m_wellType ) return;

                /// Here we inform the IActions that the viewModel wants to set a value for the PropertyInfo.
                OnNotifyAction("WellType", m_wellType);

                var oldValue = m_wellType;
                m_wellType = value;
                var newValue = m_wellType;

                AssertInvariant();
                // Change listeners run only after the invariant check, so they always see the new
                // type in place.
                OnElementChanged(new WellTypeChangedEventArgs(oldValue, newValue), s_wellTypeChangedEventArgs);
            }
        }

        /// <summary>
        /// The display name is null while there is no type, the custom name when it is non-empty,
        /// and otherwise the type's abbreviation; for example a custom name of "" falls back to the
        /// abbreviation.
        /// </summary>
        public string WellName
        {
            get
            {
                // If WellType is null return null else depending on the custom name string return the abbreviation or customName.
                if (WellType == null)
                    return null;

                if (!String.IsNullOrEmpty(m_customWellName))
                    return m_customWellName;

                return WellType.Abbreviation;
            }
        }

        public string CustomWellName
        {
            get { return m_customWellName; }
            set
            {
                if (m_customWellName == value) return;

                OnNotifyAction("CustomWellName", m_customWellName);
                var oldValue = CustomWellName;
                m_customWellName = value;
                // The change is reported under "WellName", the derived name that a custom name
                // overrides, rather than under "CustomWellName".
                OnElementChanged(new WellNameChangedEventArgs(oldValue, CustomWellName), s_wellNameChangedEventArgs);
            }
        }

        public string WellNamesToDisplay
        {
            get { return m_wellNamesToDisplay; }
            set
            {
                if (m_wellNamesToDisplay == value) return;

                OnNotifyAction("WellNamesToDisplay", m_wellNamesToDisplay);

                var oldValue = WellNamesToDisplay;
                m_wellNamesToDisplay = value;
                // This setter follows the same pattern as CustomWellName but reports under its own
                // property name, so the two changes can be told apart.
                OnElementChanged(new WellNameChangedEventArgs(oldValue, WellNamesToDisplay), s_wellNamesToDisplayChangedEventArgs);
            }
        }

        /// <summary>
        /// Unlike the other setters, this one raises no undo notification and no change event; it
        /// only stores the string.
        /// </summary>
        public string CurrentWellNameState
        {
            get { return m_currentWellNameState; }
            set
            {
                if (m_currentWellNameState == value)
                    return;

                m_currentWellNameState = value;
            }
        }

        private string m_currentWellNameState = "WellTypeState";

        public string WellTypeAbbreviation
        {
            // Returns an empty string when no type is set, whereas WellName returns null in that
            // case.
            get { return (m_wellType == null) ? string.Empty : m_wellType.Abbreviation.ToString(); }
        }

        /// <summary>
        /// -1 (NO_REPLICATE_INDEX) means the well belongs to no replicate group.
        /// </summary>
        public int ReplicateIndex
        {
            get { return ( m_replicateIndex );  }
            set
            {
                if(m_replicateIndex == value) return;

                OnNotifyAction("ReplicateIndex", m_replicateIndex);

                var oldValue = m_replicateIndex;
                m_replicateIndex = value;
                var newValue = m_replicateIndex;

                AssertInvariant();
                OnElementChanged(new ReplicateIndexChangedEventArgs(oldValue, newValue), s_replicateIndexChangedEventArgs);
            }
        }

        /// <summary>
        /// A plain auto-property: setting it records no undo step and raises no change event.
        /// </summary>
        public string ControlDye { set; get; }

        /// <summary>
        /// Each slot is turned into the dye name assigned to the optical path at that index, or
        /// null; with slots {-1,1,-1,-1,-1,-1} the result is {null, dye of path 1, null, null,
        /// null, null}.
        /// </summary>
        public string[] NormalizerDyes
        {
            get
            {
                var normalizerDyes = new string[ NormalizerDyesIndexes.Count ];

                for(int i = 0; i < normalizerDyes.Length; ++i )
                {
                    normalizerDyes[ i ] = GetNormalizerDye( NormalizerDyesIndexes[ i ] );
                }

                return ( normalizerDyes );
            }
        }

        public ObservableCollection<int> NormalizerDyesIndexes { set; get; }
        /// <summary>
        /// Gives a snapshot copy of the slots as an array; the collection handler passes such an
        /// array as the undo old value, so undo restores the slots through this setter.
        /// </summary>
        public int[]                     NormalizerDyesIndexesShadow
        {
            get { return ( NormalizerDyesIndexes.ToArray()); }
            set
            {
                // We need to first check that the list version can have the values
                // from the shadow set.  If it is not the correct size bail on the 
                // entire process.
                //
                if ( NormalizerDyesIndexes.Count != value.Length )
                    return;
                
                // The collection changed handler will see this flag and bypass 
                // the notification that we would receive.
                //
                bool isChanged = false;
                // The flag must be set before the loop and cleared after it; otherwise every
                // Replace would send its own undo notification and property change.
                m_bypassNormalizerTrigger = true;
               
                for(int i = 0; i < NormalizerDyesIndexes.Count; ++i )
                {
                    if( NormalizerDyesIndexes[ i ] != value[ i ] )
                    {
                        NormalizerDyesIndexes[ i ] = value[i];
                        isChanged = true;
                    }
                }

                // This setter raises no NotifyAction, and it raises a single property change only
                // when at least one slot differed.
                m_bypassNormalizerTrigger = false;

                // If there was a change issue the notification manually since
                // we sidestep it in the collection changed handler.
                //
                if( isChanged )
                    OnPropertyChanged(s_normalizerDyesIndexesChangedEventArgs);
            }
        }

        public bool HasNormalizingProbe
        {
            // True as soon as any slot holds something other than -1.
            get { return ( NormalizerDyesIndexes.Any( n => n != NO_REPLICATE_INDEX ) ); }
        }

        #endregion Properties

        #region IPlateProtocolWell Members

        /// <summary>
        /// Matches against the resolved names, so a slot whose index points past the existing
        /// paths, or at a path with no dye, counts as null here.
        /// </summary>
        public bool IsNormalizingProbe( string dye )
        {
            return ( NormalizerDyes.Contains( dye ));
        }

        /// <summary>
        /// The argument is a slot position in the six-slot collection; a value outside 0 to 5 makes
        /// the collection throw.
        /// </summary>
        public bool IsNormalizingProbe(int path)
        {
            return (NormalizerDyesIndexes[path] != NO_REPLICATE_INDEX);
        }

        #endregion IPlateProtocolWell Members

        #region IAriaMxCollectionModelNew<IPlateProtocolOpticalPath> Members

        public OpticalPathList<IPlateProtocolOpticalPath> OpticalPathList
        {
            get { return ( opticalPathList ); }
        }

        public int Size
        {
            get { return opticalPathList.Size; }
        }

        public IPlateProtocolOpticalPath this[ int index ]
        {
            get { return opticalPathList[ index ]; }
            set { opticalPathList[ index ] = value; }
        }
        
        public int ElementCount
        {
            get { return ( opticalPathList.ElementCount ); }
        }
        
        /// <summary>
        /// Clear sets this to true on the path list for the whole reset.
        /// </summary>
        public bool ValueIsAdjusting
        {
            get { return opticalPathList.ValueIsAdjusting; }
            set { opticalPathList.ValueIsAdjusting = value; }
        }

        public IPlateProtocolOpticalPath First
        {
            get { return opticalPathList.First; }
            set { opticalPathList.First = value; }
        }
        
        public IPlateProtocolOpticalPath Last
        {
            get { return opticalPathList.Last; }
            set { opticalPathList.Last = value; }
        }

        /// <summary>
        /// A notification that the underlying optical path collection object has been changed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            // Handlers are attached to the list object current at the time of subscription, not to
            // the well.
            add { opticalPathList.CollectionChanged += value; }
            remove { opticalPathList.CollectionChanged -= value; }
        }
        /// <summary>
        /// A notification that an optical path within the optical path collection object has changed.
        /// </summary>
        public event EventHandler<ItemEventArgs<IPlateProtocolOpticalPath>> ElementCollectionChanged
        {
            add { opticalPathList.ElementCollectionChanged += value; }
            remove { opticalPathList.ElementCollectionChanged -= value; }
        }

        #endregion IAriaMxCollectionModelNew<IPlateProtocolOpticalPath> Members

        #region Other

        /// <summary>
        /// The path's own event arguments are passed on unchanged, so well listeners learn which
        /// path property changed.
        /// </summary>
        private void OpticalPathList_Changed(object sender, ElementChangedEventArgs e)
        {
            OnElementChanged(e);
        }

        private void NormalizerDyesIndexes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Forward single Replace operations with the previous state of the collection.
            // Sets of the entire collection (Shadow property) notify on their own.
            //
            if(( e.Action == NotifyCollectionChangedAction.Replace ) && !m_bypassNormalizerTrigger )
            {
                // The snapshot already holds the new value; putting the old item back at the
                // changed position rebuilds the state before the change. Example: slots all -1,
                // slot 2 set to 2, snapshot {-1,-1,2,-1,-1,-1}, restored to all -1.
                var previousIndexes = NormalizerDyesIndexesShadow;
                previousIndexes[ e.OldStartingIndex ] = (int)e.OldItems[ 0 ];
                // The whole previous array is recorded under the Shadow property name, so undo
                // reassigns all six slots through the shadow setter, which bypasses this handler.
                OnNotifyAction("NormalizerDyesIndexesShadow", previousIndexes);
                OnPropertyChanged(s_normalizerDyesIndexesChangedEventArgs);
            }
        }

        /// <summary>
        /// Runs at the end of construction and after the WellType and ReplicateIndex setters; the
        /// only rule checked is that the path list exists.
        /// </summary>
        private void AssertInvariant()
        {
            AssertOps.AssertNotNull(opticalPathList);
        }

        private string GetNormalizerDye(int index)
        {
            // Since the well type may be mixed, account for wells that may have fewer optical paths
            // than the normalizer dye indexes might suggest by returning null and handling the fact 
            // when returning the array of normalizing dyes.
            //
            return ((0 <= index) && (index < OpticalPathList.ElementCount) && (this[index] != null)) ? this[ index ].AssignedDyeName : null;
        }

        /// <summary>
        /// Numbering is row-major from zero: with 12 columns, index 13 gives row 1 and column 2,
        /// and adding 65 to the row turns 0 into 'A', so the result is "B2"; zero or negative
        /// columns give an empty string.
        /// </summary>
        public string GetWellIndentifier(int index, int columns)
        {
            if (columns > 0)
            {
                int col = ((index % columns) + 1);
                int row = index / columns ;

                return (Char.ConvertFromUtf32(row + 65).ToString() + col.ToString());
            }

            return string.Empty;
        }

        #endregion Other

        #region Clear

        /// <summary>
        /// Each reset goes through the normal setters, so each one that changes a value records its
        /// own undo step and change event.
        /// </summary>
        public void Clear()
        {
            try
            {
                // The finally block clears this flag again even when a reset step throws.
                this.ValueIsAdjusting    = true;
                CustomWellName         = null;
                WellNamesToDisplay     = null;
                ControlDye             = null;

                ReplicateIndex         = NO_REPLICATE_INDEX;

                // ObservableCollection raises Replace on every indexed assignment, even an
                // unchanged one, so this loop sends six undo notifications and property changes.
                for( int i = 0; i < NormalizerDyesIndexes.Count; ++i )
                    NormalizerDyesIndexes[ i ] = NO_REPLICATE_INDEX;

                if (this.OpticalPathList != null)
                {
                    foreach (IPlateProtocolOpticalPath path in this.OpticalPathList)
                    {
                        // Paths are emptied in place rather than removed, so the path count stays
                        // the same.
                        path.AssignedDyeName = null;
                        path.InitialQuantity = Double.NaN;
                    }
                }

                // The type is reset to the QpcrWellType.NULL object rather than to a null
                // reference, so WellName no longer returns null after Clear.
                WellType               = QpcrWellType.NULL;
            }
            finally
            {
                this.ValueIsAdjusting = false;
            }
        }
        #endregion Clear

        #region Copy

        public void Copy( IPlateProtocolWell sourceWell)
        {
            // Properties come from the source's runtime type and are then set on this instance, so
            // the source must be of a type whose properties this well also has, such as
            // PlateProtocolWell.
            PropertyInfo[] properties = sourceWell.GetType().GetProperties();
            if (properties != null)
            {
                foreach (PropertyInfo sourcePropInfo in properties)
                {
                    // The path list has no setter, so it is matched by type and copied path by
                    // path; the source must have at least as many paths as this well.
                    if (sourcePropInfo.PropertyType == typeof(OpticalPathList<IPlateProtocolOpticalPath>))
                    {
                        OpticalPathList<IPlateProtocolOpticalPath> sourceOpticalPathList = (OpticalPathList<IPlateProtocolOpticalPath>)sourcePropInfo.GetValue(sourceWell, null);

                        int indexOpticalPath = 0;
                        foreach (IPlateProtocolOpticalPath opticalPath in this.opticalPathList)
                        {
                            opticalPath.Copy(sourceOpticalPathList[indexOpticalPath++]);
                        }
                    }
                    else if (sourcePropInfo.Name == "NormalizerDyesIndexes")
                    {
                        // Copies slot by slot through the indexer, so each slot raises the
                        // handler's undo notification and property change.
                        ObservableCollection<int> sourceCollection = (ObservableCollection<int>)sourcePropInfo.GetValue(sourceWell, null);
                        for (int i = 0; i < sourceCollection.Count; i++)
                        {
                            this.NormalizerDyesIndexes[i] = sourceCollection[i];
                        }
                    }
                    else if( sourcePropInfo.CanWrite &&
                             sourcePropInfo.Name != "First" &&
                             sourcePropInfo.Name != "Last" )
                    {
                        ParameterInfo[] indexParams = sourcePropInfo.GetIndexParameters();
                        // Indexed properties such as this[int] and the adjusting flag are skipped;
                        // every other writable property, including WellType, CustomWellName,
                        // ControlDye and NormalizerDyesIndexesShadow, goes through its setter.
                        if ((indexParams.Length == 0) && (sourcePropInfo.Name != "ValueIsAdjusting"))
                        {
                            sourcePropInfo.SetValue(this, sourcePropInfo.GetValue(sourceWell, null), null);
                        }
                    }
                }
            }
        }

        #endregion Copy

        #region IElementCollection<IPlateProtocolOpticalPath> Members

        public void InitializeDefault(GenerateAction<IPlateProtocolOpticalPath> generateElementAction)
        {
            opticalPathList.InitializeDefault(generateElementAction);
        }

        public void SetAll(SetAction<IPlateProtocolOpticalPath> setElementAction)
        {
            opticalPathList.SetAll(setElementAction);
        }

        public void ChangeAll(ChangeAction<IPlateProtocolOpticalPath> changeElementAction)
        {
            opticalPathList.ChangeAll(changeElementAction);
        }

        #endregion IElementCollection<IKeyAccessibleElement> Members

        #region IVesselWell members

        public string GetOpticalPathText(int opticalPathIndex)
        {
            // No range check here: the index goes straight to the path list, and a path without a
            // dye gives null.
            return (this[opticalPathIndex].AssignedDyeName);
        }

        public string GetReplicateText()
        {
            //To supress "-1" as the set replicate well name in experiment and sample setup
            if (ReplicateIndex == PlateProtocolWell.NO_REPLICATE_INDEX)
                return null;
            else
            {
                var replicateName = ReplicateIndex.ToString();
                return (replicateName);
            }
        }
        #endregion
        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            // Enumerating a well yields its optical paths, not its properties.
            return ( opticalPathList.GetEnumerator() );
        }

        #endregion IEnumerable Members

        #region Object Members

        public override bool Equals( object obj )
        {
            // Equality compares the well type by reference, the replicate index and the path
            // lists; names, normalizer slots and ControlDye are ignored.
            if(obj == null) return ( false );

            var compareWith = obj as PlateProtocolWell;
            if(compareWith == null) return ( false );

            // Skipping the well name states as they are just view related
            bool isEqual =  ( m_wellType == compareWith.m_wellType ) && 
                            ( m_replicateIndex == compareWith.m_replicateIndex ) &&
                            opticalPathList.Equals( compareWith.opticalPathList );

            return ( isEqual );
        }

        // For copy/paste, needed to make it less strict than the identical equaility above
        // which is used in the PlateProtrocolValidator when comprising |this| well against 
        // all the others.
        //
        public bool IsReplicateCompatible( IPlateProtocolWell obj)
        {
            // Starts as false, so a well with no type of its own is never reported compatible.
            var areCompatable = false;


            // The other well must exist and have a type, or the result is false at once.
            if ((obj == null) || (obj.WellType == null)) return (false);

            // Assume that, if both are of null, they are compatible,
            // After which, drop down to some specific rules for other cases.
            //
            if ( m_wellType != null )
            {
                // We do not check "WellNameViewModel.WellNamesToDisplay", as they are Naming/DisplayMode choice,
                // that may vary, while there are still considered the 'aggregate' well for result reporting.
                //
                areCompatable =  (m_wellType.Abbreviation == obj.WellType.Abbreviation) && ( OpticalPathList.Equals( obj.OpticalPathList ));

                // If the kinds of the wells compare, dig deeper for normalizers, as these must be compatible, if the wells are to be compatible
                //
                if (areCompatable)
                {
                    // This loop reads the other well's collection with this well's count, so the
                    // other well needs at least as many slots.
                    for (int i = 0; i < NormalizerDyesIndexes.Count; ++i)
                    {
                        if (NormalizerDyesIndexes[i] != obj.NormalizerDyesIndexes[i])
                        {
                            areCompatable = false;
                            break;
                        }
                    }
                }

                // Only standards must also agree on quantity: paths are compared by position, e.g.
                // 10.0 matches 10.0 but not 5.0.
                if (areCompatable && (m_wellType.Equals(QpcrWellType.STANDARD)))
                {
                    //Condition to check if the standards are compatible only their labels match
                    for (int index = 0; index < OpticalPathList.ElementCount; index++)
                    {
                        //A NaN initial quantity only matches another NaN initial quantity
                        if (Double.IsNaN(OpticalPathList[index].InitialQuantity))
                        {
                            // NaN never equals anything with !=, so NaN is handled apart: it
                            // matches only another NaN.
                            if (!(Double.IsNaN(obj[index].InitialQuantity)))
                            {
                                areCompatable = false;
                                break;
                            }
                        }
                        else
                        {
                            if (OpticalPathList[index].InitialQuantity != obj[index].InitialQuantity)
                            {
                                areCompatable = false;
                                break;
                            }
                        }
                    }
                }
            }

            return (areCompatable);
        }

        #endregion Object Members

        #region IKeyAccessibleCollection Members

        static public string[][] StaticAllPropertyKeys
        {
            get
            {
                // A new array is built on each call: depth 0 holds the optical path's first key
                // level and depth 1 holds this well's own keys.
                return new[] { PlateProtocolOpticalPath.StaticAllPropertyKeys[ 0 ],
                               new[]{WELL_TYPE_ABBREVIATION_KEY, WELL_TYPE_NAME_KEY, 
                                     REPLICATE_INDEX_KEY, OPTICAL_PATH_COUNT_KEY}};
            }
        }

        public override string[][] AllPropertyKeys
        {
            get { return StaticAllPropertyKeys; }
        }

        static public string[][] StaticAllCollectionKeys
        {
            // A fresh array on each call, with one level of collection keys for index and element
            // access.
            get { return new[]{new[]{INDEX_KEY, ELEMENT_KEY}}; }
        }

        public virtual string[][] AllCollectionKeys
        {
            get { return ( StaticAllCollectionKeys ); }
        }

        public override object GetColumnarDataForPropertyKey(string key)
        {
            // Keys with the well-type prefix are answered by the well type, or null when there is
            // none.
            if(key.StartsWith(WELL_TYPE_PREFIX))
            {
                if(m_wellType == null) return null;

                return ( m_wellType.GetColumnarDataForPropertyKey(key) );
            }

            if( key.Equals( REPLICATE_INDEX_KEY ) )
            {
                return m_replicateIndex;
            }

            if(key.Equals(OPTICAL_PATH_COUNT_KEY))
            {
                return ( opticalPathList.Size );
            }

            // Any key not handled above throws instead of returning a default.
            throw new DoesNotExecuteException("unknown key (key = " + key + ")");
        }

        public object[] GetColumnarDataForCollectionKey( int index, string key, int[] indexes,
                                                                string[][] allPropertyKeys, string[][] allCollectionKeys, int depthIndex )
        {
            return ( opticalPathList.GetColumnarDataForCollectionKey( index, key, indexes, allPropertyKeys, allCollectionKeys, depthIndex ) );
        }

        /// <summary>
        /// The result is this well's values for the property keys at depthIndex, followed by the
        /// optical path list's element data, in that order.
        /// </summary>
        public virtual object[] GetColumnarDataForCollectionKeys(int[] indexes, string[][] allPropertyKeys, string[][] allCollectionKeys, int depthIndex)
        {
            var propertyKeys          = allPropertyKeys[ depthIndex ];
            var data                  = GetColumnarDataForPropertyKeys( propertyKeys );
            var opticalPathListData   = opticalPathList.GetColumnarElementData( indexes, allPropertyKeys, allCollectionKeys, depthIndex );
            
            var concatData            = ArrayOps.Concatenate( data, opticalPathListData );

            return ( concatData );
        }

        public object[] GetColumnarElementData( int[] indexes, string[][] allPropertyKeys, string[][] allCollectionKeys, int depthIndex )
        {
            // Passes the path list to the inherited overload that takes a collection.
            return ( GetColumnarElementData( opticalPathList, indexes, allPropertyKeys, allCollectionKeys, depthIndex ) );
        }

        #endregion IKeyAccessibleCollection Members
        #region IXmlSerializable members
        public XmlSchema GetSchema()
        {
            return ( null );
        }

        public void ReadXml(XmlReader reader)
        {
            reader.Read();
            // If the next content is not a PlateProtocolWell element the method returns at once
            // and sets nothing.
            if (reader.MoveToContent() != XmlNodeType.Element || reader.LocalName != "PlateProtocolWell") return;

            {
                var wellType = reader["WellType"];
                CustomWellName     =   reader["WellName"];
                if(!string.IsNullOrEmpty(reader["WellNamesToDisplay"]))
                    WellNamesToDisplay = reader["WellNamesToDisplay"];

                // The type is written to the field directly, so it records no undo step and raises
                // no change event, unlike the two name setters above.
                m_wellType         =   QpcrWellType.GetWellType(wellType);

                // The flag keeps the slot assignments below from raising undo notifications and
                // property changes while loading.
                m_bypassNormalizerTrigger = true;

                var nrmStrArr   = reader["NormalizerDyeIndex"].Split(';');
                // A value without ';' is a single index v that sets slot v to v; e.g. "2" sets
                // slot 2 to 2 and "-1" changes nothing. WriteXml always appends ';', so its output
                // takes the other branch.
                if ( nrmStrArr.Length == 1 )
                {
                    var normDyeIndex = Convert.ToInt32( reader["NormalizerDyeIndex"] );
                    if ( normDyeIndex != NO_REPLICATE_INDEX ) NormalizerDyesIndexes[ normDyeIndex ] = normDyeIndex;
                }
                else
                {
                    for( int i = 0; i < NormalizerDyesIndexes.Count; ++i )
                    {
                        // WriteXml puts a ';' after each value, so six values split into seven
                        // pieces with an empty last one; only the first six are parsed.
                        NormalizerDyesIndexes[ i ] = Convert.ToInt32( nrmStrArr[ i ] );
                    }
                }

                m_bypassNormalizerTrigger = false;

                // Goes through the setter, so an undo notification and change event are raised;
                // Convert.ToInt32 turns a missing attribute (null) into 0.
                ReplicateIndex     =   Convert.ToInt32(reader["ReplicateIndex"]);

                // The list reads its own content from the reader's current position, after this
                // element's attributes.
                opticalPathList.ReadXml(reader);
            }

            // Moves the reader one more node after the path list has finished reading.
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("PlateProtocolWell");

            // Type and names are written only when a type is set; a well without type writes just
            // the replicate index, the normalizer slots and the paths.
            if (m_wellType != null)
            {
                writer.WriteAttributeString("WellType", m_wellType.Name);
                writer.WriteAttributeString("WellName", CustomWellName);

                //save menu with only Well Name for PCR
                writer.WriteAttributeString("WellNamesToDisplay", WellNamesToDisplay);
            }
            
            // The replicate index is always written, -1 included.
            writer.WriteAttributeString("ReplicateIndex", m_replicateIndex.ToString());

            var nrmStrBld = new StringBuilder();

            foreach ( var normIdx in NormalizerDyesIndexes )
            {
                nrmStrBld.Append( normIdx );
                nrmStrBld.Append( ";" );
            }

            // Each value is followed by ';', e.g. "-1;2;-1;-1;-1;-1;" for six slots.
            writer.WriteAttributeString( "NormalizerDyeIndex", nrmStrBld.ToString() );

            // The paths are written inside this element, before its end tag.
            opticalPathList.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion

        #region Disposable

        public event EventHandler<NotifyActionEventArgs> NotifyAction;
        /// <summary>
        /// The event arguments pair the property name with the value it had before the change, so
        /// the receiver can restore that value.
        /// </summary>
        protected void OnNotifyAction( string propertyName, object oldValue )
        {
            if ( NotifyAction != null )
            {
                NotifyAction( this, new NotifyActionEventArgs( propertyName, oldValue ) );
            }
        }

        public void Register()
        {
            var experimentService = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<Agilent.AriaMx.Infrastructure.IExperimentService>();

            if (experimentService != null)
            {
                // The undo/redo manager is looked up for the selected experiment under the
                // "PlateSetup" context.
                var undoRedoManger = experimentService.GetUndoRedoManager(experimentService.SelectedExperimentKey, "PlateSetup");

                undoRedoManger.Register(this);
            }
        }

        public void Unregister()
        {
            var experimentService = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<Agilent.AriaMx.Infrastructure.IExperimentService>();

            if (experimentService != null)
            {
                // Unregistering uses the closing experiment's key, not the selected one, so
                // Dispose must run while that key names the experiment this well was registered
                // with.
                var undoRedoManger = experimentService.GetUndoRedoManager(experimentService.ClosingExperimentKey, "PlateSetup");

                undoRedoManger.Unregister(this);
            }
        }

        public void Dispose()
        {
            this.Unregister();

            if (opticalPathList != null)
            {
                opticalPathList.ElementChanged -= OpticalPathList_Changed;

                // Each path is cast to PlateProtocolOpticalPath before disposal, so every element
                // in the list must be of that class.
                for (int indexOpticalPath = 0; indexOpticalPath < opticalPathList.ElementCount; indexOpticalPath++)
                {
                    ((PlateProtocolOpticalPath)opticalPathList[indexOpticalPath]).Dispose();
                }

                opticalPathList.Dispose();
                // After this the list is null, so members that use it, such as Size, the indexer
                // or WriteXml, fail on a disposed well.
                opticalPathList = null;
            }

            if (NormalizerDyesIndexes != null)
            {
                NormalizerDyesIndexes.CollectionChanged -= NormalizerDyesIndexes_CollectionChanged;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// These argument objects are shared by all wells and reused for every change, so no new
        /// event object is made per change.
        /// </summary>
        static PropertyChangedEventArgs s_wellNameChangedEventArgs              = new PropertyChangedEventArgs( "WellName" );
        static PropertyChangedEventArgs s_wellNamesToDisplayChangedEventArgs    = new PropertyChangedEventArgs("WellNamesToDisplay");
        static PropertyChangedEventArgs s_wellTypeChangedEventArgs              = new PropertyChangedEventArgs( "WellType" );
        static PropertyChangedEventArgs s_replicateIndexChangedEventArgs        = new PropertyChangedEventArgs( "ReplicateIndex" );
        static PropertyChangedEventArgs s_associationSymbolChangedEventArgs     = new PropertyChangedEventArgs( "AssociationSymbol" );
        static PropertyChangedEventArgs s_normalizerDyeChangedEventArgs         = new PropertyChangedEventArgs( "NormalizerDyeIndex" );
        static PropertyChangedEventArgs s_referenceDyeChangedEventArgs          = new PropertyChangedEventArgs( "ReferenceDye" );
        static PropertyChangedEventArgs s_normalizerDyesIndexesChangedEventArgs = new PropertyChangedEventArgs("NormalizerDyesIndexes");

        /// <summary>
        /// -1 marks both "no replicate" in ReplicateIndex and "no normalizer" in a normalizer slot.
        /// </summary>
        public const int NO_REPLICATE_INDEX = -1;


        /// <summary>
        /// GetColumnarDataForPropertyKey hands any key that starts with this prefix to the well
        /// type.
        /// </summary>
        public static string WELL_TYPE_PREFIX = "Well Type - ";
        public static string WELL_TYPE_ABBREVIATION_KEY = QpcrWellType.ABBREVIATION_KEY;
        public static string WELL_TYPE_NAME_KEY = QpcrWellType.NAME_KEY;
        public static string REPLICATE_INDEX_KEY = "Replicate Index";
        public static string OPTICAL_PATH_COUNT_KEY = "Optical Path Count";

        private IWellType m_wellType;
        private int m_replicateIndex;
        private string m_customWellName;
        private string m_wellNamesToDisplay;

        /// <summary>
        /// While true, the collection handler ignores Replace actions; the Shadow setter and
        /// ReadXml set it around their bulk writes.
        /// </summary>
        bool                           m_bypassNormalizerTrigger = false;
        OpticalPathList<IPlateProtocolOpticalPath> opticalPathList;
        #endregion Fields
        public static readonly GenerateAction<IPlateProtocolWell> DefaultGenerateAction =
                () =>
                {
                    // The constructor has already registered the well and attached the handler to
                    // its own empty list.
                    var newPPW = new PlateProtocolWell();

                    var newOPL = new OpticalPathList<IPlateProtocolOpticalPath>();
                    newOPL.InitializeDefault(PlateProtocolOpticalPath.DefaultGenerateAction);
                    // The replacement list holds default-generated paths set to six optical paths,
                    // one per normalizer slot.
                    newOPL.SetOpticalPathCount(6);
                    newPPW.opticalPathList = newOPL;
                    // The handler is attached to the new list so its path changes are forwarded as
                    // well changes.
                    newPPW.opticalPathList.ElementChanged += newPPW.OpticalPathList_Changed;

                    return (newPPW);
                };
    }
}
