/*
 * Holds one plateau interval: its duration in whole seconds, left and right temperatures, a time
 * step and a temperature step, with the collection type and endpoint count kept in the base
 * interval. Each setter ignores an unchanged value; otherwise it reports the old value through
 * OnNotifyAction before storing the new one and then raises an element change with typed old/new
 * arguments and shared PropertyChangedEventArgs. XML is a single ThermalProfilePlateau element
 * whose attributes are written and read with invariant culture. Columnar output answers the
 * plateau keys and passes the rest to the base interval.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup
{
    /// <summary>
    /// A plateau interval of a thermal profile protocol segment.
    /// </summary>
    public class ThermalProfileProtocolPlateau : ThermalProfileProtocolInterval, IThermalProfileProtocolPlateau, IXmlSerializable
    {
        /// <summary>
        /// The PropertyChangedEventArgs instances are static and shared by all plateaus, so raising
        /// a change does not allocate a new one.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private static readonly PropertyChangedEventArgs durationInSecondsChangedEventArgs =
            new PropertyChangedEventArgs("DurationInSeconds");

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private static readonly PropertyChangedEventArgs leftTemperatureChangedEventArgs =
            new PropertyChangedEventArgs("LeftTemperature");

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private static readonly PropertyChangedEventArgs rightTemperatureChangedEventArgs =
            new PropertyChangedEventArgs("RightTemperature");

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private static readonly PropertyChangedEventArgs timeStepChangedEventArgs =
            new PropertyChangedEventArgs("TimeStep");

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private static readonly PropertyChangedEventArgs temperatureStepChangedEventArgs =
            new PropertyChangedEventArgs("TemperatureStep");

        /// <summary>
        /// Every constructor sets left and right to the same value; they can only differ later
        /// through the setters or XML.
        /// </summary>
        private int m_durationInSeconds;
        private double m_leftTemperature;
        private double m_rightTemperature;

        /// <summary>
        /// Stays 0 unless set by the five-argument constructor, a setter or ReadXml.
        /// </summary>
        private int m_timeStep;
        private double m_temperatureStep;
        /// <summary>
        /// These keys are also what the ramp's columnar lookup answers with null.
        /// </summary>
        public const string DURATION_IN_SECONDS_KEY = "Duration In Seconds";
        public const string LEFT_TEMPERATURE_IN_DEGREES_KEY = "Left Temperature In Degrees";
        public const string RIGHT_TEMPERATURE_IN_DEGREES_KEY = "Right Temperature In Degrees";
        public const string TIME_STEP_KEY = "Time Step";
        public const string TEMPERATURE_STEP_KEY = "Temperature Step";

        /// <summary>
        /// Settable link to a ramp; the plateau pushes its own parent segment onto it when one is
        /// assigned.
        /// </summary>
        private IThermalProfileProtocolRamp previousRamp;

        public ThermalProfileProtocolPlateau()
        {
            // The base interval's parameterless constructor supplies the collection settings.
            m_durationInSeconds = 10;
            m_leftTemperature = m_rightTemperature = 95.0;
        }

        public ThermalProfileProtocolPlateau(int durationInMinutes, int durationInSeconds, double temperatureInDegrees)
        {
            // Minutes and seconds are combined without validation: 2 minutes 15 seconds gives 135
            // s, and negative inputs are kept as given.
            m_durationInSeconds = durationInMinutes * 60 + durationInSeconds;
            m_leftTemperature = m_rightTemperature = temperatureInDegrees;
        }

        /// <summary>
        /// Folds minutes into seconds and chains to the three-argument constructor so the
        /// collection type reaches the base: (1, 0, 60, End) gives 60 s at 60 degrees.
        /// </summary>
        public ThermalProfileProtocolPlateau(int durationInMinutes, int durationInSeconds, double temperatureInDegrees, CollectionType collectionType)
            : this(durationInMinutes * 60 + durationInSeconds, temperatureInDegrees, collectionType)
        {
        }

        public ThermalProfileProtocolPlateau(
            int durationInSeconds,
            double temperatureInDegrees,
            CollectionType collectionType)
            : base(collectionType)
        {
            m_durationInSeconds = durationInSeconds;
            m_leftTemperature = m_rightTemperature = temperatureInDegrees;
        }

        /// <summary>
        /// Runs the collection-type constructor first, then adds the two step values.
        /// </summary>
        public ThermalProfileProtocolPlateau(
            int durationInSeconds,
            double temperatureInDegrees, int timeStep, double temperatureStep,
            CollectionType collectionType) : this(durationInSeconds,temperatureInDegrees,collectionType)
        {
            m_timeStep = timeStep;
            m_temperatureStep = temperatureStep;
        }        

        /// <summary>
        /// Unlike the collection-type constructors, this one leaves the collection type to the base
        /// default.
        /// </summary>
        public ThermalProfileProtocolPlateau(int durationInSeconds, double temperatureInDegrees)
        {
            m_durationInSeconds = durationInSeconds;
            m_leftTemperature = m_rightTemperature = temperatureInDegrees;
        }

        public IThermalProfileProtocolRamp PreviousRamp
        {
            get { return previousRamp; }
            set
            {
                previousRamp = value;
                // A null value is still stored. The parent is copied only when both sides are set,
                // so a ramp assigned before the plateau has a parent keeps its own parent.
                if (value != null && ParentSegment != null)
                {
                    previousRamp.ParentSegment = ParentSegment;
                }
            }
        }

        #region IElementNew and IElementList Members

        /// <summary>
        /// Gets a value indicating the number of Thermal Profile steps that refer
        /// to the interval.
        /// </summary>
        public override int StepCount
        {
            // A plateau always counts as one step.
            get { return 1; }
        }

        #endregion


        #region IThermalProfileInterval Members

        /// <summary>
        /// Gets or sets an integer representing the duration of the Plateau in Seconds
        /// </summary>
        public int DurationInSeconds
        {
            get { return m_durationInSeconds; }
            set
            {
                int oldvalue = m_durationInSeconds;

                // If the values are same, return.
                if (oldvalue == value)
                {
                    return;
                }

                // The old value goes out before the field changes. The notification name here is
                // "DurationInSeconds", not the XML attribute name "Duration".
                OnNotifyAction("DurationInSeconds", oldvalue);

                m_durationInSeconds = value;
                int newValue = m_durationInSeconds;
                // The typed arguments carry both the old and new duration to handlers.
                OnElementChanged(new DurationInSecondsChangedEventArgs(oldvalue, newValue), durationInSecondsChangedEventArgs);
            }
        }

        public double LeftTemperature
        {
            get { return m_leftTemperature; }
            set
            {
                double oldvalue = m_leftTemperature;
                
                // If the values are same, return.
                if (oldvalue == value)
                {
                    return;
                }

                // The notification name is "LeftTemperature", which is also the XML attribute
                // name.
                OnNotifyAction(LeftTemperatureNode, oldvalue);
                
                m_leftTemperature = value;
                OnElementChanged(new TemperatureInDegreesChangedEventArgs(oldvalue, m_leftTemperature), leftTemperatureChangedEventArgs);
            }
        }

        public double RightTemperature
        {
            get { return m_rightTemperature; }
            set
            {
                double oldvalue = m_rightTemperature;
                
                // If both the values are same then no need to do anything.
                if (oldvalue == value)
                {
                    return;
                }

                // Same pattern as LeftTemperature, using the "RightTemperature" name.
                OnNotifyAction(RightTemperatureNode, oldvalue);

                m_rightTemperature = value;
                OnElementChanged(new TemperatureInDegreesChangedEventArgs(oldvalue, m_rightTemperature), rightTemperatureChangedEventArgs);
            }
        }

        public int TimeStep
        {
            get { return m_timeStep; }
            set
            {
                int oldvalue = m_timeStep;
                
                // If the values are same, return.
                if (oldvalue == value)
                {
                    return;
                }

                OnNotifyAction(TimeStepNode, oldvalue);

                m_timeStep = value;
                int newValue = m_timeStep;
                OnElementChanged(
                    new TimeStepChangedEventArgs(oldvalue, newValue), timeStepChangedEventArgs);
            }
        }

        /// <summary>
        /// Serves both as the notification name and the XML attribute name.
        /// </summary>
        private const string TimeStepNode = "TimeStep";

        public double TemperatureStep
        {
            get { return m_temperatureStep; }
            set
            {
                double oldvalue = m_temperatureStep;
                
                // If the values are same, return.
                if (m_temperatureStep == value)
                {
                    return;
                }

                OnNotifyAction(TemperatureStepNode, oldvalue);

                m_temperatureStep = value;
                double newValue = m_temperatureStep;
                OnElementChanged(
                    new TemperatureStepChangedEventArgs(oldvalue, newValue), temperatureStepChangedEventArgs);
            }
        }
        /// <summary>
        /// Serves both as the notification name and the XML attribute name.
        /// </summary>
        private const string TemperatureStepNode = "TemperatureStep";

        #endregion


        [EditorBrowsable(EditorBrowsableState.Never)]
        private const string ThermalProfilePlateauNode = "ThermalProfilePlateau";

        [EditorBrowsable(EditorBrowsableState.Never)]
        private const string LeftTemperatureNode = "LeftTemperature";

        [EditorBrowsable(EditorBrowsableState.Never)]
        private const string RightTemperatureNode = "RightTemperature";

        [EditorBrowsable(EditorBrowsableState.Never)]
        private const string DurationNode = "Duration";

        [EditorBrowsable(EditorBrowsableState.Never)]
        private const string CollectionTypeNode = "CollectionType";

        /// <summary>
        /// The attribute written to XML is literally named "EndpointCountNode".
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private const string EndpointCountNode = "EndpointCountNode";

        #region IElementList Members

        #region columnar format support

        /// <summary>
        /// A single group of eight keys. The first three are base interval keys, which
        /// GetColumnarDataForPropertyKey passes to the base.
        /// </summary>
        public static string[][] ThermalProfileProtocolPlateauAllPropertyKeys
        {
            get
            {
                return new[]
                       {                        
                           new[]
                           {
                               ThermalProfileProtocolInterval.COLLECTION_TYPE_KEY,
                               ThermalProfileProtocolInterval.ENDPOINT_COUNT_KEY,
                               ThermalProfileProtocolInterval.STEP_COUNT_KEY,
                               DURATION_IN_SECONDS_KEY,
                               LEFT_TEMPERATURE_IN_DEGREES_KEY,
                               RIGHT_TEMPERATURE_IN_DEGREES_KEY,
                               TIME_STEP_KEY,
                               TEMPERATURE_STEP_KEY
                           }
                       };
            }
        }

        public override string[][] AllPropertyKeys
        {
            get { return ThermalProfileProtocolPlateauAllPropertyKeys; }
        }

        public override object GetColumnarDataForPropertyKey(string key)
        {
            switch (key)
            {
                case DURATION_IN_SECONDS_KEY:
                    return DurationInSeconds;
                case LEFT_TEMPERATURE_IN_DEGREES_KEY:
                    // The temperature and step cases return the fields boxed; duration goes
                    // through its property, which returns the same field.
                    return m_leftTemperature;
                case RIGHT_TEMPERATURE_IN_DEGREES_KEY:
                    return m_rightTemperature;
                case TIME_STEP_KEY:
                    return m_timeStep;
                case TEMPERATURE_STEP_KEY:
                    return m_temperatureStep;                
                default:
                    return base.GetColumnarDataForPropertyKey(key);
            }
        }

        #endregion
        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// This internal method is used to support the object model serialization of the experiment setup object model.
        /// Schema information is used in cases when XmlSerialization is used for the whole object model. Not used here since
        /// immediate derived classes will have common use of this method.
        /// </summary>
        public override XmlSchema GetSchema()
        {
            // No schema is supplied, so serializers get none from this type.
            return null;
        }


        /// <summary>
        /// Reads the attributes and inner markup for the receiving object from 
        /// the given XmlReader stream.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            // Get node
            reader.Read();
            // The reader is advanced first and then checked for the ThermalProfilePlateau element.
            // If it is not found, every field keeps its current value.
            if (reader.MoveToContent() == XmlNodeType.Element
                && reader.LocalName == ThermalProfilePlateauNode)
            {
                // Convert returns 0 for a missing attribute, so a missing time step or temperature
                // step reads as 0. The collection type is cast from its integer without a range
                // check.
                endpointCount = Convert.ToInt32(reader[EndpointCountNode], CultureInfo.InvariantCulture);
                collectionType = (CollectionType) Convert.ToInt32(reader[CollectionTypeNode], CultureInfo.InvariantCulture);
                m_durationInSeconds = Convert.ToInt32(reader[DurationNode], CultureInfo.InvariantCulture);
                m_leftTemperature = Convert.ToDouble(reader[LeftTemperatureNode], CultureInfo.InvariantCulture);
                m_rightTemperature = Convert.ToDouble(reader[RightTemperatureNode], CultureInfo.InvariantCulture);
                m_timeStep = Convert.ToInt32(reader[TimeStepNode], CultureInfo.InvariantCulture);
                m_temperatureStep = Convert.ToDouble(reader[TemperatureStepNode], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Writes the plateau to the given XmlWriter stream.
        /// </summary>
        /// <param name="writer">The XmlWriter stream to which the object is serialized</param>
        public override void WriteXml(XmlWriter writer)
        {
            // The attributes mirror ReadXml, all with invariant culture so decimal separators
            // survive a locale change.
            writer.WriteStartElement(ThermalProfilePlateauNode);

            // Write EndpointCount Attribute
            writer.WriteAttributeString(EndpointCountNode, endpointCount.ToString(CultureInfo.InvariantCulture));

            // Write CollectionType
            writer.WriteAttributeString(CollectionTypeNode, ((int) collectionType).ToString(CultureInfo.InvariantCulture));

            // Write LeftTemperature attribute.
            writer.WriteAttributeString(LeftTemperatureNode, m_leftTemperature.ToString(CultureInfo.InvariantCulture));

            // Write RightTemperature attribute.
            writer.WriteAttributeString(RightTemperatureNode, m_rightTemperature.ToString(CultureInfo.InvariantCulture));

            // Write Duration attribute.
            writer.WriteAttributeString(DurationNode, m_durationInSeconds.ToString(CultureInfo.InvariantCulture));
            
            writer.WriteAttributeString(TimeStepNode, m_timeStep.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(TemperatureStepNode, m_temperatureStep.ToString(CultureInfo.InvariantCulture));

            // With no child content, the element holds attributes only.
            writer.WriteEndElement();
        }

        #endregion
    }
}
