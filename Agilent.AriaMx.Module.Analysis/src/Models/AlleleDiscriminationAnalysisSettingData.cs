/*
 * Keeps allele discrimination settings in a shared AnalysisScreenSettings store under one screen
 * title. Each property maps to a string key and falls back to a default when the store has no
 * setting for it. Getters read through GetValue. Setters go through SetValue, which registers a
 * default for a missing key, skips unchanged values, saves the value and raises a change
 * notification. SetDefaultAlleleDiscriminationAnalysisSettings writes initial values only for keys
 * that are not yet stored. The rectangle zone list is not held in the store: it round-trips
 * through IXmlSerializable, and only its count is kept as a setting.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.Analysis.Models
{
    public class AlleleDiscriminationAnalysisSettingData : NotificationObject, IXmlSerializable
    {
        public const bool DEFAULT_MORELESS_SETTING = false;
        public const bool DEFAULT_RESETHETERO = false;

        /// <summary>
        /// Passed as the first part of every store call, so all properties of this class share one
        /// section of the store.
        /// </summary>
        public const string ALLELEDISCSCREENTITLE = "AlleleDiscriminationAnalysis";
        public const string MORELESS_SETTING = "MoreLessSetting";
        public const string RESETHETERO = "ResetHetero";
        public const string USE_CT = "UseCt";
        public const string RECTANGLE_ZONE_DATA = "RectangleZoneData";

        public const int DEFAULT_RECTANGLE_ZONE_DATA = 0;

        private AnalysisScreenSettings m_analysisScreenSettings;

        /// <summary>
        /// An instance field rather than a constant because the constructor chooses it: false for a
        /// fluorescence probe, true otherwise. UseCt and the UseCt default seeding both read it.
        /// </summary>
        public bool DEFAULT_USE_CT;

        public AlleleDiscriminationAnalysisSettingData(AnalysisScreenSettings analysisScreenSettings, bool isAlleleDiscriminationFluorescenceProbe)
        {
            if(isAlleleDiscriminationFluorescenceProbe == true)
            {
                DEFAULT_USE_CT = false;
            }
            else
            {
                DEFAULT_USE_CT = true;
            }

            // Nothing is read from the store here; each property access queries it afresh.
            m_analysisScreenSettings = analysisScreenSettings;

        }

        public bool IsMoreSetting
        {
            // There is no local cache, so a value saved in the store under the same key by other
            // code shows up on the next read.
            get { return GetValue<bool>(MORELESS_SETTING, DEFAULT_MORELESS_SETTING); }
            set { this.SetValue<bool>(MORELESS_SETTING, DEFAULT_MORELESS_SETTING, value); }
        }

        public bool ResetHetero
        {
            get { return GetValue<bool>(RESETHETERO, DEFAULT_RESETHETERO); }
            set { this.SetValue<bool>(RESETHETERO, DEFAULT_RESETHETERO, value); }
        }

        public bool UseCt
        {
            get { return GetValue<bool>(USE_CT, DEFAULT_USE_CT); }
            set { SetValue<bool>(USE_CT, DEFAULT_USE_CT, value); }
        }

        /// <summary>
        /// This list is not backed by the store and is not created here. It must be assigned before
        /// ReadXml, which adds to it, or WriteXml, which enumerates it.
        /// </summary>
        public List<RectangleZoneData> RectangleZoneDataList { get; set; }

        /// <summary>
        /// Stored separately from the list, so it matches RectangleZoneDataList.Count only when it
        /// is set or seeded from that count.
        /// </summary>
        public int RectangleZoneDataListCount
        {
            get { return GetValue<int>(RECTANGLE_ZONE_DATA, DEFAULT_RECTANGLE_ZONE_DATA); }
            set { SetValue(RECTANGLE_ZONE_DATA, DEFAULT_RECTANGLE_ZONE_DATA, value); }
        }
        /// <summary>
        /// Seeds four keys, each only when the store lacks a setting for it, so saved choices
        /// survive repeated calls. rectangleZoneDataList must be non-null because its Count is
        /// read.
        /// </summary>
        public void SetDefaultAlleleDiscriminationAnalysisSettings(bool IsMoreSetting, bool ResetHetero,int lastCycle, string alleleA, string alleleB, string both, bool useCt, GenotypeCall genotypeCall,
                                                                   List<RectangleZoneData> rectangleZoneDataList)
        {
            SetDefault<bool>(MORELESS_SETTING, false, IsMoreSetting);
            SetDefault<bool>(RESETHETERO, false, ResetHetero);
            
            SetDefault<bool>(USE_CT, DEFAULT_USE_CT, useCt);

            SetDefault<int>(RECTANGLE_ZONE_DATA, DEFAULT_RECTANGLE_ZONE_DATA, rectangleZoneDataList.Count);
        }

        /// <summary>
        /// Set the property value only for the first time
        /// and set default value if the value is not saved
        /// </summary>
        private void SetDefault<T>(string propertyName, T defaultValue, T newValue)
        {
            // For a missing key, SetValue registers defaultValue, saves newValue and notifies.
            // Then the store default is set to whatever GetValue reads back for that key.
            if ( m_analysisScreenSettings.HasSetting(ALLELEDISCSCREENTITLE, propertyName) == false)
            {
                SetValue<T>(propertyName, defaultValue, newValue);
                m_analysisScreenSettings.SetDefault(ALLELEDISCSCREENTITLE, propertyName, GetValue< T >(propertyName,defaultValue));
            }
        }

        /// <summary>
        /// When the key is absent, the supplied default is returned and LoadSetting is not called.
        /// For example, UseCt with nothing stored returns true when the data is not from a
        /// fluorescence probe.
        /// </summary>
        private T GetValue<T>(string propertyName, T defaultValue)
        {
            if (m_analysisScreenSettings.HasSetting(ALLELEDISCSCREENTITLE, propertyName) == false)
            {
                return defaultValue;
            }

            return m_analysisScreenSettings.LoadSetting<T>(ALLELEDISCSCREENTITLE, propertyName);
        }

        private void SetValue<T>(string propertyName, T defaultValue, T newValue)
        {
            // If an existing key already holds an equal value (compared with Equals), the method
            // returns early, with no save and no notification.
            if ( m_analysisScreenSettings.HasSetting(ALLELEDISCSCREENTITLE, propertyName) == true)
            {
                if ( m_analysisScreenSettings.LoadSetting<T>(ALLELEDISCSCREENTITLE,propertyName).Equals(newValue) )
                {
                    return;
                }
            }
            else
            {
                // A missing key first gets defaultValue registered as its default, before the new
                // value is saved.
                m_analysisScreenSettings.SetDefault(ALLELEDISCSCREENTITLE, propertyName, defaultValue);
            }

            // Saving comes before the notification, so handlers that read the property see the new
            // value.
            m_analysisScreenSettings.SaveSetting(ALLELEDISCSCREENTITLE, propertyName, newValue);
            // The notification carries the property name that belongs to the settings key.
            this.RaisePropertyChanged(ToPropertyName(propertyName));
        }

        /// <summary>
        /// Maps a store key to the property name used in notifications: MORELESS_SETTING becomes
        /// IsMoreSetting and RECTANGLE_ZONE_DATA becomes RectangleZoneDataListCount. Keys that
        /// already equal their property name, such as UseCt and ResetHetero, pass through
        /// unchanged.
        /// </summary>
        private static string ToPropertyName(string key)
        {
            if (key == MORELESS_SETTING) return "IsMoreSetting";
            if (key == RECTANGLE_ZONE_DATA) return "RectangleZoneDataListCount";
            return key;
        }
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads only when the reader is positioned on a RectangleZoneDataList element. Inside it,
        /// on reaching the RectangleZoneData wrapper, each child is handed to
        /// RectangleZoneData.ReadXml and appended to RectangleZoneDataList. The outer loop stops at
        /// the next node named RectangleZoneDataList, which fits the layout WriteXml produces.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "RectangleZoneDataList")
            {
                do
                {
                    reader.Read();
                    switch (reader.LocalName)
                    {
                        case RECTANGLE_ZONE_DATA:
                            {
                                reader.Read();
                                // A wrapper with no children puts the reader on an end tag, and no
                                // zone is added.
                                if (reader.NodeType == XmlNodeType.EndElement)
                                {
                                    break;
                                }
                                do
                                {
                                    // Stops if the input runs out before the loop's exit condition
                                    // is met.
                                    if (reader.EOF == true)
                                    {
                                        break;
                                    }

                                    RectangleZoneData rectangleZoneData = new RectangleZoneData();
                                    ((IXmlSerializable)rectangleZoneData).ReadXml(reader);
                                    RectangleZoneDataList.Add(rectangleZoneData);
                                    // Moves past the zone just read; the loop repeats until the
                                    // current node's local name is RectangleZoneData again.
                                    reader.Read();
                                }
                                while (reader.LocalName != RECTANGLE_ZONE_DATA);
                                break;
                            }
                    }
                    // The reader is not advanced past a node named RectangleZoneDataList, so the
                    // outer loop condition can see it and stop.
                    if (reader.LocalName != "RectangleZoneDataList")
                        reader.Read();

                } while (reader.LocalName != "RectangleZoneDataList");
            }

        }

        /// <summary>
        /// Writes a RectangleZoneDataList element holding one RectangleZoneData wrapper, inside
        /// which each zone writes itself in list order. An empty list yields an empty wrapper.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("RectangleZoneDataList");

            writer.WriteStartElement(RECTANGLE_ZONE_DATA);
            foreach (RectangleZoneData rectangleZoneData in RectangleZoneDataList)
            {
                ((IXmlSerializable)rectangleZoneData).WriteXml(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }
}
