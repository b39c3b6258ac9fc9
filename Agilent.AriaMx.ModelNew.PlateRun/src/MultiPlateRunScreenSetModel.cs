/*
 * Holds an ordered set of single-plate run models that must share one protocol type, and keeps one
 * shared analysis model in step with them. Adding or inserting a plate stamps it with the
 * experiment key and raises an undo notification before the list changes. It also makes sure the
 * per-plate dye and well-type filter lists have an entry at the plate's position, and hooks the
 * plate's thermal-profile and well-change events. Removal undoes these steps and prunes chart
 * settings that no remaining plate needs. The event handlers add or drop melt-curve and
 * standard-curve result groups in the shared analysis as segments and well types change on any
 * plate. Only the analysis model and a note text go through XML here.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Specialized; //NotifyCollectionChangedEventArgs
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.UndoRedo;


namespace Agilent.AriaMx.ModelNew.PlateRun
{
    public class MultiPlateRunScreenSetModel: IEnumerable, IDisposable, IXmlSerializable, INotifyAction
    {
       
        /// <summary>
        /// Raised after a plate is fully added, with the plate itself as sender and empty event
        /// data.
        /// </summary>
        public event EventHandler PlateAdded;
        /// <summary>
        /// Raised after a plate is fully removed, with the removed plate as sender.
        /// </summary>
        public event EventHandler PlateRemoved;

        /// <summary>
        /// Plate positions in this list also index the DyeFilter and WellTypeFilter entries and the
        /// Data chart setting keys, so all of them must stay aligned when plates are added,
        /// inserted or removed.
        /// </summary>
        ObservableCollection<SinglePlateRunScreenSetModel> plateRunScreenSetModelList = new ObservableCollection<SinglePlateRunScreenSetModel>();
        /// <summary>
        /// Created with the object and set to null by Dispose.
        /// </summary>
        AnalysisScreenModel analysisScreenModel = new AnalysisScreenModel();
        public const string MULTIPLATE_FILENAME = "MultiPlate.xml";
        private string m_experimentKey;

        #region Constructor
        /// <summary>
        /// Each public constructor chains here, so Register runs before any plate is added.
        /// </summary>
        private MultiPlateRunScreenSetModel()
        {
            Register();
        }

        public MultiPlateRunScreenSetModel(SinglePlateRunScreenSetModel plateRunScreenSetModel)
            : this()
        {
            Add(plateRunScreenSetModel);
        }

        /// <summary>
        /// A plate whose protocol type differs from the first plate's is skipped without error,
        /// because AddRange's result is not checked here.
        /// </summary>
        public MultiPlateRunScreenSetModel(List<SinglePlateRunScreenSetModel> singlePlateRunScreenSetModelList)
            : this()
        {
            AddRange(singlePlateRunScreenSetModelList);
        }
        #endregion


        #region Plates Operations

        #region Add
        /// <summary>
        /// Returns false and changes nothing when the plate's protocol type differs from the first
        /// plate's; otherwise appends it and returns true.
        /// </summary>
        public bool Add(SinglePlateRunScreenSetModel plateRunScreenSetModelObject)
        {
            if (IsOkayToAdd(plateRunScreenSetModelObject))
            {
                plateRunScreenSetModelObject.ExperimentKey = ExperimentKey;

                // The undo notification goes out before the list changes, with the current count
                // as the position the plate is about to take.
                OnNotifyAction(CollectionActType.Insert, plateRunScreenSetModelObject, plateRunScreenSetModelList.Count);
                
                plateRunScreenSetModelList.Add(plateRunScreenSetModelObject);

                // An entry is added only when the filter list is shorter than the plate count, so
                // an existing entry at this position is reused; for example, with 3 plates and 3
                // dye filter entries already present, adding a fourth adds one, but with 4 entries
                // already present it adds none.
                if (PlateCount > analysisScreenModel.FilterModel.DyeFilter.Count)
                {
                    analysisScreenModel.FilterModel.DyeFilter.Add(new List<string>());
                }

                if (PlateCount > analysisScreenModel.FilterModel.WellTypeFilter.Count)
                {
                    analysisScreenModel.FilterModel.WellTypeFilter.Add(new List<string>());
                }

                // Copy the plate setting into the new chart setting file that's about to get added
                plateRunScreenSetModelObject.AnalysisScreenModel.ChartSettings.CopyChartSettings(AnalysisModel.ChartSettings);
                // These subscriptions let melt segments and well-type changes on any plate update
                // the shared analysis; RemoveAt and Dispose unhook them with new delegates for the
                // same methods, which match these subscriptions.
                plateRunScreenSetModelObject.ThermalProfileSetupScreenModel.ThermalProfileChanged += new Action<NotifyCollectionChangedEventArgs>(ThermalProfileSetupScreenModel_ThermalProfileChanged);
                plateRunScreenSetModelObject.PlateSetupScreenModel.PlateProtocol.ElementCollectionChanged += new EventHandler<ItemEventArgs<IPlateProtocolWell>>(PlateProtocol_ElementCollectionChanged);

                OnPlateAdded(plateRunScreenSetModelObject);

                return true;
            }

            return false;
        }


        /// <summary>
        /// Called last in Add and InsertAt, so listeners see the plate already in the list with its
        /// filters and handlers in place.
        /// </summary>
        private void OnPlateAdded(SinglePlateRunScreenSetModel singlePlate)
        {
            if (PlateAdded != null)
            {
                PlateAdded(singlePlate, new EventArgs());
            }
        }

        private void OnPlateRemoved(SinglePlateRunScreenSetModel singlePlate)
        {
            if (PlateRemoved != null)
            {
                PlateRemoved(singlePlate, new EventArgs());
            }
        }

        /// <summary>
        /// Pushes the key to the analysis model and to every plate; the ExperimentKey setter calls
        /// it only when the value really changes.
        /// </summary>
        private void UpdateExperimentKey()
        {
            AnalysisModel.ExperimentKey = ExperimentKey;
            for (int i = 0; i < plateRunScreenSetModelList.Count; i++)
            {
                plateRunScreenSetModelList[i].ExperimentKey = ExperimentKey;
            }
        }

        /// <summary>
        /// Keeps going after a rejected plate and returns false if any was rejected; an empty list
        /// returns true.
        /// </summary>
        public bool AddRange(List<SinglePlateRunScreenSetModel> plateRunScreenSetModelObjects)
        {
            bool isAddedToList = true;
            for (int i = 0; i < plateRunScreenSetModelObjects.Count; i++)
            {
                if (!Add(plateRunScreenSetModelObjects[i]))
                {
                    isAddedToList = false;
                }
            }
            return isAddedToList;
        }
        #endregion

        #region InsertAt

        /// <summary>
        /// Same as InsertAt.
        /// </summary>
        public bool Insert(int index, SinglePlateRunScreenSetModel plateRunScreenSetModelObject)
        {
            return InsertAt(index, plateRunScreenSetModelObject);
        }

        /// <summary>
        /// An index equal to the plate count appends; a larger index or a protocol type mismatch
        /// returns false and changes nothing.
        /// </summary>
        public bool InsertAt(int index, SinglePlateRunScreenSetModel plateRunScreenSetModelObject)
        {
            if (IsOkayToAdd(plateRunScreenSetModelObject) && index <= plateRunScreenSetModelList.Count)
            {
                plateRunScreenSetModelObject.ExperimentKey = ExperimentKey;
                // Notification precedes the insert and carries the target index, so undo can
                // remove the plate from that position.
                OnNotifyAction(CollectionActType.Insert, plateRunScreenSetModelObject, index);
                plateRunScreenSetModelList.Insert(index, plateRunScreenSetModelObject);
                plateRunScreenSetModelObject.ThermalProfileSetupScreenModel.ThermalProfileChanged += new Action<NotifyCollectionChangedEventArgs>(ThermalProfileSetupScreenModel_ThermalProfileChanged);
                plateRunScreenSetModelObject.PlateSetupScreenModel.PlateProtocol.ElementCollectionChanged += new EventHandler<ItemEventArgs<IPlateProtocolWell>>(PlateProtocol_ElementCollectionChanged);

                // Add Dye List for a new Plate
                analysisScreenModel.FilterModel.DyeFilter.Insert(index, new List<string>());
                // Unlike Add, filter entries are always inserted at the index, shifting later
                // entries so they stay with their plates; chart settings are not copied on this
                // path.
                analysisScreenModel.FilterModel.WellTypeFilter.Insert(index, new List<string>());

                OnPlateAdded(plateRunScreenSetModelObject);

                return true;
            }
            return false;
        }

        #endregion

        #region Remove

        /// <summary>
        /// Removes the plate that is passed in; returns false when it is not in the run.
        /// </summary>
        public bool Remove(SinglePlateRunScreenSetModel plateRunScreenSetModelObject)
        {
            // An index of -1 short-circuits to false, so RemoveAt is never called for a plate that
            // is not present.
            int index = plateRunScreenSetModelList.IndexOf(plateRunScreenSetModelObject);
            return index >= 0 && RemoveAt(index);
        }

        /// <summary>
        /// Returns false when the index is not below the plate count.
        /// </summary>
        public bool RemoveAt(int index)
        {
            if (index < plateRunScreenSetModelList.Count && plateRunScreenSetModelList.Count > 0)
            {
                SinglePlateRunScreenSetModel removedPlatePlateRunScreenModel = plateRunScreenSetModelList[index];
                // Handlers are unhooked first, so the removed plate can no longer change the
                // shared analysis results.
                removedPlatePlateRunScreenModel.ThermalProfileSetupScreenModel.ThermalProfileChanged -= new Action<NotifyCollectionChangedEventArgs>(ThermalProfileSetupScreenModel_ThermalProfileChanged);
                removedPlatePlateRunScreenModel.PlateSetupScreenModel.PlateProtocol.ElementCollectionChanged -= new EventHandler<ItemEventArgs<IPlateProtocolWell>>(PlateProtocol_ElementCollectionChanged);
                // The notification carries the plate and its old index before anything is removed,
                // so undo can put it back at the same position.
                OnNotifyAction(CollectionActType.RemoveAt, removedPlatePlateRunScreenModel, index);

                // The plate's dye names are read before removal; RemoveChartSettings compares them
                // against the plates that remain to find targets that only this plate used.
                HashSet<String> removedPlateTargets = removedPlatePlateRunScreenModel.PlateSetupScreenModel.PlateProtocol.GetUniqueAssignedDyeNames();

                plateRunScreenSetModelList.RemoveAt(index);
                // Filter entries are removed at the same index, keeping the remaining entries
                // aligned with the shifted plates.
                analysisScreenModel.FilterModel.DyeFilter.RemoveAt(index);
                analysisScreenModel.FilterModel.WellTypeFilter.RemoveAt(index);

                // Remove the plate name from the filter list
                if (analysisScreenModel.FilterModel.ExperimentFilter.Contains(removedPlatePlateRunScreenModel.Name))
                {
                    // The experiment filter is keyed by plate name, not by index.
                    analysisScreenModel.FilterModel.ExperimentFilter.Remove(removedPlatePlateRunScreenModel.Name);
                }

                // Ensure that the chart settings file is updated correctly when a plate is deleted.
                RemoveChartSettings(index, removedPlateTargets);

                // Raised only after the filters and chart settings have been updated.
                OnPlateRemoved(removedPlatePlateRunScreenModel);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs after the plate has left the list, so the bound allows an index equal to the new
        /// count; for example, removing index 2 of 3 plates leaves a count of 2, and 2 &lt;= 2
        /// passes. The Data chart setting is keyed by the index as a string.
        /// </summary>
        private void RemoveChartSettings(int removedPlateIndex, HashSet<string> removedPlateTargets)
        {
            //Check the removed plate index
            if (removedPlateIndex >= 0 && removedPlateIndex <= plateRunScreenSetModelList.Count)
            {
                //Remove the chart setting for the removed plate
                AnalysisModel.ChartSettings.RemoveChartSetting(AnalysisMode.Data, removedPlateIndex.ToString());

                //Remove the chart settings for the target that is no longer in use
                IEnumerable<string> allPlateTargets = GetUniqueTargets();
                // Leaves only targets that no remaining plate assigns; for example, if the removed
                // plate had FAM and HEX and another plate still has FAM, only the HEX Target
                // setting is removed.
                removedPlateTargets.RemoveWhere(p => allPlateTargets.Contains(p));

                //Remove the unused target chart setting
                foreach (string target in removedPlateTargets)
                {
                    AnalysisModel.ChartSettings.RemoveChartSetting(AnalysisMode.Target, target);
                }
            }
        }

        #endregion

        public int IndexOf(SinglePlateRunScreenSetModel plateRunScreenSetModelObject)
        {
            return plateRunScreenSetModelList.IndexOf(plateRunScreenSetModelObject);
        }


        /// <summary>
        /// An empty run accepts any plate; after that the first plate's protocol type decides which
        /// plates fit.
        /// </summary>
        private bool IsOkayToAdd(SinglePlateRunScreenSetModel plateRunScreenSetModelObject)
        {
            if (plateRunScreenSetModelList.Count == 0)
            {
                return true;
            }
            else // compare with the 0th index
            {
                return plateRunScreenSetModelList[0].CurrentProtocolType == plateRunScreenSetModelObject.CurrentProtocolType ? true : false;
            }
        }

        /// <summary>
        /// Throws IndexOutOfRangeException with a separate message for negative and too-large
        /// indexes, instead of returning null.
        /// </summary>
        public SinglePlateRunScreenSetModel this[int index]
        {
            get
            {
                if (index >= 0 && index < plateRunScreenSetModelList.Count)
                {
                    return plateRunScreenSetModelList[index];
                }
                else if (index < 0)
                {
                    throw new IndexOutOfRangeException("Index cannot be less than zero");
                }
                else
                {
                    throw new IndexOutOfRangeException("Total number of plates are less than the index value passed");
                }
            }
        }

        /// <summary>
        /// Returns the first plate with that exact name, or null when none matches.
        /// </summary>
        public SinglePlateRunScreenSetModel this[string plateName]
        {
            get
            {
                IEnumerable<SinglePlateRunScreenSetModel> returnValue = plateRunScreenSetModelList.Where(p => p.Name == plateName);
                if (returnValue.Count() > 0)
                {
                    return returnValue.First();
                }
                return null;
            }
        }

        /// <summary>
        /// Returns -1 when no plate has the name, because the name indexer then yields null, which
        /// is not in the list.
        /// </summary>
        public int GetPlateIndex(string plateName)
        {
            return plateRunScreenSetModelList.IndexOf(this[plateName]);
        }

        /// <summary>
        /// Goes through the int indexer, so an out-of-range index throws rather than returning
        /// false.
        /// </summary>
        public bool IsPlateFiltered(int plateIndex)
        {
            return AnalysisModel.FilterModel.ExperimentFilter.Contains(this[plateIndex].Name);
        }

        /// <summary>
        /// True when every plate's name is in the experiment filter; with zero plates the loop is
        /// skipped and it returns true.
        /// </summary>
        public bool IsWholePlateFiltered()
        {
            for(int count = 0; count< PlateCount; count++)
            {
                if(!AnalysisModel.FilterModel.ExperimentFilter.Contains(this[count].Name))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reports 0 once Dispose has set the list to null.
        /// </summary>
        public int PlateCount
        {
            get
            {
                if (plateRunScreenSetModelList == null)
                {
                    return 0;
                }
                else
                {
                    return plateRunScreenSetModelList.Count;
                }
            }
        }

        public string Note { get; set; }

        /// <summary>
        /// Setting the same value again does nothing; a new value is pushed to the analysis model
        /// and all plates.
        /// </summary>
        public string ExperimentKey
        {
            get
            {
                return m_experimentKey;
            }
            set
            {
                if (m_experimentKey == value)
                {
                    return;
                }
                else
                {
                    m_experimentKey = value;
                    UpdateExperimentKey();
                }
            }
        }

        public AnalysisScreenModel AnalysisModel
        {
            get
            {
                return analysisScreenModel;
            }
        }

        #endregion Plates Operations

        /// <summary>
        /// Enumerates the plates in list order; GetTargetPosition and GetDyeForTarget search
        /// through it with foreach.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return plateRunScreenSetModelList.GetEnumerator();
        }

        /// <summary>
        /// Unions the assigned dye names of all plates; with no plates the result is empty. Union
        /// and Distinct are deferred, so each enumeration of the result re-runs them over the
        /// collected sets.
        /// </summary>
        public IEnumerable<string> GetUniqueTargets()
        {
            IEnumerable<string> targets = new List<string>();
            foreach (SinglePlateRunScreenSetModel singlePlateRunScreenSetModel in plateRunScreenSetModelList)
            {
                targets = targets.Union(singlePlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.GetUniqueAssignedDyeNames().AsEnumerable<string>());
            }
            return targets.Distinct();
        }

        /// <summary>
        /// Searches the plates in order and returns the first non-negative optical path position
        /// for the dye, or -1 when no plate assigns it.
        /// </summary>
        public int GetTargetPosition(string targetName)
        {
            int position = -1;
            foreach (SinglePlateRunScreenSetModel singlePlateRunScreenSetModel in this)
            {
                position = singlePlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.GetPathForAssignedDye(targetName);
                if (position >= 0)
                {
                    return position;
                }
            }
            return -1;
        }

        /// <summary>
        /// Uses the same search as GetTargetPosition, but returns the default optical path entry at
        /// that position from the plate where the dye was found, or null when none has it.
        /// </summary>
        public DyeInfo GetDyeForTarget(string targetName)
        {
            int position = -1;
            foreach (SinglePlateRunScreenSetModel singlePlateRunScreenSetModel in this)
            {
                position = singlePlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.GetPathForAssignedDye(targetName);
                if (position >= 0)
                {
                    return singlePlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[position];
                }
            }
            return null;
        }

        #region Dispose
        /// <summary>
        /// Order matters: handlers are unhooked before each plate is disposed, and the collection
        /// is cleared and nulled last. Afterwards the list and analysis model are null, so
        /// PlateCount reports 0.
        /// </summary>
        public void Dispose()
        {
            Unregister();
            if (AnalysisModel != null)
            {
                AnalysisModel.Dispose();
            }
            foreach (SinglePlateRunScreenSetModel smdl in plateRunScreenSetModelList)
            {
                smdl.ThermalProfileSetupScreenModel.ThermalProfileChanged -= new Action<NotifyCollectionChangedEventArgs>(ThermalProfileSetupScreenModel_ThermalProfileChanged);
                smdl.PlateSetupScreenModel.PlateProtocol.ElementCollectionChanged -= new EventHandler<ItemEventArgs<IPlateProtocolWell>>(PlateProtocol_ElementCollectionChanged);
                smdl.Dispose();
            }
            // Dropping the event subscribers means listeners are no longer called.
            PlateAdded = null;
            PlateRemoved = null;
            analysisScreenModel = null;
            if (plateRunScreenSetModelList != null)
            {
                plateRunScreenSetModelList.Clear();
                plateRunScreenSetModelList = null;
            }
        }
        #endregion Dispose

        /// <summary>
        /// True when any plate's thermal profile has a melt segment; both loops stop at the first
        /// one found.
        /// </summary>
        private bool IsMeltCurveResultNeeded()
        {
            bool isMeltCurveRequired = false;
            foreach (SinglePlateRunScreenSetModel singlePlateRunScreenSetModel in plateRunScreenSetModelList)
            {
                foreach (IThermalProfileProtocolSegment segment in singlePlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol)
                {
                    if (segment.SegmentType == SegmentType.Melt)
                    {
                        isMeltCurveRequired = true;
                        break;
                    }
                }
                if (isMeltCurveRequired) break;
            }
            return isMeltCurveRequired;
        }

        #region Standard Check

        /// <summary>
        /// Checks every plate's unique well types and stops at the first plate that has a standard
        /// well type.
        /// </summary>
        private bool isStandardWellTypeExists()
        {
            bool isStandardExists = false;
            for (int plateindex = 0; plateindex < plateRunScreenSetModelList.Count; plateindex++)
            {
                SinglePlateRunScreenSetModel singlePlateRunScreenSetModel = plateRunScreenSetModelList[plateindex];
                HashSet<IWellType> uniqueWellTypeInPlateRun = singlePlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.GetUniqueWellTypes();

                IWellType[] wellTypeList = uniqueWellTypeInPlateRun.ToArray();

                for (int wellIndex = 0; wellIndex < wellTypeList.Count(); wellIndex++)
                {
                    // Well types are matched by name, not by reference.
                    if (wellTypeList[wellIndex].Name == QpcrWellType.STANDARD.Name)
                    {
                        isStandardExists = true;
                        break;
                    }
                }
                if (isStandardExists) break;
            }
            return isStandardExists;
        }

        #endregion Standard Check

        #region Thermal Profile Setup Screen Event Handler
        /// <summary>
        /// Only Add and Remove actions are handled; other actions are ignored. Result groups are
        /// changed only when PlateAnalysis exists.
        /// </summary>
        private void ThermalProfileSetupScreenModel_ThermalProfileChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            IThermalProfileProtocolSegment segment = e.NewItems[i] as IThermalProfileProtocolSegment;
                            if (segment.SegmentType == SegmentType.Melt)
                            {
                                if (analysisScreenModel.PlateAnalysis != null)
                                {
                                    analysisScreenModel.PlateAnalysis.AddAnalysisResults(AnalysisResultsGroup.MeltCurveAndDifferencePlots);
                                }
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        for (int i = 0; i < e.OldItems.Count; i++)
                        {
                            IThermalProfileProtocolSegment segment = e.OldItems[i] as IThermalProfileProtocolSegment;
                            if (segment.SegmentType == SegmentType.Melt && !IsMeltCurveResultNeeded()) //only remove when all instances are deleted
                            {
                                if (analysisScreenModel.PlateAnalysis != null)
                                {
                                    analysisScreenModel.PlateAnalysis.RemoveAnalysisResults(AnalysisResultsGroup.MeltCurveAndDifferencePlots);
                                }
                            }
                        }
                    }
                    break;
            }
        }
        #endregion Thermal Profile Setup Screen Event Handler
        #region PlateSetupScreenModel PlateProtocol ElementCollectionChanged Event Handler

        /// <summary>
        /// Reacts only to changed-item events caused by a well-type change, then rechecks standard
        /// wells across every plate, not just the one that raised the event.
        /// </summary>
        private void PlateProtocol_ElementCollectionChanged(object sender, ItemEventArgs<IPlateProtocolWell> e)
        {
            #region WellModify Event
            ItemChangedEventArgs<IPlateProtocolWell> itemEventArgs = e as ItemChangedEventArgs<IPlateProtocolWell>;
            if (itemEventArgs != null)
            {
                if (analysisScreenModel.PlateAnalysis != null && itemEventArgs.CauseEventArgs is WellTypeChangedEventArgs)
                {
                    #region Standard Check
                    if (isStandardWellTypeExists())
                    {
                        // The standard curve result serves as the marker for whether the standard
                        // result group is present, which keeps it from being added or removed
                        // twice.
                        if (!analysisScreenModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
                        {
                            analysisScreenModel.PlateAnalysis.AddAnalysisResults(AnalysisResultsGroup.StandardCurve);
                        }
                    }
                    else
                    {
                        if (analysisScreenModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
                        {
                            analysisScreenModel.PlateAnalysis.RemoveAnalysisResults(AnalysisResultsGroup.StandardCurve);
                        }
                    }
                    #endregion Standard Check
                }
            }
            #endregion WellModify Event
        }
        #endregion PlateSetupScreenModel PlateProtocol ElementCollectionChanged Event Handler

        #region IXmlSerialization Methods

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads one node, lets the analysis model read its part, then reads until the input ends,
        /// picking up any NoteText element on the way.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.Read();
            analysisScreenModel.ReadXml(reader);

            while (reader.Read())
            {
                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "NoteText")
                {
                    Note = reader.ReadElementString("NoteText"); 
                }
            }
            reader.Read();
        }

        /// <summary>
        /// Writes a MultiPlate element holding the analysis model's XML and the note; the plates
        /// themselves are not written here.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("MultiPlate");
            analysisScreenModel.WriteXml(writer);

            writer.WriteStartElement("NoteText");
            writer.WriteString(Note);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
        #endregion IXmlSerialization Methods

        #region INotifyAction members
        /// <summary>
        /// Collection form of the undo notification, carrying the plate and its position.
        /// </summary>
        private void OnNotifyAction(CollectionActType actType, Object oldValue, int elementIndex)
        {
            if (NotifyAction != null)
            {
                NotifyAction(this, new NotifyActionEventArgs(actType, oldValue, elementIndex));
            }
        }

        /// <summary>
        /// Property form of the notification, carrying the property name and its old value.
        /// </summary>
        protected void OnNotifyAction(String propertyName, Object oldValue)
        {
            if (NotifyAction != null)
            {
                NotifyAction(this, new NotifyActionEventArgs(propertyName, oldValue));
            }
        }
        public event EventHandler<NotifyActionEventArgs> NotifyAction;
        #endregion

        /// <summary>
        /// Called from the private constructor; Unregister is called from Dispose.
        /// </summary>
        public void Register()
        {
        }

        public void Unregister()
        {
        }
    }
}
