/*
 * Plain property bag for one archive record: experiment id and name, user name, archive database
 * name and archive time.
 */
using System;

namespace Agilent.AriaMx.Infrastructure
{
    public class PrimaryTransactionLog
    {
        public string ExperimentId { get; set; }

        public string ExperimentName { get; set; }

        public string UserName { get; set; }

        public string ArchiveDatabaseName { get; set; }

        public DateTime ArchiveDateTime { get; set; }
    }
}
