/*
 * Keeps a lock row in a primary compliance database and in an archive database, so that one user
 * at a time holds the lock for a save or archival operation. AcquireDatabaseLock opens both
 * connections and enlists them in one new serializable transaction. It claims the primary row
 * first and tries the archive row only if the primary was claimed, and it commits both writes
 * together or neither. An existing row is taken over only once its expected finish time has
 * passed; otherwise the holder's name and operation type come back through the out parameters.
 * ReleaseDatabaseLock deletes both rows in the same kind of transaction. Primary connection
 * details come from instance fields, while the caller passes in the archive details.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Data;
using System.Data.Objects;
using System.Transactions; 
using Agilent.AriaMx.Database;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.PlateSetup;

namespace Agilent.AriaMx.Storage
{
    /// <summary>
    /// Manage all database connection and fetch the data from database.
    /// 
    /// </summary>
    internal partial class DatabaseStorageManager
    {
        #region Methods
        #region Public Methods

        /// <summary>
        /// Returns true only when both lock rows were written and the transaction committed. On
        /// success the out parameters name the caller, and when a live row blocks them they name
        /// its holder. A data error leaves them at their initial empty name and true. userDetails
        /// is cast with as, so a value that is not UserDetails leaves user null, and reading its
        /// name then throws out of the outer catch as DatabaseStorageException.
        /// </summary>
        internal bool AcquireDatabaseLock(string server, string sqlUsername, string password, string database, object userDetails,
            int noOfExp, bool archivalOperation, out string currentLockOwner, out bool currentLockOperation)
        {
            currentLockOwner = string.Empty;
            currentLockOperation = true;
            var user = userDetails as UserDetails;


            bool result = false;
            int timeperexp = 5;

            //Add time to acquire lock based on number of experiments saved. Pass number of experiments to this function

            TimeSpan changeinTime = new TimeSpan(0, 0, timeperexp);

            // The lease is five seconds per experiment. For example, noOfExp of 12 gives 12 × 5 s
            // = 60 s. A noOfExp of 0 gives a zero span, so the row's expected finish equals its
            // start and a later attempt can take it over at once.
            TimeSpan requiredTime = TimeSpan.FromTicks(changeinTime.Ticks * noOfExp);

            bool primaryAcquired = false;
            bool archiveAcquired = false;
            
            // The archive context uses the credentials passed in by the caller, while the primary
            // context uses the stored primary server fields.
            var archiveEntities = new ArchiveEntities(CreateArchiveEntityConnection(server, sqlUsername, password, database));
            var primaryEntities = new ComplianceEntity(CreatePrimaryEntityConnection(m_primaryDbServerName,
                                                                            m_primaryDbUsername, m_primaryDbPassword, m_primaryDbName));

            // Serializable isolation keeps the read of the existing lock row and the insert or
            // update that follows in one isolated step against other transactions.
            var option = new TransactionOptions()
                {
                    IsolationLevel = System.Transactions.IsolationLevel.Serializable
                };
            try
            {
                // The connections are opened before the scope exists, so they are enlisted
                // explicitly in Transaction.Current below. An open connection does not join a
                // scope begun after it was opened. With two connections in one scope, the
                // transaction may be promoted to a distributed one.
                primaryEntities.Connection.Open();
                archiveEntities.Connection.Open();
                
                // RequiresNew runs the lock work in its own transaction, separate from any ambient
                // transaction the caller may have.
                using (var transactionScope = new TransactionScope(TransactionScopeOption.RequiresNew, option))
                {
                    primaryEntities.Connection.EnlistTransaction(Transaction.Current);
                    archiveEntities.Connection.EnlistTransaction(Transaction.Current);
                    try
                    {
                        PrimaryLock primaryLockEntity = GetLockEntity(primaryEntities);
                        // A null result is treated as no lock row, so a fresh row is inserted
                        // carrying the caller's name, operation type and lease.
                        if (primaryLockEntity == null)
                        {
                            primaryLockEntity = new PrimaryLock();
                            primaryLockEntity.IsStarted = true;
                            primaryLockEntity.UserName = user.UserName;
                            primaryLockEntity.StartTimeStamp = DateTime.Now;
                            primaryLockEntity.OperationType = archivalOperation;

                            // ApproximateTimeRequired stores the expected finish moment, start
                            // plus lease. Later callers compare it with the clock to decide
                            // whether the row can be taken over.
                            primaryLockEntity.ApproximateTimeRequired = primaryLockEntity.StartTimeStamp + requiredTime;
                                primaryEntities.PrimaryLock.AddObject(primaryLockEntity);
                            primaryAcquired = true;
                        }
                        else
                        {
                            bool lockObtained = false;
                            // A row is taken over only if its expected finish is already in the
                            // past. A row whose finish is still ahead blocks everyone else until
                            // that time, even if its holder never released it.
                            if (primaryLockEntity.ApproximateTimeRequired < DateTime.Now)
                            {
                                lockObtained = true;
                            }

                            if (lockObtained)
                            {
                                // The row is fetched again by Id through the tracked set and
                                // edited in place, so SaveChanges issues an update instead of an
                                // insert.
                                var primaryLock = primaryEntities.PrimaryLock.Where(loc => loc.Id == primaryLockEntity.Id).First();
                                primaryLock.IsStarted = true;
                                primaryLock.UserName = user.UserName;
                                primaryLock.StartTimeStamp = DateTime.Now;
                                primaryLock.OperationType = archivalOperation;

                                primaryLock.ApproximateTimeRequired = primaryLock.StartTimeStamp + requiredTime;
                                primaryAcquired = true;
                            }
                            else
                            {
                                // When blocked, the primary holder's details are reported and the
                                // archive row is never examined.
                                currentLockOwner = primaryLockEntity.UserName;
                                currentLockOperation = primaryLockEntity.OperationType.Value;
                                primaryAcquired = false;
                            }
                        }

                        if (primaryAcquired)
                        {
                            ArchiveLock archiveLockEntity = GetLockEntity(archiveEntities);
                            if (archiveLockEntity == null)
                            {
                                archiveLockEntity = new ArchiveLock();
                                archiveLockEntity.IsStarted = true;
                                archiveLockEntity.UserName = user.UserName;
                                archiveLockEntity.StartTimeStamp = DateTime.Now;
                                archiveLockEntity.OperationType = archivalOperation;

                                archiveLockEntity.ApproximateTimeRequired = primaryLockEntity.StartTimeStamp + requiredTime;

                                
                                // The archive row records the name of the primary database that
                                // claimed it.
                                archiveLockEntity.PrimaryDatabase = m_primaryDbName;
                                archiveEntities.ArchiveLock.AddObject(archiveLockEntity);
                                archiveAcquired = true;
                            }
                            else
                            {
                                bool lockObtained = false;
                                if (archiveLockEntity.ApproximateTimeRequired < DateTime.Now)
                                {
                                    lockObtained = true;
                                }

                                if (lockObtained)
                                {
                                    var archiveLock = archiveEntities.ArchiveLock.Where(loc => loc.Id == archiveLockEntity.Id).First();
                                    archiveLock.IsStarted = true;
                                    archiveLock.UserName = user.UserName;
                                    archiveLock.StartTimeStamp = DateTime.Now;
                                    archiveLock.OperationType = archivalOperation;

                                    archiveLock.ApproximateTimeRequired = archiveLock.StartTimeStamp + requiredTime;

                                    archiveLock.PrimaryDatabase = m_primaryDbName;
                                    archiveAcquired = true;
                                }
                                else
                                {
                                    // Any pending primary change is discarded here. Because result
                                    // stays false, SaveChanges is never called and the scope ends
                                    // without Complete.
                                    archiveAcquired = false;
                                    currentLockOwner = archiveLockEntity.UserName;
                                    currentLockOperation = archiveLockEntity.OperationType.Value;
                                }
                            }
                        }

                        result = primaryAcquired && archiveAcquired;

                        if (result)
                        {
                            // The archive is saved before the primary. Both run inside the same
                            // scope, so neither becomes durable until Complete and the scope's
                            // disposal commit them.
                            archiveEntities.SaveChanges(System.Data.Objects.SaveOptions.DetectChangesBeforeSave);
                            primaryEntities.SaveChanges(System.Data.Objects.SaveOptions.DetectChangesBeforeSave);
                            transactionScope.Complete();
                            currentLockOwner = user.UserName;
                            currentLockOperation = archivalOperation;
                        }
                    }
                    catch (DataException ex)
                    {
                        // A DataException from the queries or saves is logged and reported as
                        // false rather than thrown. The scope ends without Complete, so nothing is
                        // committed.
                        result = false;
                        transactionScope.Dispose();
                        Logger.Log(ex);
                    }

                    // SaveChanges was called without AcceptAllChangesAfterSave, so the contexts
                    // still mark the entities as changed. They are accepted only after the
                    // transaction succeeded.
                    if (result)
                    {
                        primaryEntities.AcceptAllChanges();
                        archiveEntities.AcceptAllChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception, such as a failure to open a connection, is logged and
                // rethrown wrapped in DatabaseStorageException. ReleaseDatabaseLock, by contrast,
                // only logs.
                Logger.Log(ex);
                throw new DatabaseStorageException(ex.Message, ex);
            }
            finally
            {
                // Both connections and contexts are always closed and disposed. The state check
                // skips Close when a connection never opened.
                if (archiveEntities.Connection.State == ConnectionState.Open)
                {
                    archiveEntities.Connection.Close();
                    archiveEntities.Connection.Dispose();
                }
                archiveEntities.Dispose();
                
                if (primaryEntities.Connection.State == ConnectionState.Open)
                {
                    primaryEntities.Connection.Close();
                    primaryEntities.Connection.Dispose();
                }
                primaryEntities.Dispose();
            }

            return result;
        }
        /// <summary>
        /// Deletes whatever lock row each database currently holds, with no check of who owns it.
        /// Returns true when the saves and commit succeed, including when neither row existed. Any
        /// failure yields false, and exceptions never reach the caller.
        /// </summary>
        public bool ReleaseDatabaseLock(string server, string sqlUsername, string password, string database)
        {
            bool result = false;
            var archiveEntities = new ArchiveEntities(CreateArchiveEntityConnection(server, sqlUsername, password, database));
            var primaryEntities = new ComplianceEntity(CreatePrimaryEntityConnection(m_primaryDbServerName,
                                                                            m_primaryDbUsername, m_primaryDbPassword, m_primaryDbName));

            var option = new TransactionOptions()
            {
                IsolationLevel = System.Transactions.IsolationLevel.Serializable
            };

            try
            {
                primaryEntities.Connection.Open();
                archiveEntities.Connection.Open();
                using (var transactionScope = new TransactionScope(TransactionScopeOption.RequiresNew, option))
                {
                    primaryEntities.Connection.EnlistTransaction(Transaction.Current);
                    archiveEntities.Connection.EnlistTransaction(Transaction.Current);
                    try
                    {
                        PrimaryLock primaryLockEntity = GetLockEntity(primaryEntities);
                        // Each database is handled on its own, so a missing primary row does not
                        // stop the archive row from being deleted.
                        if (primaryLockEntity != null)
                        {
                            var currentLock =
                                primaryEntities.PrimaryLock.Where(loc => loc.Id == primaryLockEntity.Id).First();
                            primaryEntities.PrimaryLock.DeleteObject(currentLock);
                        }

                        ArchiveLock archiveLockEntity = GetLockEntity(archiveEntities);
                        if (archiveLockEntity != null)
                        {
                            var currentLock = archiveEntities.ArchiveLock.Where(loc => loc.Id == archiveLockEntity.Id).First();
                            archiveEntities.ArchiveLock.DeleteObject(currentLock);
                        }

                        // Here the primary is saved before the archive, the reverse of
                        // acquisition. Both commit together through Complete.
                        primaryEntities.SaveChanges(System.Data.Objects.SaveOptions.DetectChangesBeforeSave);
                        archiveEntities.SaveChanges(System.Data.Objects.SaveOptions.DetectChangesBeforeSave);
                        transactionScope.Complete();
                        result = true;
                    }
                    catch (DataException ex)
                    {
                        // The failure is logged and result stays false, so the scope ends without
                        // Complete and neither delete is committed.
                        transactionScope.Dispose();
                        Logger.Log(ex);
                    }
                    // The deletions are accepted in the contexts only after the transaction has
                    // completed.
                    if (result)
                    {
                        primaryEntities.AcceptAllChanges();
                        archiveEntities.AcceptAllChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions outside the data calls, such as connection failures, are only logged,
                // so the caller sees false.
                Logger.Log(ex);
            }
            finally
            {
                // The cleanup mirrors acquisition and always releases both connections and
                // contexts.
                if (archiveEntities.Connection.State == ConnectionState.Open)
                {
                    archiveEntities.Connection.Close();
                    archiveEntities.Connection.Dispose();
                }
                archiveEntities.Dispose();
                
                if (primaryEntities.Connection.State == ConnectionState.Open)
                {
                    primaryEntities.Connection.Close();
                    primaryEntities.Connection.Dispose();
                }
                primaryEntities.Dispose();
            }
            return result;
        }

        #endregion

        #endregion

    }
}
