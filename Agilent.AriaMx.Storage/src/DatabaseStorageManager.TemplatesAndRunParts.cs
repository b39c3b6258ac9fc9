/*
 * Loads a stored template and manages experiment status and locks through the compliance database.
 * LoadTemplate reads one Template_Master row and decrypts its two blobs into the cached
 * m_modifiableXml and m_nonModifiableXml documents. GetFileVersion, GetMultiPlateModel and
 * GetAllObjectsAssociatedWithSingleRun then deserialize sections of those cached documents, so
 * they return null or nothing until a template has loaded; Reset clears the cache. Each database
 * method first reconnects if the connection is flagged broken or the primary is not alive. Its
 * exceptions go to HandleDBConnectionException, and only those it does not absorb are logged and
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.AriaMx.Database;
using System.Xml;
using System.Data.SqlClient;
using System.Data.Objects;
using System.IO;
using System.Xml.Linq;
using System.Data.Common;
using System.Xml.Serialization;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using SecureBlackbox;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Localization;
using SecureBlackbox.PGP;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;



namespace Agilent.AriaMx.Storage
{
    internal partial class DatabaseStorageManager
    {
        /// <summary>
        /// Fills the cached XML documents and the experiment name from the template whose numeric
        /// id is given. If no row matches, nothing changes and the cache keeps whatever an earlier
        /// load left. experimentInfo must hold a ComplianceExperimentInfo, or the cast throws;
        /// multiPlateModel is not assigned here.
        /// </summary>
        internal void LoadTemplate(string templateId, ref object experimentInfo, ref object multiPlateModel)
        {
            // Reconnecting before the query lets a dropped connection recover without failing the
            // load.
            if (IsConnectionBroken || !IsPrimaryConnectionAlive())
            {
                RetryDatabaseConnection();
            }
            try
            {
                // A non-numeric id throws FormatException here, inside the try, so it also goes
                // through HandleDBConnectionException.
                int templateIdInt = Int32.Parse(templateId);

                // Only the name, user, creation time and the two encrypted data columns are
                // projected, not the whole entity.
                var templates = from m in m_complianceEntity.Template_Master
                                where m.Id == templateIdInt
                                select new { m.Name, m.UserName, m.CreationDateTime, m.NonModifiableData, m.Data };

                var template = templates.FirstOrDefault();

                if (template != null)
                {
                    ComplianceExperimentInfo expInfo = (ComplianceExperimentInfo)experimentInfo;
                    expInfo.ExperimentName = template.Name;
                    XmlDocument nonModifiableXmlData = new XmlDocument();
                    XmlDocument modifiableXmlData = new XmlDocument();

                    // The non-modifiable blob holds the file version, thermal profile, experiment
                    // info and instrument data. The modifiable blob holds plate setup, targets,
                    // analysis, HRM calibration, protocol info, notes and the multi-plate setup,
                    // as read by the getters below.
                    nonModifiableXmlData = DecryptDataToXml(template.NonModifiableData);
                    modifiableXmlData = DecryptDataToXml(template.Data);

                    // These cached documents are the only input to GetFileVersion,
                    // GetMultiPlateModel and GetAllObjectsAssociatedWithSingleRun.
                    m_modifiableXml = modifiableXmlData;
                    m_nonModifiableXml = nonModifiableXmlData;
                    experimentInfo = expInfo;
                }
            }
            catch(Exception ex)
            {
                // When the handler accepts the exception, the method returns silently with the
                // cache unchanged.
                if (!HandleDBConnectionException(ex))
                {
                    Logger.Log(ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Reports whether a Template_Master row with the given numeric id exists.
        /// </summary>
        internal bool IsTemplatePresent(string templateId)
        {
            // The parse sits outside the try, so a non-numeric id throws FormatException straight
            // to the caller without reconnecting or logging.
            int templateIdInt = Int32.Parse(templateId);
            if (IsConnectionBroken || !IsPrimaryConnectionAlive())
            {
                RetryDatabaseConnection();
            }
            try
            {
                return m_complianceEntity.Template_Master.Any(x => x.Id == templateIdInt);
            }
            catch (Exception ex)
            {
                if (!HandleDBConnectionException(ex))
                {
                    Logger.Log(ex);
                    throw ex;
                }
            }

            // Reached only when HandleDBConnectionException absorbed the failure, so an absorbed
            // error reads as "not present".
            return false;
        }

        /// <summary>
        /// Reports whether any template already has exactly this name. The comparison is done by
        /// the database query, so its case rules come from the database.
        /// </summary>
        internal bool IsSameNameTemplate(string templateName)
        {                     
            if (IsConnectionBroken || !IsPrimaryConnectionAlive())
            {
                RetryDatabaseConnection();
            }
            try
            {
                return m_complianceEntity.Template_Master.Any(x => x.Name == templateName);
            }
            catch (Exception ex)
            {
                if (!HandleDBConnectionException(ex))
                {
                    Logger.Log(ex);
                    throw ex;
                }
            }

            // An absorbed connection error yields false, the same answer as "no template with this
            // name".
            return false;
        }

        /// <summary>
        /// Clearing both caches makes every getter below return null or an empty result until
        /// LoadTemplate runs again.
        /// </summary>
        internal void Reset()
        {
            m_modifiableXml = null;
            m_nonModifiableXml = null;
        }

        /// <summary>
        /// Returns null when no template is loaded or the non-modifiable XML has no FILEVERSION
        /// node.
        /// </summary>
        internal FileVersion GetFileVersion()
        {
            FileVersion fileVersion = null;
            if ((m_nonModifiableXml != null) && (m_nonModifiableXml.HasChildNodes))
            {
                // Sections are looked up under the first child of the document and read from their
                // own first child. The same pattern is used by every getter here.
                XmlNode fileVersionChildNode = m_nonModifiableXml.ChildNodes[0].SelectSingleNode(FILEVERSION);
                if (fileVersionChildNode != null)
                {
                    XmlSerializer fileVersionXmlSerializer = new XmlSerializer(typeof(FileVersion));
                    // Only the first child element of the FILEVERSION node is deserialized; any
                    // further children are ignored.
                    fileVersion = (FileVersion)fileVersionXmlSerializer.Deserialize(new StringReader(fileVersionChildNode.ChildNodes[0].OuterXml));
                }
            }

            return fileVersion;
        }

        /// <summary>
        /// Deserializes the multi-plate setup section of the modifiable XML, or returns null when
        /// it is absent or empty.
        /// </summary>
        internal MultiPlateRunScreenSetModel GetMultiPlateModel()
        {
            MultiPlateRunScreenSetModel multiPlateRunScreenSetModel = null;

            if ((m_modifiableXml != null) && (m_modifiableXml.HasChildNodes))
            {
                XmlNode multiPlateSetupChildNode = m_modifiableXml.ChildNodes[0].SelectSingleNode(MULTI_PLATE_SETUP);

                if ((multiPlateSetupChildNode != null) && (multiPlateSetupChildNode.HasChildNodes))
                {
                    // An XPath starting with "//" searches the whole document, not just the
                    // multi-plate subtree, so ChartSettings elements from any section are matched.
                    XmlNodeList plateSettingChartSettings = multiPlateSetupChildNode.SelectNodes("//ChartSettings");
                    XmlNodeList analysisPlatesChartSettings = multiPlateSetupChildNode.SelectNodes("//AnalysisChartSettings");
                    // The rewrite below happens only when at least one AnalysisChartSettings
                    // element exists and the first one has children.
                    if ((plateSettingChartSettings != null) && (analysisPlatesChartSettings != null) && (analysisPlatesChartSettings.Count > 0) && 
                        (analysisPlatesChartSettings[0].HasChildNodes))
                    {
                        foreach (XmlElement xmlElemet in plateSettingChartSettings)
                        {
                            // Setting IsEmpty to false makes a self-closing ChartSettings element
                            // render with an explicit end tag in the OuterXml fed to the
                            // serializer below. Elements that have content are left unchanged.
                            xmlElemet.IsEmpty = false;
                        }
                    }

                    XmlSerializer multiPlateModelSetupSerializer = new XmlSerializer(typeof(MultiPlateRunScreenSetModel));
                    multiPlateRunScreenSetModel = (MultiPlateRunScreenSetModel)multiPlateModelSetupSerializer.Deserialize(new StringReader(multiPlateSetupChildNode.ChildNodes[0].OuterXml));
                }
            }

            return multiPlateRunScreenSetModel;
        }

        /// <summary>
        /// Builds a dictionary of deserialized sections keyed by file-like names ("PlateSetup.xml",
        /// "Analysis.xml", and so on), limited to the requested part. A section is added only when
        /// its node exists in the cached XML, so callers must check keys before use. Each key is
        /// added at most once per call, so Dictionary.Add never meets a duplicate.
        /// </summary>
        internal Dictionary<string, object> GetAllObjectsAssociatedWithSingleRun(StoragePart part, bool isInstrumentNeeded, 
            ProgressBarChanges progressBarChanges)
        {
            Dictionary<string, object> storageObjects = new Dictionary<string, object>();

            if ((m_modifiableXml != null) && (m_modifiableXml.HasChildNodes))
            {
                // Progress values rise from 30 to 90 as sections are read. The 30 step is reported
                // only inside this branch, while 70 and 90 are reported even when no XML is
                // loaded. For example, a call with part Analysis and both documents loaded reports
                // 45, 55, 60, 70, 75, 80 and 90.
                if ((part == StoragePart.All) || (part == StoragePart.PlateSetup))
                {
                    XmlNode plateSetupChildNode = m_modifiableXml.ChildNodes[0].SelectSingleNode(PLATESETUP);
                 
                    if ((plateSetupChildNode != null) && (plateSetupChildNode.HasChildNodes))
                    {
                        // As in GetMultiPlateModel, "//" makes these searches span the whole
                        // modifiable document. Matched elements lose their self-closing form
                        // before the plate setup XML is serialized to a string.
                        foreach (XmlElement xmlElemet in plateSetupChildNode.SelectNodes("//WellFilterSets"))
                        {
                            xmlElemet.IsEmpty = false;
                        }
                        foreach (XmlElement xmlElemet in plateSetupChildNode.SelectNodes("//WizardSetting"))
                        {
                            xmlElemet.IsEmpty = false;
                        }
                        XmlSerializer plateSerializer = new XmlSerializer(typeof(PlateSetupScreenModel));

                        PlateSetupScreenModel plateSetupModel = (PlateSetupScreenModel)plateSerializer.Deserialize(new StringReader(plateSetupChildNode.ChildNodes[0].OuterXml));
                        storageObjects.Add("PlateSetup.xml", plateSetupModel);

                        // The same plate setup XML is also parsed into an XDocument under the
                        // "Dye" key, so callers get both a typed model and raw XML of one section.
                        XDocument plateSetupDoc = XDocument.Parse(plateSetupChildNode.ChildNodes[0].OuterXml);
                        storageObjects.Add("Dye", plateSetupDoc);
                    }

                    progressBarChanges.ReportProgress(30);

                    XmlNode targetChildNode = m_modifiableXml.ChildNodes[0].SelectSingleNode(TARGET);
                    if ((targetChildNode != null) && (targetChildNode.ChildNodes.Count > 0))
                    {
                        // Unlike the other sections, targets are parsed from InnerXml, so the
                        // TARGET node must contain exactly one root element for XDocument.Parse to
                        // succeed.
                        XDocument targetSetupDoc = XDocument.Parse(targetChildNode.InnerXml);
                        storageObjects.Add("Targets.xml", targetSetupDoc);
                    }
                }

                progressBarChanges.ReportProgress(45);

                if ((part == StoragePart.All) || (part == StoragePart.Analysis))
                {
                    XmlNode analysisChildNode = m_modifiableXml.ChildNodes[0].SelectSingleNode(ANALYSIS);
                    if (analysisChildNode != null)
                    {
                        XmlSerializer analysisSerializer = new XmlSerializer(typeof(AnalysisSettings));

                        AnalysisSettings analysisSettings = (AnalysisSettings)analysisSerializer.Deserialize(new StringReader(analysisChildNode.ChildNodes[0].OuterXml));
                        storageObjects.Add("Analysis.xml", analysisSettings);
                    }
                }

                if ((part == StoragePart.All) || (part == StoragePart.HRMCalibrationPlateData))
                {
                    XmlNode hcpOffsetChildNode = m_modifiableXml.ChildNodes[0].SelectSingleNode(HRM_CALIBRATION_DATA);
                    if (hcpOffsetChildNode != null)
                    {
                        XmlSerializer hcpOffsetSerializer = new XmlSerializer(typeof(HRMCalibrationPlateData));

                        HRMCalibrationPlateData hcpCalibrationPlateData = (HRMCalibrationPlateData)hcpOffsetSerializer.Deserialize(new StringReader(hcpOffsetChildNode.ChildNodes[0].OuterXml));
                        // The stored HRM flag is replaced by the current application configuration
                        // value, so the returned data reflects the running setup, not the saved
                        // template.
                        hcpCalibrationPlateData.EnableHRMFeature = ApplicationConfigurations.EnableHRMFeature;
                        storageObjects.Add("HCPOffset.xml", hcpCalibrationPlateData);
                    }
                }

                progressBarChanges.ReportProgress(55);

                if ((part == StoragePart.All) || (part == StoragePart.ProtocolInfo))
                {
                    XmlNode protocolInfoChildNode = m_modifiableXml.ChildNodes[0].SelectSingleNode(PROTOCOL_INFO);
                    if (protocolInfoChildNode != null)
                    {
                        XmlSerializer protocolInfoSerializer = new XmlSerializer(typeof(ProtocolInfo));

                        ProtocolInfo protocolInfo = (ProtocolInfo)protocolInfoSerializer.Deserialize(new StringReader(protocolInfoChildNode.ChildNodes[0].OuterXml));
                        storageObjects.Add("ProtocolInfo.xml", protocolInfo);
                    }
                }

                progressBarChanges.ReportProgress(60);

                if ((part == StoragePart.All) || (part == StoragePart.Notes))
                {
                    XmlNode notesChildNode = m_modifiableXml.ChildNodes[0].SelectSingleNode(NOTES);

                    if (notesChildNode != null)
                    {
                        XmlDocument notesXml = new XmlDocument();
                        // Notes are also taken from InnerXml and loaded into a fresh XmlDocument,
                        // which requires a single root element inside the NOTES node.
                        notesXml.Load(new XmlTextReader((new StringReader(notesChildNode.InnerXml))));
                        storageObjects.Add("Notes.xml", notesXml);
                    }
                }
            }

            progressBarChanges.ReportProgress(70);

            // The sections below come from the non-modifiable document and are read only when it
            // was loaded.
            if ((m_nonModifiableXml != null) && (m_nonModifiableXml.HasChildNodes))
            {
                if ((part == StoragePart.All) || (part == StoragePart.ThermalProfile))
                {
                    XmlNode thermalProfileChildNodes = m_nonModifiableXml.ChildNodes[0].SelectSingleNode(THERMAL_PROFILE);
                    if (thermalProfileChildNodes != null)
                    {
                        XmlSerializer thermalProfileSerializer = new XmlSerializer(typeof(ThermalProfileSetupScreenModel));

                        ThermalProfileSetupScreenModel thermalProfileModel = (ThermalProfileSetupScreenModel)thermalProfileSerializer.Deserialize(new StringReader(thermalProfileChildNodes.ChildNodes[0].OuterXml));
                        storageObjects.Add("ThermalProfile.xml", thermalProfileModel);
                    }
                }

                progressBarChanges.ReportProgress(75);

                if ((part == StoragePart.All) || (part == StoragePart.ExperimentInfo))
                {
                    XmlNode experimentInfoChildNodes = m_nonModifiableXml.ChildNodes[0].SelectSingleNode(EXPERIMENT_INFO);
                    if (experimentInfoChildNodes != null)
                    {
                        XmlSerializer experimentInfoSerilizer = new XmlSerializer(typeof(ExperimentInfo));
                        ExperimentInfo experimentInfo = (ExperimentInfo)experimentInfoSerilizer.Deserialize(new StringReader(experimentInfoChildNodes.ChildNodes[0].OuterXml));
                        storageObjects.Add("ExperimentInfo.xml", experimentInfo);
                    }
                }

                progressBarChanges.ReportProgress(80);

                if ((part == StoragePart.All) || (part == StoragePart.Instrument))
                {
                    XmlNode instrumentChildNode = m_nonModifiableXml.ChildNodes[0].SelectSingleNode(INSTRUMENT_DATA);

                    if ((instrumentChildNode != null) && (instrumentChildNode.HasChildNodes))
                    {
                        // Instrument data is handed to LoadInstrumentData with the caller's flag,
                        // and its result is stored as a plain object.
                        object instrumentObj = LoadInstrumentData(instrumentChildNode, isInstrumentNeeded);
                        storageObjects.Add("InstrumentData.xml", instrumentObj);
                    }
                }
            }

            progressBarChanges.ReportProgress(90);

            return storageObjects;
        }

        /// <summary>
        /// Changes an experiment's status and its lock row for this workstation, saving only when
        /// something changed. Both arguments are cast before the try, so wrong types throw without
        /// being logged. userDetails must be non-null when the status is Opened, since its UserName
        /// is read there.
        /// </summary>
        internal void UpdateExperimentStatus(string experimentId, object experimentStatus, object userDetails)
        {
            ExperimentStatus status = (ExperimentStatus)experimentStatus;
            UserDetails currentUser = (UserDetails)userDetails;
            if (IsConnectionBroken || !IsPrimaryConnectionAlive())
            {
                RetryDatabaseConnection();
            }
            try
            {
                bool isChanged = false;
                Experiment_Master experimentMasterDb = (from exp in m_complianceEntity.Experiment_Master
                                                        where exp.ExperimentID == experimentId
                                                        select exp).FirstOrDefault();

                // An unknown experiment id is a no-op.
                if (experimentMasterDb != null)
                {
                    // Change in status
                    switch (status)
                    {
                        case ExperimentStatus.Opened:
                            LockExperiment lockExperiment = (from expid in m_complianceEntity.LockExperiment
                                                             where expid.ExperimentID == experimentId
                                                             select expid).FirstOrDefault();
                            // Any existing lock, from this or another machine, leaves both the
                            // lock and the status untouched. So opening an already locked
                            // experiment does not change its status.
                            if (lockExperiment == null)
                            {
                                // Locking the Experiment as it is opened in the design center
                                m_complianceEntity.LockExperiment.AddObject(new LockExperiment()
                                            {
                                                ExperimentID = experimentId,
                                                WorkstationDetails = Environment.MachineName,
                                                OpenedDateTime = DateTime.Now,
                                                UserName = currentUser.UserName
                                            });
                                experimentMasterDb.Status = (int)status;
                                isChanged = true;
                            }
                            break;
                        case ExperimentStatus.Closed:
                            LockExperiment lockExpId = (from expid in m_complianceEntity.LockExperiment
                                                        where expid.ExperimentID == experimentId
                                                        select expid).FirstOrDefault();
                            // Only the workstation holding the lock can release it; the machine
                            // names are compared ignoring case. If another machine holds it,
                            // closing changes nothing.
                            if ((lockExpId != null) && (lockExpId.WorkstationDetails.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)))
                            {
                                m_complianceEntity.LockExperiment.DeleteObject(lockExpId);

                                experimentMasterDb.Status = (int)status;
                                isChanged = true;

                            }
                            break;
                        // Running is set without checking or changing any lock. Statuses other
                        // than the three handled fall through with nothing saved.
                        case ExperimentStatus.Running:
                            experimentMasterDb.Status = (int)status;
                            isChanged = true;
                            break;
                    }
                    if (isChanged)
                    {
                        m_complianceEntity.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                if (!HandleDBConnectionException(ex))
                {
                    Logger.Log(ex);
                    if (ex.InnerException != null)
                    {
                        if (ex.InnerException is SqlException)
                        {
                            SqlException exception = ex.InnerException as SqlException;
                            // SQL Server error number 4060, arriving as the inner exception, is
                            // turned into a DatabaseStorageException with the localized
                            // connection-failed message. All other failures are rethrown as they
                            // are.
                            if (exception.Number == 4060)
                            {

                                throw new DatabaseStorageException(LocalizationManager.DatabaseConnectionFailed);

                            }

                        }
                    }
                    // A bare throw rethrows the original exception and keeps its stack trace.
                    throw;
                }
            }
        }

        /// <summary>
        /// Removes every lock row recorded for this machine and sets each locked experiment's
        /// status back to New. Without the reset, those experiments would still show their old
        /// status after the lock is gone.
        /// </summary>
        internal void ClearLockedExperiments()
        {
            if (IsConnectionBroken || !IsPrimaryConnectionAlive())
            {
                RetryDatabaseConnection();
            }
            try
            {
                string machineName = Environment.MachineName;
                Experiment_Master expMaster = null;
                bool isChanged = false;
                // Get the list of experiments which are locked for current system
                IEnumerable<LockExperiment> lockExperimentsForCurrentMachine = null;
                // The machine-name match is done by the database query, so its case rules depend
                // on the database, unlike the case-insensitive check in UpdateExperimentStatus.
                lockExperimentsForCurrentMachine = from exps in m_complianceEntity.LockExperiment
                                                   where exps.WorkstationDetails.Equals(machineName)
                                                   select exps;

                if (lockExperimentsForCurrentMachine != null)
                {
                    foreach (LockExperiment exp in lockExperimentsForCurrentMachine)
                    {
                        //Remove the locking exp ids, and remove the status else sticks to the Experiment table and the user 
                        //will not be look unlocked experiments
                        m_complianceEntity.LockExperiment.DeleteObject(exp);
                        // A lock whose experiment row no longer exists is still deleted; only the
                        // status reset is skipped.
                        expMaster = (from n in m_complianceEntity.Experiment_Master
                                     where n.ExperimentID == exp.ExperimentID
                                     select n).FirstOrDefault();
                        if (expMaster != null)
                        {
                            expMaster.Status = (int)ExperimentStatus.New;
                        }
                    }
                    // Count() enumerates the query a second time, before SaveChanges runs, so
                    // changes are saved only when at least one lock was found.
                    if (lockExperimentsForCurrentMachine.Count() > 0)
                    {
                        isChanged = true;
                    }
                    if (isChanged)
                    {
                        m_complianceEntity.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                if (!HandleDBConnectionException(ex))
                {
                    Logger.Log(ex);
                    throw;
                }
            }
        }


    }
}
