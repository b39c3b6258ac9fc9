/*
 * Stores settings for named screens in one flat dictionary keyed by screen and setting name, with
 * typed lookup and XML persistence. SetDefault adds a value only when the key is missing, while
 * SaveSetting overwrites it. LoadSetting returns default(T) when the key is missing or the stored
 * value is not a T. WriteXml writes each non-null value as a Setting/Value pair that records its
 * TypeCode. For object-typed values it also records the assembly-qualified type name and the
 * custom-serialized text. ReadXml walks that same layout and rebuilds each value from its type
 * code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Model.Analysis
{
    public class AnalysisScreenSettings : IXmlSerializable, IDisposable
    {
        private Dictionary<string, object> m_screenSettings = new Dictionary<string, object>();

        public Dictionary<string, object> ScreenSettings
        {
            get
            {
                return m_screenSettings;
            }
            set
            {
                m_screenSettings = value;
            }
        }

        public bool HasSetting(string screenName, string settingKey)
        {
            return (m_screenSettings.ContainsKey(GetKey(screenName, settingKey)));
        }

        public void SetDefault(string screenName, string settingKey, object value)
        {
            SaveSetting(screenName, settingKey, value, false); 
        }

        public void SaveSetting(string screenName, string settingKey, object value)
        {
            SaveSetting(screenName, settingKey, value, true); 
        }

        /// <summary>
        /// With changeExisting false the first value stored for a key wins, and later defaults are
        /// ignored.
        /// </summary>
        private void SaveSetting(string screenName, string settingKey, object value, bool changeExisting)
        { 
            string key = GetKey(screenName, settingKey);
            if (m_screenSettings.ContainsKey(key))
            {
                if (changeExisting)
                {
                    m_screenSettings[key] = value;
                }
                return;
            }
            if (!m_screenSettings.ContainsKey(key))
            {
                m_screenSettings.Add(key, value);
            }
        }

        public T LoadSetting<T>(string screenName, string settingKey)
        {
            try
            {
                string key = GetKey(screenName, settingKey);
                // The is T test does no conversion: an int stored under a key and requested as
                // long yields 0, and a null value never matches.
                if (m_screenSettings != null && m_screenSettings.ContainsKey(key) && m_screenSettings[key] is T) { return (T)m_screenSettings[key]; }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }

            return default(T);

        }

        /// <summary>
        /// Returns false when the key is absent, true when an entry was removed.
        /// </summary>
        public bool RemoveSetting(string screenName, string settingKey)
        {
            string key = GetKey(screenName, settingKey); 
            if (!m_screenSettings.ContainsKey(key)) { return false; } 
            m_screenSettings.Remove(key);
            return true;
        }

        /// <summary>
        /// Joins the two names with '#', e.g. ("Amplification", "Scale") gives
        /// "Amplification#Scale"; ("a#b", "c") and ("a", "b#c") both give "a#b#c".
        /// </summary>
        private string GetKey(string screenName, string key)
        {
            return string.Format("{0}#{1}", screenName, key);
        }

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Clearing first means a stream that lacks this section leaves the settings empty.
            m_screenSettings.Clear();
            try
            {
                if (!SearchNode(reader, "AnalysisScreenSettings")) return;
                if (!SearchNode(reader, "ScreenSettings")) return;

                // Each entry is expected as a Setting element with a Key attribute, containing a
                // Value element with TypeCode and optional AssemblyQualifiedName attributes and a
                // text value; the loop ends on reaching the ScreenSettings end tag.
                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "ScreenSettings")
                {
                    reader.Read();
                    string key = null;
                    TypeCode type = TypeCode.Object;
                    string typeName = null;
                    object value = null;
                    while (reader.LocalName != "ScreenSettings")
                    {
                        key = reader["Key"];
                        reader.Read();
                        // The parse is case-sensitive; a missing or unknown TypeCode throws, which
                        // the catch below handles.
                        type = (TypeCode)Enum.Parse(typeof(TypeCode), reader["TypeCode"], false);
                        typeName = reader["AssemblyQualifiedName"];
                        reader.Read();
                        value = null;
                        // Entries with an empty key or an Empty type code are skipped, but the
                        // reader still advances past them.
                        if (!string.IsNullOrEmpty(key) && !type.Equals(TypeCode.Empty))
                        {
                            if (type.Equals(TypeCode.Object))
                            {
                                string valueStr = reader.ReadContentAsString(); 
                                // Type lookup ignores case and returns null instead of throwing
                                // when the type cannot be found.
                                Type objType = Type.GetType(typeName, false, true);
                                value = CustomSerializer.XMLDeSerializer(objType, valueStr); 
                            }
                            else
                            { 
                                object obj = reader.Value; 
                                // Primitive values are parsed with the invariant culture, matching
                                // WriteValue's culture-independent output, e.g. "1.5" becomes 1.5
                                // in any locale.
                                value = Convert.ChangeType(obj, type, CultureInfo.InvariantCulture);
                            }
                            if (value != null) { m_screenSettings.Add(key, value); }
                        }

                        // In the Object branch ReadContentAsString has already moved past the
                        // text; in the primitive branch the reader is still on the text node, so
                        // this Read brings both cases to the Value end tag.
                        if (reader.HasValue)
                        {
                            reader.Read();
                        }
                        // These two Reads pass the Value and Setting end tags, landing on the next
                        // Setting or on the ScreenSettings end tag.
                        reader.Read();
                        reader.Read();
                    }
                    reader.Read();
                }
            }
            catch (Exception )
            {
                // On any error the reader moves forward to the next AnalysisScreenSettings node so
                // the caller resumes after this section; entries added before the error are kept.
                if (!SearchNode(reader, "AnalysisScreenSettings")) return;
            }
        }

        /// <summary>
        /// Checks the current node before reading, so the reader does not move if it is already
        /// there; start and end tags both match by local name.
        /// </summary>
        private bool SearchNode(XmlReader reader, string localName)
        {
            while (reader.LocalName != localName)
            {
                reader.Read();
                if (reader.EOF) { return false; }
            }
            return true;
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("AnalysisScreenSettings"); 
                writer.WriteStartElement("ScreenSettings");
                foreach (string key in m_screenSettings.Keys)
                {
                    // Null values are not written, so they are lost when the settings are saved
                    // and read back.
                    if (m_screenSettings[key] != null)
                    {
                        writer.WriteStartElement("Setting");
                        writer.WriteAttributeString("Key", key.ToString());
                        writer.WriteStartElement("Value");
                        // Any type that is not primitive reports Object; an enum reports its
                        // underlying type code, so it is written as its number and read back as
                        // that integer type.
                        TypeCode type = Type.GetTypeCode(m_screenSettings[key].GetType());

                        writer.WriteAttributeString("TypeCode", type.ToString());
                        if (type.Equals(TypeCode.Object))
                        {
                            writer.WriteAttributeString("AssemblyQualifiedName", m_screenSettings[key].GetType().AssemblyQualifiedName);
                            string valueStr = Agilent.AriaMx.Util.CustomSerializer.XMLSerializer(m_screenSettings[key]);
                            writer.WriteValue(valueStr);
                        }
                        else
                        {
                            writer.WriteValue(m_screenSettings[key]);
                        }
                        // Full end tags keep the node sequence that ReadXml steps through with a
                        // fixed number of Read calls, even when a value is empty.
                        writer.WriteFullEndElement();
                        writer.WriteFullEndElement();
                    }
                }
                writer.WriteFullEndElement();
            writer.WriteFullEndElement();
        }

        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// After this the dictionary reference is null, which is why LoadSetting and Reset test for
        /// null.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_screenSettings != null)
                {
                    m_screenSettings.Clear(); 
                    m_screenSettings = null;
                }
            }
        }

        /// <summary>
        /// Unlike Dispose, Reset keeps the dictionary, so the instance stays usable.
        /// </summary>
        public void Reset()
        {
            if (m_screenSettings != null)
            {
                m_screenSettings.Clear(); 
            }
        }

        #endregion
    }  
}
