using System;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    /// <summary>
    /// Represents a class that provides collection-changed information for an 
    /// <see cref="IElementCollection"/> object that implements the 
    /// <see cref="ElementCollection.CollectionChanged"/> event.
    /// </summary>
    public abstract class ElementChangedEventArgs : EventArgs
    {
        public static readonly ElementChangedEventArgs Empty;

        /// <summary>
        /// Gets the current type without namespace.
        /// </summary>
        /// <returns>The type of the current instance without the namespace (and without
        /// the assembly name).</returns>
        public string GetTypeWithoutNamespaces()
        {
            // This is the full type name including its namespace.
            string gotName = this.GetType().ToString();
            string[] patternArr = new[] {"Agilent.AriaMx.ModelNew.Generic.GeneralNew.",
                "Agilent.AriaMx.ModelNew.Generic.Plate.", "Agilent.AriaMx.ModelNew.Generic.ThermalProfile."};
            // Only the three namespaces listed are stripped. A subclass in any other namespace
            // keeps its own.
            return StringOps.RemoveAll(gotName, patternArr);
        }

        /// <summary>
        /// Only subclasses can create instances.
        /// </summary>
        protected ElementChangedEventArgs() { }

    }
}
