namespace Agilent.AriaMx.Infrastructure {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rdml.org")]
    [System.Xml.Serialization.XmlRootAttribute("runType", Namespace="http://www.rdml.org", IsNullable=true)]
    public sealed class RunType : System.ComponentModel.INotifyPropertyChanged {
        
        private string m_description;
        
        private System.Collections.Generic.List<IdReferencesType> m_documentation;
        
        private System.Collections.Generic.List<IdReferencesType> m_experimenter;
        
        private string m_instrument;
        
        private DataCollectionSoftwareType m_dataCollectionSoftware;
        
        private string m_backgroundDeterminationMethod;
        
        private CqDetectionMethodType m_cqDetectionMethod;
        
        private bool m_cqDetectionMethodSpecified;
        
        private IdReferencesType m_thermalCyclingConditions;
        
        private PcrFormatType m_pcrFormat;
        
        private System.DateTime m_runDate;
        
        private bool m_runDateSpecified;
        
        private System.Collections.Generic.List<ReactType> m_react;
        
        private string m_id;
        
        [System.Xml.Serialization.XmlElement("description", Order=0)]
        public string Description {
            get {
                return this.m_description;
            }
            set {
                if ((((this.m_description != null) 
                            && (this.m_description.Equals(value) != true)) 
                            || (this.m_description == null))) {
                    this.m_description = value;
                    this.OnPropertyChanged("Description");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("documentation", Order=1)]
        public System.Collections.Generic.List<IdReferencesType> Documentation {
            get {
                return this.m_documentation;
            }
            set {
                if ((((this.m_documentation != null) 
                            && (this.m_documentation.Equals(value) != true)) 
                            || (this.m_documentation == null))) {
                    this.m_documentation = value;
                    this.OnPropertyChanged("Documentation");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("experimenter", Order=2)]
        public System.Collections.Generic.List<IdReferencesType> Experimenter {
            get {
                return this.m_experimenter;
            }
            set {
                if ((((this.m_experimenter != null) 
                            && (this.m_experimenter.Equals(value) != true)) 
                            || (this.m_experimenter == null))) {
                    this.m_experimenter = value;
                    this.OnPropertyChanged("Experimenter");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("instrument", Order=3)]
        public string Instrument {
            get {
                return this.m_instrument;
            }
            set {
                if ((((this.m_instrument != null) 
                            && (this.m_instrument.Equals(value) != true)) 
                            || (this.m_instrument == null))) {
                    this.m_instrument = value;
                    this.OnPropertyChanged("Instrument");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("dataCollectionSoftware", Order=4)]
        public DataCollectionSoftwareType DataCollectionSoftware {
            get {
                return this.m_dataCollectionSoftware;
            }
            set {
                if ((((this.m_dataCollectionSoftware != null) 
                            && (this.m_dataCollectionSoftware.Equals(value) != true)) 
                            || (this.m_dataCollectionSoftware == null))) {
                    this.m_dataCollectionSoftware = value;
                    this.OnPropertyChanged("DataCollectionSoftware");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("backgroundDeterminationMethod", Order=5)]
        public string BackgroundDeterminationMethod {
            get {
                return this.m_backgroundDeterminationMethod;
            }
            set {
                if ((((this.m_backgroundDeterminationMethod != null) 
                            && (this.m_backgroundDeterminationMethod.Equals(value) != true)) 
                            || (this.m_backgroundDeterminationMethod == null))) {
                    this.m_backgroundDeterminationMethod = value;
                    this.OnPropertyChanged("BackgroundDeterminationMethod");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("cqDetectionMethod", Order=6)]
        public CqDetectionMethodType CqDetectionMethod {
            get {
                return this.m_cqDetectionMethod;
            }
            set {
                if ((this.m_cqDetectionMethod.Equals(value) != true)) {
                    this.m_cqDetectionMethod = value;
                    this.OnPropertyChanged("CqDetectionMethod");
                }
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CqDetectionMethodSpecified {
            get {
                return this.m_cqDetectionMethodSpecified;
            }
            set {
                if ((this.m_cqDetectionMethodSpecified.Equals(value) != true)) {
                    this.m_cqDetectionMethodSpecified = value;
                    this.OnPropertyChanged("CqDetectionMethodSpecified");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("thermalCyclingConditions", Order=7)]
        public IdReferencesType ThermalCyclingConditions {
            get {
                return this.m_thermalCyclingConditions;
            }
            set {
                if ((((this.m_thermalCyclingConditions != null) 
                            && (this.m_thermalCyclingConditions.Equals(value) != true)) 
                            || (this.m_thermalCyclingConditions == null))) {
                    this.m_thermalCyclingConditions = value;
                    this.OnPropertyChanged("ThermalCyclingConditions");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("pcrFormat", Order=8)]
        public PcrFormatType PcrFormat {
            get {
                return this.m_pcrFormat;
            }
            set {
                if ((((this.m_pcrFormat != null) 
                            && (this.m_pcrFormat.Equals(value) != true)) 
                            || (this.m_pcrFormat == null))) {
                    this.m_pcrFormat = value;
                    this.OnPropertyChanged("PcrFormat");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("runDate", Order=9)]
        public System.DateTime RunDate {
            get {
                return this.m_runDate;
            }
            set {
                if ((this.m_runDate.Equals(value) != true)) {
                    this.m_runDate = value;
                    this.OnPropertyChanged("RunDate");
                }
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RunDateSpecified {
            get {
                return this.m_runDateSpecified;
            }
            set {
                if ((this.m_runDateSpecified.Equals(value) != true)) {
                    this.m_runDateSpecified = value;
                    this.OnPropertyChanged("RunDateSpecified");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("react", Order=10)]
        public System.Collections.Generic.List<ReactType> React {
            get {
                return this.m_react;
            }
            set {
                if ((((this.m_react != null) 
                            && (this.m_react.Equals(value) != true)) 
                            || (this.m_react == null))) {
                    this.m_react = value;
                    this.OnPropertyChanged("React");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("id")]
        public string Id {
            get {
                return this.m_id;
            }
            set {
                if ((((this.m_id != null) 
                            && (this.m_id.Equals(value) != true)) 
                            || (this.m_id == null))) {
                    this.m_id = value;
                    this.OnPropertyChanged("Id");
                }
            }
        }
        
        [field:System.NonSerializedAttribute()]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        public void OnPropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        
        public RunType Clone() {
            return ((RunType)(this.MemberwiseClone()));
        }
    }
}
