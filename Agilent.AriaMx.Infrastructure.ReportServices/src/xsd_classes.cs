namespace Agilent.AriaMx.Infrastructure
{
	using System.Xml.Serialization;
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="cqDetectionMethodType", Namespace="http://www.rdml.org")]
	public enum CqDetectionMethodType {

		[System.Xml.Serialization.XmlEnumAttribute("automated threshold and baseline settings")]
		Automatedthresholdandbaselinesettings,
		
		[System.Xml.Serialization.XmlEnumAttribute("manual threshold and baseline settings")]
		Manualthresholdandbaselinesettings,
		
		[System.Xml.Serialization.XmlEnumAttribute("second derivative maximum")]
		Secondderivativemaximum,
		
		[System.Xml.Serialization.XmlEnumAttribute("other")]
		Other,
	}

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="labelFormatType", Namespace="http://www.rdml.org")]
    public enum LabelFormatType {
        
        [System.Xml.Serialization.XmlEnumAttribute("ABC")]
        ABC,
        
        [System.Xml.Serialization.XmlEnumAttribute("123")]
        Item123,
        
        [System.Xml.Serialization.XmlEnumAttribute("A1a1")]
        A1a1,
    }

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="measureType", Namespace="http://www.rdml.org")]
	public enum MeasureType {

		[System.Xml.Serialization.XmlEnumAttribute("real time")]
		Realtime,
		
		[System.Xml.Serialization.XmlEnumAttribute("meltcurve")]
		Meltcurve,

		/// <summary>
		/// No measurement; not an RDML value, so it is only set while MeasureSpecified is false.
		/// </summary>
		None,
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="primingMethodType", Namespace="http://www.rdml.org")]
	public enum PrimingMethodType {

		[System.Xml.Serialization.XmlEnumAttribute("oligo-dt")]
		Oligodt,
		
		[System.Xml.Serialization.XmlEnumAttribute("random")]
		Random,
		
		[System.Xml.Serialization.XmlEnumAttribute("target-specific")]
		Targetspecific,
		
		[System.Xml.Serialization.XmlEnumAttribute("oligo-dt and random")]
		Oligodtandrandom,
		
		[System.Xml.Serialization.XmlEnumAttribute("other")]
		Other,
	}

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="sampleTypeType", Namespace="http://www.rdml.org")]
    public enum SampleTypeType {
        
        [System.Xml.Serialization.XmlEnumAttribute("unkn")]
        Unkn,
        
        [System.Xml.Serialization.XmlEnumAttribute("ntc")]
        Ntc,
        
        [System.Xml.Serialization.XmlEnumAttribute("nac")]
        Nac,
        
        [System.Xml.Serialization.XmlEnumAttribute("std")]
        Std,
        
        [System.Xml.Serialization.XmlEnumAttribute("ntp")]
        Ntp,
        
        [System.Xml.Serialization.XmlEnumAttribute("nrt")]
        Nrt,
        
        [System.Xml.Serialization.XmlEnumAttribute("pos")]
        Pos,
        
        [System.Xml.Serialization.XmlEnumAttribute("opt")]
        Opt,
    }

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="targetTypeType", Namespace="http://www.rdml.org")]
	public enum TargetTypeType {

		[System.Xml.Serialization.XmlEnumAttribute("ref")]
		Ref,
		
		[System.Xml.Serialization.XmlEnumAttribute("toi")]
		Toi,
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
	[System.SerializableAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rdml.org")]
	[System.Xml.Serialization.XmlRootAttribute("temperatureType", Namespace="http://www.rdml.org", IsNullable=true)]
	public sealed class TemperatureType : System.ComponentModel.INotifyPropertyChanged {
		private int m_durationChange;
		private bool m_durationChangeSpecified;
		private string m_duration;
		private MeasureType m_measure;
		private bool m_measureSpecified;
		private float m_ramp;
		private bool m_rampSpecified;
		private float m_temperatureChange;
		private bool m_temperatureChangeSpecified;
		private float m_temperature;
		
		[System.Xml.Serialization.XmlElementAttribute("temperature", Order=0)]
		public float Temperature {
			get {
				return this.m_temperature;
			}
			set {
				if ((this.m_temperature.Equals(value) != true)) {
					this.m_temperature = value;
					this.OnPropertyChanged("Temperature");
				}
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("duration", DataType="positiveInteger", Order=1)]
		public string Duration {
			get {
				return this.m_duration;
			}
			set {
				if ((this.m_duration != null)) {
					if ((this.m_duration.Equals(value) != true)) {
						this.m_duration = value;
						this.OnPropertyChanged("Duration");
					}
				}
				else {
					this.m_duration = value;
					this.OnPropertyChanged("Duration");
				}
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("temperatureChange", Order=2)]
		public float TemperatureChange {
			get {
				return this.m_temperatureChange;
			}
			set {
				if ((this.m_temperatureChange.Equals(value) != true)) {
					this.m_temperatureChange = value;
					this.OnPropertyChanged("TemperatureChange");
				}
			}
		}
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool TemperatureChangeSpecified {
			get {
				return this.m_temperatureChangeSpecified;
			}
			set {
				if ((this.m_temperatureChangeSpecified.Equals(value) != true)) {
					this.m_temperatureChangeSpecified = value;
					this.OnPropertyChanged("TemperatureChangeSpecified");
				}
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("durationChange", Order=3)]
		public int DurationChange {
			get {
				return this.m_durationChange;
			}
			set {
				if ((this.m_durationChange.Equals(value) != true)) {
					this.m_durationChange = value;
					this.OnPropertyChanged("DurationChange");
				}
			}
		}
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool DurationChangeSpecified {
			get {
				return this.m_durationChangeSpecified;
			}
			set {
				if ((this.m_durationChangeSpecified.Equals(value) != true)) {
					this.m_durationChangeSpecified = value;
					this.OnPropertyChanged("DurationChangeSpecified");
				}
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("measure", Order=4)]
		public MeasureType Measure {
			get {
				return this.m_measure;
			}
			set {
				if ((this.m_measure.Equals(value) != true)) {
					this.m_measure = value;
					this.OnPropertyChanged("Measure");
				}
			}
		}
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool MeasureSpecified {
			get {
				return this.m_measureSpecified;
			}
			set {
				if ((this.m_measureSpecified.Equals(value) != true)) {
					this.m_measureSpecified = value;
					this.OnPropertyChanged("MeasureSpecified");
				}
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("ramp", Order=5)]
		public float Ramp {
			get {
				return this.m_ramp;
			}
			set {
				if ((this.m_ramp.Equals(value) != true)) {
					this.m_ramp = value;
					this.OnPropertyChanged("Ramp");
				}
			}
		}
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool RampSpecified {
			get {
				return this.m_rampSpecified;
			}
			set {
				if ((this.m_rampSpecified.Equals(value) != true)) {
					this.m_rampSpecified = value;
					this.OnPropertyChanged("RampSpecified");
				}
			}
		}

		[field: System.NonSerializedAttribute()]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(string propertyName) {
			System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
			if ((handler != null)) {
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		public TemperatureType Clone() {
			return ((TemperatureType)(this.MemberwiseClone()));
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
	[System.SerializableAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rdml.org")]
	[System.Xml.Serialization.XmlRootAttribute("templateQualityType", Namespace="http://www.rdml.org", IsNullable=true)]
	public sealed class TemplateQualityType : System.ComponentModel.INotifyPropertyChanged {
		private string m_method;
		private float m_result;
		
		[System.Xml.Serialization.XmlElementAttribute("method", Order=0)]
		public string Method {
			get {
				return this.m_method;
			}
			set {
				if ((this.m_method != null)) {
					if ((this.m_method.Equals(value) != true)) {
						this.m_method = value;
						this.OnPropertyChanged("Method");
					}
				}
				else {
					this.m_method = value;
					this.OnPropertyChanged("Method");
				}
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("result", Order=1)]
		public float Result {
			get {
				return this.m_result;
			}
			set {
				if ((this.m_result.Equals(value) != true)) {
					this.m_result = value;
					this.OnPropertyChanged("Result");
				}
			}
		}

		[field: System.NonSerializedAttribute()]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(string propertyName) {
			System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
			if ((handler != null)) {
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		public TemplateQualityType Clone() {
			return ((TemplateQualityType)(this.MemberwiseClone()));
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
	[System.SerializableAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rdml.org")]
	[System.Xml.Serialization.XmlRootAttribute("thermalCyclingConditionsType", Namespace="http://www.rdml.org", IsNullable=true)]
	public sealed class ThermalCyclingConditionsType : System.ComponentModel.INotifyPropertyChanged {
		private string m_description;
        private System.Collections.Generic.List<IdReferencesType> m_documentation;
		private System.Collections.Generic.List<IdReferencesType> m_experimenter;
		private string m_id;
		private float m_lidTemperature;
		private bool m_lidTemperatureSpecified;
		private System.Collections.Generic.List<StepType> m_step;
		
		[System.Xml.Serialization.XmlElementAttribute("description", Order=0)]
		public string Description {
			get {
				return this.m_description;
			}
			set {
				if ((this.m_description != null)) {
					if ((this.m_description.Equals(value) != true)) {
						this.m_description = value;
						this.OnPropertyChanged("Description");
					}
				}
				else {
					this.m_description = value;
					this.OnPropertyChanged("Description");
				}
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("documentation", Order=1)]
		public System.Collections.Generic.List<IdReferencesType> Documentation {
			get {
				return this.m_documentation;
			}
			set {
				if ((this.m_documentation != null)) {
					if ((this.m_documentation.Equals(value) != true)) {
						this.m_documentation = value;
						this.OnPropertyChanged("Documentation");
					}
				}
				else {
					this.m_documentation = value;
					this.OnPropertyChanged("Documentation");
				}
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("lidTemperature", Order=2)]
		public float LidTemperature {
			get {
				return this.m_lidTemperature;
			}
			set {
				if ((this.m_lidTemperature.Equals(value) != true)) {
					this.m_lidTemperature = value;
					this.OnPropertyChanged("LidTemperature");
				}
			}
		}
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool LidTemperatureSpecified {
			get {
				return this.m_lidTemperatureSpecified;
			}
			set {
				if ((this.m_lidTemperatureSpecified.Equals(value) != true)) {
					this.m_lidTemperatureSpecified = value;
					this.OnPropertyChanged("LidTemperatureSpecified");
				}
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("experimenter", Order=3)]
		public System.Collections.Generic.List<IdReferencesType> Experimenter {
			get {
				return this.m_experimenter;
			}
			set {
				if ((this.m_experimenter != null)) {
					if ((this.m_experimenter.Equals(value) != true)) {
						this.m_experimenter = value;
						this.OnPropertyChanged("Experimenter");
					}
				}
				else {
					this.m_experimenter = value;
					this.OnPropertyChanged("Experimenter");
				}
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("step", Order=4)]
		public System.Collections.Generic.List<StepType> Step {
			get {
				return this.m_step;
			}
			set {
				if ((this.m_step != null)) {
					if ((this.m_step.Equals(value) != true)) {
						this.m_step = value;
						this.OnPropertyChanged("Step");
					}
				}
				else {
					this.m_step = value;
					this.OnPropertyChanged("Step");
				}
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute("id")]
		public string Id {
			get {
				return this.m_id;
			}
			set {
				if ((this.m_id != null)) {
					if ((this.m_id.Equals(value) != true)) {
						this.m_id = value;
						this.OnPropertyChanged("Id");
					}
				}
				else {
					this.m_id = value;
					this.OnPropertyChanged("Id");
				}
			}
		}

		[field: System.NonSerializedAttribute()]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(string propertyName) {
			System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
			if ((handler != null)) {
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		public ThermalCyclingConditionsType Clone() {
			return ((ThermalCyclingConditionsType)(this.MemberwiseClone()));
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
	[System.SerializableAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rdml.org")]
	[System.Xml.Serialization.XmlRootAttribute("xRefType", Namespace="http://www.rdml.org", IsNullable=true)]
	public sealed class XRefType : System.ComponentModel.INotifyPropertyChanged {
		private string m_id;
		private string m_name;
		
		[System.Xml.Serialization.XmlElementAttribute("name", Order=0)]
		public string Name {
			get {
				return this.m_name;
			}
			set {
				if ((this.m_name != null)) {
					if ((this.m_name.Equals(value) != true)) {
						this.m_name = value;
						this.OnPropertyChanged("Name");
					}
				}
				else {
					this.m_name = value;
					this.OnPropertyChanged("Name");
				}
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("id", Order=1)]
		public string Id {
			get {
				return this.m_id;
			}
			set {
				if ((this.m_id != null)) {
					if ((this.m_id.Equals(value) != true)) {
						this.m_id = value;
						this.OnPropertyChanged("Id");
					}
				}
				else {
					this.m_id = value;
					this.OnPropertyChanged("Id");
				}
			}
		}

		[field: System.NonSerializedAttribute()]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(string propertyName) {
			System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
			if ((handler != null)) {
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		public XRefType Clone() {
			return ((XRefType)(this.MemberwiseClone()));
		}
	}
}
