namespace Agilent.AriaMx.Infrastructure {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.rdml.org")]
    [System.Xml.Serialization.XmlRootAttribute("rdml", Namespace="http://www.rdml.org", IsNullable=false)]
    public sealed class RdmlType : System.ComponentModel.INotifyPropertyChanged {
        
        private System.Collections.Generic.List<RdmlIdType> m_id;

        private System.DateTime m_dateMade;
        
        private bool m_dateMadeSpecified;
        
        private System.DateTime m_dateUpdated;
        
        private bool m_dateUpdatedSpecified;
        
        private System.Collections.Generic.List<ExperimenterType> m_experimenter;
        
        private System.Collections.Generic.List<DocumentationType> m_documentation;
        
        private System.Collections.Generic.List<DyeType> m_dye;
        
        private System.Collections.Generic.List<SampleType> m_sample;
        
        private System.Collections.Generic.List<TargetType> m_target;
        
        private System.Collections.Generic.List<ThermalCyclingConditionsType> m_thermalCyclingConditions;
        
        private System.Collections.Generic.List<ExperimentType> m_experiment;
        
        private string m_version;

        public RdmlType() {
            this.m_version = "1.1";
        }
        
        [System.Xml.Serialization.XmlElement("dateMade", Order=0)]
        public System.DateTime DateMade {
            get {
                return this.m_dateMade;
            }
            set {
                if ((this.m_dateMade.Equals(value) != true)) {
                    this.m_dateMade = value;
                    this.OnPropertyChanged("DateMade");
                }
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateMadeSpecified {
            get {
                return this.m_dateMadeSpecified;
            }
            set {
                if ((this.m_dateMadeSpecified.Equals(value) != true)) {
                    this.m_dateMadeSpecified = value;
                    this.OnPropertyChanged("DateMadeSpecified");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("dateUpdated", Order=1)]
        public System.DateTime DateUpdated {
            get {
                return this.m_dateUpdated;
            }
            set {
                if ((this.m_dateUpdated.Equals(value) != true)) {
                    this.m_dateUpdated = value;
                    this.OnPropertyChanged("DateUpdated");
                }
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateUpdatedSpecified {
            get {
                return this.m_dateUpdatedSpecified;
            }
            set {
                if ((this.m_dateUpdatedSpecified.Equals(value) != true)) {
                    this.m_dateUpdatedSpecified = value;
                    this.OnPropertyChanged("DateUpdatedSpecified");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("id", Order=2)]
        public System.Collections.Generic.List<RdmlIdType> Id {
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
        
        [System.Xml.Serialization.XmlElement("experimenter", Order=3)]
        public System.Collections.Generic.List<ExperimenterType> Experimenter {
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
        
        [System.Xml.Serialization.XmlElement("documentation", Order=4)]
        public System.Collections.Generic.List<DocumentationType> Documentation {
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
        
        [System.Xml.Serialization.XmlElement("dye", Order=5)]
        public System.Collections.Generic.List<DyeType> Dye {
            get {
                return this.m_dye;
            }
            set {
                if ((((this.m_dye != null) 
                            && (this.m_dye.Equals(value) != true)) 
                            || (this.m_dye == null))) {
                    this.m_dye = value;
                    this.OnPropertyChanged("Dye");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("sample", Order=6)]
        public System.Collections.Generic.List<SampleType> Sample {
            get {
                return this.m_sample;
            }
            set {
                if ((((this.m_sample != null) 
                            && (this.m_sample.Equals(value) != true)) 
                            || (this.m_sample == null))) {
                    this.m_sample = value;
                    this.OnPropertyChanged("Sample");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("target", Order=7)]
        public System.Collections.Generic.List<TargetType> Target {
            get {
                return this.m_target;
            }
            set {
                if ((((this.m_target != null) 
                            && (this.m_target.Equals(value) != true)) 
                            || (this.m_target == null))) {
                    this.m_target = value;
                    this.OnPropertyChanged("Target");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("thermalCyclingConditions", Order=8)]
        public System.Collections.Generic.List<ThermalCyclingConditionsType> ThermalCyclingConditions {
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
        
        [System.Xml.Serialization.XmlElement("experiment", Order=9)]
        public System.Collections.Generic.List<ExperimentType> Experiment {
            get {
                return this.m_experiment;
            }
            set {
                if ((((this.m_experiment != null) 
                            && (this.m_experiment.Equals(value) != true)) 
                            || (this.m_experiment == null))) {
                    this.m_experiment = value;
                    this.OnPropertyChanged("Experiment");
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("version")]
        public string Version {
            get {
                return this.m_version;
            }
            set {
                if ((((this.m_version != null) 
                            && (this.m_version.Equals(value) != true)) 
                            || (this.m_version == null))) {
                    this.m_version = value;
                    this.OnPropertyChanged("Version");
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

        public RdmlType Clone() {
            return ((RdmlType)(this.MemberwiseClone()));
        }
    }
}
