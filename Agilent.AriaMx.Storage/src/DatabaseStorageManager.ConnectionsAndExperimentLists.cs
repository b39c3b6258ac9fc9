/*
 * Builds Entity Framework connections to a primary compliance database and an archive database. It
 * also encrypts and decrypts XML through m_package, keeps a per-user list of recently used
 * experiments, and reads experiment summaries from either database. Each data method first checks
 * the primary connection through IsConnectionBroken and IsPrimaryConnectionAlive, retries it if
 * needed, and then queries m_complianceEntity or m_archiveEntities. Failures are passed to
 * HandleDBConnectionException, and only those it does not handle are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Data.Objects;
using System.Data.EntityClient;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Database;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Storage
{
    internal partial class DatabaseStorageManager
    {
        #region Private Members
        /// <summary>
        /// Nests a SQL Server connection string inside an EntityClient string whose metadata names
        /// the embedded ComplianceDataModel conceptual, storage and mapping resources. SQL
        /// authentication is used with the given user and password. The EntityConnection is
        /// returned unopened, so the caller opens and disposes it.
        /// </summary>
        private EntityConnection CreatePrimaryEntityConnection(string serverName, string userName, string password, string databaseName)
        {
            EntityConnectionStringBuilder esb = new EntityConnectionStringBuilder();
            esb.Metadata = "res://*/ComplianceDataModel.csdl|res://*/ComplianceDataModel.ssdl|res://*/ComplianceDataModel.msl";
            esb.Provider = "System.Data.SqlClient";

            SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder();
            connectionString.DataSource = serverName;
            connectionString.InitialCatalog = databaseName;
            // PersistSecurityInfo set to true keeps the password readable in the connection string
            // after the connection opens.
            connectionString.PersistSecurityInfo = true;
            connectionString.UserID = userName;
            connectionString.Password = password;
            // MARS lets several readers stay open on one connection at once, so one query can run
            // while another result is still being enumerated.
            connectionString.MultipleActiveResultSets = true;

            esb.ProviderConnectionString = connectionString.ToString();

            return new EntityConnection(esb.ToString());
        }
        /// <summary>
        /// Same construction as the primary connection, but the metadata points at the
        /// ArchiveDataModel resources, so the connection maps to the archive schema.
        /// </summary>
        private EntityConnection CreateArchiveEntityConnection(string serverName, string userName, string password, string databaseName)
        {
            EntityConnectionStringBuilder esb = new EntityConnectionStringBuilder();
            esb.Metadata = "res://*/ArchiveDataModel.csdl|res://*/ArchiveDataModel.ssdl|res://*/ArchiveDataModel.msl";
            esb.Provider = "System.Data.SqlClient";

            SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder();
            connectionString.DataSource = serverName;
            connectionString.InitialCatalog = databaseName;
            connectionString.PersistSecurityInfo = true;
            connectionString.UserID = userName;
            connectionString.Password = password;
            connectionString.MultipleActiveResultSets = true;

            esb.ProviderConnectionString = connectionString.ToString();

            return new EntityConnection(esb.ToString());
        }
        /// <summary>
        /// Copies the bytes into a seekable stream and lets m_package decrypt them into a second
        /// stream. The output is parsed as XML only if decryption produced any bytes. When the
        /// output is empty, the returned XmlDocument has no root element.
        /// </summary>
        private XmlDocument DecryptDataToXml(byte[] data)
        {
            XmlDocument outputXml = new XmlDocument();
            try
            {
                using (MemoryStream memInStream = new MemoryStream())
                {
                    memInStream.Write(data, 0, data.Length);
                    // Write leaves the position at the end, so without this rewind the decryptor
                    // would read nothing.
                    memInStream.Position = 0;
                    using (MemoryStream memOutStream = new MemoryStream())
                    {
                        Stream inputstreamStream = memInStream;
                        Stream outputStream = memOutStream;
                        m_package.Decrypt(ref inputstreamStream, ref outputStream);
                        memInStream.Flush();
                        if (memOutStream.Length > 0)
                        {
                            // Rewinds the decrypted output so Load parses it from its first byte.
                            memOutStream.Position = 0;
                            outputXml.Load(memOutStream);
                            memOutStream.Flush();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return outputXml;
        }
        /// <summary>
        /// Serializes the document into memory, encrypts it through m_package and returns the
        /// ciphertext bytes. Returns null when encryption writes no output.
        /// </summary>
        private byte[] EncryptXmltoByteData(XmlDocument inputXml)
        {
            byte[] encryptedArray = null;
            try
            {
                using (MemoryStream memInStream = new MemoryStream())
                {
                    using (MemoryStream memOutStream = new MemoryStream())
                    {
                        inputXml.Save(memInStream);
                        // Save leaves the stream positioned after the XML, so it is rewound before
                        // the encryptor reads it.
                        memInStream.Position = 0;

                        Stream inputstreamStream = memInStream;
                        Stream outputStream = memOutStream;

                        m_package.Encrypt(ref inputstreamStream, ref outputStream);
                        memInStream.Flush();
                        if (memOutStream.Length > 0)
                        {
                            memOutStream.Position = 0;
                            // ToArray copies the whole buffer whatever the position, so the rewind
                            // above does not affect the result.
                            encryptedArray = memOutStream.ToArray();
                            memOutStream.Flush();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return encryptedArray;
        }


        #endregion        

        #region Internals
        /// <summary>
        /// Records that a user opened an experiment. A non-UserDetails user is ignored. If the
        /// (experiment, data id, user) entry already exists, only its timestamp and type are
        /// refreshed. Otherwise the user's oldest entries are trimmed to make room, and a new entry
        /// is added only if the experiment exists in Experiment_Master.
        /// </summary>
        internal void SaveRecentExperiment(string experimentId, string experimentDataId, object protocolObj, object currentUserDetails, bool supressErrorEvent)
        {
            var userDetails = currentUserDetails as UserDetails;

            if (userDetails == null)
                return;

            if (IsConnectionBroken || IsPrimaryConnectionAlive() == false)
            {
                RetryDatabaseConnection();
            }

            try
            {
                // An entry is matched on all three keys, so the same experiment with a different
                // data id gets its own entry.
                var MRUListDetails = m_complianceEntity.MRUList.Where(exp => exp.ExperimentID == experimentId && exp.ExperimentDataID == experimentDataId && exp.UserName == userDetails.UserName).FirstOrDefault();
                var currentProtocol = protocolObj as ProtocolInfo;
                ExperimentFileInfo expFileInfo = null;

                if (currentProtocol != null)
                {
                    // Only Protocol is set here; the type and subtype copied below are read back
                    // from this object.
                    expFileInfo = new ExperimentFileInfo();
                    expFileInfo.Protocol = currentProtocol.CurrentProtocolType;
                }

                if (MRUListDetails != null)
                {
                    if (expFileInfo != null)
                    {
                        // A null experiment type is stored as an empty string, while the subtype
                        // is copied unchanged.
                        MRUListDetails.ExperimentType = expFileInfo.ExperimentType != null ? expFileInfo.ExperimentType : string.Empty;
                        MRUListDetails.ExperimentSubType = expFileInfo.ExperimentSubtype;
                    }
                    MRUListDetails.LastAccessedOn = DateTime.Now;
                    m_complianceEntity.SaveChanges(SaveOptions.AcceptAllChangesAfterSave);
                    // Returning here stops a refreshed entry from being duplicated or from
                    // triggering a trim.
                    return;
                }

                // Ordered oldest first, so Take below selects the least recently accessed entries.
                var MRUListCount = m_complianceEntity.MRUList.Where(exp => exp.UserName == userDetails.UserName).OrderBy(exp => exp.LastAccessedOn);
                if (MRUListCount != null && MRUListCount.Count() >= r_maxFiles)
                {
                    // Deletes enough entries to leave room for one more. Example: with r_maxFiles
                    // at 10 and 12 entries, Take(3) removes the three oldest and leaves 9, and the
                    // new entry brings the count back to 10.
                    var file = MRUListCount.Take(MRUListCount.Count() - r_maxFiles + 1);
                    if (file != null)
                    {
                        foreach (var delExp in file.ToList())
                        {
                            m_complianceEntity.MRUList.DeleteObject(delExp);
                        }
                        m_complianceEntity.SaveChanges(SaveOptions.AcceptAllChangesAfterSave);
                    }
                }

                // Add to the MRU list
                if (!m_complianceEntity.Experiment_Master.Any(exp => exp.ExperimentID == experimentId))
                    return;

                // Reached only when the experiment exists in Experiment_Master. Trim deletions
                // saved above stay committed even when that check returns early.
                MRUList mruFile = new MRUList();

                mruFile.ExperimentID = experimentId;;
                mruFile.ExperimentDataID = experimentDataId;
                mruFile.UserName = userDetails.UserName;
                mruFile.LastAccessedOn = DateTime.Now;

                if (expFileInfo != null)
                {
                    mruFile.ExperimentType = expFileInfo.ExperimentType != null ? expFileInfo.ExperimentType : string.Empty;
                    mruFile.ExperimentSubType = expFileInfo.ExperimentSubtype;
                }

                m_complianceEntity.MRUList.AddObject(mruFile);
                m_complianceEntity.SaveChanges(SaveOptions.AcceptAllChangesAfterSave);
            }
            catch (Exception e)
            {
                // When the handler does not claim the exception, it is logged and either wrapped
                // or rethrown.
                if (!HandleDBConnectionException(e, supressErrorEvent))
                {
                    Logger.Log(e);

                    // Because && binds tighter than ||, an inner EntityCommandExecutionException
                    // is wrapped whatever supressErrorEvent is, while an inner SqlException is
                    // wrapped only when supressErrorEvent is true.
                    if (supressErrorEvent && e.InnerException is SqlException || e.InnerException is EntityCommandExecutionException)
                    {
                        throw new DatabaseStorageException(LocalizationManager.GetLocalizedString("FailedOperation"));
                    }
                    else
                    {
                        throw e;
                    }
                }
                else if (supressErrorEvent)
                {
                    // A handled connection error is turned into a connection-failed exception only
                    // when supressErrorEvent is set; otherwise it is swallowed and the method
                    // returns normally.
                    Logger.Log(e);

                    throw new DatabaseStorageException(LocalizationManager.DatabaseConnectionFailed);
                }
            }
        }
        /// <summary>
        /// Group-joins each master row with its modified-data rows and takes the latest ExpDateTime
        /// as the experiment's date. The list is returned typed as object.
        /// </summary>
        public object GetAllExperimentMasterInformationFromDatabase()
        {
            List<ComplianceExperimentInfo> experimentsList = new List<ComplianceExperimentInfo>();
            if (IsConnectionBroken || IsPrimaryConnectionAlive() == false)
            {
                RetryDatabaseConnection();
            }
            try
            {
                var files = (from m in m_complianceEntity.Experiment_Master
                             join md in m_complianceEntity.ExperimentModifiedData on m.ExperimentID equals md.ExperimentID into modifiedData
                             select new ComplianceExperimentInfo()
                             {
                                 ExperimentId = m.ExperimentID,
                                 ExperimentName = m.ExperimentName,
                                 Status = (ExperimentStatus)m.Status,
                                 Date = (DateTime)modifiedData.Max(x => x.ExpDateTime)
                             });

                // AddRange enumerates the query, so the database round trip runs here inside the
                // try.
                experimentsList.AddRange(files);
            }
            catch (Exception e)
            {
                // When the handler claims the exception, it is swallowed and the caller gets
                // whatever was added before the failure, possibly an empty list.
                if (!HandleDBConnectionException(e, false))
                {
                    Logger.Log(e);
                    throw e;
                }
            }
            return experimentsList;

        }
        /// <summary>
        /// Same projection as the primary listing, but run against archive entities opened with the
        /// given credentials. The primary connection is still checked and retried first.
        /// </summary>
        public object GetArchivedExperimentList(string server, string sqlUsername, string password, string database)
        {
            List<ComplianceExperimentInfo> experimentsList = new List<ComplianceExperimentInfo>();
            if (IsConnectionBroken || IsPrimaryConnectionAlive() == false)
            {
                RetryDatabaseConnection();
            }

            // Called outside the try, so if opening the archive fails, the finally block that
            // closes it does not run.
            EstablishArchiveDatabaseConnection(server, sqlUsername, password, database);
            try
            {
                var files = (from m in m_archiveEntities.ArchiveExperiment_Master
                             join md in m_archiveEntities.ArchiveExperimentModifiedData on m.ExperimentID equals md.ExperimentID into modifiedData
                             select new ComplianceExperimentInfo()
                             {
                                 ExperimentId = m.ExperimentID,
                                 ExperimentName = m.ExperimentName,
                                 Status = (ExperimentStatus)m.Status,
                                 Date = (DateTime)modifiedData.Max(x => x.ExpDateTime)
                             });

                experimentsList.AddRange(files);
            }
            catch (Exception e)
            {
                Logger.Log(e);
                // Rethrows with the original stack trace. Unlike the primary listing, no exception
                // is filtered here.
                throw;
            }
            finally
            {
                // Runs on both success and failure, so the archive connection is released once the
                // list is built or the query throws.
                CloseArchiveDatabaseConnection();
            }

            return experimentsList;
        }
        #endregion


    }

}
