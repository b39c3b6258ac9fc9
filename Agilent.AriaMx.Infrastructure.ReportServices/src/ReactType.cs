namespace Agilent.AriaMx.Infrastructure {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rdml.org")]
    [System.Xml.Serialization.XmlRootAttribute("reactType", Namespace="http://www.rdml.org", IsNullable=true)]
    public sealed class ReactType : System.ComponentModel.INotifyPropertyChanged {
        
        private IdReferencesType m_sample;
        
        private System.Collections.Generic.List<DataType> m_data;
        
        private string m_id;
        
        [System.Xml.Serialization.XmlElement("sample", Order=0)]
        public IdReferencesType Sample {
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
        
        [System.Xml.Serialization.XmlElement("data", Order=1)]
        public System.Collections.Generic.List<DataType> Data {
            get {
                return this.m_data;
            }
            set {
                if ((((this.m_data != null) 
                            && (this.m_data.Equals(value) != true)) 
                            || (this.m_data == null))) {
                    this.m_data = value;
                    this.OnPropertyChanged("Data");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("id", DataType="positiveInteger")]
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
        
        public ReactType Clone() {
            return ((ReactType)(this.MemberwiseClone()));
        }
    }
}
