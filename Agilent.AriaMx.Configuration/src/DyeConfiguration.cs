using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Agilent.AriaMx.Configuration
{
    /// <summary>
    /// The filter sets, dyes, targets and fitted optic modules, kept in the DyeConfiguration
    /// setting (an XML document) of <see cref="AriaMxConfigurationManager.ComSettings"/>.
    /// </summary>
    public class DyeConfiguration : IXmlSerializable
    {
        private const string SettingName = "DyeConfiguration";

        private static readonly object s_lock = new object();
        private static DyeConfiguration s_ariaMxDyeConfiguration;

        /// <summary>
        /// Makes an empty configuration; <see cref="LoadDyes"/> fills it from the settings.
        /// </summary>
        public DyeConfiguration()
        {
            Filtersets = new ObservableCollection<FilterSetInfo>();
            Dyes = new ObservableCollection<DyeInfo>();
            Targets = new ObservableCollection<TargetInfo>();
            OpticSet = new ObservableCollection<DyeInfo>();
        }

        /// <summary>
        /// Gets the configuration of the program, loaded from the settings on first use.
        /// </summary>
        public static DyeConfiguration AriaMxDyeConfiguration
        {
            get
            {
                lock (s_lock)
                {
                    if (s_ariaMxDyeConfiguration == null)
                    {
                        s_ariaMxDyeConfiguration = new DyeConfiguration().LoadDyes();
                    }

                    return s_ariaMxDyeConfiguration;
                }
            }
        }

        /// <summary>
        /// Gets the configuration of the program (the same instance as <see cref="AriaMxDyeConfiguration"/>).
        /// </summary>
        public static DyeConfiguration DalbeLixDyeConfiguration
        {
            get { return AriaMxDyeConfiguration; }
        }

        /// <summary>
        /// Gets the filter sets.
        /// </summary>
        public ObservableCollection<FilterSetInfo> Filtersets { get; private set; }

        /// <summary>
        /// Gets the dyes.
        /// </summary>
        public ObservableCollection<DyeInfo> Dyes { get; private set; }

        /// <summary>
        /// Gets or sets the targets.
        /// </summary>
        public ObservableCollection<TargetInfo> Targets { get; set; }

        /// <summary>
        /// Gets the dyes of the fitted optic modules, one per optical path.
        /// </summary>
        public ObservableCollection<DyeInfo> OpticSet { get; private set; }

        /// <summary>
        /// Gets the version of a configuration file (its Version element), or null.
        /// </summary>
        public Version OpticModuleVersion { get; private set; }

        /// <summary>
        /// Gets the dye of the given name, or null.
        /// </summary>
        public DyeInfo GetDyeInfo(string dyeName)
        {
            return Dyes.FirstOrDefault(d => d.DyeName == dyeName);
        }

        /// <summary>
        /// Gets the filter set of the given name, or null.
        /// </summary>
        public FilterSetInfo GetFilterSetInfo(string filterName)
        {
            return Filtersets.FirstOrDefault(f => f.FilterName == filterName);
        }

        /// <summary>
        /// Adds a target of the given name unless one exists.
        /// </summary>
        /// <returns>the target of that name, or null for an empty name</returns>
        public TargetInfo AddTarget(string targetName)
        {
            if (string.IsNullOrEmpty(targetName))
            {
                return null;
            }

            TargetInfo target = Targets.FirstOrDefault(t => t.TargetName == targetName);
            if (target == null)
            {
                target = new TargetInfo();
                target.TargetName = targetName;
                Targets.Add(target);
            }

            return target;
        }

        /// <summary>
        /// Removes a target.
        /// </summary>
        public void RemoveTarget(TargetInfo target)
        {
            Targets.Remove(target);
        }

        /// <summary>
        /// Puts a dye on an optical path: replaces the dye there, or adds it when the path is new.
        /// </summary>
        public void SetOpticModule(int pathIndex, DyeInfo dye)
        {
            if (pathIndex < OpticSet.Count)
            {
                OpticSet[pathIndex] = dye;
            }
            else
            {
                OpticSet.Add(dye);
            }
        }

        /// <summary>
        /// Reads the configuration again from the DyeConfiguration setting.
        /// </summary>
        /// <returns>this configuration</returns>
        public DyeConfiguration LoadDyes()
        {
            XmlDocument document = (XmlDocument)AriaMxConfigurationManager.Current.ComSettings[SettingName];
            using (XmlReader reader = new XmlNodeReader(document))
            {
                ReadXml(reader);
            }

            return this;
        }

        /// <summary>
        /// Writes the configuration into the DyeConfiguration setting; saving the settings to disk
        /// is left to <see cref="AriaMxConfigurationManager.Save"/>.
        /// </summary>
        /// <returns>true if succeeded, false when no settings are set</returns>
        public bool SaveConfiguration()
        {
            ApplicationSettingsBase settings = AriaMxConfigurationManager.Current.ComSettings;
            if (settings == null)
            {
                return false;
            }

            XmlDocument document = new XmlDocument();
            using (XmlWriter writer = document.CreateNavigator().AppendChild())
            {
                writer.WriteStartElement(SettingName);
                WriteXml(writer);
                writer.WriteEndElement();
            }

            settings[SettingName] = document;
            return true;
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads a whole DyeConfiguration element; what was held before is replaced.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            XElement root = (XElement)XNode.ReadFrom(reader);

            Filtersets.Clear();
            Dyes.Clear();
            Targets.Clear();
            OpticSet.Clear();

            XElement version = root.Element("Version");
            OpticModuleVersion = version == null ? null : new Version(version.Value.Trim());

            foreach (XElement element in root.Elements("Filtersets").Elements("Filterset"))
            {
                FilterSetInfo filterSet = new FilterSetInfo(this);
                filterSet.ReadXml(element.CreateReader());
                Filtersets.Add(filterSet);
            }

            foreach (XElement element in root.Elements("Targets").Elements("Target"))
            {
                TargetInfo target = new TargetInfo();
                target.ReadXml(element.CreateReader());
                Targets.Add(target);
            }

            foreach (XElement element in root.Elements("Dyes").Elements("Dye"))
            {
                DyeInfo dye = new DyeInfo();
                dye.ReadXml(element.CreateReader());
                dye.FilterSet = GetFilterSetInfo(dye.FilterSet.FilterName) ?? dye.FilterSet;
                Dyes.Add(dye);
            }

            foreach (XElement element in root.Elements("OpticModules").Elements("OpticModule"))
            {
                string dyeName = (string)element.Attribute("name");
                OpticSet.Add(GetDyeInfo(dyeName) ?? new DyeInfo() { DyeName = dyeName, FilterSet = new FilterSetInfo(this) });
            }
        }

        /// <summary>
        /// Writes the content of the DyeConfiguration element (the caller writes the element).
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (OpticModuleVersion != null)
            {
                writer.WriteElementString("Version", OpticModuleVersion.ToString());
            }

            writer.WriteStartElement("Filtersets");
            foreach (FilterSetInfo filterSet in Filtersets)
            {
                filterSet.WriteXml(writer);
            }

            writer.WriteEndElement();

            writer.WriteStartElement("Targets");
            foreach (TargetInfo target in Targets)
            {
                target.WriteXml(writer);
            }

            writer.WriteEndElement();

            writer.WriteStartElement("Dyes");
            foreach (DyeInfo dye in Dyes)
            {
                dye.WriteXml(writer);
            }

            writer.WriteEndElement();

            writer.WriteStartElement("OpticModules");
            foreach (DyeInfo dye in OpticSet)
            {
                writer.WriteStartElement("OpticModule");
                writer.WriteAttributeString("name", dye.DyeName);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        #endregion
    }
}
