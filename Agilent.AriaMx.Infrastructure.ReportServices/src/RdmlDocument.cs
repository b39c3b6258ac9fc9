namespace Agilent.AriaMx.Infrastructure
{
    using System;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Collections.Generic;


    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [SerializableAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://www.rdml.org")]
    [XmlRootAttribute("sampleType", Namespace="http://www.rdml.org", IsNullable=true)]
    public sealed class SampleType : System.ComponentModel.INotifyPropertyChanged {
        
        private string m_description;

        private List<IdReferencesType> m_documentation;

        private List<XRefType> m_xRef;

        private SampleTypeType m_type;

        private bool m_interRunCalibrator;

        private QuantityType m_quantity;

        private bool m_calibratorSample;

        private CdnaSynthesisMethodType m_cdnaSynthesisMethod;

        private QuantityType m_templateRnaQuantity;

        private TemplateQualityType m_templateRnaQuality;

        private QuantityType m_templateDnaQuantity;

        private TemplateQualityType m_templateDnaQuality;

        private string m_id;

        [field:NonSerializedAttribute()]
        private System.ComponentModel.PropertyChangedEventHandler m_propertyChanged;

        public SampleType()
        {
            this.m_type = SampleTypeType.Unkn;
            this.m_interRunCalibrator = false;
            this.m_calibratorSample = false;
        }

        [XmlIgnore]
        public bool IsInformationPresent
        {
            get
            {
                // Not a RDML element but a validation helper
                return ((!string.IsNullOrEmpty(this.Description)) ||
                    RdmlConverter.IsDataPresent(this.CdnaSynthesisMethod) ||
                    RdmlConverter.IsDataPresent(this.TemplateRNAQuality) ||
                    RdmlConverter.IsDataPresent(this.TemplateRNAQuantity) ||
                    RdmlConverter.IsDataPresent(this.TemplateDNAQuality) ||
                    RdmlConverter.IsDataPresent(this.TemplateDNAQuantity));
            }
        }

        /// <remarks/>
        [XmlElementAttribute("description", Order=0)]
        public string Description
        {
            get
            {
                return this.m_description;
            }
            set
            {
                if ((this.m_description != null))
                {
                    if ((this.m_description.Equals(value) != true))
                    {
                        this.m_description = value;
                        this.OnPropertyChanged("Description");
                    }
                }
                else
                {
                    this.m_description = value;
                    this.OnPropertyChanged("Description");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("documentation", Order=1)]
        public System.Collections.Generic.List<IdReferencesType> Documentation
        {
            get
            {
                return this.m_documentation;
            }
            set
            {
                if ((this.m_documentation != null))
                {
                    if ((this.m_documentation.Equals(value) != true))
                    {
                        this.m_documentation = value;
                        this.OnPropertyChanged("Documentation");
                    }
                }
                else
                {
                    this.m_documentation = value;
                    this.OnPropertyChanged("Documentation");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("xRef", Order=2)]
        public System.Collections.Generic.List<XRefType> XRef
        {
            get
            {
                return this.m_xRef;
            }
            set
            {
                if ((this.m_xRef != null))
                {
                    if ((this.m_xRef.Equals(value) != true))
                    {
                        this.m_xRef = value;
                        this.OnPropertyChanged("XRef");
                    }
                }
                else
                {
                    this.m_xRef = value;
                    this.OnPropertyChanged("XRef");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("type", Order=3)]
        public SampleTypeType Type
        {
            get
            {
                return this.m_type;
            }
            set
            {
                if ((this.m_type.Equals(value) != true))
                {
                    this.m_type = value;
                    this.OnPropertyChanged("Type");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("interRunCalibrator", Order=4)]
        [DefaultValue(false)]
        public bool InterRunCalibrator
        {
            get
            {
                return this.m_interRunCalibrator;
            }
            set
            {
                if ((this.m_interRunCalibrator.Equals(value) != true))
                {
                    this.m_interRunCalibrator = value;
                    this.OnPropertyChanged("InterRunCalibrator");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("quantity", Order=5, IsNullable=false)]
        public QuantityType Quantity
        {
            get
            {
                return this.m_quantity;
            }
            set
            {
                if ((this.m_quantity != null))
                {
                    if ((this.m_quantity.Equals(value) != true))
                    {
                        this.m_quantity = value;
                        this.OnPropertyChanged("Quantity");
                    }
                }
                else
                {
                    this.m_quantity = value;
                    this.OnPropertyChanged("Quantity");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("calibratorSample", Order=6)]
        [DefaultValue(false)]
        public bool CalibratorSample
        {
            get
            {
                return this.m_calibratorSample;
            }
            set
            {
                if ((this.m_calibratorSample.Equals(value) != true))
                {
                    this.m_calibratorSample = value;
                    this.OnPropertyChanged("CalibratorSample");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("cdnaSynthesisMethod", Order=7)]
        public CdnaSynthesisMethodType CdnaSynthesisMethod
        {
            get
            {
                return this.m_cdnaSynthesisMethod;
            }
            set
            {
                if ((this.m_cdnaSynthesisMethod != null))
                {
                    if ((this.m_cdnaSynthesisMethod.Equals(value) != true))
                    {
                        this.m_cdnaSynthesisMethod = value;
                        this.OnPropertyChanged("CdnaSynthesisMethod");
                    }
                }
                else
                {
                    this.m_cdnaSynthesisMethod = value;
                    this.OnPropertyChanged("CdnaSynthesisMethod");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("templateRNAQuantity", Order=8)]
        public QuantityType TemplateRNAQuantity
        {
            get
            {
                return this.m_templateRnaQuantity;
            }
            set
            {
                if ((this.m_templateRnaQuantity != null))
                {
                    if ((this.m_templateRnaQuantity.Equals(value) != true))
                    {
                        this.m_templateRnaQuantity = value;
                        this.OnPropertyChanged("TemplateRNAQuantity");
                    }
                }
                else
                {
                    this.m_templateRnaQuantity = value;
                    this.OnPropertyChanged("TemplateRNAQuantity");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("templateRNAQuality", Order=9)]
        public TemplateQualityType TemplateRNAQuality
        {
            get
            {
                return this.m_templateRnaQuality;
            }
            set
            {
                if ((this.m_templateRnaQuality != null))
                {
                    if ((this.m_templateRnaQuality.Equals(value) != true))
                    {
                        this.m_templateRnaQuality = value;
                        this.OnPropertyChanged("TemplateRNAQuality");
                    }
                }
                else
                {
                    this.m_templateRnaQuality = value;
                    this.OnPropertyChanged("TemplateRNAQuality");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("templateDNAQuantity", Order=10)]
        public QuantityType TemplateDNAQuantity
        {
            get
            {
                return this.m_templateDnaQuantity;
            }
            set
            {
                if ((this.m_templateDnaQuantity != null))
                {
                    if ((this.m_templateDnaQuantity.Equals(value) != true))
                    {
                        this.m_templateDnaQuantity = value;
                        this.OnPropertyChanged("TemplateDNAQuantity");
                    }
                }
                else
                {
                    this.m_templateDnaQuantity = value;
                    this.OnPropertyChanged("TemplateDNAQuantity");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("templateDNAQuality", Order=11)]
        public TemplateQualityType TemplateDNAQuality
        {
            get
            {
                return this.m_templateDnaQuality;
            }
            set
            {
                if ((this.m_templateDnaQuality != null))
                {
                    if ((this.m_templateDnaQuality.Equals(value) != true))
                    {
                        this.m_templateDnaQuality = value;
                        this.OnPropertyChanged("TemplateDNAQuality");
                    }
                }
                else
                {
                    this.m_templateDnaQuality = value;
                    this.OnPropertyChanged("TemplateDNAQuality");
                }
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute("id")]
        public string Id
        {
            get
            {
                return this.m_id;
            }
            set
            {
                if ((this.m_id != null))
                {
                    if ((this.m_id.Equals(value) != true))
                    {
                        this.m_id = value;
                        this.OnPropertyChanged("Id");
                    }
                }
                else
                {
                    this.m_id = value;
                    this.OnPropertyChanged("Id");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                System.ComponentModel.PropertyChangedEventHandler handler;
                System.ComponentModel.PropertyChangedEventHandler handler2;
                handler = this.m_propertyChanged;
                do
                {
                    handler2 = handler;
                    var handler3 = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.m_propertyChanged, handler3, handler2);
                }
                while ((object)handler != (object)handler2);
            }
            remove
            {
                System.ComponentModel.PropertyChangedEventHandler handler;
                System.ComponentModel.PropertyChangedEventHandler handler2;
                handler = this.m_propertyChanged;
                do
                {
                    handler2 = handler;
                    var handler3 = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.m_propertyChanged, handler3, handler2);
                }
                while ((object)handler != (object)handler2);
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler;
            handler = this.m_propertyChanged;
            if ((handler != null))
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Performs a shallow copy of the sample returning a new clone.
        /// </summary>
        public SampleType Clone()
        {
            return (SampleType)MemberwiseClone();
        }

        public void RefreshIsInformationPresentFlag()
        {
            // Not a RDML element but a validation helper
            OnPropertyChanged("IsInformationPresent");
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [SerializableAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://www.rdml.org")]
    [XmlRootAttribute("sequencesType", Namespace="http://www.rdml.org", IsNullable=true)]
    public sealed class SequencesType : System.ComponentModel.INotifyPropertyChanged
    {
        private OligoType m_forwardPrimer;

        private OligoType m_reversePrimer;

        private OligoType m_probe1;

        private OligoType m_probe2;

        private OligoType m_amplicon;

        [field:NonSerializedAttribute()]
        private System.ComponentModel.PropertyChangedEventHandler m_propertyChanged;

        /// <remarks/>
        [XmlElementAttribute("forwardPrimer", Order=0)]
        public OligoType ForwardPrimer
        {
            get
            {
                return this.m_forwardPrimer;
            }
            set
            {
                if ((this.m_forwardPrimer != null))
                {
                    if ((this.m_forwardPrimer.Equals(value) != true))
                    {
                        this.m_forwardPrimer = value;
                        this.OnPropertyChanged("ForwardPrimer");
                    }
                }
                else
                {
                    this.m_forwardPrimer = value;
                    this.OnPropertyChanged("ForwardPrimer");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("reversePrimer", Order=1)]
        public OligoType ReversePrimer
        {
            get
            {
                return this.m_reversePrimer;
            }
            set
            {
                if ((this.m_reversePrimer != null))
                {
                    if ((this.m_reversePrimer.Equals(value) != true))
                    {
                        this.m_reversePrimer = value;
                        this.OnPropertyChanged("ReversePrimer");
                    }
                }
                else
                {
                    this.m_reversePrimer = value;
                    this.OnPropertyChanged("ReversePrimer");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("probe1", Order=2)]
        public OligoType Probe1
        {
            get
            {
                return this.m_probe1;
            }
            set
            {
                if ((this.m_probe1 != null))
                {
                    if ((this.m_probe1.Equals(value) != true))
                    {
                        this.m_probe1 = value;
                        this.OnPropertyChanged("Probe1");
                    }
                }
                else
                {
                    this.m_probe1 = value;
                    this.OnPropertyChanged("Probe1");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("probe2", Order=3)]
        public OligoType Probe2
        {
            get
            {
                return this.m_probe2;
            }
            set
            {
                if ((this.m_probe2 != null))
                {
                    if ((this.m_probe2.Equals(value) != true))
                    {
                        this.m_probe2 = value;
                        this.OnPropertyChanged("Probe2");
                    }
                }
                else
                {
                    this.m_probe2 = value;
                    this.OnPropertyChanged("Probe2");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("amplicon", Order=4)]
        public OligoType Amplicon
        {
            get
            {
                return this.m_amplicon;
            }
            set
            {
                if ((this.m_amplicon != null))
                {
                    if ((this.m_amplicon.Equals(value) != true))
                    {
                        this.m_amplicon = value;
                        this.OnPropertyChanged("Amplicon");
                    }
                }
                else
                {
                    this.m_amplicon = value;
                    this.OnPropertyChanged("Amplicon");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                System.ComponentModel.PropertyChangedEventHandler handler;
                System.ComponentModel.PropertyChangedEventHandler handler2;
                handler = this.m_propertyChanged;
                do
                {
                    handler2 = handler;
                    var handler3 = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.m_propertyChanged, handler3, handler2);
                }
                while ((object)handler != (object)handler2);
            }
            remove
            {
                System.ComponentModel.PropertyChangedEventHandler handler;
                System.ComponentModel.PropertyChangedEventHandler handler2;
                handler = this.m_propertyChanged;
                do
                {
                    handler2 = handler;
                    var handler3 = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.m_propertyChanged, handler3, handler2);
                }
                while ((object)handler != (object)handler2);
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler;
            handler = this.m_propertyChanged;
            if ((handler != null))
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Performs a shallow copy of the sequences returning a new clone.
        /// </summary>
        public SequencesType Clone()
        {
            return (SequencesType) MemberwiseClone();
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [SerializableAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://www.rdml.org")]
    [XmlRootAttribute("stepType", Namespace="http://www.rdml.org", IsNullable=true)]
    public sealed class StepType : System.ComponentModel.INotifyPropertyChanged {
        
        private string m_nr;

        private string m_description;

        private object m_item;

        [field:NonSerializedAttribute()]
        private System.ComponentModel.PropertyChangedEventHandler m_propertyChanged;
        
        /// <remarks/>
        [XmlElementAttribute("nr", DataType="positiveInteger", Order=0)]
        public string Nr
        {
            get
            {
                return this.m_nr;
            }
            set
            {
                if ((this.m_nr != null))
                {
                    if ((this.m_nr.Equals(value) != true))
                    {
                        this.m_nr = value;
                        this.OnPropertyChanged("Nr");
                    }
                }
                else
                {
                    this.m_nr = value;
                    this.OnPropertyChanged("Nr");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("description", Order=1)]
        public string Description
        {
            get
            {
                return this.m_description;
            }
            set
            {
                if ((this.m_description != null))
                {
                    if ((this.m_description.Equals(value) != true))
                    {
                        this.m_description = value;
                        this.OnPropertyChanged("Description");
                    }
                }
                else
                {
                    this.m_description = value;
                    this.OnPropertyChanged("Description");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("pause", typeof(PauseType), Order=2)]
        [XmlElementAttribute("temperature", typeof(TemperatureType), Order=2)]
        [XmlElementAttribute("loop", typeof(LoopType), Order=2)]
        [XmlElementAttribute("gradient", typeof(GradientType), Order=2)]
        [XmlElementAttribute("lidOpen", typeof(LidOpenType), Order=2)]
        public object Item
        {
            get
            {
                return this.m_item;
            }
            set
            {
                if ((this.m_item != null))
                {
                    if ((this.m_item.Equals(value) != true))
                    {
                        this.m_item = value;
                        this.OnPropertyChanged("Item");
                    }
                }
                else
                {
                    this.m_item = value;
                    this.OnPropertyChanged("Item");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                System.ComponentModel.PropertyChangedEventHandler handler;
                System.ComponentModel.PropertyChangedEventHandler handler2;
                handler = this.m_propertyChanged;
                do
                {
                    handler2 = handler;
                    var handler3 = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.m_propertyChanged, handler3, handler2);
                }
                while ((object)handler != (object)handler2);
            }
            remove
            {
                System.ComponentModel.PropertyChangedEventHandler handler;
                System.ComponentModel.PropertyChangedEventHandler handler2;
                handler = this.m_propertyChanged;
                do
                {
                    handler2 = handler;
                    var handler3 = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.m_propertyChanged, handler3, handler2);
                }
                while ((object)handler != (object)handler2);
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler;
            handler = this.m_propertyChanged;
            if ((handler != null))
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Performs a shallow copy of the step returning a new clone.
        /// </summary>
        public StepType Clone()
        {
            return (StepType)MemberwiseClone();
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [SerializableAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://www.rdml.org")]
    [XmlRootAttribute("targetType", Namespace="http://www.rdml.org", IsNullable=true)]
    public sealed class TargetType : System.ComponentModel.INotifyPropertyChanged {
        
        private string m_description;

        private List<IdReferencesType> m_documentation;

        private List<XRefType> m_xRef;

        private TargetTypeType m_type;

        private string m_amplificationEfficiencyMethod;

        private float m_amplificationEfficiency;

        private bool m_amplificationEfficiencySpecified;

        private float m_detectionLimit;

        private bool m_detectionLimitSpecified;

        private IdReferencesType m_dyeId;

        private SequencesType m_sequences;

        private CommercialAssayType m_commercialAssay;

        private string m_id;

        [field:NonSerializedAttribute()]
        private System.ComponentModel.PropertyChangedEventHandler m_propertyChanged;

        [XmlIgnore]
        public bool IsInformationPresent
        {
            get
            {
                return string.IsNullOrEmpty(this.Description) == false ||
                    string.IsNullOrEmpty(this.AmplificationEfficiencyMethod) == false ||
                    (this.Sequences == null ||
                        (RdmlConverter.IsDataPresent(this.Sequences.ForwardPrimer) == false &&
                        RdmlConverter.IsDataPresent(this.Sequences.ReversePrimer) == false &&
                        RdmlConverter.IsDataPresent(this.Sequences.Probe1) == false &&
                        RdmlConverter.IsDataPresent(this.Sequences.Probe2) == false &&
                        RdmlConverter.IsDataPresent(this.Sequences.Amplicon)  == false)) == false ||
                    (RdmlConverter.IsDataPresent(this.CommercialAssay));
            }
        }

        /// <remarks/>
        [XmlElementAttribute("description", Order=0)]
        public string Description
        {
            get
            {
                return this.m_description;
            }
            set
            {
                if ((this.m_description != null))
                {
                    if ((this.m_description.Equals(value) != true))
                    {
                        this.m_description = value;
                        this.OnPropertyChanged("Description");
                    }
                }
                else
                {
                    this.m_description = value;
                    this.OnPropertyChanged("Description");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("documentation", Order=1)]
        public System.Collections.Generic.List<IdReferencesType> Documentation
        {
            get
            {
                return this.m_documentation;
            }
            set
            {
                if ((this.m_documentation != null))
                {
                    if ((this.m_documentation.Equals(value) != true))
                    {
                        this.m_documentation = value;
                        this.OnPropertyChanged("Documentation");
                    }
                }
                else
                {
                    this.m_documentation = value;
                    this.OnPropertyChanged("Documentation");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("xRef", Order=2)]
        public System.Collections.Generic.List<XRefType> XRef
        {
            get
            {
                return this.m_xRef;
            }
            set
            {
                if ((this.m_xRef != null))
                {
                    if ((this.m_xRef.Equals(value) != true))
                    {
                        this.m_xRef = value;
                        this.OnPropertyChanged("XRef");
                    }
                }
                else
                {
                    this.m_xRef = value;
                    this.OnPropertyChanged("XRef");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("type", Order=3)]
        public TargetTypeType Type
        {
            get
            {
                return this.m_type;
            }
            set
            {
                if ((this.m_type.Equals(value) != true))
                {
                    this.m_type = value;
                    this.OnPropertyChanged("Type");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("amplificationEfficiencyMethod", Order=4)]
        public string AmplificationEfficiencyMethod
        {
            get
            {
                return this.m_amplificationEfficiencyMethod;
            }
            set
            {
                if ((this.m_amplificationEfficiencyMethod != null))
                {
                    if ((this.m_amplificationEfficiencyMethod.Equals(value) != true))
                    {
                        this.m_amplificationEfficiencyMethod = value;
                        this.OnPropertyChanged("AmplificationEfficiencyMethod");
                    }
                }
                else
                {
                    this.m_amplificationEfficiencyMethod = value;
                    this.OnPropertyChanged("AmplificationEfficiencyMethod");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("amplificationEfficiency", Order=5)]
        public float AmplificationEfficiency
        {
            get
            {
                return this.m_amplificationEfficiency;
            }
            set
            {
                if ((this.m_amplificationEfficiency.Equals(value) != true))
                {
                    this.m_amplificationEfficiency = value;
                    this.OnPropertyChanged("AmplificationEfficiency");
                }
            }
        }
        
        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool AmplificationEfficiencySpecified
        {
            get
            {
                return this.m_amplificationEfficiencySpecified;
            }
            set
            {
                if ((this.m_amplificationEfficiencySpecified.Equals(value) != true))
                {
                    this.m_amplificationEfficiencySpecified = value;
                    this.OnPropertyChanged("AmplificationEfficiencySpecified");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("detectionLimit", Order=6)]
        public float DetectionLimit
        {
            get
            {
                return this.m_detectionLimit;
            }
            set
            {
                if ((this.m_detectionLimit.Equals(value) != true))
                {
                    this.m_detectionLimit = value;
                    this.OnPropertyChanged("DetectionLimit");
                }
            }
        }
        
        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool DetectionLimitSpecified
        {
            get
            {
                return this.m_detectionLimitSpecified;
            }
            set
            {
                if ((this.m_detectionLimitSpecified.Equals(value) != true))
                {
                    this.m_detectionLimitSpecified = value;
                    this.OnPropertyChanged("DetectionLimitSpecified");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("dyeId", Order=7)]
        public IdReferencesType DyeId
        {
            get
            {
                return this.m_dyeId;
            }
            set
            {
                if ((this.m_dyeId != null))
                {
                    if ((this.m_dyeId.Equals(value) != true))
                    {
                        this.m_dyeId = value;
                        this.OnPropertyChanged("DyeId");
                    }
                }
                else
                {
                    this.m_dyeId = value;
                    this.OnPropertyChanged("DyeId");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("sequences", Order=8)]
        public SequencesType Sequences
        {
            get
            {
                return this.m_sequences;
            }
            set
            {
                if ((this.m_sequences != null))
                {
                    if ((this.m_sequences.Equals(value) != true))
                    {
                        this.m_sequences = value;
                        this.OnPropertyChanged("Sequences");
                    }
                }
                else
                {
                    this.m_sequences = value;
                    this.OnPropertyChanged("Sequences");
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("commercialAssay", Order=9)]
        public CommercialAssayType CommercialAssay
        {
            get
            {
                return this.m_commercialAssay;
            }
            set
            {
                if ((this.m_commercialAssay != null))
                {
                    if ((this.m_commercialAssay.Equals(value) != true))
                    {
                        this.m_commercialAssay = value;
                        this.OnPropertyChanged("CommercialAssay");
                    }
                }
                else
                {
                    this.m_commercialAssay = value;
                    this.OnPropertyChanged("CommercialAssay");
                }
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute("id")]
        public string Id
        {
            get
            {
                return this.m_id;
            }
            set
            {
                if ((this.m_id != null))
                {
                    if ((this.m_id.Equals(value) != true))
                    {
                        this.m_id = value;
                        this.OnPropertyChanged("Id");
                    }
                }
                else
                {
                    this.m_id = value;
                    this.OnPropertyChanged("Id");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                System.ComponentModel.PropertyChangedEventHandler handler;
                System.ComponentModel.PropertyChangedEventHandler handler2;
                handler = this.m_propertyChanged;
                do
                {
                    handler2 = handler;
                    var handler3 = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.m_propertyChanged, handler3, handler2);
                }
                while ((object)handler != (object)handler2);
            }
            remove
            {
                System.ComponentModel.PropertyChangedEventHandler handler;
                System.ComponentModel.PropertyChangedEventHandler handler2;
                handler = this.m_propertyChanged;
                do
                {
                    handler2 = handler;
                    var handler3 = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.m_propertyChanged, handler3, handler2);
                }
                while ((object)handler != (object)handler2);
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler;
            handler = this.m_propertyChanged;
            if ((handler != null))
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Performs a shallow copy of the target returning a new clone.
        /// </summary>
        public TargetType Clone()
        {
            return (TargetType)MemberwiseClone();
        }

        public void RefreshIsInformationPresentFlag()
        {
            // Not a RDML element but a validation helper
            OnPropertyChanged("IsInformationPresent");
        }

        
    }
}
