/*
 * Models one dye assignment on a plate-protocol optical path: the dye name, an initial quantity,
 * and an HRM manual call with its checked flag. Each property setter first raises NotifyAction
 * with the old value, then changes the field, then raises an element-changed event. Construction
 * registers the instance with the plate-setup undo/redo manager of the selected experiment, and
 * Dispose unregisters it. ReadXml and WriteXml round-trip the state as attributes on a single
 * "Dye" element.
 */
using System;
using System.Linq;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using System.ComponentModel;
using System.Xml.Serialization;
using Agilent.AriaMx.UndoRedo;
using System.Xml;
using System.Xml.Schema;
using System.Globalization;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.Math;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    /// <summary>
    /// Equality is decided by dye name alone, and hashing is not supported, so instances can't be
    /// used as keys in hash-based collections.
    /// </summary>
    [Serializable]
    public class PlateProtocolOpticalPath : Element, IPlateProtocolOpticalPath, INotifyAction, IXmlSerializable
    {
        #region Fields

        /// <summary>
        /// Either null or non-empty, as AssertInvariant checks.
        /// </summary>
        private string assignedDyeName;
        /// <summary>
        /// NaN means no quantity has been set.
        /// </summary>
        private double initialQuantity;
        private string m_hrmManualCall;
        private bool m_isChecked;
        #endregion

        #region Constructors

        /// <summary>
        /// Registration happens before the invariant check, so every new instance, including those
        /// built by DefaultGenerateAction, joins the current undo/redo manager.
        /// </summary>
        public PlateProtocolOpticalPath()
            : base()
        {
            assignedDyeName = null;
            initialQuantity = Double.NaN;
            m_isChecked = false;
            m_hrmManualCall = null;

            Register();
            AssertInvariant();
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Enforces that the two string fields are never empty strings, though null is allowed.
        /// </summary>
        private void AssertInvariant()
        {
            if (assignedDyeName != null)
            {
                AssertOps.IsTrue(assignedDyeName.Length != 0);
            }
            if (m_hrmManualCall != null)
            {
                AssertOps.IsTrue(m_hrmManualCall.Length != 0);
            }
        }

        private void AssertNegative()
        {
            AssertOps.IsTrue(initialQuantity >= 0);
        }

        #endregion
        #region Properties

        public string AssignedDyeName
        {
            get
            {
                return assignedDyeName;
            }

            set
            {
                if (assignedDyeName == value)
                {
                    return;
                }
                // The old value is reported before the field changes, so listeners receive the
                // value to restore on undo.
                OnNotifyAction("AssignedDyeName", assignedDyeName);
                string oldValue = assignedDyeName;
                assignedDyeName = value;
                string newValue = assignedDyeName;
                // Setting an empty string fails this check after the field has already been
                // assigned.
                AssertInvariant();
                this.OnElementChanged(
                    new AssignedDyeNameChangedEventArgs(oldValue, newValue),
                    assignedDyeNameChangedEventArgs);
            }
        }

        /// <summary>
        /// A single shared instance is used for every change, since its only content is the
        /// property name.
        /// </summary>
        private static PropertyChangedEventArgs assignedDyeNameChangedEventArgs =
           new PropertyChangedEventArgs("AssignedDyeName");


        public double InitialQuantity
        {
            get
            {
                return initialQuantity;
            }

            set
            {
                // With NaN on either side this comparison is false, so assigning NaN over NaN
                // still raises both notifications.
                if (initialQuantity == value)
                {
                    return;
                }

                //make sure initial quantity is valid
                if (value > 9.9E307)
                {
                    // Larger values are clamped, so 1E308 or positive infinity becomes 9.9E307;
                    // negative values and NaN pass through unchanged.
                    value = 9.9E307;
                }

                OnNotifyAction("InitialQuantity", initialQuantity);
                double oldValue = initialQuantity;
                initialQuantity = value;
                double newValue = initialQuantity;
                OnElementChanged(new InitialQuantityChangedEventArgs(oldValue, newValue), initialQuantityChangedEventArgs);
            }
        }
        private static PropertyChangedEventArgs initialQuantityChangedEventArgs =
            new PropertyChangedEventArgs("InitialQuantity");


        public string HRMManualCall
        {
            get
            {
                return m_hrmManualCall;
            }
            set
            {
                if (m_hrmManualCall == value)
                {
                    return;
                }
                OnNotifyAction("HRMManualCall", m_hrmManualCall);
                m_hrmManualCall = value;
                // The event carries both the manual call and the checked flag, so a listener sees
                // the full pair whichever of the two changed.
                OnElementChanged(new HRMManulCallChangedEventArgs() { ManualCall = value, IsChecked = m_isChecked }, m_hrmManulcallChangedEventArgs);
            }
        }

        public bool IsChecked
        {
            get
            {
                return m_isChecked;
            }
            set
            {
                if (m_isChecked == value)
                    return;
                OnNotifyAction("IsChecked", m_isChecked);
                m_isChecked = value;
                // IsChecked raises the same event type and shared args as HRMManualCall, so
                // listeners can't tell the two apart by property name.
                OnElementChanged(new HRMManulCallChangedEventArgs() { ManualCall = m_hrmManualCall, IsChecked = value }, m_hrmManulcallChangedEventArgs);
            }
        }
        private static PropertyChangedEventArgs m_hrmManulcallChangedEventArgs =
             new PropertyChangedEventArgs("HRMManulCall");

        #endregion

        #region Public Methods

        public override int GetHashCode()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Two paths are equal when their dye names match, ignoring quantity and the HRM fields;
        /// two null names also count as equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            PlateProtocolOpticalPath other = obj as PlateProtocolOpticalPath;
            if (other == null)
            {
                return false;
            }

            bool result =
                 assignedDyeName == other.assignedDyeName;
            return result;
        }

        #endregion
        #region IKeyAccessible<ITargetOpticalPath> Members

        /// <summary>
        /// The only key served by the property-key lookups below.
        /// </summary>
        public static string ASSIGNED_DYE_NAME_KEY  = "Assigned Dye Name";
        
        public static readonly GenerateAction<IPlateProtocolOpticalPath> DefaultGenerateAction =
        () =>
        {
            
            string defaultAssignedDyeName = null;
            return new PlateProtocolOpticalPath()
            {
                assignedDyeName = defaultAssignedDyeName
            };

        };

        /// <summary>
        /// A new array is built on each read, so callers can't alter a shared copy.
        /// </summary>
        public static string[][] StaticAllPropertyKeys
        {
            get
            {
                return new string[][]
                {
                    new string[]{ASSIGNED_DYE_NAME_KEY}
                   
                };
            }
        }

        public override string[][] AllPropertyKeys
        {
            get
            {
                return PlateProtocolOpticalPath.StaticAllPropertyKeys;
            }
        }

        /// <summary>
        /// Any key other than ASSIGNED_DYE_NAME_KEY throws; a null key throws when Equals is called
        /// on it.
        /// </summary>
        public override object GetColumnarDataForPropertyKey(string key)
        {
            if (key.Equals(ASSIGNED_DYE_NAME_KEY))
            {
                return this.assignedDyeName;
            }               
            else
            {
                throw new DoesNotExecuteException
                    ("unknown key (key = " + key + ")");
            }
        }

        #endregion

        #region Copy Functions

        /// <summary>
        /// Reads the public properties declared on the source's runtime type and writes each
        /// writable one into this instance through its setter, so every copied value also fires the
        /// undo and change notifications. A property that fails to read or write, for example one
        /// missing from this type, is skipped silently.
        /// </summary>
        public void Copy(IPlateProtocolOpticalPath sourcePath)
        {
            System.Reflection.PropertyInfo[] properties = sourcePath.GetType().GetProperties();
            if (properties != null)
            {
                foreach (System.Reflection.PropertyInfo property in properties)
                {
                    if (property.CanWrite)
                    {
                        try
                        {
                            property.SetValue(this, property.GetValue(sourcePath, null), null);
                        }
                        catch (Exception)
                        {
                            //Model couldn't be copied, do nothing
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            return this.assignedDyeName;
        }

        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// No schema is supplied; the element layout is fixed by ReadXml and WriteXml.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Moves past the current node, then expects the "Dye" element; if it isn't there, nothing
        /// is loaded. Values go through the public setters, so loading is recorded for undo.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.Read();
            // Load properties from the XML file
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Dye")
            {
                // Load the Dye Name
                if (!String.IsNullOrEmpty(reader["DyeName"]))
                {
                    // Missing or empty attributes leave the existing name in place, which keeps a
                    // written null as null.
                    AssignedDyeName = reader["DyeName"];
                }

                // Load the Initial Quantity
                double quantity;
                // Accepts any number style in invariant culture, so "1.5E3" gives 1500 and "NaN"
                // gives NaN.
                bool success = Double.TryParse(reader["InitialQuantity"], NumberStyles.Any, CultureInfo.InvariantCulture, out quantity);
                if (success)
                {
                    InitialQuantity = quantity;
                }
                else
                {
                    // A missing or unparsable quantity resets to NaN instead of keeping the old
                    // value.
                    InitialQuantity = Double.NaN;
                }

                if (!String.IsNullOrEmpty(reader["HRMManualCall"]))
                {
                    HRMManualCall = reader["HRMManualCall"];
                }

                bool isChecked = false;
                // Parses "True" or "False" as written by WriteXml; any other text leaves IsChecked
                // unchanged.
                success = Boolean.TryParse(reader["IsChecked"], out isChecked);
                if (success)
                {
                    IsChecked = isChecked;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Null strings are written as empty attributes, which ReadXml skips on load.
            writer.WriteStartElement("Dye");
            // Write Dye Name
            writer.WriteAttributeString("DyeName", assignedDyeName);
            // Write Initial Quantity
            writer.WriteAttributeString("InitialQuantity", initialQuantity.ToString(CultureInfo.InvariantCulture));
            // Write HRM Manual Call
            writer.WriteAttributeString("HRMManualCall", m_hrmManualCall);
            // bool.ToString gives "True" or "False", matching what Boolean.TryParse accepts.
            writer.WriteAttributeString("IsChecked", m_isChecked.ToString());

            writer.WriteEndElement();
        }
        #endregion

        #region INotifyAction Members

        /// <summary>
        /// Raised before every property change with the property name and its previous value.
        /// </summary>
        public event EventHandler<NotifyActionEventArgs> NotifyAction;

        protected void OnNotifyAction(string propertyName, object oldValue)
        {
            if (NotifyAction != null)
            {
                NotifyAction(this, new NotifyActionEventArgs(propertyName, oldValue));
            }
        }

        public void Register()
        {
            // Registration is skipped when the service locator returns null for the experiment
            // service.
            IExperimentService experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            if (experimentService != null)
            {
                experimentService.GetUndoRedoManager(experimentService.SelectedExperimentKey,
                    "PlateSetup").Register(this);
            }
        }

        public void Unregister()
        {
            IExperimentService experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            if (experimentService != null)
            {
                // Unregisters from the manager of the closing experiment, not the selected one,
                // because Dispose runs while an experiment is being closed.
                experimentService.GetUndoRedoManager(experimentService.ClosingExperimentKey,
                    "PlateSetup").Unregister(this);
            }
        }

        /// <summary>
        /// Disposal only detaches this instance from undo/redo tracking.
        /// </summary>
        public void Dispose()
        {
            Unregister();
        }
        #endregion
    }
}
