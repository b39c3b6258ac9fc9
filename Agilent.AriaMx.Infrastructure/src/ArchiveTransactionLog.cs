/*
 * Plain record of one archive transaction: the experiment, the user, the database, the time, and
 * whether the experiment was archived.
 */
using System;

namespace Agilent.AriaMx.Infrastructure
{
    public class ArchiveTransactionLog
    {
        public String ExperimentId { get; set; }
        public String ExperimentName { get; set; }
        public String UserName { get; set; }
        public String DatabaseName { get; set; }
        public DateTime TransactionDateTime { get; set; }
        public bool IsArchived { get; set; }
    }
}
