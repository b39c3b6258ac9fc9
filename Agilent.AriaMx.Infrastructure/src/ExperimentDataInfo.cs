/*
 * Carries an experiment's name, date and compliance details, with the name and date fixed at
 * construction.
 */
using System;

namespace Agilent.AriaMx.Infrastructure
{
    public class ExperimentDataInfo
    {
        public ExperimentDataInfo(string name, DateTime? date, ComplianceExperimentInfo complianceExperimentInfo)
        {
            Name = name;
            // A null date leaves Date at DateTime.MinValue.
            if (date != null)
                Date = (DateTime)date;
            ComplianceExperimentInfo = complianceExperimentInfo;
        }

        public string Name { get; private set; }
        public DateTime Date { get; private set; }
        public ComplianceExperimentInfo ComplianceExperimentInfo { get; set; }

    }
}
