/*
 * Backs a dialog that shows and edits the optics setup held in the shared dye configuration: one
 * entry per filter set, listing the dyes read through it and its crosstalk correction percentages.
 * InitializeOpticModule builds the bound OpticElements list from
 * DyeConfiguration.AriaMxDyeConfiguration. OK copies edited percentages back and saves; Cancel
 * only closes. Uploading runs LoadFile, which checks the path, then ValidateXMLFormat (parse,
 * signature, required sections), then deserializes the file. If the file's optic module version is
 * newer than the stored setting, UpdateVersion swaps its filter sets, dyes and optic set into the
 * shared configuration, saves, and rebuilds the list.
 */
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Communication.Model;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Agilent.AriaMx.Module.Communication.ViewModels
{
    public class OpticsConfigurationViewModel: QPCRViewModelBase
    {
        #region Fields & Constants
        /// <summary>
        /// Appended to the document text before hashing in VerifyXmlSignature, so a file only
        /// verifies if its signature was made with this same constant.
        /// </summary>
        private const string SIGNATURE_KEY = "SIGNATURE_KEY_PLACEHOLDER";

        /// <summary>
        /// These three collections are the live collections of the shared configuration, not
        /// copies, taken in InitializeOpticModule; ApplySettings writes through m_filtersets into
        /// that configuration.
        /// </summary>
        private ObservableCollection<DyeInfo> m_dyes;
        private ObservableCollection<FilterSetInfo> m_filtersets;
        private ObservableCollection<DyeInfo> m_opticSet;
        private ObservableCollection<OpticElementsData> m_opticElements;
        /// <summary>
        /// Result of the last ValidateXMLFormat call; LoadFile reads it right after the call
        /// instead of getting a return value.
        /// </summary>
        private bool m_validXML;
        #endregion

        #region Properties

        #endregion
        #region Bindings

        #endregion

        #region Constructors
        public OpticsConfigurationViewModel()
        {
            // Builds the list at construction, so OpticElements is never null once the object
            // exists.
            InitializeOpticModule();
        }

        /// <summary>
        /// Called unguarded on every failure path of loading and verification, so it must be
        /// assigned before an upload starts or a NullReferenceException follows.
        /// </summary>
        public Action<string, string, MessageBoxCustomButton, MessageBoxCustomIcon> ShowMessageBoxAction { get; set; }
        #endregion

        
        public ObservableCollection<OpticElementsData> OpticElements
        {
            get
            {
                return m_opticElements;
            }
            set
            {
                if (m_opticElements == value)
                    return;
                m_opticElements = value;
                RaisePropertyChanged(() => OpticElements);
            }

        }

        /// <summary>
        /// Expected to return the chosen path; null or empty is treated as a cancelled selection.
        /// </summary>
        public Func<string> OpenOpticModuleFileFunction { get; set; }
        public ICommand UpdateOpticCommand { get; private set; }

        public ICommand ResetDefaultCommand { get; private set; }

        public ICommand OKCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public Action CloseDialogAction { get; set; }

        #region Command Event Handlers
        protected override void InitializeCommands()
        {
            UpdateOpticCommand = new RelayCommand((n) =>
            {
                string fileName = OpenOpticModuleFileFunction();
                if (string.IsNullOrEmpty(fileName))
                    return;

                LoadFile(fileName);
            }, (n) => true);

            // The command parameter is converted with ToString and compared to
            // OpticElementsData.FilterName, which holds the display filter name, so the view must
            // pass that display name; a null parameter throws.
            ResetDefaultCommand = new RelayCommand((n) =>
            {
                ResetDefaultCrosstalkCorrection(n.ToString());
            });

            OKCommand = new RelayCommand((n) =>
            {
                ApplySettings();
                CloseDialog();
            });

            CancelCommand = new RelayCommand((n) =>
            {
                CloseDialog();
            });
        }

        /// <summary>
        /// Pairs each displayed element with its filter set by display name, then copies each
        /// presenter's Percentage into the first CrosstalkCorrectionInfo with the same
        /// FiltersetName. Entries with no match are left unchanged.
        /// </summary>
        private void ApplySettings()
        {
            
                foreach (OpticElementsData opticElements in OpticElements)
                {
                    foreach (FilterSetInfo opticFilterSetInfo in m_filtersets)
                    {
                        if (opticFilterSetInfo.DisplayFilterName != opticElements.FilterName)
                            continue;

                        foreach (CrosstalkCorrectionDataPresenter CrosstalkSetElement in opticElements.CrosstalkSetElements)
                        {
                            foreach (CrosstalkCorrectionInfo crosstalkSettingInfo in opticFilterSetInfo.CrosstalkCorrectionInfoList)
                            {
                                if (crosstalkSettingInfo.FiltersetName != CrosstalkSetElement.FiltersetName)
                                    continue;

                                crosstalkSettingInfo.Percentage = CrosstalkSetElement.Percentage;
                                break;
                            }
                        }
                    }
                }

            // Saving happens even when nothing matched, persisting the configuration as it stands.
            DyeConfiguration.AriaMxDyeConfiguration.SaveConfiguration();
            AriaMxConfigurationManager.Current.Save(ConfigurationSaveMode.Modified);         
        }

        private void CloseDialog()
        {
            if (CloseDialogAction != null)
                CloseDialogAction();
        }

        /// <summary>
        /// Only the first element whose FilterName equals the parameter is reset; each of its
        /// crosstalk presenters gets back its DefaultValue. An unknown name changes nothing.
        /// </summary>
        private void ResetDefaultCrosstalkCorrection(string filterset)
        {
            for (int i = 0; i < OpticElements.Count; i++)
            {
                if (OpticElements[i].FilterName != filterset)
                    continue;

                for (int j = 0; j < OpticElements[i].CrosstalkSetElements.Count; j++)
                {
                    OpticElements[i].CrosstalkSetElements[j].Percentage = OpticElements[i].CrosstalkSetElements[j].DefaultValue;
                }

                break;
            }
        }

        #endregion 

        #region Initialize
        /// <summary>
        /// Rebuilds the view data from the shared configuration. It writes the field directly, so
        /// no PropertyChanged is raised here; UpdateVersion raises it after calling this.
        /// </summary>
        public void InitializeOpticModule()
        {
            if (OpticElements != null && OpticElements.Count() > 0)
            {
                OpticElements.Clear();
            }            
            
            ObservableCollection<FilterSetElementsData> opticData = new ObservableCollection<FilterSetElementsData>();
            m_opticElements = new ObservableCollection<OpticElementsData>();
            
            // Re-reading these references here lets ApplySettings see the collections that
            // UpdateVersion has just refilled.
            m_opticSet = DyeConfiguration.AriaMxDyeConfiguration.OpticSet;
            m_dyes = DyeConfiguration.AriaMxDyeConfiguration.Dyes;
            m_filtersets = DyeConfiguration.AriaMxDyeConfiguration.Filtersets;

            foreach (FilterSetInfo filterSet in m_filtersets)
            {
                OpticElementsData opticElement = new OpticElementsData();
                opticElement.FilterName = filterSet.DisplayFilterName;
                foreach (DyeInfo dyeData in m_dyes)
                {
                    // Dyes are matched on the internal FilterName, while the element is labelled
                    // with DisplayFilterName.
                    if (dyeData.FilterSet.FilterName == filterSet.FilterName)
                    {
                        // FilterSet Tab
                        FilterSetElementsData opticFilterSetData = new FilterSetElementsData();
                        opticFilterSetData.DyeName = dyeData.DyeName;
                        opticFilterSetData.DyeBrushString = dyeData.DyeBrushString;
                        opticElement.FilterSetElements.Add(opticFilterSetData);
                    }

                }
                // CrossTalkCorrection Tab
                for (int j = 0; j < filterSet.CrosstalkCorrectionInfoList.Count; j++)
                {
                    // Each presenter wraps the configuration's CrosstalkCorrectionInfo; edits stay
                    // in the presenter until ApplySettings copies them back.
                    opticElement.CrosstalkSetElements.Add(new CrosstalkCorrectionDataPresenter(filterSet.CrosstalkCorrectionInfoList[j]));
                }                
                OpticElements.Add(opticElement);
            }            
        }

        #endregion
        #region Utility
        /// <summary>
        /// Runs three checks in order and stops at the first that fails, showing a message and
        /// setting m_validXML to false: the file must parse, its signature must verify, and it must
        /// contain the six required sections.
        /// </summary>
        public void ValidateXMLFormat(string fileName)
        {
            XDocument opticDoc = new XDocument();
            try
            {
                // A parse failure of any kind is reported as a corrupt file.
                opticDoc = XDocument.Load(fileName);                
            }
            catch (Exception)
            {
                ShowMessageBoxAction(LocalizationManager.GetLocalizedString("UploadFailFailCorrupt"),
                    LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                m_validXML = false;
                return;
            }
            // verify signature of XML file
            XmlDocument fileDom = new XmlDocument();
            // Whitespace is kept so that InnerXml reproduces the signed text exactly; normalised
            // whitespace would change the hash. A null resolver stops external entities and DTDs
            // from being fetched.
            fileDom.PreserveWhitespace = true;
            fileDom.XmlResolver = null;
            fileDom.Load(fileName);
            // VerifyXmlSignature shows its own message on failure, so none is shown here.
            if ( ! VerifyXmlSignature(fileDom) )
            {
                m_validXML = false;
                return; 
            }


            // Descendants matches elements of that name at any depth, so each section only has to
            // appear somewhere in the document, not in a fixed position.
            IEnumerable<XElement> version = from node in opticDoc.Descendants("Version")
                                            select node;
            
            IEnumerable<XElement> dyeConfiguration = from node in opticDoc.Descendants("DyeConfiguration")
                                                     select node;

            IEnumerable<XElement> filterSets = from node in opticDoc.Descendants("Filtersets")
                                               select node;

            IEnumerable<XElement> targets = from node in opticDoc.Descendants("Targets")
                                            select node;

            IEnumerable<XElement> dyes = from node in opticDoc.Descendants("Dyes")
                                         select node;

            IEnumerable<XElement> opticModules = from node in opticDoc.Descendants("OpticModules")
                                                 select node;

            if(version.Count() > 0 && dyeConfiguration.Count() > 0 && filterSets.Count() > 0
                && targets.Count() > 0 && dyes.Count() > 0 && opticModules.Count() > 0)
            {
                m_validXML = true;
            }
            else
            {              
                ShowMessageBoxAction(LocalizationManager.GetLocalizedString("UploadFailInvalidContent"),
                    LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                m_validXML = false;
                return;                
            }
        }

        /// <summary>
        /// The extension check is case-insensitive, so "Optics.XML" passes.
        /// </summary>
        public void LoadFile(string fileName)
        {            
            string name = Path.GetFileName(fileName);
            DyeConfiguration fileDyeConfiguration = new DyeConfiguration();

            if (Path.GetExtension(fileName).ToLower() != ".xml")
            {
                ShowMessageBoxAction(LocalizationManager.GetLocalizedString("UploadFailWrongFileFormat"),
                    LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                return;
            }
            if (!File.Exists(fileName))
            {
                ShowMessageBoxAction(LocalizationManager.GetLocalizedString("UploadFailFileDoesnotExist"),
                    LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                return;
            }

            // Deserialize xml file
            string ext = Path.GetExtension(fileName).ToLower();
            if (ext == ".xml" && File.Exists(fileName))
            {
                // Validation reads the file twice more, once with XDocument and once with
                // XmlDocument, before it is deserialized here.
                ValidateXMLFormat(fileName);
                if (m_validXML)
                {
                    using (FileStream fs = new FileStream(fileName, FileMode.Open))
                    {
                        // The deserialized object is a separate DyeConfiguration; the shared
                        // configuration is only touched later by UpdateVersion.
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(DyeConfiguration));
                        fileDyeConfiguration = (DyeConfiguration)xmlSerializer.Deserialize(fs);
                        fs.Close();

                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
                        {
                            ShareResources.GetBrush("#FFFFA500");
                        });
                    }

                    string moduleVersion = AriaMxConfigurationManager.Current.GetAppSetting("OpticModuleVersion") ?? "1.0.0.0";
                    if (fileDyeConfiguration.OpticModuleVersion == new Version(moduleVersion))
                    {
                        ShowMessageBoxAction(LocalizationManager.GetLocalizedString("FileVersionUpToDate"),
                            LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                        return;
                    }
                    else if (fileDyeConfiguration.OpticModuleVersion < new Version(moduleVersion))
                    {
                        ShowMessageBoxAction(LocalizationManager.GetLocalizedString("FileVersionNotLatest"),
                            LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                        return;
                    }

                    UpdateVersion(fileDyeConfiguration);

                }

            }

        }

        
        /// <summary>
        /// Replaces the shared configuration's contents with those of the given object, persists
        /// them together with the new version setting, and refreshes the view.
        /// </summary>
        public void UpdateVersion(DyeConfiguration dyeConfigurationInfo)
        {
            if (AriaMxConfigurationManager.Current.ApplicationConfiguration == null)
            {
                ShowMessageBoxAction(String.Format(LocalizationManager.GetLocalizedString("FailedToUpdateConfig"),
                    LocalizationManager.GetLocalizedString("UpdateConfigurationSetting")),
                    LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                return;
            }

            // The snapshot is needed because removing items from a collection while enumerating
            // that same collection throws InvalidOperationException.
            ObservableCollection<FilterSetInfo> opticFilterSet = new ObservableCollection<FilterSetInfo>(DyeConfiguration.AriaMxDyeConfiguration.Filtersets);
            foreach (FilterSetInfo filterSetInfo in opticFilterSet)
            {
                DyeConfiguration.AriaMxDyeConfiguration.Filtersets.Remove(filterSetInfo);
            }

            ObservableCollection<DyeInfo> opticDye = new ObservableCollection<DyeInfo>(DyeConfiguration.AriaMxDyeConfiguration.Dyes);
            foreach (DyeInfo dyeInfo in opticDye)
            {
                DyeConfiguration.AriaMxDyeConfiguration.Dyes.Remove(dyeInfo);
            }

            ObservableCollection<DyeInfo> opticSets = new ObservableCollection<DyeInfo>(DyeConfiguration.AriaMxDyeConfiguration.OpticSet);
            foreach (DyeInfo dyeInfo in opticSets)
            {
                DyeConfiguration.AriaMxDyeConfiguration.OpticSet.Remove(dyeInfo);
            }

            foreach (FilterSetInfo filterSetInfo in dyeConfigurationInfo.Filtersets)
            {
                DyeConfiguration.AriaMxDyeConfiguration.Filtersets.Add(filterSetInfo);
            }

            foreach (DyeInfo dyeInfo in dyeConfigurationInfo.Dyes)
            {
                DyeConfiguration.AriaMxDyeConfiguration.Dyes.Add(dyeInfo);
            }

            foreach (DyeInfo dyeInfo in dyeConfigurationInfo.OpticSet)
            {
                DyeConfiguration.AriaMxDyeConfiguration.OpticSet.Add(dyeInfo);
            }

            bool success = true;
            // The && chain short-circuits: once one step fails, the later saves are skipped, yet
            // the view is still rebuilt from the in-memory collections below.
            success = success && DyeConfiguration.AriaMxDyeConfiguration.SaveConfiguration();
            success = success && AriaMxConfigurationManager.Current.SetAppSetting("OpticModuleVersion", dyeConfigurationInfo.OpticModuleVersion.ToString());
            success = success && AriaMxConfigurationManager.Current.Save(ConfigurationSaveMode.Modified);

            OpticElements.Clear();
            InitializeOpticModule();
            
            // Raised explicitly because InitializeOpticModule assigns the field without
            // notification.
            RaisePropertyChanged(() => OpticElements);
            if (!success)
            {
                ShowMessageBoxAction(String.Format(LocalizationManager.GetLocalizedString("FailedToUpdateConfig"),
                    LocalizationManager.GetLocalizedString("UpdateConfigurationSetting")),
                    LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
            }
        }

        /// <summary>
        /// Copies an edited brush string from a FilterSetElementsData to the matching dye, matched
        /// by dye name and display filter name, and only when the colour differs. After the first
        /// such change it saves and returns, so one call applies at most one colour change.
        /// </summary>
        public void UpdateDyeColor()
        {
            // Synchronize Optic Color and Optic Set Color
            foreach (OpticElementsData opticElement in OpticElements)
            {
                foreach (FilterSetElementsData OpticElementList in opticElement.FilterSetElements)
                {
                    foreach (DyeInfo dyeInfo in DyeConfiguration.AriaMxDyeConfiguration.Dyes)
                    {
                        if (dyeInfo.DyeName != OpticElementList.DyeName ||
                            dyeInfo.FilterSet.DisplayFilterName != opticElement.FilterName ||
                            dyeInfo.DyeBrushString == OpticElementList.DyeBrushString)
                            continue;


                        // ColorConverter parses strings such as "#RRGGBB" or named colours; an
                        // unparseable string throws here before the dye is altered.
                        dyeInfo.DyeBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(OpticElementList.DyeBrushString));
                        dyeInfo.DyeBrushString = OpticElementList.DyeBrushString;
                        DyeConfiguration.AriaMxDyeConfiguration.SaveConfiguration();
                        AriaMxConfigurationManager.Current.Save(ConfigurationSaveMode.Modified);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Expects exactly one Signature element directly under a DyeConfiguration root. The
        /// element is removed from the passed document, so the hash covers the document without it
        /// and the caller's document is changed.
        /// </summary>
        public bool VerifyXmlSignature(XmlDocument xmlDoc)
        {
            XmlNodeList nodes = xmlDoc.SelectNodes("/DyeConfiguration/Signature");
            if (nodes.Count != 1)
            {
                ShowMessageBoxAction(LocalizationManager.GetLocalizedString("UploadFailInvalidContent"),
                    LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                return false;
            }

            nodes[0].ParentNode.RemoveChild(nodes[0]);

            // The removed node is still held in nodes, so its InnerText can be read after removal.
            string xmlString = xmlDoc.InnerXml.ToString();

            using (PasswordEncryptor encrypt = new PasswordEncryptor())
            {
                // The string checked is the document text immediately followed by SIGNATURE_KEY;
                // PasswordEncryptor compares its hash with the signature text from the file.
                string verificationString = String.Format("{0}{1}", xmlString, SIGNATURE_KEY);
                if (encrypt.VerifyPasswordHashValue(verificationString, nodes[0].InnerText) == false)
                {
                    ShowMessageBoxAction(LocalizationManager.GetLocalizedString("UploadFailFileEdited"),
                    LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    return false;
                }
                else
                {
                    return true;
                }

            }

        }

        #endregion
    }
}
