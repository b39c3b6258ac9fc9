/*
 * Builds a TemplateViewModel from a saved template, either from three XML files in a folder or
 * from one XML document that holds all sections. Each public Get method fills the view model
 * created by the constructor through private loaders. Each loader takes an XDocument and has a
 * path overload that loads the file first. Plate setup, thermal profile and protocol are loaded in
 * that order, and the file info is attached last. Parse errors in plate, thermal or protocol data
 * are not caught and reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Module.Templates
{
    public class LoadSettingService
    {
        #region Members

        /// <summary>
        /// Created once per service, so repeated Get calls return this same object with its
        /// properties overwritten rather than a new one.
        /// </summary>
        private TemplateViewModel templateViewModel;
        /// <summary>
        /// Set only by the XDocument constructor; it stays null for a service built from a file
        /// name, and then GetSettingsFromDatabaseXml returns null.
        /// </summary>
        private XDocument m_templateXml;

        #endregion Members


        #region Constructors

        public LoadSettingService(string filename)
        {

          Filename = filename;
          templateViewModel = new TemplateViewModel();
        }

        public LoadSettingService(XDocument templateXml)
        {

          m_templateXml = templateXml;
          templateViewModel = new TemplateViewModel();
        }


        #endregion Constructors


        #region Properties

        /// <summary>
        /// Only the template file's existence, extension and last write time are used; the settings
        /// themselves come from the folder passed to GetSettingsFromFiles.
        /// </summary>
        public string Filename { get; set; }


        #endregion Properties

        #region Public Methods


        /// <summary>
        /// Returns null without reading anything when Filename is null or absent on disk, folder is
        /// null or empty, or the lowercased extension differs from the template extension. A
        /// missing PlateSetup.xml, ThermalProfile.xml or ProtocolInfo.xml in folder throws from
        /// XDocument.Load.
        /// </summary>
        public TemplateViewModel GetSettingsFromFiles(string folder)
        {
          if (Filename == null ||    // If no template was selected,
              !File.Exists(Filename) ||      // empty file name.
              string.IsNullOrEmpty(folder))  // Template Is Not selected
          {
            return null;
          }

          // Check file extension
          var extension = Path.GetExtension(Filename).ToLower();
          if (extension != LocalizationManager.TemplateExt)
          {
            return null;
          }

          LoadPlateSetupSettings(Path.Combine(folder, "PlateSetup.xml"));
          LoadThermalProfileSettings(Path.Combine(folder, "ThermalProfile.xml"));

          var protocolFile = Path.Combine(folder, "ProtocolInfo.xml");
          var settingType = LoadProtocol(protocolFile);
          var isADFluroProbe = LoadAlleleDiscriminationFluorescenceProbe(protocolFile);

          // The date is the template file's last write time, not a value stored in the XML.
          templateViewModel.FileInfo = new ExperimentFileInfo(Filename)
          {
            Date = File.GetLastWriteTime(Filename),
            IsAlleleDiscriminationFluorescenceProbe = isADFluroProbe,
            Protocol = settingType
          };

          return templateViewModel;
        }

        /// <summary>
        /// The root element must carry Name, Id and CreatedDate attributes; a missing one throws a
        /// NullReferenceException. CreatedDate is parsed with the current culture.
        /// </summary>
        public TemplateViewModel GetSettingsFromDatabaseXml()
        {
          if(m_templateXml == null)
          {
            return null;
          }

          LoadPlateSetupSettings(m_templateXml);
          LoadThermalProfileSettings(m_templateXml);

          var settingType = LoadProtocol(m_templateXml);
          var isADFluroProbe = LoadAlleleDiscriminationFluorescenceProbe(m_templateXml);

          templateViewModel.FileInfo = new ComplianceExperimentInfo()
          {
            Filename       = m_templateXml.Root.Attribute("Name").Value,
            TemplateId     = m_templateXml.Root.Attribute("Id").Value,
            Date           = DateTime.Parse(m_templateXml.Root.Attribute("CreatedDate").Value),
            IsAlleleDiscriminationFluorescenceProbe = isADFluroProbe,
            Protocol       = settingType
          };

          return templateViewModel;
        }

        #endregion Public Methods

        #region Private Methods

        private bool LoadAlleleDiscriminationFluorescenceProbe(string file)
        {
          var xDoc = XDocument.Load(file);
          return LoadAlleleDiscriminationFluorescenceProbe(xDoc);
        }


        /// <summary>
        /// Parses the first ProtocolInfo element that has the attribute with bool.Parse, which
        /// accepts True or False in any letter case. No such element, or a value that does not
        /// parse, gives false because every exception is caught.
        /// </summary>
        private bool LoadAlleleDiscriminationFluorescenceProbe(XDocument xDoc)
        {
          try
          {
            var protocols = from element in xDoc.Descendants("ProtocolInfo")
                            where (element.Attribute("IsAlleleDiscriminationFluorescenceProbe") != null)
                            select element.Attribute("IsAlleleDiscriminationFluorescenceProbe").Value;

            return (protocols.Any() == true) ? bool.Parse(protocols.First()) : false;
          }
          catch
          {
            return false;
          }
        }



        private ProtocolType LoadProtocol(string file)
        {
            var xDoc = XDocument.Load(file);
            return LoadProtocol(xDoc);
        }


        /// <summary>
        /// Only the first ProtocolInfo element counts: with none, First throws; without a
        /// ProtocolType attribute, reading Value throws; and Enum.Parse throws for a name that is
        /// not a ProtocolType member.
        /// </summary>
        private ProtocolType LoadProtocol(XDocument xDoc)
        {
            var protocols = from element in xDoc.Descendants("ProtocolInfo")
                            select element.Attribute("ProtocolType").Value;
            var protocolName = protocols.First();
            return (ProtocolType)Enum.Parse(typeof(ProtocolType), protocolName);

        }

        private void LoadPlateSetupSettings(string file)
        {
            var xDoc = XDocument.Load(file);
            LoadPlateSetupSettings(xDoc);
        }

        /// <summary>
        /// The plate size comes from the first Grid element, Width as columns and Height as rows,
        /// and ElementAt throws if there is no Grid.
        /// </summary>
        private void LoadPlateSetupSettings(XDocument xDoc)
        {
            var plateModel = new TemplatePlateModel();

            var sizes = from element in xDoc.Descendants("Grid")
                        select new
                        {
                            Columns = element.Attribute("Width").Value,
                            Rows = element.Attribute("Height").Value
                        };

            plateModel.Columns = int.Parse(sizes.ElementAt(0).Columns.ToString());
            plateModel.Rows = int.Parse(sizes.ElementAt(0).Rows.ToString());

            // One well type per PlateProtocolWell element in document order; an element without a
            // WellType attribute becomes BLANK instead of failing.
            var wellTypes = from element in xDoc.Descendants("PlateProtocolWell")
                            select new { element, wellTypeExist = element.Attributes("WellType").Any() }
                            into temp
                            select temp.wellTypeExist ? QpcrWellType.GetWellType(temp.element.Attribute("WellType").Value) : QpcrWellType.BLANK;

            plateModel.WellTypes = wellTypes.ToList();

            templateViewModel.TemplatePlateModel = plateModel;
        }

        private void LoadThermalProfileSettings(string file)
        {
            var xdoc = XDocument.Load(file);
            LoadThermalProfileSettings(xdoc);
        }

        /// <summary>
        /// The profile is a flat list: a 25 start point, then left and right temperatures per
        /// plateau. Example: plateaus 95/95 and 60/60 give [25, 95, 95, 60, 60]. The temperatures are
        /// read in the invariant culture, as the plateau writes them.
        /// </summary>
        private void LoadThermalProfileSettings(XDocument xDoc)
        {
            var thermalProfiles = new List<double>();
            // The query is lazy, so the temperatures are parsed inside the foreach below, and a
            // missing or malformed value throws there. With no plateaus the profile is just [25].
            var plateaus = from element in xDoc.Descendants("ThermalProfilePlateau")
                           select
                             new
                             {
                               LeftTemperature = double.Parse(element.Attribute("LeftTemperature").Value, CultureInfo.InvariantCulture),
                               RightTemperature = double.Parse(element.Attribute("RightTemperature").Value, CultureInfo.InvariantCulture)
                             };

            // Start at 25 for the beginning
            thermalProfiles.Add(25);

            foreach (var plateau in plateaus)
            {
                thermalProfiles.Add(plateau.LeftTemperature);
                thermalProfiles.Add(plateau.RightTemperature);
            }

            templateViewModel.ThermalProfile = thermalProfiles;
        }

        #endregion Private Methods
    }
}
