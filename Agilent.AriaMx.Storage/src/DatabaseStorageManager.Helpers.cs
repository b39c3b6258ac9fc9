/*
 * Persists and reloads experiment data for a plate-run model and manages the primary and archive
 * database connections. Save and GetTemplateData turn screen models into XML trees: each part is
 * serialized by SaveModelObject and its root element is imported under a named wrapper below a
 * modifiable or non-modifiable root. LoadProtocol reads the newest encrypted modifiable-data row,
 * decrypts it and pulls the protocol type out of its ProtocolInfo element. Database calls share
 * m_complianceEntity and the m_isDBConnectionBroken flag. RetryDatabaseConnection rebuilds the
 * context through ConnectDatabase, and HandleDBConnectionException decides which failures count as
 * a lost connection, sets the flag and publishes an event about it. Extended-property checks
 * decide whether a database is a primary or an archive one, and the lock helpers take exclusive
 * table locks through store queries.
 */
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Database;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using System;
using System.Data;
using System.Data.Common;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using PlateRunInstrumentData = Agilent.AriaMx.Model.PlateRunData.PlateRunInstrumentData;
using IPlateRunInstrumentData = Agilent.AriaMx.Model.PlateRunData.IPlateRunInstrumentData;

namespace Agilent.AriaMx.Storage
{
    internal partial class DatabaseStorageManager
    {
        /// <summary>
        /// Returns the protocol type stored in the newest saved modifiable data of the experiment.
        /// Returns ProtocolType.NULL when there is no such row, when decryption yields nothing, or
        /// when a broken connection was handled.
        /// </summary>
        private ProtocolType LoadProtocol(string experimentId)
        {
            // Names of the elements and the attribute looked up in the decrypted XML.
            const string MODIFIABLEDATA_MODIFIEDDATA = "ModifiedData";
            const string MODIFIABLEDATA_PROTOCOLINFO = "ProtocolInfo";
            const string MODIFIABLEDATA_PROTOCOLTYPE = "ProtocolType";

            XDocument xdoc = null;

            // The context is rebuilt before the query when the shared flag says the connection
            // broke, or when a probe read fails; a failed reconnect is only logged, and the query
            // below then runs anyway.
            if (IsConnectionBroken || !IsPrimaryConnectionAlive())
            {
                RetryDatabaseConnection();
            }

            try
            {
                // Only the data bytes and id are projected, with rows ordered newest first, so
                // FirstOrDefault below yields the most recent save or null when the experiment has
                // none.
                var modifiedDataList = from md in m_complianceEntity.ExperimentModifiedData
                                       where md.ExperimentID == experimentId
                                       orderby md.ExpDateTime descending
                                       select new
                                       {
                                           md.Data,
                                           md.ExperimentDataID
                                       };
                var modifiedData = modifiedDataList.FirstOrDefault();
                if (modifiedData != null)
                {
                    using (MemoryStream dataStream = new MemoryStream())
                    {
                        // The stored bytes are copied into a stream and rewound so that Decrypt
                        // reads from the start.
                        dataStream.Write(modifiedData.Data, 0, modifiedData.Data.Length);
                        dataStream.Position = 0;
                        using (MemoryStream decryptedDataStream = new MemoryStream())
                        {
                            Stream fromStream = dataStream;
                            Stream toStream = decryptedDataStream;
                            // Both streams go in by ref, so Decrypt may hand back other stream
                            // objects; the XML is loaded from whatever toStream refers to
                            // afterwards.
                            m_package.Decrypt(ref fromStream, ref toStream);
                            dataStream.Flush();
                            // An empty decryption result leaves xdoc null, and the method then
                            // falls through to ProtocolType.NULL.
                            if (decryptedDataStream.Length > 0)
                            {
                                decryptedDataStream.Position = 0;
                                xdoc = XDocument.Load(toStream);
                                decryptedDataStream.Flush();
                            }
                        }
                    }
                }
                if (xdoc != null)
                {
                    // Collects the ProtocolType attribute of every ProtocolInfo element and takes
                    // the first in document order. Enum.Parse is case-sensitive and throws on a
                    // name the enum lacks, and First throws when no element matches; both go to
                    // the catch below.
                    var data = from modifiableDataNodes in xdoc.Descendants(MODIFIABLEDATA_PROTOCOLINFO)
                               select modifiableDataNodes.Attribute(MODIFIABLEDATA_PROTOCOLTYPE).Value;
                    string protocolType = data.Select(element => element).First();
                    return (ProtocolType)Enum.Parse(typeof(ProtocolType), protocolType);
                }
            }
            catch (Exception exception)
            {
                // Failures that count as a lost connection are swallowed here so the caller gets
                // ProtocolType.NULL; any other exception is logged and rethrown.
                if (!HandleDBConnectionException(exception))
                {
                    Logger.Log(exception);
                    throw exception;
                }
            }

            return ProtocolType.NULL;
        }

        /// <summary>
        /// Builds a reduced template tree. With isModifiableData it holds PlateSetup and the
        /// current protocol info under the MODIFIABLE_DATA root; otherwise it holds only the
        /// thermal profile under the NON_MODIFIABLE_DATA root. A null model gives null rather than
        /// an empty document.
        /// </summary>
        private XmlDocument GetTemplateData(
            SinglePlateRunScreenSetModel appModel, bool isModifiableData)
        {
            if (null == appModel)
            {
                return null;
            }

            XmlDocument templateDataXmlDoc = new XmlDocument();
            try
            {
                if (isModifiableData)
                {
                    XmlNode root = templateDataXmlDoc.CreateNode(XmlNodeType.Element, MODIFIABLE_DATA, string.Empty);
                    templateDataXmlDoc.AppendChild(root);

                    if (null != appModel.PlateSetupScreenModel)
                    {
                        XmlDocument doc = SaveModelObject(appModel.PlateSetupScreenModel);
                        if (doc != null)
                        {
                            XmlNode plateSetup = templateDataXmlDoc.CreateNode(XmlNodeType.Element, PLATESETUP, string.Empty);
                            root.AppendChild(plateSetup);
                            // XmlSerializer writes an XML declaration as the first child, so index
                            // 1 is the serialized root element, which is deep-copied into this
                            // document.
                            XmlNode importNode = templateDataXmlDoc.ImportNode(doc.ChildNodes[1], true); // there will be two child elements for any one run.
                            plateSetup.AppendChild(importNode);
                        }
                    }

                    if (null != appModel.CurrentProtocolInfo)
                    {
                        // Unlike PlateSetup, the ProtocolInfo wrapper is appended before
                        // serialization, so it stays in the tree as an empty element if the
                        // serialized document is null.
                        XmlNode protocolInfoNode = templateDataXmlDoc.CreateNode(XmlNodeType.Element, PROTOCOL_INFO, string.Empty);
                        root.AppendChild(protocolInfoNode);

                        XmlDocument protocolInfoDocument = SaveModelObject(appModel.CurrentProtocolInfo);
                        if (protocolInfoDocument != null)
                        {
                            XmlNode protocolInfoImportNode = templateDataXmlDoc.ImportNode(protocolInfoDocument.ChildNodes[1], true);
                            protocolInfoNode.AppendChild(protocolInfoImportNode);
                        }
                    }
                }
                else
                {
                    XmlNode root = templateDataXmlDoc.CreateNode(XmlNodeType.Element, NON_MODIFIABLE_DATA, string.Empty);
                    templateDataXmlDoc.AppendChild(root);

                    if (null != appModel.ThermalProfileSetupScreenModel)
                    {
                        XmlDocument doc = SaveModelObject(appModel.ThermalProfileSetupScreenModel);
                        if (doc != null)
                        {
                            XmlNode thermalProfileNode = templateDataXmlDoc.CreateNode(XmlNodeType.Element, THERMAL_PROFILE, string.Empty);
                            root.AppendChild(thermalProfileNode);
                            XmlNode importNode = templateDataXmlDoc.ImportNode(doc.ChildNodes[1], true);
                            thermalProfileNode.AppendChild(importNode);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
                throw exception;
            }

            return templateDataXmlDoc;
        }

        /// <summary>
        /// Serializes any object with XmlSerializer for its runtime type and loads the result into
        /// an XmlDocument. Serializer and XML errors are logged and not rethrown, so the returned
        /// document may be empty or only partly loaded instead of null. A null argument throws at
        /// GetType, and that exception is not caught here.
        /// </summary>
        private XmlDocument SaveModelObject(object serializableObject)
        {
            XmlDocument doc = null;
            try
            {
                doc = new XmlDocument();
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    XmlSerializer serializer = new XmlSerializer(serializableObject.GetType());
                    serializer.Serialize(memoryStream, serializableObject);
                    // The stream must be rewound after writing, or Load would start at the end and
                    // find no content.
                    memoryStream.Position = 0;
                    doc.Load(memoryStream);
                    memoryStream.Flush();
                }
            }
            catch (XmlException exp)
            {
                Logger.Log(exp);
            }
            catch (IOException exp)
            {
                Logger.Log(exp);
            }
            catch (InvalidOperationException exp)
            {
                Logger.Log(exp);
            }

            return doc;
        }

        /// <summary>
        /// Builds the full saved form of a run. ModifiableData holds the plate setup, targets,
        /// analysis, HRM calibration, notes and protocol info. NonModifiableData holds the file
        /// version, thermal profile, instrument data and experiment info. Each part is serialized
        /// on its own and its root element is imported under a wrapper element named after it.
        /// </summary>
        private XmlDocument Save(
            SinglePlateRunScreenSetModel appModel, bool ModifiableData)
        {
            if (null == appModel)
            {
                return null;
            }

            XmlDocument templateDataXmlDoc = new XmlDocument();
            try
            {
                if (ModifiableData)
                {
                    // ModifiableData/PlateSetup/PlateSetup
                    XmlNode root = templateDataXmlDoc.CreateNode(XmlNodeType.Element, MODIFIABLE_DATA, string.Empty);
                    templateDataXmlDoc.AppendChild(root);

                    if (null != appModel.PlateSetupScreenModel)
                    {
                        XmlDocument doc = SaveModelObject(appModel.PlateSetupScreenModel);
                        if (doc != null)
                        {
                            XmlNode plateSetup = templateDataXmlDoc.CreateNode(XmlNodeType.Element, PLATESETUP, string.Empty);
                            root.AppendChild(plateSetup);
                            XmlNode importNode = templateDataXmlDoc.ImportNode(doc.ChildNodes[1], true); // there will be two child elements for any one run.
                            plateSetup.AppendChild(importNode);
                        }
                    }

                    // ModifiableData/Target/Target
                    if (null != appModel.PlateSetupScreenModel && null != appModel.PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration.Targets)
                    {
                        // The Target wrapper is appended before serializing, so a failed
                        // serialization still leaves an empty Target element.
                        XmlNode targetNode = templateDataXmlDoc.CreateNode(XmlNodeType.Element, TARGET, string.Empty);
                        root.AppendChild(targetNode);

                        XmlDocument doc = SaveModelObject(appModel.PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration.Targets);
                        if (doc != null)
                        {
                            XmlNode importTargetNode = templateDataXmlDoc.ImportNode(doc.ChildNodes[1], true);
                            targetNode.AppendChild(importTargetNode);
                        }
                    }

                    // ModifiableData/Analysis/Analysis
                    if (null != appModel.AnalysisScreenModel)
                    {
                        XmlNode analysisNode = templateDataXmlDoc.CreateNode(XmlNodeType.Element, ANALYSIS, string.Empty);
                        root.AppendChild(analysisNode);
                        XmlDocument doc = SaveModelObject(appModel.AnalysisScreenModel);
                        if (doc != null)
                        {
                            XmlNode impNode = templateDataXmlDoc.ImportNode(doc.ChildNodes[1], true);
                            analysisNode.AppendChild(impNode);
                        }

                        // Calibration data becomes a sibling of Analysis under the root, not a
                        // child of it, and only when it is present and not reported empty.
                        if (appModel.AnalysisScreenModel.HRMCalibrationData != null && !appModel.AnalysisScreenModel.HRMCalibrationData.IsEmptyHRMCalibrationData())
                        {
                            XmlNode hrmCalibrationNode = templateDataXmlDoc.CreateNode(XmlNodeType.Element, HRM_CALIBRATION_DATA, string.Empty);
                            root.AppendChild(hrmCalibrationNode);
                            XmlDocument hrmCalibrationDocument = SaveModelObject(appModel.AnalysisScreenModel.HRMCalibrationData);
                            if (hrmCalibrationDocument != null)
                            {
                                XmlNode hrmCalibrationImportNode = templateDataXmlDoc.ImportNode(hrmCalibrationDocument.ChildNodes[1], true);
                                hrmCalibrationNode.AppendChild(hrmCalibrationImportNode);
                            }
                        }
                    }

                    // ModifiableData/notes/notes
                    if (null != appModel && !string.IsNullOrEmpty(appModel.Note))
                    {
                        XmlNode noteNode = templateDataXmlDoc.CreateNode(XmlNodeType.Element, NOTES, string.Empty);
                        root.AppendChild(noteNode);
                        XmlDocument doc = SaveModelObject(appModel);
                        if (doc != null)
                        {
                            XmlNode impNode = templateDataXmlDoc.ImportNode(doc.ChildNodes[1], true);
                            noteNode.AppendChild(impNode);
                        }
                    }

                    if (null != appModel.CurrentProtocolInfo)
                    {
                        XmlNode protocolInfoNode = templateDataXmlDoc.CreateNode(XmlNodeType.Element, PROTOCOL_INFO, string.Empty);
                        root.AppendChild(protocolInfoNode);

                        // Always write the original Protocol Info and not the current
                        XmlDocument protocolInfoDocument = SaveModelObject(appModel.OriginalProtocolInfo);
                        if (protocolInfoDocument != null)
                        {
                            XmlNode protocolInfoImportNode = templateDataXmlDoc.ImportNode(protocolInfoDocument.ChildNodes[1], true);
                            protocolInfoNode.AppendChild(protocolInfoImportNode);
                        }
                    }
                }
                else
                {
                    XmlNode root = templateDataXmlDoc.CreateNode(XmlNodeType.Element, NON_MODIFIABLE_DATA, string.Empty);
                    templateDataXmlDoc.AppendChild(root);

                    // NonModifiableData/FileVersion/FileVersion
                    FileVersion fileVersion = new FileVersion { Version = m_latestFileVersion };

                    XmlDocument doc = SaveModelObject(fileVersion);
                    if (doc != null)
                    {
                        XmlNode fileVersionNode = templateDataXmlDoc.CreateNode(XmlNodeType.Element, FILEVERSION, string.Empty);
                        root.AppendChild(fileVersionNode);
                        XmlNode importNode = templateDataXmlDoc.ImportNode(doc.ChildNodes[1], true);
                        fileVersionNode.AppendChild(importNode);
                    }

                    // NonModifiableData/ThermalProfile/ThermalProfile
                    if (null != appModel.ThermalProfileSetupScreenModel)
                    {
                        doc = SaveModelObject(appModel.ThermalProfileSetupScreenModel);
                        if (doc != null)
                        {
                            XmlNode thermalProfileNode = templateDataXmlDoc.CreateNode(XmlNodeType.Element, THERMAL_PROFILE, string.Empty);
                            root.AppendChild(thermalProfileNode);
                            XmlNode importNode = templateDataXmlDoc.ImportNode(doc.ChildNodes[1], true);
                            thermalProfileNode.AppendChild(importNode);
                        }
                    }

                    // NonModifiableData/InstrumentData/plaintext
                    if (null != appModel.PlateRunInstrumentData && appModel.PlateRunInstrumentData.HaveData)
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        MemoryStream memoryStream;
                        // When SaveData is false, a clone with its segment data list cleared is
                        // written instead, so the saved XML lacks segment data while the live
                        // model keeps its own. The clone is disposed right after writing.
                        if (appModel.PlateRunInstrumentData.SaveData)
                        {
                            // The writer result is cast with as, so any stream type other than
                            // MemoryStream becomes null and the section is skipped.
                            memoryStream = Agilent.AriaMx.InstrumentDataConversion.InstrumentData.WritePlateRunIntrumentData((appModel.PlateRunInstrumentData as PlateRunInstrumentData)) as MemoryStream;
                        }
                        else
                        {
                            var clone = appModel.PlateRunInstrumentData.Clone() as IPlateRunInstrumentData;
                            clone.ClearSegmentDataList();

                            memoryStream = Agilent.AriaMx.InstrumentDataConversion.InstrumentData.WritePlateRunIntrumentData(clone as PlateRunInstrumentData) as MemoryStream;
                            clone.Dispose();
                            clone = null;
                        }

                        if (memoryStream != null)
                        {
                            memoryStream.Position = 0;
                            xmlDoc.Load(memoryStream);
                            memoryStream.Flush();
                            memoryStream.Close();
                            if (xmlDoc != null && xmlDoc.HasChildNodes)
                            {
                                XmlNode instrumentDataNode = templateDataXmlDoc.CreateNode(XmlNodeType.Element, INSTRUMENT_DATA, string.Empty);
                                root.AppendChild(instrumentDataNode);

                                // there will be two child elements for any one run.
                                XmlNode instrumentDataImportNode = null;

                                // With a declaration present the root element is at index 1;
                                // without one, the only child at index 0 is used.
                                if (xmlDoc.ChildNodes.Count > 1)
                                {
                                    instrumentDataImportNode = templateDataXmlDoc.ImportNode(xmlDoc.ChildNodes[1], true);
                                }
                                else
                                {
                                    instrumentDataImportNode = templateDataXmlDoc.ImportNode(xmlDoc.ChildNodes[0], true);
                                }
                                instrumentDataNode.AppendChild(instrumentDataImportNode);
                            }
                        }
                    }

                    // NonModifiableData/ExperimentInfo/ExperimentInfo
                    if (null != appModel.ExperimentInfo)
                    {
                        doc = SaveModelObject(appModel.ExperimentInfo);
                        if (doc != null)
                        {
                            XmlNode experimentInfoNode = templateDataXmlDoc.CreateNode(XmlNodeType.Element, EXPERIMENT_INFO, string.Empty);
                            root.AppendChild(experimentInfoNode);
                            XmlNode importNode = templateDataXmlDoc.ImportNode(doc.ChildNodes[1], true);
                            experimentInfoNode.AppendChild(importNode);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Rethrowing here leaves the exception to the caller without logging it.
                throw exception;
            }

            return templateDataXmlDoc;
        }

        /// <summary>
        /// Publishes a progress value and a visibility flag on the event aggregator; the method has
        /// no effect of its own beyond that.
        /// </summary>
        private void ReportProgress(int progress, bool showProgress)
        {
            ProgressData progressData = new ProgressData { ShowProgress = showProgress, Value = progress };
            m_eventAggregator.GetEvent<UpdateProgressBarEvent>().Publish(progressData);
        }

        /// <summary>
        /// Checks that the named database carries both the extended property marking it as primary
        /// and a schema-version property equal to r_primarySchemaVersion. Both must appear among
        /// the rows; for example, the primary marker with a different schema version yields false.
        /// A connection that is not open, or a database with no extended properties, also yields
        /// false.
        /// </summary>
        private bool IsPrimaryDatabase(SqlConnection sqlCon, string database)
        {
            bool isPrimaryDataBase = false;
            if (sqlCon.State == ConnectionState.Open)
            {
                string query = "SELECT name, value FROM sys.extended_properties";
                // Closing brackets in the name are doubled so that it stays inside the bracket
                // delimiters of the USE statement.
                string resultQuery = string.Format("USE [{0}]; {1}", database == null ? null : database.Replace("]", "]]"), query);
                SqlCommand command = new SqlCommand()
                {
                    Connection = sqlCon,
                    CommandType = CommandType.Text,
                    CommandText = resultQuery
                };

                SqlDataReader dataReader = command.ExecuteReader();
                if (dataReader.HasRows)
                {
                    bool hasPrimaryKeyAndValue = false;
                    bool hasSchemaVersionKeyAndValue = false;
                    while (dataReader.Read())
                    {
                        string key = dataReader.GetValue(0).ToString();
                        string value = dataReader.GetValue(1).ToString();
                        if (key.Equals(EXTENDED_PROP_DB_KEY, StringComparison.Ordinal)
                            && value.Equals(EXTD_PROP_PRIMARY_DB_VALUE, StringComparison.Ordinal))
                        {
                            hasPrimaryKeyAndValue = true;
                        }
                        else if (key.Equals(EXTENDED_PROP_SCHEMAVERSION_KEY, StringComparison.Ordinal)
                            && value.Equals(r_primarySchemaVersion, StringComparison.Ordinal))
                        {
                            hasSchemaVersionKeyAndValue = true;
                        }
                    }
                    // The schema-version match counts only when the primary marker was also seen.
                    isPrimaryDataBase = hasPrimaryKeyAndValue ? hasSchemaVersionKeyAndValue : false;
                }
            }

            return isPrimaryDataBase;
        }

        /// <summary>
        /// Probes the primary context by reading one UserRoles row. Any exception, including the
        /// one First throws when the table is empty, is logged and reported as a dead connection.
        /// </summary>
        private bool IsPrimaryConnectionAlive()
        {
            try
            {
                UserRoles result = m_complianceEntity.UserRoles.First();
                return true;
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }

            return false;
        }

        /// <summary>
        /// Returns true when the exception means the database connection is lost, and tells users
        /// about it through DatabaseConnectionBrokenEvent unless supressErrorEvent is set. A
        /// SqlException of severity 20 or higher, which SQL Server uses for fatal errors that end
        /// the connection, sets the shared broken flag. An InvalidOperationException counts only if
        /// the connection state is Broken and the flag was already set, in which case the event is
        /// published again.
        /// </summary>
        private bool HandleDBConnectionException(Exception exception, bool supressErrorEvent = false)
        {
            if (exception.InnerException != null && exception.InnerException is SqlException)
            {
                SqlException exc = (exception.InnerException as SqlException);
                if (exc != null && exc.Class >= 20)
                {
                    Logger.Log(exception);
                    m_isDBConnectionBroken = true;
                    if (!supressErrorEvent)
                    {
                        m_eventAggregator.GetEvent<DatabaseConnectionBrokenEvent>().Publish(m_isDBConnectionBroken);
                    }
                    return true;
                }
            }
            else if (exception is System.InvalidOperationException
                && m_complianceEntity.Connection.State == ConnectionState.Broken
                && m_isDBConnectionBroken)
            {
                if (!supressErrorEvent)
                {
                    m_eventAggregator.GetEvent<DatabaseConnectionBrokenEvent>().Publish(m_isDBConnectionBroken);
                }
                return true;
            }

            // Lower-severity SQL errors and any other exceptions return false, and the caller logs
            // and rethrows them.
            return false;
        }

        /// <summary>
        /// Reconnects with the stored primary credentials, and the broken flag becomes the inverse
        /// of the result. If ConnectDatabase throws, the exception is only logged and the flag
        /// keeps its old value.
        /// </summary>
        private void RetryDatabaseConnection()
        {
            try
            {
                m_isDBConnectionBroken = !ConnectDatabase(m_primaryDbServerName, m_primaryDbUsername, m_primaryDbPassword, m_primaryDbName);
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
        }

        /// <summary>
        /// Replaces m_complianceEntity with a context on the new connection and opens it. Only when
        /// that connection is open and the database exists are the server, name and credentials
        /// stored for later retries, and the schema version read into
        /// m_connectedPrimarySchemaVersion. Otherwise it returns false, with the new context still
        /// in place.
        /// </summary>
        private bool ConnectDatabase(string serverName, string userName, string password, string databaseName)
        {
            try
            {
                EntityConnection newConnection = CreatePrimaryEntityConnection(serverName, userName, password, databaseName);
                m_complianceEntity = new ComplianceEntity(newConnection);
                m_complianceEntity.Connection.Open();

                if (newConnection.State == ConnectionState.Open
                    && m_complianceEntity.DatabaseExists())
                {
                    m_primaryDbName = databaseName;
                    m_primaryDbServerName = serverName;
                    m_primaryDbUsername = userName;
                    m_primaryDbPassword = password;

                    // Read schema version
                    SqlConnectionStringBuilder connectionBuilder = new SqlConnectionStringBuilder
                    {
                        DataSource = serverName,
                        InitialCatalog = databaseName,
                        PersistSecurityInfo = true,
                        UserID = userName,
                        Password = password,
                        MultipleActiveResultSets = true
                    };

                    SqlConnection sqlCon = new SqlConnection(connectionBuilder.ToString());
                    sqlCon.Open();
                    if (sqlCon.State == ConnectionState.Open)
                    {
                        string query = "SELECT name, value FROM sys.extended_properties";
                        string resultQuery = string.Format("USE [{0}]; {1}", databaseName == null ? null : databaseName.Replace("]", "]]"), query);
                        SqlCommand command = new SqlCommand()
                        {
                            Connection = sqlCon,
                            CommandType = CommandType.Text,
                            CommandText = resultQuery
                        };

                        SqlDataReader dataReader = command.ExecuteReader();
                        if (dataReader.HasRows)
                        {
                            while (dataReader.Read())
                            {
                                string key = dataReader.GetValue(0).ToString();
                                string value = dataReader.GetValue(1).ToString();
                                // Only the first schema-version row is taken. If none exists,
                                // m_connectedPrimarySchemaVersion keeps its earlier value.
                                if (key.Equals(EXTENDED_PROP_SCHEMAVERSION_KEY, StringComparison.Ordinal))
                                {
                                    m_connectedPrimarySchemaVersion = value;
                                    break;
                                }
                            }
                        }
                    }
                    if (sqlCon.State == ConnectionState.Open)
                    {
                        sqlCon.Close();
                    }
                    sqlCon.Dispose();
                    return true;
                }
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
                throw exception;
            }
            return false;
        }

        /// <summary>
        /// Returns true when any experiment in the given query has the name, compared without
        /// regard to case. The query is run again on each call.
        /// </summary>
        private bool CheckStringExistance(string originalExperimentName, ref IQueryable<Experiment_Master> experimentNameData)
        {
            if (!experimentNameData.Any(x => x.ExperimentName.Equals(originalExperimentName, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the first free experiment name by appending a counter to the original. For
        /// example, if "Run" and "Run(1)" exist, the loop checks "Run", then "Run(1)", then returns
        /// "Run(2)". The counter is always added to the original name, never to a name it has
        /// already generated.
        /// </summary>
        private string GenerateExperimentName(string originalExperimentName)
        {
            try
            {
                // The candidate set is narrowed to names that start with the original, since every
                // generated name keeps it as a prefix.
                var experimentNameData = (from m in m_complianceEntity.Experiment_Master
                                          where m.ExperimentName.StartsWith(originalExperimentName)
                                          select m);
                bool isExperimentNameExists = false;
                int number = 0;

                string generatedName = originalExperimentName;
                do
                {
                    isExperimentNameExists = CheckStringExistance(generatedName, ref experimentNameData);
                    if (isExperimentNameExists)
                    {
                        generatedName = string.Format("{0}({1})", originalExperimentName, ++number);
                    }
                }
                while (isExperimentNameExists);
                experimentNameData = null;
                return generatedName;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Same test as IsPrimaryDatabase, but the marker must carry the archive value and the
        /// schema version must equal r_archiveSchemaVersion.
        /// </summary>
        private bool IsArchiveDatabase(SqlConnection sqlCon, string databaseName)
        {
            bool isArchiveDatabase = false;
            if (sqlCon.State == ConnectionState.Open)
            {
                string query = "SELECT name, value FROM sys.extended_properties";
                string resultQuery = string.Format("USE [{0}]; {1}", databaseName == null ? null : databaseName.Replace("]", "]]"), query);
                SqlCommand command = new SqlCommand()
                {
                    Connection = sqlCon,
                    CommandType = CommandType.Text,
                    CommandText = resultQuery
                };

                SqlDataReader dataReader = command.ExecuteReader();
                if (dataReader.HasRows)
                {
                    bool hasArchiveKeyAndValue = false;
                    bool hasSchemaVersionKeyAndValue = false;
                    while (dataReader.Read())
                    {
                        string key = dataReader.GetValue(0).ToString();
                        string value = dataReader.GetValue(1).ToString();
                        if (key.Equals(EXTENDED_PROP_DB_KEY, StringComparison.Ordinal)
                            && value.Equals(EXTD_PROP_ARCHIVE_DB_VALUE, StringComparison.Ordinal))
                        {
                            hasArchiveKeyAndValue = true;
                        }
                        else if (key.Equals(EXTENDED_PROP_SCHEMAVERSION_KEY, StringComparison.Ordinal)
                            && value.Equals(r_archiveSchemaVersion, StringComparison.Ordinal))
                        {
                            hasSchemaVersionKeyAndValue = true;
                        }
                    }
                    isArchiveDatabase = hasArchiveKeyAndValue ? hasSchemaVersionKeyAndValue : false;
                }
            }

            return isArchiveDatabase;
        }

        /// <summary>
        /// Replaces m_archiveEntities with a context on a new archive connection and records the
        /// database name in m_tmpArchiveDbName only when the connection is open and the database
        /// exists. A missing database returns false and leaves the new context open; exceptions are
        /// logged and rethrown.
        /// </summary>
        public bool EstablishArchiveDatabaseConnection(string serverName, string userName, string password, string databaseName)
        {
            try
            {
                EntityConnection newConnection = CreateArchiveEntityConnection(serverName, userName, password, databaseName);
                m_archiveEntities = new ArchiveEntities(newConnection);
                m_archiveEntities.Connection.Open();
                if (newConnection.State == ConnectionState.Open
                    && m_archiveEntities.DatabaseExists())
                {
                    m_tmpArchiveDbName = databaseName;
                    return true;
                }
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
                throw exception;
            }

            return false;
        }

        /// <summary>
        /// Closes and disposes the archive context only when its connection is open, and otherwise
        /// leaves it as it is. It returns false only for a DbException; other exceptions propagate
        /// to the caller.
        /// </summary>
        public bool CloseArchiveDatabaseConnection()
        {
            try
            {
                if (null != m_archiveEntities && null != m_archiveEntities.Connection && m_archiveEntities.Connection.State == ConnectionState.Open)
                {
                    m_archiveEntities.Connection.Close();
                    m_archiveEntities.Dispose();
                    m_archiveEntities = null;
                }
            }
            catch (DbException dbEx)
            {
                Logger.Log(dbEx);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The XLOCK and TABLOCK hints ask SQL Server for an exclusive lock on the whole
        /// PrimaryLock table, so callers doing the same queue behind each other. How long the lock
        /// lasts depends on the caller's transaction. It returns the first lock row, or null when
        /// the table is empty.
        /// </summary>
        private PrimaryLock GetLockEntity(ComplianceEntity objectContext)
        {
            ObjectResult<PrimaryLock> lockEntities = objectContext.ExecuteStoreQuery<PrimaryLock>("SELECT * FROM PrimaryLock WITH (XLOCK, TABLOCK);", null);
            return lockEntities.FirstOrDefault();
        }

        /// <summary>
        /// Archive counterpart of the primary lock query. It takes the same exclusive table lock on
        /// ArchiveLock and returns its first row, or null when the table is empty.
        /// </summary>
        private ArchiveLock GetLockEntity(ArchiveEntities objectContext)
        {
            ObjectResult<ArchiveLock> lockEntities = objectContext.ExecuteStoreQuery<ArchiveLock>("SELECT * FROM ArchiveLock WITH (XLOCK, TABLOCK);", null);
            return lockEntities.FirstOrDefault();
        }
    }
}
