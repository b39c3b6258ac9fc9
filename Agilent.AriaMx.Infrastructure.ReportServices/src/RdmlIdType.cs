namespace Agilent.AriaMx.Infrastructure {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rdml.org")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.rdml.org", IsNullable=true)]
    public sealed class RdmlIdType : System.ComponentModel.INotifyPropertyChanged {
        
        private string m_publisher;
        
        private string m_serialNumber;
        
        private string m_mD5Hash;
        
        [System.Xml.Serialization.XmlElement("publisher", Order=0)]
        public string Publisher {
            get {
                return this.m_publisher;
            }
            set {
                if ((((this.m_publisher != null) 
                            && (this.m_publisher.Equals(value) != true)) 
                            || (this.m_publisher == null))) {
                    this.m_publisher = value;
                    this.OnPropertyChanged("Publisher");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("serialNumber", Order=1)]
        public string SerialNumber {
            get {
                return this.m_serialNumber;
            }
            set {
                if ((((this.m_serialNumber != null) 
                            && (this.m_serialNumber.Equals(value) != true)) 
                            || (this.m_serialNumber == null))) {
                    this.m_serialNumber = value;
                    this.OnPropertyChanged("SerialNumber");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("MD5Hash", Order=2)]
        public string MD5Hash {
            get {
                return this.m_mD5Hash;
            }
            set {
                if ((((this.m_mD5Hash != null) 
                            && (this.m_mD5Hash.Equals(value) != true)) 
                            || (this.m_mD5Hash == null))) {
                    this.m_mD5Hash = value;
                    this.OnPropertyChanged("MD5Hash");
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
        
        public RdmlIdType Clone() {
            return ((RdmlIdType)(this.MemberwiseClone()));
        }
    }
}
