/*
 * Stores and reads experiment revisions, system log entries and user passwords through the shared
 * entity context m_complianceEntity, and loads plate run instrument data from files or XML nodes.
 * Every database method first checks IsConnectionBroken and IsPrimaryConnectionAlive and calls
 * RetryDatabaseConnection if needed, then sends exceptions to HandleDBConnectionException. Most of
 * them log and rethrow when that handler does not absorb the failure, sometimes wrapped in a
 * localized DatabaseStorageException; UpdatePassword reports false instead. Save creates an
 * Experiment_Master row on an experiment's first save, then adds a new ExperimentModifiedData
 * revision and its AuditTrail rows in one SaveChanges call. The two Base64 helpers pass UTF-8 text
 * through Package.Encrypt and Package.Decrypt.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data.EntityClient;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.Analysis;
using Agilent.AriaMx.ModelNew;
using Agilent.AriaMx.Database;
using System.Xml;
using System.Xml.Linq;
using Agilent.AriaMx.PlateSetup;
using System.Xml.Serialization;
using System.Data;
using Agilent.AriaMx.InstrumentDataConversion;
using System.IO;
using Agilent.AriaMx.Infrastructure;
using System.Collections.ObjectModel;
using Agilent.AriaMx.Model.PlateRunData;
using System.Runtime.Serialization;
using SecureBlackbox.PGP;
using System.Security.Cryptography;
using System.Data.Objects;
using System.Linq.Expressions;
using System.Data.SqlTypes;
using System.Windows;
using System.Windows.Ink;
using System.Linq;

namespace Agilent.AriaMx.Storage
{
    /// <summary>
    /// DatabaseStorageManager class that takes care of interacting with the database.
    /// </summary>
    partial class DatabaseStorageManager
    {
        #region Internal Methods

        /// <summary>
        /// Generic Save Method which takes the modelobject, experiment information and user information.
        /// </summary>
        internal bool Save(object objectModel, object experimentInformation, 
            object userInformation, bool supressErrorEvent)
        {
            // The method reconnects before doing any work if the connection is flagged broken or
            // fails its liveness check. It carries on into the try block whatever the retry's
            // outcome, so later failures go to the catch.
            if (IsConnectionBroken || !IsPrimaryConnectionAlive())
            {
                RetryDatabaseConnection();
            }

            try
            {
                // Callers must pass a UserDetails and a ComplianceExperimentInfo. The as casts
                // give null for other types, and both objects are dereferenced below with no null
                // check, which would land in the catch block.
                UserDetails userDetails = userInformation as UserDetails;
                ComplianceExperimentInfo experimentInfo = experimentInformation as ComplianceExperimentInfo;

                //check to see if it is multi plate and has at least one plate
                MultiPlateRunScreenSetModel multipPlateRunModel = objectModel as MultiPlateRunScreenSetModel;
                // The method returns false without touching the database when the model is not a
                // multi-plate model or holds no plates.
                if (multipPlateRunModel == null || multipPlateRunModel.PlateCount <= 0)
                    return false;

                XmlDocument basePlateRunScreenSetDoc = new XmlDocument();
                XmlDocument baseOldPlateRunScreenSetDoc = new XmlDocument();

                // Only the first plate supplies the base run documents, the protocol type and the
                // protocol info. The full multi-plate model is embedded separately below.
                SinglePlateRunScreenSetModel plateRunScreenSetobjectModel = multipPlateRunModel[0];

                // The document built with true gets the multi-plate node and is stored as the
                // revision's Data. The one built with false is stored only as NonModifiableData,
                // and only on the first save.
                basePlateRunScreenSetDoc = Save(plateRunScreenSetobjectModel, true);
                baseOldPlateRunScreenSetDoc = Save(plateRunScreenSetobjectModel, false);

                //add MultiPlateSetup node to basePlateRunScreenSetDoc
                XmlNode modifiableData = basePlateRunScreenSetDoc.SelectSingleNode(MODIFIABLE_DATA);
                // If the MODIFIABLE_DATA node is missing, the revision is saved without any
                // multi-plate setup.
                if (modifiableData != null)
                {
                    XmlNode multiPlateSetupNode = basePlateRunScreenSetDoc.CreateNode(XmlNodeType.Element,
                        MULTI_PLATE_SETUP, string.Empty);
                    modifiableData.AppendChild(multiPlateSetupNode);

                    XmlDocument objectModelMultiPlateDoc = SaveModelObject(multipPlateRunModel);
                    if (objectModelMultiPlateDoc != null)
                    {
                        // Index 1 takes the second top-level child, which is the root element when
                        // the document starts with an XML declaration. A deep ImportNode copies
                        // the whole subtree into basePlateRunScreenSetDoc so it can be appended
                        // there.
                        XmlNode multiPlateNode = basePlateRunScreenSetDoc.ImportNode(objectModelMultiPlateDoc.ChildNodes[1], true);                       
                        multiPlateSetupNode.AppendChild(multiPlateNode);
                    }
                }

                //check if it is first or second time saving experiment
                Experiment_Master experimentMaster = m_complianceEntity.Experiment_Master.FirstOrDefault(x => x.ExperimentID ==
                    experimentInfo.ExperimentId);

                // The master row is created once per ExperimentID. Later saves of the same
                // experiment reuse it and only change Status below.
                if (experimentMaster == null) //first time saving experiment						
                {
                    experimentMaster = new Experiment_Master();
                    experimentMaster.CreationDateTime = experimentInfo.Date;
                    experimentMaster.ExperimentID = experimentInfo.ExperimentId;
                    // The generated name is written back into experimentInfo, so the caller sees
                    // the name actually stored.
                    experimentMaster.ExperimentName = GenerateExperimentName(experimentInfo.ExperimentName);
                    experimentInfo.ExperimentName = experimentMaster.ExperimentName;
                    experimentMaster.UserName = userDetails.UserName;
                    // The unmodified document is encrypted and kept only on the master row, so
                    // later saves never change it.
                    experimentMaster.NonModifiableData = EncryptXmltoByteData(baseOldPlateRunScreenSetDoc);

                    // IsHCP is true only for the HRMCalibrationPlate protocol.
                    if (plateRunScreenSetobjectModel.CurrentProtocolType == ProtocolType.HRMCalibrationPlate)
                    {
                        experimentMaster.IsHCP = true;
                    }
                    else
                    {
                        experimentMaster.IsHCP = false;                        
                    }

                    // The row is only queued in the context; nothing reaches the database until
                    // SaveChanges below.
                    m_complianceEntity.AddToExperiment_Master(experimentMaster);
                }

                // Status is set on every save, for both new and existing master rows.
                experimentMaster.Status = (int)experimentInfo.Status;

                // Each call adds a new revision row keyed by the caller's ExperimentDataId;
                // existing revisions are not updated.
                ExperimentModifiedData experimentModifiedData = new ExperimentModifiedData();
                experimentModifiedData.ExperimentID = experimentMaster.ExperimentID;
                experimentModifiedData.ExperimentDataID = experimentInfo.ExperimentDataId;
                experimentModifiedData.UserName = userDetails.UserName;
                experimentModifiedData.ExpDateTime = experimentInfo.Date;
                experimentModifiedData.Data = EncryptXmltoByteData(basePlateRunScreenSetDoc);
                experimentModifiedData.BaseExperimentDataID = experimentInfo.BaseExperimentDataId;
                m_complianceEntity.AddToExperimentModifiedData(experimentModifiedData);


                if (experimentInfo.AuditRecords != null)
                {
                    // Each record string becomes one AuditTrail row, tied to this revision's
                    // ExperimentDataID and to the saving user.
                    foreach (var str in experimentInfo.AuditRecords)
                    {
                        AuditTrail auditTrail = new AuditTrail();
                        auditTrail.UserName = userDetails.UserName;
                        auditTrail.ExperimentDataID = experimentModifiedData.ExperimentDataID;
                        auditTrail.Description = str;
                        m_complianceEntity.AddToAuditTrail(auditTrail);
                    }
                }

                // The master, revision and audit rows are committed in a single SaveChanges.
                // AcceptAllChangesAfterSave resets the context's change tracking once the save
                // succeeds.
                m_complianceEntity.SaveChanges(System.Data.Objects.SaveOptions.AcceptAllChangesAfterSave);

                // This runs only after the commit succeeds. An exception from it still reaches the
                // catch block, even though the experiment data is already stored.
                SaveRecentExperiment(experimentInfo.ExperimentId, experimentInfo.ExperimentDataId,
                    plateRunScreenSetobjectModel.CurrentProtocolInfo, userDetails, supressErrorEvent);
            }
            catch (Exception exc)
            {
                // The handler returns true when it has dealt with the failure as a connection
                // problem.
                if (!HandleDBConnectionException(exc, supressErrorEvent))
                {
                    Logger.Log(exc);
                    // With errors suppressed, an inner SqlException is replaced by a localized
                    // DatabaseStorageException. An inner EntityCommandExecutionException is
                    // replaced whatever supressErrorEvent is, and all other exceptions are
                    // rethrown.
                    if (supressErrorEvent && (exc.InnerException is SqlException) ||
                        (exc.InnerException is EntityCommandExecutionException))
                    {
                        throw new DatabaseStorageException(LocalizationManager.GetLocalizedString(
                            "FailedToSaveExperiment"));
                    }
                    else
                    {
                        throw exc;
                    }
                }
                else
                {
                    // When the connection handler has dealt with the failure and errors are not
                    // suppressed, the method returns false because nothing was saved.
                    if (supressErrorEvent)
                    {
                        Logger.Log(exc);
                        throw new DatabaseStorageException(LocalizationManager.DatabaseConnectionFailed);
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null when the file is missing or empty. Otherwise it returns the converted data
        /// or a deserialized PlateRunInstrumentData.
        /// </summary>
        internal object LoadInstrumentData(string instrumentDataFilePath, bool isNewInstrumentDataConvertionNeeded)
        {
            object returnObject = null;
            PlateRunInstrumentData instrumentData = null;

            if (File.Exists(instrumentDataFilePath))
            {
                FileInfo fileInfo = new FileInfo(instrumentDataFilePath);
                if (fileInfo.Length == 0)
                    return null;

                // New-format files go to InstrumentData.ReadPlateRunIntrumentData. Other files are
                // read as a PlateRunInstrumentData data contract.
                if (isNewInstrumentDataConvertionNeeded)
                {
                    return InstrumentData.ReadPlateRunIntrumentData(instrumentDataFilePath);
                }
                else
                {
                    using (FileStream stream = new FileStream(instrumentDataFilePath, FileMode.Open))
                    {
                        using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(stream, new XmlDictionaryReaderQuotas()))
                        {
                            DataContractSerializer serializer = new DataContractSerializer(typeof(PlateRunInstrumentData));
                            // Passing true for verifyObjectName means the root element must match
                            // the data contract's name and namespace, or ReadObject throws.
                            instrumentData = (PlateRunInstrumentData)serializer.ReadObject(reader, true);
                        }
                    }
                    returnObject = instrumentData;
                }
            }

            return returnObject;
        }

        /// <summary>
        /// Only the first child of instrumentXml is read. Its OuterXml is written to a memory
        /// stream, which is rewound before it is read.
        /// </summary>
        internal object LoadInstrumentData(XmlNode instrumentXml, bool isNewInstrumentDataConvertionNeeded)
        {
            try
            {
                if (instrumentXml != null && instrumentXml.HasChildNodes &&
                    !string.IsNullOrEmpty(instrumentXml.ChildNodes[0].OuterXml))
                {
                    using (MemoryStream mStreamPrim = new MemoryStream())
                    {
                        StreamWriter sWriterPrim = new StreamWriter(mStreamPrim);
                        sWriterPrim.Write(instrumentXml.ChildNodes[0].OuterXml);
                        sWriterPrim.Flush();
                        mStreamPrim.Flush();
                        // Without rewinding to position 0, the reader would start at the end of
                        // the written text and find nothing.
                        mStreamPrim.Position = 0;

                        // Only the new conversion path yields data. With the flag false, or with
                        // an empty node, the method returns null.
                        if (isNewInstrumentDataConvertionNeeded)
                        {
                            return InstrumentData.ReadPlateRunIntrumentData(mStreamPrim);
                        }
                        else
                        {
                            mStreamPrim.Close();

                            return null;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return null;
        }

        internal bool IsExperimentPresent(string experimentId, bool supressErrorEvent)
        {
            if (IsConnectionBroken || !IsPrimaryConnectionAlive())
            {
                RetryDatabaseConnection();
            }

            try
            {
                // Any becomes an existence query on Experiment_Master, so no rows are loaded.
                return m_complianceEntity.Experiment_Master.Any(x => x.ExperimentID == experimentId);
            }
            catch (Exception exc)
            {
                if (!HandleDBConnectionException(exc, supressErrorEvent))
                {
                    Logger.Log(exc);
                    if ((exc.InnerException is SqlException) ||
                        (exc.InnerException is EntityCommandExecutionException))
                    {
                        throw new DatabaseStorageException(
                            LocalizationManager.GetLocalizedString("FailedOperation"));
                    }
                    else
                    {
                        throw exc;
                    }
                }
                else
                {
                    // When the handler absorbed a connection failure and errors are not
                    // suppressed, the method falls through and returns false, the same result as
                    // an absent experiment.
                    if (supressErrorEvent)
                    {
                        Logger.Log(exc);
                        throw new DatabaseStorageException(LocalizationManager.DatabaseConnectionFailed);
                    }
                }
            }

            return false;
        }

        internal object GetAllExperimentInformationFromDatabase()
        {
            ObservableCollection<ComplianceExperimentInfo> modifedDataSetCollection =
                new ObservableCollection<ComplianceExperimentInfo>();

            if (IsConnectionBroken || !IsPrimaryConnectionAlive())
            {
                RetryDatabaseConnection();
            }

            try
            {
                // An inner join of revisions to their master rows gives one result per revision,
                // carrying its experiment's name. The query runs when the foreach enumerates it.
                var revisions = m_complianceEntity.ExperimentModifiedData.Join(m_complianceEntity.Experiment_Master,
                    md => md.ExperimentID,
                    m => m.ExperimentID,
                    (md, m) => new
                    {
                        ExperimentID = m.ExperimentID,
                        ExperimentName = m.ExperimentName,
                        UserName = md.UserName,
                        ExperimentDataID = md.ExperimentDataID,
                        ExpDateTime = md.ExpDateTime,
                        BaseExperimentDataID = md.BaseExperimentDataID,
                    });

                foreach (var results in revisions)
                {
                    // ExpDateTime is nullable. .Value throws InvalidOperationException for a
                    // revision without a date, and the catch passes that to the handler.
                    modifedDataSetCollection.Add(new ComplianceExperimentInfo()
                    {
                        ExperimentId = results.ExperimentID,
                        ExperimentName = results.ExperimentName,
                        Date = results.ExpDateTime.Value,
                        ExperimentDataId = results.ExperimentDataID,
                        DatabaseUserName = results.UserName,
                        BaseExperimentDataId = results.BaseExperimentDataID,
                    });
                }
            }
            catch (Exception exc)
            {
                // If the handler absorbs a connection failure, the method returns whatever was
                // added before it, possibly an empty collection.
                if (!HandleDBConnectionException(exc, false))
                {
                    Logger.Log(exc);
                    throw exc;
                }
            }

            return modifedDataSetCollection;
        }

        internal bool UpdatePassword(string userName, string newPassword)
        {
            try
            {
                if (IsConnectionBroken || !IsPrimaryConnectionAlive())
                {
                    RetryDatabaseConnection();
                }

                // An empty user name or password, or an unknown user below, gives false without
                // changing anything.
                if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(newPassword))
                {
                    return false;
                }

                var userDetail = m_complianceEntity.Users.Where(var => var.UserName == userName).FirstOrDefault();
                if (userDetail == null)
                    return false;

                // The stored value is the hash from m_passwordEncryptor, not the given text. The
                // set date and the application version are committed with it.
                userDetail.Password = m_passwordEncryptor.GetPasswordHashValue(newPassword);
                userDetail.PasswordSetDate = DateTime.Now;
                userDetail.ApplicationVersion = ApplicationConfigurations.GetVersion();

                m_complianceEntity.SaveChanges(System.Data.Objects.SaveOptions.AcceptAllChangesAfterSave);
            }
            catch (Exception exc)
            {
                if (!HandleDBConnectionException(exc, false))
                {
                    Logger.Log(exc);
                }
                // Any failure, a connection failure absorbed by the handler too, is reported as
                // false.
                return false;
            }

            return true;
        }

        internal object GetSystemLogs()
        {
            List<LogResult> modifedDataSetCollection =
                new List<LogResult>();

            try
            {
                if (IsConnectionBroken || !IsPrimaryConnectionAlive())
                {
                    RetryDatabaseConnection();
                }

                // The query builds the LogResult projection. UserFullName follows the Users
                // navigation property, so each entry shows the related user's full name.
                var logs = m_complianceEntity.SystemLog.Select(var => new LogResult
                {
                    Username = var.UserName,
                Description = var.Description,
                    Timestamp = (DateTime?)var.LogEntryTime,
                    UserFullName = var.Users.FullName
                });

                // AddRange enumerates the query, so it runs inside the try and database errors
                // reach the catch.
                modifedDataSetCollection.AddRange(logs);
            }
            catch (Exception exc)
            {
                if (!HandleDBConnectionException(exc, false))
                {
                    Logger.Log(exc);
                    throw exc;
                }
            }

            return modifedDataSetCollection;
        }

        internal bool WriteSystemLog(object userDetailsObj, string description)
        {
            UserDetails userDetails = userDetailsObj as UserDetails;

            try
            {
                if (IsConnectionBroken || !IsPrimaryConnectionAlive())
                {
                    RetryDatabaseConnection();
                }

                // Without a UserDetails nothing is written, but the method still returns true.
                if (userDetails != null)
                {
                    SystemLog systemLog = new SystemLog();
                    systemLog.Description = description;
                    systemLog.UserName = userDetails.UserName;
                    systemLog.LogEntryTime = DateTime.Now;
                    m_complianceEntity.AddToSystemLog(systemLog);
                    m_complianceEntity.SaveChanges(System.Data.Objects.SaveOptions.AcceptAllChangesAfterSave);
                }
            }
            catch (Exception exc)
            {
                if (!HandleDBConnectionException(exc, false))
                {
                    Logger.Log(exc);
                    throw exc;
                }
            }

            // True is also returned when the handler absorbed a connection failure and no log row
            // was written.
            return true;
        }

        internal string EncryptToBase64String(string inputString)
        {
            string encryptedString;

            // The input is encoded as UTF-8 bytes. The Base64 step below turns the encrypted bytes
            // into text that can be stored as a string.
            Stream inputStream = new MemoryStream(Encoding.UTF8.GetBytes(inputString));
            Stream outputStream = new MemoryStream();
            // Package encrypts inputStream into outputStream; both are passed by reference, so the cast
            // below assumes outputStream is still a MemoryStream afterwards.
            Package.Encrypt(ref inputStream, ref outputStream);
            encryptedString = Convert.ToBase64String(((MemoryStream)outputStream).ToArray());

            inputStream.Dispose();
            outputStream.Dispose();

            return encryptedString;
        }

        internal string DecryptFromBase64String(string inputString)
        {
            // This reverses EncryptToBase64String: Base64 decode, decrypt, then UTF-8 decode.
            // Convert.FromBase64String throws FormatException on input that is not valid Base64.
            Stream inputStream = new MemoryStream(Convert.FromBase64String(inputString));
            Stream outputStream = new MemoryStream();
            Package.Decrypt(ref inputStream, ref outputStream);
            // ToArray returns the whole buffer whatever the stream's position is after decryption.
            byte[] decryptedbytes = ((MemoryStream)outputStream).ToArray();

            inputStream.Dispose();
            outputStream.Dispose();

            return System.Text.Encoding.UTF8.GetString(decryptedbytes);
        }

        #endregion Internal Methods
    }
}
