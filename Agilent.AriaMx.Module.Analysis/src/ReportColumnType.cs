/*
 * Property attribute that carries the ColumnFieldType passed to its constructor; AllowMultiple
 * lets a single property carry several.
 */
using System;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Analysis
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class ReportColumnType : Attribute
    {
        public ColumnFieldType TypeOfColumn;

        public ReportColumnType(ColumnFieldType colType)
        {
           TypeOfColumn = colType;
        }
    }
}
