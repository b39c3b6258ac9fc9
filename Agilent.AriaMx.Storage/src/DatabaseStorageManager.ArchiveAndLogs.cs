/*
 * Serves the audit, recent-experiment, HCP, instrument-data and archive queries, and creates
 * archive databases and moves experiments into them. The read methods share one pattern: reconnect
 * when the primary connection is broken, run a LINQ to Entities query on m_complianceEntity, and
 * on an exception let HandleDBConnectionException absorb it or else log and rethrow, so a handled
 * connection failure returns an empty or partly filled result instead of throwing.
 * ArchiveExperiments works on its own pair of contexts under a database lock, moving each
 * experiment in its own transaction and leaving log rows that the two transaction-log readers
 * return.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Objects;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using System.Xml;
using Agilent.AriaMx.Database;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Storage
{
    /// <summary>
    /// The audit, recent-experiment, HCP, archive and transaction-log queries that StorageManager
    /// hands on to the database manager.
    /// </summary>
    internal partial class DatabaseStorageManager
    {
        /// <summary>
        /// Gets the audit trail of every revision of an experiment. The time stamp of each entry is
        /// the date of its revision, which the audit trail module matches to its snapshots.
        /// </summary>
        /// <param name="experimentId">The experiment master id.</param>
        /// <returns>A list of LogResult.</returns>
        internal object GetExperimentAuditLogs(string experimentId)
        {
            // The list exists before the query runs, so a connection error that
            // HandleDBConnectionException absorbs still returns a list, possibly empty.
            List<LogResult> auditLogs = new List<LogResult>();
            // Reconnecting first means the query below runs on a live connection when the retry
            // succeeds.
            if (IsConnectionBroken || !IsPrimaryConnectionAlive())
            {
                RetryDatabaseConnection();
            }

            try
            {
                // The inner join keeps only audit entries tied to a revision of this experiment;
                // the users join is a left join through DefaultIfEmpty, so an entry whose user
                // name has no Users row is still returned. Entries come in audit Id order.
                var logs = from audit in m_complianceEntity.AuditTrail
                           join md in m_complianceEntity.ExperimentModifiedData on audit.ExperimentDataID equals md.ExperimentDataID
                           join user in m_complianceEntity.Users on audit.UserName equals user.UserName into users
                           from user in users.DefaultIfEmpty()
                           where md.ExperimentID == experimentId
                           orderby audit.Id
                           select new LogResult
                           {
                               Username = audit.UserName,
                               Description = audit.Description,
                               Timestamp = md.ExpDateTime,
                               UserFullName = user.FullName
                           };

                // AddRange enumerates the query, so the database call happens here, inside the
                // try.
                auditLogs.AddRange(logs);
            }
            catch (Exception ex)
            {
                // When HandleDBConnectionException returns true the exception is dropped and the
                // method goes on to return what it has gathered.
                if (!HandleDBConnectionException(ex))
                {
                    Logger.Log(ex);
                    throw;
                }
            }

            return auditLogs;
        }

        /// <summary>
        /// Gets every revision of the HRM calibration plate experiments.
        /// </summary>
        /// <returns>An ObservableCollection of ComplianceExperimentInfo.</returns>
        internal object GetHcpExperiments()
        {
            ObservableCollection<ComplianceExperimentInfo> hcpExperiments = new ObservableCollection<ComplianceExperimentInfo>();
            if (IsConnectionBroken || !IsPrimaryConnectionAlive())
            {
                RetryDatabaseConnection();
            }

            try
            {
                // The join yields one row per revision, not per experiment, so an HCP experiment
                // with three revisions gives three entries; only masters whose IsHCP equals true
                // are kept.
                var revisions = from md in m_complianceEntity.ExperimentModifiedData
                                join m in m_complianceEntity.Experiment_Master on md.ExperimentID equals m.ExperimentID
                                where m.IsHCP == true
                                select new { m.ExperimentID, m.ExperimentName, m.Status, md.ExperimentDataID, md.BaseExperimentDataID, md.ExpDateTime, md.UserName };

                // The query runs as this loop enumerates it.
                foreach (var revision in revisions)
                {
                    // Date reads ExpDateTime.Value, so a revision without a time throws
                    // InvalidOperationException, which goes to the catch below like any other
                    // error.
                    hcpExperiments.Add(new ComplianceExperimentInfo()
                    {
                        ExperimentId = revision.ExperimentID,
                        ExperimentName = revision.ExperimentName,
                        Status = (ExperimentStatus)revision.Status,
                        ExperimentDataId = revision.ExperimentDataID,
                        BaseExperimentDataId = revision.BaseExperimentDataID,
                        Date = revision.ExpDateTime.Value,
                        DatabaseUserName = revision.UserName
                    });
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

            return hcpExperiments;
        }

        /// <summary>
        /// Gets the recently used experiments of a user, the last used first.
        /// </summary>
        /// <param name="currentUserDetails">The UserDetails of the user.</param>
        /// <returns>A list of ComplianceExperimentInfo.</returns>
        internal object LoadRecentExperiments(object currentUserDetails)
        {
            List<ComplianceExperimentInfo> recentExperiments = new List<ComplianceExperimentInfo>();
            // A null or non-UserDetails argument returns an empty list without touching the
            // database.
            UserDetails userDetails = currentUserDetails as UserDetails;
            if (userDetails == null)
            {
                return recentExperiments;
            }

            if (IsConnectionBroken || !IsPrimaryConnectionAlive())
            {
                RetryDatabaseConnection();
            }

            try
            {
                // Each MRU entry is joined both to its master and to the exact revision it
                // recorded, newest access first; DatabaseUserName is taken from the revision,
                // while the MRU row supplies only the type and subtype.
                var recent = from mru in m_complianceEntity.MRUList
                             join m in m_complianceEntity.Experiment_Master on mru.ExperimentID equals m.ExperimentID
                             join md in m_complianceEntity.ExperimentModifiedData on mru.ExperimentDataID equals md.ExperimentDataID
                             where mru.UserName == userDetails.UserName
                             orderby mru.LastAccessedOn descending
                             select new { m.ExperimentID, m.ExperimentName, m.Status, md.ExperimentDataID, md.BaseExperimentDataID, md.ExpDateTime, md.UserName, mru.ExperimentType, mru.ExperimentSubType };

                foreach (var entry in recent)
                {
                    recentExperiments.Add(new ComplianceExperimentInfo()
                    {
                        ExperimentId = entry.ExperimentID,
                        ExperimentName = entry.ExperimentName,
                        Status = (ExperimentStatus)entry.Status,
                        ExperimentDataId = entry.ExperimentDataID,
                        BaseExperimentDataId = entry.BaseExperimentDataID,
                        Date = entry.ExpDateTime.Value,
                        DatabaseUserName = entry.UserName,
                        ExperimentType = entry.ExperimentType,
                        ExperimentSubtype = entry.ExperimentSubType
                    });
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

            return recentExperiments;
        }

        /// <summary>
        /// Gets the instrument data of an experiment revision from the experiment's non-modifiable
        /// data.
        /// </summary>
        /// <param name="experimentId">The experiment master id.</param>
        /// <param name="experimentDataId">The experiment data id.</param>
        /// <returns>The instrument data, or null.</returns>
        internal object LoadInstrumentDataBasedOnExperimentId(string experimentId, string experimentDataId)
        {
            if (IsConnectionBroken || !IsPrimaryConnectionAlive())
            {
                RetryDatabaseConnection();
            }

            try
            {
                // NonModifiableData lives on the master row, so every revision of an experiment
                // yields the same bytes; the revision id only has to belong to that experiment for
                // a row to match, and FirstOrDefault gives null when none does.
                byte[] nonModifiableData = (from md in m_complianceEntity.ExperimentModifiedData
                                            join m in m_complianceEntity.Experiment_Master on md.ExperimentID equals m.ExperimentID
                                            where m.ExperimentID == experimentId && md.ExperimentDataID == experimentDataId
                                            select m.NonModifiableData).FirstOrDefault();
                if (nonModifiableData != null)
                {
                    // DecryptDataToXml turns the stored bytes into an XmlDocument; a document with
                    // no child nodes gives null below.
                    XmlDocument nonModifiableXml = DecryptDataToXml(nonModifiableData);
                    if (nonModifiableXml.HasChildNodes)
                    {
                        // The INSTRUMENT_DATA node is looked up under the document's first child
                        // node and handed to LoadInstrumentData.
                        return LoadInstrumentData(nonModifiableXml.ChildNodes[0].SelectSingleNode(INSTRUMENT_DATA), true);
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

            // Reached when no row matches, the data is null, the document is empty, or a
            // connection error was absorbed.
            return null;
        }

        /// <summary>
        /// Creates an archive database on the server from the archive model, and marks it with the
        /// archive database type and schema version that IsArchiveDatabase looks for.
        /// </summary>
        /// <param name="serverName">Name of the SQL server.</param>
        /// <param name="userName">The SQL user name.</param>
        /// <param name="password">The SQL password.</param>
        /// <param name="databaseName">Name of the new database.</param>
        /// <param name="spRetVal">0 when the database was created, 1 when it exists already.</param>
        /// <param name="databasePath">The path of the data file of the database.</param>
        /// <returns>True when the database was created.</returns>
        internal bool CreateArchiveDatabase(string serverName, string userName, string password, string databaseName, ref int spRetVal, out string databasePath)
        {
            // The out value must be set before the early return below.
            databasePath = string.Empty;
            using (ArchiveEntities archiveEntities = new ArchiveEntities(CreateArchiveEntityConnection(serverName, userName, password, databaseName)))
            {
                // An existing database is left untouched and reported with spRetVal 1 and false.
                if (archiveEntities.DatabaseExists())
                {
                    spRetVal = 1;
                    return false;
                }

                // CreateDatabase builds the database and its schema from the archive entity model;
                // the using closes this context before the plain SQL connection opens.
                archiveEntities.CreateDatabase();
            }

            // InitialCatalog points at the new database, so the extended properties below are
            // added to it and not to the server default.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                DataSource = serverName,
                InitialCatalog = databaseName,
                UserID = userName,
                Password = password
            };
            using (SqlConnection sqlCon = new SqlConnection(builder.ToString()))
            {
                sqlCon.Open();
                // Called with only a name and a value, sp_addextendedproperty sets a
                // database-level property, which is the marker IsArchiveDatabase looks for.
                AddExtendedProperty(sqlCon, EXTENDED_PROP_DB_KEY, EXTD_PROP_ARCHIVE_DB_VALUE);
                AddExtendedProperty(sqlCon, EXTENDED_PROP_SCHEMAVERSION_KEY, r_archiveSchemaVersion);
                // In sys.database_files type 0 is the rows data file; ExecuteScalar returns the
                // first row's first column, and Convert.ToString turns a null result into an empty
                // string.
                using (SqlCommand command = new SqlCommand("SELECT physical_name FROM sys.database_files WHERE type = @type", sqlCon))
                {
                    command.Parameters.AddWithValue("@type", 0);
                    databasePath = Convert.ToString(command.ExecuteScalar());
                }
            }

            // spRetVal becomes 0 only after both steps succeed; an exception after CreateDatabase
            // propagates with spRetVal unchanged and databasePath empty.
            spRetVal = 0;
            return true;
        }

        /// <summary>
        /// Adds a database extended property through sys.sp_addextendedproperty.
        /// </summary>
        /// <param name="sqlCon">An open connection to the database.</param>
        /// <param name="name">The property name.</param>
        /// <param name="value">The property value.</param>
        private void AddExtendedProperty(SqlConnection sqlCon, string name, string value)
        {
            // Runs on the caller's open connection without a transaction, so each property is
            // committed on its own.
            using (SqlCommand command = new SqlCommand("sys.sp_addextendedproperty", sqlCon))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@name", name);
                command.Parameters.AddWithValue("@value", value);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Moves experiments from the primary database to an archive database, the counterpart of
        /// RestoreExperiments: each experiment moves in its own transaction, a missing experiment is
        /// reported as failed, and the primary database keeps an ArchivedExperiment entry for each
        /// archived experiment.
        /// </summary>
        /// <param name="experimentList">The ComplianceExperimentInfo of the experiments.</param>
        /// <param name="server">The archive SQL server.</param>
        /// <param name="sqlUsername">The archive SQL user name.</param>
        /// <param name="password">The archive SQL password.</param>
        /// <param name="database">The archive database.</param>
        /// <param name="userDetails">The user logged in.</param>
        /// <returns>An ArchivalOperationResult.</returns>
        internal object ArchiveExperiments(object experimentList, string server, string sqlUsername, string password, string database, object userDetails)
        {
            UserDetails loginDetails = userDetails as UserDetails;
            int processedExperimentCount = 0;
            IEnumerable<ComplianceExperimentInfo> selectedExperimentList = experimentList as IEnumerable<ComplianceExperimentInfo>;
            List<KeyValuePair<string, string>> failedExperimentsList = new List<KeyValuePair<string, string>>();

            // These contexts belong to this method alone, not to m_complianceEntity, and are
            // disposed in the finally block.
            ArchiveEntities archiveEntities = new ArchiveEntities(CreateArchiveEntityConnection(server, sqlUsername, password, database));
            ComplianceEntity complianceEntities = new ComplianceEntity(CreatePrimaryEntityConnection(m_primaryDbServerName,
                m_primaryDbUsername, m_primaryDbPassword, m_primaryDbName));

            string currentLockOwner;
            bool currentLockOperation;
            // When the lock is not granted, currentLockOwner and currentLockOperation describe who
            // holds it and no experiment is moved; the result carries that lock information back.
            bool lockResult = AcquireDatabaseLock(server, sqlUsername, password, database, loginDetails, selectedExperimentList.Count(), ARCHIVE_OPERATION, out currentLockOwner, out currentLockOperation);

            try
            {
                // Opening the connections by hand keeps them open across every SaveChanges call,
                // so each one can be enlisted in the per-experiment transaction below.
                archiveEntities.Connection.Open();
                complianceEntities.Connection.Open();

                if (lockResult)
                {
                    var transactionOptions = new TransactionOptions() { IsolationLevel = System.Transactions.IsolationLevel.Serializable };
                    foreach (var item in selectedExperimentList)
                    {
                        // RequiresNew gives every experiment its own serializable transaction
                        // across both databases, so a failure rolls back only that experiment and
                        // earlier ones stay committed.
                        using (var archiveScope = new TransactionScope(TransactionScopeOption.RequiresNew, transactionOptions))
                        {
                            var transactionCommitted = false;
                            try
                            {
                                // The connections were opened before this scope existed, so they
                                // are not enlisted automatically and must join Transaction.Current
                                // explicitly.
                                complianceEntities.Connection.EnlistTransaction(Transaction.Current);
                                archiveEntities.Connection.EnlistTransaction(Transaction.Current);

                                string experimentId = item.ExperimentId;
                                var experiment = complianceEntities.Experiment_Master.Where(ex => ex.ExperimentID == experimentId).SingleOrDefault();
                                // A missing experiment is recorded as failed; the scope is never
                                // completed, so nothing for it is committed, yet it still counts
                                // as processed.
                                if (experiment == null)
                                {
                                    failedExperimentsList.Add(new KeyValuePair<string, string>(item.ExperimentName, LocalizationManager.ExperimentNotFound));
                                }
                                else
                                {
                                    archiveEntities.AddToArchiveExperiment_Master(new ArchiveExperiment_Master()
                                    {
                                        ExperimentID = experiment.ExperimentID,
                                        ExperimentName = experiment.ExperimentName,
                                        CreationDateTime = experiment.CreationDateTime,
                                        UserName = experiment.UserName,
                                        Status = experiment.Status,
                                        NonModifiableData = experiment.NonModifiableData,
                                        IsHCP = experiment.IsHCP
                                    });

                                    // Each revision list is read fully with ToList before the
                                    // nested audit and MRU queries and deletions run, so no query
                                    // reader is still open while they execute.
                                    foreach (var modifiedData in complianceEntities.ExperimentModifiedData.Where(md => md.ExperimentID == experimentId).ToList())
                                    {
                                        archiveEntities.AddToArchiveExperimentModifiedData(new ArchiveExperimentModifiedData()
                                        {
                                            ExperimentID = modifiedData.ExperimentID,
                                            ExperimentDataID = modifiedData.ExperimentDataID,
                                            BaseExperimentDataID = modifiedData.BaseExperimentDataID,
                                            ExpDateTime = modifiedData.ExpDateTime,
                                            UserName = modifiedData.UserName,
                                            Data = modifiedData.Data
                                        });

                                        string experimentDataId = modifiedData.ExperimentDataID;
                                        // Audit entries are copied with their revision id, user
                                        // and description, then deleted from the primary database.
                                        foreach (var auditTrail in complianceEntities.AuditTrail.Where(audit => audit.ExperimentDataID == experimentDataId).ToList())
                                        {
                                            archiveEntities.AddToArchiveAuditTrail(new ArchiveAuditTrail()
                                            {
                                                ExperimentDataID = auditTrail.ExperimentDataID,
                                                UserName = auditTrail.UserName,
                                                Description = auditTrail.Description
                                            });
                                            complianceEntities.AuditTrail.DeleteObject(auditTrail);
                                        }

                                        // MRU entries for the revision are deleted and not copied,
                                        // so the experiment drops out of every user's recent list.
                                        foreach (var mru in complianceEntities.MRUList.Where(mru => mru.ExperimentDataID == experimentDataId).ToList())
                                        {
                                            complianceEntities.MRUList.DeleteObject(mru);
                                        }

                                        // The revision row is deleted after the audit and MRU rows
                                        // that refer to it.
                                        complianceEntities.ExperimentModifiedData.DeleteObject(modifiedData);
                                    }

                                    // This archive-side row is what
                                    // GetAllArchiveDatabaseTransactionLogs returns, with its Type
                                    // read back as IsArchived.
                                    archiveEntities.AddToTransactions(new Transactions()
                                    {
                                        ExperimentID = experiment.ExperimentID,
                                        ExperimentName = experiment.ExperimentName,
                                        UserName = loginDetails.UserName,
                                        Type = ARCHIVE_OPERATION,
                                        TransactionDateTime = DateTime.Now,
                                        DatabaseName = m_primaryDbName
                                    });

                                    // This primary-side row is what
                                    // GetAllPrimaryDatabaseTransactionLogs returns.
                                    complianceEntities.AddToArchivedExperiment(new ArchivedExperiment()
                                    {
                                        ExperimentID = experiment.ExperimentID,
                                        ExperimentName = experiment.ExperimentName,
                                        UserName = loginDetails.UserName,
                                        ArchivalDateTime = DateTime.Now,
                                        ArchivedDBName = database
                                    });

                                    // The master row goes last of the deletes; the first rows of
                                    // both lock tables get a new LastAccess for every experiment
                                    // moved.
                                    complianceEntities.Experiment_Master.DeleteObject(experiment);
                                    complianceEntities.PrimaryLock.First().LastAccess = DateTime.Now;
                                    archiveEntities.ArchiveLock.First().LastAccess = DateTime.Now;

                                    // DetectChangesBeforeSave saves without accepting changes, so
                                    // the contexts keep them pending until the transaction
                                    // commits; the archive is written before the primary.
                                    archiveEntities.SaveChanges(SaveOptions.DetectChangesBeforeSave);
                                    complianceEntities.SaveChanges(SaveOptions.DetectChangesBeforeSave);
                                    archiveScope.Complete();
                                    transactionCommitted = true;
                                }
                            }
                            catch (DataException exception)
                            {
                                // Only DataException, which EntityException and UpdateException
                                // derive from, is handled per experiment; disposing the
                                // uncompleted scope rolls this experiment back and the loop goes
                                // on.
                                archiveScope.Dispose();
                                Logger.Log(exception);
                                failedExperimentsList.Add(new KeyValuePair<string, string>(item.ExperimentName, LocalizationManager.DatabaseOperationError));
                            }

                            if (transactionCommitted)
                            {
                                // Changes are accepted in the contexts only once the scope was
                                // completed.
                                archiveEntities.AcceptAllChanges();
                                complianceEntities.AcceptAllChanges();
                            }

                            // Counts every experiment attempted, whether it moved, was not found
                            // or failed.
                            processedExperimentCount++;
                        }
                    }

                    // The success count is selected minus failed: with 5 selected and 2 failed the
                    // message receives 3 and 5.
                    WriteSystemLog(loginDetails, string.Format(LocalizationManager.ArchivalCompleteMessage,
                        selectedExperimentList.Count() - failedExperimentsList.Count, selectedExperimentList.Count()));
                    foreach (var experiment in failedExperimentsList)
                    {
                        WriteSystemLog(loginDetails, LocalizationManager.ListOfArchiveFailedLogMessage + " " + experiment.Key + " " +
                            string.Format(LocalizationManager.FailedReason, experiment.Value));
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
                // Any other exception ends the loop and is wrapped with the failures and count
                // gathered so far, so the caller still learns how far the archive got.
                throw new DatabaseStorageException(exception.Message, exception)
                {
                    StorageExceptionData = new ArchivalOperationResult()
                    {
                        FailedExperiments = failedExperimentsList,
                        ProcessedExperimentCount = processedExperimentCount
                    }
                };
            }
            finally
            {
                // The lock is released only when it was acquired, and the contexts are disposed on
                // every path, which also closes the connections opened above.
                if (lockResult)
                {
                    ReleaseDatabaseLock(server, sqlUsername, password, database);
                }

                archiveEntities.Dispose();
                complianceEntities.Dispose();
            }

            // When the lock was refused this returns a count of 0 and no failures, together with
            // the lock owner and operation.
            return new ArchivalOperationResult()
            {
                IsDatabaseLockAcquired = lockResult,
                CurrentLockOwner = currentLockOwner,
                CurrentLockOperation = currentLockOperation,
                FailedExperiments = failedExperimentsList,
                ProcessedExperimentCount = processedExperimentCount
            };
        }

        /// <summary>
        /// Gets the experiments archived out of the primary database.
        /// </summary>
        /// <returns>A list of PrimaryTransactionLog.</returns>
        internal object GetAllPrimaryDatabaseTransactionLogs()
        {
            List<PrimaryTransactionLog> transactionLogs = new List<PrimaryTransactionLog>();
            if (IsConnectionBroken || !IsPrimaryConnectionAlive())
            {
                RetryDatabaseConnection();
            }

            try
            {
                // Newest archival first; a missing ArchivalDateTime becomes DateTime.MinValue
                // through GetValueOrDefault.
                foreach (var archived in m_complianceEntity.ArchivedExperiment.OrderByDescending(archived => archived.ArchivalDateTime))
                {
                    transactionLogs.Add(new PrimaryTransactionLog()
                    {
                        ExperimentId = archived.ExperimentID,
                        ExperimentName = archived.ExperimentName,
                        UserName = archived.UserName,
                        ArchiveDatabaseName = archived.ArchivedDBName,
                        ArchiveDateTime = archived.ArchivalDateTime.GetValueOrDefault()
                    });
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

            return transactionLogs;
        }

        /// <summary>
        /// Gets the archive and restore transactions recorded in an archive database.
        /// </summary>
        /// <param name="server">The archive SQL server.</param>
        /// <param name="dbUsername">The archive SQL user name.</param>
        /// <param name="dbpassword">The archive SQL password.</param>
        /// <param name="database">The archive database.</param>
        /// <returns>A list of ArchiveTransactionLog.</returns>
        internal object GetAllArchiveDatabaseTransactionLogs(string server, string dbUsername, string dbpassword, string database)
        {
            List<ArchiveTransactionLog> transactionLogs = new List<ArchiveTransactionLog>();
            // Opens m_archiveEntities for the given archive database; unlike the primary readers,
            // any error here is logged and rethrown, and the finally always closes the connection.
            EstablishArchiveDatabaseConnection(server, dbUsername, dbpassword, database);
            try
            {
                // Newest transaction first; the Type written by ArchiveExperiments comes back as
                // IsArchived, and a null Type or time reads as its default value.
                foreach (var transaction in m_archiveEntities.Transactions.OrderByDescending(transaction => transaction.TransactionDateTime))
                {
                    transactionLogs.Add(new ArchiveTransactionLog()
                    {
                        ExperimentId = transaction.ExperimentID,
                        ExperimentName = transaction.ExperimentName,
                        UserName = transaction.UserName,
                        DatabaseName = transaction.DatabaseName,
                        TransactionDateTime = transaction.TransactionDateTime.GetValueOrDefault(),
                        IsArchived = transaction.Type.GetValueOrDefault()
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                throw;
            }
            finally
            {
                CloseArchiveDatabaseConnection();
            }

            return transactionLogs;
        }
    }
}
