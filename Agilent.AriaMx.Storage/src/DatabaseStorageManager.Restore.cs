/*
 * Moves selected experiments from a source archive database back into the primary compliance
 * database, one experiment at a time. RestoreExperiments takes a lock on the source database and
 * opens an Entity Framework context on each database. For every experiment it runs a separate
 * serializable transaction that copies the master row, the modified-data rows and their audit
 * trail into the primary database, deletes the same rows from the source, and records a restore
 * transaction there. Single-experiment failures are collected with a reason while the loop goes
 * on, and DiscardPendingChanges clears what a rolled-back experiment left tracked in the shared
 * contexts; the lock and both contexts are released in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Data;
using System.Data.Objects;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Database;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Storage
{
    internal partial class DatabaseStorageManager
    {
        /// <summary>
        /// method to restore experiments from source database to primary database without overriding the lock on primary database
        /// </summary>
        /// <param name="experimentList">list of object with experiment details</param>
        /// <param name="server">source sql server</param>
        /// <param name="sqlUsername">username for source sql login</param>
        /// <param name="password">password for source sql login</param>
        /// <param name="database">source database</param>
        /// <param name="userDetails">User Logged in Details</param>
        /// <returns>ArchivalOperationResult object with process completion results</returns>
        internal object RestoreExperiments(object experimentList, string server, string sqlUsername, string password,
            string database, object userDetails)
        {
            // The as-cast gives null for any other type; loginDetails must be a UserDetails
            // because its UserName is read for every restored experiment.
            UserDetails loginDetails = userDetails as UserDetails;
            int processedExperimentCount = 0;
            bool autoRenameRestore;
            // A missing setting falls back to "false", and TryParse leaves autoRenameRestore false
            // for any text it cannot parse, so renaming on a name clash is off unless the setting
            // reads true.
            string autoRenameSetting = AriaMxConfigurationManager.Current.GetAppSetting("AutoRenameRestore") ?? "false";
            bool.TryParse(autoRenameSetting, out autoRenameRestore);
            // Counts experiments restored under a generated name; it is reported in the user log
            // after the loop.
            int restoreRename = 0;
            // Count is called on this list before the try block, so experimentList must be an
            // IEnumerable of ComplianceExperimentInfo.
            IEnumerable<ComplianceExperimentInfo> selectedExperimentList = experimentList as IEnumerable<ComplianceExperimentInfo>;
            // Pairs of experiment name and localized reason, filled on name clash, not-found and
            // database errors, then logged and returned to the caller.
            List<KeyValuePair<string, string>> failedExperimentsList = new List<KeyValuePair<string, string>>();


            // The archive context points at the source database given by the caller and the
            // compliance context at the primary database from this manager's fields; both are
            // shared by every iteration of the loop below.
            ArchiveEntities archiveEntities = new ArchiveEntities(CreateArchiveEntityConnection(server, sqlUsername, password, database));
            ComplianceEntity complianceEntities = new ComplianceEntity(CreatePrimaryEntityConnection(m_primaryDbServerName,
                m_primaryDbUsername, m_primaryDbPassword, m_primaryDbName));

            bool lockResult;
            string currentLockOwner;
            bool currentLockOperation;

            // The lock is taken on the source database with the experiment count and the restore
            // operation type; when it is refused, the out values tell who holds it and for which
            // operation.
            lockResult = AcquireDatabaseLock(server, sqlUsername, password, database, loginDetails, selectedExperimentList.Count(), RESTORE_OPERATION, out currentLockOwner, out currentLockOperation);

            try
            {
                // Connections are opened once so they stay open across all per-experiment
                // transactions and can be enlisted into each one; the finally block closes them
                // even on the early return below.
                archiveEntities.Connection.Open();
                complianceEntities.Connection.Open();

                if (!lockResult)
                {
                    // When the lock is refused nothing is restored; the finally block still runs
                    // but skips ReleaseDatabaseLock because lockResult is false.
                    return new ArchivalOperationResult()
                    {
                        IsDatabaseLockAcquired = lockResult,
                        CurrentLockOwner = currentLockOwner,
                        CurrentLockOperation = currentLockOperation,
                        FailedExperiments = failedExperimentsList
                    };
                }
                else
                {
                    // Serializable isolation keeps the rows read from both databases stable until
                    // that experiment's copy and delete are committed.
                    var transactionOptions = new TransactionOptions() { IsolationLevel = System.Transactions.IsolationLevel.Serializable };
                        // For optimizing processing time, lock has been acquired outside the iterations
                        foreach (var item in selectedExperimentList)
                        {
                            // The transaction is placed inside the foreach loop so that if there is exception in processing any experiment,
                            // all changes of the experiment is rollback'ed and the loop continues with the next experiment.
                            using (var restoreScope = new TransactionScope(TransactionScopeOption.RequiresNew, transactionOptions))
                            {
                                // Set only after Complete; it decides whether the contexts accept
                                // their saved changes once the scope ends.
                                var transactionCommitted = false;

                                try
                                {
                                    // The connections were opened outside any scope, so they must
                                    // be enlisted explicitly in each new RequiresNew transaction
                                    // for their saves to commit or roll back with it.
                                    complianceEntities.Connection.EnlistTransaction(Transaction.Current);

                                    archiveEntities.Connection.EnlistTransaction(Transaction.Current);

                                    // Attempt to load the experiment Master part
                                    var archiveExperiment = archiveEntities.ArchiveExperiment_Master.Where(ex =>
                                        ex.ExperimentID.Equals(item.ExperimentId)).SingleOrDefault();
                                    IQueryable<ArchiveExperimentModifiedData> archiveModifiableData = null;
                                    IQueryable<ArchiveAuditTrail> archiveAuditTrail = null;

                                    // If the experiment Master part can be loaded
                                    if (archiveExperiment != null)
                                    {
                                        // Names are compared against the primary database; a clash
                                        // leads either to a generated name or to skipping the
                                        // experiment.
                                        var experimentWithSameNamePresent =
                                            complianceEntities.Experiment_Master.Any(m =>
                                                m.ExperimentName.Equals(archiveExperiment.ExperimentName));

                                        string experimentName = archiveExperiment.ExperimentName;

                                        if (experimentWithSameNamePresent)
                                        {
                                            if (autoRenameRestore)
                                            {
                                                // The experiment keeps its ExperimentID and only the
                                                // stored name changes; restoreRename counts it for
                                                // the log.
                                                experimentName = GenerateExperimentName(archiveExperiment.ExperimentName);
                                                restoreRename++;
                                            }
                                            else
                                            {
                                                failedExperimentsList.Add(new KeyValuePair<string, string>(item.ExperimentName, LocalizationManager.RestoreOperationSameNameMessage));
                                                // Nothing has been added to either context yet, so
                                                // leaving the scope without Complete leaves nothing
                                                // pending; continue also skips the
                                                // processedExperimentCount increment at the end of
                                                // the loop body.
                                                continue;
                                            }
                                        }

                                        // Copies the master row field by field into a new primary
                                        // entity, using the possibly generated name.
                                        Experiment_Master experiment_Master = new Experiment_Master();
                                        experiment_Master.ExperimentID = archiveExperiment.ExperimentID;
                                        experiment_Master.ExperimentName = experimentName;
                                        experiment_Master.CreationDateTime = archiveExperiment.CreationDateTime;
                                        experiment_Master.UserName = archiveExperiment.UserName;
                                        experiment_Master.Status = archiveExperiment.Status;
                                        experiment_Master.NonModifiableData = archiveExperiment.NonModifiableData;
                                        experiment_Master.IsHCP = archiveExperiment.IsHCP;
                                        complianceEntities.AddToExperiment_Master(experiment_Master);

                                        // Rows are ordered newest first by ExpDateTime, so First
                                        // below returns the latest data version; the query runs
                                        // against the source database each time it is enumerated.
                                        archiveModifiableData = archiveEntities.ArchiveExperimentModifiedData.Where(exm =>
                                            exm.ExperimentID.Equals(item.ExperimentId))
                                            .OrderByDescending(ex => ex.ExpDateTime);

                                        if (archiveModifiableData != null)
                                        {
                                            // Each modified-data row is copied with its
                                            // ExperimentDataID, and the audit entries with that ID
                                            // are fetched and copied too, so restored audit rows
                                            // stay tied to the same data version.
                                            foreach (var archiveModifiableData_item in archiveModifiableData)
                                            {
                                                ExperimentModifiedData experimentModifiedData = new ExperimentModifiedData();
                                                experimentModifiedData.ExperimentID =
                                                    archiveModifiableData_item.ExperimentID;
                                                experimentModifiedData.ExperimentDataID =
                                                    archiveModifiableData_item.ExperimentDataID;
                                                experimentModifiedData.ExpDateTime =
                                                    archiveModifiableData_item.ExpDateTime;
                                                experimentModifiedData.UserName = archiveModifiableData_item.UserName;
                                                experimentModifiedData.Data = archiveModifiableData_item.Data;
                                                complianceEntities.AddToExperimentModifiedData(experimentModifiedData);

                                                archiveAuditTrail = archiveEntities.ArchiveAuditTrail.Where(e =>
                                                    e.ExperimentDataID.Equals(archiveModifiableData_item.ExperimentDataID));

                                                if (archiveAuditTrail != null)
                                                {
                                                    foreach (var archiveData in archiveAuditTrail.ToList())
                                                    {
                                                        AuditTrail auditTrail = new AuditTrail();
                                                        auditTrail.ExperimentDataID = archiveData.ExperimentDataID;
                                                        auditTrail.UserName = archiveData.UserName;
                                                        auditTrail.Description = archiveData.Description;
                                                        complianceEntities.AddToAuditTrail(auditTrail);
                                                    }
                                                }
                                            }

                                            // First runs the ordered query again and takes the
                                            // newest row; the restore entry and any rename entry
                                            // are attached to that latest data version.
                                            var archiveLatestData = archiveModifiableData.First();

                                            AuditTrail auditTrailFirst = new AuditTrail();
                                            auditTrailFirst.ExperimentDataID = archiveLatestData.ExperimentDataID;
                                            auditTrailFirst.UserName = loginDetails.UserName;
                                            // The message names the source database and the
                                            // primary database, and the logged-in user is recorded
                                            // rather than the archive's user.
                                            auditTrailFirst.Description = string.Format(LocalizationManager.AuditRestoredExpMessage, database, m_primaryDbName) + System.Environment.NewLine;
                                            complianceEntities.AddToAuditTrail(auditTrailFirst);

                                            // A name clash can only reach this point when auto
                                            // rename is on, because otherwise the experiment was
                                            // skipped; the entry records the archive name and the
                                            // generated one.
                                            if (experimentWithSameNamePresent)
                                            {
                                                AuditTrail renameAuditTrail = new AuditTrail();
                                                renameAuditTrail.ExperimentDataID = archiveLatestData.ExperimentDataID;
                                                renameAuditTrail.UserName = loginDetails.UserName;
                                                renameAuditTrail.Description =
                                                    string.Format(LocalizationManager.AuditRestoredExpRenameMessage,
                                                        archiveExperiment.ExperimentName, experimentName) + System.Environment.NewLine;
                                                complianceEntities.AddToAuditTrail(renameAuditTrail);
                                            }
                                        }

                                        // The restore is recorded in the source database's
                                        // Transactions table under the archive name, not the
                                        // generated one, with the primary database as the target.
                                        Transactions transaction = new Transactions();
                                        transaction.ExperimentID = archiveExperiment.ExperimentID;
                                        transaction.ExperimentName = archiveExperiment.ExperimentName;
                                        transaction.UserName = loginDetails.UserName;
                                        transaction.Type = RESTORE_OPERATION;
                                        transaction.TransactionDateTime = DateTime.Now;
                                        transaction.DatabaseName = m_primaryDbName;
                                        archiveEntities.AddToTransactions(transaction);

                                        // Any ArchivedExperiment row in the primary database with
                                        // this ExperimentID is deleted in the same save as the
                                        // inserted rows.
                                        var alreadyAvailableExperiment = complianceEntities.ArchivedExperiment.Where(e =>
                                            e.ExperimentID == archiveExperiment.ExperimentID).FirstOrDefault();

                                        // LastAccess on the first PrimaryLock row is updated and
                                        // saved with the experiment; First throws if that table
                                        // has no row.
                                        var primaryLockTable = complianceEntities.PrimaryLock.First();
                                        primaryLockTable.LastAccess = DateTime.Now;

                                        if (alreadyAvailableExperiment != null)
                                        {
                                            complianceEntities.ArchivedExperiment.DeleteObject(alreadyAvailableExperiment);
                                        }

                                        // Saving with only DetectChangesBeforeSave leaves the
                                        // entries in their Added, Modified or Deleted state; they
                                        // are accepted only after the scope completes, so a
                                        // rollback can still discard them.
                                        complianceEntities.SaveChanges(SaveOptions.DetectChangesBeforeSave);

                                        // The master row is looked up again in the source context,
                                        // which returns the entity already tracked there; the
                                        // delete side starts from it.
                                        var experimentArchiveMaster = archiveEntities.ArchiveExperiment_Master.Where(ex =>
                                            ex.ExperimentID.Equals(item.ExperimentId)).SingleOrDefault();

                                        IQueryable<ArchiveExperimentModifiedData> archiveMasterModifiableData = null;
                                        IQueryable<ArchiveAuditTrail> archiveMasterAuditTrail = null;

                                        if (experimentArchiveMaster != null)
                                        {
                                            // The audit rows of each data version, then the data
                                            // version itself, are marked for deletion, and the
                                            // master is marked afterwards, all sent in one save.
                                            archiveMasterModifiableData = archiveEntities.ArchiveExperimentModifiedData.Where(exm =>
                                                exm.ExperimentID.Equals(item.ExperimentId));

                                            if (archiveMasterModifiableData != null)
                                            {
                                                // ToList reads the rows fully before DeleteObject is
                                                // called on them inside the loop.
                                                foreach (var modifiableData in archiveMasterModifiableData.ToList())
                                                {
                                                    archiveMasterAuditTrail =
                                                        archiveEntities.ArchiveAuditTrail.Where(e =>
                                                            e.ExperimentDataID.Equals(modifiableData.ExperimentDataID));

                                                    if (archiveMasterAuditTrail != null)
                                                    {
                                                        foreach (var archiveData in archiveMasterAuditTrail.ToList())
                                                        {
                                                            archiveEntities.ArchiveAuditTrail.DeleteObject(archiveData);
                                                        }
                                                    }

                                                    archiveEntities.ArchiveExperimentModifiedData.DeleteObject(modifiableData);
                                                }
                                            }

                                            // LastAccess on the first ArchiveLock row is updated
                                            // and saved with the deletions; First throws if that
                                            // table has no row.
                                            var archiveLockTable = archiveEntities.ArchiveLock.First();
                                            archiveLockTable.LastAccess = DateTime.Now;

                                            archiveEntities.ArchiveExperiment_Master.DeleteObject(experimentArchiveMaster);

                                            // The source save follows the primary save inside the
                                            // same scope, so a failure here also undoes the
                                            // primary inserts.
                                            archiveEntities.SaveChanges(SaveOptions.DetectChangesBeforeSave);
                                        }

                                        // Complete only marks the scope; the commit happens when
                                        // the using block disposes it.
                                        restoreScope.Complete();
                                        transactionCommitted = true;
                                    }
                                    else
                                    {
                                        // No master row exists in the source for this ID; the
                                        // scope ends without Complete and the experiment still
                                        // counts as processed.
                                        failedExperimentsList.Add(new KeyValuePair<string, string>(item.ExperimentName, LocalizationManager.ExperimentNotFound));
                                    }
                                }
                                catch (DataException exception)
                                {
                                    // Disposing the scope here rolls back this experiment's
                                    // transaction before the contexts are cleaned.
                                    restoreScope.Dispose();
                                    Logger.Log(exception);
                                    // Both contexts outlive the scope, so the inserts, updates and
                                    // deletes they track from this experiment must be dropped, or
                                    // the next experiment's SaveChanges would send them again.
                                    DiscardPendingChanges(complianceEntities);
                                    DiscardPendingChanges(archiveEntities);

                                    // A failed experiment is skipped and processing continues with the next experiment.
                                    failedExperimentsList.Add(new KeyValuePair<string, string>(item.ExperimentName, LocalizationManager.DatabaseOperationError));
                                }

                                // AcceptAllChanges of Entity Context objects is mandatory after TransactionScope.Complete
                                if (transactionCommitted)
                                {
                                    // Marks the saved entries Unchanged now that the transaction
                                    // is committed; without this the next SaveChanges would try to
                                    // insert and delete the same rows again.
                                    archiveEntities.AcceptAllChanges();
                                    complianceEntities.AcceptAllChanges();
                                }

                                // Incremented for committed, not-found and DataException cases;
                                // the count is reported only through the exception data if a later
                                // experiment throws.
                                processedExperimentCount++;
                            }
                        }

                        // Display the User Log with the restore information
                        string userLogMessage = string.Format(LocalizationManager.RestoreCompleteLogMessage,
                            selectedExperimentList.Count() - failedExperimentsList.Count);
                        // The success count is the number selected minus the number failed; for
                        // example, 5 selected with 2 failures logs 3, and experiments skipped for
                        // a name clash count as failed.
                        WriteSystemLog(loginDetails, userLogMessage);

                        // restoreRename only grows when autoRenameRestore is true, so this adds
                        // one line whenever any experiment received a generated name.
                        if (autoRenameRestore && restoreRename > 0)
                        {
                            userLogMessage = string.Format(LocalizationManager.RestoreRenameLogMessage, restoreRename);
                            WriteSystemLog(loginDetails, userLogMessage);
                        }

                        foreach (var experiment in failedExperimentsList)
                        {
                            // One log line per failure, joining the experiment name and its
                            // localized reason.
                            userLogMessage = string.Format(LocalizationManager.RestoreFailed, experiment.Key) + " " +
                                string.Format(LocalizationManager.FailedReason, experiment.Value);
                            WriteSystemLog(loginDetails, userLogMessage);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Any exception not handled per experiment, including those that are not
                    // DataException, ends the whole batch; experiments committed earlier stay
                    // committed because each had its own transaction.
                    Logger.Log(exception);

                    // The exception carries the failures collected and the count processed before
                    // the error, so the caller can report a partial restore.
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
                    // Release database lock only when acquired before
                    if (lockResult)
                    {
                        // The lock is released on the same source database where
                        // AcquireDatabaseLock took it.
                        ReleaseDatabaseLock(server, sqlUsername, password, database);
                    }

                    // Dispose ObjectContext instances
                    if (archiveEntities.Connection.State == ConnectionState.Open)
                    {
                        // The connection is closed and disposed only if it is still open, while
                        // the context itself is disposed in every case.
                        archiveEntities.Connection.Close();
                        archiveEntities.Connection.Dispose();
                    }
                    archiveEntities.Dispose();

                    if (complianceEntities.Connection.State == ConnectionState.Open)
                    {
                        complianceEntities.Connection.Close();
                        complianceEntities.Connection.Dispose();
                    }
                    complianceEntities.Dispose();
                }

                // Reached after a full loop; the result reports the lock details and the failures,
                // without a processed count.
                return new ArchivalOperationResult()
                {
                    IsDatabaseLockAcquired = lockResult,
                    CurrentLockOwner = currentLockOwner,
                    CurrentLockOperation = currentLockOperation,
                    FailedExperiments = failedExperimentsList
                };
            }

        /// <summary>
        /// Drops the tracked changes of a rolled-back experiment so later saves do not replay them.
        /// </summary>
        private static void DiscardPendingChanges(ObjectContext context)
        {
            // ToList takes a snapshot of the entries because ChangeState alters the state manager,
            // which could not be changed while it was being enumerated.
            foreach (var entry in context.ObjectStateManager.GetObjectStateEntries(
                EntityState.Added | EntityState.Deleted | EntityState.Modified).ToList())
            {
                // An entry in the snapshot can already be Detached by the time it is reached; it
                // needs no change.
                if (entry.State == EntityState.Detached)
                {
                    continue;
                }

                if (entry.State == EntityState.Added)
                {
                    // Added objects are removed from the context so they are never inserted.
                    entry.ChangeState(EntityState.Detached);
                }
                else
                {
                    // Deleted and Modified entries become Unchanged, so no delete or update is
                    // sent; the current in-memory values are kept as they are.
                    entry.ChangeState(EntityState.Unchanged);
                }
            }
        }
        }
}
