/*
 * Property attribute recording a display name, an ordering value, a show-by-default flag and a
 * width. Order defaults to Int32.MaxValue and Width to NaN when they are not given.
 */
using System;

namespace Agilent.AriaMx.Module.Analysis
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class DisplayAttribute : Attribute
    {
        public string Name;
        public int Order = Int32.MaxValue;
        public bool ShowByDefault;
        public double Width = Double.NaN;

        public DisplayAttribute(string name)
        {
            Name = name;
        }

        public DisplayAttribute(int order)
        {
            Order = order;
        }

        public DisplayAttribute(string name, int order)
        {
            Name = name;
            Order = order;
        }
    }
}
