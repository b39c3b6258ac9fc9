using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ComponentModel;
using System.Windows;
using System.Xml;

namespace Agilent.AriaMx.Infrastructure
{
	#region Classes

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rdml.org")]
	[System.Xml.Serialization.XmlRootAttribute("gradientType", Namespace="http://www.rdml.org", IsNullable=true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public sealed partial class GradientType : System.ComponentModel.INotifyPropertyChanged
	{
		#region Public Properties

		[System.Xml.Serialization.XmlElementAttribute("highTemperature", Order=0)]
		public float HighTemperature
		{
			get
			{
				return this.m_highTemperature;
			}
			set
			{
				if (!this.m_highTemperature.Equals(value))
				{
					this.m_highTemperature = value;
					this.OnPropertyChanged("HighTemperature");
				}
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("lowTemperature", Order=1)]
		public float LowTemperature
		{
			get
			{
				return this.m_lowTemperature;
			}
			set
			{
				if (!this.m_lowTemperature.Equals(value))
				{
					this.m_lowTemperature = value;
					this.OnPropertyChanged("LowTemperature");
				}
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("duration", DataType="positiveInteger", Order=2)]
		public string Duration
		{
			get
			{
				return this.m_duration;
			}
			set
			{
				if (null != this.m_duration)
				{
					if (!this.m_duration.Equals(value))
					{
						this.m_duration = value;
						this.OnPropertyChanged("Duration");
					}
				}
				else
				{
					this.m_duration = value;
					this.OnPropertyChanged("Duration");		
				}
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("temperatureChange", Order=3)]
		public float TemperatureChange
		{
			get
			{
				return this.m_temperatureChange;
			}
			set
			{
				if (!this.m_temperatureChange.Equals(value))
				{
					this.m_temperatureChange = value;
					this.OnPropertyChanged("TemperatureChange");
				}
			}
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool TemperatureChangeSpecified
		{
			get
			{
				return this.m_temperatureChangeSpecified;
			}
			set
			{
				if (!this.m_temperatureChangeSpecified.Equals(value))
				{
					this.m_temperatureChangeSpecified = value;
					this.OnPropertyChanged("TemperatureChangeSpecified");
				}
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("durationChange", Order=4)]
		public int DurationChange
		{
			get
			{
				return this.m_durationChange;
			}
			set
			{
				if (!this.m_durationChange.Equals(value))
				{
					this.m_durationChange = value;
					this.OnPropertyChanged("DurationChange");
				}
			}
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool DurationChangeSpecified
		{
			get
			{
				return this.m_durationChangeSpecified;
			}
			set
			{
				if (!this.m_durationChangeSpecified.Equals(value))
				{
					this.m_durationChangeSpecified = value;
					this.OnPropertyChanged("DurationChangeSpecified");
				}
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("measure", Order=5)]
		public MeasureType Measure
		{
			get
			{
				return this.m_measure;
			}
			set
			{
				if (!this.m_measure.Equals(value))
				{
					this.m_measure = value;
					this.OnPropertyChanged("Measure");
				}
			}
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool MeasureSpecified
		{
			get
			{
				return this.m_measureSpecified;
			}
			set
			{
				if (!this.m_measureSpecified.Equals(value))
				{
					this.m_measureSpecified = value;
					this.OnPropertyChanged("MeasureSpecified");
				}
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("ramp", Order=6)]
		public float Ramp
		{
			get
			{
				return this.m_ramp;
			}
			set
			{
				if (!this.m_ramp.Equals(value))
				{
					this.m_ramp = value;
					this.OnPropertyChanged("Ramp");
				}
			}
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool RampSpecified
		{
			get
			{
				return this.m_rampSpecified;
			}
			set
			{
				if (!this.m_rampSpecified.Equals(value))
				{
					this.m_rampSpecified = value;
					this.OnPropertyChanged("RampSpecified");
				}
			}
		}

		#endregion // End of Public Properties

		#region INotifyPropertyChanged Members

		/// <remarks/>
		[field: System.NonSerializedAttribute()]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <remarks/>
		public void OnPropertyChanged(string propertyName)
		{
			System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
			if ((handler != null))
			{
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion // End of INotifyPropertyChanged Members

		#region Public Methods

		/// <remarks/>
		public GradientType Clone()
		{
			// cast OK, MemberwiseClone will create an object of the same type as this instance.
			return (GradientType)this.MemberwiseClone();
		}

		#endregion

		#region Private Data Members

		private int m_durationChange;
		private bool m_durationChangeSpecified;
		private string m_duration;
		private float m_highTemperature;
		private float m_lowTemperature;
		private MeasureType m_measure;
		private bool m_measureSpecified;
		private float m_ramp;
		private bool m_rampSpecified;
		private float m_temperatureChange;
		private bool m_temperatureChangeSpecified;

		#endregion // End of Private Data Members
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rdml.org")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public sealed partial class IdReferencesType : System.ComponentModel.INotifyPropertyChanged
	{
		#region Public Properties

		[System.Xml.Serialization.XmlAttributeAttribute("id")]
		public string Id
		{
			get
			{
				return this.m_id;
			}
			set
			{
				if (null != this.m_id)
				{
					if (!this.m_id.Equals(value))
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

		#endregion // End of Public Properties

		#region INotifyPropertyChanged Members

		/// <remarks/>
		[field: System.NonSerializedAttribute()]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <remarks/>
		public void OnPropertyChanged(string propertyName)
		{
			System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
			if ((handler != null))
			{
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion // End of INotifyPropertyChanged Members

		#region Public Methods

		/// <remarks/>
		public IdReferencesType Clone()
		{
			// cast OK, MemberwiseClone will create an object of the same type as this instance.
			return (IdReferencesType)this.MemberwiseClone();
		}

		#endregion

		#region Private Data Members

		private string m_id;

		#endregion // End of Private Data Members
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rdml.org")]
	[System.Xml.Serialization.XmlRootAttribute("lidOpenType", Namespace="http://www.rdml.org", IsNullable=true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public sealed partial class LidOpenType : System.ComponentModel.INotifyPropertyChanged
	{
		#region INotifyPropertyChanged Members

		/// <remarks/>
		[field: System.NonSerializedAttribute()]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <remarks/>
		public void OnPropertyChanged(string propertyName)
		{
			System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
			if ((handler != null))
			{
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion // End of INotifyPropertyChanged Members

		#region Public Methods

		/// <remarks/>
		public LidOpenType Clone()
		{
			// cast OK, MemberwiseClone will create an object of the same type as this instance.
			return (LidOpenType)this.MemberwiseClone();
		}

		#endregion
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rdml.org")]
	[System.Xml.Serialization.XmlRootAttribute("loopType", Namespace="http://www.rdml.org", IsNullable=true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public sealed partial class LoopType : System.ComponentModel.INotifyPropertyChanged
	{
		#region Public Properties

		[System.Xml.Serialization.XmlElementAttribute("goto", DataType="positiveInteger", Order=0)]
		public string Goto
		{
			get
			{
				return this.m_goto;
			}
			set
			{
				if (null != this.m_goto)
				{
					if (!this.m_goto.Equals(value))
					{
						this.m_goto = value;
						this.OnPropertyChanged("Goto");
					}
				}
				else
				{
					this.m_goto = value;
					this.OnPropertyChanged("Goto");		
				}
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("repeat", DataType="positiveInteger", Order=1)]
		public string Repeat
		{
			get
			{
				return this.m_repeat;
			}
			set
			{
				if (null != this.m_repeat)
				{
					if (!this.m_repeat.Equals(value))
					{
						this.m_repeat = value;
						this.OnPropertyChanged("Repeat");
					}
				}
				else
				{
					this.m_repeat = value;
					this.OnPropertyChanged("Repeat");		
				}
			}
		}

		#endregion // End of Public Properties

		#region INotifyPropertyChanged Members

		/// <remarks/>
		[field: System.NonSerializedAttribute()]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <remarks/>
		public void OnPropertyChanged(string propertyName)
		{
			System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
			if ((handler != null))
			{
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion // End of INotifyPropertyChanged Members

		#region Public Methods

		/// <remarks/>
		public LoopType Clone()
		{
			// cast OK, MemberwiseClone will create an object of the same type as this instance.
			return (LoopType)this.MemberwiseClone();
		}

		#endregion

		#region Private Data Members

		private string m_goto;
		private string m_repeat;

		#endregion // End of Private Data Members
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rdml.org")]
	[System.Xml.Serialization.XmlRootAttribute("oligoType", Namespace="http://www.rdml.org", IsNullable=true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public sealed partial class OligoType : System.ComponentModel.INotifyPropertyChanged
	{
		#region Public Properties

		[System.Xml.Serialization.XmlElementAttribute("threePrimeTag", Order=0)]
		public string ThreePrimeTag
		{
			get
			{
				return this.m_threePrimeTag;
			}
			set
			{
				if (null != this.m_threePrimeTag)
				{
					if (!this.m_threePrimeTag.Equals(value))
					{
						this.m_threePrimeTag = value;
						this.OnPropertyChanged("ThreePrimeTag");
					}
				}
				else
				{
					this.m_threePrimeTag = value;
					this.OnPropertyChanged("ThreePrimeTag");		
				}
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("fivePrimeTag", Order=1)]
		public string FivePrimeTag
		{
			get
			{
				return this.m_fivePrimeTag;
			}
			set
			{
				if (null != this.m_fivePrimeTag)
				{
					if (!this.m_fivePrimeTag.Equals(value))
					{
						this.m_fivePrimeTag = value;
						this.OnPropertyChanged("FivePrimeTag");
					}
				}
				else
				{
					this.m_fivePrimeTag = value;
					this.OnPropertyChanged("FivePrimeTag");		
				}
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("sequence", Order=2)]
		public string Sequence
		{
			get
			{
				return this.m_sequence;
			}
			set
			{
				if (null != this.m_sequence)
				{
					if (!this.m_sequence.Equals(value))
					{
						this.m_sequence = value;
						this.OnPropertyChanged("Sequence");
					}
				}
				else
				{
					this.m_sequence = value;
					this.OnPropertyChanged("Sequence");		
				}
			}
		}

		#endregion // End of Public Properties

		#region INotifyPropertyChanged Members

		/// <remarks/>
		[field: System.NonSerializedAttribute()]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <remarks/>
		public void OnPropertyChanged(string propertyName)
		{
			System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
			if ((handler != null))
			{
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion // End of INotifyPropertyChanged Members

		#region Public Methods

		/// <remarks/>
		public OligoType Clone()
		{
			// cast OK, MemberwiseClone will create an object of the same type as this instance.
			return (OligoType)this.MemberwiseClone();
		}

		#endregion

		#region Private Data Members

		private string m_fivePrimeTag;
		private string m_sequence;
		private string m_threePrimeTag;

		#endregion // End of Private Data Members
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rdml.org")]
	[System.Xml.Serialization.XmlRootAttribute("pauseType", Namespace="http://www.rdml.org", IsNullable=true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public sealed partial class PauseType : System.ComponentModel.INotifyPropertyChanged
	{
		#region Public Properties

		[System.Xml.Serialization.XmlElementAttribute("temperature", Order=0)]
		public float Temperature
		{
			get
			{
				return this.m_temperature;
			}
			set
			{
				if (!this.m_temperature.Equals(value))
				{
					this.m_temperature = value;
					this.OnPropertyChanged("Temperature");
				}
			}
		}

		#endregion // End of Public Properties

		#region INotifyPropertyChanged Members

		/// <remarks/>
		[field: System.NonSerializedAttribute()]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <remarks/>
		public void OnPropertyChanged(string propertyName)
		{
			System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
			if ((handler != null))
			{
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion // End of INotifyPropertyChanged Members

		#region Public Methods

		/// <remarks/>
		public PauseType Clone()
		{
			// cast OK, MemberwiseClone will create an object of the same type as this instance.
			return (PauseType)this.MemberwiseClone();
		}

		#endregion

		#region Private Data Members

		private float m_temperature;

		#endregion // End of Private Data Members
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rdml.org")]
	[System.Xml.Serialization.XmlRootAttribute("pcrFormatType", Namespace="http://www.rdml.org", IsNullable=true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public sealed partial class PcrFormatType : System.ComponentModel.INotifyPropertyChanged
	{
		#region Public Properties

		[System.Xml.Serialization.XmlElementAttribute("rows", Order=0)]
		public int Rows
		{
			get
			{
				return this.m_rows;
			}
			set
			{
				if (!this.m_rows.Equals(value))
				{
					this.m_rows = value;
					this.OnPropertyChanged("Rows");
				}
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("columns", Order=1)]
		public int Columns
		{
			get
			{
				return this.m_columns;
			}
			set
			{
				if (!this.m_columns.Equals(value))
				{
					this.m_columns = value;
					this.OnPropertyChanged("Columns");
				}
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("rowLabel", Order=2)]
		public LabelFormatType RowLabel
		{
			get
			{
				return this.m_rowLabel;
			}
			set
			{
				if (!this.m_rowLabel.Equals(value))
				{
					this.m_rowLabel = value;
					this.OnPropertyChanged("RowLabel");
				}
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("columnLabel", Order=3)]
		public LabelFormatType ColumnLabel
		{
			get
			{
				return this.m_columnLabel;
			}
			set
			{
				if (!this.m_columnLabel.Equals(value))
				{
					this.m_columnLabel = value;
					this.OnPropertyChanged("ColumnLabel");
				}
			}
		}

		#endregion // End of Public Properties

		#region INotifyPropertyChanged Members

		/// <remarks/>
		[field: System.NonSerializedAttribute()]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <remarks/>
		public void OnPropertyChanged(string propertyName)
		{
			System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
			if ((handler != null))
			{
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion // End of INotifyPropertyChanged Members

		#region Public Methods

		/// <remarks/>
		public PcrFormatType Clone()
		{
			// cast OK, MemberwiseClone will create an object of the same type as this instance.
			return (PcrFormatType)this.MemberwiseClone();
		}

		#endregion

		#region Private Data Members

		private LabelFormatType m_columnLabel;
		private int m_columns;
		private LabelFormatType m_rowLabel;
		private int m_rows;

		#endregion // End of Private Data Members
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.rdml.org")]
	[System.Xml.Serialization.XmlRootAttribute("quantityType", Namespace="http://www.rdml.org", IsNullable=true)]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public sealed partial class QuantityType : System.ComponentModel.INotifyPropertyChanged
	{
		#region Public Properties

		[System.Xml.Serialization.XmlElementAttribute("value", Order=0)]
		public float Value
		{
			get
			{
				return this.m_value;
			}
			set
			{
				if (!this.m_value.Equals(value))
				{
					this.m_value = value;
					this.OnPropertyChanged("Value");
				}
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("unit", Order=1)]
		public QuantityUnitType Unit
		{
			get
			{
				return this.m_unit;
			}
			set
			{
				if (!this.m_unit.Equals(value))
				{
					this.m_unit = value;
					this.OnPropertyChanged("Unit");
				}
			}
		}

		#endregion // End of Public Properties

		#region INotifyPropertyChanged Members

		/// <remarks/>
		[field: System.NonSerializedAttribute()]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <remarks/>
		public void OnPropertyChanged(string propertyName)
		{
			System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
			if ((handler != null))
			{
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion // End of INotifyPropertyChanged Members

		#region Public Methods

		/// <remarks/>
		public QuantityType Clone()
		{
			// cast OK, MemberwiseClone will create an object of the same type as this instance.
			return (QuantityType)this.MemberwiseClone();
		}

		#endregion

		#region Private Data Members

		private QuantityUnitType m_unit;
		private float m_value;

		#endregion // End of Private Data Members
	}

	#endregion // End of Classes
}
