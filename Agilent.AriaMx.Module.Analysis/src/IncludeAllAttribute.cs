/*
 * Parameterless marker attribute, allowed once per property, carrying no data.
 */
using System;

namespace Agilent.AriaMx.Module.Analysis
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class IncludeAllAttribute : Attribute
    {
        public IncludeAllAttribute()
        {
        }
    }
}
