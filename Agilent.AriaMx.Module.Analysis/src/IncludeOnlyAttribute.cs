/*
 * Attribute that can be repeated on one property, each instance recording one ProtocolType in
 * ExperimentType, so a property can list several types.
 */
using System;

using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Module.Analysis
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class IncludeOnlyAttribute : Attribute
    {
        public ProtocolType ExperimentType;

        public IncludeOnlyAttribute(ProtocolType experimentType)
        {
            ExperimentType = experimentType;
        }
    }
}
