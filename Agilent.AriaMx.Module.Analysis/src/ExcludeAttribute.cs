/*
 * Attribute that can be repeated on one property, each instance storing a ProtocolType in
 * ExperimentType for code that reads it.
 */
using System;

using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Module.Analysis
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class ExcludeAttribute : Attribute
    {
        public ProtocolType ExperimentType;

        public ExcludeAttribute(ProtocolType experimentType)
        {
            ExperimentType = experimentType;
        }
    }
}
