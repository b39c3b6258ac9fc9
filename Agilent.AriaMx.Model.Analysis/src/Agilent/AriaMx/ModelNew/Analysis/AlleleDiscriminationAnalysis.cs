namespace Agilent.AriaMx.ModelNew.Analysis 
{
    using System;
    using System.Globalization;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Agilent.AriaMx.Model.Analysis;
    using Agilent.AriaMx.Util;
    using Microsoft.Practices.ServiceLocation;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.UndoRedo;
    using Microsoft.Practices.Prism.ViewModel;    
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// Settings of one allele discrimination analysis. Only dye changes raise NotifyAction, so only
    /// AlleleADye and AlleleBDye are recorded for undo and redo; group names, last cycle, genotype
    /// call and zones change without a recorded old value.
    /// </summary>
    public class AlleleDiscriminationAnalysis : NotificationObject, IXmlSerializable, INotifyAction, IDisposable
    {
        #region Private fields

        #region XML tag names

        private const string ALLELE_DISCRIMINATION_ANALYSIS_CS = "AlleleDiscriminationAnalysis.cs";

        /// <summary>
        /// Allele A Dye XML tag name
        /// </summary>
        private const string ALLELE_A_DYE = "AlleleADye";

        /// <summary>
        /// Allele B Dye XML tag name
        /// </summary>
        private const string ALLELE_B_DYE = "AlleleBDye";

        /// <summary>
        /// XML tag name for Allele A Group Name
        /// </summary>
        private const string ALLELE_A_GROUP_NAME = "AlleleAGroupName";

        /// <summary>
        /// XML tag name for Allele B Group Name
        /// </summary>
        private const string ALLELE_B_GROUP_NAME = "AlleleBGroupName";

        /// <summary>
        /// XML tag name for Allele Both Group name
        /// </summary>
        private const string ALLELE_BOTH_GROUP_NAME = "AlleleBothGroupName";

        /// <summary>
        /// XML tag name for Last cycle
        /// </summary>
        private const string LAST_CYCLE = "LastCycle";

        /// <summary>
        /// XML tag name for Genotype Cal
        /// </summary>
        private const string GENOTYPE_CALL = "GenotypeCall";

        /// <summary>
        /// Allele Discrimination Analysis XML name
        /// </summary>
        private const string ALLELE_DISCRIMINATION_ANALYSIS = "AlleleDiscriminationAnalysis";

        /// <summary>
        /// Rectangle zone data list XML name
        /// </summary>
        private const string RECTANGLE_ZONE_DATA_LIST = "RectangleZoneDataList";

        /// <summary>
        /// Rectangle Zone data
        /// </summary>
        private const string RECTANGLE_ZONE_DATA = "RectangleZoneData";

        #endregion

        /// <summary>
        /// Allele A Dye
        /// </summary>
        private string m_alleleADye;

        /// <summary>
        /// Allele B Dye
        /// </summary>
        private string m_alleleBDye;
         
        /// <summary>
        /// Allele A group name
        /// </summary>
        private string m_alleleAGroupName;     

        /// <summary>
        /// Allele B group name
        /// </summary>
        private string m_alleleBGroupName;    

        /// <summary>
        /// Allele Both group name
        /// </summary>
        private string m_alleleBothGroupName;   

        /// <summary>
        /// Last cycle for analysis
        /// </summary>
        private int m_lastCycle = -1;

        /// <summary>
        /// Observable collection of allele dyes to bind view
        /// </summary>
        private ObservableCollection<string> m_alleleDyeList = new ObservableCollection<string>();

        /// <summary>
        /// List of zones that are drawn on XY plot
        /// </summary>
        private List<RectangleZoneData> m_rectangleZoneData = new List<RectangleZoneData>();

        /// <summary>
        /// Event handler for notifyaction event
        /// </summary>
        public event EventHandler<NotifyActionEventArgs> NotifyAction;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public AlleleDiscriminationAnalysis()
        {
            // Defaults used when a loaded document has no group names or empty ones, since ReadXml
            // keeps these unless a non-empty attribute is read.
            m_alleleAGroupName = "Allele A";
            m_alleleBGroupName = "Allele B";
            m_alleleBothGroupName = "Hetero";
            // Registering in the constructor ties every instance to the undo/redo manager of the
            // experiment selected at creation time, under the "PlateSetup" key.
            Register();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the allele A dye
        /// </summary>
        public string AlleleADye
        {
            get
            {
                return m_alleleADye;
            }

            set
            {
                if (m_alleleADye != value)
                {
                   // The old value must be sent before the field is overwritten, because the
                   // undo/redo handler receives only the property name and this old value; moving
                   // this call below the assignment would record the new dye as the undo target.
                   OnNotifyAction(ALLELE_A_DYE, m_alleleADye);
                    m_alleleADye = value;
                    // AlleleAssociationChanged is raised before PropertyChanged, so its listeners
                    // see the new dye before bound views refresh.
                    OnAlleleAssociationChanged();
                    RaisePropertyChanged(ALLELE_A_DYE);
                }
            }
        }

        /// <summary>
        /// Gets or sets the allele B dye
        /// </summary>
        public string AlleleBDye
        {
            get
            {
                return m_alleleBDye;
            }

            set
            {
                if (m_alleleBDye != value)
                {
                    // Same order as AlleleADye: record the old dye first, then assign, then raise
                    // AlleleAssociationChanged, then PropertyChanged.
                    OnNotifyAction(ALLELE_B_DYE, m_alleleBDye);
                    m_alleleBDye = value;
                    OnAlleleAssociationChanged();
                    RaisePropertyChanged(ALLELE_B_DYE);
                }
            }
        }

        /// <summary>
        /// Gets or sets the observable collection of dyes that has allele dye list
        /// </summary>
        public ObservableCollection<string> AlleleDyeList
        {
            get
            {
                return m_alleleDyeList;
            }

            // Replacing the collection raises no PropertyChanged, so views bound to the previous
            // instance keep showing it.
            set
            {
                if (m_alleleDyeList != value)
                {
                    m_alleleDyeList = value;
                }
            }
        }

        /// <summary>
        /// Gets or seys the name of the allele A group
        /// </summary>
        public string AlleleAGroupName
        {
            get
            {
                return m_alleleAGroupName;
            }

            set
            {
                if (value != m_alleleAGroupName)
                {
                    m_alleleAGroupName = value;
                    RaisePropertyChanged(ALLELE_A_GROUP_NAME);
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of allele B group
        /// </summary>
        public string AlleleBGroupName
        {
            get
            {
                return m_alleleBGroupName;
            }

            set
            {
                if (value != m_alleleBGroupName)
                {
                    m_alleleBGroupName = value;
                    RaisePropertyChanged(ALLELE_B_GROUP_NAME);
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of allele both group
        /// </summary>
        public string AlleleBothGroupName
        {
            get
            {
                return m_alleleBothGroupName;
            }

            set
            {
                if (value != m_alleleBothGroupName)
                {
                    m_alleleBothGroupName = value;
                    RaisePropertyChanged(ALLELE_BOTH_GROUP_NAME);
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of zone to draw markert at the centroid
        /// </summary>
        public List<RectangleZoneData> RectangleZoneDataList
        {
            get
            {
                return m_rectangleZoneData;
            }

            // Only a different list instance raises PropertyChanged; adding to or removing from
            // the current list raises nothing, as ReadXml does when it appends zones.
            set
            {
                if (m_rectangleZoneData != value)
                {
                    m_rectangleZoneData = value;
                    RaisePropertyChanged(RECTANGLE_ZONE_DATA_LIST);
                }
            }
        }

        /// <summary>
        /// Gets or sets genotype call definition
        /// </summary>
        public GenotypeCall GenotypeCall { get; set; }

        /// <summary>
        /// Gets or sets the last cycle property
        /// </summary>
        public int LastCycle
        {
            get
            {
                return m_lastCycle;
            }

            set
            {
                if (value != m_lastCycle)
                {
                    m_lastCycle = value;
                    RaisePropertyChanged(LAST_CYCLE);
                }
            }
        }
        #endregion

       
        #region Event Handlers
        /// <summary>
        /// Event based implementation
        /// </summary>
        public event EventHandler AlleleAssociationChanged;

        /// <summary>
        /// protected implemtation of Allele association changed
        /// </summary>
        protected void OnAlleleAssociationChanged()
        {
            if (AlleleAssociationChanged != null)
            {
                AlleleAssociationChanged(this, new EventArgs());
            }
        }
        #endregion


        #region XmlSerialization
        /// <summary>
        /// Gets the XML schema of Allele Discrimination Analysis
        /// </summary>
        /// <returns>Returns the schema</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Used for deserialization
        /// </summary>
        /// <param name="reader">XML reader</param>
        public void ReadXml(XmlReader reader)
        {
            // Reading a subtree keeps the loop below from reading past this element's end tag into
            // the parent's content; the first Read positions on the element so its attributes can
            // be read.
            XmlReader nodeReader = reader.ReadSubtree();
            nodeReader.Read();

            // Dyes are assigned through the setters, so loading raises NotifyAction and
            // AlleleAssociationChanged like a user edit would. A missing attribute sets the dye to
            // null.
            AlleleADye = nodeReader[ALLELE_A_DYE];
            AlleleBDye = nodeReader[ALLELE_B_DYE];

            if (!string.IsNullOrEmpty(nodeReader[ALLELE_A_GROUP_NAME]))
            {
                AlleleAGroupName = nodeReader[ALLELE_A_GROUP_NAME];
            }

            if (!string.IsNullOrEmpty(nodeReader[ALLELE_B_GROUP_NAME]))
            {
                AlleleBGroupName = nodeReader[ALLELE_B_GROUP_NAME];
            }

            if (!string.IsNullOrEmpty(nodeReader[ALLELE_BOTH_GROUP_NAME]))
            {
                AlleleBothGroupName = nodeReader[ALLELE_BOTH_GROUP_NAME];
            }

            // Int32.Parse throws on text that is not an integer, and it uses the current culture,
            // which matches how WriteXml formats LastCycle. An absent or empty attribute leaves
            // the value at -1 or its earlier value.
            if (!string.IsNullOrEmpty(nodeReader[LAST_CYCLE]))
            {
                LastCycle = Int32.Parse(nodeReader[LAST_CYCLE]);
            }

            // Enum.Parse is case-sensitive here and throws if the name is not a GenotypeCall
            // member; an absent attribute keeps the current call mode.
            if (!string.IsNullOrEmpty(nodeReader[GENOTYPE_CALL]))
            {
                GenotypeCall = (GenotypeCall)Enum.Parse(typeof(GenotypeCall), nodeReader[GENOTYPE_CALL]);
            }

            while (nodeReader.Read())
            {
                // MoveToContent skips whitespace and comments, so only elements reach the switch;
                // end tags and text fall through.
                if (nodeReader.MoveToContent() == XmlNodeType.Element)
                {
                    switch (nodeReader.LocalName)
                    {
                        case RECTANGLE_ZONE_DATA_LIST:
                            // An empty <RectangleZoneDataList/> has no children, and
                            // ReadToDescendant would otherwise search beyond it.
                            if (!nodeReader.IsEmptyElement
                                && nodeReader.ReadToDescendant(RECTANGLE_ZONE_DATA))
                            {
                                do
                                {
                                    RectangleZoneData data = new RectangleZoneData();
                                    data.ReadXml(nodeReader);
                                    // Zones are appended, not replaced, so reading into an
                                    // instance that already has zones keeps the old ones in front
                                    // of the loaded ones.
                                    RectangleZoneDataList.Add(data);
                                } while (nodeReader.ReadToNextSibling(RECTANGLE_ZONE_DATA));
                            }
                            break;
                        default:
                            // Unknown child elements are logged and skipped, so documents with
                            // extra elements still load.
                            ReadXmlError.LogUnexpectedNode(ALLELE_DISCRIMINATION_ANALYSIS_CS, nodeReader.Name);
                            break;
                    }
                }
            }

            // Closing the subtree reader moves the outer reader to the end of this element, so the
            // caller continues with the next sibling.
            nodeReader.Close();
        }

        /// <summary>
        /// Allele discrimination writer
        /// </summary>
        /// <param name="writer">xml writer</param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(ALLELE_DISCRIMINATION_ANALYSIS);
            // Null strings are written as empty attributes. On reading, empty group names fall
            // back to their current values, but an empty dye is set as an empty string, not null.
            writer.WriteAttributeString(ALLELE_A_DYE, (AlleleADye == null) ? string.Empty : AlleleADye);
            writer.WriteAttributeString(ALLELE_B_DYE, (AlleleBDye == null) ? string.Empty : AlleleBDye);
            writer.WriteAttributeString(ALLELE_A_GROUP_NAME, (AlleleAGroupName == null) ? string.Empty : AlleleAGroupName);
            writer.WriteAttributeString(ALLELE_B_GROUP_NAME, (AlleleBGroupName == null) ? string.Empty : AlleleBGroupName);
            writer.WriteAttributeString(ALLELE_BOTH_GROUP_NAME, (AlleleBothGroupName == null) ? string.Empty : AlleleBothGroupName);
            // Written with the current culture, which ReadXml's Int32.Parse also uses; a file read
            // under another culture whose number format differs may fail to parse.
            writer.WriteAttributeString(
                                            LAST_CYCLE,
                                            LastCycle.ToString(CultureInfo.CurrentCulture));
            writer.WriteAttributeString(GENOTYPE_CALL, GenotypeCall.ToString());
            // The zone list element is written only when there are zones, so a save with no zones
            // has no RectangleZoneDataList child.
            if (RectangleZoneDataList != null &&
                RectangleZoneDataList.Count > 0)
            {
                writer.WriteStartElement(RECTANGLE_ZONE_DATA_LIST); 
                foreach(RectangleZoneData data in RectangleZoneDataList)
                {
                    data.WriteXml(writer);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion

        #region Session
        /// <summary>
        /// Raises the notify action event with the old value of a property
        /// </summary>
        /// <param name="propertyName">Name of the changed property</param>
        /// <param name="oldValue">Value before the change</param>
        protected void OnNotifyAction(string propertyName, object oldValue)
        {
            if (NotifyAction != null)
            {
                NotifyAction(this, new NotifyActionEventArgs(propertyName, oldValue));
            }
        }

        /// <summary>
        /// Registers the target object with session for Undo/Redo
        /// </summary>
        public void Register()
        {
            // ServiceLocator.Current must be set before any instance is created, because the
            // constructor calls this method.
            IExperimentService experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            if (experimentService != null)
            {
                experimentService.GetUndoRedoManager(
                        experimentService.SelectedExperimentKey,
                        "PlateSetup").Register(this);
            }
        }

        /// <summary>
        /// Unregisters the target object with session for Undo/Redo
        /// </summary>
        public void Unregister()
        {
            // The manager is looked up by ClosingExperimentKey rather than SelectedExperimentKey,
            // so this unregisters correctly only while the owning experiment is the one being
            // closed.
            IExperimentService experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            if (experimentService != null)
            {
                experimentService.GetUndoRedoManager(
                   experimentService.ClosingExperimentKey,
                    "PlateSetup").Unregister(this);
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Disposes the object
        /// </summary>
        public void Dispose()
        {
            // Dispose only unregisters from undo/redo; calling it twice unregisters twice.
            Unregister();
        }
        #endregion

    }
}
